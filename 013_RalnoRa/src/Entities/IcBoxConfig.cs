using System;
using Newtonsoft.Json;

namespace RalnoRa.Entities
{
    /// <summary>
    /// Settings of the IcBox caller-ID box of a terminal: its port and id, the line's reception
    /// level and mode, whether it is used and whether answering a call starts a new delivery order.
    /// Stored as JSON in Config under "IcBoxConfig", one per terminal (the terminal is the secondary
    /// id).
    /// </summary>
    public class IcBoxConfig : IConfig
    {
        [JsonIgnore]
        public int TerminalId { get; set; }
        public string SelectedPort { get; set; }
        public int InitialNumberIndexReader { get; set; }
        public string IcBoxId { get; set; }
        public int RXLevel { get; set; }
        public int RXMode { get; set; }
        public bool Active { get; set; }
        public bool OnAnswerStartNewOrder { get; set; }

        [JsonIgnore]
        public string Id { get { return "IcBoxConfig"; } }

        [JsonIgnore]
        public string SecondaryId { get { return TerminalId.ToString(); } }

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
