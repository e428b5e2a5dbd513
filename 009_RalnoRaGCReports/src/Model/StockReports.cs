using System;
using System.Collections.Generic;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Reports.Model
{
    /// <summary>
    /// A report of an item's (or every item's: empty) stock records in a period; opened from the item's screen it keeps
    /// to that item (BindingObject). A record's quantity is signed by its stock flow (in 1, out 2).
    /// </summary>
    public abstract class ItemPeriodReportBase<TData> : PeriodReportBase<TData> where TData : new()
    {
        protected const string SignedQuantity = "CASE o.StockFlow WHEN 1 THEN o.Quantity WHEN 2 THEN -o.Quantity ELSE 0 END";

        protected readonly ReportParameter<string> ItemKeyId;

        protected ItemPeriodReportBase()
        {
            ItemKeyId = new ReportParameter<string> { Name = "ItemKeyId", Caption = Language.Translate(10312), Value = string.Empty, ParamHolder = "@itemKeyId" };
            ParameterGroups[0].Parameters.Add(ItemKeyId);
        }

        /// <summary>The item condition on a column.</summary>
        protected static string ItemIs(string column)
        {
            return "(@itemKeyId = '' OR " + column + " = @itemKeyId)";
        }

        public override void Refresh()
        {
            if (BindingObject?.GetType().GetProperty("KeyId")?.GetValue(BindingObject) is string key)
                ItemKeyId.Value = key;
            base.Refresh();
        }
    }

    /// <summary>A stock movement of an item: the document that moved it, the warehouse and the quantity in or out.</summary>
    public class ItemMovementData
    {
        [DisplayNameLocalized(13016)]
        [DateCellTemplate(true)]
        public DateTime Date { get; set; }

        [DisplayNameLocalized(10312)]
        public string ItemKeyId { get; set; }

        [DisplayNameLocalized(70)]
        public string ItemDescription { get; set; }

        public int WarehouseId { get; set; }

        [DisplayNameLocalized(5041)]
        public string DocTypeKeyId { get; set; }

        [DisplayNameLocalized(10449)]
        public int SerieId { get; set; }

        [DisplayNameLocalized(20064)]
        public int Number { get; set; }

        [DisplayNameLocalized(4256)]
        public string EntityDescription { get; set; }

        [DisplayNameLocalized(10302)]
        [QuantityCellTemplate]
        public decimal Quantity { get; set; }
    }

    /// <summary>The stock movements of the period (ItemStockOrders with their documents), an item's or all.</summary>
    [ClassTranslation(32183)]
    [ReportDataType(typeof(ItemMovementData))]
    public class ItemMovementReport : ItemPeriodReportBase<ItemMovementData>
    {
        public override string Name => Language.Translate(32183);

        protected virtual string OrderBy => "o.TaxPointDate, h.Id";

        public override ReportQuery GetQuery()
        {
            return new ReportQuery
            {
                Sql = "SELECT o.TaxPointDate AS Date, o.ItemKeyId, i.Description AS ItemDescription, o.WarehouseId, t.KeyId AS DocTypeKeyId, h.SerieId, h.Number, " +
                      "h.EntityDescription, " + SignedQuantity + " AS Quantity FROM ItemStockOrders o INNER JOIN DocumentsHeaders h ON h.Guid = o.DocumentGuid " +
                      "LEFT JOIN XConfigDocumentsTypes t ON t.Id = h.DocumentTypeId LEFT JOIN Items i ON i.KeyId = o.ItemKeyId " +
                      "WHERE DATE(o.TaxPointDate) BETWEEN @initialDate AND @finalDate AND " + ItemIs("o.ItemKeyId") + " ORDER BY " + OrderBy + ";",
                DataTableName = GetType().Name
            };
        }
    }

    /// <summary>The movements of every item, item by item.</summary>
    [ClassTranslation(40317)]
    public class ItemMovementGlobalReport : ItemMovementReport
    {
        public override string Name => Language.Translate(40317);

        protected override string OrderBy => "o.ItemKeyId, o.TaxPointDate, h.Id";
    }

    /// <summary>The documents an item went through (its traceability), with the documents each came from.</summary>
    [ClassTranslation(39629)]
    [ReportDataType(typeof(ItemMovementData))]
    public class ItemTraceabilityReport : ItemPeriodReportBase<ItemMovementData>
    {
        public override string Name => Language.Translate(39629);

        public override ReportQuery GetQuery()
        {
            return new ReportQuery
            {
                Sql = "SELECT b.CloseDate AS Date, b.ItemKeyId, b.ItemDescription, b.OriginWarehouse AS WarehouseId, t.KeyId AS DocTypeKeyId, h.SerieId, h.Number, " +
                      "h.EntityDescription, b.Quantity FROM DocumentsBodys b INNER JOIN DocumentsHeaders h ON h.Guid = b.DocumentGuid " +
                      "LEFT JOIN XConfigDocumentsTypes t ON t.Id = h.DocumentTypeId " +
                      "WHERE DATE(b.CloseDate) BETWEEN @initialDate AND @finalDate AND " + ItemIs("b.ItemKeyId") + " ORDER BY b.CloseDate, h.Id;",
                DataTableName = GetType().Name
            };
        }
    }

    /// <summary>A serial number (or batch) and the document that moved it.</summary>
    public class ItemSerialNumberData : ItemMovementData
    {
        public string Identifier1 { get; set; }

        public string Identifier2 { get; set; }

        public string Identifier3 { get; set; }
    }

    /// <summary>The documents each serial number of an item went through.</summary>
    [ClassTranslation(39624)]
    [ReportDataType(typeof(ItemSerialNumberData))]
    public class ItemSerialNumberTraceabilityReport : ItemPeriodReportBase<ItemSerialNumberData>
    {
        public override string Name => Language.Translate(39624);

        public override ReportQuery GetQuery()
        {
            return new ReportQuery
            {
                Sql = "SELECT h.CloseDate AS Date, s.ItemKeyId, i.Description AS ItemDescription, b.OriginWarehouse AS WarehouseId, t.KeyId AS DocTypeKeyId, h.SerieId, h.Number, " +
                      "h.EntityDescription, s.Identifier1, s.Identifier2, s.Identifier3, b.Quantity FROM ItemSerialNumberDetail d " +
                      "INNER JOIN ItemSerialNumber s ON s.Guid = d.SerialNumberGuid INNER JOIN DocumentsHeaders h ON h.Guid = d.DocumentGuid " +
                      "LEFT JOIN DocumentsBodys b ON b.Guid = d.DetailGuid LEFT JOIN XConfigDocumentsTypes t ON t.Id = h.DocumentTypeId LEFT JOIN Items i ON i.KeyId = s.ItemKeyId " +
                      "WHERE DATE(h.CloseDate) BETWEEN @initialDate AND @finalDate AND " + ItemIs("s.ItemKeyId") + " ORDER BY s.Identifier1, h.CloseDate;",
                DataTableName = GetType().Name
            };
        }
    }

    /// <summary>An item's stock in a warehouse.</summary>
    public class ItemStockData
    {
        [DisplayNameLocalized(10312)]
        public string ItemKeyId { get; set; }

        [DisplayNameLocalized(70)]
        public string ItemDescription { get; set; }

        public int WarehouseId { get; set; }

        public string Warehouse { get; set; }

        [QuantityCellTemplate]
        public decimal Quantity { get; set; }

        [AmountCellTemplate]
        public decimal AverageCostPrice { get; set; }

        [AmountCellTemplate]
        public decimal Value { get; set; }
    }

    /// <summary>The items' stock now in each warehouse (ItemStock) and its value at the average cost price.</summary>
    [ClassTranslation(30070)]
    [ReportDataType(typeof(ItemStockData))]
    public class CurrentStockReport : RowsReportBase<ItemStockData>
    {
        public override string Name => Language.Translate(30070);

        protected virtual string Quantity => "s.AvailableQuantity";

        protected virtual string Condition => "s.AvailableQuantity <> 0";

        public override ReportQuery GetQuery()
        {
            return new ReportQuery
            {
                Sql = "SELECT s.ItemKeyId, i.Description AS ItemDescription, s.WarehouseId, w.Description AS Warehouse, " + Quantity + " AS Quantity, s.AverageCostPrice, " +
                      Quantity + " * s.AverageCostPrice AS Value FROM ItemStock s INNER JOIN Items i ON i.KeyId = s.ItemKeyId LEFT JOIN XConfigWarehouses w ON w.id = s.WarehouseId " +
                      "WHERE " + Condition + " ORDER BY s.ItemKeyId, s.WarehouseId;",
                DataTableName = GetType().Name
            };
        }
    }

    /// <summary>The stock each item had in each warehouse at a date: its movements up to that day summed.</summary>
    [ClassTranslation(32129)]
    [ReportDataType(typeof(ItemStockData))]
    public class InventoryByWarehouseExistenceReport : RowsReportBase<ItemStockData>
    {
        private readonly ReportParameter<Date> _date;

        public InventoryByWarehouseExistenceReport()
        {
            _date = new ReportParameter<Date> { Name = "Date", Caption = Language.Translate(13016), Value = DateTime.Today, ParamHolder = "@date" };
            ParameterGroups.Add(new ReportParameterGroup(Language.Translate(13016)) { Parameters = new List<ReportParameter> { _date } });
        }

        public override string Name => Language.Translate(32129);

        /// <summary>The warehouse column grouped by (none: every warehouse together).</summary>
        protected virtual string Warehouse => "o.WarehouseId";

        public override ReportQuery GetQuery()
        {
            string warehouse = Warehouse ?? "0";
            return new ReportQuery
            {
                Sql = "SELECT o.ItemKeyId, MAX(i.Description) AS ItemDescription, " + warehouse + " AS WarehouseId, " +
                      "SUM(CASE o.StockFlow WHEN 1 THEN o.Quantity WHEN 2 THEN -o.Quantity ELSE 0 END) AS Quantity, MAX(i.AverageCostPrice) AS AverageCostPrice, " +
                      "SUM(CASE o.StockFlow WHEN 1 THEN o.Quantity WHEN 2 THEN -o.Quantity ELSE 0 END) * MAX(i.AverageCostPrice) AS Value " +
                      "FROM ItemStockOrders o INNER JOIN Items i ON i.KeyId = o.ItemKeyId WHERE DATE(o.TaxPointDate) <= @date " +
                      "GROUP BY o.ItemKeyId" + (Warehouse == null ? string.Empty : ", " + Warehouse) + " ORDER BY o.ItemKeyId;",
                DataTableName = GetType().Name
            };
        }
    }

    /// <summary>The stock each item had at a date in all the warehouses together.</summary>
    [ClassTranslation(32127)]
    public class InventoryGlobalExistenceReport : InventoryByWarehouseExistenceReport
    {
        public override string Name => Language.Translate(32127);

        protected override string Warehouse => null;
    }

    /// <summary>A batch of an item, its dates and its stock.</summary>
    public class ItemBatchData
    {
        [DisplayNameLocalized(10312)]
        public string ItemKeyId { get; set; }

        [DisplayNameLocalized(70)]
        public string ItemDescription { get; set; }

        public string KeyId { get; set; }

        [DateCellTemplate(false)]
        public DateTime ProductionDate { get; set; }

        [DateCellTemplate(false)]
        public DateTime ExpirationDate { get; set; }

        public int WarehouseId { get; set; }

        [QuantityCellTemplate]
        public decimal Quantity { get; set; }
    }

    /// <summary>The items' batches with their stock in each warehouse.</summary>
    [ClassTranslation(39628)]
    [ReportDataType(typeof(ItemBatchData))]
    public class ItemBatchReport : RowsReportBase<ItemBatchData>
    {
        public override string Name => Language.Translate(39628);

        protected virtual string Condition => "1 = 1";

        public override ReportQuery GetQuery()
        {
            return new ReportQuery
            {
                Sql = "SELECT b.ItemKeyId, i.Description AS ItemDescription, b.KeyId, b.ProductionDate, b.ExpirationDate, s.WarehouseId, s.AvailableQuantity AS Quantity " +
                      "FROM ItemBatch b INNER JOIN Items i ON i.KeyId = b.ItemKeyId LEFT JOIN ItemBatchStock s ON s.Guid = b.Guid WHERE " + Condition +
                      " ORDER BY b.ItemKeyId, b.ExpirationDate;",
                DataTableName = GetType().Name
            };
        }
    }

    /// <summary>A serial number of an item and how many are in stock.</summary>
    public class SerialNumberData
    {
        [DisplayNameLocalized(10312)]
        public string ItemKeyId { get; set; }

        [DisplayNameLocalized(70)]
        public string ItemDescription { get; set; }

        public string Identifier1 { get; set; }

        public string Identifier2 { get; set; }

        public string Identifier3 { get; set; }

        [QuantityCellTemplate]
        public decimal Count { get; set; }
    }

    /// <summary>The items' serial numbers and their stock.</summary>
    [ClassTranslation(39627)]
    [ReportDataType(typeof(SerialNumberData))]
    public class ItemSerialNumberReport : RowsReportBase<SerialNumberData>
    {
        public override string Name => Language.Translate(39627);

        protected virtual string Condition => "1 = 1";

        public override ReportQuery GetQuery()
        {
            return new ReportQuery
            {
                Sql = "SELECT s.ItemKeyId, i.Description AS ItemDescription, s.Identifier1, s.Identifier2, s.Identifier3, s.Count FROM ItemSerialNumber s " +
                      "INNER JOIN Items i ON i.KeyId = s.ItemKeyId WHERE " + Condition + " ORDER BY s.ItemKeyId, s.Identifier1;",
                DataTableName = GetType().Name
            };
        }
    }

    /// <summary>A change of an item's cost price made by a document line.</summary>
    public class ItemCostChangeData : ItemMovementData
    {
        [AmountCellTemplate]
        public decimal PreviousCostPrice { get; set; }

        [AmountCellTemplate]
        public decimal CurrentCostPrice { get; set; }
    }

    /// <summary>The cost price changes the purchase documents of the period made (ItemCostChanges).</summary>
    [ClassTranslation(45723)]
    [ReportDataType(typeof(ItemCostChangeData))]
    public class ItemCostChangesReport : ItemPeriodReportBase<ItemCostChangeData>
    {
        public override string Name => Language.Translate(45723);

        public override ReportQuery GetQuery()
        {
            return new ReportQuery
            {
                Sql = "SELECT h.CloseDate AS Date, b.ItemKeyId, b.ItemDescription, b.DestinationWarehouse AS WarehouseId, t.KeyId AS DocTypeKeyId, h.SerieId, h.Number, " +
                      "h.EntityDescription, b.Quantity, c.PreviousCostPrice, c.CurrentCostPrice FROM ItemCostChanges c INNER JOIN DocumentsBodys b ON b.Guid = c.DetailGuid " +
                      "INNER JOIN DocumentsHeaders h ON h.Guid = c.DocumentGuid LEFT JOIN XConfigDocumentsTypes t ON t.Id = h.DocumentTypeId " +
                      "WHERE DATE(h.CloseDate) BETWEEN @initialDate AND @finalDate AND " + ItemIs("b.ItemKeyId") + " ORDER BY h.CloseDate, h.Id;",
                DataTableName = GetType().Name
            };
        }
    }
}
