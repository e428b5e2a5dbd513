/*
 * Holds blind-close settings and moves them to and from JSON: Serialize writes the public
 * properties, while Deserialize parses a string and copies the parsed values onto this same
 * instance, returning false instead of throwing when parsing fails or yields null. HasConfigToSave
 * reports whether any setting differs from its default.
 */
using Newtonsoft.Json;

namespace RalnoRa.Entities
{
    public class BlindCloseConfig: IConfig
    {
        public string Id
        {
            get { return "BlindCloseConfig"; }
        }
        public string SecondaryId { get; set; }

        #region Special delegates

        public bool Deserialize(string objectString)
        {
            try
            {
                var config = JsonConvert.DeserializeObject<BlindCloseConfig>(objectString);
                if (config == null)
                {
                    return false;
                }
                // Only these five values are taken over; SecondaryId keeps its current value.
                this.Active = config.Active;
                this.TriesLimit = config.TriesLimit;
                this.TriesCount = config.TriesCount;
                this.Margin = config.Margin;
                this.ShouldBlockCashier = config.ShouldBlockCashier;
                return true;
            }
            catch
            {
                return false;
            }
        }

        #endregion

        #region Un-often-used delegates

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        #endregion

        public bool Active { get; set; }
        public int TriesLimit { get; set; }
        public int TriesCount { get; set; }
        public decimal Margin { get; set; }
        public bool ShouldBlockCashier { get; set; }

        /// <summary>
        /// TriesCount is not checked, so a config whose only nonzero value is the count reports
        /// nothing to save.
        /// </summary>
        public bool HasConfigToSave()
        {
            return this.Active ||
                   this.TriesLimit != 0 ||
                   this.Margin != 0 ||
                   this.ShouldBlockCashier;
        }
    }
}
