/*
 * IConfig implementation for series communication, with the fixed Id "SERIESCOMMUNICATION" and an
 * empty SecondaryId, round-tripped as JSON through Newtonsoft. Deserialize parses into a separate
 * instance and copies it over only on success. A failed or null parse therefore leaves the current
 * values untouched and returns false.
 */
using System;
using Newtonsoft.Json;

namespace RalnoRa.Entities
{
    public class SeriesCommunicationConfig : IConfig
    {
        public bool Active { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }

        public string Id
        {
            get { return "SERIESCOMMUNICATION"; }
        }

        public string SecondaryId
        {
            get { return ""; }
        }

        public bool Deserialize(string objectString)
        {
            SeriesCommunicationConfig config = null;
            
            try
            {
                // Parse errors, including a null input string, are caught and turned into false
                // before any property is changed.
                config = JsonConvert.DeserializeObject<SeriesCommunicationConfig>(objectString);
            }
            catch (Exception)
            {
                return false;
            }
            
            // Properties missing from the JSON keep their defaults (false or null) in config, and
            // those defaults are still copied over.
            if (config != null)
            {
                this.Active = config.Active;
                this.Username = config.Username;
                this.Password = config.Password;
                return true;
            }
            
            return false;
        }

        public string Serialize()
        {
            if(this != null)
            {
                // Newtonsoft also writes the get-only Id and SecondaryId properties; Deserialize
                // ignores them because they have no setter.
                return JsonConvert.SerializeObject(this);
            }
            else
            {
                return string.Empty;
            }
        }
    }
}
