/*
 * Builds and runs stock queries over the itemstockorders movement table, where rows with StockFlow
 * 2 count as negative quantities. One static method produces the MySQL text for an inventory check
 * list: signed quantities summed per item up to the end of a given day. GetBodiesStockMovements
 * reads one item's movements in the terminal's default warehouse, newest first, then fills running
 * balances in memory from the oldest row upward. A static predicate decides from the stock flow
 * and document type whether available quantity is calculated by tax point date.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using MySqlConnector;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data {

    public partial class ItemStockProvider {

		#region - Variables -

        /// <summary>
        /// Table and column names for the ItemStock table, kept as constants so the SQL text uses
        /// the same spelling.
        /// </summary>
        private static readonly string _tableName = "ItemStock";
        private static readonly string c_ItemKeyId = "ItemKeyId";
        private static readonly string c_WarehouseId = "WarehouseId";
        private static readonly string c_AvailableQuantity = "AvailableQuantity";
        private static readonly string c_CustomerOrderQuantity = "CustomerOrderQuantity";
        private static readonly string c_CustomerConsignmentQuantity = "CustomerConsignmentQuantity";
        private static readonly string c_SupplierOrderQuantity = "SupplierOrderQuantity";
        private static readonly string c_SupplierConsignmentQuantity = "SupplierConsignmentQuantity";
        private static readonly string c_LastEntrance = "LastEntrance";
        private static readonly string c_LastExit = "LastExit";
        private static readonly string c_LastCostPrice = "LastCostPrice";
        private static readonly string c_AverageCostPrice = "AverageCostPrice";
        private static readonly string c_MinimumQuantity = "MinimumQuantity";
        private static readonly string c_RestockQuantity = "RestockQuantity";

        private static readonly string c_WarehouseLocation = "WarehouseLocation";

        private static readonly string c_TotalQuantity = "TotalQuantity";
        private static readonly string c_AttributeCode = "attributecode";

        private static readonly string xconfigwarehouses = "xconfigwarehouses";
        private static readonly string c_Id = "Id";

        #endregion


        #region - Objects -

        /// <summary>
        /// Event arguments that carry a progress position as a current value and a maximum value.
        /// </summary>
        public class ProgressInfoEvent : EventArgs {
            public int CurrentValue { get; set; }
            public int MaxValue { get; set; }
        }
        #endregion

        /// <summary>
        /// The day of endDate is formatted as yyyy-MM-dd and paired with 23:59:59, so movements
        /// dated on endDate itself are included. Each item's quantity is the sum of its signed
        /// movements. For example, a receipt of 10 and a StockFlow 2 movement of 3 give 10 - 3 + 0
        /// = 7. Count is always 0, and CheckDate is the end of that day.
        /// </summary>
        private static string GetInventoryCheckListMySqlText(DateTime endDate, int warehouseId) {
            string text = @"
					select
						groupid,
						productcategory,
						itemkeyid,
						description,
						barcode,
						unitofmeasure,
						purchasenetprice,
						sum(quantity) as quantity,
						0 as Count,
						discontinued,
						cast('" + endDate.ToString("yyyy-MM-dd") +@"  23:59:59' as datetime) as CheckDate
						from (
								select
									items.GroupId as GroupId,
									items.StockType as ProductCategory,
									items.KeyId as ItemKeyId,
									items.Description as Description,
									items.Barcode as Barcode,
									units.ShortName as UnitOfMeasure,
									items.PurchaseNetPrice as PurchaseNetPrice,
									case when od.StockFlow = 2 then
										-1 * od.Quantity
									else
										od.Quantity
									end as Quantity,
									ifnull(items.discontinued,0) as Discontinued
									from itemstockorders od
									inner join items on
										od.itemkeyid = items.keyid
									left join xconfigitemsunits units on
										items.unitofsale = units.id
									where
                                        items.ItemType in (0,1,2,11,18) and   
										items.StockControl = 1 and
										od.TaxPointDate <= cast('" + endDate.ToString("yyyy-MM-dd") + @"  23:59:59' as datetime) ";

            // Any nonzero warehouseId narrows only the movement branch to the warehouse passed in.
            // The zero-quantity branch below is never
            // filtered by warehouse.
            if (warehouseId != 0) {
                text += @" and warehouseid = " + warehouseId.ToString();
            }
            // The second branch adds one zero-quantity row for every stock-controlled item of the
            // listed types. After grouping by itemkeyid, items with no movements still appear with
            // quantity 0, and items that have movements keep the same sum. Results are ordered by
            // group, then by the key cast to a number, then by the key as text.
            text += @" union all
								select
									items.GroupId as GroupId,
									items.StockType as ProductCategory,
									items.KeyId as ItemKeyId,
									items.Description as Description,
									items.Barcode as Barcode,
									units.ShortName as UnitOfMeasure,
									items.PurchaseNetPrice as PurchaseNetPrice,
									0 Quantity,
									ifnull(items.discontinued,0) as Discontinued
									from items 
									left join xconfigitemsunits units on
										items.unitofsale = units.id
									where
										items.ItemType in (0,1,2,11,18) and
										items.StockControl = 1
							)tabx	
						group by
							itemkeyid
						order by
							groupid,
							ifnull(cast(ItemKeyId AS signed), 9999999999),itemKeyId;";
            return text;
        }

        /// <summary>
        /// Returns the stock movements of an item in the terminal's default warehouse, with running totals
        /// </summary>
        /// <remarks>Use with caution. May need pagination.</remarks>
        public List<DocumentBodyBE> GetBodiesStockMovements(string itemKeyId) {
            // Both SQL variants use the same two parameter names. The warehouse always comes from
            // the terminal configuration, not from the caller.
            IDbDataParameter[] parameters = new IDbDataParameter[2];

            parameters[0] = _currentDb.CreateParameter("@p_itemKeyId", itemKeyId);
            parameters[1] = _currentDb.CreateParameter("@p_warehouseid", IniFile.TerminalConfiguration.DefaultWarehouseId);

            decimal total = 0;
            DbDataReader dataReader = null;
            try {
                List<DocumentBodyBE> list = new List<DocumentBodyBE>();
                // The non-MySQL variant converts the date with datetime() and casts quantities to
                // decimal. It also drops movements that have no matching document header. The
                // MySQL variant keeps those rows, and their header columns come back null. Both
                // variants sort newest first.
                using (dataReader = _currentDb.GetDataReader(_currentDb.DbType == DatabaseType.MySql ? @"
				select 
					stock.TaxPointDate as CreationDate,
					dh.DocumentKeyId as KeyId,
					dh.SerieId as SerieId,
					dh.Number as Number,
					stock.ItemKeyId as ItemKeyId,
					case when stock.StockFlow = 2 then
						-1 * stock.Quantity
					else
						stock.Quantity
					end as Quantity
				from itemstockorders as stock
				left join documentsheaders dh on
					stock.DocumentGuid = dh.Guid
				where
					itemKeyId = @p_itemKeyId and
					warehouseId = @p_warehouseid
				order by
					stock.TaxPointdate desc;" : @"
				select 
					datetime(stock.TaxPointDate) as CreationDate,
					dh.DocumentKeyId as KeyId,
					dh.SerieId as SerieId,
					dh.Number as Number,
					stock.ItemKeyId as ItemKeyId,
					case when stock.StockFlow = 2 then
						cast((-1 * stock.Quantity) + 0.000 as decimal)
					else
						cast((stock.Quantity + 0.000) as decimal)
					end as Quantity
				from itemstockorders as stock
				left join documentsheaders dh on
					stock.DocumentGuid = dh.Guid
				where
					itemKeyId = @p_itemKeyId and
					warehouseId = @p_warehouseid and
					dh.DocumentKeyId is not null
				order by
					stock.TaxPointdate desc;", parameters)) {
                    // A null reader returns null, the same as the error path, so callers must tell
                    // null apart from an empty list.
                    if (dataReader == null)
                        return null;

                    while (dataReader.Read()) {
                        // Null header columns become an empty string or 0. CreationDate and
                        // Quantity are read without a null check.
                        DocumentBodyBE documentBodyBE = new DocumentBodyBE {
                            CreationDate = dataReader.GetDateTime(dataReader.GetOrdinal("CreationDate")),
                            DocumentTypeShortDescriptionHolder = dataReader.IsDBNull(dataReader.GetOrdinal("KeyId")) ? string.Empty : dataReader.GetString(dataReader.GetOrdinal("KeyId")),
                            SerieId = dataReader.IsDBNull(dataReader.GetOrdinal("SerieId")) ? 0 : dataReader.GetInt32(dataReader.GetOrdinal("SerieId")),
                            Number = dataReader.IsDBNull(dataReader.GetOrdinal("Number")) ? 0 : dataReader.GetInt32(dataReader.GetOrdinal("Number")),
                            Quantity = dataReader.GetDecimal(dataReader.GetOrdinal("Quantity"))
                        };
                        // Builds the label "KeyId Serie/Number", for example "X 1/25". A movement
                        // with no header becomes " 0/0".
                        documentBodyBE.DocumentTypeShortDescriptionHolder += " " + documentBodyBE.SerieId.ToString() + "/" + documentBodyBE.Number.ToString();
                        list.Add(documentBodyBE);
                    }

                    if (!dataReader.IsClosed)
                        dataReader.Close();

                    // The list is newest first, so the balance starts from the last, oldest row
                    // and runs back toward index 0. Each Total is then the balance after that
                    // movement. For example, quantities [-2, 5, 10] give Totals [13, 15, 10].
                    if (list.Count > 0) {
                        total = list[list.Count - 1].Quantity;
                        list[list.Count - 1].Total = total;
                    }

                    for (int i = list.Count - 2; i >= 0; i--) {
                        total += list[i].Quantity;
                        list[i].Total = total;
                    }
                }
                return list;
            }
            catch (Exception err) {
                Log.Write(err);
                if (dataReader != null && !dataReader.IsClosed)
                    dataReader.Close();
                return null;
            }
        }

        /// <summary>
        /// Returns true for inventory movements in all cases. Count movements return true only when
        /// the UseStockOnDateForCountDocuments flag is set. Ingoing and outgoing movements return
        /// true only for Purchase or Stock documents, so an outgoing movement of any other document
        /// type gives false.
        /// </summary>
        public static bool ShouldCalculateAvailableQuantityBasedOnTaxPointDate(StockFlow stockFlow, EDocumentType docType) {
            return stockFlow == StockFlow.inventory ||
                    (stockFlow == StockFlow.count && FlagSettingsManager.HasFlag(AdvancedFlags.UseStockOnDateForCountDocuments)) ||
                    ((stockFlow == StockFlow.ingoing || stockFlow == StockFlow.outgoing)
                         && (docType == EDocumentType.Purchase || docType == EDocumentType.Stock));
        }
    }
}
