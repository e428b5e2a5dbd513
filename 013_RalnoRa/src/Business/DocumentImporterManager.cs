/*
 * Runs invoice import and account requests against an IAServiceManager built from the stored
 * IADocumentImporter configuration. Account methods encrypt passwords with SimpleCrypt and block
 * on the async service call, so they return a finished Response. Image and PDF imports load files
 * into in-memory form files under an 8 MB limit and upload them. HandleInvoiceImport checks the
 * returned Invoice and maps it into a SwiftImportDocument with a supplier entity, item keys,
 * reconciled discounts and a payment mode. Invoices pushed over a channel are mapped the same way
 * and forwarded with the channel's token from CancellationTokenManager. Disposal unregisters the
 * handlers, cancels open operations, closes their channels and disposes the service manager.
 */
using Microsoft.AspNetCore.Http;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Entities.IAInvoiceImporter;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Business
{
    public sealed class DocumentImporterManager : IAsyncDisposable, IDisposable
    {
        /// <summary>
        /// Guards Dispose(bool) so its cleanup runs at most once.
        /// </summary>
        private bool _disposedValue;
        /// <summary>
        /// Built in the constructor from the configured token. DisposeAsyncCore sets it to null,
        /// and UnregisterInvoiceAndMessageHandlers checks for that.
        /// </summary>
        private IAServiceManager _iaServiceManager;
        /// <summary>
        /// Applied both to each file and to the summed size of all files in one conversion: 8 *
        /// 1024 * 1024 = 8,388,608 bytes.
        /// </summary>
        private const int _maxAllowedFileSizeInBytes = 8 * 1024 * 1024; // 8 MB
        /// <summary>
        /// A clone of the context passed to the constructor. It is used for the configuration
        /// lookup and for ItemProvider key checks.
        /// </summary>
        private readonly DbUniversal _currentDb;
        /// <summary>
        /// Raised by HandleReceiveInvoice with the mapped result and the token registered for that
        /// channel, which may be null.
        /// </summary>
        public event Action<Response<ItemRequestEventArgs>, IADocumentImportCancellationToken> OnReceiveInvoice;
        public event Action<string, NotifyChannelMessageResponse> OnReceiveMessage;
        public EventHandler<EventArgs> RequestCloseChannelConnection { get; set; }

        /// <summary>
        /// An empty Customer created once and passed with every upload, PDF request and channel-id
        /// request.
        /// </summary>
        public Customer _customer { get; }
        /// <summary>
        /// True only when ConfigProvider found a stored configuration. The constructor goes on
        /// either way and builds the service manager with whatever Token the importer object holds.
        /// </summary>
        public bool HasConfiguration { get; private set; }
        /// <summary>
        /// Uses Db.CurrentDatabase as the context to clone.
        /// </summary>
        public DocumentImporterManager() : this(Db.CurrentDatabase)
        { }
        /// <summary>
        /// Tracks per-operation tokens. They are looked up by channel id in HandleReceiveInvoice
        /// and removed by operation id in EndOperation. Disposal sets it to null.
        /// </summary>
        public ImportCancellationTokenManager CancellationTokenManager { get; private set; } = new ImportCancellationTokenManager();

        public DocumentImporterManager(DbUniversal dbContext)
        {
            // Cloned so this manager does not share the caller's context instance.
            _currentDb = dbContext.Clone();
            var doc = new IADocumentImporter();
            var cp = new ConfigProvider(_currentDb);
            // Get fills doc from stored configuration. Its Token is read below even when Get
            // returns false.
            if (cp.Get(doc))
                HasConfiguration = true;

            _customer = new Customer();

            _iaServiceManager = new IAServiceManager(doc.Token);
            // The handlers stay attached until Clear runs during disposal.
            RegisterInvoiceAndMessageHandlers();
        }

        /// <summary>
        /// Handles the registration of a new user, including password encryption.
        /// </summary>
        /// <param name="documentImporter"></param>
        /// <returns></returns>
        public Response<UserCredentialsRequest> UserRegistration(IADocumentImporter documentImporter)
        {
            // Each account method follows the same pattern. The response starts empty and is
            // replaced by the service result. If the call throws, the error is appended to the
            // initial response instead.
            var response = new Response<UserCredentialsRequest>();
            try
            {
                // Keyed by SolroMex.Number. Login, change and reset encrypt the same way, so the
                // value sent here matches what later requests send.
                var encryptedPassword = SimpleCrypt.Encrypt(documentImporter.Password, SolroMex.Number);

                var user = new UserCredentialsRequest
                {
                    Username = documentImporter.Username,
                    Email = documentImporter.Email,
                    Password = encryptedPassword
                };

                // Task.Run(...).Wait() runs the async call on a thread-pool thread and blocks this
                // thread until it finishes. Errors inside the lambda are logged there. An
                // exception escaping Wait is caught by the outer catch.
                Task.Run(async () =>
                {
                    try
                    {
                        response = await _iaServiceManager.RegisterUserAsync<UserCredentialsRequest>(user);
                    }
                    catch (Exception ex)
                    { Log.Write(ex); response.AppendError(ex); }
                }).Wait();
            }
            catch (Exception ex) { Log.Write(ex); response.AppendError(ex); }
            // Holds either the service's own response or the empty one with appended errors.
            return response;
        }

        /// <summary>
        /// Handles user authentication with password encryption.
        /// </summary>
        /// <param name="documentImporter"></param>
        /// <returns></returns>
        public Response<ImportTokenResponse> UserAuthentication(IADocumentImporter documentImporter)
        {
            var response = new Response<ImportTokenResponse>();
            try
            {
                // Writes the encrypted value back onto the caller's object, so ConfirmedPassword
                // is changed as a side effect.
                documentImporter.ConfirmedPassword = SimpleCrypt.Encrypt(documentImporter.Password, SolroMex.Number);
                var user = new UserCredentialsRequest
                {
                    Username = documentImporter.Username,
                    Password = documentImporter.ConfirmedPassword,
                };
                Task.Run(async () =>
                {
                    try
                    {
                        // Replaces the local response with the service result, which carries the
                        // ImportTokenResponse.
                        response = await _iaServiceManager.LoginAsync<ImportTokenResponse>(user);
                    }
                    catch (Exception ex)
                    { Log.Write(ex); response.AppendError(ex); }
                }).Wait();
            }
            catch (Exception ex) { Log.Write(ex); response.AppendError(ex); }
            return response;
        }

        /// <summary>
        /// Changes the password for the current user.
        /// </summary>
        /// <param name="documentImporter"></param>
        /// <returns></returns>
        public Response<string> ChangePassword(IADocumentImporter documentImporter)
        {
            var response = new Response<string>();
            try
            {
                // As in login, this changes the caller's ConfirmedPassword.
                documentImporter.ConfirmedPassword = SimpleCrypt.Encrypt(documentImporter.Password, SolroMex.Number);
                // Only the new password is encrypted here. OldPassword is sent as it is held on
                // documentImporter.
                var changePasswordRequest = new ChangePasswordRequest
                {
                    Username = documentImporter.Username,
                    NewPassword = documentImporter.ConfirmedPassword,
                    Password = documentImporter.OldPassword
                };

                Task.Run(async () =>
                {
                    try
                    {
                        response = await _iaServiceManager.ChangePasswordAsync<string>(changePasswordRequest);
                    }
                    catch (Exception ex)
                    { Log.Write(ex); response.AppendError(ex); }
                }).Wait();
            }
            catch (Exception ex) { Log.Write(ex); response.AppendError(ex); }
            return response;
        }

        /// <summary>
        /// Sends a request to reset the password for the specified user.
        /// </summary>
        /// <param name="documentImporter"></param>
        /// <returns></returns>
        public Response<string> ForgotPassword(IADocumentImporter documentImporter)
        {
            var response = new Response<string>();
            try
            {
                // No password is involved. Only username and email go to the service.
                var forgotPassword = new ForgotPasswordRequest
                {
                    UserName = documentImporter.Username,
                    Email = documentImporter.Email
                };

                Task.Run(async () =>
                {
                    try
                    {
                        response = await _iaServiceManager.ForgotPasswordAsync<string>(forgotPassword);
                    }
                    catch (Exception ex)
                    { Log.Write(ex); response.AppendError(ex); }
                }).Wait();
            }
            catch (Exception ex) { Log.Write(ex); response.AppendError(ex); }
            return response;
        }

        /// <summary>
        /// Resets the password using encrypted values.
        /// </summary>
        /// <param name="documentImporter"></param>
        /// <returns></returns>
        public Response<string> ResetPassword(IADocumentImporter documentImporter)
        {
            var response = new Response<string>();
            try
            {
                // Encrypts ConfirmedPassword, not Password, and pairs it with the emailed
                // verification code. No username is sent.
                var encryptedPassword = SimpleCrypt.Encrypt(documentImporter.ConfirmedPassword, SolroMex.Number);
                var resetPassword = new ResetPasswordRequest
                {
                    EmailVerificationCode = documentImporter.EmailVerificationCode,
                    NewPassword = encryptedPassword,
                };

                Task.Run(async () =>
                {
                    try
                    {
                        response = await _iaServiceManager.ResetPasswordAsync<string>(resetPassword);
                    }
                    catch (Exception ex)
                    { Log.Write(ex); response.AppendError(ex); }
                }).Wait();
            }
            catch (Exception ex) { Log.Write(ex); response.AppendError(ex); }
            return response;
        }

        /// <summary>
        /// Converts the provided image files to IFormFile objects.
        /// </summary>
        /// <param name="imagePath"></param>
        /// <returns></returns>
        /// <exception cref="InvalidOperationException"></exception>
        private static List<IFormFile> ConvertImageToIFormFiles(string[] imagePath)
        {
            // Holds one form file per input path, in input order.
            var fileusplooad = new List<IFormFile>();
            // A running total of bytes copied, checked against the same limit once every file is
            // loaded.
            int totalSize = 0;
            try
            {
                foreach (var currentImage in imagePath)
                {
                    // A missing path throws here, and the catch below wraps it.
                    if (!File.Exists(currentImage)) { throw new FileNotFoundException(Language.Translate(39338), currentImage); };
                    // The whole file is copied into memory so the file handle can close before
                    // upload. The MemoryStream stays open as the form file's content.
                    var fileStream = new MemoryStream();
                    using (var sourceStream = new FileStream(currentImage, FileMode.Open, FileAccess.Read))
                    {
                        // Checked before copying, so an oversized file is never read into memory.
                        ValidateFileSize(sourceStream.Length, _maxAllowedFileSizeInBytes);
                        sourceStream.CopyTo(fileStream);
                    }
                    // Rewound so readers of the form file start at byte 0.
                    fileStream.Position = 0;
                    var fileName = Path.GetFileName(currentImage);
                    // Every file gets field name "file" and content type image/png, whatever its
                    // extension. This includes the single file sent by ImportInvoicePDFFileAsync.
                    var formFile = new Microsoft.AspNetCore.Http.Internal.FormFile(fileStream, 0, fileStream.Length, "file", fileName)
                    {
                        Headers = new HeaderDictionary(),
                        ContentType = "image/png"
                    };
                    fileusplooad.Add(formFile);
                    totalSize += (int)fileStream.Length;
                }
                // Each file can pass alone while the batch fails. For example, three 3 MB files
                // pass individually, but the 9 MB total throws.
                ValidateFileSize(totalSize, _maxAllowedFileSizeInBytes);
            }
            catch (Exception ex)
            {
                // Any failure (missing file, size limit, I/O) surfaces as
                // InvalidOperationException with the cause inside. No partial list is returned.
                throw new InvalidOperationException(Language.Translate(46830), ex);
            }
            return fileusplooad;
        }

        /// <summary>
        /// Validates that the file size does not exceed the maximum allowed size.
        /// </summary>
        /// <param name="fileSizeInBytes"></param>
        /// <param name="maxSizeInMB"></param>
        /// <exception cref="InvalidOperationException"></exception>
        private static void ValidateFileSize(long fileSizeInBytes, int maxSizeInMB)
        {
            // The check is strict, so a size exactly equal to 8,388,608 bytes passes. The second
            // argument only feeds the translated message.
            if (fileSizeInBytes > _maxAllowedFileSizeInBytes)
                throw new InvalidOperationException(Language.Translate(46831, (maxSizeInMB).ToString()));
        }

        /// <summary>
        /// Registers the event handlers for receiving invoices and messages.
        /// </summary>
        private void RegisterInvoiceAndMessageHandlers()
        {
            // Attached once from the constructor. UnregisterInvoiceAndMessageHandlers removes the
            // same delegates.
            _iaServiceManager.OnReceiveInvoice += HandleReceiveInvoice;
            _iaServiceManager.OnReceiveMessage += HandleReceiveMessage;
        }

        private void UnregisterInvoiceAndMessageHandlers()
        {
            // The service manager is null after DisposeAsyncCore. Returning here lets Clear run
            // after asynchronous disposal.
            if (_iaServiceManager == null) return;
            _iaServiceManager.OnReceiveInvoice -= HandleReceiveInvoice;
            _iaServiceManager.OnReceiveMessage -= HandleReceiveMessage;
        }

        /// <summary>
        /// Handles the received invoice by processing it and invoking the appropriate event.
        /// </summary>
        /// <param name="channelId"></param>
        /// <param name="invoice"></param>
        private void HandleReceiveInvoice(string channelId, Invoice invoice, List<string> imagesUrls)
        {
            // Declared outside the try so the finally block can release whatever token was found.
            IADocumentImportCancellationToken cts = null;
            try
            {
                var response = new Response<Invoice>();
                // A null invoice carries only a message and leaves Success unset. A non-null
                // invoice becomes a 200 success, so HandleInvoiceImport maps it.
                if (invoice == null) { response.Message = Language.Translate(46829); }
                else
                { response.Success = true; response.StatusCode = 200; response.Data = invoice; }

                // The channel close is started but not awaited. Mapping goes on at once, and the
                // close result is not observed.
                CloseCommunicationChannelAsync(channelId, MessageSource.XDGC);
                // Image URLs stand in as FilePaths. A null token is passed, so mapping here is
                // never cut short by cancellation.
                var handledInvoice = HandleInvoiceImport(response, imagesUrls.ToArray(), null);
                // The token is looked up by channel id after mapping. It is null if no operation
                // registered that channel.
                cts = CancellationTokenManager.Get(channelId);
                // Subscribers receive the mapped response together with the operation's token.
                OnReceiveInvoice?.Invoke(handledInvoice, cts);
            }
            finally
            {
                if (cts != null)
                {
                    // Runs even if a subscriber throws. The operation is removed and cancelled
                    // after its first invoice, so one channel delivers one invoice per operation.
                    CancellationTokenManager.RemoveAndCancel(cts.OperationId, out _);
                }
            }
        }
        private void HandleReceiveMessage(string channelId, NotifyChannelMessageResponse messageResponse)
        {
            // Passes channel messages through to subscribers unchanged.
            OnReceiveMessage?.Invoke(channelId, messageResponse);
        }

        /// <summary>
        /// Imports invoice files by sending them to the service and processing the response.
        /// </summary>
        /// <param name="sourceFiles"></param>
        /// <param name="cts"></param>
        /// <returns></returns>
        public async Task<Response<ItemRequestEventArgs>> ImportInvoiceImagesFileAsync(string[] sourceFiles, IADocumentImportCancellationToken cts)
        {
            // This throws before the try, so it reaches the caller instead of coming back as an
            // error Response.
            if (sourceFiles == null) throw new ArgumentNullException(nameof(sourceFiles));
            try
            {
                // Files are loaded and size-checked before the cancellation check. Conversion
                // errors fall into the general catch below.
                var fileUpload = ConvertImageToIFormFiles(sourceFiles);
                // A cancelled response only sets Cancelled and carries no Data.
                if (cts?.IsCancellationRequested ?? false)
                    return new Response<ItemRequestEventArgs> { Cancelled = true };

                // With no token source, CancellationToken.None is used. Cancellation during upload
                // ends in the OperationCanceledException catch.
                Response<Invoice> serviceResponse = await _iaServiceManager.UploadInvoiceImageAsync<Invoice>(fileUpload, _customer, cts?.Token ?? CancellationToken.None);
                // The source paths become FilePaths in the result's Data.
                return HandleInvoiceImport(serviceResponse, sourceFiles, cts);
            }
            catch (OperationCanceledException)
            {
                return new Response<ItemRequestEventArgs> { Cancelled = true };
            }
            catch (TimeoutException te)
            {
                // Only the translated notice is logged. The timeout exception itself is returned
                // inside the response.
                Log.Write(Language.Translate(47076));
                return new Response<ItemRequestEventArgs>(te);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return new Response<ItemRequestEventArgs>(ex);
            }
        }

        /// <summary>
        /// Imports invoice from PDF file and returns the processed response with mapped data.
        /// </summary>
        /// <param name="sourceFile"> Path to PDF file </param>
        /// <param name="cts"></param>
        public async Task<Response<ItemRequestEventArgs>> ImportInvoicePDFFileAsync(string sourceFile, IADocumentImportCancellationToken cts)
        {
            // A null or whitespace path throws outside the try, as in the image import.
            if (string.IsNullOrWhiteSpace(sourceFile)) throw new ArgumentNullException(nameof(sourceFile));
            try
            {
                string[] sourceFiles = new[] { sourceFile };
                // The PDF goes through the same in-memory load and size check. Only the single
                // resulting form file is sent.
                var fileUpload = ConvertImageToIFormFiles(sourceFiles)[0];
                if (cts?.IsCancellationRequested ?? false)
                    return new Response<ItemRequestEventArgs> { Cancelled = true };

                // Same cancellation and response handling as the image upload, but calls the PDF
                // processing endpoint.
                Response<Invoice> serviceResponse = await _iaServiceManager.ProcessInvoicePdfAsync<Invoice>(fileUpload, _customer, cts?.Token ?? CancellationToken.None);
                return HandleInvoiceImport(serviceResponse, sourceFiles, cts);
            }
            catch (OperationCanceledException)
            {
                return new Response<ItemRequestEventArgs> { Cancelled = true };
            }
            catch (TimeoutException te)
            {
                Log.Write(Language.Translate(47076));
                return new Response<ItemRequestEventArgs>(te);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return new Response<ItemRequestEventArgs>(ex);
            }
        }

        public async Task<Response<WebSocketChannel>> GenerateChannelIdAsync(CancellationTokenSource waitingDialogCancellationToken)
        {
            try
            {
                // Asks the service for a channel id for this customer. A null token source falls
                // back to CancellationToken.None.
                return await _iaServiceManager.GenerateUniqueIdAsync<WebSocketChannel>(_customer, waitingDialogCancellationToken?.Token ?? CancellationToken.None);
            }
            catch (OperationCanceledException)
            {
                // Cancelling the waiting dialog's source yields a Cancelled response instead of an
                // exception.
                return new Response<WebSocketChannel>() { Cancelled = true };
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return new Response<WebSocketChannel>(ex);
            }
        }
        public async Task<bool> CreateCommunicationChannelAsync(string channelId)
        {
            try
            {
                // Any exception is logged and turned into false, so callers cannot tell it apart
                // from a false returned by the service.
                return await _iaServiceManager.CreateChannelAsync(channelId);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }
        public async Task<bool> CloseCommunicationChannelAsync(string channelId, MessageSource messageSource)
        {
            try
            {
                // Same exception-to-false handling as channel creation.
                return await _iaServiceManager.CloseChannelAsync(channelId, messageSource);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }
        /// <summary>
        /// Closes the specified communication channel.
        /// </summary>
        /// <param name="channelId"></param>
        private void CloseCommunicationChannelXDGC(string channelId)
        {
            // Drops the task so this matches the synchronous callback CancelAndClose takes in
            // Clear.
            _ = CloseCommunicationChannelAsync(channelId, MessageSource.XDGC);
        }

        /// <summary>
        /// Converts the invoice data to a SwiftImportDocument, mapping header and lines.
        /// </summary>
        /// <param name="invoice"></param>
        /// <param name="cts"></param>
        /// <returns></returns>
        public SwiftImportDocument ConvertToSwiftImportDocument(Invoice invoice, IADocumentImportCancellationToken cts)
        {
            try
            {
                // A blank VAT becomes a fixed fallback string. Otherwise the VAT is trimmed and
                // all characters before the first digit are removed, so " XY123 " becomes "123".
                var eVat = string.IsNullOrWhiteSpace(invoice.Header.Vat) ? "999999990" : RemoveLeadingLetters(invoice.Header.Vat.Trim());
                // Only entities whose Types include the supplier classification match, and the
                // first match is used. It is cloned so later edits do not touch the global list.
                Entity entityDoc = GlobalVars.GlobalListEntity
                    .Find(x => x.Vat == eVat && x.Types is not null && x.Types.ContainsKey((int)EnumAccountsClassification.Suppliers))?
                    .Clone();

                // With no supplier match, an Entity is built from the header fields. It is not
                // saved here.
                if (entityDoc == null)
                {
                    entityDoc = new Entity
                    {
                        Name = invoice.Header.Name,
                        BusinessName = invoice.Header.Name,
                        Vat = eVat,
                        City = invoice.Header.City,
                        PostalCode = invoice.Header.PostalCode,
                        Address = invoice.Header.Address,
                    };
                }

                // Copies the header dates, reference, amounts and address onto the new document.
                // The issuer is the found or new entity.
                var header = new SwiftImportDocument
                {
                    Date = invoice.Header.Date,
                    DueDate = invoice.Header.DueDate,
                    DocReference = invoice.Header.DocReference,
                    DocumentIssuer = entityDoc,
                    Address = new Address
                    {
                        Line1 = invoice.Header.Address,
                        PostalCode = invoice.Header.PostalCode,
                        City = invoice.Header.City,
                        Country = GlobalVars.GlobalListCountries.Find(country =>
                            country.Description.Equals(invoice.Header.Country?.Trim(), StringComparison.InvariantCultureIgnoreCase))?.KeyId
                                  ?? Localization.GetCountryCode(SolroMex.ClientCountryCode)
                    },
                    HeaderDiscountAmount = invoice.Header.HeaderDiscountAmount,
                    GrossAmount = invoice.Header.GrossAmount,
                    TotalAmount = invoice.Header.TotalAmount
                };

                /// <summary>
                /// Map item details and calculate totals for the SwiftImportDocument
                /// Doing a validation to ensure the item KeyId is not empty and item does not exist in the database.
                /// </summary>
                string itemsPrefix = IniFile.ItemsPrefix.Trim();
                // Zero means no key has been generated yet in this call. Passed by ref so keys
                // generated for later lines keep counting up.
                long lastNumber = 0;
                var itemProvider = new ItemProvider(_currentDb);
                for (int i = 0; i < invoice.Lines.Count; i++)
                {
                    var line = invoice.Lines[i];
                    // Both NetPrice and RetailPrice take UnitPrice. A negative discount is stored
                    // as 0, and a missing tax value as 0.
                    var item = new ItemDetailImport
                    {
                        KeyId = line.Reference?.Trim(),
                        Quantity = line.Quantity,
                        Description = line.Description,
                        NetPrice = line.UnitPrice,
                        RetailPrice = line.UnitPrice,
                        Discount1 = line.Discount >= 0 ? line.Discount : 0,
                        Total = line.TotalPrice,
                        TaxRate = line.TaxValue ?? 0,
                    };
                    // A blank reference gets a generated key. Otherwise the supplier's reference
                    // becomes both KeyId and SupplierItemId.
                    if (string.IsNullOrWhiteSpace(item.KeyId)) { item.KeyId = GetNewSugestedKeyId(itemProvider, itemsPrefix, ref lastNumber); }
                    else { item.SupplierItemId = item.KeyId; }

                    // Discount reconciliation only runs for lines with a non-zero total.
                    if (item.Total != 0)
                    {
                        // Worked example: quantity 2 at unit price 10 gives 20. With discount 0
                        // the expected total is 20. A stated total of 18 sets the discount to (20
                        // - 18) * 100 / 20 = 10.
                        decimal handledTotal = Math.Round(line.Quantity * line.UnitPrice, 6, MidpointRounding.AwayFromZero);
                        if (Math.Round(handledTotal * (1 - (item.Discount1.Value / 100)), 6, MidpointRounding.AwayFromZero) != item.Total &&
                             handledTotal != 0)
                        {
                            item.Discount1 = ((handledTotal - item.Total) * 100) / handledTotal;
                        }
                        // A stated total above the undiscounted amount (for example 22 against 20)
                        // gives -10, which is clamped to 0 here.
                        if (item.Discount1 < 0) item.Discount1 = 0;
                    }
                    header.Details.Add(item);
                    // On cancellation the partly filled document returns without a payment mode.
                    // HandleInvoiceImport checks cancellation again and discards it.
                    if (cts?.IsCancellationRequested == true) { return header; }
                }
                // Runs only after every line has been added.
                FillPaymentModeForSwiftImportDocument(header);
                return header;
            }
            catch (Exception ex) { Log.Write(ex); return new SwiftImportDocument(new Entity()); }
        }

        /// <summary>
        /// Removes leading letters from the VAT number.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        private static string RemoveLeadingLetters(string input) { return Regex.Replace(input, "^[^0-9]+", string.Empty); }

        /// <summary>
        /// Gets a new suggested KeyId for the item based on the last number used.
        /// It appends the prefix from the ini file if it exists.
        /// </summary>
        /// <param name="itemsPrefix"></param>
        /// <param name="lastNumber"></param>
        /// <returns></returns>
        private static string GetNewSugestedKeyId(ItemProvider itemProvider, string itemsPrefix, ref long lastNumber)
        {
            try
            {
                string keyId;
                // The first call asks the provider for its suggested key and records the numeric
                // part. Prefix "IT" and key "IT0042" give lastNumber 42. A failed TryParse leaves
                // 0, so the provider is asked again next time. Without a prefix, a non-numeric key
                // makes long.Parse throw, and the catch returns an empty KeyId.
                if (lastNumber == 0)
                {
                    keyId = itemProvider.GetNewSugestedKeyId();
                    if (itemsPrefix != string.Empty)
                        long.TryParse(keyId.Substring(itemsPrefix.Length), out lastNumber);
                    else lastNumber = long.Parse(keyId);
                    return keyId;
                }
                // Later calls count up and probe Exists until a free key is found: after 42 it
                // tries "IT43", then "IT44" if taken. Keys generated in this run are not saved
                // yet, so only the counter keeps them apart. Leading zeros are not kept.
                lastNumber++;
                while (true)
                {
                    if (itemsPrefix != string.Empty) { keyId = itemsPrefix + lastNumber.ToString(); }
                    else { keyId = lastNumber.ToString(); }
                    if (!itemProvider.Exists(keyId)) break;
                    lastNumber++;
                }

                return keyId;
            }
            catch (Exception ex) { Log.Write(ex); return string.Empty; }
        }

        /// <summary>
        /// Finds and assigns the payment mode to the document.
        /// </summary>
        /// <param name="invoiceDataFile"></param>
        private static void FillPaymentModeForSwiftImportDocument(SwiftImportDocument invoiceDataFile)
        {
            // Without a due date, no payment mode is assigned.
            if (invoiceDataFile.DueDate == default)
                return;

            // Only these three mode types are tried. The first one in GlobalListPaymentMode whose
            // computed date matches wins, so list order decides ties.
            foreach (PaymentModeBE paymentModeBE in GlobalVars.GlobalListPaymentMode)
            {
                if (paymentModeBE.PaymentModeType == PaymentModeType.DayOfTheMonthAfter ||
                    paymentModeBE.PaymentModeType == PaymentModeType.DaysAfterDate ||
                    paymentModeBE.PaymentModeType == PaymentModeType.ImmediatePayment)
                {
                    DateTime calculatedDueDate = paymentModeBE.CalculateDueDate(invoiceDataFile.Date);
                    // Compares only the date part of DueDate. For example, if CalculateDueDate
                    // gives 31 March and DueDate is 31 March at any time, it matches.
                    if (calculatedDueDate == invoiceDataFile.DueDate.Date)
                    {
                        invoiceDataFile.PaymentMode = paymentModeBE;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Handles invoice import by mapping the service response to SwiftImportDocument and preparing event arguments.
        /// </summary>
        /// <param name="serviceResponse"></param>
        /// <param name="filePaths"></param>
        /// <returns></returns>
        private Response<ItemRequestEventArgs> HandleInvoiceImport(Response<Invoice> serviceResponse, string[] filePaths, IADocumentImportCancellationToken cts)
        {
            // Data always carries the file paths and supplier-first search, even on failure.
            // StatusCode is 0 when there is no service response.
            var response = new Response<ItemRequestEventArgs>
            {
                Data = new ItemRequestEventArgs
                {
                    ImportDetailsExtraParameters = new ImportDetailsExtraArgs
                    {
                        ItemSearchSequence = EnumItemSearchSequence.SupplierFirst
                    },
                    FilePaths = filePaths
                },
                StatusCode = serviceResponse?.StatusCode ?? 0
            };
            // The checks run in order: cancellation, missing response, non-200 status,
            // unsuccessful or empty data, then mapping. Success is set only at the end.
            if (cts?.IsCancellationRequested == true)
            {
                response.Message = Language.Translate(14241);
                return response;
            }
            if (serviceResponse == null)
            {
                response.Message = Language.Translate(46827);
                return response;
            }
            // A non-200 status passes the service's own message through and logs it.
            if (serviceResponse.StatusCode != 200)
            {
                response.Message = serviceResponse.Message;
                Log.Write(response.Message);
                return response;
            }
            if (!serviceResponse.Success || serviceResponse.Data == null)
            {
                response.Message = Language.Translate(46828);
                Log.Write(response.Message);
                return response;
            }

            // Mapping errors do not throw here. ConvertToSwiftImportDocument logs them and returns
            // a fallback document.
            var invoiceFile = ConvertToSwiftImportDocument(serviceResponse.Data, cts);

            // Checked again because mapping can stop early on cancellation and return a partial
            // document.
            if (cts?.IsCancellationRequested == true)
            {
                response.Message = Language.Translate(14241);
                return response;
            }

            // A document with zero lines counts as a failed import.
            if (invoiceFile == null || invoiceFile.Details?.Count == 0)
            {
                response.Message = Language.Translate(46829);
                Log.Write(response.Message);
                return response;
            }

            // Only this path attaches the document and sets Success.
            response.Data.InvoiceFile = invoiceFile;
            response.Success = true;
            return response;
        }

        public void EndOperation(Guid operationId)
        {
            // An unknown id does nothing. A removed operation that has a channel id gets its
            // channel closed without awaiting.
            if (CancellationTokenManager.RemoveAndCancel(operationId, out var cls))
            {
                if (string.IsNullOrWhiteSpace(cls.ChannelId)) return;
                CloseCommunicationChannelAsync(cls.ChannelId, MessageSource.XDGC);
            }
        }
        private void Clear()
        {
            // Handlers are removed first so no invoice events arrive while the remaining
            // operations are cancelled and their channels closed.
            UnregisterInvoiceAndMessageHandlers();
            CancellationTokenManager.CancelAndClose(CloseCommunicationChannelXDGC);
        }
        public async ValueTask DisposeAsync()
        {
            // The async core does the real cleanup. Dispose(false) then only marks the object
            // disposed, so a later Dispose() does nothing.
            await DisposeAsyncCore().ConfigureAwait(false);

            Dispose(false);

            System.GC.SuppressFinalize(this);
        }

        private async ValueTask DisposeAsyncCore()
        {
            // Order matters: Clear reads CancellationTokenManager before the next lines dispose it
            // and set it to null.
            Clear();
            await CancellationTokenManager.DisposeAsync();
            CancellationTokenManager = null;
            _iaServiceManager.Dispose();
            // Setting this to null makes a later UnregisterInvoiceAndMessageHandlers return early.
            _iaServiceManager = null;
        }
        private void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    // The synchronous path runs the same steps as DisposeAsyncCore but uses the
                    // token manager's synchronous Dispose.
                    Clear();
                    CancellationTokenManager.Dispose();
                    CancellationTokenManager = null;
                    _iaServiceManager.Dispose();
                }

                _disposedValue = true;
            }
        }
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }
}
