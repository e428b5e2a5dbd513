/*
 * Wraps a REST card service for discount, plafond and card-listing calls. Each instance builds one
 * RestClient from the static BaseUrl when it is constructed, so changing BaseUrl later only
 * affects instances created afterwards. Every call except the card listing upper-cases the card
 * number, fills a request entity, wraps it in RequestWrapper and posts it as JSON to a fixed
 * endpoint. The deserialized body is returned only on HTTP 200, and null otherwise. Debug logging
 * goes through LogDebug and is switched by the static DebugMode flag, which all instances share.
 */
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Net;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    public class CasinoAPI
    {
        /// <summary>The casino card service (a setting; by default this machine).</summary>
        public static string BaseUrl { get; set; } = "http://localhost:5558/EstCardsService.svc/";
        /// <summary>
        /// Built once per instance in the constructor and reused for every call that instance
        /// makes.
        /// </summary>
        RestClient client;
        /// <summary>
        /// Static, so setting it turns debug logging on or off for every instance at once.
        /// </summary>
        public static bool DebugMode;

        public CasinoAPI()
        {
            // BaseUrl is read only here, so it must be set before the instance is created.
            client = new RestClient(BaseUrl);
        }

        /// <summary>
        /// Posts to WS001 with ValidateCheckIN always true and the gold card discount passed
        /// through. It returns null on any status other than 200 and logs the raw response body in
        /// that case.
        /// </summary>
        public DiscountRequestResponse RequestDiscount(string establishmentCode, string cardNo, decimal value, string requestNo, decimal goldCardDiscount)
        {
            // The card number is upper-cased before it is logged and sent, so "ab12" goes out as
            // "AB12". A null cardNo throws here, before any request is made.
            cardNo = cardNo.ToUpper();
            LogDebug(string.Format("CasinoAPI: RequestDiscount - establishmentCode {0}, cardNo {1}, value {2}, requestNo {3} GoldCard {4}", establishmentCode, cardNo, value, requestNo, goldCardDiscount));

            DiscountRequest dr = new DiscountRequest();
            dr.CardNo = cardNo;
            dr.Value = value;
            dr.EstablishmentCode = establishmentCode;
            dr.RequestNo = requestNo;
            dr.ValidateCheckIN = true;
            dr.GoldDiscount = goldCardDiscount;

            DiscountRequestResponse discountRequestResponse = null;

            var request = new RestRequest("WS001", Method.Post);

            request.RequestFormat = DataFormat.Json;
            request.AddHeader("Content-Type", "application/json");
            // The entity is not sent bare; it goes inside a RequestWrapper.
            request.AddBody(new RequestWrapper(dr));

            RestResponse<DiscountRequestResponse> response = client.Execute<DiscountRequestResponse>(request);

            // Only 200 counts as success, so any other status, even another 2xx code, yields null.
            if (response.StatusCode == HttpStatusCode.OK)
                discountRequestResponse = response.Data;
            else
                LogDebug("CasinoAPI: RequestDiscount response:\n" + response.Content);

            return discountRequestResponse;
        }

        /// <summary>
        /// Posts to WS002. The document identification is sent as DocumentNo, and the discounted
        /// value is sent as Value.
        /// </summary>
        public DiscountConfirmationResponse ConfirmDiscount(string cardNo, string requestNo, string documentIdentification, decimal discountedValue)
        {
            cardNo = cardNo.ToUpper();
            LogDebug(string.Format("CasinoAPI: ConfirmDiscount - cardNo {0}, requestNo {1}, documentIdentification {2}, discountedValue {3}", cardNo, requestNo, documentIdentification, discountedValue));

            DiscountConfirmation dr = new DiscountConfirmation();
            dr.CardNo = cardNo;
            dr.RequestNo = requestNo;
            dr.DocumentNo = documentIdentification;
            dr.Value = discountedValue;

            DiscountConfirmationResponse discountConfirmationResponse = null;

            var request = new RestRequest("WS002", Method.Post);

            request.RequestFormat = DataFormat.Json;
            request.AddHeader("Content-Type", "application/json");
            request.AddBody(new RequestWrapper(dr));

            RestResponse<DiscountConfirmationResponse> response = client.Execute<DiscountConfirmationResponse>(request);

            if (response.StatusCode == HttpStatusCode.OK)
                discountConfirmationResponse = response.Data;
            else
                LogDebug("CasinoAPI: ConfirmDiscount response:\n" + response.Content);

            return discountConfirmationResponse;
        }

        /// <summary>
        /// Posts to WS003. Unlike the discount calls, it logs the response content after every
        /// call, whether it succeeded or not.
        /// </summary>
        public PlafondVerificationResponse VerifyPlafond(string establishmentCode, string cardNo, string requestNo)
        {
            cardNo = cardNo.ToUpper();
            LogDebug("CasinoAPI: VerifyPlafond - establishmentCode " + establishmentCode + ", cardNo " + cardNo + ", requestNo " + requestNo);
            PlafondVerification plafondVerification = new PlafondVerification();
            plafondVerification.CardNo = cardNo;
            plafondVerification.EstablishmentCode = establishmentCode;
            plafondVerification.RequestNo = requestNo;

            PlafondVerificationResponse plafondVerificationResponse = null;

            var request = new RestRequest("WS003", Method.Post);

            request.RequestFormat = DataFormat.Json;
            request.AddHeader("Content-Type", "application/json");          
            request.AddBody(new RequestWrapper(plafondVerification));

            RestResponse<PlafondVerificationResponse> response = client.Execute<PlafondVerificationResponse>(request);

            if (response.StatusCode == HttpStatusCode.OK)
                plafondVerificationResponse = response.Data;

            LogDebug("CasinoAPI: VerifyPlafond response:\n" + response.Content);

            return plafondVerificationResponse;
        }

        /// <summary>
        /// Sends a GET to WS004 with no body. It is the only call that takes no card number and the
        /// only one besides annulment that catches exceptions.
        /// </summary>
        public List<CardListing> GetCardList()
        {
            LogDebug("CasinoAPI: GetCardList");

            CardListingResponse cardListingResponse = null;
            try
            {
                var request = new RestRequest("WS004", Method.Get);

                request.RequestFormat = DataFormat.Json;
                request.AddHeader("Content-Type", "application/json");

                RestResponse<CardListingResponse> response = client.Execute<CardListingResponse>(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    cardListingResponse = response.Data;
                }
                else
                {
                    LogDebug("CasinoAPI: GetCardList response:\n" + response.Content);
                }
            }
            catch(Exception ex)
            {
                // Exceptions are written through Log.Write directly, so they are recorded even
                // when DebugMode is off.
                Log.Write(ex);
            }
            // Returns the Clients list, or null when the status was not 200 or an exception was
            // caught.
            return cardListingResponse?.Clients;
        }

        /// <summary>
        /// Posts to WS005, with the whole body inside a try block. Any exception is logged only
        /// when DebugMode is on, and the method then returns null.
        /// </summary>
        public DiscountAnnulmentResponse RequestDiscountAnnulment(string cardNo, string documentNo, string requestNo)
        {
            try
            {
                // A null cardNo throws here, but the exception is caught below and the method
                // returns null.
                cardNo = cardNo.ToUpper();
                LogDebug("CasinoAPI: RequestDiscountAnnulment - cardNo " + cardNo + ", documentNo " + documentNo + ", requestNo " + requestNo);

                DiscountAnnulmentRequest discountAnnulmentRequest = new DiscountAnnulmentRequest();
                discountAnnulmentRequest.CardNo = cardNo;
                discountAnnulmentRequest.DocumentNo = documentNo;
                discountAnnulmentRequest.RequestNo = requestNo;

                DiscountAnnulmentResponse discountAnnulmentResponse = null;

                var request = new RestRequest("WS005", Method.Post);
                request.RequestFormat = DataFormat.Json;
                request.AddHeader("Content-Type", "application/json");
                request.AddBody(new RequestWrapper(discountAnnulmentRequest));

                RestResponse<DiscountAnnulmentResponse> response = client.Execute<DiscountAnnulmentResponse>(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    discountAnnulmentResponse = response.Data;
                }
                // This log line reads Result and ErrorMessage from the response object itself, not
                // from the raw content.
                LogDebug("CasinoAPI: RequestDiscountAnnulment Response - Result: " + discountAnnulmentResponse.Result + " Error Message: " + discountAnnulmentResponse.ErrorMessage);

                return discountAnnulmentResponse;
            }
            catch(Exception ex)
            {
                LogDebug(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Writes the message only while DebugMode is set; otherwise the message is dropped.
        /// </summary>
        private void LogDebug(string message)
        {
            if (DebugMode)
            {
                Log.Write(message);
            }
        }

    }
}
