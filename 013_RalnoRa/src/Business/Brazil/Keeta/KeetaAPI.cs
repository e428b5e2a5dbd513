using System;
using Newtonsoft.Json;
using RestSharp;
using RestSharp.Authenticators;
using RalnoRa.Business.Brazil.OpenDelivery;
using RalnoRa.Entities.Brazil.Keeta;
using RalnoRa.Utils;

namespace RalnoRa.Business.Brazil.Keeta
{
    /// <summary>
    /// Open Delivery client for Keeta: the token comes from Keeta's OAuth (AuthenticatorKeeta) and
    /// every request names the application and the merchant in the Open Delivery headers.
    /// </summary>
    public class KeetaAPI : OpenDeliveryAPI
    {
        private readonly KeetaConfig _config;

        public KeetaAPI(KeetaConfig config) :
            base(config.TokenUrl, config.BaseUrl, config.ClientId, config.ClientSecret, config.MerchantId)
        {
            _config = config;
        }

        protected override IAuthenticator CreateAuthenticator() =>
            new AuthenticatorKeeta(null, _clientId, _clientSecret);

        protected override void AddCustomHeaders(RestRequest request, Uri uri, string bodyJson = null)
        {
            request.AddHeader("X-App-Id", _clientId);
            if (!string.IsNullOrEmpty(_merchantId))
            {
                request.AddHeader("X-App-MerchantId", _merchantId);
            }
        }

        /// <summary>
        /// Uploads an image (base64, with or without a data-URI prefix) as a file of the given name;
        /// returns the address Keeta gives it, or null when the upload fails.
        /// </summary>
        public string UploadImage(string imageBase64, string fileName)
        {
            try
            {
                int comma = imageBase64.IndexOf(',');
                if (imageBase64.StartsWith("data:") && comma > 0)
                {
                    imageBase64 = imageBase64.Substring(comma + 1);
                }
                byte[] bytes = Convert.FromBase64String(imageBase64);

                var uri = new Uri(_baseUrl + "image/upload");
                var request = new RestRequest(uri, Method.Post);
                AddCustomHeaders(request, uri);
                request.AlwaysMultipartFormData = true;
                request.AddFile("file", bytes, fileName, "image/jpeg");

                var response = _client.Execute(request);
                if (!response.IsSuccessful || string.IsNullOrEmpty(response.Content))
                {
                    Log.Write("[Keeta.UploadImage] " + response.StatusCode + " " + response.Content);
                    return null;
                }

                return JsonConvert.DeserializeObject<KeetaImageUploadResponse>(response.Content)?.Data;
            }
            catch (Exception ex)
            {
                Log.Write("[Keeta.UploadImage] Exceção: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Status and opening hours of the merchant as Keeta holds them; null when the call fails.
        /// </summary>
        public KeetaMerchantStatusAndServiceHoursResponse GetMerchantStatusAndServiceHours(string merchantId)
        {
            try
            {
                var uri = new Uri(_baseUrl + "merchantStatus?merchantId=" + Uri.EscapeDataString(merchantId ?? string.Empty));
                var request = new RestRequest(uri, Method.Get);
                AddCustomHeaders(request, uri);

                var response = _client.Execute(request);
                if (!response.IsSuccessful || string.IsNullOrEmpty(response.Content))
                {
                    Log.Write("[Keeta.GetMerchantStatusAndServiceHours] " + response.StatusCode + " " + response.Content);
                    return null;
                }

                return JsonConvert.DeserializeObject<KeetaMerchantStatusAndServiceHoursResponse>(response.Content);
            }
            catch (Exception ex)
            {
                Log.Write("[Keeta.GetMerchantStatusAndServiceHours] Exceção: " + ex.Message);
                return null;
            }
        }
    }
}
