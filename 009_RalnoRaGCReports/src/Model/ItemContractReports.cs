using System;
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Reports.Model
{
    /// <summary>A contract item sold to a customer (ItemContractRecord) with what is used of it and its document.</summary>
    [ClassTranslation(37515)]
    public class ItemContractSalesData
    {
        [DisplayNameLocalized(13016)]
        [DateCellTemplate]
        public DateTime RecordDate { get; set; }

        [DisplayNameLocalized(4255)]
        public string EntityKeyId { get; set; }

        [DisplayNameLocalized(4256)]
        public string EntityName { get; set; }

        [DisplayNameLocalized(5041)]
        public string DocumentType { get; set; }

        [DisplayNameLocalized(10449)]
        public int SerieId { get; set; }

        [DisplayNameLocalized(20064)]
        public int Number { get; set; }

        [DisplayNameLocalized(10312)]
        public string ItemKeyId { get; set; }

        [DisplayNameLocalized(70)]
        public string ItemDescription { get; set; }

        [DisplayNameLocalized(10302)]
        [QuantityCellTemplate]
        public decimal Quantity { get; set; }

        [DateCellTemplate]
        public DateTime? ExpirationDate { get; set; }

        [AmountCellTemplate]
        public decimal MaxValue { get; set; }

        [DisplayNameLocalized(10202)]
        [AmountCellTemplate]
        public decimal TotalValue { get; set; }

        public bool FullyCharged { get; set; }

        public bool Credited { get; set; }

        public bool Active { get; set; }
    }

    /// <summary>
    /// The contract items sold in a period (by the date of their record), to one customer or to all (empty key).
    /// </summary>
    public abstract class ItemContractReportBase<TData> : PeriodReportBase<TData> where TData : new()
    {
        private readonly ReportParameterLookup<string, Entity> _customer;

        protected ItemContractReportBase()
        {
            _customer = new ReportParameterLookup<string, Entity> { Name = "Customer", Caption = Language.Translate((int)CoreTranslationTable.Common_Customer), Value = string.Empty, ParamHolder = "@entityKeyId", Dynamic = false };
            ParameterGroups.Add(new ReportParameterGroup(Language.Translate((int)CoreTranslationTable.Common_Customer)) { Parameters = new List<ReportParameter> { _customer } });
        }

        /// <summary>
        /// The records of the period and customer (r), their customer (e), item (i) and document (h, its type t);
        /// joins is put before the conditions.
        /// </summary>
        protected string FromRecords(string joins = "")
        {
            return " FROM ItemContractRecord r LEFT JOIN Entities e ON e.KeyId = r.EntityKeyId LEFT JOIN Items i ON i.KeyId = r.ItemKeyId" +
                   " LEFT JOIN DocumentsHeaders h ON h.Guid = r.DocumentGuid LEFT JOIN XConfigDocumentsTypes t ON t.Id = h.DocumentTypeId" + joins +
                   " WHERE DATE(r.RecordDate) BETWEEN @initialDate AND @finalDate" +
                   (string.IsNullOrEmpty(_customer.Value) ? string.Empty : " AND r.EntityKeyId = @entityKeyId");
        }
    }

    /// <summary>The contract items sold in a period, by customer, with the value used of each.</summary>
    [ClassTranslation(37515)]
    [ReportDataType(typeof(ItemContractSalesData))]
    public class ItemContractSalesReport : ItemContractReportBase<ItemContractSalesData>
    {
        public override string Name => Language.Translate(37515);

        public override ReportQuery GetQuery()
        {
            return new ReportQuery
            {
                Sql = "SELECT r.RecordDate, r.EntityKeyId, e.Name AS EntityName, t.KeyId AS DocumentType, h.SerieId, h.Number, r.ItemKeyId, i.Description AS ItemDescription, " +
                      "r.Quantity, r.ExpirationDate, r.`MaxValue`, r.TotalValue, r.FullyCharged, r.Credited, r.Active" + FromRecords() +
                      " ORDER BY r.EntityKeyId, r.RecordDate;",
                DataTableName = "ItemContractSales"
            };
        }
    }

    /// <summary>A line of a sold contract: a component the customer may take, its limits and what is used.</summary>
    [ClassTranslation(40020)]
    public class ItemContractDetailSalesData : ItemContractSalesData
    {
        public ItemContractDetailType DetailType { get; set; }

        public string ComponentKeyId { get; set; }

        public string ComponentDescription { get; set; }

        [QuantityCellTemplate]
        public decimal MaxQuantity { get; set; }

        [QuantityCellTemplate]
        public decimal TotalQuantity { get; set; }
    }

    /// <summary>The lines of the contract items sold in a period, with the quantity and value used of each.</summary>
    [ClassTranslation(40020)]
    [ReportDataType(typeof(ItemContractDetailSalesData))]
    public class ItemContractDetailSalesReport : ItemContractReportBase<ItemContractDetailSalesData>
    {
        public override string Name => Language.Translate(40020);

        public override ReportQuery GetQuery()
        {
            return new ReportQuery
            {
                Sql = "SELECT r.RecordDate, r.EntityKeyId, e.Name AS EntityName, t.KeyId AS DocumentType, h.SerieId, h.Number, r.ItemKeyId, i.Description AS ItemDescription, " +
                      "r.Quantity, r.ExpirationDate, r.Active, d.DetailType, d.ComponentKeyId, c.Description AS ComponentDescription, d.MaxQuantity, d.TotalQuantity, d.`MaxValue`, d.TotalValue" +
                      FromRecords(" INNER JOIN ItemContractDetailRecord d ON d.RecordGuid = r.Guid LEFT JOIN Items c ON c.KeyId = d.ComponentKeyId") +
                      " ORDER BY r.EntityKeyId, r.RecordDate, d.ComponentKeyId;",
                DataTableName = "ItemContractDetailSales"
            };
        }
    }
}
