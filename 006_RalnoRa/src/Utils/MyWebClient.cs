/*
 * Checks whether a URL answers, by overriding WebClient's request and response hooks. The
 * overrides record any exception in _exception instead of throwing, and VerifyUrlWithError checks
 * that field after each step. HeadOnly turns GET requests into HEAD so the body is not downloaded.
 * Both fields belong to the instance and are overwritten on every check.
 */
using System;
using System.Net;

namespace RalnoRa.Utils
{
    public class MyWebClient : WebClient
    {
        private Exception _exception;

        public bool HeadOnly { get; set; }

        public bool VerifyUrl(string url, bool headOnly = true)
        {
            // A relative or malformed URL returns false without sending any request.
            if (Uri.TryCreate(url, UriKind.Absolute, out var uri))
            {
                return VerifyUrlWithError(uri, headOnly) == null;
            }

            return false;
        }

        public Exception VerifyUrlWithError(Uri uri, bool headOnly = true)
        {
            // Cleared first so an error from a previous check on this instance is not reported
            // again.
            _exception = null;
            HeadOnly = headOnly;
            var webRequest = GetWebRequest(uri);
            WebResponse webResponse = null;
            if (webRequest != null && _exception == null)
            {
                webResponse = GetWebResponse(webRequest);
            }

            if (_exception == null)
            {
                // A missing request or response with no recorded exception is reported as a
                // generic "Unknown" exception, so a null return always means success.
                if (webRequest == null ||
                    webResponse == null)
                {
                    _exception = new Exception("Unknown");
                }
            }
            // The response is closed to release its connection.
            webResponse?.Close();
            return _exception;
        }


        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest req;
            try
            {
                req = (WebRequest)base.GetWebRequest(address);

                // Only GET is switched to HEAD; other methods pass through unchanged.
                if (HeadOnly && req.Method == "GET")
                {
                    req.Method = "HEAD";
                }

                return req;
            }
            catch (WebException ex)
            {
                _exception = ex;
            }
            catch (Exception e)
            {
                _exception = e;
            }
            return null;
           
        }

        protected override WebResponse GetWebResponse(WebRequest request)
        {
            WebResponse res = null;
            try
            {
                res = base.GetWebResponse(request);
            }
            catch (WebException ex)
            {
                _exception = ex;
            }
            catch (Exception e)
            {
                _exception = e;
            }

            return res;
        }

    }
}
