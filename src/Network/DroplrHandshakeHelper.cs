/*
 * Signs the user in to the social network on a background thread and trades that sign-in for the
 * file-sharing service's API key. The constructor only prepares the worker thread, and DoHandshake
 * starts it. The thread exchanges the username and password for access tokens, then signs a
 * credential-check request without sending it. It passes that signature in headers to the
 * handshake URL, and the service checks it there. The result reaches the listener through
 * HandshakeComplete or HandshakeFailed, both called on the worker thread rather than the caller's
 * thread.
 */
using Twitterizer;
using System.Threading;
using System;
using System.Net;

using Windroplr.Util;

namespace Windroplr.Network {
    public class DroplrHandshakeHelper {
        // Twitterizer OAuth credentials for windroplr
        private static readonly string CONSUMER_KEY = "YOUR_TWITTER_CONSUMER_KEY";
        private static readonly string CONSUMER_SECRET = "YOUR_TWITTER_CONSUMER_SECRET";

        // URL to verify whether we are allowed to get a new key
        private static readonly string TWITTER_AUTH_URL = "https://api.twitter.com/1/account/verify_credentials.xml";
        private static readonly Uri TWITTER_AUTH_URI = new Uri(TWITTER_AUTH_URL);

        /// <summary>
        /// Receives the signed credential-check headers and answers with a status character
        /// followed by the key or an error text.
        /// </summary>
        private static string DROPLR_HANDSHAKE_URL {
            get { return Windroplr.Properties.Settings.Default.ApiUrl + "handshake.php"; }
        }

        private readonly string username;
        private readonly string password;
        private readonly IDroplrHandshakeListener listener;
        /// <summary>
        /// Created in the constructor but left unstarted until DoHandshake, so one helper runs at
        /// most one handshake.
        /// </summary>
        private readonly Thread thread;

        private bool started;
        private bool cancelled;

        public DroplrHandshakeHelper(string username, string password, IDroplrHandshakeListener listener) {
            this.username = username;
            this.password = password;
            this.listener = listener;

            thread = new Thread(this.GetOAuthToken);
        }


        /// <summary>
        /// Calls after the first one return early, because a thread can only be started once.
        /// </summary>
        public void DoHandshake() {
            if(started) {
                return;
            }
            started = true;

            thread.Start();
        }

        /// <summary>
        /// Aborting raises ThreadAbortException inside GetOAuthToken, which logs it and does not
        /// notify the listener.
        /// </summary>
        public void Cancel() {
            if(cancelled) {
                return;
            }
            cancelled = true;

            thread.Abort();
        }

        private void GetOAuthToken() {
            try {
                OAuthTokenResponse response;
                try {
                    // xAuth exchange: the plain username and password are swapped for an access
                    // token and secret. An exception here is reported as a failure and ends the
                    // thread.
                    response = XAuthUtility.GetAccessTokens(CONSUMER_KEY, CONSUMER_SECRET, username, password);
                } catch(Exception e) {
                    Console.WriteLine("Failed to authenticate with twitter: " + e.Message);
                    listener.HandshakeFailed(this, e);
                    return;
                }

                Console.WriteLine("Valid twitter credentials!");
                Console.WriteLine("ScreenName: " + response.ScreenName);
                Console.WriteLine("UserId: " + response.UserId);

                OAuthTokens tokens = new OAuthTokens();
                tokens.ConsumerKey = CONSUMER_KEY;
                tokens.ConsumerSecret = CONSUMER_SECRET;
                tokens.AccessToken = response.Token;
                tokens.AccessTokenSecret = response.TokenSecret;

                // The request is prepared only to produce a signed OAuth Authorization header for
                // the credential-check URL. It is never sent from here.
                WebRequestBuilder webRequestBuilder = new WebRequestBuilder(TWITTER_AUTH_URI, HTTPVerb.GET, tokens);
                webRequestBuilder.PrepareRequest();

                string authHeader = webRequestBuilder.GenerateAuthorizationHeader();

                WebClient wc = new WebClient();
                wc.Headers["Content-Type"] = "application/x-www-form-urlencoded";
                // These two headers let the handshake server make the signed credential check
                // itself, so it learns the account without receiving the password.
                wc.Headers["X-Verify-Credentials-Authorization"] = authHeader;
                wc.Headers["X-Auth-Service-Provider"] = TWITTER_AUTH_URL;
                try {
                    String result = wc.UploadString(DROPLR_HANDSHAKE_URL, "source_name=windroplr");
                    // The first character is the status, and the payload starts at index 2. For
                    // example, a reply of "1 abcd" gives the key "abcd".
                    if(result[0] == '1') {
                        Console.WriteLine("Droplr API key successfully retrieved");
	                    listener.HandshakeComplete(this, result.Substring(2));
                    }
                    else {
                        Console.WriteLine("Failed to obtain Droplr API key: " + result);
                        listener.HandshakeFailed(this, new Exception("Droplr API key retrieval failed: " + result.Substring(2)));
                    }
                }catch(WebException we) {
                    Console.WriteLine("Failed to obtain Droplr API key: " + we.Message);
                    listener.HandshakeFailed(this, we);
                    return;
                } finally {
                    wc.Dispose();
                }
            } catch (ThreadAbortException tae) {
                Console.WriteLine("Handshake operation aborted: " + tae.Message);
            } catch(Exception e) {
                Console.WriteLine("Handshake error: " + e.Message);
                listener.HandshakeFailed(this, e);
            }
        }
    }
}
