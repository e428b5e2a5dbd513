using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using RalnoRa.Entities;

namespace RalnoRa.Scales
{
    /// <summary>
    /// The order in which the configured scales are listed.
    /// </summary>
    public class GenericScalesOrderConfig : IConfig
    {
        public List<ScaleDriverConfig> Scales { get; set; }

        [JsonIgnore]
        public string Id
        {
            get { return "GenericScalesOrder"; }
        }

        [JsonIgnore]
        public string SecondaryId
        {
            get { return string.Empty; }
        }

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        public bool Deserialize(string objectString)
        {
            GenericScalesOrderConfig o;
            try
            {
                o = JsonConvert.DeserializeObject<GenericScalesOrderConfig>(objectString);
            }
            catch (Exception)
            {
                return false;
            }

            if (o == null)
            {
                return false;
            }

            Scales = o.Scales;
            return true;
        }
    }
}
