using System;

namespace RalnoRa.Entities
{
    public partial class DocumentIdentifier
    {
        public DateTime TaxPointDate { get; set; }

        public bool IsSuspended { get; set; }
    }
}
