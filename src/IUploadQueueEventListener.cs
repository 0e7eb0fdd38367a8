using System;

namespace Windroplr
{
    /// <summary>
    /// Told of each upload's progress and result. The queue calls it on the thread that submitted
    /// the upload where that thread has a SynchronizationContext.
    /// </summary>
    public interface IUploadQueueEventListener
    {
        void UploadStarted(UploadQueue queue, UploadContext context);

        void UploadCompleted(UploadQueue queue, UploadContext context, string url);

        /// <summary>
        /// progress runs from 0 to 100.
        /// </summary>
        void ProgressUpdate(UploadQueue queue, UploadContext context, int progress);

        void UploadFailed(UploadQueue queue, UploadContext context, Exception e);
    }
}
