/*
 * Upload context that carries a link instead of a file. The one-argument constructor gives it the
 * id "link".
 */
namespace Windroplr {
    public class LinkUploadContext : UploadContext {
	    private readonly string link;

        public LinkUploadContext(string link) : this("link", link) {
        }

        public LinkUploadContext(string id, string link) : base(id, UploadContextType.Link) {
	        this.link = link;
        }

        public string Link {
            get { return link; }
        }
    }
}
