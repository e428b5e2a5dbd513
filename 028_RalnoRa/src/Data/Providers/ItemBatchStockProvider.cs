/*
 * Rebuilds stock for one item by batch and warehouse, replaying its document lines in date order.
 * GetAll loads every document line of the item, joins each line to every batch of the item and,
 * where present, to that line's batch detail. FillListItemBatch then walks the rows, keeping one
 * running ItemBatchStock per batch Guid and warehouse pair. Entry lines (stock flow 1) add to the
 * origin warehouse, flows 2 and 3 subtract, and flow 5 overwrites the quantity. For flows 1 to 3,
 * a non-zero destination warehouse gets the opposite movement, and GetBatch fills each new entry's
 * batch fields.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data.Providers
{
	public class ItemBatchStockProvider
	{
		DbUniversal _currentDb;
		bool _controlStock;


		public ItemBatchStockProvider(bool controlStock = false) {
			_currentDb = Db.CurrentDatabase;
			_controlStock = controlStock;
		}

		public ItemBatchStockProvider(DbUniversal context, bool controlStock = false) {
			_currentDb = context;
			_controlStock = controlStock;
		}

		/// <summary>
		/// Returns an empty list when the query gives no table, matches no rows or anything throws.
		/// The exception is only logged, so callers cannot tell a failure from an item with no
		/// batch stock.
		/// </summary>
		public List<ItemBatchStock> GetAll(string ItemKeyId)
		{
			try
			{
			var list = new List<ItemBatchStock>();
			var pars=	new System.Data.Common.DbParameter[]  {
				_currentDb.CreateParameter("@p_ItemKeyId",ItemKeyId),
				};

				// The INNER JOIN pairs each document line with every batch of the item, and the
				// LEFT JOIN keeps a detail row only when that line moved that batch. Flows 1 to 3
				// survive only with a detail row. Flow 5 rows are kept for every batch, with null
				// Quantity and ItemBatchKeyId when the line does not list it. The ordering matters
				// because a flow 5 row overwrites what earlier rows accumulated.
				var sql= @"SELECT
                             ItemBatch.Guid,
                             ItemBatch.ItemKeyId AS ItemKeyId,
                             ItemBatch.KeyId,
                             BatchDetail.ItemBatchKeyId AS ItemBatchKeyId,
                             ItemBatch.AttributeCode AS AttributeCode,
                             ItemBatch.ExpirationDate AS ExpirationDate,
                             ItemBatch.ProductionDate AS ProductionDate,
                             BatchDetail.Quantity,
                             CASE
                                 WHEN db.stockFlow = 1 OR db.stockFlow = 5 THEN db.TaxPointDate
                             END AS LastEntryDate,
                             CASE
                                 WHEN db.stockFlow = 2 OR db.stockFlow = 3 OR db.stockFlow = 5 THEN db.TaxPointDate
                             END AS LastExitDate,
                             db.stockflow,
                             db.OriginWarehouse,
                             db.DestinationWarehouse
                         FROM
                             DocumentsBodys AS db
                                 INNER JOIN
                             ItemBatch ON db.ItemKeyId = ItemBatch.ItemKeyId
                                 LEFT JOIN
                             ItemBatchDetail AS BatchDetail ON db.Guid = BatchDetail.DetailGuid
                                 AND BatchDetail.ItemBatchKeyId = ItemBatch.KeyId
                         WHERE
                             db.itemKeyId = @p_ItemKeyId
                                 AND(((db.StockFlow = 1 OR db.StockFlow = 2 OR db.StockFlow = 3)
                                  AND NOT BatchDetail.ItemBatchKeyId IS NULL) OR(db.StockFlow = 5))
                         ORDER BY db.TaxPointDate , db.id ";

				var dt = _currentDb.GetDataTable(sql, pars);

				if (dt != null)
				{
					list = FillListItemBatch(dt);
				}

				return list;
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				return new List<ItemBatchStock>();
			}
		}

		/// <summary>
		/// Folds the ordered rows into a dictionary keyed by batch Guid, an underscore and the
		/// warehouse id, then returns its values. Example: a flow 1 row of 10 from warehouse 1 to 2
		/// gives G_1 = 10 and G_2 = -10, and a later flow 2 row of 4 from warehouse 1 leaves G_1 at
		/// 6.
		/// </summary>
		List<ItemBatchStock> FillListItemBatch(DataTable dt)
		{
			var list = new List<ItemBatchStock>();
			var dic = new Dictionary<string, ItemBatchStock>();

			var guidDB = System.Guid.Empty;
			string batchKeyIdDB = null;
			int stockflowDB = -1;
			decimal qtdeDB = 0;
			var entryDateDB = DateTime.MinValue;
			var exitDateDB = DateTime.MinValue;
			int originWarehouseDB =0;
			int destinationWarehouseDB = 0;

			for (int index = 0; index < dt.Rows.Count; index++)
			{
				// Reset on each row so that a NULL column here does not reuse the previous row's
				// value.
				guidDB = System.Guid.Empty;
				batchKeyIdDB = null;
				stockflowDB = -1;
				qtdeDB = 0;
				entryDateDB= DateTime.MinValue;
				exitDateDB = DateTime.MinValue;
				originWarehouseDB = 0;
				destinationWarehouseDB = 0;

				var dr = dt.Rows [index];

				if (!dr.IsNull("Guid"))
				{
					guidDB = new Guid(dr["Guid"].ToString());
				}
				if (!dr.IsNull("OriginWarehouse"))
				{
					originWarehouseDB = Convert.ToInt32(dr["OriginWarehouse"].ToString());
				}
				if (!dr.IsNull("DestinationWarehouse"))
				{
					destinationWarehouseDB = Convert.ToInt32(dr["DestinationWarehouse"].ToString());
				} 

				ItemBatchStock batchStock;

				// A NULL OriginWarehouse falls back to 0, so such rows share the key ending in _0.
				if (dic.ContainsKey(guidDB + "_" + originWarehouseDB))
				{
					batchStock = dic[guidDB + "_" + originWarehouseDB];
				}
				else
				{
					batchStock = GetBatch(dr);

					batchStock.WarehouseId = originWarehouseDB;
					// The description comes from the global warehouse cache; an unknown id leaves
					// it unset.
					var w = GlobalVars.GlobalListWarehouses.FirstOrDefault(x => x.Id == batchStock.WarehouseId);
					if (w != null) {
						batchStock.WarehouseDescription = w.Description;
					}

					dic.Add(guidDB + "_" + originWarehouseDB, batchStock);
				}


				if (!dr.IsNull("ItemBatchKeyId"))
				{
					batchKeyIdDB = dr["ItemBatchKeyId"].ToString();
				}

				if (!dr.IsNull("Stockflow"))
				{
					stockflowDB = Convert.ToInt32(dr["Stockflow"].ToString());
				}

				if (!dr.IsNull("Quantity"))
				{
					qtdeDB = StringUtils.StringToDecimal(dr["Quantity"].ToString());
				}

				if (stockflowDB == 1)
				{
					batchStock.AvailableQuantity += qtdeDB;
					// If LastEntryDate is NULL the date stays DateTime.MinValue, which is only
					// stored when the entry has no date yet, because the comparison below never
					// replaces a date with MinValue.
					if (!dr.IsNull("LastEntryDate"))
					{
						entryDateDB = Convert.ToDateTime(dr["LastEntryDate"].ToString());
					}

					//atualiza data da ultima entrada se for mais nova
					if (batchStock.LastEntryDate == null)
					{
						batchStock.LastEntryDate = entryDateDB;
					}
					else if (DateTime.Compare(batchStock.LastEntryDate.Value, entryDateDB) < 0 ) {
						batchStock.LastEntryDate = entryDateDB;
					}
				}
				else if (stockflowDB == 2 || stockflowDB == 3)
				{
					batchStock.AvailableQuantity -= qtdeDB;
					if (!dr.IsNull("LastExitDate"))
					{
						exitDateDB = Convert.ToDateTime(dr["LastExitDate"].ToString());
					}

					//atualiza data da ultima saida se for maior
					if (batchStock.LastExitDate == null)
					{
						batchStock.LastExitDate = exitDateDB;
					}
					else if (DateTime.Compare(batchStock.LastExitDate.Value, exitDateDB) < 0 ) {
						batchStock.LastExitDate = exitDateDB;
					}
				}
				else if (stockflowDB == 5) {
					// An empty batch key means the LEFT JOIN found no detail for this batch on the
					// flow 5 line, so the batch is set to zero.
					if (!string.IsNullOrEmpty (batchKeyIdDB)) {
						batchStock.AvailableQuantity = qtdeDB;
						if (!dr.IsNull("LastEntryDate"))
						{
							entryDateDB = Convert.ToDateTime(dr["LastEntryDate"].ToString());
						}

						// Both dates take this row's tax point date, even when earlier rows had
						// set later ones.
						batchStock.LastEntryDate = entryDateDB;
						batchStock.LastExitDate = batchStock.LastEntryDate;
					} else {
						batchStock.AvailableQuantity = 0;
					}
				}

				// The destination entry starts from the origin entry's batch fields with zero
				// quantity and no dates. It is then moved opposite to the origin; a flow 5 row
				// only creates it.
				if (destinationWarehouseDB != 0) {
					ItemBatchStock batchStockDest = new ItemBatchStock ();

					if (dic.ContainsKey(guidDB + "_" + destinationWarehouseDB))
					{
						batchStockDest =dic[guidDB + "_" + destinationWarehouseDB];
					}
					else
					{
						batchStockDest = batchStock.Clone ();
						batchStockDest.AvailableQuantity = 0;
						batchStockDest.LastEntryDate = null;
						batchStockDest.LastExitDate = null;

						batchStockDest.WarehouseId = destinationWarehouseDB;
						var w = GlobalVars.GlobalListWarehouses.FirstOrDefault(x => x.Id == batchStockDest.WarehouseId);
						if (w != null) {
							batchStockDest.WarehouseDescription = w.Description;
						}


						dic.Add(guidDB + "_" + destinationWarehouseDB, batchStockDest);
					}

					if (stockflowDB == 1)
					{
						batchStockDest.AvailableQuantity -= qtdeDB;
						// The destination's exit date copies the origin's LastEntryDate as just
						// updated; the flow 2 or 3 branch mirrors this with LastExitDate.
						batchStockDest.LastExitDate = batchStock.LastEntryDate;
					}
					else if (stockflowDB == 2 || stockflowDB == 3)
					{
						batchStockDest.AvailableQuantity += qtdeDB;
						batchStockDest.LastEntryDate = batchStock.LastExitDate;
					}
				}
			}

			// With no rows the dictionary is empty and the empty list created at the start is
			// returned.
			if (dic.Count > 0) {
				list = dic.Values.ToList ();
			}

			return list;
		}

		/// <summary>
		/// Creates a fresh entry holding only the row's batch identity and dates; quantities,
		/// warehouse and movement dates are filled by FillListItemBatch.
		/// </summary>
		ItemBatchStock GetBatch(DataRow dr)
		{
			var batchStock = new ItemBatchStock();
			if (!dr.IsNull("ItemKeyId"))
			{
				batchStock.ItemKeyId = dr["ItemKeyId"].ToString();
			}
			if (!dr.IsNull("KeyId"))
			{
				batchStock.BatchKeyId = dr["KeyId"].ToString();
			}
			if (!dr.IsNull("AttributeCode"))
			{
				batchStock.AttributeCode= dr["AttributeCode"].ToString();
			}
			if (!dr.IsNull("ExpirationDate"))
			{
				batchStock.ExpirationDate = Convert.ToDateTime(dr["ExpirationDate"].ToString());
			}
			if (!dr.IsNull("ProductionDate"))
			{
				batchStock.ProductionDate = Convert.ToDateTime(dr["ProductionDate"].ToString());
			}

			return batchStock;

		}

	}
}
