/*
 * Sends uploads to the service's API one after another on a background worker thread. SubmitUpload
 * queues each context with the submitting thread's SynchronizationContext and starts a worker only
 * when none is running. RunUploads drains the queue, has Upload pick a sending path by context
 * type, and reports start, progress, completion or failure through Notify. Files, temporary files
 * and zipped archives go as multipart posts to upload.php, while links and notes go as form posts.
 * Post streams the body in chunks and records the request so CancelCurrentUpload can abort it, and
 * the queue, flags, listener list and current request share MUTEX.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Threading;

using Windroplr.Properties;
using Windroplr.Util;

namespace Windroplr
{
    /// <summary>
    /// The one upload queue. Uploads run one at a time, in the order submitted, on a worker thread.
    /// Listeners are called through the SynchronizationContext of the thread that submitted the
    /// upload, or on the worker thread where that thread has none.
    /// </summary>
    public class UploadQueue
    {
        /// <summary>
        /// Bytes written per step; each step reports one progress update, so a 153600-byte body
        /// reports 42, 85 and 100.
        /// </summary>
        private static readonly int CHUNK_SIZE = 64 * 1024;
        private static readonly string FORM_CONTENT_TYPE = "application/x-www-form-urlencoded";
        private static readonly string MULTIPART_CONTENT_TYPE = "multipart/form-data; boundary=0x45boundary";

        private readonly object MUTEX = new object();
        private readonly List<IUploadQueueEventListener> listeners = new List<IUploadQueueEventListener>();
        private readonly Queue<KeyValuePair<UploadContext, SynchronizationContext>> pending
            = new Queue<KeyValuePair<UploadContext, SynchronizationContext>>();

        // true while the worker thread runs an upload or has one waiting
        private bool running;
        /// <summary>
        /// Set by CancelCurrentUpload and cleared each time the worker takes the next upload, so a
        /// cancel made while the queue is idle has no effect on later uploads.
        /// </summary>
        private bool cancelled;
        /// <summary>
        /// The request Post is sending, kept so CancelCurrentUpload can abort it; it is null
        /// between requests.
        /// </summary>
        private HttpWebRequest currentRequest;

        public UploadQueue(string apiKey)
        {
            this.ApiKey = apiKey;
        }

        public string ApiKey { get; set; }

        /// <summary>
        /// True from the first submit until the worker finds the queue empty.
        /// </summary>
        public bool IsLocked
        {
            get
            {
                lock (MUTEX)
                {
                    return this.running;
                }
            }
        }

        public void AddListener(IUploadQueueEventListener listener)
        {
            lock (MUTEX)
            {
                this.listeners.Add(listener);
            }
        }

        public void SubmitUpload(UploadContext context)
        {
            lock (MUTEX)
            {
                // The submitter's context is captured here so that listeners for this upload run
                // on that thread. It is null on a plain thread, and then the listeners run on the
                // worker.
                this.pending.Enqueue(new KeyValuePair<UploadContext, SynchronizationContext>(context, SynchronizationContext.Current));
                if (this.running)
                {
                    // the worker takes it after the uploads before it
                    return;
                }
                // This flag is set under the lock and cleared only by the worker under the same
                // lock once it finds the queue empty. So at most one worker runs, and no queued
                // item is left without one.
                this.running = true;
            }

            // The thread starts outside the lock; running is already true, so a concurrent submit
            // only enqueues.
            Thread worker = new Thread(this.RunUploads);
            worker.IsBackground = true;
            worker.Start();
        }

        /// <summary>
        /// Stops the running upload, which then ends in UploadFailed. Waiting uploads go on.
        /// </summary>
        public void CancelCurrentUpload()
        {
            lock (MUTEX)
            {
                this.cancelled = true;
                if (this.currentRequest != null)
                {
                    this.currentRequest.Abort();
                }
            }
        }

        /// <summary>
        /// Loops until the queue is empty; a failed upload is reported to listeners and never stops
        /// the loop.
        /// </summary>
        private void RunUploads()
        {
            while (true)
            {
                KeyValuePair<UploadContext, SynchronizationContext> item;
                lock (MUTEX)
                {
                    if (this.pending.Count == 0)
                    {
                        this.running = false;
                        return;
                    }
                    item = this.pending.Dequeue();
                    this.cancelled = false;
                }

                UploadContext context = item.Key;
                SynchronizationContext sync = item.Value;
                // UploadStarted is sent before any network work, and exactly one of
                // UploadCompleted or UploadFailed follows it.
                Notify(sync, l => l.UploadStarted(this, context));

                string url = null;
                Exception error = null;
                try
                {
                    url = Upload(context, sync);
                }
                catch (Exception e)
                {
                    Console.WriteLine("Upload failed: " + e.Message);
                    error = e;
                }

                if (error == null)
                {
                    Notify(sync, l => l.UploadCompleted(this, context, url));
                }
                else
                {
                    Notify(sync, l => l.UploadFailed(this, context, error));
                }
            }
        }

        /// <summary>
        /// Copies the listener list under the lock, so the loop is unaffected by listeners added
        /// meanwhile. Each listener is then called directly or posted to sync; Post returns at
        /// once, so the worker does not wait for listeners.
        /// </summary>
        private void Notify(SynchronizationContext sync, Action<IUploadQueueEventListener> call)
        {
            IUploadQueueEventListener[] targets;
            lock (MUTEX)
            {
                targets = this.listeners.ToArray();
            }

            foreach (IUploadQueueEventListener listener in targets)
            {
                if (sync == null)
                {
                    call(listener);
                }
                else
                {
                    sync.Post(state => call(listener), null);
                }
            }
        }

        /// <summary>
        /// Chooses how to send by context.Type, and each branch casts the context to the class that
        /// carries that kind's data. Text, and any type without its own case, takes the default
        /// branch and is sent as a note.
        /// </summary>
        private string Upload(UploadContext context, SynchronizationContext sync)
        {
            switch (context.Type)
            {
                case UploadContextType.File:
                    string filename = ((SingleFileUploadContext)context).Filename;
                    return UploadFile(context, sync, filename, Path.GetFileName(filename));
                case UploadContextType.TemporaryFile:
                    TemporaryFileUploadContext temporary = (TemporaryFileUploadContext)context;
                    // The file is deleted whether the upload succeeds or throws.
                    try
                    {
                        return UploadFile(context, sync, temporary.Filename, temporary.IntendedFilename);
                    }
                    finally
                    {
                        File.Delete(temporary.Filename);
                    }
                case UploadContextType.Archive:
                    ArchiveUploadContext archive = (ArchiveUploadContext)context;
                    // A fresh temporary path is made per upload and stored on the context, so
                    // CreateArchive writes there and the finally deletes it even when zipping
                    // fails.
                    archive.ArchiveFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".zip");
                    try
                    {
                        CreateArchive(archive);
                        return UploadFile(context, sync, archive.ArchiveFile, archive.ArchiveName);
                    }
                    finally
                    {
                        File.Delete(archive.ArchiveFile);
                    }
                case UploadContextType.Link:
                    // Links and notes carry the API key in the form body, while file uploads put
                    // it in the query string.
                    return Post(context, sync, "link.php", FORM_CONTENT_TYPE, FormBody("url", ((LinkUploadContext)context).Link));
                default:
                    return Post(context, sync, "note.php", FORM_CONTENT_TYPE, FormBody("text", ((TextUploadContext)context).Text));
            }
        }

        private string UploadFile(UploadContext context, SynchronizationContext sync, string filename, string intendedFilename)
        {
            return Post(context, sync, "upload.php?api_key=" + RequestUtil.UrlEncode(this.ApiKey), MULTIPART_CONTENT_TYPE,
                RequestUtil.PostBody(filename, intendedFilename));
        }

        private byte[] FormBody(string name, string value)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("api_key", this.ApiKey);
            parameters.Add(name, value);
            return Encoding.UTF8.GetBytes(RequestUtil.ParametersToString(parameters));
        }

        /// <summary>
        /// Zips the files, and each folder with its contents, under paths relative to their parent
        /// folder. A single item names the archive; several are called archive.zip.
        /// </summary>
        private static void CreateArchive(ArchiveUploadContext archive)
        {
            char[] separators = { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            string[] items = archive.Files;
            // A single item C:\photos\ is trimmed to C:\photos, so the archive is named
            // photos.zip.
            archive.ArchiveName = (items.Length == 1 ? Path.GetFileName(items[0].TrimEnd(separators)) : "archive") + ".zip";

            using (ZipArchive zip = ZipFile.Open(archive.ArchiveFile, ZipArchiveMode.Create))
            {
                foreach (string item in items)
                {
                    string path = item.TrimEnd(separators);
                    // A folder contributes every file below it at any depth; anything else is
                    // taken as a single file.
                    string[] files = Directory.Exists(path)
                        ? Directory.GetFiles(path, "*", SearchOption.AllDirectories)
                        : new string[] { path };

                    foreach (string file in files)
                    {
                        // The entry is the item's own name plus the file's path below it. For
                        // C:\photos with file C:\photos\a\b.jpg this gives photos\a\b.jpg, stored
                        // as photos/a/b.jpg; a single file C:\x\note.txt gives note.txt.
                        string entryName = Path.GetFileName(path) + file.Substring(path.Length);
                        zip.CreateEntryFromFile(file, entryName.Replace('\\', '/'));
                    }
                }
            }
        }

        private string Post(UploadContext context, SynchronizationContext sync, string path, string contentType, byte[] body)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Settings.Default.ApiUrl + path);
            request.Method = "POST";
            request.ContentType = contentType;
            request.ContentLength = body.Length;
            // With the length set and write buffering off, each chunk goes out as it is written,
            // so progress follows the writes.
            request.AllowWriteStreamBuffering = false;

            lock (MUTEX)
            {
                // Catches a cancel made after the dequeue but before this request existed, when
                // there was nothing to abort yet.
                if (this.cancelled)
                {
                    throw new OperationCanceledException("Upload cancelled");
                }
                this.currentRequest = request;
            }

            try
            {
                using (Stream stream = request.GetRequestStream())
                {
                    for (int offset = 0; offset < body.Length; offset += CHUNK_SIZE)
                    {
                        int count = Math.Min(CHUNK_SIZE, body.Length - offset);
                        stream.Write(body, offset, count);

                        // Computed in long so large bodies cannot overflow int; an empty body
                        // writes nothing and reports no progress.
                        int progress = (int)((offset + count) * 100L / body.Length);
                        Notify(sync, l => l.ProgressUpdate(this, context, progress));
                    }
                }

                using (WebResponse response = request.GetResponse())
                using (MemoryStream reply = new MemoryStream())
                {
                    response.GetResponseStream().CopyTo(reply);
                    byte[] bytes = reply.ToArray();
                    string text = Encoding.UTF8.GetString(bytes);

                    if (!ResponseUtil.IsSuccess(bytes))
                    {
                        // the reason follows the status and its separator
                        throw new Exception(text.Length > 2 ? text.Substring(2) : text);
                    }

                    string url = ResponseUtil.GetUrl(bytes);
                    if (url == null)
                    {
                        throw new Exception("The service answered with no link: " + text);
                    }
                    return url;
                }
            }
            catch (Exception e) when (this.cancelled)
            {
                // Any failure while cancelled, including the one Abort causes, is reported as a
                // cancellation, with the original as the inner exception.
                throw new OperationCanceledException("Upload cancelled", e);
            }
            finally
            {
                lock (MUTEX)
                {
                    // Cleared whether the post succeeds or fails, so a later cancel never aborts a
                    // finished request.
                    this.currentRequest = null;
                }
            }
        }
    }
}
