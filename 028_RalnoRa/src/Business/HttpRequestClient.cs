/*
 * Wraps HttpWebRequest in four verb methods (POST, PUT, GET and DELETE), each of which returns a
 * RequestResponse instead of throwing. Each call creates its own request with a 5000 ms timeout.
 * It can swap in a caller-supplied header collection, writes the body for POST and PUT, and reads
 * the reply text. Any exception is turned into ResponseCode 900, with the exception message in
 * ErrorDescription, after CloseErrorResponse releases any error reply. This includes the
 * WebException that HttpWebRequest raises for 4xx and 5xx replies. The class holds no fields, so
 * one instance can serve any number of calls.
 */
using System;
using System.IO;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RalnoRa.Entities;

namespace RalnoRa.Business
{
    public class HttpRequestClient
    {
        public HttpRequestClient()
        {
        }

        /// <summary>
        /// Closes the error response a WebException carries, so its connection is released.
        /// </summary>
        private static void CloseErrorResponse(Exception ex)
        {
            // Only a WebException can carry a response. Any other exception type, or a
            // WebException with no reply (such as a timeout or a name lookup failure), leaves
            // nothing to close.
            WebException webException = ex as WebException;
            if (webException != null && webException.Response != null)
            {
                webException.Response.Close();
            }
        }

        public RequestResponse Post(string url, string data, string contentType = "application/json;charset=UTF-8", WebHeaderCollection headerCollection = null)
        {
            RequestResponse requestResult = new RequestResponse();
            string responseContent = "";

            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                // Timeout is in milliseconds: 5000 gives GetRequestStream and GetResponse five
                // seconds each before they throw a WebException, which the catch maps to 900.
                req.Timeout = 5000;
                req.ContentType = contentType;
                req.Method = "POST";

                if (headerCollection != null)
                {
                    // Replaces the whole header collection, which drops the ContentType set
                    // above, so ContentType is set again after the supplied collection.
                    req.Headers = headerCollection;                    
                    req.ContentType = contentType;
                }

                
                // The writer is disposed before GetResponse, which closes the request stream, so
                // the body is complete before the reply is requested. StreamWriter's default UTF-8
                // encoding matches the charset in the default content type.
                using (var streamWriter = new StreamWriter(req.GetRequestStream()))
                {
                    streamWriter.Write(data);
                }

                // Read response
                HttpWebResponse webResponse = (HttpWebResponse)req.GetResponse();

                using (var streamReader = new StreamReader(webResponse.GetResponseStream()))
                {
                    responseContent = streamReader.ReadToEnd();
                }

                // Statuses that make GetResponse throw, such as 404 or 500, never reach this line.
                // The caller sees 900 for them, not the server's code.
                requestResult.ResponseCode = (int)webResponse.StatusCode;
                requestResult.Response = responseContent;
                requestResult.ErrorDescription = "";

                return requestResult;

            }
            catch (Exception ex)
            {
                // Example: a server answering 500 makes GetResponse throw. The error reply is
                // closed here, and the caller receives ResponseCode 900, an empty Response and the
                // WebException message.
                CloseErrorResponse(ex);

                requestResult.ResponseCode = 900;
                // responseContent is assigned only after ReadToEnd completes, so it is normally
                // still empty here.
                requestResult.Response = responseContent;
                requestResult.ErrorDescription = ex.Message;

                return requestResult;
            }        
        }

        public RequestResponse Put(string url, string data, string contentType = "application/json;charset=UTF-8", WebHeaderCollection headerCollection = null)
        {
            RequestResponse requestResult = new RequestResponse();
            string responseContent = "";

            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                req.Timeout = 5000;
                req.ContentType = contentType;
                req.Method = "PUT";

                if (headerCollection != null)
                {
                    // As in Post, assigning Headers replaces the whole collection, so ContentType
                    // is applied again after it.
                    req.Headers = headerCollection;
                    req.ContentType = contentType;
                }
                                
                using (var streamWriter = new StreamWriter(req.GetRequestStream()))
                {
                    streamWriter.Write(data);
                }

                // Read response
                HttpWebResponse webResponse = (HttpWebResponse)req.GetResponse();

                using (var streamReader = new StreamReader(webResponse.GetResponseStream()))
                {
                    responseContent = streamReader.ReadToEnd();
                }

                requestResult.ResponseCode = (int)webResponse.StatusCode;
                requestResult.Response = responseContent;
                requestResult.ErrorDescription = "";

                return requestResult;

            }
            catch (Exception ex)
            {
                CloseErrorResponse(ex);

                requestResult.ResponseCode = 900;
                requestResult.Response = responseContent;
                requestResult.ErrorDescription = ex.Message;

                return requestResult;
            }
        }

        public RequestResponse Get(string url, string contentType = "application/json;charset=UTF-8", WebHeaderCollection headerCollection = null)
        {
            RequestResponse requestResult = new RequestResponse();
            string responseContent = "";

            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);                
                req.Timeout = 5000;
                // ContentType is set the same way as for Post, even though a GET writes no body.
                req.ContentType = contentType;
                req.Method = "GET";

                if (headerCollection != null)
                {
                    req.Headers = headerCollection;
                    req.ContentType = contentType;
                }

                // Get Response
                using (HttpWebResponse response = (HttpWebResponse)req.GetResponse())
                {
                    using (Stream stream = response.GetResponseStream())
                    {
                        using (StreamReader sr = new StreamReader(stream))
                        {
                            responseContent = sr.ReadToEnd();
                        }
                    }

                    // StatusCode is read inside the using block, while the response is still open.
                    requestResult.ResponseCode = (int)response.StatusCode;
                }

                
                
                requestResult.Response = responseContent;
                requestResult.ErrorDescription = "";

                return requestResult;

            }
            catch (Exception ex)
            {
                CloseErrorResponse(ex);

                requestResult.ResponseCode = 900;
                requestResult.Response = responseContent;
                requestResult.ErrorDescription = ex.Message;

                return requestResult;
            }
        }

        public RequestResponse Delete(string url, WebHeaderCollection headerCollection = null)
        {
            RequestResponse requestResult = new RequestResponse();

            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);

                // Headers is replaced before Timeout and Method are set. Those two are request
                // properties, not entries of the header collection, so the replacement does not
                // clear them. No ContentType is set, because DELETE sends no body.
                if (headerCollection != null)
                {
                    req.Headers = headerCollection;
                }

                req.Timeout = 5000;
                req.Method = "DELETE";

                HttpWebResponse webResponse = (HttpWebResponse)req.GetResponse();
                
                requestResult.ResponseCode = (int)webResponse.StatusCode;
                // Only the status is needed, so the response is closed without reading its body,
                // and Response is always empty for Delete.
                webResponse.Close();
                requestResult.Response = "";
                requestResult.ErrorDescription = "";

                return requestResult;
            }
            catch (Exception ex)
            {
                CloseErrorResponse(ex);

                requestResult.ResponseCode = 900;
                requestResult.Response = "";
                requestResult.ErrorDescription = ex.Message;

                return requestResult;
            }
        }

    }
}
