/*
 * Result of the token exchange, a serializable data holder. The handshake reads Token,
 * TokenSecret, ScreenName and UserId from it.
 */
using System;

namespace Twitterizer {
	[Serializable]
	public class OAuthTokenResponse {
		public string Token { get; set; }

		public string TokenSecret { get; set; }

		public decimal UserId { get; set; }

		public string ScreenName { get; set; }

		public string VerificationString { get; set; }
	}
}
