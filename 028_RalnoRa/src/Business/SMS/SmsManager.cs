/*
 * Wraps an SMS gateway's form-POST HTTP API. Each public method builds a url-encoded body from
 * client or account identifiers, posts it, waits for the reply text and parses it with Json.NET
 * into a typed response object. CheckAccount must succeed first so that _clientAPIKey is set;
 * without it, most calls return INEXISTENTAPIKEY and send nothing, while GetMBPayments and
 * CreateAccount use the static account credentials instead. Every request runs the same chain:
 * BeginGetResponse hands off to ResponseCallBack, then to repeated ReadCallBack rounds that fill a
 * RequestState and signal it, while the calling thread blocks in RequestState.Wait. Failures are
 * logged and returned as an UNSPECIFIEDERROR code with the exception message rather than thrown.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using RalnoRa.Entities.SMS;

namespace RalnoRa.Business.SMS
{
    /// <summary>
    /// Holds no per-instance state beyond the client API key, so a fresh instance cannot make
    /// key-dependent calls until CheckAccount succeeds on it; the endpoints and account credentials
    /// are static and shared by all instances.
    /// </summary>
    public class SmsManager
    {
        #region Members

        /// <summary>
        /// Set only by a successful CheckAccount; while it is null or empty, GetCredits, GetMBRefs,
        /// SendSms, ChangePassword and TransferCredits return INEXISTENTAPIKEY without making a
        /// request.
        /// </summary>
        string _clientAPIKey;

        /// <summary>
        /// Account credentials used by GetMBPayments and CreateAccount in place of the client
        /// number and client key that the other calls send.
        /// </summary>
        private static string _account = "YOUR_ACCOUNT";
        private static string _apiKey = "YOUR_API_KEY";
        /// <summary>
        /// Every endpoint ends in a question mark, yet no method appends a query string: all
        /// parameters travel in the url-encoded POST body.
        /// </summary>
        private static string _checkApiUrl = "http://smspanel.example/WLAPI/getAPIKey.php?";
        private static string _createAccountUrl = "http://203.0.113.10/smsgateway/API/createXDSubUser.php?";
        private static string _getMBRefUrl = "http://203.0.113.10/smsgateway/admin/WLAPI/getMB.php?";
        private static string _getCreditsUrl = "http://203.0.113.10/smsgateway/API/getAvailableCredits.php?";        
        private static string _sendSmsUrl = "http://203.0.113.10/smsgateway/API/sendSMS.php?";
        private static string _changePasswordUrl = "http://203.0.113.10/smsgateway/admin/WLAPI/changePassword.php?";
        private static string _transferCreditsUrl = "http://203.0.113.10/smsgateway/API/transferCredits.php?";
        private static string _mbPaymentsUrl = "http://203.0.113.10/smsgateway/admin/WLAPI/getMBPayments.php?";

        #endregion Members

        #region Constructor        

        public SmsManager()
        {
            
        }

        #endregion Constructor        

        #region Public Methods

        /// <summary>
        /// Check for account
        /// </summary>
        /// <returns></returns>
        public bool CheckAccount()
        {            
            // A failed lookup leaves any key stored by an earlier successful call in place, so
            // later calls keep using it.
            SmsGetApiResponse response = GetApiKey();
            if (response.Success)
            {
                _clientAPIKey = response.APIKey;
                return true;
            }

            return false;
        }

        public string GetAccountUrl()
        {
            // string.Format renders a null key as an empty string, so before a successful
            // CheckAccount the URL carries an empty licensekey; neither value is URL-escaped.
            string url = "http://203.0.113.10/smsgateway/admin/WLAPI/loginAPI.php?account={0}&licensekey={1}";

            return string.Format(url, RalnoRa.Utils.SolroMex.Number, _clientAPIKey);            
        }

        /// <summary>
        /// Get the account APIKEY
        /// </summary>
        /// <returns></returns>
        public SmsGetApiResponse GetApiKey()
        {
            // Returned unchanged when the request fails, carrying only the error code and message
            // set in the catch block.
            SmsGetApiResponse rspData = new SmsGetApiResponse();
            try
            {

                DateTime now = DateTime.Now;
                string todayStr = now.ToString("yyyy-MM-dd");
                // The token is the SHA1 hash, over ASCII bytes, of the VAT number, a hyphen and
                // the local date; for a VAT of 123 the hashed text is "123-" followed by today's
                // yyyy-MM-dd, so the token changes at local midnight.
                string token = RalnoRa.Utils.Hash.GetHash(RalnoRa.Utils.SolroMex.ClientVat + "-" + todayStr, RalnoRa.Utils.Hash.HashType.SHA1, new ASCIIEncoding());
                // This call identifies the client by VAT number, while the key-based calls send
                // SolroMex.Number instead.
                string strData = string.Format("account={0}&token={1}", RalnoRa.Utils.SolroMex.ClientVat, token);

                HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(_checkApiUrl);
                httpRequest.Method = "POST";
                httpRequest.ContentType = "application/x-www-form-urlencoded";
                // HttpWebRequest.Timeout governs the synchronous GetRequestStream call below; it
                // is not applied to the BeginGetResponse path.
                httpRequest.Timeout = 2000;

                byte[] buffer = Encoding.UTF8.GetBytes(strData);
                // ContentLength must equal the UTF-8 byte count, not the character count, and must
                // be set before GetRequestStream opens the body.
                httpRequest.ContentLength = buffer.Length;
                using (Stream postData = httpRequest.GetRequestStream())
                {
                    postData.Write(buffer, 0, buffer.Length);
                }

                //Start the asynchronous request. 
                {                    
                    RequestState state = new RequestState();
                    state.Request = httpRequest;
                    // ResponseCallBack and then ReadCallBack run on pool threads and fill state;
                    // this thread only waits for them.
                    IAsyncResult result =
                      (IAsyncResult)httpRequest.BeginGetResponse(
                         new AsyncCallback(ResponseCallBack), state);

                    // Returns once ReadCallBack reaches end of stream. If either callback recorded
                    // an exception, Wait rethrows it, control jumps to the catch below, and
                    // rspData stays the default object.
                    state.Wait();
                    // The text accumulated by ReadCallBack is parsed as JSON into the typed
                    // response, replacing the default object.
                    rspData = JsonConvert.DeserializeObject<SmsGetApiResponse>(state.RequestData.ToString());

                    // Closing the response releases its stream and connection; it happens only
                    // after the body has been read in full.
                    if (state.Response != null) 
                        state.Response.Close();
                }
            }
            catch (Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
                // Errors are reported through the response object rather than thrown, so callers
                // must inspect ErrorCode.
                rspData.ErrorCode = (int)SmsEnums.ErrorCode.UNSPECIFIEDERROR;
                rspData.ErrorDesc = ex.Message;
            }

            return rspData;
        }

        /// <summary>
        /// Gets the credits in the account
        /// </summary>
        /// <returns></returns>
        public SmsCreditsResponse GetCredits()
        {
            SmsCreditsResponse rspData = new SmsCreditsResponse();
            try
            {
                // Connectivity is checked before the key, so an offline machine gets SMSAPIODOWN
                // even when no key is set; with a connection but no key, INEXISTENTAPIKEY is
                // returned and no request is made.
                if (RalnoRa.Utils.NetworkUtils.CheckForInternetConnection())
                {
                    if (!string.IsNullOrEmpty(_clientAPIKey))
                    {
                        string strData;
                        // Identifies the client by SolroMex.Number plus the key from CheckAccount.
                        // No Timeout is set here, so the HttpWebRequest default of 100 seconds
                        // applies to opening the request stream.
                        strData = strData = string.Format("account={0}&licensekey={1}", RalnoRa.Utils.SolroMex.Number, _clientAPIKey);

                        HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(_getCreditsUrl);
                        httpRequest.Method = "POST";
                        httpRequest.ContentType = "application/x-www-form-urlencoded";

                        byte[] buffer = Encoding.UTF8.GetBytes(strData);
                        httpRequest.ContentLength = buffer.Length;
                        using (Stream postData = httpRequest.GetRequestStream())
                        {
                            postData.Write(buffer, 0, buffer.Length);
                        }

                        //Start the asynchronous request. 
                        {
                            RequestState state = new RequestState();
                            state.Request = httpRequest;
                            IAsyncResult result =
                              (IAsyncResult)httpRequest.BeginGetResponse(
                                 new AsyncCallback(ResponseCallBack), state);

                            state.Wait();
                            rspData = JsonConvert.DeserializeObject<SmsCreditsResponse>(state.RequestData.ToString());

                            if (state.Response != null) 
                                state.Response.Close();
                        }
                    }
                    else
                    {
                        rspData.ErrorCode = (int)SmsEnums.ErrorCode.INEXISTENTAPIKEY;
                        rspData.ErrorDesc = "A chave da API não está definida";
                    }
                }
                else
                {
                    rspData.ErrorCode = (int)SmsEnums.ErrorCode.SMSAPIODOWN;
                    rspData.ErrorDesc = RalnoRa.Utils.Localization.Language.Translate(38145);
                }
            }
            catch (Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
                rspData.ErrorCode = (int)SmsEnums.ErrorCode.UNSPECIFIEDERROR;
                rspData.ErrorDesc = ex.Message;
            }

            return rspData;
        }

        /// <summary>
        /// Same checks, request chain and error handling as GetCredits; only the endpoint and the
        /// response type differ.
        /// </summary>
        public SmsGetMBRefsResponse GetMBRefs() 
        {
            SmsGetMBRefsResponse rspData = new SmsGetMBRefsResponse();
            try
            {
                if (RalnoRa.Utils.NetworkUtils.CheckForInternetConnection())
                {
                    if (!string.IsNullOrEmpty(_clientAPIKey))
                    {
                        string strData;
                        strData = strData = string.Format("account={0}&licensekey={1}", RalnoRa.Utils.SolroMex.Number, _clientAPIKey);

                        HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(_getMBRefUrl);
                        httpRequest.Method = "POST";
                        httpRequest.ContentType = "application/x-www-form-urlencoded";

                        byte[] buffer = Encoding.UTF8.GetBytes(strData);
                        httpRequest.ContentLength = buffer.Length;
                        using (Stream postData = httpRequest.GetRequestStream())
                        {
                            postData.Write(buffer, 0, buffer.Length);
                        }

                        //Start the asynchronous request. 
                        {
                            RequestState state = new RequestState();
                            state.Request = httpRequest;
                            IAsyncResult result =
                              (IAsyncResult)httpRequest.BeginGetResponse(
                                 new AsyncCallback(ResponseCallBack), state);

                            state.Wait();
                            rspData = JsonConvert.DeserializeObject<SmsGetMBRefsResponse>(state.RequestData.ToString());

                            if (state.Response != null) 
                                state.Response.Close();
                        }
                    }
                    else
                    {
                        rspData.ErrorCode = (int)SmsEnums.ErrorCode.INEXISTENTAPIKEY;
                        rspData.ErrorDesc = "A chave da API não está definida";
                    }
                }
                else
                {
                    rspData.ErrorCode = (int)SmsEnums.ErrorCode.SMSAPIODOWN;
                    rspData.ErrorDesc = RalnoRa.Utils.Localization.Language.Translate(38145);
                }
            }
            catch (Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
                rspData.ErrorCode = (int)SmsEnums.ErrorCode.UNSPECIFIEDERROR;
                rspData.ErrorDesc = ex.Message;
            }

            return rspData;
        }

        /// <summary>
        /// Sends a sms
        /// </summary>
        /// <param name="sms"></param>
        /// <returns></returns>
        public SmsSendResponse SendSms(QuameVel sms)
        {
            SmsSendResponse rspData = new SmsSendResponse();
            try
            {
                // Unlike the other key-based calls, this one makes no connectivity check, so a
                // network failure surfaces through the catch block as UNSPECIFIEDERROR.
                if (!string.IsNullOrEmpty(_clientAPIKey))
                {
                    var strNumbers = string.Empty;
                    // Null or empty numbers are skipped. A comma follows each kept number unless
                    // it is the same string instance as the list's last element, so
                    // ["911","","922"] gives "911,922". A null PhoneNumbers list throws inside the
                    // try and ends as UNSPECIFIEDERROR.
                    foreach (var number in sms.PhoneNumbers)
                    {
                        if (!string.IsNullOrEmpty(number))
                            strNumbers = strNumbers + number + (ReferenceEquals(number, (sms.PhoneNumbers.Last())) ? "" : ",");
                    }

                    // If no usable number remains, no request is sent and NOVALIDDESTINATION is
                    // returned.
                    if (!string.IsNullOrEmpty(strNumbers))
                    {
                        // Only the message text is escaped; numbers and sender names are sent as
                        // given, and a null text becomes an empty message.
                        string strData = string.Format("account={0}&licensekey={1}&phoneNumber={2}&messageText={3}", RalnoRa.Utils.SolroMex.Number, _clientAPIKey, strNumbers, Uri.EscapeDataString(sms.MessageText ?? string.Empty));
                        // TTL is sent only when positive; zero or a negative value leaves it out.
                        if (sms.TTL > 0)
                            strData += string.Format("&TTL={0}", sms.TTL);

                        // Sender precedence is the message's own AlfaSender, then the global SMS
                        // configuration's; if neither is set, the parameter is omitted.
                        if (!string.IsNullOrEmpty(sms.AlfaSender)) 
                            strData += string.Format("&alfaSender={0}", sms.AlfaSender);
                        else if (RalnoRa.Utils.GlobalVars.GlobalSMSConfig != null && !string.IsNullOrEmpty(RalnoRa.Utils.GlobalVars.GlobalSMSConfig.AlfaSender))
                            strData += string.Format("&alfaSender={0}", RalnoRa.Utils.GlobalVars.GlobalSMSConfig.AlfaSender);

                        // A start date is sent only when StartDate is more than one minute after
                        // the current local time; a past, default or near-present date sends no
                        // startDate. The value goes out as local 24-hour time.
                        if (sms.StartDate > DateTime.Now.AddMinutes(1))
                            strData += string.Format("&startDate={0}", sms.StartDate.ToString("yyyy-MM-dd HH:mm:ss"));

                        HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(_sendSmsUrl);
                        httpRequest.Method = "POST";
                        httpRequest.ContentType = "application/x-www-form-urlencoded";
                        // As in GetApiKey, this 2000 ms timeout covers opening the request stream.
                        httpRequest.Timeout = 2000;

                        byte[] buffer = Encoding.UTF8.GetBytes(strData);
                        httpRequest.ContentLength = buffer.Length;
                        using (Stream postData = httpRequest.GetRequestStream())
                        {
                            postData.Write(buffer, 0, buffer.Length);
                        }

                        //Start the asynchronous request. 
                        {
                            RequestState state = new RequestState();
                            state.Request = httpRequest;
                            IAsyncResult result =
                              (IAsyncResult)httpRequest.BeginGetResponse(
                                 new AsyncCallback(ResponseCallBack), state);

                            state.Wait();
                            rspData = JsonConvert.DeserializeObject<SmsSendResponse>(state.RequestData.ToString());

                            if (state.Response != null) 
                                state.Response.Close();                            
                        }
                    }
                    else
                    {
                        rspData = new SmsSendResponse();
                        rspData.ErrorCode = (int)SmsEnums.ErrorCode.NOVALIDDESTINATION;
                        rspData.ErrorDesc = RalnoRa.Utils.Localization.Language.Translate(38146);
                    }
                }
                else
                {
                    rspData.ErrorCode = (int)SmsEnums.ErrorCode.INEXISTENTAPIKEY;
                    rspData.ErrorDesc = "A chave da API não está definida";
                }
            }
            catch (Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
                rspData.ErrorCode = (int)SmsEnums.ErrorCode.UNSPECIFIEDERROR;
                rspData.ErrorDesc = ex.Message;
            }

            return rspData;
        }

        public SmsMBPaymentsResponse GetMBPayments(DateTime date)
        {
            // Authenticates with the static account credentials and needs neither a client key nor
            // a connectivity check. Only the date part of the argument is sent, as yyyy-MM-dd.
            SmsMBPaymentsResponse rspData = new SmsMBPaymentsResponse();
            try
            {
                string strData;
                strData = strData = string.Format("username={0}&licensekey={1}&date={2}", _account, _apiKey, date.ToString("yyyy-MM-dd"));

                HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(_mbPaymentsUrl);
                httpRequest.Method = "POST";
                httpRequest.ContentType = "application/x-www-form-urlencoded";

                byte[] buffer = Encoding.UTF8.GetBytes(strData);
                httpRequest.ContentLength = buffer.Length;
                using (Stream postData = httpRequest.GetRequestStream())
                {
                    postData.Write(buffer, 0, buffer.Length);
                }

                //Start the asynchronous request. 
                {
                    RequestState state = new RequestState();
                    state.Request = httpRequest;
                    IAsyncResult result =
                        (IAsyncResult)httpRequest.BeginGetResponse(
                            new AsyncCallback(ResponseCallBack), state);

                    state.Wait();
                    rspData = JsonConvert.DeserializeObject<SmsMBPaymentsResponse>(state.RequestData.ToString());

                    if (state.Response != null)
                        state.Response.Close();

                }                
            }
            catch (Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
                rspData.ErrorCode = (int)SmsEnums.ErrorCode.UNSPECIFIEDERROR;
                rspData.ErrorDesc = ex.Message;
            }
            
            return rspData;
        }

        public SmsChangePasswordResponse ChangePassword(string password)
        {
            SmsChangePasswordResponse rspData = new SmsChangePasswordResponse();
            try
            {
                if (RalnoRa.Utils.NetworkUtils.CheckForInternetConnection())
                {
                    if (!string.IsNullOrEmpty(_clientAPIKey))
                    {
                        // The client number goes in the username field here. The password is
                        // escaped, and null is sent as an empty password.
                        var strData = string.Format("username={0}&licensekey={1}&password={2}", RalnoRa.Utils.SolroMex.Number, _clientAPIKey, Uri.EscapeDataString(password ?? string.Empty));
                        
                        HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(_changePasswordUrl);
                        httpRequest.Method = "POST";
                        httpRequest.ContentType = "application/x-www-form-urlencoded";

                        byte[] buffer = Encoding.UTF8.GetBytes(strData);
                        httpRequest.ContentLength = buffer.Length;
                        using (Stream postData = httpRequest.GetRequestStream())
                        {
                            postData.Write(buffer, 0, buffer.Length);
                        }

                        //Start the asynchronous request. 
                        {
                            RequestState state = new RequestState();
                            state.Request = httpRequest;
                            IAsyncResult result =
                                (IAsyncResult)httpRequest.BeginGetResponse(
                                    new AsyncCallback(ResponseCallBack), state);

                            state.Wait();
                            rspData = JsonConvert.DeserializeObject<SmsChangePasswordResponse>(state.RequestData.ToString());

                            if (state.Response != null) 
                                state.Response.Close();

                        }
                    }
                    else
                    {
                        rspData.ErrorCode = (int)SmsEnums.ErrorCode.INEXISTENTAPIKEY;
                        rspData.ErrorDesc = "A chave da API não está definida";
                    }
                }
                else
                {
                    rspData.ErrorCode = (int)SmsEnums.ErrorCode.SMSAPIODOWN;
                    rspData.ErrorDesc = RalnoRa.Utils.Localization.Language.Translate(38145);
                }
            }
            catch (Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
                rspData.ErrorCode = (int)SmsEnums.ErrorCode.UNSPECIFIEDERROR;
                rspData.ErrorDesc = ex.Message;
            }

            return rspData;
        }

        /// <summary>
        /// Cria uma conta na API SMS
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public SmsCreateAccountResponse CreateAccount(string userName, string password)
        {
            // Signs with the static account credentials, so it works before any client key exists.
            // Name, address, username and password are escaped, but the VAT number is sent as is.
            // The response is returned without being stored, so _clientAPIKey is unchanged.
            SmsCreateAccountResponse rspData = new SmsCreateAccountResponse();
            try
            {
                if (RalnoRa.Utils.NetworkUtils.CheckForInternetConnection())
                {
                    string strData = string.Format("account={0}&licensekey={1}&username={2}&name={3}&nif={4}&address={5}&password={6}"
                        , _account, _apiKey, Uri.EscapeDataString(userName ?? string.Empty), Uri.EscapeDataString(RalnoRa.Utils.SolroMex.ClientComercialName ?? string.Empty), RalnoRa.Utils.SolroMex.ClientVat, Uri.EscapeDataString(RalnoRa.Utils.SolroMex.ClientAddress ?? string.Empty), Uri.EscapeDataString(password ?? string.Empty));

                    HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(_createAccountUrl);
                    httpRequest.Method = "POST";
                    httpRequest.ContentType = "application/x-www-form-urlencoded";

                    byte[] buffer = Encoding.UTF8.GetBytes(strData);
                    httpRequest.ContentLength = buffer.Length;
                    using (Stream postData = httpRequest.GetRequestStream())
                    {
                        postData.Write(buffer, 0, buffer.Length);
                    }

                    //Start the asynchronous request. 
                    {
                        RequestState state = new RequestState();
                        state.Request = httpRequest;
                        IAsyncResult result =
                            (IAsyncResult)httpRequest.BeginGetResponse(
                                new AsyncCallback(ResponseCallBack), state);

                        state.Wait();
                        rspData = JsonConvert.DeserializeObject<SmsCreateAccountResponse>(state.RequestData.ToString());

                        if (state.Response != null) 
                            state.Response.Close();
                    }
                }
                else
                {
                    rspData.ErrorCode = (int)SmsEnums.ErrorCode.SMSAPIODOWN;
                    rspData.ErrorDesc = RalnoRa.Utils.Localization.Language.Translate(38145);
                }
            }
            catch (Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
                rspData.ErrorCode = (int)SmsEnums.ErrorCode.UNSPECIFIEDERROR;
                rspData.ErrorDesc = ex.Message;
            }

            return rspData;
        }


        public SmsTransferCreditsResponse TransferCredits(string subUser, int packageID)
        {
            SmsTransferCreditsResponse rspData = new SmsTransferCreditsResponse();
            try
            {
                if (RalnoRa.Utils.NetworkUtils.CheckForInternetConnection())
                {
                    if (!string.IsNullOrEmpty(_clientAPIKey))
                    {
                        string strData;
                        // subUser is sent unescaped, and packageID as its decimal text.
                        strData = strData = string.Format("account={0}&licensekey={1}&username={2}&packageID={3}", RalnoRa.Utils.SolroMex.Number, _clientAPIKey, subUser, packageID);

                        HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(_transferCreditsUrl);
                        httpRequest.Method = "POST";
                        httpRequest.ContentType = "application/x-www-form-urlencoded";

                        byte[] buffer = Encoding.UTF8.GetBytes(strData);
                        httpRequest.ContentLength = buffer.Length;
                        using (Stream postData = httpRequest.GetRequestStream())
                        {
                            postData.Write(buffer, 0, buffer.Length);
                        }

                        //Start the asynchronous request. 
                        {
                            RequestState state = new RequestState();
                            state.Request = httpRequest;
                            IAsyncResult result =
                                (IAsyncResult)httpRequest.BeginGetResponse(
                                    new AsyncCallback(ResponseCallBack), state);

                            state.Wait();
                            rspData = JsonConvert.DeserializeObject<SmsTransferCreditsResponse>(state.RequestData.ToString());

                            if (state.Response != null) 
                                state.Response.Close();

                        }
                    }
                    else
                    {
                        rspData.ErrorCode = (int)SmsEnums.ErrorCode.INEXISTENTAPIKEY;
                        rspData.ErrorDesc = "A chave da API não está definida";
                    }
                }
                else
                {
                    rspData.ErrorCode = (int)SmsEnums.ErrorCode.SMSAPIODOWN;
                    rspData.ErrorDesc = RalnoRa.Utils.Localization.Language.Translate(38145);
                }
            }
            catch (Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
                rspData.ErrorCode = (int)SmsEnums.ErrorCode.UNSPECIFIEDERROR;
                rspData.ErrorDesc = ex.Message;
            }

            return rspData;
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// First stage of the chain, on a pool thread. EndGetResponse completes the request and
        /// throws WebException for HTTP error statuses; then the first read into the 1024-byte
        /// buffer starts, with ReadCallBack as its continuation.
        /// </summary>
        private void ResponseCallBack(IAsyncResult asynchronousResult)
        {
            try
            {
                ///Add the data to the actual request state
                RequestState state = (RequestState)asynchronousResult.AsyncState;

                ///Recover the request and end it.
                WebRequest req = state.Request;
                state.Response = (WebResponse)req.EndGetResponse(asynchronousResult);

                Stream responseStream = state.Response.GetResponseStream();
                // Kept on the state so that ReadCallBack can keep reading the same stream.
                state.ResponseStream = responseStream;

                //Exemplo completo : http://www.codeproject.com/Articles/10896/Asynchronous-Programming-Models-in-ASP-NET-part-1
                IAsyncResult r = (IAsyncResult)responseStream.BeginRead(state.BufferRead, 0, state.BufferRead.Length, new AsyncCallback(ReadCallBack), state);
            }
            catch (Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
                // The error is stored before Done is set, so the waiting thread sees it and Wait
                // rethrows it; without the Set, the caller would block forever.
                RequestState state = (RequestState)asynchronousResult.AsyncState;
                state.Error = ex;
                state.Done.Set();
            }
        }

        /// <summary>
        /// Each completed read appends its chunk and starts the next read into the same buffer; a
        /// read of 0 bytes marks end of stream and releases the waiting caller.
        /// </summary>
        private void ReadCallBack(IAsyncResult asyncResult)
        {
            try
            {
                RequestState state = (RequestState)asyncResult.AsyncState;
                Stream responseStream = state.ResponseStream;

                int read = responseStream.EndRead(asyncResult);
                if (read > 0)
                {
                    // Each chunk is decoded on its own as ASCII, one byte per character, so a
                    // boundary between chunks never splits a character.
                    state.RequestData.Append(Encoding.ASCII.GetString(state.BufferRead, 0, read));
                    IAsyncResult r = (IAsyncResult)responseStream.BeginRead(state.BufferRead, 0, state.BufferRead.Length, new AsyncCallback(ReadCallBack), state);
                }
                else
                {
                    state.Done.Set();
                }
            }
            catch (Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
                RequestState state = (RequestState)asyncResult.AsyncState;
                state.Error = ex;
                state.Done.Set();
            }
        }

        #endregion Private Methods
    }

    /// <summary>
    /// Per-request handoff between the calling thread and the callbacks. Callbacks write Response,
    /// RequestData and Error before setting Done, and the caller reads them only after Wait
    /// returns. Done is never reset, so one instance serves one request.
    /// </summary>
    public class RequestState
    {
        /// <summary>
        /// Size of each asynchronous read; a longer body just takes more ReadCallBack rounds.
        /// </summary>
        private const int BUFFER_SIZE = 1024;

        public byte[] BufferRead;
        public WebRequest Request;
        public WebResponse Response;
        public Stream ResponseStream;
        public StringBuilder RequestData;
        /// <summary>
        /// Manual-reset and unsignaled at first; once set, every later Wait returns immediately.
        /// </summary>
        public ManualResetEvent Done = new ManualResetEvent(false);
        public Exception Error;

        public RequestState()
        {
            Request = null;
            ResponseStream = null;
            BufferRead = new byte[BUFFER_SIZE];
            RequestData = new StringBuilder("");
        }

        /// <summary>
        /// Waits for the response to be read, and throws the error that ended it, if any.
        /// </summary>
        public void Wait()
        {
            Done.WaitOne();
            // The stored exception is rethrown on the calling thread so that the public method's
            // catch block reports it.
            if (Error != null)
                throw Error;
        }
    }
}
