/*
 * Stores the key pair and a production/test switch as JSON, with both keys run through SimpleCrypt
 * keyed on SolroMex.ClientVat. Serialize encrypts them on the way out and Deserialize decrypts
 * them on the way in. Because the VAT number is the key in both directions, SolroMex.ClientVat
 * must hold the same value when reading as when writing. IsBaseUrl is stored unencrypted.
 */
using System;
using Newtonsoft.Json;
using RalnoRa.DataSync.Syncers;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    [DataSyncProvider(typeof(AgtGeneralSettingsSynchronizer))]
    public class AgtGeneralSettings : IConfig
    {
        public string PrivateKey { get; set; }
        public string PublicKey { get; set; }

        public string Id => "AgtGeneralSettings";
        public string SecondaryId => "AGT";
        public bool IsBaseUrl { get; set; }

        public bool Deserialize(string objectString)
        {
            try
            {
                AgtGeneralSettings config = JsonConvert.DeserializeObject<AgtGeneralSettings>(objectString);

                // Id and SecondaryId are read-only and never read from the JSON. A JSON "null"
                // yields no object, so the method returns false and the current values stay as
                // they were.
                if (config != null)
                {
                    PrivateKey = SimpleCrypt.Decrypt(config.PrivateKey, SolroMex.ClientVat);
                    PublicKey = SimpleCrypt.Decrypt(config.PublicKey, SolroMex.ClientVat);
                    IsBaseUrl = config.IsBaseUrl;
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                // Parse and decrypt failures are logged and reported as false. A field already
                // assigned before the failure keeps its new value: if decrypting PublicKey throws,
                // PrivateKey has already changed.
                Log.Write(ex);
                return false;
            }
        }

        /// <summary>
        /// Writes the keys as held in memory, along with Id and SecondaryId.
        /// </summary>
        /// <summary>
        /// The keys are stored encrypted with the company's VAT number, as Deserialize reads them.
        /// </summary>
        public string Serialize()
        {
            return JsonConvert.SerializeObject(new
            {
                PrivateKey = SimpleCrypt.Encrypt(PrivateKey, SolroMex.ClientVat),
                PublicKey = SimpleCrypt.Encrypt(PublicKey, SolroMex.ClientVat),
                IsBaseUrl
            });
        }
    }
}
