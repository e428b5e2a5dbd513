using System;
using Newtonsoft.Json;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    public class TerminalNetworkInfo : IConfig
    {
        public TerminalNetworkInfo()
        {
            LastUsedIP = "0.0.0.0";
        }

        public String Id
        {
            get { return "TerminalNetworkInfo"; }
        }

        public string SecondaryId
        {
            get { return IniFile.Terminal.ToString(); }
        }

        public string LastUsedIP { get; set; }
        
        /// <summary>
        /// Copies only LastUsedIP. It returns false and leaves this object unchanged when the text
        /// is not valid JSON or parses to null.
        /// </summary>
        public bool Deserialize(string objectString)
        {
            TerminalNetworkInfo tempTerminalNetworkInfo = null;
            try
            {
                tempTerminalNetworkInfo = JsonConvert.DeserializeObject<TerminalNetworkInfo>(objectString);
            }
            catch (Exception)
            {

                return false;
            }

            if (tempTerminalNetworkInfo != null)
            {
                this.LastUsedIP = tempTerminalNetworkInfo.LastUsedIP;
                return true;
            }
                
            return false;

        }

        /// <summary>
        /// The get-only Id and SecondaryId also appear in the JSON.
        /// </summary>
        public string Serialize()
        {
            if (this != null)
                return JsonConvert.SerializeObject(this);
            else
                return "";
            
            
        }
    }
}
