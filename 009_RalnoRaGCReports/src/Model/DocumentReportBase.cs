using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Reports.Model
{
    /// <summary>
    /// A report of the documents of one kind (sales, purchases, stock, current account: the document type's
    /// DocumentType; NotDefined is every kind) closed in a period, read from the views the database keeps for the
    /// reports: AllDocumentsHeadersReportView (a document a row) and AllDocumentsDetailsReportView (a line a row, its
    /// quantity and amounts signed by the type's cashier flow), canceled documents left out. Opened from an item's or
    /// an entity's screen, the report is bound to it (BindingObject) and keeps to its lines.
    /// </summary>
    public abstract class DocumentReportBase<TData> : PeriodReportBase<TData> where TData : new()
    {
        /// <summary>The lines of the documents (v).</summary>
        protected const string DetailsView = "AllDocumentsDetailsReportView";

        /// <summary>The documents (v).</summary>
        protected const string HeadersView = "AllDocumentsHeadersReportView";

        private readonly ReportParameter<string> _boundKeyId;

        protected DocumentReportBase() : this(EDocumentType.Sales)
        {
        }

        protected DocumentReportBase(EDocumentType documentType)
        {
            DocumentType = documentType;
            _boundKeyId = new ReportParameter<string> { Name = "BoundKeyId", Value = string.Empty, ParamHolder = "@boundKeyId", IsVisible = false };
            ParameterGroups[0].Parameters.Add(_boundKeyId);
        }

        public EDocumentType DocumentType { get; }

        /// <summary>The column the key of the bound item or entity is compared with (ItemKeyId, EntityKeyId); none: not bound.</summary>
        protected virtual string BoundKeyColumn => null;

        /// <summary>The view read (DetailsView or HeadersView).</summary>
        protected virtual string Source => DetailsView;

        /// <summary>
        /// FROM the source (v) and joins, WHERE the document kind, the period (the close date's day), not canceled and
        /// the bound key, with condition added.
        /// </summary>
        protected string FromDocuments(string joins = "", string condition = null)
        {
            string where = " WHERE v.Deleted = 0 AND DATE(v.CloseDate) BETWEEN @initialDate AND @finalDate";
            if (DocumentType != EDocumentType.NotDefined)
                where += " AND v.DocTypeDocumentType = " + (int)DocumentType;
            if (BoundKeyColumn != null)
                where += " AND (@boundKeyId = '' OR v." + BoundKeyColumn + " = @boundKeyId)";
            if (!string.IsNullOrEmpty(condition))
                where += " AND " + condition;
            return " FROM " + Source + " v" + joins + where;
        }

        public override void Refresh()
        {
            _boundKeyId.Value = BindingObject?.GetType().GetProperty("KeyId")?.GetValue(BindingObject) as string ?? string.Empty;
            base.Refresh();
        }
    }

    /// <summary>A document as the issued documents reports list it.</summary>
    public class IssuedDocumentData
    {
        [DisplayNameLocalized(13016)]
        [DateCellTemplate(true)]
        public System.DateTime CloseDate { get; set; }

        [DisplayNameLocalized(5041)]
        public string DocTypeKeyId { get; set; }

        public string DocTypeDescription { get; set; }

        [DisplayNameLocalized(10449)]
        public int SerieId { get; set; }

        [DisplayNameLocalized(20064)]
        public int Number { get; set; }

        [DisplayNameLocalized(4255)]
        public string EntityKeyId { get; set; }

        [DisplayNameLocalized(4256)]
        public string EntityDescription { get; set; }

        [AmountCellTemplate]
        public decimal TotalNetAmount { get; set; }

        [AmountCellTemplate]
        public decimal TotalTaxAmount { get; set; }

        [DisplayNameLocalized(10202)]
        [AmountCellTemplate]
        public decimal Total { get; set; }

        [AmountCellTemplate]
        public decimal PaidAmount { get; set; }
    }

    /// <summary>A document line as the detail reports list it.</summary>
    public class DocumentDetailData
    {
        [DisplayNameLocalized(13016)]
        [DateCellTemplate(true)]
        public System.DateTime CloseDate { get; set; }

        [DisplayNameLocalized(5041)]
        public string DocTypeKeyId { get; set; }

        [DisplayNameLocalized(10449)]
        public int SerieId { get; set; }

        [DisplayNameLocalized(20064)]
        public int Number { get; set; }

        [DisplayNameLocalized(4255)]
        public string EntityKeyId { get; set; }

        [DisplayNameLocalized(4256)]
        public string EntityName { get; set; }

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

        [AmountCellTemplate]
        public decimal TotalNetAmount { get; set; }

        [AmountCellTemplate]
        public decimal TotalTaxAmount { get; set; }

        [DisplayNameLocalized(10202)]
        [AmountCellTemplate]
        public decimal Total { get; set; }
    }

    /// <summary>The documents' lines summed under one key (an entity, an item, a family, a salesman...).</summary>
    public class DocumentTotalData
    {
        public string KeyId { get; set; }

        public string Description { get; set; }

        [DisplayNameLocalized(10302)]
        [QuantityCellTemplate]
        public decimal Quantity { get; set; }

        [AmountCellTemplate]
        public decimal TotalNetAmount { get; set; }

        [AmountCellTemplate]
        public decimal TotalTaxAmount { get; set; }

        [DisplayNameLocalized(10202)]
        [AmountCellTemplate]
        public decimal Total { get; set; }
    }

    /// <summary>The totals of a key in one month of a year.</summary>
    public class DocumentTotalByMonthData : DocumentTotalData
    {
        public int Year { get; set; }

        public int Month { get; set; }
    }

    /// <summary>The totals of a key in one year.</summary>
    public class DocumentTotalByYearData : DocumentTotalData
    {
        public int Year { get; set; }
    }

    /// <summary>The totals of a key on one day.</summary>
    public class DocumentTotalByDayData : DocumentTotalData
    {
        [DisplayNameLocalized(13016)]
        [DateCellTemplate(false)]
        public System.DateTime Date { get; set; }
    }

    /// <summary>The totals of a key in one hour of the day.</summary>
    public class DocumentTotalByHourData : DocumentTotalData
    {
        [DisplayNameLocalized(10332)]
        public int Hour { get; set; }
    }

    /// <summary>
    /// The documents' lines of a period summed by a key (KeyColumn, with DescriptionColumn beside it) and, for the
    /// period kinds of TData, by year, month, day or hour. The key "" sums everything (the per-day reports).
    /// </summary>
    public abstract class DocumentTotalsReportBase<TData> : DocumentReportBase<TData> where TData : DocumentTotalData, new()
    {
        protected DocumentTotalsReportBase()
        {
        }

        protected DocumentTotalsReportBase(EDocumentType documentType) : base(documentType)
        {
        }

        /// <summary>The SQL of the key each total is of.</summary>
        protected abstract string KeyColumn { get; }

        /// <summary>The SQL of the key's description.</summary>
        protected virtual string DescriptionColumn => "''";

        protected virtual string Joins => string.Empty;

        protected virtual string Condition => null;

        /// <summary>The period columns of TData, as SQL that yields them.</summary>
        private string PeriodColumns
        {
            get
            {
                if (typeof(DocumentTotalByMonthData).IsAssignableFrom(typeof(TData)))
                    return "v.Year, v.Month";
                if (typeof(DocumentTotalByYearData).IsAssignableFrom(typeof(TData)))
                    return "v.Year";
                if (typeof(DocumentTotalByDayData).IsAssignableFrom(typeof(TData)))
                    return "v.Date";
                if (typeof(DocumentTotalByHourData).IsAssignableFrom(typeof(TData)))
                    return HourOf("v.CloseDate");
                return null;
            }
        }

        /// <summary>What is summed, as the view's columns.</summary>
        protected virtual string Sums => "SUM(v.Quantity) AS Quantity, SUM(v.TotalNetAmount) AS TotalNetAmount, SUM(v.TotalTaxAmount) AS TotalTaxAmount, SUM(v.Total) AS Total";

        public override ReportQuery GetQuery()
        {
            string period = PeriodColumns;
            string periodSelect = period == null ? string.Empty : (typeof(DocumentTotalByHourData).IsAssignableFrom(typeof(TData)) ? period + " AS Hour, " : period + ", ");
            string groups = KeyColumn + (period == null ? string.Empty : ", " + period);
            return new ReportQuery
            {
                Sql = "SELECT " + KeyColumn + " AS KeyId, MAX(" + DescriptionColumn + ") AS Description, " + periodSelect + Sums +
                      FromDocuments(Joins, Condition) + " GROUP BY " + groups + " ORDER BY " + (period == null ? groups : period + ", " + KeyColumn) + ";",
                DataTableName = GetType().Name
            };
        }
    }
}
