using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using RalnoRa.Utils;

namespace RalnoRa.Entities.EInvoicing
{
    /// <summary>The SAFE accounts known to this company, by identifier (stored as JSON through IConfig).</summary>
    public class SafeAccountConfig : IConfig
    {
        public Dictionary<string, SafeAccount> SafeAccounts { get; set; } = new Dictionary<string, SafeAccount>();

        public string Id => "SafeAccountConfig";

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
                var stored = JsonConvert.DeserializeObject<SafeAccountConfig>(objectString);
                if (stored == null)
                    return false;
                SafeAccounts = stored.SafeAccounts ?? new Dictionary<string, SafeAccount>();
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
