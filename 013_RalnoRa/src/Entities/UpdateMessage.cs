/*
 * Data holder for an update notice: title and message texts keyed by string, an application
 * version, and whether the update may be cancelled.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace RalnoRa.Entities
{
    public class UpdateMessage
    {
        public Dictionary<string,string> Title { get; set; }
        public Dictionary<string, string> Message { get; set; }
        public string ApplicationVersion { get; set; }
        public bool CanCancelUpdate { get; set; }

        public UpdateMessage() { }
    }
    
}
