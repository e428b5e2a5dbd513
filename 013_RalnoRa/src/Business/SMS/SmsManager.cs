/*
 * Wraps an SMS gateway's HTTP API: each public method posts form-encoded parameters to one
 * endpoint under BaseUrl and deserializes the JSON reply into a typed response object.
 * CheckAccount must succeed first on the same instance, because it stores the per-client key that
 * most other calls send as licensekey; without it they return error code 14 without contacting the
 * server. Every request is started with BeginGetResponse, read chunk by chunk through
 * ResponseCallBack and ReadCallBack into a RequestState, and the calling thread blocks on that
 * state's event until the read ends or fails. Exceptions are logged and turned into error code 90
 * with the exception message, so callers get a response object instead of an exception from the
 * request steps.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using RalnoRa.Entities.SMS;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Business.SMS {
  /// <summary>
  /// Methods are synchronous to their callers even though the transport is asynchronous, and the
  /// only instance state is the client key, so each instance must be checked separately.
  /// </summary>
  public class SmsManager {
    /// <summary>
    /// Static account credentials, sent instead of the client number and per-client key only by
    /// GetMBPayments and CreateAccount.
    /// </summary>
    private static string _account = "YOUR_ACCOUNT";
    private static string _apiKey = "YOUR_API_KEY";

    /// <summary>
    /// The SMS gateway's address (its API, the account pages and the API key service under it): a
    /// setting, this machine unless set.
    /// </summary>
    public static string BaseUrl { get; set; } = "http://localhost:8454/smspanel";

    /// <summary>
    /// These URL properties are recomputed on every access, so a change to BaseUrl affects all
    /// later requests without rebuilding the manager.
    /// </summary>
    private static string _checkApiUrl => BaseUrl + "/WLAPI/getAPIKey.php?";

    private static string _createAccountUrl => BaseUrl + "/API/createXDSubUser.php?";

    private static string _getMBRefUrl => BaseUrl + "/admin/WLAPI/getMB.php?";

    private static string _getCreditsUrl => BaseUrl + "/API/getAvailableCredits.php?";

    private static string _sendSmsUrl => BaseUrl + "/API/sendSMS.php?";

    private static string _changePasswordUrl => BaseUrl + "/admin/WLAPI/changePassword.php?";

    private static string _transferCreditsUrl => BaseUrl + "/API/transferCredits.php?";

    private static string _mbPaymentsUrl => BaseUrl + "/admin/WLAPI/getMBPayments.php?";

    /// <summary>
    /// Set only by a successful CheckAccount; stays null until then, which makes the key-dependent
    /// methods return error code 14.
    /// </summary>
    private string _clientAPIKey;

    public SmsManager() {
    }

    /// <summary>
    /// Fetches the key through GetApiKey and keeps it only when Success is true; a failure leaves
    /// any previously stored key unchanged.
    /// </summary>
    public bool CheckAccount() {
      SmsGetApiResponse response = this.GetApiKey();

      if (response.Success) {
        this._clientAPIKey = response.APIKey;

        return true;
      }

      return false;
    }

    /// <summary>
    /// Builds the gateway's login address from the client number and stored key; before a
    /// successful CheckAccount the licensekey value is empty, because string.Format renders null as
    /// empty.
    /// </summary>
    public string GetAccountUrl() {
      return string.Format(BaseUrl + "/admin/WLAPI/loginAPI.php?account={0}&licensekey={1}", SolroMex.Number, _clientAPIKey);
    }

    // get API key using the licence number
    public SmsGetApiResponse GetApiKey() {
      // Unlike most other calls, this one does not check for an internet connection first; a
      // network failure surfaces as an exception and error code 90.
      var response = new SmsGetApiResponse();

      try {
        // The token is the SHA1 hash of the client VAT, a hyphen and the local date as yyyy-MM-dd,
        // so it changes at local midnight and both sides must agree on the day.
        var today = DateTime.Now.ToString("yyyy-MM-dd");
        var token = Hash.GetHash(SolroMex.ClientVat + "-" + today, Hash.HashType.SHA1, new ASCIIEncoding());

        string getParameters = String.Format("account={0}&token={1}", SolroMex.Number, token);

        var webRequest = (HttpWebRequest)HttpWebRequest.Create(_checkApiUrl);
        webRequest.Method = "POST";
        webRequest.ContentType = "application/x-www-form-urlencoded";
        // Only this call and SendSms set short timeouts; the other requests keep the
        // HttpWebRequest defaults.
        webRequest.Timeout = 2000; // 2 seconds
        webRequest.ReadWriteTimeout = 2000; // 2 seconds

        var byteArray = Encoding.UTF8.GetBytes(getParameters);
        webRequest.ContentLength = byteArray.Length;

        using (Stream dataStream = webRequest.GetRequestStream()) {
          dataStream.Write(byteArray, 0, byteArray.Length);
        }

        // Start the asynchronous request.
        var requestState = new RequestState() { Request = webRequest };

        // ResponseCallBack runs on another thread and chains into ReadCallBack, which fills
        // requestState.RequestData and sets Done.
        webRequest.BeginGetResponse(new AsyncCallback(ResponseCallBack), requestState);

        // Wait until the ManualResetEvent is set so that the application
        // does not exit until after the callback is called.
        requestState.Done.WaitOne();

        // A null deserialization result keeps the empty default response; malformed or partial
        // JSON throws and ends in the catch below.
        response = JsonConvert.DeserializeObject<SmsGetApiResponse>(requestState.RequestData.ToString()) ?? response;
        // If the callbacks failed before a response arrived, Response is still null, so this
        // throws and the catch reports error code 90.
        requestState.Response.Close();
      } catch (Exception e) {
        Log.Write(e);

        response.ErrorCode = 90;
        response.ErrorDesc = e.Message;
      }

      return response;
    }

    /// <summary>
    /// Requires a stored client key and a working connection; the connection check runs first, so
    /// offline callers get code 88 even when no key is set.
    /// </summary>
    public SmsCreditsResponse GetCredits() {
      var response = new SmsCreditsResponse();

      try {
        // Checked before the key, so the error precedence is 88, then 14, then 90 for anything
        // thrown.
        if (NetworkUtils.CheckForInternetConnection(true)) {
          if (!string.IsNullOrEmpty(this._clientAPIKey)) {
            string getParameters = String.Format("account={0}&licensekey={1}", SolroMex.Number, this._clientAPIKey);

            var webRequest = (HttpWebRequest)HttpWebRequest.Create(_getCreditsUrl);
            webRequest.Method = "POST";
            webRequest.ContentType = "application/x-www-form-urlencoded";

            var byteArray = Encoding.UTF8.GetBytes(getParameters);
            webRequest.ContentLength = byteArray.Length;

            using (Stream dataStream = webRequest.GetRequestStream()) {
              dataStream.Write(byteArray, 0, byteArray.Length);
            }

            // Start the asynchronous request.
            var requestState = new RequestState() { Request = webRequest };

            webRequest.BeginGetResponse(new AsyncCallback(ResponseCallBack), requestState);

            // Wait until the ManualResetEvent is set so that the application
            // does not exit until after the callback is called.
            requestState.Done.WaitOne();

            response = JsonConvert.DeserializeObject<SmsCreditsResponse>(requestState.RequestData.ToString()) ?? response;
            requestState.Response.Close();
          } else {
            response.ErrorCode = 14;
            response.ErrorDesc = Language.Translate(44469);
          }
        } else {
          response.ErrorCode = 88;
          response.ErrorDesc = Language.Translate(38145);
        }
      } catch (Exception e) {
        Log.Write(e);

        response.ErrorCode = 90;
        response.ErrorDesc = e.Message;
      }

      return response;
    }

    /// <summary>
    /// Same request pattern as GetCredits, against the MB reference endpoint, with the same
    /// 88/14/90 error precedence.
    /// </summary>
    public SmsGetMBRefsResponse GetMBRefs() {
      var response = new SmsGetMBRefsResponse();

      try {
        if (NetworkUtils.CheckForInternetConnection(true)) {
          if (!string.IsNullOrEmpty(this._clientAPIKey)) {
            string getParameters = String.Format("account={0}&licensekey={1}", SolroMex.Number, this._clientAPIKey);

            var webRequest = (HttpWebRequest)HttpWebRequest.Create(_getMBRefUrl);
            webRequest.Method = "POST";
            webRequest.ContentType = "application/x-www-form-urlencoded";

            var byteArray = Encoding.UTF8.GetBytes(getParameters);
            webRequest.ContentLength = byteArray.Length;

            using (Stream dataStream = webRequest.GetRequestStream()) {
              dataStream.Write(byteArray, 0, byteArray.Length);
            }

            // Start the asynchronous request.
            var requestState = new RequestState() { Request = webRequest };

            webRequest.BeginGetResponse(new AsyncCallback(ResponseCallBack), requestState);

            // Wait until the ManualResetEvent is set so that the application
            // does not exit until after the callback is called.
            requestState.Done.WaitOne();

            response = JsonConvert.DeserializeObject<SmsGetMBRefsResponse>(requestState.RequestData.ToString()) ?? response;
            requestState.Response.Close();
          } else {
            response.ErrorCode = 14;
            response.ErrorDesc = Language.Translate(44469);
          }
        } else {
          response.ErrorCode = 88;
          response.ErrorDesc = Language.Translate(38145);
        }
      } catch (Exception e) {
        Log.Write(e);

        response.ErrorCode = 90;
        response.ErrorDesc = e.Message;
      }

      return response;
    }

    /// <summary>
    /// Requires a stored key but does no internet check; numbers are normalized and joined with
    /// commas, and optional TTL, sender and scheduling parameters are appended only when they
    /// apply.
    /// </summary>
    public SmsSendResponse SendSms(QuameVel sms) {
      var response = new SmsSendResponse();

      try {
        if (!string.IsNullOrEmpty(this._clientAPIKey)) {
          string phoneNumbers = string.Empty;

          // Empty entries are skipped; for example, with country code 351, "+351912", "" and "913"
          // become "912,913".
          foreach (var phoneNumber in sms.PhoneNumbers) {
            if (!String.IsNullOrEmpty(phoneNumber)) {
              var phone = ValidateCountryCodePhone(phoneNumber);

              // The comma decision compares the raw entry with the list's last element, so the
              // last element itself gets no trailing comma.
              if (phoneNumber == sms.PhoneNumbers.Last())
                phoneNumbers += phone;
              else
                phoneNumbers += phone + ",";
            }
          }

          // If every entry was empty, nothing is sent and the reply carries error code 1000
          // instead.
          if (!string.IsNullOrEmpty(phoneNumbers)) {
            // The message text is URL-encoded because it goes into a form body, whereas the
            // comma-joined phone list is sent as built.
            var messageText = HttpUtility.UrlEncode(sms.MessageText);

            string getParameters = String.Format("account={0}&licensekey={1}&phoneNumber={2}&messageText={3}", SolroMex.Number, this._clientAPIKey, phoneNumbers, messageText);

            // A TTL of zero or less omits the parameter entirely.
            if (sms.TTL > 0) {
              getParameters += string.Format("&TTL={0}", sms.TTL);
            }

            // The message's own sender name wins; the global SMS configuration is used only when
            // the message has none and the configuration exists.
            if (!string.IsNullOrEmpty(sms.AlfaSender)) {
              getParameters += string.Format("&alfaSender={0}", HttpUtility.UrlEncode(sms.AlfaSender));
            } else if (GlobalVars.GlobalSMSConfig != null && !string.IsNullOrEmpty(GlobalVars.GlobalSMSConfig.AlfaSender)){
              getParameters += string.Format("&alfaSender={0}", HttpUtility.UrlEncode(GlobalVars.GlobalSMSConfig.AlfaSender));
            }

            // A start date is sent only if it is more than one minute after the current local
            // time; earlier or default dates send no startDate parameter.
            if (sms.StartDate > DateTime.Now.AddMinutes(1)) {
              getParameters += string.Format("&startDate={0}", sms.StartDate.ToString("yyyy-MM-dd HH:mm:ss"));
            }

            var webRequest = (HttpWebRequest)HttpWebRequest.Create(_sendSmsUrl);
            webRequest.Method = "POST";
            webRequest.ContentType = "application/x-www-form-urlencoded";
            webRequest.Timeout = 2000; // 2 seconds
            webRequest.ReadWriteTimeout = 2000; // 2 seconds

            var byteArray = Encoding.UTF8.GetBytes(getParameters);
            webRequest.ContentLength = byteArray.Length;

            using (Stream dataStream = webRequest.GetRequestStream()) {
              dataStream.Write(byteArray, 0, byteArray.Length);
            }

            // Start the asynchronous request.
            var requestState = new RequestState() { Request = webRequest };

            webRequest.BeginGetResponse(new AsyncCallback(ResponseCallBack), requestState);

            // Wait until the ManualResetEvent is set so that the application
            // does not exit until after the callback is called.
            requestState.Done.WaitOne();

            response = JsonConvert.DeserializeObject<SmsSendResponse>(requestState.RequestData.ToString()) ?? response;
            requestState.Response.Close();
          } else {
            // Replaces the default instance with a fresh response before setting the error fields.
            response = new SmsSendResponse();
            response.ErrorCode = 1000;
            response.ErrorDesc = Language.Translate(38146);
          }
        } else {
          response.ErrorCode = 14;
          response.ErrorDesc = "A chave da API não está definida";
        }
      } catch (Exception e) {
        Log.Write(e);

        response.ErrorCode = 90;
        response.ErrorDesc = e.Message;
      }

      return response;
    }

    /// <summary>
    /// Authenticates with the static account credentials rather than the client key, so it works
    /// before CheckAccount; it has no connection check, and the date is sent as yyyy-MM-dd.
    /// </summary>
    public SmsMBPaymentsResponse GetMBPayments(DateTime date) {
      var response = new SmsMBPaymentsResponse();

      try {
        string getParameters = String.Format("username={0}&licensekey={1}&date={2}", _account, _apiKey, date.ToString("yyyy-MM-dd"));

        var webRequest = (HttpWebRequest)HttpWebRequest.Create(_mbPaymentsUrl);
        webRequest.Method = "POST";
        webRequest.ContentType = "application/x-www-form-urlencoded";

        var byteArray = Encoding.UTF8.GetBytes(getParameters);
        webRequest.ContentLength = byteArray.Length;

        using (Stream dataStream = webRequest.GetRequestStream()) {
          dataStream.Write(byteArray, 0, byteArray.Length);
        }

        // Start the asynchronous request.
        var requestState = new RequestState() { Request = webRequest };

        webRequest.BeginGetResponse(new AsyncCallback(ResponseCallBack), requestState);

        // Wait until the ManualResetEvent is set so that the application
        // does not exit until after the callback is called.
        requestState.Done.WaitOne();

        response = JsonConvert.DeserializeObject<SmsMBPaymentsResponse>(requestState.RequestData.ToString()) ?? response;
        requestState.Response.Close();
      } catch (Exception e) {
        Log.Write(e);

        response.ErrorCode = 90;
        response.ErrorDesc = e.Message;
      }

      return response;
    }

    /// <summary>
    /// The new password is URL-encoded; the client number is sent as username together with the
    /// stored key.
    /// </summary>
    public SmsChangePasswordResponse ChangePassword(string password) {
      var response = new SmsChangePasswordResponse();

      try {
        if (NetworkUtils.CheckForInternetConnection(true)) {
          if (!string.IsNullOrEmpty(this._clientAPIKey)) {
            string getParameters = String.Format("username={0}&licensekey={1}&password={2}", SolroMex.Number, this._clientAPIKey, HttpUtility.UrlEncode(password));

            var webRequest = (HttpWebRequest)HttpWebRequest.Create(_changePasswordUrl);
            webRequest.Method = "POST";
            webRequest.ContentType = "application/x-www-form-urlencoded";

            var byteArray = Encoding.UTF8.GetBytes(getParameters);
            webRequest.ContentLength = byteArray.Length;

            using (Stream dataStream = webRequest.GetRequestStream()) {
              dataStream.Write(byteArray, 0, byteArray.Length);
            }

            // Start the asynchronous request.
            var requestState = new RequestState() { Request = webRequest };

            webRequest.BeginGetResponse(new AsyncCallback(ResponseCallBack), requestState);

            // Wait until the ManualResetEvent is set so that the application
            // does not exit until after the callback is called.
            requestState.Done.WaitOne();

            response = JsonConvert.DeserializeObject<SmsChangePasswordResponse>(requestState.RequestData.ToString()) ?? response;
            requestState.Response.Close();
          } else {
            response.ErrorCode = 14;
            response.ErrorDesc = "A chave da API não está definida";
          }
        } else {
          response.ErrorCode = 88;

          response.ErrorDesc = Language.Translate(38145);
        }
      } catch (Exception e) {
        Log.Write(e);

        response.ErrorCode = 90;
        response.ErrorDesc = e.Message;
      }

      return response;
    }

    /// <summary>
    /// Creates a gateway user for this client using the static account credentials, so no stored
    /// client key is needed, only a working connection.
    /// </summary>
    public SmsCreateAccountResponse CreateAccount(string userName, string password) {
      var response = new SmsCreateAccountResponse();

      try {
        if (NetworkUtils.CheckForInternetConnection(true)) {
          // Name, address, user name and password are URL-encoded; the VAT value is sent as it is.
          string getParameters = String.Format("account={0}&licensekey={1}&username={2}&name={3}&nif={4}&address={5}&password={6}", _account, _apiKey, HttpUtility.UrlEncode(userName), HttpUtility.UrlEncode(SolroMex.ClientComercialName), SolroMex.ClientVat, HttpUtility.UrlEncode(SolroMex.ClientAddress), HttpUtility.UrlEncode(password));

          var webRequest = (HttpWebRequest)HttpWebRequest.Create(_createAccountUrl);
          webRequest.Method = "POST";
          webRequest.ContentType = "application/x-www-form-urlencoded";

          var byteArray = Encoding.UTF8.GetBytes(getParameters);
          webRequest.ContentLength = byteArray.Length;

          using (Stream dataStream = webRequest.GetRequestStream()) {
            dataStream.Write(byteArray, 0, byteArray.Length);
          }

          // Start the asynchronous request.
          var requestState = new RequestState() { Request = webRequest };

          webRequest.BeginGetResponse(new AsyncCallback(ResponseCallBack), requestState);

          // Wait until the ManualResetEvent is set so that the application
          // does not exit until after the callback is called.
          requestState.Done.WaitOne();

          response = JsonConvert.DeserializeObject<SmsCreateAccountResponse>(requestState.RequestData.ToString()) ?? response;
          requestState.Response.Close();
        } else {
          response.ErrorCode = 88;
          response.ErrorDesc = Language.Translate(38145);
        }
      } catch (Exception e) {
        Log.Write(e);

        response.ErrorCode = 90;
        response.ErrorDesc = e.Message;
      }

      return response;
    }

    /// <summary>
    /// Moves the given package to the named sub-user under the stored client key; requires both a
    /// connection and a key.
    /// </summary>
    public SmsTransferCreditsResponse TransferCredits(string subUser, int packageID) {
      var response = new SmsTransferCreditsResponse();

      try {
        if (NetworkUtils.CheckForInternetConnection(true)) {
          if (!string.IsNullOrEmpty(this._clientAPIKey)) {
            string getParameters = String.Format("account={0}&licensekey={1}&username={2}&packageID={3}", SolroMex.Number, this._clientAPIKey, subUser, packageID);

            var webRequest = (HttpWebRequest)HttpWebRequest.Create(_transferCreditsUrl);
            webRequest.Method = "POST";
            webRequest.ContentType = "application/x-www-form-urlencoded";

            var byteArray = Encoding.UTF8.GetBytes(getParameters);
            webRequest.ContentLength = byteArray.Length;

            using (Stream dataStream = webRequest.GetRequestStream()) {
              dataStream.Write(byteArray, 0, byteArray.Length);
            }

            // Start the asynchronous request.
            var requestState = new RequestState() { Request = webRequest };

            webRequest.BeginGetResponse(new AsyncCallback(ResponseCallBack), requestState);

            // Wait until the ManualResetEvent is set so that the application
            // does not exit until after the callback is called.
            requestState.Done.WaitOne();

            response = JsonConvert.DeserializeObject<SmsTransferCreditsResponse>(requestState.RequestData.ToString()) ?? response;
            requestState.Response.Close();
          } else {
            response.ErrorCode = 14;
            response.ErrorDesc = "A chave da API não está definida";
          }
        } else {
          response.ErrorCode = 88;
          response.ErrorDesc = Language.Translate(38145);
        }
      } catch (Exception e) {
        Log.Write(e);

        response.ErrorCode = 90;
        response.ErrorDesc = e.Message;
      }

      return response;
    }

    #region Private Methods

    /// <summary>
    /// First stage of every request: ends the pending response, keeps its stream in the shared
    /// state and starts a 1024-byte read whose completion goes to ReadCallBack.
    /// </summary>
    private void ResponseCallBack(IAsyncResult asynchronousResult) {
      RequestState myRequestState = null;

      try {
        myRequestState = (RequestState)asynchronousResult.AsyncState;
        WebRequest myWebRequest = myRequestState.Request;
        myRequestState.Response = myWebRequest.EndGetResponse(asynchronousResult);

        // Read the response into a 'Stream' object.
        Stream responseStream = myRequestState.Response.GetResponseStream();
        myRequestState.ResponseStream = responseStream;

        // Begin reading the contents of the response.
        IAsyncResult asynchronousInputRead = responseStream.BeginRead(myRequestState.BufferRead, 0, 1024, new AsyncCallback(ReadCallBack), myRequestState);
      } catch (Exception e) {
        // Setting Done on failure releases the thread blocked in the public method; without it
        // that thread would wait forever.
        if (myRequestState != null && myRequestState.Done != null) {
          myRequestState.Done.Set();
        }

        Log.Write(e);
      }

      return;
    }

    /// <summary>
    /// Normalizes a number for the client's country: for 244, it prefixes 244 when neither 244 nor
    /// +244 leads, so "912345678" becomes "244912345678"; for 351, it strips a leading country
    /// prefix; other countries only trim.
    /// </summary>
    private string ValidateCountryCodePhone(string phoneNumber) {
      phoneNumber = phoneNumber.Trim();

      switch (SolroMex.ClientCountryCode) {
        case 244: //Angola
          if (!phoneNumber.StartsWith("244") && !phoneNumber.StartsWith("+244")) {
            phoneNumber = "244" + phoneNumber;
          }

          break;

        case 351: //Portugal
          // Prefix lengths 4, 5 and 3 match "+351", "00351" and "351", so "00351912345678" becomes
          // "912345678".
          if (phoneNumber.StartsWith("+351")) {
            phoneNumber = phoneNumber.Substring(4).Trim();
          } else if (phoneNumber.StartsWith("00351")) {
            phoneNumber = phoneNumber.Substring(5).Trim();
          } else if (phoneNumber.StartsWith("351")) {
            phoneNumber = phoneNumber.Substring(3).Trim();
          }

          break;
      }

      return phoneNumber;
    }

    /// <summary>
    /// Repeats itself for each chunk: each non-empty read is appended and another read is started,
    /// and a zero-byte read marks the end of the body and wakes the waiting caller.
    /// </summary>
    private void ReadCallBack(IAsyncResult asyncResult) {
      RequestState myRequestState = null;

      try {
        myRequestState = (RequestState)asyncResult.AsyncState;
        Stream responseStream = myRequestState.ResponseStream;
        int read = responseStream.EndRead(asyncResult);

        // Append the data read and continue reading until the end of the response.
        if (read > 0) {
          // Only the bytes actually read are decoded, so a final short chunk does not add stale
          // buffer content.
          myRequestState.RequestData.Append(Encoding.ASCII.GetString(myRequestState.BufferRead, 0, read));
          IAsyncResult asynchronousResult = responseStream.BeginRead(myRequestState.BufferRead, 0, 1024, new AsyncCallback(ReadCallBack), myRequestState);

          return;
        } else {
          // Reached only at end of stream; at that point RequestData holds the whole reply for
          // deserialization.
          myRequestState.Done.Set();
        }
      } catch (Exception e) {
        // Any failure mid-stream also releases the waiter, leaving RequestData with whatever was
        // read so far.
        if (myRequestState != null && myRequestState.Done != null) {
          myRequestState.Done.Set();
        }

        Log.Write(e);
      }

      return;
    }

    #endregion
  }

  /// <summary>
  /// Carries one request through the callback chain; a new instance is created for each call, so
  /// its buffer and event are never shared between requests.
  /// </summary>
  public class RequestState {
    // This class stores the State of the request.
    const int BUFFER_SIZE = 1024;
    /// <summary>
    /// Accumulates the decoded reply; it starts empty, so a failed request leaves an empty string
    /// for deserialization.
    /// </summary>
    public StringBuilder RequestData;
    public byte[] BufferRead;
    /// <summary>
    /// Starts unset and is set once by a callback, either at end of stream or on an error.
    /// </summary>
    public ManualResetEvent Done = new ManualResetEvent(false);
    public WebRequest Request;
    public WebResponse Response;
    public Stream ResponseStream;

    public RequestState() {
      Request = null;
      ResponseStream = null;
      BufferRead = new byte[BUFFER_SIZE];
      RequestData = new StringBuilder("");
    }
  }
}
