using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    /// <summary>
    /// The link to Dropbox and its files through the Dropbox HTTP API (v2): authorization (the code
    /// comes back to a listener on this machine and is exchanged for the token kept in DropboxConfig),
    /// and the folder calls of the backup. ApiUrl, ContentUrl and AuthorizeUrl are settings; they point
    /// at this machine unless set.
    /// </summary>
    public class DropboxManager
    {
        public static string ApiUrl { get; set; } = "http://localhost:8087";
        public static string ContentUrl { get; set; } = "http://localhost:8087";
        public static string AuthorizeUrl { get; set; } = "http://localhost:8087/oauth2/authorize";
        public static string AppKey { get; set; } = "";
        public static string RedirectUrl { get; set; } = "http://localhost:53682/";

        private readonly ConfigProvider _configProvider = new ConfigProvider();
        private readonly DropboxConfig _config = new DropboxConfig();
        private HttpClient _client;
        private HttpListener _listener;

        public DropboxManager()
        {
            _configProvider.Get(_config);
        }

        public bool IsConnectedToDropbox => !string.IsNullOrWhiteSpace(_config.AccessToken);

        public void InitializeClient()
        {
            _client = new HttpClient();
            if (IsConnectedToDropbox)
                _client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", _config.AccessToken);
        }

        /// <summary>
        /// Opens the authorization page and waits for Dropbox to send the user back with a code, which
        /// is exchanged for the access token and kept. False when refused or cancelled; an
        /// HttpListenerException when the redirect address cannot be listened on.
        /// </summary>
        public bool GetAuthorization()
        {
            _listener = new HttpListener();
            _listener.Prefixes.Add(RedirectUrl);
            _listener.Start();
            try
            {
                Process.Start($"{AuthorizeUrl}?client_id={Uri.EscapeDataString(AppKey)}&response_type=code&redirect_uri={Uri.EscapeDataString(RedirectUrl)}");
                HttpListenerContext context = _listener.GetContext();
                string code = context.Request.QueryString["code"];
                byte[] answer = Encoding.UTF8.GetBytes("<html><body>Dropbox: " + (code == null ? "não autorizado" : "autorizado") + "</body></html>");
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
                if (string.IsNullOrEmpty(code))
                    return false;

                var form = new FormUrlEncodedContent(new[]
                {
                    new System.Collections.Generic.KeyValuePair<string, string>("code", code),
                    new System.Collections.Generic.KeyValuePair<string, string>("grant_type", "authorization_code"),
                    new System.Collections.Generic.KeyValuePair<string, string>("client_id", AppKey),
                    new System.Collections.Generic.KeyValuePair<string, string>("redirect_uri", RedirectUrl)
                });
                HttpResponseMessage response = (_client ?? new HttpClient()).PostAsync(ApiUrl + "/oauth2/token", form).Result;
                if (!response.IsSuccessStatusCode)
                    return false;
                _config.AccessToken = (string)JObject.Parse(response.Content.ReadAsStringAsync().Result)["access_token"];
                _configProvider.Save(_config);
                InitializeClient();
                return IsConnectedToDropbox;
            }
            catch (Exception ex) when (ex is ObjectDisposedException || ex is HttpListenerException && !_listener.IsListening)
            {
                return false;
            }
            finally
            {
                _listener.Close();
            }
        }

        public void CancelAuthorization()
        {
            _listener?.Close();
        }

        /// <summary>
        /// Forgets the link: the token is revoked at Dropbox (when it answers) and no longer kept.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                _client?.PostAsync(ApiUrl + "/2/auth/token/revoke", null).Wait();
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
            _config.AccessToken = "";
            _configProvider.Save(_config);
        }

        /// <summary>
        /// The Dropbox path of a backup folder given as typed: "/" then the folder, the root for none.
        /// </summary>
        public string GetFullBackupPath(string folderPath)
        {
            folderPath = (folderPath ?? "").Trim().Trim('/');
            return folderPath.Length == 0 ? "" : "/" + folderPath;
        }

        /// <summary>
        /// A folder name may be empty (the root) or hold "/"-separated names without the characters
        /// Dropbox refuses and without names that end in a dot or a space.
        /// </summary>
        public bool IsValidFolderName(string folderPath)
        {
            string path = (folderPath ?? "").Trim().Trim('/');
            if (path.Length == 0)
                return true;
            return path.Split('/').All(name => name.Length > 0 && name.IndexOfAny(new[] { '\\', ':', '?', '*', '"', '<', '>', '|' }) < 0
                                               && !name.EndsWith(".") && !name.EndsWith(" "));
        }

        public async Task<bool> CheckPathExistsAsync(string fullPath)
        {
            if (string.IsNullOrEmpty(fullPath))
                return true;
            HttpResponseMessage response = await PostJsonAsync("/2/files/get_metadata", new { path = fullPath });
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Creates the backup folder when it is missing and gives it back as kept in the settings (no
        /// leading or trailing "/").
        /// </summary>
        public async Task<string> EnsureFolderPathExistsAsync(string folderPath)
        {
            string fullPath = GetFullBackupPath(folderPath);
            if (!await CheckPathExistsAsync(fullPath))
                (await PostJsonAsync("/2/files/create_folder_v2", new { path = fullPath })).EnsureSuccessStatusCode();
            return fullPath.TrimStart('/');
        }

        internal async Task<HttpResponseMessage> PostJsonAsync(string route, object argument)
        {
            if (_client == null)
                InitializeClient();
            return await _client.PostAsync(ApiUrl + route, new StringContent(JsonConvert.SerializeObject(argument), Encoding.UTF8, "application/json"));
        }

        /// <summary>
        /// A content call (upload, download): the argument goes in the Dropbox-API-Arg header.
        /// </summary>
        internal async Task<HttpResponseMessage> PostContentAsync(string route, object argument, HttpContent content)
        {
            if (_client == null)
                InitializeClient();
            var request = new HttpRequestMessage(HttpMethod.Post, ContentUrl + route) { Content = content ?? new ByteArrayContent(new byte[0]) };
            request.Headers.Add("Dropbox-API-Arg", JsonConvert.SerializeObject(argument));
            request.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream");
            return await _client.SendAsync(request);
        }
    }
}
