/*
 * Signs in with xAuth: the username and password are posted, signed with the consumer's key, to
 * {SignInUrl}oauth/access_token, and the reply carries the user's access token and secret.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

using Windroplr.Properties;
using Windroplr.Util;

namespace Twitterizer {
	public class XAuthUtility {
		/// <summary>
		/// Throws with the service's reason when it refuses the sign-in.
		/// </summary>
		public static OAuthTokenResponse GetAccessTokens(string consumerKey, string consumerSecret, string username, string password) {
			OAuthTokens tokens = new OAuthTokens();
			tokens.ConsumerKey = consumerKey;
			tokens.ConsumerSecret = consumerSecret;

			// Adding the xAuth values to Parameters makes PrepareRequest include them in the
			// signature, and the same dictionary then becomes the form body.
			WebRequestBuilder builder = new WebRequestBuilder(new Uri(Settings.Default.SignInUrl + "oauth/access_token"), HTTPVerb.POST, tokens);
			builder.Parameters.Add("x_auth_username", username);
			builder.Parameters.Add("x_auth_password", password);
			builder.Parameters.Add("x_auth_mode", "client_auth");

			// This must come after the parameters are added, since the signature is computed here
			// over them.
			HttpWebRequest request = builder.PrepareRequest();
			request.ContentType = "application/x-www-form-urlencoded";
			byte[] body = Encoding.UTF8.GetBytes(RequestUtil.ParametersToString(builder.Parameters));

			string reply;
			try {
				using(Stream stream = request.GetRequestStream()) {
					stream.Write(body, 0, body.Length);
				}
				using(WebResponse response = request.GetResponse()) {
					reply = ReadText(response);
				}
			} catch(WebException e) {
				// Without a response, such as on a connection failure, the original exception is
				// rethrown unchanged; with one, the service's reply body becomes the message.
				if(e.Response == null) {
					throw;
				}
				throw new Exception("Sign-in refused: " + ReadText(e.Response), e);
			}

			NameValueCollection values = HttpUtility.ParseQueryString(reply);
			// The token and secret are required. ScreenName may end up null, and UserId keeps its
			// default when user_id is missing or not a number.
			if(values["oauth_token"] == null || values["oauth_token_secret"] == null) {
				throw new Exception("Sign-in gave no access token: " + reply);
			}

			OAuthTokenResponse tokenResponse = new OAuthTokenResponse();
			tokenResponse.Token = values["oauth_token"];
			tokenResponse.TokenSecret = values["oauth_token_secret"];
			tokenResponse.ScreenName = values["screen_name"];
			decimal userId;
			if(decimal.TryParse(values["user_id"], out userId)) {
				tokenResponse.UserId = userId;
			}
			return tokenResponse;
		}

		private static string ReadText(WebResponse response) {
			using(StreamReader reader = new StreamReader(response.GetResponseStream())) {
				return reader.ReadToEnd();
			}
		}
	}
}
