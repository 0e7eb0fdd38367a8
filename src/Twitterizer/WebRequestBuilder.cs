/*
 * Builds a request signed as OAuth 1.0a with HMAC-SHA1. Parameters holds the request's own
 * parameters, which are signed too; PrepareRequest makes a new nonce and timestamp, signs, and
 * gives the request with its Authorization header.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;

using Windroplr.Util;

namespace Twitterizer {
	public class WebRequestBuilder {
		private readonly Uri requestUri;
		private readonly HTTPVerb verb;
		private readonly OAuthTokens tokens;
		private readonly Dictionary<string, string> parameters = new Dictionary<string, string>();
		private SortedDictionary<string, string> oauthParameters;

		public WebRequestBuilder(Uri requestUri, HTTPVerb verb, OAuthTokens tokens) {
			this.requestUri = requestUri;
			this.verb = verb;
			this.tokens = tokens;
		}

		public Dictionary<string, string> Parameters {
			get { return parameters; }
		}

		public HttpWebRequest PrepareRequest() {
			oauthParameters = new SortedDictionary<string, string>(StringComparer.Ordinal);
			oauthParameters.Add("oauth_consumer_key", tokens.ConsumerKey);
			oauthParameters.Add("oauth_nonce", Guid.NewGuid().ToString("N"));
			oauthParameters.Add("oauth_signature_method", "HMAC-SHA1");
			oauthParameters.Add("oauth_timestamp", ((long) (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).ToString());
			if(!string.IsNullOrEmpty(tokens.AccessToken)) {
				oauthParameters.Add("oauth_token", tokens.AccessToken);
			}
			oauthParameters.Add("oauth_version", "1.0");
			oauthParameters.Add("oauth_signature", GenerateSignature());

			HttpWebRequest request = (HttpWebRequest) WebRequest.Create(requestUri);
			request.Method = verb.ToString();
			request.Headers[HttpRequestHeader.Authorization] = GenerateAuthorizationHeader();
			return request;
		}

		/// <summary>
		/// The OAuth header of the request that PrepareRequest signed.
		/// </summary>
		public string GenerateAuthorizationHeader() {
			return "OAuth " + string.Join(", ", oauthParameters.Select(p => RequestUtil.UrlEncode(p.Key) + "=\"" + RequestUtil.UrlEncode(p.Value) + "\""));
		}

		/// <summary>
		/// HMAC-SHA1 over the base string: the method, the URL without its query, and every oauth,
		/// query and request parameter encoded and sorted by name and value; keyed with the consumer
		/// secret and the token secret.
		/// </summary>
		private string GenerateSignature() {
			List<KeyValuePair<string, string>> all = new List<KeyValuePair<string, string>>(oauthParameters);
			all.AddRange(parameters);
			var query = HttpUtility.ParseQueryString(requestUri.Query);
			foreach(string key in query.AllKeys) {
				all.Add(new KeyValuePair<string, string>(key, query[key]));
			}

			string normalized = string.Join("&", all
				.Select(p => new KeyValuePair<string, string>(RequestUtil.UrlEncode(p.Key), RequestUtil.UrlEncode(p.Value)))
				.OrderBy(p => p.Key, StringComparer.Ordinal).ThenBy(p => p.Value, StringComparer.Ordinal)
				.Select(p => p.Key + "=" + p.Value));
			string url = requestUri.GetLeftPart(UriPartial.Path);
			string baseString = verb + "&" + RequestUtil.UrlEncode(url) + "&" + RequestUtil.UrlEncode(normalized);
			string signingKey = RequestUtil.UrlEncode(tokens.ConsumerSecret) + "&" + RequestUtil.UrlEncode(tokens.AccessTokenSecret);

			using(HMACSHA1 hmac = new HMACSHA1(Encoding.ASCII.GetBytes(signingKey))) {
				return Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(baseString)));
			}
		}
	}
}
