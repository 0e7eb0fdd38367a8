/*
 * Receives the result of a DroplrHandshakeHelper, on the helper's worker thread.
 */
using System;

namespace Windroplr.Network {
    public interface IDroplrHandshakeListener {
        void HandshakeComplete(DroplrHandshakeHelper helper, string apiKey);

        void HandshakeFailed(DroplrHandshakeHelper helper, Exception e);
    }
}
