using System.Collections.Generic;

namespace RalnoRa.Entities
{
    public partial class ItemsExtraFieldsBE
    {
        /// <summary>
        /// Identifiers of the item in outside systems (online shops), by system.
        /// </summary>
        public Dictionary<string, string> ExternalReferences { get; set; }
    }
}
