using System;
using System.Collections.Generic;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Reports.Model
{
    /// <summary>
    /// The documents issued in a period for the orders of the online platforms (delivery platforms and the online
    /// shop): the orders the POS keeps in DeliveryStatus with the platform they came from (Type, else the extender
    /// that handled them), joined to their document by HeaderGuid; one platform or all (empty).
    /// </summary>
    public abstract class OnlinePlatformReportBase<TData> : PeriodReportBase<TData> where TData : new()
    {
        protected const string Platform = "COALESCE(NULLIF(d.Type, ''), d.ExtenderType)";
        private readonly ReportParameter<string> _platform;

        protected OnlinePlatformReportBase()
        {
            _platform = new ReportParameter<string> { Name = "Platform", Caption = Language.Translate(42192), Value = string.Empty, ParamHolder = "@platform" };
            ParameterGroups.Add(new ReportParameterGroup(Language.Translate(42192)) { Parameters = new List<ReportParameter> { _platform } });
        }

        /// <summary>
        /// The platforms' orders and their documents (h, its type t), the period and platform applied; joins is put
        /// before the conditions.
        /// </summary>
        protected string FromIssuedDocuments(string joins = "")
        {
            return " FROM DeliveryStatus d INNER JOIN DocumentsHeaders h ON h.Guid = d.HeaderGuid" +
            " LEFT JOIN XConfigDocumentsTypes t ON t.Id = h.DocumentTypeId" + joins +
            " WHERE COALESCE(NULLIF(d.Type, ''), NULLIF(d.ExtenderType, '')) IS NOT NULL" +
            " AND DATE(h.CreationDate) BETWEEN @initialDate AND @finalDate" +
            (string.IsNullOrEmpty(_platform.Value) ? string.Empty : " AND " + Platform + " = @platform");
        }
    }

    /// <summary>A document issued for a platform's order.</summary>
    [ClassTranslation(42190)]
    public class OnlinePlatformIssuedDocumentData
    {
        [DisplayNameLocalized(42192)]
        public string Platform { get; set; }

        public string ExternalOrderId { get; set; }

        [DisplayNameLocalized(13016)]
        [DateCellTemplate(true)]
        public DateTime CreationDate { get; set; }

        [DisplayNameLocalized(5041)]
        public string DocumentType { get; set; }

        [DisplayNameLocalized(10449)]
        public int SerieId { get; set; }

        [DisplayNameLocalized(20064)]
        public int Number { get; set; }

        [DisplayNameLocalized(4255)]
        public string EntityKeyId { get; set; }

        [DisplayNameLocalized(4256)]
        public string EntityDescription { get; set; }

        [DisplayNameLocalized(10202)]
        [AmountCellTemplate]
        public decimal Total { get; set; }
    }

    /// <summary>The documents issued for the platforms' orders in a period, in the order they were made.</summary>
    [ClassTranslation(42190)]
    [ReportDataType(typeof(OnlinePlatformIssuedDocumentData))]
    public class OnlinePlatformIssuedDocumentsReport : OnlinePlatformReportBase<OnlinePlatformIssuedDocumentData>
    {
        public override string Name => Language.Translate(42190);

        public override ReportQuery GetQuery()
        {
            return new ReportQuery
            {
                Sql = "SELECT " + Platform + " AS Platform, d.ExternalOrderId, h.CreationDate, t.KeyId AS DocumentType, h.SerieId, h.Number, " +
                      "h.EntityKeyId, h.EntityDescription, h.Total" + FromIssuedDocuments() + " ORDER BY h.CreationDate, h.Id;",
                DataTableName = "OnlinePlatformIssuedDocuments"
            };
        }
    }

    /// <summary>A line of a document issued for a platform's order.</summary>
    [ClassTranslation(42191)]
    public class OnlinePlatformIssuedDocumentDetailData : OnlinePlatformIssuedDocumentData
    {
        [DisplayNameLocalized(10312)]
        public string ItemKeyId { get; set; }

        [DisplayNameLocalized(70)]
        public string ItemDescription { get; set; }

        [DisplayNameLocalized(10302)]
        [QuantityCellTemplate]
        public decimal Quantity { get; set; }

        [DisplayNameLocalized(10303)]
        [AmountCellTemplate]
        public decimal RetailPrice { get; set; }
    }

    /// <summary>The lines of the documents issued for the platforms' orders in a period; Total is the line's.</summary>
    [ClassTranslation(42191)]
    [ReportDataType(typeof(OnlinePlatformIssuedDocumentDetailData))]
    public class OnlinePlatformIssuedDocumentsDetailsReport : OnlinePlatformReportBase<OnlinePlatformIssuedDocumentDetailData>
    {
        public override string Name => Language.Translate(42191);

        public override ReportQuery GetQuery()
        {
            return new ReportQuery
            {
                Sql = "SELECT " + Platform + " AS Platform, d.ExternalOrderId, h.CreationDate, t.KeyId AS DocumentType, h.SerieId, h.Number, " +
                      "h.EntityKeyId, h.EntityDescription, b.ItemKeyId, b.ItemDescription, b.Quantity, b.RetailPrice, b.Total" +
                      FromIssuedDocuments(" INNER JOIN DocumentsBodys b ON b.DocumentGuid = h.Guid") +
                      " ORDER BY h.CreationDate, h.Id, b.Id;",
                DataTableName = "OnlinePlatformIssuedDocumentsDetails"
            };
        }
    }

    /// <summary>The documents of a platform and their total.</summary>
    [ClassTranslation(42192)]
    public class OnlinePlatformTotalData
    {
        [DisplayNameLocalized(42192)]
        public string Platform { get; set; }

        [QuantityCellTemplate(DecimalPlaces = 0)]
        public int Documents { get; set; }

        [DisplayNameLocalized(10202)]
        [AmountCellTemplate]
        public decimal Total { get; set; }
    }

    /// <summary>The documents of a platform made in one hour of the day and their total.</summary>
    [ClassTranslation(42193)]
    public class OnlinePlatformSalesByTimeData : OnlinePlatformTotalData
    {
        [DisplayNameLocalized(10332)]
        public int Hour { get; set; }
    }

    /// <summary>The documents issued for each platform's orders in a period, by the hour of the day they were made.</summary>
    [ClassTranslation(42193)]
    [ReportDataType(typeof(OnlinePlatformSalesByTimeData))]
    public class OnlinePlatformSalesByTimeReport : OnlinePlatformReportBase<OnlinePlatformSalesByTimeData>
    {
        public override string Name => Language.Translate(42193);

        public override ReportQuery GetQuery()
        {
            string hour = HourOf("h.CreationDate");
            return new ReportQuery
            {
                Sql = "SELECT " + Platform + " AS Platform, " + hour + " AS Hour, COUNT(*) AS Documents, SUM(h.Total) AS Total" + FromIssuedDocuments() +
                      " GROUP BY " + Platform + ", " + hour + " ORDER BY Platform, Hour;",
                DataTableName = "OnlinePlatformSalesByTime"
            };
        }
    }
}
