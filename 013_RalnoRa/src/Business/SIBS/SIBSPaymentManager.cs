/*
 * Wraps a remote payment service behind async methods for account registration and login, password
 * recovery, checkout creation, MB WAY and Multibanco payment requests, payment status and
 * listings, per-user settings, user data and order deletion. Each method builds a
 * SIBSRequestOptions with an endpoint path, HTTP method and optional body, and passes it to the
 * one SIBSPaymentAPI instance. All calls except the account-creation, login, account-check and
 * password ones first obtain a decrypted token through GetToken and send it as a Bearer header.
 * Most methods keep their result in a field shared with related methods and return whatever that
 * field holds after the request or after a caught exception. HandheldTerminalsPayUsingMbwayAsync
 * chains the pieces: it creates a checkout, requests the MB WAY payment, polls the status until it
 * resolves, is cancelled or times out, and then cancels or deletes the order according to the
 * outcome.
 */
using RestSharp;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Threading.Tasks;
using RalnoRa.Entities.SIBS;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using System.Threading;

namespace RalnoRa.Business.SIBS
{
    public class SIBSPaymentManager : ISIBSPaymentManager
    {
        /// <summary>
        /// Every request of this instance goes through this single client; the Bearer header is not
        /// stored in it but passed with each call as a dictionary.
        /// </summary>
        private readonly SIBSPaymentAPI _api = new SIBSPaymentAPI();

        /// <summary>
        /// This atribute represents the Response of the access account
        /// </summary>
        private Response<AccessAccountResponse> _accessAccountResponse = new Response<AccessAccountResponse>();
        /// <summary>
        /// Shared by CreateAccountAsync, AccessAccountAsync, GetUserAsync and UpdateUserAsync, so
        /// each of these replaces the result the others last stored.
        /// </summary>
        private Response<CreateAccountResponse> _createAccountResponse = new Response<CreateAccountResponse>();
        /// <summary>
        /// Shared by the checkout, MB WAY, Multibanco, status and delete calls. In several catch
        /// blocks Success and ErrorMessage are written onto whatever object this field holds at
        /// that moment, which can be an object an earlier call already returned to its caller.
        /// </summary>
        private TransactionResponseData _transactionResponseData = new TransactionResponseData();
        /// <summary>
        /// Shared by AddSettingsAsync, UpdateSettingsAsync and GetSettingsAsync.
        /// </summary>
        private Response<SIBSSettings> _sibsSettingsResponse = new Response<SIBSSettings>();
        /// <summary>
        /// Written only by GetPaymentsAsync.
        /// </summary>
        private TransactionList _transactionsList = new TransactionList();
        /// <summary>
        /// Set by HandheldTerminalsPayUsingMbwayAsync once a checkout succeeds, and kept until the
        /// next successful checkout, so after a failed attempt it can still hold the id from an
        /// earlier run.
        /// </summary>
        public string TransactionIdFromSIBS { get; private set; } = string.Empty;

        /// <summary>
        /// Written by GetToken when the user is logged in and read by each header builder right
        /// after the GetToken check, so GetToken must run before the header dictionary is built. It
        /// is not cleared when the user is not logged in, but in that case no header is built.
        /// </summary>
        private string _token;
        /// <summary>
        /// Returns the decrypted session token, or an empty string when no user is logged in. As a
        /// side effect it refreshes _token.
        /// </summary>
        private string GetToken()
        {
            // A new model is created on every call, so the login state and the stored token are
            // read again for each request.
            SIBSBusinessModel sibsBusinessModel = new SIBSBusinessModel();
            if (sibsBusinessModel.UserIsLogged)
            {
                // The assignment both caches the decrypted token in _token and returns it.
                return _token = SimpleCrypt.Decrypt(sibsBusinessModel.Token, SolroMex.Number);
            }

            // An empty result means not logged in. Callers then skip the request, and most return
            // whatever their shared field last held, which may be the result of an earlier call.
            return string.Empty;
        }

        /// <summary>
        /// Registers a user without an auth header. On any exception the error is logged and the
        /// shared field is replaced by an empty response, so callers receive an empty response
        /// instead of the exception.
        /// </summary>
        public async Task<Response<CreateAccountResponse>> CreateAccountAsync(string userName, string vat, string password)
        {
            try
            {
                SIBSRequestOptions options = new SIBSRequestOptions
                {
                    EndPoint = "/Users/Register",
                    Method = Method.Post,
                    Data = new { userName, vat,password }
                };

                _createAccountResponse = await _api.ExecuteRequestAsync<Response<CreateAccountResponse>>(options);
            }
            catch (Exception e)
            {
                Log.Write($"Error: {e.Message}");
                _createAccountResponse = new Response<CreateAccountResponse>();
            }

            return _createAccountResponse;
        }

        /// <summary>
        /// Logs a user in using the same response type and shared field as registration, so a login
        /// result replaces the last registration result.
        /// </summary>
        public async Task<Response<CreateAccountResponse>> AccessAccountAsync(string userName, string password)
        {
            try
            {
                SIBSRequestOptions options = new SIBSRequestOptions
                {
                    EndPoint = "/Users/Authentication",
                    Method = Method.Post,
                    Data = new { userName, password }
                };

                _createAccountResponse = await _api.ExecuteRequestAsync<Response<CreateAccountResponse>>(options);
            }
            catch (Exception e)
            {
                Log.Write($"Error: {e.Message}");
                _createAccountResponse = new Response<CreateAccountResponse>();
            }

            return _createAccountResponse;
        }


        /// <summary>
        /// The user name is placed directly in the URL path. On an exception an empty response
        /// replaces the shared field.
        /// </summary>
        public async Task<Response<AccessAccountResponse>> CheckUserAccountAsync(string userName)
        {
            try
            {
                SIBSRequestOptions options = new SIBSRequestOptions
                {
                    EndPoint = $"/Users/CheckUserAccount/{userName}",
                    Method = Method.Get
                };

                _accessAccountResponse = await _api.ExecuteRequestAsync<Response<AccessAccountResponse>>(options);
            }
            catch (Exception e)
            {
                Log.Write($"Error: {e.Message}");
                _accessAccountResponse = new Response<AccessAccountResponse>();
            }

            return _accessAccountResponse;
        }

        /// <summary>
        /// Unlike the account calls, it returns the API result directly without a shared field; on
        /// an exception it returns a new empty response.
        /// </summary>
        public async Task<Response<ForgotPasswordResponse>> ForgotPasswordAsync(string token, string secret)
        {
            try
            {
                SIBSRequestOptions options = new SIBSRequestOptions
                {
                    EndPoint = "/Users/ForgotPassword",
                    Method = Method.Post,
                    Data = new { token, secret }
                };

                return await _api.ExecuteRequestAsync<Response<ForgotPasswordResponse>>(options);
            }
            catch (Exception e)
            {
                Log.Write($"Error: {e.Message}");
                return new Response<ForgotPasswordResponse>();
            }
        }

        /// <summary>
        /// Sends the token, secret and new password as a PUT body. Failures produce an empty
        /// Response&lt;bool&gt; rather than an exception.
        /// </summary>
        public async Task<Response<bool>> ResetPasswordAsync(string token, string secret, string newPassword)
        {
            try
            {
                SIBSRequestOptions options = new SIBSRequestOptions
                {
                    EndPoint = "/Users/ResetPassword",
                    Method = Method.Put,
                    Data = new { token, secret, newPassword }
                };

                return await _api.ExecuteRequestAsync<Response<bool>>(options);
            }
            catch (Exception e)
            {
                Log.Write($"Error: {e.Message}");
                return new Response<bool>();
            }
        }


        /// <summary>
        /// Creates a checkout with the price sent as a nested object { value, currency }.
        /// expirationDate is sent as given, including null. The returned data carries the
        /// transaction id, signature and row key that the MB WAY and status calls use later.
        /// </summary>
        public async Task<TransactionResponseData> CreateCheckoutAsync(string merchantTransactionId, string description, decimal value, string currency, DateTime? expirationDate)
        {
            try
            {
                if (!string.IsNullOrEmpty(GetToken()))
                {
                    Dictionary<string, string> headers = new Dictionary<string, string>
                    {
                        { "Authorization", $"Bearer {_token}" }
                    };


                    SIBSRequestOptions options = new SIBSRequestOptions
                    {
                        EndPoint = "/Payment/CreateCheckout",
                        Method = Method.Post,
                        Data = new
                        {
                            merchantTransactionId,
                            description,
                            price = new { value, currency },
                            expirationDate
                        }
                    };

                    _transactionResponseData = await _api.ExecuteRequestAsync<TransactionResponseData>(options, headers);
                    // Success is set to true whenever the request returns without throwing,
                    // whatever the response content is.
                    _transactionResponseData.Success = true;
                }
                else
                {
                    // With no token the field is replaced by a new object, so this method does not
                    // return an earlier checkout result.
                    _transactionResponseData = new TransactionResponseData();
                }
            }
            catch (Exception e)
            {
                // The exception is recorded on the current field object instead of on a new one.
                _transactionResponseData.Success = false;
                _transactionResponseData.ErrorMessage = e.Message;
                Log.Write($"Error: {e.Message}");
            }
            return _transactionResponseData;
        }

        /// <summary>
        /// Asks the service to send an MB WAY payment request to the given phone for a checkout.
        /// The transaction id and signature come from CreateCheckoutAsync.
        /// </summary>
        public async Task<TransactionResponseData> GenerateMBWAYPaymentAsync(string customerPhone, string transactionId, string transactionSignature)
        {
            try
            {
                if (!string.IsNullOrEmpty(GetToken()))
                {
                    Dictionary<string, string> headers = new Dictionary<string, string>
                    {
                        { "Authorization", $"Bearer {_token}" }
                    };

                    SIBSRequestOptions options = new SIBSRequestOptions
                    {
                        EndPoint = "/Payment/GeneratePaymentMBWay",
                        Method = Method.Post,
                        Data = new { customerPhone, transactionId, transactionSignature }
                    };

                    _transactionResponseData = await _api.ExecuteRequestAsync<TransactionResponseData>(options, headers);
                    // As with the checkout, Success only means the request completed without an
                    // exception.
                    _transactionResponseData.Success = true;
                }
            }
            catch (Exception e)
            {
                _transactionResponseData.Success = false;
                _transactionResponseData.ErrorMessage = e.Message;
                Log.Write($"Error: {e.Message}");
            }

            return _transactionResponseData;
        }

        /// <summary>
        /// Requests a Multibanco reference for an existing checkout using its transaction id and
        /// signature.
        /// </summary>
        public async Task<TransactionResponseData> GenerateMultibancoReferenceAsync(string transactionId, string transactionSignature)
        {
            try
            {
                if (!string.IsNullOrEmpty(GetToken()))
                {
                    Dictionary<string, string> headers = new Dictionary<string, string>
                    {
                        { "Authorization", $"Bearer {_token}" }
                    };

                    SIBSRequestOptions options = new SIBSRequestOptions
                    {
                        EndPoint = "/Payment/CreateReferenceMB",
                        Method = Method.Post,
                        Data = new { transactionId, transactionSignature }
                    };

                    _transactionResponseData = await _api.ExecuteRequestAsync<TransactionResponseData>(options, headers);
                    // Unlike the other payment calls, Success depends on the response status code:
                    // 200 gives true, and any other code, such as 201, gives false.
                    _transactionResponseData.Success = _transactionResponseData.StatusCode == 200;
                }
            }
            catch (Exception e)
            {
                _transactionResponseData.Success = false;
                _transactionResponseData.ErrorMessage = e.Message;
                Log.Write($"Error: {e.Message}");
            }

            return _transactionResponseData;
        }

        /// <summary>
        /// Fetches the current status of a payment by its id. VerifyPaymentStatusAsync passes the
        /// checkout row key here.
        /// </summary>
        public async Task<TransactionResponseData> GetPaymentStatusAsync(string paymentId, bool forceStatusCheck = false)
        {
            try
            {
                if (!string.IsNullOrEmpty(GetToken()))
                {
                    Dictionary<string, string> headers = new Dictionary<string, string>
                    {
                        { "Authorization", $"Bearer {_token}" }
                    };

                    SIBSRequestOptions options = new SIBSRequestOptions
                    {
                        EndPoint = $"/Payment/PaymentStatus/{paymentId}?forceStatusCheck={forceStatusCheck}",
                        Method = Method.Get
                    };

                    _transactionResponseData = await _api.ExecuteRequestAsync<TransactionResponseData>(options, headers);
                    _transactionResponseData.Success = true;
                }
            }
            catch (Exception e)
            {
                _transactionResponseData.Success = false;
                _transactionResponseData.ErrorMessage = e.Message;
                Log.Write($"Error: {e.Message}");
            }
            return _transactionResponseData;
        }

        /// <summary>
        /// Lists a user's payments, filtered by payment type and an optional date range and paged
        /// by Page and ItemsPerPage.
        /// </summary>
        public async Task<TransactionList> GetPaymentsAsync(GetPayments payments, GetPaymentsFilters filters)
        {
            try
            {
                if (!string.IsNullOrEmpty(GetToken()))
                {
                    Dictionary<string, string> headers = new Dictionary<string, string>
                    {
                        { "Authorization", $"Bearer {_token}" }
                    };

                    // Dates are sent in yyyy-MM-dd form with the invariant culture, so the query
                    // does not depend on the machine's locale. A missing date becomes an empty
                    // query value.
                    string formattedStartDate = filters.StartDate?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) ?? string.Empty;
                    string formattedEndDate = filters.EndDate?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) ?? string.Empty;

                    SIBSRequestOptions options = new SIBSRequestOptions
                    {
                        EndPoint = $"/Payment/{payments.UserId}?paymentType={filters.PaymentType}&startDate={formattedStartDate}&endDate={formattedEndDate}&page={payments.Page}&pageSize={payments.ItemsPerPage}",
                        Method = Method.Get
                    };

                    // This uses the content-reading request path, unlike the other calls; on an
                    // exception an empty list is returned, with Success false.
                    _transactionsList = await _api.ExecuteRequestContentAsync<TransactionList>(options, headers);
                    _transactionsList.Success = true;
                }
            }
            catch (Exception e)
            {
                Log.Write($"Error: {e.Message}");
                _transactionsList = new TransactionList();
            }

            return _transactionsList;
        }




        /// <summary>
        /// Posts the whole settings object as the request body. With no token the shared settings
        /// field is returned unchanged.
        /// </summary>
        public async Task<Response<SIBSSettings>> AddSettingsAsync(SIBSSettings addSettings)
        {
                try
                {
                    if (!string.IsNullOrEmpty(GetToken()))
                    {
                        Dictionary<string, string> headers = new Dictionary<string, string>
                        {
                            { "Authorization", $"Bearer {_token}" }
                        };

                        SIBSRequestOptions options = new SIBSRequestOptions
                        {
                            EndPoint = "/Configurations",
                            Method = Method.Post,
                            Data = addSettings
                        };

                        _sibsSettingsResponse = await _api.ExecuteRequestAsync<Response<SIBSSettings>>(options, headers);
                    }
                }
                catch (Exception e)
                {
                    Log.Write($"Error: {e.Message}");
                    _sibsSettingsResponse = new Response<SIBSSettings>();
                }
                return _sibsSettingsResponse;
        }

        /// <summary>
        /// Replaces the settings of the given user with a PUT to the user-specific configuration
        /// path.
        /// </summary>
        public async Task<Response<SIBSSettings>> UpdateSettingsAsync(string userId, SIBSSettings updateSettings)
        {
            try
            {
                if (!string.IsNullOrEmpty(GetToken()))
                {
                    Dictionary<string, string> headers = new Dictionary<string, string>
                    {
                        { "Authorization", $"Bearer {_token}" }
                    };

                    SIBSRequestOptions options = new SIBSRequestOptions
                    {
                        EndPoint = $"/Configurations/{userId}",
                        Method = Method.Put,
                        Data = updateSettings
                    };

                    _sibsSettingsResponse = await _api.ExecuteRequestAsync<Response<SIBSSettings>>(options, headers);
                }
            }
            catch (Exception e)
            {
                // Like the other settings calls, a failed update returns an empty response.
                Log.Write($"Error: {e.Message}");
                _sibsSettingsResponse = new Response<SIBSSettings>();
            }
            return _sibsSettingsResponse;
        }

        /// <summary>
        /// Reads the settings of the given user. It shares its result field with the add and update
        /// calls.
        /// </summary>
        public async Task<Response<SIBSSettings>> GetSettingsAsync(string userId)
        {
            try
            {
                if (!string.IsNullOrEmpty(GetToken()))
                {
                    Dictionary<string, string> headers = new Dictionary<string, string>
                    {
                        { "Authorization", $"Bearer {_token}" }
                    };

                    SIBSRequestOptions options = new SIBSRequestOptions
                    {
                        EndPoint = $"/Configurations/{userId}",
                        Method = Method.Get
                    };

                    _sibsSettingsResponse = await _api.ExecuteRequestAsync<Response<SIBSSettings>>(options, headers);
                }
            }
            catch (Exception e)
            {
                Log.Write($"Error: {e.Message}");
                _sibsSettingsResponse = new Response<SIBSSettings>();
            }

            return _sibsSettingsResponse;
        }

        /// <summary>
        /// Reads a user record into the field shared with the account calls.
        /// </summary>
        public async Task<Response<CreateAccountResponse>> GetUserAsync(string userId)
        {
            try
            {
                if (!string.IsNullOrEmpty(GetToken()))
                {
                    Dictionary<string, string> headers = new Dictionary<string, string>
                    {
                        { "Authorization", $"Bearer {_token}" }
                    };

                    SIBSRequestOptions options = new SIBSRequestOptions
                    {
                        EndPoint = $"/Users/{userId}",
                        Method = Method.Get
                    };

                    _createAccountResponse = await _api.ExecuteRequestAsync<Response<CreateAccountResponse>>(options, headers);
                }
            }
            catch (Exception e)
            {
                Log.Write($"Error: {e.Message}");
                _createAccountResponse = new Response<CreateAccountResponse>();
            }

            return _createAccountResponse;
        }

        /// <summary>
        /// Updates a user record. Only UserName, Vat and Password are taken from the request object
        /// for the body.
        /// </summary>
        public async Task<Response<CreateAccountResponse>> UpdateUserAsync(string userId, UserRequest updateUser)
        {
            try
            {
                if (!string.IsNullOrEmpty(GetToken()))
                {
                    Dictionary<string, string> headers = new Dictionary<string, string>
                    {
                        { "Authorization", $"Bearer {_token}" }
                    };

                    SIBSRequestOptions options = new SIBSRequestOptions
                    {
                        EndPoint = $"/Users/{userId}",
                        Method = Method.Put,
                        Data = new
                        {
                            updateUser.UserName,
                            updateUser.Vat,
                            updateUser.Password
                        }
                    };

                    _createAccountResponse = await _api.ExecuteRequestAsync<Response<CreateAccountResponse>>(options, headers);
                }
            }
            catch (Exception e)
            {
                Log.Write($"Error: {e.Message}");
                _createAccountResponse = new Response<CreateAccountResponse>();
            }

            return _createAccountResponse;
        }

        /// <summary>
        /// Deletes an MB order selected by reference and status, both placed in the path. On an
        /// exception the field is replaced by a new object instead of being marked failed, so
        /// ErrorMessage is not filled here.
        /// </summary>
        public async Task<TransactionResponseData> DeleteOrderMBByStatus(string reference, string status)
        {
            try
            {
                if (!string.IsNullOrEmpty(GetToken()))
                {
                    Dictionary<string, string> headers = new Dictionary<string, string>
                    {
                        { "Authorization", $"Bearer {_token}" }
                    };

                    SIBSRequestOptions options = new SIBSRequestOptions
                    {
                        EndPoint = $"/Payment/DeleteOrderMBByStatus/{reference}/{status}",
                        Method = Method.Delete
                    };

                    _transactionResponseData = await _api.ExecuteRequestAsync<TransactionResponseData>(options, headers);
                    _transactionResponseData.Success = true;
                }
            }
            catch (Exception e)
            {
                Log.Write($"Error: {e.Message}");
                _transactionResponseData = new TransactionResponseData();
            }

            return _transactionResponseData;
        }

        /// <summary>
        /// Deletes the order of a checkout by its transaction id. Like the other delete call, an
        /// exception leaves a new default object in the field.
        /// </summary>
        public async Task<TransactionResponseData> DeleteOrderPaymentAsync(string transactionId)
        {
            try
            {
                if (!string.IsNullOrEmpty(GetToken()))
                {
                    Dictionary<string, string> headers = new Dictionary<string, string>
                    {
                        { "Authorization", $"Bearer {_token}" }
                    };

                    SIBSRequestOptions options = new SIBSRequestOptions
                    {
                        EndPoint = $"/Payment/DeleteOrderPayment/{transactionId}",
                        Method = Method.Delete
                    };

                    _transactionResponseData = await _api.ExecuteRequestAsync<TransactionResponseData>(options, headers);
                    _transactionResponseData.Success = true;
                }
            }
            catch (Exception e)
            {
                Log.Write($"Error: {e.Message}");
                _transactionResponseData = new TransactionResponseData();
            }

            return _transactionResponseData;
        }

        /// <summary>
        /// Posts to a caller-chosen payment route; for example, "CancellationPayment" becomes
        /// /Payment/CancellationPayment. The result is a local object, not a shared field, so a
        /// failure never changes results held by other calls.
        /// </summary>
        public async Task<TransactionBackOfficeResponse> ExecutePaymentEndpointBackOfficeAsync(string endpointRoute, string merchantTransactionId, string description, decimal value, string currency, string transactionId)
        {
            TransactionBackOfficeResponse transactionResponseData = new TransactionBackOfficeResponse();

            try
            {
                // With no token the call stops here with Success false and a translated message.
                if (string.IsNullOrEmpty(GetToken()))
                {
                    transactionResponseData.Success = false;
                    transactionResponseData.ErrorMessage = Language.Translate(45855);
                    return transactionResponseData;
                }

                string endPoint = $"/Payment/{endpointRoute}";

                // GetToken runs a second time here, decrypting the token again for the header.
                Dictionary<string, string> headers = new Dictionary<string, string>
                {
                    { "Authorization", $"Bearer {GetToken()}" }
                };

                SIBSRequestOptions options = new SIBSRequestOptions
                {
                    EndPoint = endPoint,
                    Method = Method.Post,
                    Data = new
                    {
                        merchantTransactionId,
                        description,
                        price = new { value, currency },
                        transactionId
                    }
                };

                transactionResponseData = await _api.ExecuteRequestAsync<TransactionBackOfficeResponse>(options, headers);
                // Success is true whenever the request completes without an exception.
                transactionResponseData.Success = true;
            }
            catch (Exception e)
            {
                transactionResponseData.Success = false;
                transactionResponseData.ErrorMessage = e.Message;
                Log.Write($"Error: {e.Message}");
            }

            return transactionResponseData;
        }


        /// <summary>
        /// Runs one full MB WAY sale: it validates the input, creates a checkout, sends the MB WAY
        /// request, waits for the outcome and then cleans up. The returned status is the polled
        /// result, or an error or cancel status from an earlier step. Exceptions are logged and
        /// reported as ErrorUnspecified.
        /// </summary>
        public async Task<EnumSIBSTransactionStatus> HandheldTerminalsPayUsingMbwayAsync(string phoneNumber, string documentIdentifier, decimal documentTotal, string documentCurrency, CancellationTokenSource cts)
        {
            try
            {
                if (string.IsNullOrEmpty(phoneNumber))
                {
                    return EnumSIBSTransactionStatus.ErrorInvalidData;
                }

                // A total of zero or below is rejected before any request is made.
                if (documentTotal <= decimal.Zero)
                {
                    return EnumSIBSTransactionStatus.ErrorInvalidData;
                }

                // Each attempt gets a new random merchant id, which is also reused if the payment
                // is later cancelled through the back office.
                string merchantTransactionId = GenerateMerchantTransactionId();

                // No expiration date is passed. ConfigureAwait(false) lets the continuation run
                // off the caller's context.
                TransactionResponseData transactionData = await CreateCheckoutAsync(merchantTransactionId, documentIdentifier, documentTotal, documentCurrency, default(DateTime?))
                                                                .ConfigureAwait(continueOnCapturedContext: false);

                // A checkout without data leaves no transaction id to act on, so the sale stops
                // without any cleanup.
                if (!(transactionData.Success) || transactionData.Data == null)
                {
                    return EnumSIBSTransactionStatus.ErrorUnspecified;
                }

                TransactionIdFromSIBS = transactionData.Data.TransactionId;

                // A cancellation seen here returns before the MB WAY request, without deleting the
                // checkout or calling the back-office cancellation.
                if (cts != null && cts.IsCancellationRequested) 
                {
                    return EnumSIBSTransactionStatus.CancelledByUs;
                }

                if (!(await GenerateMBWAYPaymentAsync(phoneNumber, transactionData.Data.TransactionId, transactionData.Data.TransactionSignature)
                                                    .ConfigureAwait(continueOnCapturedContext: false)).Success)
                {
                    // The checkout is deleted when the MB WAY request fails; the delete result is
                    // not checked.
                    await DeleteOrderPaymentAsync(transactionData.Data.TransactionId);

                    return EnumSIBSTransactionStatus.ErrorUnspecified;
                }

                // Polling uses the checkout's row key, not its transaction id.
                EnumSIBSTransactionStatus status = await VerifyPaymentStatusAsync(transactionData.Data.RowKey, cts)
                                                        .ConfigureAwait(continueOnCapturedContext: false);

                switch (status)
                {
                    case EnumSIBSTransactionStatus.Success:
                        {
                            break;
                        }
                    // A cancellation after the MB WAY request was sent is handled by the
                    // back-office CancellationPayment route, using the same merchant id,
                    // description, amount and transaction id.
                    case EnumSIBSTransactionStatus.CancelledByUs:
                        {
                            await ExecutePaymentEndpointBackOfficeAsync("CancellationPayment", merchantTransactionId, documentIdentifier, documentTotal, documentCurrency,
                                                                                    transactionData.Data.TransactionId)
                                    .ConfigureAwait(continueOnCapturedContext: false);
                            break;
                        }
                    // Declined, Timeout and ErrorUnspecified all lead to the order being deleted.
                    default:
                        {
                            await DeleteOrderPaymentAsync(transactionData.Data.TransactionId);
                            break;
                        }
                }

                return status;
            }
            catch (Exception e)
            {
                // The log holds a translated message plus the exception text, and the method then
                // falls through to ErrorUnspecified.
                string error = Language.Translate(42072);
                Log.Write($"Error: {error}", e.Message);
            }

            return EnumSIBSTransactionStatus.ErrorUnspecified;
        }

        /// <summary>
        /// Polls the payment status every two seconds until it reads Success or Declined, the
        /// caller cancels, or about 5.17 minutes pass. Statuses that are not yet final map to
        /// ErrorUnspecified, which the loop treats as "keep waiting".
        /// </summary>
        private async Task<EnumSIBSTransactionStatus> VerifyPaymentStatusAsync(string rowKey, CancellationTokenSource cts)
        {
            try
            {
                if (rowKey == null)
                {
                    return EnumSIBSTransactionStatus.ErrorUnspecified;
                }

                DateTime startTime = DateTime.UtcNow;
                // 5.17 minutes is 310.2 seconds. At two seconds per pass that allows about 155
                // polls, fewer when the requests themselves take time.
                TimeSpan requestDuration = TimeSpan.FromMinutes(5.17);
                bool forceStatusCheck = false;
                EnumSIBSTransactionStatus status;

                do
                {
                    // The delay comes before each query, so the first status check happens about
                    // two seconds after the MB WAY request.
                    await Task.Delay(2000);

                    status = GetTransactionStatusAsync(await GetPaymentStatusAsync(rowKey, forceStatusCheck));

                    if (status != EnumSIBSTransactionStatus.ErrorUnspecified)
                    {
                        return status;
                    }

                    // Cancellation is only checked after each delay and query, so it takes effect
                    // at the next pass. A forced check is made first so that a payment completed
                    // in the meantime is still reported.
                    if (cts != null && cts.IsCancellationRequested)
                    {
                        status = GetTransactionStatusAsync(await GetPaymentStatusAsync(rowKey, true));

                        if (status != EnumSIBSTransactionStatus.ErrorUnspecified)
                        {
                            return status;
                        }

                        // CancelledByUs is returned only when the forced check still shows no
                        // final status.
                        return EnumSIBSTransactionStatus.CancelledByUs;
                    }

                    // Once the time limit has passed, the flag is set, which also ends the loop.
                    if (DateTime.UtcNow.Subtract(startTime) >= requestDuration)
                    {
                        forceStatusCheck = true;
                    }

                } while (!forceStatusCheck);

                // After the time limit, one last forced check is made; if it is still unresolved,
                // the result is Timeout.
                status = GetTransactionStatusAsync(await GetPaymentStatusAsync(rowKey, forceStatusCheck));

                if (status == EnumSIBSTransactionStatus.ErrorUnspecified)
                {
                    return EnumSIBSTransactionStatus.Timeout;
                }

                return status;
            }
            catch (Exception e)
            {
                string error = Language.Translate(42072);
                Log.Write($"Error: {error}", e.Message);
            }

            return EnumSIBSTransactionStatus.ErrorUnspecified;
        }

        /// <summary>
        /// Maps a status response to the enum. Only the exact strings "Success" and "Declined"
        /// count; a missing Data or any other text, including one that differs only in case, gives
        /// ErrorUnspecified.
        /// </summary>
        private EnumSIBSTransactionStatus GetTransactionStatusAsync(TransactionResponseData transactionData)
        {
            if (transactionData.Data != null)
            {
                if (transactionData.Data.Status == "Success")  
                {
                    return EnumSIBSTransactionStatus.Success;
                }
                else if (transactionData.Data.Status == "Declined")
                {
                    return EnumSIBSTransactionStatus.Declined;
                }
            }
            return EnumSIBSTransactionStatus.ErrorUnspecified;
        }

        /// <summary>
        /// Builds a 16-character id from letters and digits using cryptographic random bytes. There
        /// is no check against ids issued earlier.
        /// </summary>
        public string GenerateMerchantTransactionId()
        {
            const string characters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            const int length = 16;

            char[] result = new char[length];
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
            {
                byte[] data = new byte[length];
                rng.GetBytes(data);
                for (int i = 0; i < length; i++)
                {
                    // Each random byte is reduced modulo the 62 allowed characters; for example,
                    // byte 200 gives 200 % 62 = 14, which selects 'O'.
                    int charIndex = data[i] % characters.Length;
                    result[i] = characters[charIndex];
                }
            }

            return new string(result);
        }
    }
}
