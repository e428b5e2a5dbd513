using System.Collections.Generic;

namespace RalnoRa.Entities
{
    public class UpdateMessage
    {
        public UpdateMessage()
        {
        }

        /// <summary>
        /// Stays null until assigned, since the empty constructor creates no dictionary; the same
        /// holds for Message.
        /// </summary>
        public Dictionary<string, string> Title { get; set; }

        public Dictionary<string, string> Message { get; set; }

        public string ApplicationVersion { get; set; }

        /// <summary>
        /// Defaults to false when never set.
        /// </summary>
        public bool CanCancelUpdate { get; set; }

        
    }
}
