/*
 * Stand-in for the two services the program talks to, listening on http://127.0.0.1:PORT/ only.
 * The social network's sign-in (oauth/access_token) is a plain stand-in that knows the accounts it
 * was given; the file-sharing service (handshake.php, upload.php, link.php, note.php, version.php
 * and GET /CODE) is a small working replacement that keeps what it is sent in memory.
 *
 *     mono ServiceStub.exe PORT USER:PASSWORD... [--latest VERSION]
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;

namespace ServiceStub {
	public class Server {
		private class Item {
			public string Name;
			public byte[] Data;
			public string Link;
			public string Note;
		}

		private class SignIn {
			public string Username;
			public string Secret;
		}

		private readonly object MUTEX = new object();
		private readonly HttpListener listener = new HttpListener();
		private readonly string url;
		private readonly List<string> usernames = new List<string>();
		private readonly Dictionary<string, string> passwords = new Dictionary<string, string>();
		private readonly Dictionary<string, SignIn> signIns = new Dictionary<string, SignIn>();
		private readonly Dictionary<string, string> apiKeys = new Dictionary<string, string>();
		private readonly Dictionary<string, Item> items = new Dictionary<string, Item>();
		private readonly string latest;

		public static void Main(string[] args) {
			Dictionary<string, string> accounts = new Dictionary<string, string>();
			string latest = null;
			for(int i = 1; i < args.Length; i++) {
				if(args[i] == "--latest" && i + 1 < args.Length) {
					latest = args[++i];
				} else {
					string[] account = args[i].Split(new char[] { ':' }, 2);
					accounts[account[0]] = account.Length > 1 ? account[1] : "";
				}
			}

			Server server = new Server(int.Parse(args[0]), accounts, latest);
			server.Start();
			Console.WriteLine("Listening on " + server.Url);
			Thread.Sleep(Timeout.Infinite);
		}

		/// <param name="accounts">username and password of each account the sign-in takes</param>
		/// <param name="latest">what version.php answers; 0.0 where null</param>
		public Server(int port, IDictionary<string, string> accounts, string latest) {
			url = "http://127.0.0.1:" + port + "/";
			listener.Prefixes.Add(url);
			foreach(KeyValuePair<string, string> account in accounts) {
				usernames.Add(account.Key);
				passwords[account.Key] = account.Value;
			}
			this.latest = latest ?? "0.0";
		}

		public string Url {
			get { return url; }
		}

		public void Start() {
			listener.Start();
			Thread thread = new Thread(Listen);
			thread.IsBackground = true;
			thread.Start();
		}

		public void Stop() {
			listener.Close();
		}

		private void Listen() {
			while(true) {
				HttpListenerContext context;
				try {
					context = listener.GetContext();
				} catch(Exception) {
					// the listener was stopped
					return;
				}
				ThreadPool.QueueUserWorkItem(state => Handle(context));
			}
		}

		private void Handle(HttpListenerContext context) {
			try {
				HttpListenerRequest request = context.Request;
				byte[] body;
				using(MemoryStream stream = new MemoryStream()) {
					request.InputStream.CopyTo(stream);
					body = stream.ToArray();
				}
				NameValueCollection form = HttpUtility.ParseQueryString(Encoding.UTF8.GetString(body));

				switch(request.Url.AbsolutePath) {
					case "/oauth/access_token":
						AccessToken(context, form);
						break;
					case "/handshake.php":
						Handshake(context);
						break;
					case "/upload.php":
						Upload(context, body);
						break;
					case "/link.php":
						Store(context, form["api_key"], form["url"] == null ? null : new Item { Name = form["url"], Link = form["url"] });
						break;
					case "/note.php":
						Store(context, form["api_key"], form["text"] == null ? null : new Item { Name = "note.txt", Note = form["text"] });
						break;
					case "/version.php":
						Reply(context, 200, latest);
						break;
					default:
						Serve(context, request.Url.AbsolutePath.Substring(1));
						break;
				}
			} catch(Exception e) {
				// a client that went away mid-request, as a cancelled upload does
				Console.WriteLine("Request failed: " + e.Message);
				context.Response.Abort();
			}
		}

		/// <summary>
		/// xAuth: a known username and password get a new access token and secret.
		/// </summary>
		private void AccessToken(HttpListenerContext context, NameValueCollection form) {
			string username = form["x_auth_username"];
			string authorization = context.Request.Headers["Authorization"];
			string password;
			// Only the "OAuth " prefix of the Authorization header is checked here. Its signature,
			// nonce and timestamp are never verified, whereas an OAuth 1.0a provider rejects a
			// request whose HMAC-SHA1 signature does not match its consumer and token secrets.
			if(username == null || form["x_auth_mode"] != "client_auth" || authorization == null || !authorization.StartsWith("OAuth ")
					|| !passwords.TryGetValue(username, out password) || password != form["x_auth_password"]) {
				Reply(context, 401, "Invalid user name or password");
				return;
			}

			string token = NewCode(32);
			SignIn signIn = new SignIn { Username = username, Secret = NewCode(32) };
			lock(MUTEX) {
				signIns[token] = signIn;
			}
			Reply(context, 200, "oauth_token=" + token + "&oauth_token_secret=" + signIn.Secret
				+ "&user_id=" + (usernames.IndexOf(username) + 1) + "&screen_name=" + HttpUtility.UrlEncode(username));
		}

		/// <summary>
		/// A credential check that holds a token the sign-in gave out earns the account's API key,
		/// made once.
		/// </summary>
		private void Handshake(HttpListenerContext context) {
			string verify = context.Request.Headers["X-Verify-Credentials-Authorization"] ?? "";
			Match token = Regex.Match(verify, "oauth_token=\"([^\"]*)\"");
			SignIn signIn;
			lock(MUTEX) {
				// The X-Auth-Service-Provider header only has to be present, and the provider it
				// names is never called. The token is looked up in this server's own sign-ins
				// instead, whereas OAuth Echo has the service send the credentials on to that
				// provider to be verified.
				if(context.Request.Headers["X-Auth-Service-Provider"] == null || !token.Success
						|| !signIns.TryGetValue(HttpUtility.UrlDecode(token.Groups[1].Value), out signIn)) {
					Reply(context, 200, "0 The credentials could not be verified");
					return;
				}
				if(!apiKeys.ContainsKey(signIn.Username)) {
					apiKeys[signIn.Username] = NewCode(24);
				}
				Reply(context, 200, "1 " + apiKeys[signIn.Username]);
			}
		}

		/// <summary>
		/// A multipart body with one part named "uploaded": its headers, a blank line, the file's
		/// bytes, then the closing boundary.
		/// </summary>
		private void Upload(HttpListenerContext context, byte[] body) {
			Match boundary = Regex.Match(context.Request.ContentType ?? "", "boundary=(.+)$");
			if(!boundary.Success) {
				Reply(context, 200, "0|Not a multipart upload");
				return;
			}

			Encoding latin1 = Encoding.GetEncoding("ISO-8859-1");
			string text = latin1.GetString(body);
			int headersEnd = text.IndexOf("\r\n\r\n");
			int dataEnd = text.LastIndexOf("\r\n--" + boundary.Groups[1].Value + "--");
			Match disposition = Regex.Match(headersEnd < 0 ? "" : text.Substring(0, headersEnd), "name=\"uploaded\"; filename=\"([^\"]*)\"");
			if(!disposition.Success || dataEnd < headersEnd) {
				Store(context, context.Request.QueryString["api_key"], null);
				return;
			}

			byte[] data = new byte[dataEnd - headersEnd - 4];
			Buffer.BlockCopy(body, headersEnd + 4, data, 0, data.Length);
			string name = Encoding.UTF8.GetString(latin1.GetBytes(disposition.Groups[1].Value));
			Store(context, context.Request.QueryString["api_key"], new Item { Name = name, Data = data });
		}

		/// <summary>
		/// Keeps the item under a new short code and answers with its link.
		/// </summary>
		private void Store(HttpListenerContext context, string apiKey, Item item) {
			lock(MUTEX) {
				if(apiKey == null || !apiKeys.ContainsValue(apiKey)) {
					Reply(context, 200, "0|Unknown API key");
					return;
				}
				if(item == null) {
					Reply(context, 200, "0|Nothing to store");
					return;
				}

				string code = NewCode(6);
				items[code] = item;
				Reply(context, 200, "1|" + code + "|" + url + code);
			}
		}

		private void Serve(HttpListenerContext context, string code) {
			Item item;
			lock(MUTEX) {
				items.TryGetValue(code, out item);
			}

			if(item == null) {
				Reply(context, 404, "Not found");
			} else if(item.Link != null) {
				context.Response.Redirect(item.Link);
				context.Response.Close();
			} else if(item.Note != null) {
				Reply(context, 200, item.Note);
			} else {
				context.Response.ContentType = MimeMapping.GetMimeMapping(item.Name);
				context.Response.AddHeader("Content-Disposition", "inline; filename=\"" + item.Name + "\"");
				context.Response.ContentLength64 = item.Data.Length;
				context.Response.OutputStream.Write(item.Data, 0, item.Data.Length);
				context.Response.Close();
			}
		}

		private static void Reply(HttpListenerContext context, int status, string text) {
			byte[] bytes = Encoding.UTF8.GetBytes(text);
			context.Response.StatusCode = status;
			context.Response.ContentType = "text/plain; charset=utf-8";
			context.Response.ContentLength64 = bytes.Length;
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}

		private static string NewCode(int length) {
			return Guid.NewGuid().ToString("N").Substring(0, length);
		}
	}
}
