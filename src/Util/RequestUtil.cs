/*
 * Helpers for building HTTP request bodies: a multipart form upload for one file, a Base64
 * encoder, and URL-encoded query strings.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Microsoft.Win32;

namespace Windroplr.Util {
	public class RequestUtil {
		/// <summary>
		/// Looks up the lowercased extension under HKEY_CLASSES_ROOT and reads its "Content Type"
		/// value, so ".PNG" is looked up as ".png". It falls back to application/octet-stream.
		/// </summary>
		private static string GetFileMimeType(string filename) {
			string extension = Path.GetExtension(filename).ToLower();
			using(RegistryKey regKey =
					Registry.ClassesRoot.OpenSubKey(extension)) {

				if(regKey != null && regKey.GetValue("Content Type") != null) {
					return regKey.GetValue("Content Type").ToString();
				}
			}

			return "application/octet-stream";
		}

		/// <summary>
		/// Builds a multipart/form-data body in memory with the fixed boundary 0x45boundary, which
		/// the request's Content-Type header must also name. The file field is "uploaded". The body
		/// is the header part, then the raw file bytes, then a 20-byte closing part.
		/// </summary>
		public static byte[] PostBody(string filename, string intendedFilename) {
			string fileMimeType = GetFileMimeType(filename);

			string part1 = new StringBuilder("--0x45boundary\r\n")
				.Append("Content-Disposition: form-data; name=\"uploaded\"; filename=\"" + intendedFilename + "\"\r\n")
				.Append("Content-Type: " + fileMimeType + "\r\n\r\n").ToString();

			string part2 = "\r\n--0x45boundary--\r\n";

			byte[] part1Bytes = Encoding.UTF8.GetBytes(part1);
			byte[] fileBytes = File.ReadAllBytes(filename);
			byte[] part2Bytes = Encoding.UTF8.GetBytes(part2);

			byte[] postBody = new byte[part1Bytes.Length + fileBytes.Length + part2Bytes.Length];

			Buffer.BlockCopy(part1Bytes, 0, postBody, 0, part1Bytes.Length);
			Buffer.BlockCopy(fileBytes, 0, postBody, part1Bytes.Length, fileBytes.Length);
			Buffer.BlockCopy(part2Bytes, 0, postBody, part1Bytes.Length + fileBytes.Length, part2Bytes.Length);

			return postBody;
		}

		public static string Base64Encode(string toEncode) {
			byte[] encBytes = Encoding.ASCII.GetBytes(toEncode);
			return Convert.ToBase64String(encBytes);
		}

		/// <summary>
		/// Joins the pairs as key=value&amp; and then drops the last '&amp;', so {a:1, b:2} becomes
		/// "a=1&amp;b=2", and no pairs become "".
		/// </summary>
		public static string ParametersToString(IDictionary<string, string> parameters) {
			StringBuilder qb = new StringBuilder();
			foreach(KeyValuePair<string, string> param in parameters) {
				qb.AppendFormat("{0}={1}&", UrlEncode(param.Key), UrlEncode(param.Value));
			}
			if(qb.Length > 0) {
				qb.Remove(qb.Length - 1, 1);
			}

			return qb.ToString();
		}

		/// <summary>
		/// Percent-encodes in the strict form OAuth signing expects. Hex digits are uppercased, the
		/// characters ( ) $ ! * ' are escaped as well, and ~ is left as it is, so "a b!" becomes
		/// "a%20b%21".
		/// </summary>
		public static string UrlEncode(string parameter) {
			if(string.IsNullOrEmpty(parameter)) {
				return string.Empty;
			}

			var result = Uri.EscapeDataString(parameter);
			result = System.Text.RegularExpressions.Regex.Replace(result, "(%[0-9a-f][0-9a-f])", c => c.Value.ToUpper());

			// these characters are not escaped by .NET
			result = result.Replace("(", "%28").Replace(")", "%29").Replace("$", "%24").Replace("!", "%21").Replace("*", "%2A").Replace("'", "%27");

			// these characters are escaped by .NET, but we want to leave them that way 
			result = result.Replace("%7E", "~");

			return result;
		}
	}
}
