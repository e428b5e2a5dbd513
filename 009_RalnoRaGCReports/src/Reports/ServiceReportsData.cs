using System;

namespace RalnoRa.GC.Reports
{
    /// <summary>An equipment of the after-sales service as its report lists it.</summary>
    public class EquipmentData
    {
        public int Id { get; set; }
        public string Description { get; set; }
        public string Type { get; set; }
        public string Brand { get; set; }
        public string Model { get; set; }
        public string SerialNumber { get; set; }
        public string EntityKeyId { get; set; }
        public string EntityDescription { get; set; }
        public DateTime AcquisitionDate { get; set; }
        public DateTime WarrantyEnd { get; set; }
    }

    /// <summary>A customer's service contract as its report lists it.</summary>
    public class EntityContractData
    {
        public string ContractEntityKeyId { get; set; }
        public string ContractEntityName { get; set; }
        public string ContractGroup { get; set; }
        public string ContractType { get; set; }
        public decimal ContractValue { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public decimal TotalHours { get; set; }
        public decimal UsedHours { get; set; }
        public decimal AvailableHours { get; set; }
        public bool Canceled { get; set; }
    }
}
