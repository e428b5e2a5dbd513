/*
 * Stores the Cloudware connection settings as an IConfig entry with a fixed Id and an empty
 * SecondaryId, and converts them to and from JSON. Deserialize parses into a temporary instance
 * and copies the five settings over only when parsing yields an object, so a failed load leaves
 * the current values untouched.
 */
using System;

using Newtonsoft.Json;

using RalnoRa.Entities;

namespace RalnoRa.Cloudware
{
    public class CloudwareConnectSettings : IConfig
    {
        public bool IsActive { get; set; }
        public int ProtocolConnectionType { get; set; }
        public string ClientId { get; set; }
        public string ClientCode { get; set; }
        public int DataSendingType { get; set; }

        public string Id
        {
            get
            {
                return "CloudwareConnectSettings";
            }
        }

        public string SecondaryId
        {
            get
            {
                return "";
            }
        }

        /// <summary>
        /// Returns false both when the text cannot be parsed and when it parses to null, as the
        /// JSON literal null does.
        /// </summary>
        public bool Deserialize(string objectString)
        {
            CloudwareConnectSettings cloudwareConfiguration;

            try
            {
                cloudwareConfiguration = JsonConvert.DeserializeObject<CloudwareConnectSettings>(objectString);
            }

            catch (Exception)
            {
                return false;
            }

            if (cloudwareConfiguration != null)
            {
                IsActive = cloudwareConfiguration.IsActive;
                ProtocolConnectionType = cloudwareConfiguration.ProtocolConnectionType;
                ClientId = cloudwareConfiguration.ClientId;
                ClientCode = cloudwareConfiguration.ClientCode;
                DataSendingType = cloudwareConfiguration.DataSendingType;

                return true;
            }

            else
                return false;
        }

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Every property is a bool, int or string, so the shallow copy can be changed without
        /// affecting this instance.
        /// </summary>
        public CloudwareConnectSettings Clone()
        {
            return (CloudwareConnectSettings)MemberwiseClone();
        }
    }
}
