/*
 * Shared setup for the "service" collection. xUnit builds one ServiceFixture for every test class
 * in that collection. It starts the stub on a free loopback port with one account, points both
 * URLs in the process-wide Settings at it, and runs a real handshake to get an API key.
 * HandshakeResult and UploadResults turn the program's listener callbacks into waits with
 * timeouts, so a missing callback fails the test instead of hanging it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Windroplr.Network;
using Windroplr.Properties;
using Xunit;

namespace Windroplr.Tests
{
    /// <summary>
    /// The stub server, started in-process once for all tests, with the settings pointed at it
    /// and an API key that a real handshake earned.
    /// </summary>
    public class ServiceFixture : IDisposable
    {
        public const string USERNAME = "alice";
        public const string PASSWORD = "secret";
        public const string LATEST = "1.10";

        public readonly ServiceStub.Server Server;
        public readonly string ApiKey;

        public ServiceFixture()
        {
            // As numbers, 1.10 is newer than 1.9, but as text it sorts before it.
            // UpdateCheckerTests relies on this difference.
            Server = new ServiceStub.Server(FreePort(), new Dictionary<string, string> { { USERNAME, PASSWORD } }, LATEST);
            Server.Start();
            // The settings are changed before the handshake so that it reaches the stub. A test
            // that changes them must put them back, because every test in the process reads them.
            Settings.Default.ApiUrl = Server.Url;
            Settings.Default.SignInUrl = Server.Url;

            HandshakeResult result = HandshakeResult.Run(USERNAME, PASSWORD);
            Assert.Null(result.Error);
            ApiKey = result.ApiKey;
        }

        public static int FreePort()
        {
            // Port 0 lets the system choose a free port, and Stop releases it for the server.
            // Another process could take it in between.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Dispose()
        {
            Server.Stop();
        }
    }

    /// <summary>
    /// This empty class only ties the name "service" to the fixture. Classes in that collection
    /// share one instance and do not run in parallel with each other.
    /// </summary>
    [CollectionDefinition("service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture>
    {
    }

    public class HandshakeResult : IDroplrHandshakeListener
    {
        private readonly ManualResetEventSlim done = new ManualResetEventSlim();

        public string ApiKey;
        public Exception Error;

        public static HandshakeResult Run(string username, string password)
        {
            HandshakeResult result = new HandshakeResult();
            new DroplrHandshakeHelper(username, password, result).DoHandshake();
            // DoHandshake may return before either callback runs, so the test waits up to 30
            // seconds for one of them to set the event. The fields are written before Set, so they
            // can be read after Wait.
            Assert.True(result.done.Wait(TimeSpan.FromSeconds(30)), "no handshake result");
            return result;
        }

        public void HandshakeComplete(DroplrHandshakeHelper helper, string apiKey)
        {
            ApiKey = apiKey;
            done.Set();
        }

        public void HandshakeFailed(DroplrHandshakeHelper helper, Exception e)
        {
            Error = e;
            done.Set();
        }
    }

    /// <summary>
    /// Collects what the queue tells its listeners; Next waits for the next finished upload.
    /// </summary>
    public class UploadResults : IUploadQueueEventListener
    {
        public class Result
        {
            public UploadContext Context;
            public string Url;
            public Exception Error;
        }

        /// <summary>
        /// Callbacks may arrive on another thread, so this thread-safe queue hands results to Next
        /// in the order the uploads finished or failed.
        /// </summary>
        private readonly BlockingCollection<Result> results = new BlockingCollection<Result>();

        public Action<UploadQueue> OnProgress;

        public static UploadResults Submit(UploadQueue queue, params UploadContext[] contexts)
        {
            UploadResults listener = new UploadResults();
            // The listener is added before anything is submitted, so no result can be missed.
            queue.AddListener(listener);
            foreach (UploadContext context in contexts)
            {
                queue.SubmitUpload(context);
            }
            return listener;
        }

        public Result Next()
        {
            Result result;
            Assert.True(results.TryTake(out result, TimeSpan.FromSeconds(60)), "no upload result");
            return result;
        }

        public void UploadStarted(UploadQueue queue, UploadContext context)
        {
        }

        public void UploadCompleted(UploadQueue queue, UploadContext context, string url)
        {
            results.Add(new Result { Context = context, Url = url });
        }

        public void ProgressUpdate(UploadQueue queue, UploadContext context, int progress)
        {
            if (OnProgress != null)
            {
                // This runs on every progress report. The cancel test uses it to stop the running
                // upload.
                OnProgress(queue);
            }
        }

        public void UploadFailed(UploadQueue queue, UploadContext context, Exception e)
        {
            results.Add(new Result { Context = context, Error = e });
        }
    }
}
