using System.Collections.Generic;

namespace RalnoRa.Entities
{
    public partial class DocumentSelectionCriteria
    {
        /// <summary>
        /// Document types to select; when set it takes the place of TypeId.
        /// </summary>
        public List<int> DocumentIds { get; set; }
    }
}
