using System;

namespace Windroplr
{
    /// <summary>
    /// Upload context for a note written in the composer.
    /// </summary>
    public class TextUploadContext : UploadContext
    {
        private string text;

        /// <summary>
        /// Uses "text" as the context id.
        /// </summary>
        public TextUploadContext(String text)
            : this("text", text)
        {
        }

        public TextUploadContext(String id, String text)
            : base(id, UploadContextType.Text)
        {
            this.text = text;
        }

        public string Text
        {
            get { return this.text; }
        }
    }
}
