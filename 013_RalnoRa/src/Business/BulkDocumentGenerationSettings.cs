/*
 * Plain property bag with no logic, carrying the document type, series, entity key, dates,
 * salesman, warehouse, payment, address, discount flag and item lines needed for bulk document
 * generation. Properties keep their type defaults until set, so ItemDetails is null until
 * assigned.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Entities;

namespace RalnoRa.Business
{
    public class BulkDocumentGenerationSettings
    {
        public int DocumentTypeId { get; set; }
        public int SerieId { get; set; }
        public DateTime CreationDate { get; set; }
        public string EntityKeyId { get; set; }
        public int SalesmanId { get; set; }
        public int WarehouseId { get; set; }
        public DateTime ShipmentDate { get; set; }
        public DateTime TaxPointDate { get; set; }
        public int PaymentModeId { get; set; }
        public int PaymentTypeId { get; set; }
        public List<ItemDetailImport> ItemDetails { get; set; }
        public bool IgnoreEntityDiscount { get; set; }
        public string ExtraReference { get; set; }
        public int AddressId { get; set; }
        public int UnloadAddressId { get; set; }
    }
}
