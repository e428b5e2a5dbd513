using System;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace XRest
{
    /// <summary>
    /// A Brazilian company's registration data found by its CNPJ, from the CNPJ lookup service
    /// ({BaseUrl}/{the CNPJ's 14 digits}, JSON with the fields below). The customer screen fills
    /// its empty fields with it.
    /// </summary>
    public class BrazilianCompanyInfo
    {
        /// <summary>Address of the CNPJ lookup service.</summary>
        public static string BaseUrl { get; set; } = "http://localhost:8449/cnpj";

        public string nome { get; set; }
        public string email { get; set; }
        public string cep { get; set; }
        public string logradouro { get; set; }
        public string numero { get; set; }
        public string complemento { get; set; }
        public string bairro { get; set; }
        public string uf { get; set; }
        public string municipio { get; set; }

        /// <summary>The company of that CNPJ (punctuation ignored); null when the service knows none.</summary>
        public static BrazilianCompanyInfo Get(string cnpj)
        {
            string digits = new string((cnpj ?? string.Empty).Where(char.IsDigit).ToArray());
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                string json = client.DownloadString(BaseUrl.TrimEnd('/') + "/" + digits);
                return string.IsNullOrWhiteSpace(json) ? null : JsonConvert.DeserializeObject<BrazilianCompanyInfo>(json);
            }
        }
    }
}
