using System;
using Newtonsoft.Json;

namespace RalnoRa.Entities
{
    /// <summary>
    /// The CashDro cash machine exchanges files with the program: requests are written to one
    /// folder and its responses read from another. Stored as JSON in Config under "CashDroConfig".
    /// </summary>
    public class CashDroConfig : IConfig
    {
        public bool Active { get; set; }
        public string CashDroRequestsFolder { get; set; } = string.Empty;
        public string CashDroResponsesFolder { get; set; } = string.Empty;

        public string Id { get { return "CashDroConfig"; } }

        public string SecondaryId { get { return ""; } }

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
