/*
 * Calls a remote support API through RestSharp. The constructor fixes the base address and sends
 * the API key as a default header on every request, and GetReportAccountOverview fetches the
 * overview report deserialized as a list of CloudAccountOverview.
 */
using RestSharp;
using System;
using System.Collections.Generic;
using RalnoRa.Entities.XDCLoudSupportApi;
using RalnoRa.Interfaces;

namespace RalnoRa.Business.XDCloud
{
    public class CloudSupportApi : ICloudSupportApi
    {
        private const string ApiKeyHeaderName = "x-api-key";

        private readonly RestClient _client;

        public CloudSupportApi(Uri baseUrl, string ApiKey)
        {
            _client = new RestClient(baseUrl);

            _client.AddDefaultHeader(ApiKeyHeaderName, ApiKey);
        }

        public List<CloudAccountOverview> GetReportAccountOverview()
        {
            var request = new RestRequest("/report/overview", Method.Get);
            return _client.Get<List<CloudAccountOverview>>(request);
        }
    }
}
