/*
 * Describes an upload of a temporary file as a TemporaryFile-type UploadContext, keeping the
 * file's path and the name it is meant to be uploaded under.
 */
using System;

namespace Windroplr
{
    public class TemporaryFileUploadContext : UploadContext
    {
        private string filename;
        private string intendedFilename;

        /// <summary>
        /// Uses the id "tempFile" for callers that do not give one.
        /// </summary>
        public TemporaryFileUploadContext(String filename, String intendedFilename)
            : this("tempFile", filename, intendedFilename)
        {

        }

        public TemporaryFileUploadContext(String id, String filename, String intendedFilename)
            : base(id, UploadContextType.TemporaryFile)
        {
            this.filename = filename;
            this.intendedFilename = intendedFilename;
        }

        public string Filename
        {
            get { return this.filename; }
        }

        public string IntendedFilename
        {
            get { return this.intendedFilename; }
        }
    }
}
