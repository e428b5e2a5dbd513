/*
 * Single-setting IConfig record holding OriginAddress, identified by the fixed Id
 * "DirectionsConfig" and an empty SecondaryId. Serialize turns the object into JSON with Json.NET,
 * and Deserialize parses such text and copies OriginAddress onto this instance.
 */
using System;
using Newtonsoft.Json;

namespace RalnoRa.Entities
{
    public class DirectionsConfig : IConfig
    {
        public DirectionsConfig()
        {
        }

        #region interface IConfig

        public string Id
        {
            get { return "DirectionsConfig"; }
        }

        public string SecondaryId
        {
            get { return ""; }
        }

        #endregion

        public string OriginAddress { get; set; }


        public string Serialize()
        {
            if (this != null)
            {
                return JsonConvert.SerializeObject(this);
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Returns false on malformed JSON or when the text parses to null; in both cases the
        /// current OriginAddress is left unchanged.
        /// </summary>
        public bool Deserialize(string objectString)
        {
            DirectionsConfig obj;
            try
            {
                obj = JsonConvert.DeserializeObject<DirectionsConfig>(objectString);
            }
            catch (Exception)
            {
                return false;
            }
            if (obj != null)
            {
                OriginAddress = obj.OriginAddress;
                return true;
            }
            else
            {
                return false;
            }
        }

    }
}
