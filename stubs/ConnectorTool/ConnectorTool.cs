// Stand-in for connector_tool/ConnectorTool.exe, the cloud connector's local web server (a PHP
// built-in server, started by 029 as "ConnectorTool.exe -S host:port -t root -c php.ini"). The
// connector's web app is not in the tree and no PHP is run: this plain server serves the files of the
// document root (-t) at the address (-S), index.html, index.htm or index.php for a folder, "404 Not
// Found" otherwise, until it is ended. -c is accepted and not used.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace ConnectorTool
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string address = "127.0.0.1:8000";
            string root = Directory.GetCurrentDirectory();
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "-S")
                    address = args[++i];
                else if (args[i] == "-t")
                    root = Path.GetFullPath(args[++i]);
            }
            var listener = new HttpListener();
            listener.Prefixes.Add("http://" + address + "/");
            listener.Start();
            Console.WriteLine("Listening on http://" + address + "/, document root " + root);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string file = Path.GetFullPath(Path.Combine(root, Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/')));
                if (Directory.Exists(file))
                    file = new[] { "index.html", "index.htm", "index.php" }.Select(name => Path.Combine(file, name)).FirstOrDefault(File.Exists);
                byte[] body;
                if (file != null && file.StartsWith(root) && File.Exists(file))
                {
                    body = File.ReadAllBytes(file);
                    context.Response.ContentType = MimeType(Path.GetExtension(file));
                }
                else
                {
                    context.Response.StatusCode = 404;
                    body = Encoding.UTF8.GetBytes("<html><body><h1>Not Found</h1></body></html>");
                    context.Response.ContentType = "text/html";
                }
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        private static string MimeType(string extension)
        {
            switch (extension.ToLowerInvariant())
            {
                case ".html": case ".htm": case ".php": return "text/html; charset=utf-8";
                case ".css": return "text/css";
                case ".js": return "application/javascript";
                case ".json": return "application/json";
                case ".png": return "image/png";
                case ".jpg": case ".jpeg": return "image/jpeg";
                case ".svg": return "image/svg+xml";
                default: return "application/octet-stream";
            }
        }
    }
}
