using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.GC.Reports.Model;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Reports
{
    /// <summary>One item of an inventory (or loss) document against the stock it found.</summary>
    public class StockDeviationData
    {
        public string ItemKeyId { get; set; }
        public string Description { get; set; }
        public int WarehouseId { get; set; }
        /// <summary>The quantity on the document (counted, or lost).</summary>
        public decimal DocumentQuantity { get; set; }
        /// <summary>The stock of the item in the warehouse at the document's date.</summary>
        public decimal StockQuantity { get; set; }
        /// <summary>DocumentQuantity less StockQuantity.</summary>
        public decimal Deviation { get; set; }
        public decimal AverageCostPrice { get; set; }
        /// <summary>The deviation valued at the average cost.</summary>
        public decimal DeviationValue { get; set; }
    }

    /// <summary>
    /// The deviation an inventory (or loss) document being edited makes: for each item and
    /// warehouse, the quantity on the document against the stock at the document's date, and the
    /// difference valued at the average cost. Made from the document's lines (nothing is queried
    /// but the stock).
    /// </summary>
    [ReportDataType(typeof(StockDeviationData))]
    public class StockDeviationReport : ReportBase
    {
        private readonly SalesDocumentDetailManager _detailManager;
        private readonly StockDocument _document;
        private List<StockDeviationData> _values = new List<StockDeviationData>();

        public StockDeviationReport(SalesDocumentDetailManager detailManager, StockDocument document)
        {
            _detailManager = detailManager;
            _document = document;
            Refresh();
        }

        public override string Name => Language.Translate("StockDeviationReport");

        public override string Title => _document == null ? Name : Name + " - " + _document.DocumentIdentifier;

        public override IList Values => _values;

        public override Type ValuesType => typeof(StockDeviationData);

        /// <summary>Reads the document's lines and the stock again.</summary>
        public override void Refresh()
        {
            _values = Build();
        }

        private List<StockDeviationData> Build()
        {
            var result = new List<StockDeviationData>();
            if (_document?.Details == null)
                return result;

            var provider = new ItemStockProvider();
            DateTime date = _document.CreateDate == DateTime.MinValue ? DateTime.Now : _document.CreateDate;
            foreach (var group in _document.Details
                .Where(x => !string.IsNullOrEmpty(x.ItemKeyId) && x.State != DetailStateType.Removed)
                .GroupBy(x => new { Key = x.ItemKeyId.ToUpperInvariant(), x.OriginWarehouse }))
            {
                SalesDocumentDetail first = group.First();
                ItemStock stock = null;
                try
                {
                    stock = provider.Get(first.ItemKeyId, first.OriginWarehouse, date);
                }
                catch (Exception ex)
                {
                    RalnoRa.Utils.Log.Write(ex);
                }

                var line = new StockDeviationData
                {
                    ItemKeyId = first.ItemKeyId,
                    Description = first.Description,
                    WarehouseId = first.OriginWarehouse,
                    DocumentQuantity = group.Sum(x => x.Quantity),
                    StockQuantity = stock?.AvailableQuantity ?? first.CurrentStock?.AvailableQuantity ?? 0m,
                    AverageCostPrice = stock?.AverageCostPrice ?? first.AverageCostPrice
                };
                line.Deviation = line.DocumentQuantity - line.StockQuantity;
                line.DeviationValue = Math.Round(line.Deviation * line.AverageCostPrice, 2);
                result.Add(line);
            }
            return result;
        }

        /// <summary>The report is made from the document: there is no query.</summary>
        public override ReportQuery GetQuery()
        {
            return null;
        }

        public override IList GetValuesFromDataTable(DataTable data)
        {
            return _values;
        }

        public override void SetValues(IList values)
        {
            _values = values as List<StockDeviationData> ?? values?.Cast<StockDeviationData>().ToList() ?? new List<StockDeviationData>();
        }
    }
}
