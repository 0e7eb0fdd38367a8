/*
 * One entry of the "Last drops" menu. ToString gives the one line saved in
 * Settings.Default.LastUploads, and CreateFromString reads it back.
 */
using System;
using System.IO;

namespace Windroplr.Util {
	public class RecentDrop {
		public enum LinkType {
			Image,
			Link,
			Note,
			Archive,
			Audio,
			Video,
			File
		}

		private static readonly char SEPARATOR = '|';
		/// <summary>
		/// A note is shown by its first line, cut to this many characters.
		/// </summary>
		private static readonly int MAX_NOTE_TEXT = 30;

		private static readonly string[] IMAGE_EXTENSIONS = { ".png", ".jpg", ".jpeg", ".gif", ".bmp", ".tif", ".tiff" };
		private static readonly string[] AUDIO_EXTENSIONS = { ".mp3", ".wav", ".ogg", ".wma", ".m4a", ".aac", ".flac" };
		private static readonly string[] VIDEO_EXTENSIONS = { ".avi", ".mp4", ".mov", ".mkv", ".wmv", ".mpg", ".mpeg", ".flv", ".webm" };

		private readonly LinkType type;
		private readonly string url;
		private readonly string text;

		private RecentDrop(LinkType type, string url, string text) {
			this.type = type;
			this.url = url;
			this.text = text;
		}

		public LinkType Type {
			get { return type; }
		}

		public string Url {
			get { return url; }
		}

		public string Text {
			get { return text; }
		}

		public static RecentDrop CreateFromUploadContextAndUrl(UploadContext context, string url) {
			switch(context.Type) {
				case UploadContextType.Link:
					return new RecentDrop(LinkType.Link, url, ((LinkUploadContext) context).Link);
				case UploadContextType.Text:
					string note = ((TextUploadContext) context).Text.Split('\r', '\n')[0];
					return new RecentDrop(LinkType.Note, url, note.Length > MAX_NOTE_TEXT ? note.Substring(0, MAX_NOTE_TEXT) : note);
				case UploadContextType.Archive:
					return new RecentDrop(LinkType.Archive, url, ((ArchiveUploadContext) context).ArchiveName);
				case UploadContextType.TemporaryFile:
					return CreateForFile(((TemporaryFileUploadContext) context).IntendedFilename, url);
				default:
					return CreateForFile(Path.GetFileName(((SingleFileUploadContext) context).Filename), url);
			}
		}

		/// <summary>
		/// Gives null for a line that is not one that ToString wrote.
		/// </summary>
		public static RecentDrop CreateFromString(string line) {
			if(line == null) {
				return null;
			}

			// the name comes last, so a separator inside it stays part of it
			string[] parts = line.Split(new char[] { SEPARATOR }, 3);
			LinkType type;
			if(parts.Length != 3 || !Enum.TryParse(parts[0], out type) || !Enum.IsDefined(typeof(LinkType), type)) {
				return null;
			}

			return new RecentDrop(type, parts[1], parts[2]);
		}

		public override string ToString() {
			return type.ToString() + SEPARATOR + url + SEPARATOR + text;
		}

		private static RecentDrop CreateForFile(string name, string url) {
			string extension = Path.GetExtension(name).ToLowerInvariant();
			LinkType type = LinkType.File;

			if(Array.IndexOf(IMAGE_EXTENSIONS, extension) >= 0) {
				type = LinkType.Image;
			} else if(Array.IndexOf(AUDIO_EXTENSIONS, extension) >= 0) {
				type = LinkType.Audio;
			} else if(Array.IndexOf(VIDEO_EXTENSIONS, extension) >= 0) {
				type = LinkType.Video;
			}

			return new RecentDrop(type, url, name);
		}
	}
}
