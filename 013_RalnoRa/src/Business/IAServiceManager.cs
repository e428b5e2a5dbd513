/*
 * Wraps the remote document-importer service in two channels. One is REST calls on a shared
 * HttpClient, covering account management, invoice upload and channel id creation. The other is a
 * SignalR hub connection that pushes invoice data back. Every REST call carries the application
 * secret, and calls acting for a user also carry the bearer token given at construction. Each
 * response body is parsed into Response<T> whatever the status code. For the hub,
 * CreateChannelAsync must run before CloseChannelAsync. It rebuilds the connection and registers
 * handlers that download pushed files to the temp folder and then raise OnReceiveInvoice.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SignalR.Client;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using RalnoRa.Entities;
using RalnoRa.Entities.IAInvoiceImporter;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using static System.Net.Mime.MediaTypeNames;
using Customer = RalnoRa.Entities.IAInvoiceImporter.Customer;
using Invoice = RalnoRa.Entities.IAInvoiceImporter.Invoice;
using MessageType = RalnoRa.Entities.IAInvoiceImporter.MessageType;

namespace RalnoRa.Business
{
    public class IAServiceManager : IIAimporter, IDisposable
    {
        /// <summary>
        /// Base address of the service, fixed at construction from the test-mode setting; every
        /// REST path and the hub path are appended to it.
        /// </summary>
        private readonly string _apiUrl;
        /// <summary>
        /// Bearer token for calls made on behalf of a user; it is empty when the parameterless
        /// constructor is used, and it never changes afterwards.
        /// </summary>
        private readonly string _authToken;
        /// <summary>
        /// Read from the app settings and sent as the X-Application-Secret header on every REST
        /// request.
        /// </summary>
        private readonly string _aplicationSecret;
        /// <summary>
        /// One client is shared by all REST calls and by file downloads, so its six-minute timeout
        /// and certificate rule apply to all of them.
        /// </summary>
        private readonly HttpClient _httpClient;

        /// <summary>
        /// Rebuilt by each InitializeHubConnectionAsync call and set to null by Dispose; it is null
        /// until the first initialization.
        /// </summary>
        private HubConnection _hubConnection;

        /// <summary>
        /// Raised with the channel id, the pushed invoice and the local paths of the files that
        /// downloaded successfully.
        /// </summary>
        public event Action<string, Invoice, List<string>> OnReceiveInvoice;
        /// <summary>
        /// Raised only for successful Connected notifications from the web client; every other hub
        /// notification is dropped.
        /// </summary>
        public event Action<string, NotifyChannelMessageResponse> OnReceiveMessage;

        /// <summary>
        /// Certificate check used by both the HttpClient and the hub connection: a server
        /// certificate is accepted only when the TLS layer reports no policy errors.
        /// </summary>
        bool ValidateHTTPSCertificate(HttpRequestMessage message, System.Security.Cryptography.X509Certificates.X509Certificate2 certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }

        /// <summary>
        /// Without a token, only calls that send no bearer header can be used meaningfully, namely
        /// register, login, token creation, user check and password reset.
        /// </summary>
        public IAServiceManager() : this(string.Empty) { }

        public IAServiceManager(string token)
        {
            this._authToken = token;
            // The test-mode switch is read once here, so changing it later does not move an
            // existing instance to the other endpoint.
            this._apiUrl = GlobalVars.SpecialSettings.DocumentImporterIATestMode ? "https://ai-importer-test.example" : "https://ai-importer.example";
            _aplicationSecret = System.Configuration.ConfigurationManager.AppSettings["AIDocumentImporterAPI-SecretKey"];

            HttpClientHandler clientHandler = new HttpClientHandler();
            clientHandler.ServerCertificateCustomValidationCallback = ValidateHTTPSCertificate;

            // Long timeout so that invoice processing calls, which wait for the service to finish,
            // are not cut off early.
            _httpClient = new HttpClient(clientHandler) { Timeout = TimeSpan.FromMinutes(6) };
        }

        /// <summary>
        /// Posts the credentials as JSON with only the application secret. The status code is not
        /// checked: any body is parsed as Response&lt;T&gt;, so service errors surface in that
        /// object and a non-JSON body throws. The same pattern is used by the login, token,
        /// user-check and password methods below.
        /// </summary>
        public async Task<Response<T>> RegisterUserAsync<T>(UserCredentialsRequest user)
        {
            StringContent jsonContent = new StringContent(JsonConvert.SerializeObject(user), Encoding.UTF8, "application/json");

            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, $"{this._apiUrl}/api/Auth/register");

            request.Headers.Add("X-Application-Secret", this._aplicationSecret);
            request.Content = jsonContent;

            HttpResponseMessage response = await this._httpClient.SendAsync(request);
            string responseMessage = await response.Content.ReadAsStringAsync();

            return JsonConvert.DeserializeObject<Response<T>>(responseMessage);
        }

        public async Task<Response<T>> LoginAsync<T>(UserCredentialsRequest user)
        {
            StringContent jsonContent = new StringContent(JsonConvert.SerializeObject(user), Encoding.UTF8, "application/json");

            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, $"{this._apiUrl}/api/Auth/login");
            request.Headers.Add("X-Application-Secret", this._aplicationSecret);
            request.Content = jsonContent;

            HttpResponseMessage response = await this._httpClient.SendAsync(request);
            string responseMessage = await response.Content.ReadAsStringAsync();

            return JsonConvert.DeserializeObject<Response<T>>(responseMessage);
        }

        public async Task<Response<T>> CreateTokenAsync<T>(UserCredentialsRequest user)
        {
            StringContent jsonContent = new StringContent(JsonConvert.SerializeObject(user), Encoding.UTF8, "application/json");

            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, $"{this._apiUrl}/api/Auth/CreateToken");
            request.Headers.Add("X-Application-Secret", this._aplicationSecret);
            request.Content = jsonContent;

            HttpResponseMessage response = await this._httpClient.SendAsync(request);
            string responseMessage = await response.Content.ReadAsStringAsync();

            return JsonConvert.DeserializeObject<Response<T>>(responseMessage);
        }

        /// <summary>
        /// Sends no body; the user name goes into the query string, escaped, and null is sent as an
        /// empty value.
        /// </summary>
        public async Task<Response<T>> CheckUserAsync<T>(string userName)
        {
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, $"{this._apiUrl}/api/Auth/CheckUserAccount?userName={Uri.EscapeDataString(userName ?? string.Empty)}");

            request.Headers.Add("X-Application-Secret", this._aplicationSecret);

            HttpResponseMessage response = await this._httpClient.SendAsync(request);
            string responseMessage = await response.Content.ReadAsStringAsync();

            return JsonConvert.DeserializeObject<Response<T>>(responseMessage);
        }

        public async Task<Response<T>> ForgotPasswordAsync<T>(ForgotPasswordRequest forgotPassword)
        {
            StringContent jsonContent = new StringContent(JsonConvert.SerializeObject(forgotPassword), Encoding.UTF8, "application/json");

            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, $"{this._apiUrl}/api/Auth/ForgotPassword");
            request.Headers.Add("X-Application-Secret", this._aplicationSecret);
            request.Content = jsonContent;

            HttpResponseMessage response = await this._httpClient.SendAsync(request);
            string responseMessage = await response.Content.ReadAsStringAsync();

            return JsonConvert.DeserializeObject<Response<T>>(responseMessage);
        }

        public async Task<Response<T>> ResetPasswordAsync<T>(ResetPasswordRequest resetPassword)
        {
            StringContent jsonContent = new StringContent(JsonConvert.SerializeObject(resetPassword), Encoding.UTF8, "application/json");

            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, $"{this._apiUrl}/api/Auth/ResetPassword");
            request.Headers.Add("X-Application-Secret", this._aplicationSecret);
            request.Content = jsonContent;

            HttpResponseMessage response = await this._httpClient.SendAsync(request);
            string responseMessage = await response.Content.ReadAsStringAsync();

            return JsonConvert.DeserializeObject<Response<T>>(responseMessage);
        }

        /// <summary>
        /// Unlike the other account calls, this one also sends the bearer token, so it needs an
        /// instance built with a user token.
        /// </summary>
        public async Task<Response<T>> ChangePasswordAsync<T>(ChangePasswordRequest newPassword)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, $"{this._apiUrl}/api/Auth/ChangePassword");

            request.Headers.Add("X-Application-Secret", this._aplicationSecret);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", this._authToken);

            string data = JsonConvert.SerializeObject(newPassword);
            request.Content = new StringContent(data, Encoding.UTF8, "application/json");


            HttpResponseMessage response = await this._httpClient.SendAsync(request);
            string responseMessage = await response.Content.ReadAsStringAsync();

            return JsonConvert.DeserializeObject<Response<T>>(responseMessage);
        }

        /// <summary>
        /// Sends every non-empty file as a "files" part together with the customer fields in a
        /// single multipart request. Validation runs inside the async method, so a null list or
        /// customer comes back as a faulted task, not as an immediate throw.
        /// </summary>
        public async Task<Response<T>> UploadInvoiceImageAsync<T>(List<IFormFile> request, Customer customer, CancellationToken cts)
        {
            ValidateParameters(request, customer);

            HttpRequestMessage httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, $"{this._apiUrl}/api/Invoices/Images");

            httpRequestMessage.Headers.Add("X-Application-Secret", this._aplicationSecret);
            httpRequestMessage.Headers.Authorization = new AuthenticationHeaderValue("Bearer", this._authToken);

            using var content = new MultipartFormDataContent();

            foreach (var file in request)
            {
                // Zero-length files are skipped silently, so an upload whose files are all empty
                // still sends the customer fields.
                if (file.Length > 0)
                {
                    StreamContent streamContent = new StreamContent(file.OpenReadStream());

                    streamContent.Headers.ContentType = new MediaTypeHeaderValue(file.ContentType);
                    streamContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
                    {
                        Name = "\"files\"",
                        FileName = "\"" + file.FileName + "\""
                    };
                    // Agrega la propiedad FormFile como un archivo
                    content.Add(streamContent, "files", file.FileName);
                }
            }

            // Customer data goes as flat form parts named with a "customer." prefix, one part per
            // field.
            content.Add(new StringContent(customer.Name), "customer.Name");
            content.Add(new StringContent(customer.Vat), "customer.Vat");
            content.Add(new StringContent(customer.Address), "customer.Address");
            content.Add(new StringContent(customer.PostalCode), "customer.PostalCode");
            content.Add(new StringContent(customer.License), "customer.License");

            httpRequestMessage.Content = content;

            // The cancellation token covers sending and waiting for the response headers; the body
            // read below is not passed the token.
            var response = await this._httpClient.SendAsync(httpRequestMessage, cts);

            string responseMessage = await response.Content.ReadAsStringAsync();

            return JsonConvert.DeserializeObject<Response<T>>(responseMessage);
        }

        /// <summary>
        /// Non-async wrapper so that a null file or customer throws at call time, before any task
        /// exists, while the upload itself runs in the internal method.
        /// </summary>
        public Task<Response<T>> ProcessInvoicePdfAsync<T>(IFormFile request, Customer customer, CancellationToken cts)
        {
            ValidateParameters(request, customer);

            return ProcessInvoicePdfInternalAsync<T>(request, customer, cts);
        }

        /// <summary>
        /// Takes the file argument as object so it serves both the file-list and the single-file
        /// callers; only null is checked, not emptiness.
        /// </summary>
        private static void ValidateParameters(object request, Customer customer)
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request), Language.Translate("MSG_FILE_IS_EMPTY"));

            if (customer == null)
                throw new ArgumentNullException(nameof(customer));
        }

        /// <summary>
        /// Same multipart layout as the image upload, but with one part named "file" that is sent
        /// even when it is empty.
        /// </summary>
        private async Task<Response<T>> ProcessInvoicePdfInternalAsync<T>(IFormFile request, Customer customer, CancellationToken cts)
        {
            HttpRequestMessage httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, $"{this._apiUrl}/api/Invoices/ProcessorPdf");

            httpRequestMessage.Headers.Add("X-Application-Secret", this._aplicationSecret);
            httpRequestMessage.Headers.Authorization = new AuthenticationHeaderValue("Bearer", this._authToken);

            using var content = new MultipartFormDataContent();

            // Agrega el archivo a la solicitud multipart/form-data
            StreamContent streamContent = new StreamContent(request.OpenReadStream());

            streamContent.Headers.ContentType = new MediaTypeHeaderValue(request.ContentType);
            streamContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
            {
                Name = "\"file\"",
                FileName = "\"" + request.FileName + "\""
            };
            // Agrega la propiedad FormFile como un archivo
            content.Add(streamContent, "file", request.FileName);

            content.Add(new StringContent(customer.Name), "customer.Name");
            content.Add(new StringContent(customer.Vat), "customer.Vat");
            content.Add(new StringContent(customer.Address), "customer.Address");
            content.Add(new StringContent(customer.PostalCode), "customer.PostalCode");
            content.Add(new StringContent(customer.License), "customer.License");

            httpRequestMessage.Content = content;

            var response = await this._httpClient.SendAsync(httpRequestMessage, cts);

            string responseMessage = await response.Content.ReadAsStringAsync();

            return JsonConvert.DeserializeObject<Response<T>>(responseMessage);
        }

        public async Task<Response<T>> GenerateUniqueIdAsync<T>(Customer customer, CancellationToken cts)
        {
            // Posts the wrapped customer with secret and bearer token; the generic T decides how
            // the returned data is read.
            var request = new HttpRequestMessage(HttpMethod.Post, $"{this._apiUrl}/api/InvoiceCommunication/Connect");

            request.Headers.Add("X-Application-Secret", this._aplicationSecret);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", this._authToken);

            // The customer is wrapped before serialization, so the JSON body is whatever shape ConnectRequest
            // gives it, not the bare customer object.
            ConnectRequest<Customer> requestCustomer = new ConnectRequest<Customer>(customer);

            request.Content = new StringContent(JsonConvert.SerializeObject(requestCustomer), Encoding.UTF8, "application/json");

            var response = await this._httpClient.SendAsync(request, cts);
            var responseMessage = await response.Content.ReadAsStringAsync();

            return JsonConvert.DeserializeObject<Response<T>>(responseMessage);
        }

        /// <summary>
        /// A new hub connection replaces any earlier one, which is disposed first. Start failures are
        /// logged and not rethrown, which leaves the connection built but disconnected.
        /// </summary>
        public async Task InitializeHubConnectionAsync()
        {
            if (_hubConnection != null)
                await _hubConnection.DisposeAsync();

            _hubConnection = new HubConnectionBuilder().WithUrl(_apiUrl + "/XDImportHub", configuration =>
            {
                // Gives the hub transport the same certificate rule as the REST client.
                configuration.HttpMessageHandlerFactory = x => new HttpClientHandler { ServerCertificateCustomValidationCallback = ValidateHTTPSCertificate };
            }).WithAutomaticReconnect().Build();

            // Handlers are registered before StartAsync, so they exist as soon as the connection
            // can deliver messages.
            ConfigureHubEvents();

            try
            {
                await _hubConnection.StartAsync();

                Log.Write(Language.Translate("DOCUMENT_IMPORTER_SIGNALR_CONNECTED"));
            }
            catch(Exception ex)
            {
                Log.Write(ex);
            }
        }

        private void ConfigureHubEvents()
        {
            // For a pushed invoice the steps run in order: download the files, report completion
            // to the hub, and raise OnReceiveInvoice. Any exception from the download or from
            // subscribers is logged, not propagated to SignalR.
            _hubConnection.On<string, Invoice, List<string>>("ReceiveInvoiceData", async (channelId, invoice, filesUrls) =>
            {
                try
                {
                    List<string> files = await DownloadFilesAsync(filesUrls);

                    try
                    {
                        // A failed completion notice is only logged, so subscribers still receive
                        // the invoice even when the hub cannot be told.
                        await _hubConnection.InvokeAsync("NotifyChannelMessage", new NotifyChannelMessageResponse(true, MessageSource.XDGC, MessageType.RequestProcessingCompleted, "Invoice sent successfully"));
                    }
                    catch (Exception ex)
                    {
                        Log.Write(ex);
                    }
                    
                    this.OnReceiveInvoice?.Invoke(channelId, invoice, files);
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                }

            });

            // Notifications are filtered before forwarding. For example, a message with Success
            // true and Source WebClient but a type other than Connected is ignored.
            _hubConnection.On<string, NotifyChannelMessageResponse>("NotifyChannelMessageReceive", (channelId, notification) =>
            {
                // For X++ only the WebClient Connected Message.
                if (notification.Success && notification.Source == MessageSource.WebClient && notification.Type == MessageType.Connected)
                {
                    this.OnReceiveMessage?.Invoke(channelId, notification);
                }
            });
        }

        /// <summary>
        /// Rebuilds the hub connection and then registers the channel under this client's source.
        /// Because start failures are swallowed during initialization, a failed start shows up when
        /// the invoke throws. That exception is logged and rethrown, so the method returns true or
        /// throws, never false.
        /// </summary>
        public async Task<bool> CreateChannelAsync(string channelId)
        {
            try
            {
                await InitializeHubConnectionAsync();
                await _hubConnection.InvokeAsync("CreateChannel", channelId, MessageSource.XDGC);

                return true;
            }
            catch (Exception ex)
            { 
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Uses the connection built by CreateChannelAsync or InitializeHubConnectionAsync; before
        /// either has run, or after Dispose, the field is null.
        /// </summary>
        public async Task<bool> CloseChannelAsync(string channelId, MessageSource messageSource)
        {
            await _hubConnection.InvokeAsync("EndChannel", channelId, messageSource);
            return true;
        }

        /// <summary>
        /// Downloads each URL into the system temp folder and returns only the paths that were
        /// written. Bad URLs, failed statuses and exceptions are logged per URL and skipped, so the
        /// result can be shorter than the input.
        /// </summary>
        private async Task<List<string>> DownloadFilesAsync(List<string> filesUrls)
        {
            if (filesUrls == null || filesUrls.Count == 0)
                return new List<string>();

            var localPaths = new List<string>();

            foreach (var url in filesUrls)
            {
                try
                {
                    // Relative or malformed URLs are skipped before any request is made.
                    if (!Uri.IsWellFormedUriString(url, UriKind.Absolute))
                    {
                        Log.Write("Error downloading. Wrong " + url);
                        continue;
                    }

                    // The local name is the last segment of the URL, so a URL ending in
                    // "files/inv.pdf" becomes "inv.pdf" in the temp folder. Two URLs with the same
                    // last segment therefore map to the same file.
                    var tempFile = Path.Combine(Path.GetTempPath(), Path.GetFileName(url));
                    var response = await this._httpClient.GetAsync(url);
                                    
                    if (response.IsSuccessStatusCode)
                    {
                        // FileMode.Create overwrites any existing file of that name, so the later
                        // of two same-named downloads wins.
                        using var fileStream = new FileStream(tempFile, FileMode.Create, FileAccess.Write, FileShare.None);
                        await response.Content.CopyToAsync(fileStream);

                        if (File.Exists(tempFile))
                        {
                            localPaths.Add(tempFile);
                        }
                        else
                        {
                            Log.Write("File download failed: " + tempFile);
                        }
                    }
                    else
                    {
                        Log.Write("Error downloading " + url + ": " + response.ReasonPhrase);
                    }

                }
                catch (Exception ex)
                {
                    Log.Write("Error downloading " + url + ": " + ex.Message);
                }
            }

            return localPaths;
        }

        /// <summary>
        /// Makes a second Dispose call a no-op.
        /// </summary>
        private bool disposedValue;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    _httpClient?.Dispose();

                    if (_hubConnection != null)
                    {
                        // The hub disposal is started but not awaited, so Dispose returns without
                        // waiting for the connection to close. Clearing the field stops later
                        // calls from using it.
                        _  = _hubConnection.DisposeAsync();
                        _hubConnection = null;
                    }
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Não altere este código. Coloque o código de limpeza no método 'Dispose(bool disposing)'
            Dispose(disposing: true);
            System.GC.SuppressFinalize(this);
        }
    }
}
