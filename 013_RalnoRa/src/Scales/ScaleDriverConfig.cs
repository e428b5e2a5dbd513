using System;
using Newtonsoft.Json;
using RalnoRa.Entities;

namespace RalnoRa.Scales
{
    /// <summary>
    /// A scale set up on this installation: the driver it uses, its name and shop. Stored through
    /// IConfig under the Id "GenericScale", one record per scale (SecondaryId is the scale's Guid).
    /// </summary>
    public class ScaleDriverConfig : IConfig
    {
        public const string ConfigId = "GenericScale";

        public Guid ScaleGuid { get; set; }

        public string IdDriver { get; set; }

        public string ScaleName { get; set; }

        /// <summary>
        /// The shop the scale belongs to; 0 for every shop.
        /// </summary>
        public int IdShop { get; set; }

        /// <summary>
        /// Reset the scale's tickets when the day is closed.
        /// </summary>
        public bool ResetOnClose { get; set; }

        [JsonIgnore]
        public string Id
        {
            get { return ConfigId; }
        }

        [JsonIgnore]
        public string SecondaryId
        {
            get { return ScaleGuid.ToString(); }
        }

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        public bool Deserialize(string objectString)
        {
            ScaleDriverConfig o;
            try
            {
                o = JsonConvert.DeserializeObject<ScaleDriverConfig>(objectString);
            }
            catch (Exception)
            {
                return false;
            }

            if (o == null)
            {
                return false;
            }

            ScaleGuid = o.ScaleGuid;
            IdDriver = o.IdDriver;
            ScaleName = o.ScaleName;
            IdShop = o.IdShop;
            ResetOnClose = o.ResetOnClose;
            return true;
        }

        public override string ToString()
        {
            return ScaleName;
        }
    }
}
