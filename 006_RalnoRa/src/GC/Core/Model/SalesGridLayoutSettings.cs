using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.GC.Core.Model
{
    /// <summary>
    /// The column widths of the document lines grid (point of sale and document screens) the
    /// current user left, per document type id: field name to width. One setting per user.
    /// </summary>
    public class SalesGridLayoutSettings : IConfig
    {
        public SalesGridLayoutSettings()
        {
            if (SystemSettings.CurrentUser != null)
                SecondaryId = SystemSettings.CurrentUser.Id.ToString();
        }

        public string Id => "SalesGridLayoutSettings";

        [JsonIgnore]
        public string SecondaryId { get; private set; } = string.Empty;

        public Dictionary<int, Dictionary<string, double>> DicConfiguration { get; set; } = new Dictionary<int, Dictionary<string, double>>();

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>False, keeping the widths, for text that is no such setting.</summary>
        public bool Deserialize(string objectString)
        {
            try
            {
                SalesGridLayoutSettings stored = JsonConvert.DeserializeObject<SalesGridLayoutSettings>(objectString);
                if (stored?.DicConfiguration == null)
                    return false;
                DicConfiguration = stored.DicConfiguration;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
