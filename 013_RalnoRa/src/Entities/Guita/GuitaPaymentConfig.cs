using System;
using Newtonsoft.Json;

namespace RalnoRa.Entities.Guita
{
    /// <summary>
    /// The wallet account of the installation: the token the calls are made with (kept encrypted).
    /// </summary>
    public class GuitaPaymentConfig : IConfig
    {
        public string Token { get; set; }

        /// <summary>The client id of the wallet's API (kept encrypted).</summary>
        public string ClientId { get; set; }

        /// <summary>The secret key of the wallet's API (kept encrypted).</summary>
        public string SecretKey { get; set; }

        [JsonIgnore]
        public string Id
        {
            get { return "GuitaPaymentConfig"; }
        }

        /// <summary>The key the back office's Guita settings screen reads the account under.</summary>
        [JsonIgnore]
        public string SecondaryId
        {
            get { return "GUITA"; }
        }

        /// <summary>
        /// The account can be used: the token, the client id and the secret key are all filled in;
        /// otherwise message names what is missing.
        /// </summary>
        public bool Validate(out string message)
        {
            var missing = new System.Collections.Generic.List<string>();
            if (string.IsNullOrWhiteSpace(Token))
            {
                missing.Add("Token");
            }

            if (string.IsNullOrWhiteSpace(ClientId))
            {
                missing.Add("Client Id");
            }

            if (string.IsNullOrWhiteSpace(SecretKey))
            {
                missing.Add("Secret Key");
            }

            message = missing.Count == 0 ? string.Empty : "Dados da conta em falta: " + string.Join(", ", missing);
            return missing.Count == 0;
        }

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        public bool Deserialize(string objectString)
        {
            GuitaPaymentConfig o;
            try
            {
                o = JsonConvert.DeserializeObject<GuitaPaymentConfig>(objectString);
            }
            catch (Exception)
            {
                return false;
            }

            if (o == null)
            {
                return false;
            }

            Token = o.Token;
            ClientId = o.ClientId;
            SecretKey = o.SecretKey;
            return true;
        }
    }
}
