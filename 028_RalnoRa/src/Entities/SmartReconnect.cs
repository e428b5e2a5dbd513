/*
 * Holds a single Token string that any caller can set.
 */
using RalnoRa.Utils;
using RalnoRa.Business;

namespace RalnoRa.Entities
{
    public class SmartReconnect
    {
        public SmartReconnect()
        {
            
        }

        public string Token { get; set; }
    }
}
