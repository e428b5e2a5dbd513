/*
 * Stores two rule lists, ConfigList and ConfigDiscountList, and converts them to and from JSON.
 * Type names are embedded in the JSON, so interface-typed members come back as their concrete
 * types. The two handler fields are kept out of JSON; PointSystemManager subscribes to
 * ConfigListChanged.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace RalnoRa.Entities
{
    public class PointSystemSettings:IConfig
    {
        JsonSerializerSettings settings = null;
        [JsonIgnoreAttribute]
        public EventHandler<EventArgs> ConfigListChanged;

        [JsonIgnoreAttribute]
        public EventHandler<EventArgs> ConfigDiscountListChanged;
        

        public PointSystemSettings()
        {
            settings = new JsonSerializerSettings();
            // Auto writes a $type entry only where an object's actual type differs from its
            // declared type, which lets each PointsConfig's IPointsCriteria come back as its
            // concrete class.
            settings.TypeNameHandling = TypeNameHandling.Auto;
            ConfigList = new List<PointsConfig>();
            ConfigDiscountList = new List<PointsConfigDiscount>();
        }

        ~PointSystemSettings()
        {
            ConfigListChanged = null;
            ConfigDiscountListChanged = null;
        }
        #region IConfig Members

        public string Id
        {
            get { return "PointSystemSettings"; }
        }

        public string SecondaryId
        {
            get { return ""; }
        }

        #endregion

        public List<PointsConfig> ConfigList { get; set; }

        public List<PointsConfigDiscount> ConfigDiscountList { get; set; }

        public string Serialize()
        {
            string res = "";
            if (this != null)
            {
                res = JsonConvert.SerializeObject(this, Formatting.None, settings);
                // Only RalnoRa followed by a quote is renamed, so an embedded name such as
                // RalnoRa.Entities.X, RalnoRa becomes RalnoRa.Entities.X, RalnoRa.NET while
                // namespace prefixes stay unchanged.
                res = res.Replace("RalnoRa\"", "RalnoRa.NET\"");
                return res;
            }
            return "";
        }

        public bool Deserialize(string objectString)
        {
            PointSystemSettings pss;
            try
            {
                // The reverse rename changes every occurrence of RalnoRa.NET, including any inside
                // stored text, before type names are resolved.
                objectString = objectString.Replace("RalnoRa.NET", "RalnoRa");
                pss = JsonConvert.DeserializeObject<PointSystemSettings>(objectString, settings);
            }
            catch (Exception)
            {

                return false;
            }
            // Only the two lists are copied into this instance, so the handler fields and their
            // subscribers stay attached; invalid JSON or a null result returns false and leaves
            // the current lists unchanged.
            if (pss != null)
            {
                this.ConfigList = pss.ConfigList;
                this.ConfigDiscountList = pss.ConfigDiscountList;
                return true;
                
            }
            return false;
        }
    }
}
