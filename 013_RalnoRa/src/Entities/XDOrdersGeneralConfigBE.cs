using System;
using Newtonsoft.Json;

namespace RalnoRa.Entities
{
    /// <summary>
    /// The colours of the waiters' handhelds (XD Orders), sent to them with the server settings.
    /// Stored as JSON in Config under "XDOrdersGeneralConfig".
    /// </summary>
    public class XDOrdersGeneralConfigBE : IConfig
    {
        public string BackgroundColor1 { get; set; } = "#203A43";
        public string BackgroundColor2 { get; set; } = "#2C5364";
        public string BackgroundColor3 { get; set; } = "#325F73";
        public string BackgroundColor4 { get; set; } = "#000000";
        public string BackgroundColor5 { get; set; } = "#325F73";

        [JsonIgnore]
        public string Id { get { return "XDOrdersGeneralConfig"; } }

        [JsonIgnore]
        public string SecondaryId { get { return string.Empty; } }

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        public bool Deserialize(string objectString)
        {
            try
            {
                JsonConvert.PopulateObject(objectString, this);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// The kitchen display (XD KD): which item name it shows, whether a finished order is told to
    /// the waiter and its receipt printed. Stored as JSON in Config under "XDKDGeneralConfig".
    /// </summary>
    public class XDKDGeneralConfigBE : IConfig
    {
        /// <summary>The item name shown: 0 the description, else the short name of that number.</summary>
        public int PropertyToUse { get; set; }
        public bool SendMessageToUser { get; set; }
        public bool PrintCompletedReceipt { get; set; }

        [JsonIgnore]
        public string Id { get { return "XDKDGeneralConfig"; } }

        [JsonIgnore]
        public string SecondaryId { get { return string.Empty; } }

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        public bool Deserialize(string objectString)
        {
            try
            {
                JsonConvert.PopulateObject(objectString, this);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
