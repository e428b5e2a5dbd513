/*
 * Reads product lists and per-OS file lists from a pack service over HTTP, and each instance owns
 * one HttpClient with a 30-second timeout. Both calls return an empty list on a non-success status
 * or when reading or parsing the body throws. Network failures and timeouts from GetAsync are
 * outside the try, so they reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

using RalnoRa.Entities.UpdatePack;

namespace RalnoRa.Business.UpdatePack
{
    public class XDUpdaterAzureClient
    {
        private readonly HttpClient _client;
        private const string BaseUrl = "https://packs-service.example/api";

        public XDUpdaterAzureClient()
        {
            _client = new HttpClient();
            _client.Timeout = TimeSpan.FromSeconds(30);
        }

        public async Task<List<Product>> GetAvailableProducts()
        {
            var response = await _client.GetAsync($"{BaseUrl}/Product");

            if (!response.IsSuccessStatusCode)
            {
                return new List<Product>();
            }

            try
            {
                var responseJson = await response.Content.ReadAsStringAsync();

                // A JSON body of null deserializes to null, and that null is returned as is rather
                // than as an empty list.
                var responseProducts = JsonConvert.DeserializeObject<List<Product>>(responseJson);

                return responseProducts;
            }
            catch (Exception)
            {
                return new List<Product>();
            }
        }

        public async Task<List<ProductFile>> GetFilesForProductAndOs(int productId, int operatingSystem)
        {
            // Both ids go into the path as plain numbers, for example product 5 and system 2 give
            // ".../ProductFile/5/2".
            string requestString = $"{BaseUrl}/ProductFile/{productId}/{operatingSystem}";

            var response = await _client.GetAsync(requestString);

            if (!response.IsSuccessStatusCode)
            {
                return new List<ProductFile>();
            }

            try
            {
                var responseJson = await response.Content.ReadAsStringAsync();
                
                var responseFiles = JsonConvert.DeserializeObject<List<ProductFile>>(responseJson);
                
                return responseFiles;
            }
            catch (Exception)
            {
                return new List<ProductFile>();
            }
        }
    }
}
