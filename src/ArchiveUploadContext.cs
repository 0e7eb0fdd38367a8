/*
 * Holds the input for an archive upload: the paths dropped by the user, passed to the constructor
 * and read-only after that, plus an archive name and archive file path that can be set later. The
 * base class receives the id and the Archive context type.
 */
using System;

namespace Windroplr
{
    public class ArchiveUploadContext : UploadContext
    {
        String archiveName;
        String archiveFile;
        String[] files;

        /// <summary>
        /// Uses the id "archive" when no id is given.
        /// </summary>
        public ArchiveUploadContext(String[] files)
            : this("archive", files)
        {
        }

        public ArchiveUploadContext(String id, String[] files)
            : base(id, UploadContextType.Archive)
        {
            this.files = files;
        }

        public String ArchiveName
        {
            get
            {
                return archiveName;
            }
            set
            {
                archiveName = value;
            }
        }

        public String ArchiveFile
        {
            get
            {
                return archiveFile;
            }
            set
            {
                archiveFile = value;
            }
        }

        public String[] Files
        {
            get
            {
                return files;
            }
        }
    }
}
