/*
 * Wraps the payment API calls for checkout, payment, refund, status lookup and connection testing.
 * Every call except the connection test first runs GetToken, which reads the stored token through
 * GuitaBusinessModel and decrypts it into _decryptedToken. CreateHeaders reads that field for the
 * Bearer header, so GetToken must run before CreateHeaders. Requests go through
 * GuitaPaymentAPI.ExecuteRequestAsync. The three transaction methods and the test share
 * _locationData: a successful call replaces it, and a caught exception writes its message into
 * ErrorMessage, which the caller gets back instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using RalnoRa.Entities.Guita;
using RalnoRa.Utils;

namespace RalnoRa.Business.Guita
{
    public class ApiManager : IApiManager
    {
        private readonly GuitaPaymentAPI _api = new GuitaPaymentAPI();
        private LocationResponse _locationData = new LocationResponse();
        /// <summary>
        /// Holds the plain token from the last GetToken call that found one. A call with no stored
        /// token leaves it unchanged.
        /// </summary>
        private string _decryptedToken;

        /// <summary>
        /// The GuitaBusinessModel constructor throws when the configuration cannot be loaded, and
        /// every caller invokes this inside its try block. An empty result makes callers skip the
        /// request.
        /// </summary>
        private string GetToken()
        {
            var guitaBusinessModel = new GuitaBusinessModel();

            if (guitaBusinessModel.UserIsLogged)
            {
                // SimpleCrypt.Decrypt with SolroMex.Number recovers the plain token for the
                // header.
                _decryptedToken = SimpleCrypt.Decrypt(guitaBusinessModel.Token, SolroMex.Number);
                return _decryptedToken;
            }

            return string.Empty;
        }

        public async Task<LocationResponse> CreateCheckout(GenerateCheckout checkoutRequest)
        {
            try
            {
                if (!string.IsNullOrEmpty(GetToken()))
                {
                    var headers = CreateHeaders();
                    var options = new RequestOptions
                    {
                        EndPoint = "/transactions",
                        Method = RestSharp.Method.Post,
                        Data = checkoutRequest
                    };

                    // For "/transactions" the API layer returns a LocationResponse whose id is
                    // taken from the Location header when the reply has one.
                    _locationData = await _api.ExecuteRequestAsync<LocationResponse>(options, headers);
                }
            }
            catch (Exception ex)
            {
                // The message lands on the current _locationData, which may still hold values from
                // an earlier call.
                _locationData.ErrorMessage = ex.Message;
                Log.Write("Error: " + ex.Message);
            }

            return _locationData;
        }

        /// <summary>
        /// Same endpoint and flow as CreateCheckout; only the payload differs.
        /// </summary>
        public async Task<LocationResponse> GeneratePayment(GeneratePayment paymentRequest)
        {
            try
            {
                if (!string.IsNullOrEmpty(GetToken()))
                {
                    var headers = CreateHeaders();
                    var options = new RequestOptions
                    {
                        EndPoint = "/transactions",
                        Method = RestSharp.Method.Post,
                        Data = paymentRequest
                    };

                    _locationData = await _api.ExecuteRequestAsync<LocationResponse>(options, headers);
                }
            }
            catch (Exception ex)
            {
                _locationData.ErrorMessage = ex.Message;
                Log.Write("Error: " + ex.Message);
            }

            return _locationData;
        }

        /// <summary>
        /// Also posts to "/transactions" like CreateCheckout, with a refund payload.
        /// </summary>
        public async Task<LocationResponse> GenerateRefundPayment(GenerateRefund refundRequest)
        {
            try
            {
                if (!string.IsNullOrEmpty(GetToken()))
                {
                    var headers = CreateHeaders();
                    var options = new RequestOptions
                    {
                        EndPoint = "/transactions",
                        Method = RestSharp.Method.Post,
                        Data = refundRequest
                    };

                    _locationData = await _api.ExecuteRequestAsync<LocationResponse>(options, headers);
                }
            }
            catch (Exception ex)
            {
                _locationData.ErrorMessage = ex.Message;
                Log.Write("Error: " + ex.Message);
            }

            return _locationData;
        }

        public async Task<TransactionDataResponse> GetPaymentStatus(string paymentId)
        {
            try
            {
                // Without a token this empty object is returned and no request is made.
                var transactionDataResponse = new TransactionDataResponse();
                var responseTransacion = new DictionaryResponseTransaction();
                if (!string.IsNullOrEmpty(GetToken()))
                {
                    var headers = CreateHeaders();
                    RequestOptions options = new RequestOptions
                    {
                        EndPoint = $"/requests/{paymentId}",
                        Method = RestSharp.Method.Get,
                        Data = new { }
                    };

                    // Every status query waits five seconds before sending, so when a token exists
                    // the method never completes in less than that.
                    await Task.Delay(TimeSpan.FromSeconds(5));

                    var response = await _api.ExecuteRequestAsync<TransactionData>(options, headers);

                    string statusReason;
                    // A missing or empty reason is looked up as "0".
                    statusReason = string.IsNullOrEmpty(response.StatusReason) ? "0" : response.StatusReason;
                    string description, message;


                    // The reason code is mapped to a description and a message, which replace the
                    // raw reason in the result.
                    responseTransacion.GetResponseForStatus(statusReason, out description, out message);

                    transactionDataResponse.Amount = response.Amount;
                    transactionDataResponse.Id = response.Id;
                    transactionDataResponse.Mobile = response.Mobile;
                    transactionDataResponse.ParentTransactionId = response.ParentTransactionId;
                    transactionDataResponse.Service = response.Service;
                    transactionDataResponse.Status = response.Status;
                    transactionDataResponse.StatusDateTime = response.StatusDateTime;
                    transactionDataResponse.Type = response.Type;
                    transactionDataResponse.StatusReason = new DictionaryResponseTransaction.ResponseDetails
                    {
                        Description = description,
                        Message = message
                    };

                    return transactionDataResponse;
                }

                return transactionDataResponse;
            }
            catch (Exception ex)
            {
                Log.Write("Error: " + ex.Message);
                // Unlike the other methods, errors here are logged and rethrown to the caller.
                throw;
            }
        }

        public async Task<LocationResponse> TestGuitaConnection(string token)
        {
            try
            {
                // Uses the token passed in instead of the stored one, so no GetToken call is
                // needed. The request posts an empty object to "/transactions".
                var headers = CreateHeaders(token);
                RequestOptions options = new RequestOptions
                {
                    EndPoint = "/transactions",
                    Method = RestSharp.Method.Post,
                    Data = new { }
                };

                _locationData = await _api.ExecuteRequestAsync<LocationResponse>(options, headers);
            }
            catch (Exception ex)
            {
                _locationData.ErrorMessage = ex.Message;
                Log.Write("Error: " + ex.Message);
            }

            return _locationData;
        }

        /// <summary>
        /// A non-empty token argument wins: token "abc" gives "Bearer abc". Otherwise the decrypted
        /// stored token is used.
        /// </summary>
        private Dictionary<string, string> CreateHeaders(string token = null)
        {
            return new Dictionary<string, string>
            {
                { "Content-Type", "application/json" },
                { "Authorization", string.IsNullOrEmpty(token) ? "Bearer " + _decryptedToken : "Bearer " + token },
                { "Accept", "application/json" }
            };
        }
    }

}
