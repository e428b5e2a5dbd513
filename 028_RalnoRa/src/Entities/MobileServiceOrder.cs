/*
 * Plain data holder for a service order, with no logic. Dates are raw long values and Guid is a
 * string.
 */
using System;

namespace RalnoRa.Entities {
    public class MobileServiceOrder {

        public MobileServiceOrder() {
        }

        public string Guid { get; set; }
        public int Number { get; set; }
        public int SerieId { get; set; }
        public string Designation { get; set; }
        public string Status { get; set; }
        /// <summary>
        /// Like DeliveryForecast, stored as a raw long with no DateTime conversion here.
        /// </summary>
        public long CreationDate { get; set; }
        public int UserId { get; set; }
        public string EntityKeyId { get; set; }
        public int EquipmentId { get; set; }
        public string EquipmentDescription { get; set; }
        public bool FormatEquipment { get; set; }
        public bool BackupEquipment { get; set; }
        public int UserResponsibleId { get; set; }
        public string Priority { get; set; }
        public long DeliveryForecast { get; set; }
        public string BreakdownDescription { get; set; }
        public string TechnicalReport { get; set; }
        public string AdditionalObs { get; set; }
        public string AssistanceType { get; set; }
        /// <summary>
        /// A flag field only; nothing in this class acts on it.
        /// </summary>
        public bool Deleted { get; set; }
    }
}
