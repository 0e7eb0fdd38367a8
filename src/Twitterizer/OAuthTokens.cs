/*
 * The consumer's key and secret and, once signed in, the user's access token and secret that sign a
 * request.
 */
using System;

namespace Twitterizer {
	[Serializable]
	public class OAuthTokens {
		public string ConsumerKey { get; set; }

		public string ConsumerSecret { get; set; }

		public string AccessToken { get; set; }

		public string AccessTokenSecret { get; set; }
	}
}
