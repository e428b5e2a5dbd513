using System;
using System.Collections.Generic;
using System.Data;
using RalnoRa.Entities;

namespace RalnoRa.Data
{
    internal static partial class CommonDataAccess
    {
        #region Documents

        /// <summary>
        /// The header of the document of this type, series and number in the table, or null.
        /// </summary>
        public static DocumentHeaderBE DocumentHeaderSelect(ISqlDA db, int number, int serieId, int documentTypeId, string dataTable)
        {
            DataRow row = db.GetDataRow("select * from " + dataTable + " where DocumentTypeId = @p_documentTypeId and SerieId = @p_serieId and Number = @p_number;",
                new[] { P(db, "@p_documentTypeId", documentTypeId), P(db, "@p_serieId", serieId), P(db, "@p_number", number) });
            return row == null ? null : MySqlDA.GetFromDataRow(row);
        }

        /// <summary>
        /// Every header of the table, in id order.
        /// </summary>
        public static List<DocumentHeaderBE> GetAllDocumentHeader(ISqlDA db, string dataTable)
        {
            var headers = new List<DocumentHeaderBE>();
            foreach (DataRow row in db.GetDataTable("select * from " + dataTable + " order by Id;").Rows)
            {
                headers.Add(MySqlDA.GetFromDataRow(row));
            }
            return headers;
        }

        /// <summary>
        /// The last line of the item on the table (sale zone object), or null.
        /// </summary>
        public static DocumentBodyBE GetItemDocument(ISqlDA db, string dataTable, int table, string itemKeyId)
        {
            DataTable rows = db.GetDataTable("select * from " + dataTable + " where SaleZoneAreaObjectId = @p_table and ItemKeyId = @p_itemKeyId order by Id desc limit 1;",
                new[] { P(db, "@p_table", table), P(db, "@p_itemKeyId", itemKeyId) });
            return rows.Rows.Count == 0 ? null : DataRowMapper.Fill<DocumentBodyBE>(rows.Rows[0]);
        }

        /// <summary>
        /// The sort key of the last line of the table with the same user, bar, item, price and
        /// discount, so a new one groups with it; 0 when there is none.
        /// </summary>
        public static int GetItemSortkey(ISqlDA db, int tableNumber, int userId, int bar, string itemKeyId, decimal retailPrice, string discount, string tableName)
        {
            object value = db.ExecuteScalarCommand("select SortKey from " + tableName + @" where SaleZoneAreaObjectId = @p_table and CreationUserId = @p_userId and Bar = @p_bar
                and ItemKeyId = @p_itemKeyId and RetailPrice = @p_retailPrice and Discount = @p_discount order by Id desc limit 1;",
                new[] { P(db, "@p_table", tableNumber), P(db, "@p_userId", userId), P(db, "@p_bar", bar), P(db, "@p_itemKeyId", itemKeyId), P(db, "@p_retailPrice", retailPrice), P(db, "@p_discount", discount) });
            return value == null || value == DBNull.Value ? 0 : Convert.ToInt32(value);
        }

        /// <summary>
        /// The lines of the open tables made on the day, of the item groups listed in
        /// familiesFilter (group ids separated by commas; empty: every group), for the kitchen.
        /// </summary>
        public static List<DocumentBodyBE> GetKitchenWeightDocumentBody(ISqlDA db, DateTime currentDate, string familiesFilter)
        {
            var parameters = new List<IDbDataParameter> { P(db, "@p_from", currentDate.Date), P(db, "@p_to", currentDate.Date.AddDays(1)) };
            string where = "CreationDate >= @p_from and CreationDate < @p_to";
            if (!string.IsNullOrWhiteSpace(familiesFilter))
            {
                var groups = new List<string>();
                foreach (string group in familiesFilter.Split(','))
                {
                    groups.Add("@p_group" + groups.Count);
                    parameters.Add(P(db, groups[groups.Count - 1], Convert.ToInt32(group.Trim())));
                }
                where += " and ItemGroupId in (" + string.Join(", ", groups) + ")";
            }
            var lines = new List<DocumentBodyBE>();
            foreach (DataRow row in db.GetDataTable("select * from TmpDocumentsTables where " + where + " order by SaleZoneAreaObjectId, SortKey;", parameters.ToArray()).Rows)
            {
                lines.Add(DataRowMapper.Fill<DocumentBodyBE>(row));
            }
            return lines;
        }

        #endregion

        #region Sale zone objects

        /// <summary>
        /// The table (sale zone object) with this id, or null.
        /// </summary>
        public static SaleZoneAreaObjectBE SaleZoneAreaObjectSelect(ISqlDA db, int saleZoneAreaObjectId)
        {
            DataRow row = db.GetDataRow("select * from XConfigSaleZonesAreaObjects where Id = @p_id;", new[] { P(db, "@p_id", saleZoneAreaObjectId) });
            return row == null ? null : DataRowMapper.Fill<SaleZoneAreaObjectBE>(row);
        }

        /// <summary>
        /// With an unlimited number of tables: deletes the tables opened on the fly (no sale zone
        /// area) and frees the others.
        /// </summary>
        public static int SaleZoneAreaObjectDeleteOrClear(ISqlDA db)
        {
            return db.ExecuteCommand(@"delete from XConfigSaleZonesAreaObjects where SaleZoneAreaId is null or SaleZoneAreaId = 0;
                update XConfigSaleZonesAreaObjects set Status = 0, Total = 0, SubTotalReference = '', NumberPersons = 0, Discount = 0, InvoiceObs = '',
                    FreeTable = 0, CustomerKeyId = '0', CardSerieId = 0, InitialUser = 0;");
        }

        #endregion

        /// <summary>
        /// The closing stock of every item under stock control at endDate, in the warehouse
        /// (the stock export of the tax authority).
        /// </summary>
        public static List<RalnoRa.Entities.SAFT.Stock> GetAllItemsStock(ISqlDA db, DateTime endDate, int warehouseId)
        {
            var stockProvider = new ItemStockProvider(new DbUniversal(db));
            var list = new List<RalnoRa.Entities.SAFT.Stock>();
            foreach (DataRow row in db.GetDataTable("select KeyId, Description, Barcode from Items where StockControl = 1 order by KeyId;").Rows)
            {
                ItemStock stock = stockProvider.Get(row["KeyId"].ToString(), warehouseId, endDate);
                list.Add(new RalnoRa.Entities.SAFT.Stock
                {
                    ProductCode = row["KeyId"].ToString(),
                    ProductDescription = row["Description"].ToString(),
                    ProductNumberCode = row["Barcode"].ToString(),
                    ClosingStockQuantity = stock == null ? 0 : stock.AvailableQuantity
                });
            }
            return list;
        }

        public static int XConfigDocumentsPrintersInsert(ISqlDA db, XConfigDocumentsPrintersBE printer)
        {
            bool noDriver = string.IsNullOrEmpty(printer.PrinterDriver);
            return db.ExecuteCommand(@"insert into XConfigDocumentsPrinters (FunctionName, PrinterId, TerminalId, Report, SyncStamp, FunctionParameter, Driver, Port, DriverId, SaveDocuments)
                values (@p_functionName, @p_printerId, @p_terminalId, @p_report, @p_syncStamp, @p_functionParameter, @p_driver, @p_port, @p_driverId, @p_saveDocuments);",
                new[]
                {
                    P(db, "@p_functionName", printer.FunctionName), P(db, "@p_printerId", printer.PrinterId), P(db, "@p_terminalId", printer.TerminalId),
                    P(db, "@p_report", printer.Report), P(db, "@p_syncStamp", DateTime.Now), P(db, "@p_functionParameter", printer.FunctionParameter),
                    P(db, "@p_driver", noDriver ? null : printer.PrinterDriver), P(db, "@p_port", noDriver ? null : printer.PrinterPort ?? string.Empty),
                    P(db, "@p_driverId", noDriver ? (object)null : printer.PrinterDriverId),
                    P(db, "@p_saveDocuments", printer.SaveDocuments)
                });
        }

        /// <summary>
        /// Brings ItemStock back in line with the stock orders (all items: a document, an item or a
        /// day is covered by that).
        /// </summary>
        public static void ApplyStock(ISqlDA db)
        {
            new ItemStockProvider(new DbUniversal(db)).UpdateItemStockFromStockOrders();
        }
    }
}
