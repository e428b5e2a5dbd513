using System;
using System.Net;
using System.Threading;
using System.Windows.Forms;

namespace RalnoRa.Cloudware
{
    public class CloudwareLocalServer
    {
        private readonly Uri RedirectUri = new Uri("http://127.0.0.1:4080/oauth/callback");
        private const string LoopbackHost = "http://127.0.0.1:4080/";

        private static Thread serverThread = null;
        private static bool continueRunning = false;
        private static HttpListener httpListener = new HttpListener();

        private void StartServer()
        {
            continueRunning = true;

            // listen for requests of type "http://127.0.0.1:{port}/?code={auth_code}""
            httpListener.Prefixes.Add(LoopbackHost);
            httpListener.Start();

            // GetContext blocks until a request arrives. Errors, such as those raised when the
            // listener is stopped, are swallowed, and the loop ends once the flag is false.
            // Requests to any other path are left without a response.
            while (continueRunning)
            {
                try
                {
                    // This blocks until a request is received
                    var context = httpListener.GetContext();

                    if (context.Request.Url.AbsolutePath == RedirectUri.AbsolutePath)
                    {
                        context.Response.StatusCode = (int)HttpStatusCode.Redirect;
                        context.Response.AddHeader("Location", context.Request.Url.ToString());
                        context.Response.OutputStream.Close();
                    }                    
                }

                catch { }
            }
        }

        public void Start()
        {
            var thread = new Thread(() => StartServer());
            thread.Start();
        }

        public void Stop()
        {
            httpListener.Stop();      
            continueRunning = false;
            // cleanup
            if (serverThread != null)
                serverThread.Abort();
        }

        /// <summary>
        /// True from the moment the accept loop starts until Stop clears the flag.
        /// </summary>
        public bool IsRunning
        {
            get
            {
                return continueRunning;
            }
        }
    }
}
