using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using RestSharp;

namespace RalnoRa.Service.Safe.Client
{
    /// <summary>
    /// Sends the SAFE API calls: JSON bodies written and read with Newtonsoft (the DTOs carry its
    /// attributes), the two authorization headers every call needs, and failures turned into
    /// <see cref="ApiException"/> through the API object's <see cref="ExceptionFactory"/>.
    /// </summary>
    internal static class SafeApiClient
    {
        /// <summary>Default failure rule: no answer or a status of 400 and up.</summary>
        public static Exception DefaultExceptionFactory(string methodName, RestResponse response)
        {
            int status = (int)response.StatusCode;
            if (status >= 400)
                return new ApiException(status, "Error calling " + methodName + ": " + response.Content, response.Content);
            if (status == 0)
                return new ApiException(status, "Error calling " + methodName + ": " + response.ErrorMessage, response.ErrorMessage);
            return null;
        }

        public static ApiResponse<T> Post<T>(Configuration configuration, ExceptionFactory exceptionFactory, string methodName, string path,
            string safeAuthorization, string authorization, object body)
        {
            if (safeAuthorization == null)
                throw new ApiException(400, "Missing required parameter 'sAFEAuthorization' when calling " + methodName);
            if (authorization == null)
                throw new ApiException(400, "Missing required parameter 'authorization' when calling " + methodName);
            return Send<T>(configuration, exceptionFactory, methodName, path, new Dictionary<string, string>
            {
                { "SAFEAuthorization", safeAuthorization },
                { "Authorization", authorization }
            }, body);
        }

        public static ApiResponse<T> Send<T>(Configuration configuration, ExceptionFactory exceptionFactory, string methodName, string path,
            IDictionary<string, string> headers, object body)
        {
            var options = new RestClientOptions(configuration.BasePath)
            {
                Timeout = TimeSpan.FromMilliseconds(configuration.Timeout),
                UserAgent = configuration.UserAgent
            };

            using (var client = new RestClient(options))
            {
                var request = new RestRequest(path, Method.Post);
                foreach (var header in configuration.DefaultHeader)
                    request.AddOrUpdateHeader(header.Key, header.Value);
                foreach (var header in headers)
                    request.AddOrUpdateHeader(header.Key, header.Value);
                request.AddHeader("Accept", "application/json");
                if (body != null)
                    request.AddStringBody(JsonConvert.SerializeObject(body), ContentType.Json);

                RestResponse response = client.Execute(request);

                Exception failure = (exceptionFactory ?? DefaultExceptionFactory)(methodName, response);
                if (failure != null)
                    throw failure;

                var responseHeaders = (response.Headers ?? Enumerable.Empty<HeaderParameter>())
                    .GroupBy(h => h.Name)
                    .ToDictionary(g => g.Key, g => string.Join(",", g.Select(h => h.Value?.ToString())));

                T data = default(T);
                if (typeof(T) != typeof(object) && !string.IsNullOrWhiteSpace(response.Content))
                    data = JsonConvert.DeserializeObject<T>(response.Content);

                return new ApiResponse<T>((int)response.StatusCode, responseHeaders, data);
            }
        }
    }
}
