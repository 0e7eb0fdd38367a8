/*
 * Checks helpers that need no server. It covers the one-part multipart body, OAuth-style parameter
 * encoding, parsing of the service's "1|code|url" replies, how RecentDrop chooses a kind and text
 * from an upload context and reads its saved line back, and the autostart entry in the current
 * user's registry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.Win32;
using Windroplr.Util;
using Xunit;

namespace Windroplr.Tests
{
    public class RulesTests
    {
        [Fact]
        public void PostBodyWrapsTheFileInOneMultipartPart()
        {
            string file = Path.GetTempFileName();
            File.WriteAllBytes(file, Encoding.UTF8.GetBytes("abc"));
            try
            {
                // The second argument, not the temporary file's own name, becomes the filename in
                // the part's header. The file's bytes sit between the blank line and a CRLF before
                // the closing boundary.
                Assert.Equal("--0x45boundary\r\n"
                    + "Content-Disposition: form-data; name=\"uploaded\"; filename=\"shown.txt\"\r\n"
                    + "Content-Type: application/octet-stream\r\n\r\n"
                    + "abc\r\n--0x45boundary--\r\n", Encoding.UTF8.GetString(RequestUtil.PostBody(file, "shown.txt")));
            }
            finally
            {
                // The finally block removes the temporary file even when the assertion throws.
                File.Delete(file);
            }
        }

        [Fact]
        public void ParametersAreJoinedAndEncodedForOAuth()
        {
            Dictionary<string, string> parameters = new Dictionary<string, string> { { "api_key", "k 1" }, { "url", "http://a.b/?x=1&y=(2)!*'~" } };

            // Keys and values are both encoded. "!", "*", "'", "(" and ")" are escaped while "~"
            // stays as it is.
            Assert.Equal("api_key=k%201&url=http%3A%2F%2Fa.b%2F%3Fx%3D1%26y%3D%282%29%21%2A%27~", RequestUtil.ParametersToString(parameters));
            // The encoding works on UTF-8 bytes, so "ü" gives %C3%BC, and null gives the empty
            // string.
            Assert.Equal("%C3%BC%24", RequestUtil.UrlEncode("ü$"));
            Assert.Equal("", RequestUtil.UrlEncode(null));
        }

        [Fact]
        public void ReplyIsReadForSuccessAndLink()
        {
            byte[] success = Encoding.UTF8.GetBytes("1|abc|http://127.0.0.1:1/abc");
            byte[] failure = Encoding.UTF8.GetBytes("0|Unknown API key");

            Assert.True(ResponseUtil.IsSuccess(success));
            Assert.Equal("http://127.0.0.1:1/abc", ResponseUtil.GetUrl(success));
            Assert.False(ResponseUtil.IsSuccess(failure));
            // A URL is returned only when the first field is "1" and a third field exists. "1 abc"
            // uses a space instead of "|", so it yields none.
            Assert.Null(ResponseUtil.GetUrl("0|abc|http://127.0.0.1:1/abc"));
            Assert.Null(ResponseUtil.GetUrl(Encoding.UTF8.GetBytes("1|abc")));
            Assert.Null(ResponseUtil.GetUrl(Encoding.UTF8.GetBytes("1 abc")));
        }

        [Theory]
        [InlineData("photo.JPG", RecentDrop.LinkType.Image)]
        [InlineData("song.mp3", RecentDrop.LinkType.Audio)]
        [InlineData("clip.Mp4", RecentDrop.LinkType.Video)]
        [InlineData("report.pdf", RecentDrop.LinkType.File)]
        public void FileKindFollowsTheExtension(string name, RecentDrop.LinkType kind)
        {
            // CreateForFile lowercases the extension, so ".JPG" matches ".jpg". The single-file
            // case takes the name from the path, and the temporary case takes the intended name,
            // so "x.tmp" plays no part.
            Assert.Equal(kind, RecentDrop.CreateFromUploadContextAndUrl(new SingleFileUploadContext(Path.Combine("dir", name)), "u").Type);
            Assert.Equal(kind, RecentDrop.CreateFromUploadContextAndUrl(new TemporaryFileUploadContext("x.tmp", name), "u").Type);
        }

        [Fact]
        public void KindAndNameFollowTheContext()
        {
            ArchiveUploadContext archive = new ArchiveUploadContext(new[] { "a.png" }) { ArchiveName = "a.png.zip" };
            RecentDrop note = RecentDrop.CreateFromUploadContextAndUrl(new TextUploadContext("A rather long first line of the note\nsecond"), "u");

            Assert.Equal(RecentDrop.LinkType.Archive, RecentDrop.CreateFromUploadContextAndUrl(archive, "u").Type);
            Assert.Equal("a.png.zip", RecentDrop.CreateFromUploadContextAndUrl(archive, "u").Text);
            Assert.Equal(RecentDrop.LinkType.Link, RecentDrop.CreateFromUploadContextAndUrl(new LinkUploadContext("http://x.png"), "u").Type);
            Assert.Equal(RecentDrop.LinkType.Note, note.Type);
            // The first line is cut to MAX_NOTE_TEXT (30) characters: "A rather long first line of
            // the note" becomes "A rather long first line of th".
            Assert.Equal("A rather long first line of th", note.Text);
            Assert.Equal(note.Text, RecentDrop.CreateFromString(note.ToString()).Text);
        }

        [Fact]
        public void UnreadableLinesGiveNull()
        {
            Assert.Null(RecentDrop.CreateFromString(null));
            // With no separator the split gives one part, not three.
            Assert.Null(RecentDrop.CreateFromString("http://only-a-link"));
            Assert.Null(RecentDrop.CreateFromString("Picture|http://x|name"));
            // Enum.TryParse accepts "42" as a number, but no LinkType member has that value, so
            // IsDefined rejects it.
            Assert.Null(RecentDrop.CreateFromString("42|http://x|name"));
        }

        [Fact]
        public void StartWithWindowsEntryIsSetAndRemoved()
        {
            // This makes sure the Run key exists and starts from the unset state. The test writes
            // to the real registry of the user running it.
            Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run").Close();
            RegistryUtil.UnsetAutoStart();
            Assert.False(RegistryUtil.IsAutoStartEnabled());

            RegistryUtil.SetAutoStart(@"C:\Program Files\windroplr\windroplr.exe");
            Assert.True(RegistryUtil.IsAutoStartEnabled());

            RegistryUtil.UnsetAutoStart();
            Assert.False(RegistryUtil.IsAutoStartEnabled());
            // The second unset runs when no entry exists, and it must not throw. It also leaves
            // the registry as it was before the test.
            RegistryUtil.UnsetAutoStart();
        }
    }
}
