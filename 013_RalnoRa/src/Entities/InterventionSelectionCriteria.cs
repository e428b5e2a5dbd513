/*
 * Selection criteria whose members are all nullable, so any of them can be left without a value.
 */
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    public class InterventionSelectionCriteria
    {
        public int? InitialUserId { get; set; }

        public int? FinalUserId { get; set; }

        public bool? External { get; set; }

        public bool? Concluded { get; set; }
    }
}
