using System;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json;

namespace RalnoRa.Entities.Brazil.Pix
{
    /// <summary>
    /// The store's Pix settings, one config row for all terminals: the bank (code and API
    /// addresses), the API client credentials and certificate, the receiver's key and name, and how
    /// long a charge stays payable.
    /// </summary>
    public class PixConfig : IConfig
    {
        private static X509Certificate2 _certificateCache;
        private static string _certificateCacheSource;

        #region IConfig
        [JsonIgnore]
        public string Id => "PixConfig";

        [JsonIgnore]
        public string SecondaryId => string.Empty;

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        public bool Deserialize(string objectString)
        {
            try
            {
                JsonConvert.PopulateObject(objectString, this);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion

        public bool Active { get; set; }

        /// <summary>
        /// Bank code (COMPE), e.g. 341; PixApiFactory picks the bank's API from it.
        /// </summary>
        public int BankCode { get; set; }
        public string BaseUrl { get; set; }
        public string AuthUrl { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }

        public PixKey PixKey { get; set; }

        /// <summary>
        /// Receiver's name in the QR code (up to 25 characters are written).
        /// </summary>
        public string MerchantName { get; set; }

        /// <summary>
        /// Receiver's city in the QR code (up to 15 characters); when empty the city of the Brazil
        /// fiscal settings is used.
        /// </summary>
        public string MerchantCity { get; set; }

        /// <summary>
        /// Seconds a charge stays payable after the bank creates it.
        /// </summary>
        public int ChargeLifetime { get; set; } = 3600;

        /// <summary>
        /// Seconds the "paid" screen stays up after a charge is paid.
        /// </summary>
        public int SuccessScreenLifetime { get; set; } = 5;

        /// <summary>
        /// The API client certificate (pfx) in base64 and its password.
        /// </summary>
        public string CertificateBase64 { get; set; }
        public string CertificateKey { get; set; }
        public string CertificateSerialNumber { get; set; }

        /// <summary>
        /// The API client certificate, opened from CertificateBase64 with CertificateKey and kept
        /// until ResetCertificateCache or until other bytes are stored; null with no certificate.
        /// A wrong password throws CryptographicException.
        /// </summary>
        [JsonIgnore]
        public X509Certificate2 Certificate
        {
            get
            {
                if (string.IsNullOrEmpty(CertificateBase64))
                    return null;

                if (_certificateCache == null || _certificateCacheSource != CertificateBase64)
                {
                    _certificateCache = new X509Certificate2(Convert.FromBase64String(CertificateBase64), CertificateKey,
                        X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable);
                    _certificateCacheSource = CertificateBase64;
                    CertificateSerialNumber = _certificateCache.SerialNumber;
                }

                return _certificateCache;
            }
        }

        public static void ResetCertificateCache()
        {
            _certificateCache = null;
            _certificateCacheSource = null;
        }

        /// <summary>
        /// Checks what a charge needs: the bank's addresses, the client credentials, a valid key and
        /// the receiver's name.
        /// </summary>
        public bool Validate(out string message)
        {
            message = null;
            if (BankCode <= 0 || string.IsNullOrWhiteSpace(BaseUrl) || string.IsNullOrWhiteSpace(AuthUrl))
                message = "Selecione o banco.";
            else if (string.IsNullOrWhiteSpace(ClientId) || string.IsNullOrWhiteSpace(ClientSecret))
                message = "Indique o Client ID e o Client Secret.";
            else if (PixKey == null || !PixKey.IsValid())
                message = "Chave Pix inválida.";
            else if (string.IsNullOrWhiteSpace(MerchantName))
                message = "Indique o nome do recebedor.";
            else if (ChargeLifetime <= 0)
                message = "Indique a validade da cobrança.";

            return message == null;
        }
    }
}
