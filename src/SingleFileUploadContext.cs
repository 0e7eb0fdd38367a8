using System;

namespace Windroplr
{
    /// <summary>
    /// Upload context for one file, sent under its own name.
    /// </summary>
    public class SingleFileUploadContext : UploadContext
    {
        private string filename;

        /// <summary>
        /// Uses "file" as the context id.
        /// </summary>
        public SingleFileUploadContext(String filename)
            : this("file", filename)
        {
        }

        public SingleFileUploadContext(String id, String filename)
            : base(id, UploadContextType.File)
        {
            this.filename = filename;
        }

        public string Filename
        {
            get { return this.filename; }
        }
    }
}
