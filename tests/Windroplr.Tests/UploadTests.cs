/*
 * Runs uploads end to end through UploadQueue to the stub, then downloads the returned link to
 * compare what comes back. Every test instance gets its own temporary folder, which Dispose
 * deletes along with its contents. The Upload helper sends one context through a new queue with
 * the fixture's key and fails the test on any error.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Windroplr.Util;
using Xunit;

namespace Windroplr.Tests
{
    [Collection("service")]
    public class UploadTests : IDisposable
    {
        private readonly ServiceFixture service;
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public UploadTests(ServiceFixture service)
        {
            this.service = service;
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private string WriteFile(string relative, byte[] content)
        {
            string path = Path.Combine(folder, relative);
            // Creates the parent folders for nested paths such as "photos/trip/b.txt".
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, content);
            return path;
        }

        private UploadResults.Result Upload(UploadContext context)
        {
            UploadResults.Result result = UploadResults.Submit(new UploadQueue(service.ApiKey), context).Next();
            Assert.Null(result.Error);
            // The finished upload must report the very context object that was submitted.
            Assert.Same(context, result.Context);
            return result;
        }

        [Fact]
        public void FileUploadLinkServesTheSameBytes()
        {
            byte[] content = new byte[200000];
            // Seed 1 makes the content the same on every run.
            new Random(1).NextBytes(content);

            string url = Upload(new SingleFileUploadContext(WriteFile("data.bin", content))).Url;

            Assert.StartsWith(service.Server.Url, url);
            Assert.Equal(content, new WebClient().DownloadData(url));
        }

        [Fact]
        public void FolderUploadLinkServesZipOfTheFolderRelativeToItsParent()
        {
            WriteFile("photos/a.txt", Encoding.UTF8.GetBytes("first"));
            WriteFile("photos/trip/b.txt", Encoding.UTF8.GetBytes("second"));
            ArchiveUploadContext context = new ArchiveUploadContext(new[] { Path.Combine(folder, "photos") });

            string url = Upload(context).Url;

            // For a single folder, the archive is named after that folder. The entries are
            // relative to the folder's parent, so they start with "photos/".
            Assert.Equal("photos.zip", context.ArchiveName);
            // The zip file made for the upload is expected to be gone once the upload completes.
            Assert.False(File.Exists(context.ArchiveFile));
            using (ZipArchive zip = new ZipArchive(new MemoryStream(new WebClient().DownloadData(url))))
            {
                Assert.Equal(new[] { "photos/a.txt", "photos/trip/b.txt" }, zip.Entries.Select(e => e.FullName).OrderBy(n => n));
                using (StreamReader reader = new StreamReader(zip.GetEntry("photos/trip/b.txt").Open()))
                {
                    Assert.Equal("second", reader.ReadToEnd());
                }
            }
        }

        [Fact]
        public void SeveralItemsGoUpAsOneArchive()
        {
            string file = WriteFile("notes.txt", Encoding.UTF8.GetBytes("n"));
            WriteFile("docs/c.txt", Encoding.UTF8.GetBytes("c"));
            // A file plus a folder gives "archive.zip". The folder's trailing separator must not
            // change the entry name "docs/c.txt".
            ArchiveUploadContext context = new ArchiveUploadContext(new[] { file, Path.Combine(folder, "docs") + Path.DirectorySeparatorChar });

            string url = Upload(context).Url;

            Assert.Equal("archive.zip", context.ArchiveName);
            using (ZipArchive zip = new ZipArchive(new MemoryStream(new WebClient().DownloadData(url))))
            {
                Assert.Equal(new[] { "docs/c.txt", "notes.txt" }, zip.Entries.Select(e => e.FullName).OrderBy(n => n));
            }
        }

        [Fact]
        public void LinkUploadLinkRedirectsToIt()
        {
            string link = "http://example.com/a page?q=1&r=2";

            string url = Upload(new LinkUploadContext(link)).Url;

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            // Following redirects is turned off so the test sees the 302 and the Location header.
            // The link has a space, "?" and "&", and it must come back unchanged.
            request.AllowAutoRedirect = false;
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                Assert.Equal(HttpStatusCode.Found, response.StatusCode);
                Assert.Equal(link, response.Headers["Location"]);
            }
        }

        [Fact]
        public void NoteUploadLinkServesTheSameText()
        {
            // The "&" and "%" must survive form encoding on the way up and return exactly as
            // written.
            string note = "Shopping: milk & eggs\n100% sure";

            string url = Upload(new TextUploadContext(note)).Url;

            WebClient client = new WebClient { Encoding = Encoding.UTF8 };
            Assert.Equal(note, client.DownloadString(url));
        }

        [Fact]
        public void TemporaryFileGoesUpUnderItsIntendedNameAndIsDeleted()
        {
            byte[] png = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 1, 2, 3 };
            string temporary = WriteFile("tmp123.tmp", png);

            string url = Upload(new TemporaryFileUploadContext(temporary, "screenshot_1.png")).Url;

            // After the upload, the temporary file is deleted.
            Assert.False(File.Exists(temporary));
            WebClient client = new WebClient();
            Assert.Equal(png, client.DownloadData(url));
            // The content type comes from the intended name "screenshot_1.png", not from the
            // temporary file's name.
            Assert.Equal("image/png", client.ResponseHeaders["Content-Type"]);
            Assert.Contains("filename=\"screenshot_1.png\"", client.ResponseHeaders["Content-Disposition"]);
        }

        [Fact]
        public void CancelEndsTheRunningUploadAndTheNextOneGoesThrough()
        {
            // without a SynchronizationContext the listeners run on the worker, inside the upload
            SynchronizationContext.SetSynchronizationContext(null);
            UploadQueue queue = new UploadQueue(service.ApiKey);
            UploadResults results = new UploadResults();
            // The handler clears itself first, so only the first progress report cancels. It runs
            // on the worker, inside the big upload.
            results.OnProgress = q =>
            {
                results.OnProgress = null;
                q.CancelCurrentUpload();
            };
            queue.AddListener(results);
            // The 16 MiB file is large, which leaves time to cancel while it is still uploading.
            string big = WriteFile("big.bin", new byte[16 * 1024 * 1024]);
            string small = WriteFile("small.txt", Encoding.UTF8.GetBytes("small"));

            queue.SubmitUpload(new SingleFileUploadContext(big));
            queue.SubmitUpload(new SingleFileUploadContext(small));

            // The big upload fails with OperationCanceledException. The small one queued behind it
            // must still succeed, so the queue keeps going after a cancel.
            UploadResults.Result cancelled = results.Next();
            Assert.IsType<OperationCanceledException>(cancelled.Error);
            Assert.Equal(big, ((SingleFileUploadContext)cancelled.Context).Filename);
            UploadResults.Result next = results.Next();
            Assert.Null(next.Error);
            Assert.Equal("small", new WebClient().DownloadString(next.Url));
        }

        [Fact]
        public void UnknownApiKeyFailsWithTheServersReason()
        {
            UploadResults.Result result = UploadResults.Submit(new UploadQueue("not-a-key"), new LinkUploadContext("http://example.com/")).Next();

            Assert.Null(result.Url);
            // The stub replies "0|Unknown API key", and the error message is expected to be the
            // text after "0|".
            Assert.Equal("Unknown API key", result.Error.Message);
        }

        [Fact]
        public void CompletedUploadSavedAsRecentDropReadsBackWhole()
        {
            // The name contains the "|" separator. CreateFromString splits into at most three
            // parts, and the name is the last part, so it comes back whole. ".MP3" is lowercased
            // and matches the audio list.
            string file = WriteFile("live|set.MP3", new byte[] { 1, 2, 3 });
            UploadResults.Result result = Upload(new SingleFileUploadContext(file));

            string line = RecentDrop.CreateFromUploadContextAndUrl(result.Context, result.Url).ToString();
            RecentDrop drop = RecentDrop.CreateFromString(line);

            Assert.Equal("live|set.MP3", drop.Text);
            Assert.Equal(result.Url, drop.Url);
            Assert.Equal(RecentDrop.LinkType.Audio, drop.Type);
        }
    }
}
