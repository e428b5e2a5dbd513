/*
 * Config whose Hash encrypts an expiry time. Serialize stamps now plus three days as a UTC file
 * time, encrypts it with the salt and writes JSON; Deserialize decrypts Hash and sets Valid while
 * that time is still ahead.
 */
using System;
using RalnoRa.Entities;
using Newtonsoft.Json;

namespace RalnoRa.Utils.CloudSync.Model
{
    public class CloudSyncFiniteConfig : IConfig
    {
        private const string SALT = "SALT_PLACEHOLDER";

        public string Id => "CloudSyncFullConfig";

        public string SecondaryId => string.Empty;

        public string Hash { get; set; }

        private bool _validate;

        public bool Valid { get => _validate; }

        public bool Deserialize(string objectString)
        {
            var tmp = JsonConvert.DeserializeObject<CloudSyncFiniteConfig>(objectString);

            try
            {
                var date = DateTime.FromFileTimeUtc(Convert.ToInt64(SimpleCrypt.Decrypt(tmp.Hash, SALT)));
                _validate = DateTime.UtcNow < date ? true : false;

                this.Hash = tmp.Hash;
            }
            catch (Exception)
            {
                // A failure while decrypting or converting the hash, including a null result from
                // parsing, returns false with Valid and Hash left as before.
                return false;
            }

            return true;
        }

        public string Serialize()
        {
            // Local time is fine here because ToFileTimeUtc converts it to UTC before encryption.
            var date = DateTime.Now;
            date = date.AddDays(3);

            this.Hash = SimpleCrypt.Encrypt(date.ToFileTimeUtc().ToString(), SALT);

            return JsonConvert.SerializeObject(this);
        }
    }
}
