using System;
using System.Net;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    /// <summary>
    /// Short addresses for the links sent to customers (SMS, e-mail): the shortening service takes
    /// the address (POST, form field "url") and answers with the short one as text.
    /// </summary>
    public static class XDUrlShortnerServiceManager
    {
        /// <summary>Address of the shortening service.</summary>
        public static string ServiceUrl { get; set; } = "http://localhost:8448/shorten";

        /// <summary>
        /// The short address of url; url itself when it is empty or the service cannot shorten it,
        /// so that a link is always sent.
        /// </summary>
        public static string GetShortURL(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return url;
            }

            try
            {
                using (var client = new WebClient())
                {
                    client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                    string shortUrl = client.UploadString(ServiceUrl, "POST", "url=" + Uri.EscapeDataString(url));
                    shortUrl = shortUrl?.Trim();
                    return Uri.IsWellFormedUriString(shortUrl, UriKind.Absolute) ? shortUrl : url;
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return url;
            }
        }
    }
}
