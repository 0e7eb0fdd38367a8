using System;

namespace Windroplr
{
    /// <summary>
    /// One item for the upload queue. The subclasses carry what is sent, and Type tells the queue
    /// and the listeners which kind of upload it is.
    /// </summary>
    public class UploadContext
    {
        private string id;
        private UploadContextType type;

        public UploadContext(String id, UploadContextType type)
        {
            this.id = id;
            this.type = type;
        }

        public string Id
        {
            get { return this.id; }
        }

        public UploadContextType Type
        {
            get { return this.type; }
        }
    }
}
