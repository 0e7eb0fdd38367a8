/*
 * The HTTP methods a WebRequestBuilder signs and sends.
 */
namespace Twitterizer {
	public enum HTTPVerb {
		GET,
		POST
	}
}
