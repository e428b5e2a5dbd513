using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using XDUpdaterLibrary;
using Xunit;

namespace Enterprise.Tests.XDUpdaterLibrary
{
    /// <summary>
    /// The update client against an update server on 127.0.0.1 (the BaseUrl setting points at it).
    /// </summary>
    public class UpdaterClientTests
    {
        private static string StartServer(Func<string, string> answer, out HttpListener listener)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string root = $"http://127.0.0.1:{port}/";
            var server = new HttpListener();
            server.Prefixes.Add(root);
            server.Start();
            Task.Run(() =>
            {
                while (server.IsListening)
                {
                    HttpListenerContext context;
                    try { context = server.GetContext(); } catch (Exception) { return; }
                    string body = answer(context.Request.Url.PathAndQuery);
                    context.Response.StatusCode = body == null ? 404 : 200;
                    byte[] bytes = Encoding.UTF8.GetBytes(body ?? "");
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            });
            listener = server;
            PassthroughArguments.BaseUrl = root + "api";
            return root;
        }

        private static string Operation(string url, int version, string filePath)
        {
            return "{\"Url\":\"" + url + "\",\"Version\":" + version + ",\"FilePath\":\"" + filePath.Replace("\\", "\\\\") + "\",\"Type\":0}";
        }

        [Fact]
        public async Task UpdateAsksVersionAndOperationsThenDownloadsTheFiles()
        {
            string dir = Path.Combine(Path.GetTempPath(), "xdupdater-" + Guid.NewGuid().ToString("N"));
            string target = Path.Combine(dir, "bin", "app.dll");
            string root = null;
            root = StartServer(path =>
            {
                if (path == "/api/Version/current/2") return "57";
                // Two versions of one file: only the newest is fetched (the older one is not served).
                if (path == "/api/Update/?app=2&installedVersion=50&upgradeVersion=57")
                    return "[" + Operation(root + "files/app-57.dll", 57, target) + "," + Operation(root + "files/app-55.dll", 55, target) + "]";
                if (path == "/files/app-57.dll") return "version 57";
                return null;
            }, out HttpListener server);
            try
            {
                var client = new UpdaterClient();
                client.SetupApp((int)AppDescriptor.XDPlusXDGC);
                client.SetupVersions(50, int.MaxValue);
                await client.Update();

                Assert.Equal("version 57", File.ReadAllText(target));
                Assert.Equal(57, PassthroughArguments.ServerVersion);
            }
            finally
            {
                server.Close();
                PassthroughArguments.BaseUrl = null;
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
            }
        }

        [Fact]
        public async Task FailedDownloadRestoresTheReplacedFile()
        {
            string dir = Path.Combine(Path.GetTempPath(), "xdupdater-" + Guid.NewGuid().ToString("N"));
            string target = Path.Combine(dir, "app.dll");
            Directory.CreateDirectory(dir);
            File.WriteAllText(target, "version 50");
            string root = null;
            root = StartServer(path => path.StartsWith("/api/Update/") ? "[" + Operation(root + "files/missing.dll", 57, target) + "]" : null,
                out HttpListener server);
            try
            {
                var client = new UpdaterClient();
                client.SetupApp((int)AppDescriptor.XDPlusXDGC);
                client.SetupVersions(50, 57);
                PassthroughArguments.ServerVersion = -1;
                await client.Update();

                Assert.Equal("version 50", File.ReadAllText(target));
                Assert.Equal(0, PassthroughArguments.ServerVersion);
            }
            finally
            {
                server.Close();
                PassthroughArguments.BaseUrl = null;
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public async Task OperationWithoutAddressKeepsTheFileAndFailsTheUpdate()
        {
            string dir = Path.Combine(Path.GetTempPath(), "xdupdater-" + Guid.NewGuid().ToString("N"));
            string target = Path.Combine(dir, "app.dll");
            Directory.CreateDirectory(dir);
            File.WriteAllText(target, "version 50");
            StartServer(path => path.StartsWith("/api/Update/") ? "[" + Operation("", 57, target) + "]" : null, out HttpListener server);
            try
            {
                var client = new UpdaterClient();
                client.SetupApp((int)AppDescriptor.XDPlusXDGC);
                client.SetupVersions(50, 57);
                PassthroughArguments.ServerVersion = -1;
                await client.Update();

                Assert.Equal("version 50", File.ReadAllText(target));
                Assert.Equal(0, PassthroughArguments.ServerVersion);
            }
            finally
            {
                server.Close();
                PassthroughArguments.BaseUrl = null;
                Directory.Delete(dir, true);
            }
        }
    }
}
