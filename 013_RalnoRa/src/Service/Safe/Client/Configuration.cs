using System;
using System.Collections.Generic;

namespace RalnoRa.Service.Safe.Client
{
    /// <summary>
    /// Settings of a SAFE API client: the service address, default headers and time-out. Each API
    /// object gets its own copy, built from the base path it was created with.
    /// </summary>
    public class Configuration : IReadableConfiguration
    {
        public Configuration()
        {
            ApiKey = new Dictionary<string, string>();
            ApiKeyPrefix = new Dictionary<string, string>();
            DefaultHeader = new Dictionary<string, string>();
            BasePath = "http://localhost";
            Timeout = 100000;
            UserAgent = "RalnoRa-SAFE-Client";
            DateTimeFormat = "o";
        }

        public Configuration(string basePath) : this()
        {
            if (!string.IsNullOrEmpty(basePath))
                BasePath = basePath;
        }

        public string AccessToken { get; set; }

        public IDictionary<string, string> ApiKey { get; set; }

        public IDictionary<string, string> ApiKeyPrefix { get; set; }

        /// <summary>Service root; a trailing slash is dropped.</summary>
        public string BasePath
        {
            get { return _basePath; }
            set { _basePath = value?.TrimEnd('/'); }
        }

        private string _basePath;

        public string DateTimeFormat { get; set; }

        public IDictionary<string, string> DefaultHeader { get; set; }

        public string TempFolderPath { get; set; }

        /// <summary>Milliseconds.</summary>
        public int Timeout { get; set; }

        public string UserAgent { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public string GetApiKeyWithPrefix(string apiKeyIdentifier)
        {
            string apiKeyValue;
            if (!ApiKey.TryGetValue(apiKeyIdentifier, out apiKeyValue))
                return null;
            string apiKeyPrefix;
            return ApiKeyPrefix.TryGetValue(apiKeyIdentifier, out apiKeyPrefix) ? apiKeyPrefix + " " + apiKeyValue : apiKeyValue;
        }
    }
}
