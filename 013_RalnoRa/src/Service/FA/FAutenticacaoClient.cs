using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RalnoRa.Entities;
using RalnoRa.Entities.EInvoicing;
using RalnoRa.Utils;

namespace RalnoRa.Service.FA
{
    /// <summary>
    /// Creates a SAFE signing account through Autenticação.gov (FA): the citizen authenticates in
    /// the browser, the access token comes back to a small local web server, then the SAFE
    /// attributes (the new account's tokens) are requested from the attribute manager and read into
    /// a <see cref="SafeAccount"/>. Results of the browser step arrive through
    /// <see cref="TokenReceived"/> or <see cref="ErrorReceived"/>.
    /// </summary>
    public class FAutenticacaoClient
    {
        /// <summary>Autenticação.gov (a setting; by default this machine).</summary>
        public static string BaseUrl { get; set; } = "http://localhost:8444/fa";

        /// <summary>Client id registered with Autenticação.gov.</summary>
        public static string ClientId { get; set; } = "YOUR_CLIENT_ID";

        /// <summary>Port of the local server the browser is sent back to.</summary>
        public static int RedirectPort { get; set; } = 18765;

        public const string AttributeNif = "http://interop.gov.pt/MDC/Cidadao/NIF";
        public const string AttributeEmail = "http://interop.gov.pt/MDC/Cidadao/CorreioElectronico";
        public const string AttributeCreateSafeAccount = "http://interop.gov.pt/SAFE/createSignatureAccount";

        public event AutenticacaoTokenReceived TokenReceived;

        public event FaErrorReceived ErrorReceived;

        private HttpListener _listener;
        private readonly object _sync = new object();
        private string _state;

        private string RedirectUri => "http://localhost:" + RedirectPort + "/fa/";

        public bool IsRunning()
        {
            lock (_sync)
            {
                return _listener != null && _listener.IsListening;
            }
        }

        public void StopLocalServer()
        {
            lock (_sync)
            {
                if (_listener == null)
                    return;
                try
                {
                    _listener.Stop();
                    _listener.Close();
                }
                catch (ObjectDisposedException)
                {
                }
                _listener = null;
            }
        }

        /// <summary>
        /// Starts the local server and opens the browser on the authorization page, asking for the
        /// creation of a SAFE account for the given holder. Returns at once; the outcome comes
        /// through the events.
        /// </summary>
        public void CreateSafeAccount(string nif, string name, string email, string phoneNumber, int signatureLimit)
        {
            StopLocalServer();

            _state = Guid.NewGuid().ToString("N");
            var listener = new HttpListener();
            listener.Prefixes.Add(RedirectUri);
            listener.Start();
            lock (_sync)
            {
                _listener = listener;
            }
            Task.Run(() => Listen(listener));

            string scope = string.Join(" ", new[] { AttributeNif, AttributeEmail, AttributeCreateSafeAccount });
            var query = new Dictionary<string, string>
            {
                { "client_id", ClientId },
                { "response_type", "token" },
                { "redirect_uri", RedirectUri },
                { "scope", scope },
                { "state", _state },
                { "nif", nif ?? string.Empty },
                { "name", name ?? string.Empty },
                { "email", email ?? string.Empty },
                { "phone", phoneNumber ?? string.Empty },
                { "signatureLimit", signatureLimit.ToString() }
            };
            string url = BaseUrl.TrimEnd('/') + "/oauth/askauthorization?" + ToQuery(query);
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }

        /// <summary>
        /// Handles the browser's return. The token comes in the URL fragment, which browsers do not
        /// send, so the first request gets a page that sends the fragment back as a query.
        /// </summary>
        private void Listen(HttpListener listener)
        {
            try
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context = listener.GetContext();
                    var parameters = context.Request.QueryString;

                    if (parameters["access_token"] == null && parameters["error"] == null)
                    {
                        Reply(context, "<html><body><script>location.replace(location.pathname + '?' + location.hash.substring(1));</script></body></html>");
                        continue;
                    }

                    if (parameters["error"] != null)
                    {
                        Reply(context, "<html><body>Autenticação recusada.</body></html>");
                        ErrorReceived?.Invoke(parameters["error_description"] ?? parameters["error"]);
                        break;
                    }

                    if (parameters["state"] != null && parameters["state"] != _state)
                    {
                        Reply(context, "<html><body>Pedido inválido.</body></html>");
                        ErrorReceived?.Invoke("Resposta de autenticação inválida.");
                        break;
                    }

                    int expiresIn;
                    int.TryParse(parameters["expires_in"], out expiresIn);
                    Reply(context, "<html><body>Autenticação concluída. Pode fechar esta janela.</body></html>");
                    TokenReceived?.Invoke(new FaToken { AccessToken = parameters["access_token"], ExpiresIn = expiresIn });
                    break;
                }
            }
            catch (HttpListenerException)
            {
                // Stopped.
            }
            catch (ObjectDisposedException)
            {
                // Stopped.
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                ErrorReceived?.Invoke(ex.Message);
            }
            finally
            {
                StopLocalServer();
            }
        }

        private static void Reply(HttpListenerContext context, string html)
        {
            byte[] body = Encoding.UTF8.GetBytes(html);
            context.Response.ContentType = "text/html; charset=utf-8";
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.OutputStream.Close();
        }

        /// <summary>Asks the attribute manager for the SAFE attributes; null when refused.</summary>
        public async Task<FaAttributeCredentials> GetAttributeManagerCredentials(string accessToken)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var body = JsonConvert.SerializeObject(new
                    {
                        token = accessToken,
                        attributesName = new[] { AttributeNif, AttributeEmail, AttributeCreateSafeAccount }
                    });
                    var response = await client.PostAsync(BaseUrl.TrimEnd('/') + "/oauthresourceserver/api/AttributeManager",
                        new StringContent(body, Encoding.UTF8, "application/json")).ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                        return null;
                    var credentials = JsonConvert.DeserializeObject<FaAttributeCredentials>(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
                    return string.IsNullOrEmpty(credentials?.Token) ? null : credentials;
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }
        }

        /// <summary>The requested attributes; null when the call fails or any of them is missing.</summary>
        public async Task<List<FaAttribute>> GetAttributes(string token, string authenticationContext)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    string url = BaseUrl.TrimEnd('/') + "/oauthresourceserver/api/AttributeManager?" + ToQuery(new Dictionary<string, string>
                    {
                        { "token", token },
                        { "authenticationContextId", authenticationContext }
                    });
                    var response = await client.GetAsync(url).ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                        return null;
                    var attributes = JsonConvert.DeserializeObject<List<FaAttribute>>(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
                    if (attributes == null || attributes.Count == 0 || attributes.Any(a => !a.IsAvailable))
                        return null;
                    return attributes;
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }
        }

        /// <summary>
        /// Reads the new SAFE account from the attributes: the creation attribute holds (as base64
        /// JSON) the account's token pair and expiration; the NIF names the account.
        /// </summary>
        public FunctionResponse<SafeAccount> ExtractSafeAccountFromAttributes(List<FaAttribute> attributes)
        {
            var response = new FunctionResponse<SafeAccount>();
            var create = attributes?.FirstOrDefault(a => a.Name == AttributeCreateSafeAccount);
            if (create == null || string.IsNullOrWhiteSpace(create.Value))
            {
                response.AppendError("O atributo de criação da conta SAFE não foi devolvido.");
                return response;
            }

            JObject data;
            try
            {
                string json = Encoding.UTF8.GetString(Convert.FromBase64String(create.Value));
                data = JObject.Parse(json);
            }
            catch (Exception ex) when (ex is FormatException || ex is JsonException)
            {
                response.AppendError("O atributo de criação da conta SAFE não é válido.");
                return response;
            }

            var account = new SafeAccount
            {
                AccessToken = (string)data["accessToken"],
                RefreshToken = (string)data["refreshToken"],
                Identifier = attributes.FirstOrDefault(a => a.Name == AttributeNif)?.Value,
                UserEmail = attributes.FirstOrDefault(a => a.Name == AttributeEmail)?.Value
            };

            DateTime expiration;
            if (DateTime.TryParse((string)data["expirationDate"], out expiration))
                account.AccountExpirationDate = expiration;
            int limit;
            if (int.TryParse((string)data["signatureLimit"], out limit))
                account.SignatureLimit = limit;

            if (string.IsNullOrWhiteSpace(account.AccessToken) || string.IsNullOrWhiteSpace(account.RefreshToken))
            {
                response.AppendError("A conta SAFE devolvida não tem credenciais.");
                return response;
            }

            if (string.IsNullOrWhiteSpace(account.Identifier))
                account.Identifier = account.UserEmail ?? Guid.NewGuid().ToString();

            account.UpdateTokenExpirationDates();
            response.ResponseData = account;
            return response;
        }

        private static string ToQuery(IDictionary<string, string> values)
        {
            return string.Join("&", values.Select(kv => Uri.EscapeDataString(kv.Key) + "=" + Uri.EscapeDataString(kv.Value ?? string.Empty)));
        }
    }
}
