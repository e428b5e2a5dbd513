/*
 * Plain data holder for a service intervention, with no logic. Times are kept as raw long values,
 * and identifiers such as Guid and EntityKeyId are strings.
 */
using System;
using System.ComponentModel;

namespace RalnoRa.Entities {
    public class MobileIntervention {

        public MobileIntervention() {
        }

        public int Id { get; set; }
        /// <summary>
        /// Kept as a string, unlike the System.Guid type on MobileDocument.
        /// </summary>
        public string Guid { get; set; }
        public string ServiceOrderGuid { get; set; }
        public int ServiceOrderNumber { get; set; }
        public int ServiceOrderSerie { get; set; }
        public string Type { get; set; }
        public string Description { get; set; }
        public int UserId { get; set; }
        public int EquipmentId { get; set; }
        public string EntityKeyId { get; set; }
        /// <summary>
        /// These three times are raw long values with no DateTime helper properties.
        /// </summary>
        public long EstimatedConclusion { get; set; }
        public long OpeningTime { get; set; }
        public long ClosureTime { get; set; }
        /// <summary>
        /// Durations use decimal, not long.
        /// </summary>
        public decimal DiscountTime { get; set; }
        public decimal CommuteTime { get; set; }
        public string Problem { get; set; }
        public string Solution { get; set; }
        public bool Concluded { get; set; }
        public bool Urgent { get; set; }
        public bool External { get; set; }
        public string Status { get; set; }
    }
}
