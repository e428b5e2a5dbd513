using System.Linq;

namespace RalnoRa.Entities
{
    /// <summary>
    /// A purchase document as the cost distribution wizard shows it: its lines and the extra cost
    /// (shipment and other purchase costs) the document takes of the total distributed, which its
    /// lines then share. Until set, the extra cost is what its lines carry.
    /// </summary>
    public class DistributeCostsDocument : SalesDocument
    {
        private decimal? _extraCost;

        public decimal ExtraCost
        {
            get => _extraCost ?? (Details?.Sum(x => x.ExtraCost) ?? 0);
            set => _extraCost = value;
        }
    }
}
