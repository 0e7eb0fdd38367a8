/*
 * Tests the sign-in path and the OAuth signing. The first two tests run a real handshake against
 * the stub server that the "service" collection shares. One checks that the right password gives
 * the fixture's API key and that an upload accepts it; the other checks that a wrong password
 * brings back the server's refusal text. The last two parse an Authorization header into decoded
 * name/value pairs and rebuild the OAuth base string by hand: the method, the URL without its
 * query, and the sorted, percent-encoded parameters. They then compare an HMAC-SHA1 over that
 * string with the header's signature.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Twitterizer;
using Xunit;

namespace Windroplr.Tests
{
    [Collection("service")]
    public class AccountTests
    {
        private readonly ServiceFixture service;

        public AccountTests(ServiceFixture service)
        {
            this.service = service;
        }

        [Fact]
        public void RightPasswordGivesTheKeyThatTheServiceTakesForUploads()
        {
            HandshakeResult result = HandshakeResult.Run(ServiceFixture.USERNAME, ServiceFixture.PASSWORD);

            Assert.Null(result.Error);
            // The stub makes an account's API key once and then returns that same key, so a second
            // handshake for the fixture's user must give the key the fixture already holds.
            Assert.Equal(service.ApiKey, result.ApiKey);
            UploadResults.Result upload = UploadResults.Submit(new UploadQueue(result.ApiKey), new LinkUploadContext("http://example.com/")).Next();
            Assert.Null(upload.Error);
        }

        [Fact]
        public void WrongPasswordFailsWithTheRefusal()
        {
            HandshakeResult result = HandshakeResult.Run(ServiceFixture.USERNAME, "wrong");

            Assert.Null(result.ApiKey);
            // The stub sends this text with status 401 from oauth/access_token, and the test
            // expects the handshake's exception message to carry it.
            Assert.Contains("Invalid user name or password", result.Error.Message);
        }

        private static string Encode(string value)
        {
            // Uri.EscapeDataString percent-encodes reserved characters, so a space becomes %20 and
            // "@" becomes %40, as the expected parameter strings below show.
            return Uri.EscapeDataString(value);
        }

        private static Dictionary<string, string> OAuthValues(string header)
        {
            Assert.StartsWith("OAuth ", header);
            // Each name="value" pair becomes one entry with its value percent-decoded. "OAuth"
            // itself is not matched because no "=" follows it, and a repeated name would make
            // ToDictionary throw.
            return Regex.Matches(header, "(\\w+)=\"([^\"]*)\"").Cast<Match>()
                .ToDictionary(m => m.Groups[1].Value, m => Uri.UnescapeDataString(m.Groups[2].Value));
        }

        private static void AssertHmacSha1(string key, string baseString, string signature)
        {
            // The key and the base string are read as ASCII. After percent-encoding they hold only
            // ASCII characters.
            using (HMACSHA1 hmac = new HMACSHA1(Encoding.ASCII.GetBytes(key)))
            {
                Assert.Equal(Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(baseString))), signature);
            }
        }

        [Fact]
        public void XAuthHeaderIsSignedOverTheSignInParameters()
        {
            Windroplr.Auth.TwitterXAuthAccess access = new Windroplr.Auth.TwitterXAuthAccess("bob smith", "p@ss", "POST");
            access.CreateSignature();
            Dictionary<string, string> oauth = OAuthValues(access.GetOAuthHeader());

            // The parameters are sorted by name, as the OAuth base string requires. oauth_token
            // stays in the string with an empty value because there is no token before sign-in.
            // The x_auth values are encoded, so "p@ss" becomes "p%40ss".
            string parameters = string.Join("&", new[]
            {
                "oauth_consumer_key=" + Encode(oauth["oauth_consumer_key"]),
                "oauth_nonce=" + Encode(oauth["oauth_nonce"]),
                "oauth_signature_method=HMAC-SHA1",
                "oauth_timestamp=" + oauth["oauth_timestamp"],
                "oauth_token=",
                "oauth_version=1.0",
                "x_auth_mode=client_auth",
                "x_auth_password=p%40ss",
                "x_auth_username=bob%20smith",
            });
            Assert.Equal("1.0", oauth["oauth_version"]);
            // The expected signing key is the consumer secret, then "&", then nothing, because no
            // token secret exists yet.
            AssertHmacSha1("YOUR_CONSUMER_SECRET&", "POST&" + Encode("https://api.twitter.com/oauth/access_token") + "&" + Encode(parameters), oauth["oauth_signature"]);
        }

        [Fact]
        public void SignatureIsHmacSha1OverTheOAuthBaseString()
        {
            OAuthTokens tokens = new OAuthTokens { ConsumerKey = "ck", ConsumerSecret = "cs secret", AccessToken = "at", AccessTokenSecret = "ats" };
            // The query parameters z and a must be merged into the signed parameters in sorted
            // order and left out of the base string's URL, so "a=first" comes first and "z=last"
            // comes last.
            WebRequestBuilder builder = new WebRequestBuilder(new Uri("http://localhost:8080/1/verify.xml?z=last&a=first"), HTTPVerb.POST, tokens);
            builder.Parameters.Add("x_auth_username", "bob smith");

            HttpWebRequest request = builder.PrepareRequest();
            string header = builder.GenerateAuthorizationHeader();

            // The header put on the request and the one generated afterwards must match, so the
            // nonce and timestamp must not change between the two calls.
            Assert.Equal(header, request.Headers[HttpRequestHeader.Authorization]);
            Dictionary<string, string> oauth = OAuthValues(header);
            Assert.Equal("HMAC-SHA1", oauth["oauth_signature_method"]);
            Assert.Equal("at", oauth["oauth_token"]);
            Assert.Equal("ck", oauth["oauth_consumer_key"]);

            string parameters = string.Join("&", new[]
            {
                "a=first",
                "oauth_consumer_key=ck",
                "oauth_nonce=" + Encode(oauth["oauth_nonce"]),
                "oauth_signature_method=HMAC-SHA1",
                "oauth_timestamp=" + oauth["oauth_timestamp"],
                "oauth_token=at",
                "oauth_version=" + oauth["oauth_version"],
                "x_auth_username=bob%20smith",
                "z=last",
            });
            // Both secrets are percent-encoded before they are joined, so "cs secret" and "ats"
            // give the key "cs%20secret&ats".
            AssertHmacSha1("cs%20secret&ats", "POST&" + Encode("http://localhost:8080/1/verify.xml") + "&" + Encode(parameters), oauth["oauth_signature"]);
        }
    }
}
