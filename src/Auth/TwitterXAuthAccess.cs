/*
 * Builds the Authorization header for a Twitter xAuth access-token request, which exchanges a
 * username and password for tokens using OAuth 1.0 with HMAC-SHA1. The constructor fixes one
 * nonce, one timestamp and two parameter sets: the oauth_* values and the x_auth_* credentials.
 * CreateSignature must run exactly once before GetOAuthHeader, because it signs both sets and adds
 * the oauth_signature entry that the header reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Security.Cryptography;


namespace Windroplr.Auth
{
    internal class TwitterXAuthAccess
    {
        private static readonly string AUTH_URL = "https://api.twitter.com/oauth/access_token";
        private static readonly string CONSUMER_KEY = "YOUR_CONSUMER_KEY";
        private static readonly string CONSUMER_SECRET = "YOUR_CONSUMER_SECRET";
        private static readonly string AUTH_MODE = "client_auth";
        private static readonly string OAUTH_HEADER = "OAuth oauth_consumer_key=\"{0}\", oauth_nonce=\"{1}\", oauth_signature_method=\"{2}\", oauth_signature=\"{3}\", oauth_timestamp=\"{4}\", oauth_token=\"{5}\", oauth_version=\"{6}\"";

        /// <summary>
        /// Assigned only inside CreateSignature.
        /// </summary>
        private HMACSHA1 hmacSha1;
        private readonly string username;
        private readonly string password;
        private readonly string method;
        private readonly string nonce;
        private readonly string timestamp;
        private readonly IDictionary<string, string> oAuthParams;
        private readonly IDictionary<string, string> requestParams;

        public TwitterXAuthAccess(string username, string password, string method)
        {
            this.username = username;
            this.password = password;
            this.method = method;

            // The nonce and timestamp are fixed per instance, so every header from one instance
            // carries the same pair.
            nonce = GenerateNonce();
            timestamp = GenerateTimestamp();
            oAuthParams = new Dictionary<string, string>();
            oAuthParams.Add("oauth_consumer_key", CONSUMER_KEY);
            oAuthParams.Add("oauth_nonce", nonce);
            oAuthParams.Add("oauth_signature_method", "HMAC-SHA1");
            oAuthParams.Add("oauth_timestamp", timestamp);
            // The empty token is still part of the signed parameters and appears in the header as
            // oauth_token="".
            oAuthParams.Add("oauth_token", "");
            oAuthParams.Add("oauth_version", "1.0");
            requestParams = new Dictionary<string, string>();
            requestParams.Add("x_auth_username", username);
            requestParams.Add("x_auth_password", password);
            requestParams.Add("x_auth_mode", AUTH_MODE);
        }

        private string GenerateTimestamp()
        {
            // Whole seconds since the Unix epoch, with the fraction dropped: an elapsed 12.9
            // seconds becomes "12".
            return ((int) (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).ToString();
        }

        private string GenerateNonce()
        {
            return CreateUuid();
        }

        public static string CreateUuid()
        {
            // The default Guid format gives 36 characters, 32 hex digits in groups separated by
            // hyphens, and the value serves as the nonce.
            return Guid.NewGuid().ToString();
        }

        /// <summary>
        /// UTF-8 bytes, then Base64; for example "a" becomes "YQ==".
        /// </summary>
        public static string EncodeBase64(string toEncode)
        {
            byte[] toEncodeAsBytes = System.Text.Encoding.UTF8.GetBytes(toEncode);
            return System.Convert.ToBase64String(toEncodeAsBytes);
        }

        public static string DecodeBase64(string toDecode)
        {
            // Convert.FromBase64String throws FormatException when the input is not valid Base64.
            byte[] todecodeByte = Convert.FromBase64String(toDecode);
            return Encoding.UTF8.GetString(todecodeByte);
        
        }

        public static string UrlEncode(string url)
        {
            return Windroplr.Util.RequestUtil.UrlEncode(url);
        }

        public void CreateSignature()
        {
            // The list holds all nine parameters, six oauth_* and three x_auth_*, each as
            // key=encoded value; oauth_signature is not there yet.
            IList<string> list = new List<string>(oAuthParams.Count + requestParams.Count);
            foreach (KeyValuePair<string, string> pair in oAuthParams)
            {
                list.Add(string.Format("{0}={1}", pair.Key, UrlEncode(pair.Value)));
            }
            foreach (KeyValuePair<string, string> pair in requestParams)
            {
                list.Add(string.Format("{0}={1}", pair.Key, UrlEncode(pair.Value)));
            }

            // The whole "key=value" strings are sorted with the default string comparer, so the
            // key decides the order.
            var paramsList = list.OrderBy(s => s);
            string paramsString = "";
            foreach (string str in paramsList)
            {
                paramsString += '&' + str;
            }
            // Each item was prefixed with '&', and Substring(1) drops the leading one; the joined
            // string is then encoded once more as the third part of the base string.
            string baseString = method + '&' + UrlEncode(AUTH_URL) + '&' + UrlEncode(paramsString.Substring(1));

            // Signed with HMAC-SHA1, keyed with the consumer secret and the (empty) token secret.
            hmacSha1 = new HMACSHA1(Encoding.ASCII.GetBytes(UrlEncode(CONSUMER_SECRET) + '&'));

            // Dictionary.Add throws ArgumentException if the key exists, so a second call on the
            // same instance fails here.
            oAuthParams.Add("oauth_signature", Convert.ToBase64String(hmacSha1.ComputeHash(Encoding.ASCII.GetBytes(baseString))));
        }

        public string GetOAuthHeader()
        {
            // Only the consumer key, nonce and signature are encoded; the signature method,
            // timestamp, token and version go into the header as they are.
            return string.Format(OAUTH_HEADER, UrlEncode(oAuthParams["oauth_consumer_key"]), UrlEncode(oAuthParams["oauth_nonce"]), oAuthParams["oauth_signature_method"], UrlEncode(oAuthParams["oauth_signature"]), oAuthParams["oauth_timestamp"], oAuthParams["oauth_token"], oAuthParams["oauth_version"]);
        }
    }
}
