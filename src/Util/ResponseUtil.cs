/*
 * Reads a response whose leading '1' marks success and whose URL follows the last '|'.
 */
using System;
using System.Text;

namespace Windroplr.Util
{
    public class ResponseUtil
    {
        /// <summary>
        /// Tests the first byte for the character '1'. An empty array throws
        /// IndexOutOfRangeException.
        /// </summary>
        public static bool IsSuccess(byte[] response)
        {
            return response[0] == '1';
        }

        /// <summary>
        /// Unlike the string overload, this one does not check for a leading '1' before extracting
        /// the URL.
        /// </summary>
        public static string GetUrl(byte[] response)
        {
            return InternalGetUrlFromString(Encoding.UTF8.GetString(response));
        }

        public static string GetUrl(string response)
        {
            // A response that does not start with "1" gives null without looking for a URL.
            if (!response.StartsWith("1"))
            {
                return null;
            }
            return InternalGetUrlFromString(response);
        }

        private static string InternalGetUrlFromString(string response)
        {
            // Only the text after the last '|' is used, so "1|a|b|httpx" yields "httpx".
            int index = response.LastIndexOf('|');

            if (index == -1)
            {
                return null;
            }

            string url = response.Substring(index + 1);
 
            // Text after the bar that does not begin with "http" is rejected, as is a response
            // with no '|'.
            if (!url.StartsWith("http"))
            {
                return null;
            }

            return url;
        }
    }
}
