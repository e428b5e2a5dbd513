using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    /// <summary>The plugins known to the application, each enabled or not and with the signature that authorised it (stored as JSON through IConfig).</summary>
    public class PluginManagerConfig : IConfig
    {
        public List<PluginIdentifier> PluginList { get; set; } = new List<PluginIdentifier>();

        public string Id => "PluginManagerConfig";

        public string SecondaryId => string.Empty;

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        public bool Deserialize(string objectString)
        {
            if (string.IsNullOrWhiteSpace(objectString))
                return false;
            try
            {
                var stored = JsonConvert.DeserializeObject<PluginManagerConfig>(objectString);
                if (stored == null)
                    return false;
                PluginList = stored.PluginList ?? new List<PluginIdentifier>();
                return true;
            }
            catch (Exception e)
            {
                Log.Write(e);
                return false;
            }
        }
    }
}
