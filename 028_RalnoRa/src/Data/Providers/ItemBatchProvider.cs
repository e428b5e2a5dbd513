/*
 * Keeps batch/serial records of items in the ItemBatch table and works out how much of each batch
 * each warehouse holds by replaying the document lines that moved it. Every query runs through the
 * DbUniversal chosen when the provider is constructed. Get and GetList run a join over
 * DocumentsBodys, ItemBatch, BatchType and ItemBatchDetail, then pass the rows to
 * FillListItemBatch, which sums quantities per batch and warehouse, sorts by the batch type's
 * movement suggestion and filters by warehouse. GetBatch maps a plain ItemBatch row to an entity
 * for GetAll, GetUnknownBatch and FillListItemBatch. On MySql, extended properties are saved,
 * filled or deleted through ExtendableObjectDataProvider right after the matching row work. Most
 * methods log a failure and return false, null or an empty list; DeleteDetails, GetList and the
 * traceability report let exceptions reach the caller, and GetNextFreeId logs and rethrows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;

using RalnoRa.Entities;

namespace RalnoRa.Data.Providers
{
  public class ItemBatchProvider : IEntityProvider<ItemBatch>
  {
    /// <summary>
    /// The connection every method of this instance uses; its DbType decides whether extended
    /// properties are handled.
    /// </summary>
    private DbUniversal _currentDb;
    private bool _controlStock;

    /// <summary>
    /// Reads Db.CurrentDatabase once, here, so a later change to that value does not affect this
    /// instance.
    /// </summary>
    public ItemBatchProvider(bool controlStock = false)
    {
      _currentDb = Db.CurrentDatabase;
      _controlStock = controlStock;
    }

    public ItemBatchProvider(DbUniversal context, bool controlStock = false)
    {
      _currentDb = context;
      _controlStock = controlStock;
    }

    /// <summary>
    /// Removes one batch row and, on MySql, its extended properties; a failure in either step is
    /// logged and gives false, even if the row delete had already run.
    /// </summary>
    public bool Delete(ItemBatch itemBatch)
    {
      try
      {
        // A null AttributeCode is sent as an empty string and the column is compared through
        // ifnull, so a batch without attributes matches rows stored as NULL or as an empty string.
        string sql = "DELETE FROM ItemBatch WHERE KeyId = @p_keyId AND ItemKeyId = @p_itemKeyId AND ifnull(AttributeCode,'') = @p_attributeCode";

        DbParameter[] param = new DbParameter[3];
        param[0] = _currentDb.CreateParameter("@p_keyId", itemBatch.KeyId);
        param[1] = _currentDb.CreateParameter("@p_itemKeyId", itemBatch.ItemKeyId);
        param[2] = _currentDb.CreateParameter("@p_attributeCode", itemBatch.AttributeCode ?? "");

        _currentDb.ExecuteCommand(sql, param);

        // The extended properties are deleted only after the row delete has succeeded, because an
        // exception from ExecuteCommand jumps straight to the catch.
        if (_currentDb.DbType == Utils.DbTypes.MySql)
        {
          ExtendableObjectDataProvider<ItemBatch> extendedPropertyProvider = new ExtendableObjectDataProvider<ItemBatch>();

          extendedPropertyProvider.Delete(itemBatch);
        }

        return true;
      }
      catch (Exception ex)
      {
        Utils.Log.Write(ex);
        return false;
      }
    }

    /// <summary>
    /// Deletes every batch detail row of one document in one command; there is no try/catch, so a
    /// database error reaches the caller.
    /// </summary>
    public void DeleteDetails(Guid DocumentGuid)
    {
      string sql = "DELETE FROM ItemBatchDetail WHERE DocumentGuid = @p_documentGuid";

      DbParameter[] param = new DbParameter[1];
      param[0] = _currentDb.CreateParameter("@p_documentGuid", DocumentGuid);

      _currentDb.ExecuteCommand(sql, param);
    }

    #region IEntityProvider

    public void Fill(ItemBatch itemBatch)
    {
    }

    /// <summary>
    /// Retrieves the batch/serial
    /// </summary>
    /// <param name="keyId">The batch/serial identifier</param>
    /// <param name="itemKeyId">The item KeyId</param>
    /// <param name="attributeCode">The attritbutes built key</param>
    /// <returns></returns>
    public ItemBatch Get(string keyId, string itemKeyId, string attributeCode, int warehouse)
    {
      DbParameter[] parameters = new DbParameter[3];
      // Each row pairs a document line of the item with this batch; lines with stock flow 1, 2 or
      // 3 are kept only when a detail row links them to this batch, while flow 5 lines are kept
      // even without one. The TaxPointDate, id order matters because FillListItemBatch replays the
      // rows in that order and a flow 5 row overwrites the running quantity.
      string sql = @"SELECT 
                               ItemBatch.Guid,
                               ItemBatch.ItemKeyId,
                               ItemBatch.KeyId,
                               BatchDetail.ItemBatchKeyId AS ItemBatchKeyId,
                               ItemBatch.AttributeCode AS AttributeCode,
                               ItemBatch.ExpirationDate AS ExpirationDate,
                               ItemBatch.ProductionDate AS ProductionDate,
                               ItemBatch.BatchTypeId,
                               ItemBatch.SystemEntryDate,
                               BatchDetail.Quantity,
                               db.stockflow,
                               db.OriginWarehouse,
                               db.DestinationWarehouse
                           FROM
                               DocumentsBodys AS db
                                   INNER JOIN
                               ItemBatch ON db.ItemKeyId = ItemBatch.ItemKeyId
                                   INNER JOIN
                               BatchType ON ItemBatch.BatchTypeId = batchtype.id
                                   LEFT JOIN
                               ItemBatchDetail AS BatchDetail ON db.Guid = BatchDetail.DetailGuid
                                   AND BatchDetail.ItemBatchKeyId = ItemBatch.KeyId
                           WHERE
                               ItemBatch.KeyId = @p_keyId 
                               AND ItemBatch.ItemKeyId = @p_itemKeyId 
                               AND ifnull(ItemBatch.AttributeCode,'') = @p_attributeCode
                               AND (((db.StockFlow = 1 OR db.StockFlow = 2 OR db.StockFlow = 3)
                               AND NOT BatchDetail.ItemBatchKeyId IS NULL)
                               OR (db.StockFlow = 5))
                           ORDER BY db.TaxPointDate , db.id";      

      try
      {

        parameters[0] = _currentDb.CreateParameter("@p_keyId", keyId);
        parameters[1] = _currentDb.CreateParameter("@p_itemKeyId", itemKeyId);
        // Null is sent as an empty string to match the ifnull comparison in the WHERE clause.
        parameters[2] = _currentDb.CreateParameter("@p_attributeCode", attributeCode != null ? attributeCode : "");

        DataTable table = _currentDb.GetDataTable(sql, parameters);
        List<ItemBatch> listBatchQ = new List<ItemBatch>();

        if (table != null)
        {
          // A null table leaves the empty list, so the method then returns null.
          listBatchQ = FillListItemBatch(table, warehouse);
        }

        // FillListItemBatch may give one entry per warehouse the batch passed through; only the
        // first, after its sorting and warehouse filter, is returned. With warehouse 0 or -1 that
        // can be an entry of any warehouse.
        if (listBatchQ.Count > 0)
        {
          return listBatchQ[0];
        }
        else
        {
          return null;
        }
      }
      catch (Exception ex)
      {
        Utils.Log.Write(ex);
        return null;
      }
    }

    public ItemBatch Get(string keyId)
    {
      return null;
    }

    public ItemBatch Get(int id)
    {
      return null;
    }

    /// <summary>The item's batches of an attribute code (none for an empty code), as GetAll reads them.</summary>
    public List<ItemBatch> GetAll(string itemKeyId, string attributeCode)
    {
      // Loads every ItemBatch row and filters in memory; the null check drops rows GetBatch
      // rejected for lacking a KeyId, and null and empty attribute codes count as equal on both
      // sides. The returned batches carry no quantity or warehouse.
      return GetAll().Where(x => x != null && x.ItemKeyId == itemKeyId && (x.AttributeCode ?? string.Empty) == (attributeCode ?? string.Empty)).ToList();
    }

    /// <summary>
    /// Plain read of the whole table with no quantities; on any failure the log gets the exception
    /// and the caller gets an empty list.
    /// </summary>
    public List<ItemBatch> GetAll()
    {
      try
      {
        List<ItemBatch> itemBatches = new List<ItemBatch>();

        string sqlCommand = GetSelect();

        DataTable table = _currentDb.GetDataTable(sqlCommand);

        if (table != null)
        {
          for (int i = 0; i < table.Rows.Count; i++)
          {
            DataRow row = table.Rows[i];

            // GetBatch returns null for a row without KeyId, and such a null is added to the list
            // as it is, so callers of this overload may meet null entries.
            ItemBatch itemBatch = GetBatch(row);

            itemBatches.Add(itemBatch);
          }
        }
        return itemBatches;
      }
      catch (Exception ex)
      {
        Utils.Log.Write(ex);
        return new List<ItemBatch>();
      }

    }

    /// <summary>
    /// isNew picks INSERT or UPDATE; the flag is not checked against the database, so true for an
    /// existing Guid, or false for a missing one, is decided by how the database reacts.
    /// </summary>
    public bool Save(ItemBatch batch, bool isNew)
    {
      try
      {
        if (isNew)
        {
          Insert(batch);
        }
        else
        {
          Update(batch);
        }

        return true;
      }
      catch (Exception ex)
      {
        Utils.Log.Write(ex);
        return false;
      }
    }

    #endregion

    /// <summary>
    /// Gets the list of a quantity batch/serial item
    /// </summary>
    /// <param name="itemKeyId">The item KeyId</param>
    /// <param name="attributeCode">The attributes built key</param>
    /// <returns></returns>
    public List<ItemBatch> GetList(string itemKeyId, string attributeCode, int warehouse)
    {
      List<ItemBatch> listBatchQ = new List<ItemBatch>();
      // Same join, filter and order as Get, without the KeyId condition, so it covers every batch
      // of the item and attribute code.
      string sql = @"SELECT 
                               ItemBatch.Guid,
                               ItemBatch.ItemKeyId,
                               ItemBatch.KeyId,
                               BatchDetail.ItemBatchKeyId AS ItemBatchKeyId,
                               ItemBatch.AttributeCode AS AttributeCode,
                               ItemBatch.ExpirationDate AS ExpirationDate,
                               ItemBatch.ProductionDate AS ProductionDate,
                               ItemBatch.BatchTypeId,
                               ItemBatch.SystemEntryDate,
                               BatchDetail.Quantity,
                               db.stockflow,
                               db.OriginWarehouse,
                               db.DestinationWarehouse
                           FROM
                               DocumentsBodys AS db
                                   INNER JOIN
                               ItemBatch ON db.ItemKeyId = ItemBatch.ItemKeyId
                                   INNER JOIN
                               BatchType ON ItemBatch.BatchTypeId = batchtype.id
                                   LEFT JOIN
                               ItemBatchDetail AS BatchDetail ON db.Guid = BatchDetail.DetailGuid
                                   AND BatchDetail.ItemBatchKeyId = ItemBatch.KeyId
                           WHERE
                               ItemBatch.ItemKeyId = @p_itemKeyId 
                                   AND ifnull(ItemBatch.AttributeCode,'') = @p_attributeCode
                                   AND (((db.StockFlow = 1 OR db.StockFlow = 2 OR db.StockFlow = 3)
                                   AND NOT BatchDetail.ItemBatchKeyId IS NULL)
                                   OR (db.StockFlow = 5))
                           ORDER BY db.TaxPointDate , db.id";

      DbParameter[] parameters = new DbParameter[2];
      parameters[0] = _currentDb.CreateParameter("@p_itemKeyId", itemKeyId);
      parameters[1] = _currentDb.CreateParameter("@p_attributeCode", attributeCode != null ? attributeCode : "");

      // This overload has no try/catch: a query error, or a Guid value that FillListItemBatch
      // cannot parse, is thrown to the caller.
      DataTable table = _currentDb.GetDataTable(sql, parameters);

      if (table != null)
      {
        listBatchQ = FillListItemBatch(table, warehouse);
      }

      return listBatchQ;
    }

    /// <summary>
    /// As GetList(itemKeyId, attributeCode, warehouse); with includeUnknownBatch the item's batch
    /// kept for stock of no known batch (Constant.UnknownBatchKeyId) is added at the end when it
    /// exists and the documents gave it no quantity.
    /// </summary>
    public List<ItemBatch> GetList(string itemKeyId, string attributeCode, int warehouse, bool includeUnknownBatch)
    {
      // The unknown batch is looked up only when none of the document-derived entries has its
      // KeyId.
      List<ItemBatch> batches = GetList(itemKeyId, attributeCode, warehouse);
      if (includeUnknownBatch && !batches.Any(x => x.KeyId == Utils.Constant.UnknownBatchKeyId))
      {
        ItemBatch unknownBatch = GetUnknownBatch(itemKeyId, attributeCode, Utils.Constant.UnknownBatchKeyId);
        if (unknownBatch != null)
        {
          // The added batch is appended after the sorting and warehouse filter of
          // FillListItemBatch, so it always comes last, is kept for any warehouse and has no
          // WarehouseId or document quantity set.
          batches.Add(unknownBatch);
        }
      }

      return batches;
    }

    /// <summary>
    /// The item's batch stored under unknownBatchKeyId (the batch that takes stock of no known
    /// batch) for the attributes given (none for a null code), without quantities; null when the
    /// item has none.
    /// </summary>
    public ItemBatch GetUnknownBatch(string itemKeyId, string attributeCode, string unknownBatchKeyId)
    {
      try
      {
        // GetSelect already ends with the table name, so appending the WHERE clause gives a
        // complete query over the same columns GetBatch reads.
        DataTable table = _currentDb.GetDataTable(GetSelect() + " WHERE KeyId = @p_keyId AND ItemKeyId = @p_itemKeyId AND ifnull(AttributeCode,'') = @p_attributeCode",
          new DbParameter[]
          {
            _currentDb.CreateParameter("@p_keyId", unknownBatchKeyId),
            _currentDb.CreateParameter("@p_itemKeyId", itemKeyId),
            _currentDb.CreateParameter("@p_attributeCode", attributeCode ?? "")
          });

        // Only the first matching row is mapped; an empty or null result gives null.
        return table != null && table.Rows.Count > 0 ? GetBatch(table.Rows[0]) : null;
      }
      catch (Exception ex)
      {
        Utils.Log.Write(ex);
        return null;
      }
    }

    /// <summary>
    /// Gets the item batches for an ItemKeyId and warehouse.
    /// </summary>
    /// <param name="dt">The collection of item batches</param>
    /// <param name="warehouse">The selected warehouse</param>
    /// <returns>List of item batches</returns>
    private List<ItemBatch> FillListItemBatch(DataTable dt, int warehouse)
    {
      // Builds one ItemBatch per batch Guid and warehouse, keyed as "guid_warehouse", and updates
      // its Quantity from each row in the order the query returned them.
      List<ItemBatch> listBatches = new List<ItemBatch>();
      Dictionary<string, ItemBatch> dicBatchesWarehouse = new Dictionary<string, ItemBatch>();
      foreach (DataRow dr in dt.Rows)
      {
        // Defaults for NULL columns: a missing Guid groups under Guid.Empty, and a missing
        // warehouse becomes 0, which for the destination means "no second warehouse".
        Guid guid = Guid.Empty;
        string itemBatchKeyId = null;
        int stockFlow = -1;
        decimal quantity = 0;
        int originWarehouse = 0;
        int destinationWarehouse = 0;
        ItemBatch itemBatch;

        if (!dr.IsNull("Guid"))
        {
          // A Guid value that is not a GUID string makes this constructor throw; Get turns that
          // into null, while GetList passes it on.
          guid = new Guid(dr["Guid"].ToString());
        }
        if (!dr.IsNull("OriginWarehouse"))
        {
          originWarehouse = Convert.ToInt32(dr["OriginWarehouse"].ToString());
        }
        if (!dr.IsNull("DestinationWarehouse"))
        {
          destinationWarehouse = Convert.ToInt32(dr["DestinationWarehouse"].ToString());
        }

        // The item was already added tot the dic directory, update the qty
        if (dicBatchesWarehouse.ContainsKey(guid + "_" + originWarehouse))
        {
          itemBatch = dicBatchesWarehouse[guid + "_" + originWarehouse];
        }
        else // item wasn't added yet, get item data and last quantity
        {
          // The first row seen for a batch and origin warehouse supplies the batch data; later
          // rows for the same key only change its quantity.
          itemBatch = GetBatch(dr);
          itemBatch.WarehouseId = originWarehouse;

          if (_currentDb.DbType == Utils.DbTypes.MySql)
          {
            ExtendableObjectDataProvider<ItemBatch> extendedPropertyProvider = new ExtendableObjectDataProvider<ItemBatch>();

            extendedPropertyProvider.Fill(ref itemBatch);
          }

          dicBatchesWarehouse.Add(guid + "_" + originWarehouse, itemBatch);
        }

        // ItemBatchKeyId is NULL when the LEFT JOIN found no detail row for this line; only flow 5
        // rows can reach here without one.
        if (!dr.IsNull("ItemBatchKeyId"))
        {
          itemBatchKeyId = dr["ItemBatchKeyId"].ToString();
        }
        if (!dr.IsNull("Stockflow"))
        {
          stockFlow = Convert.ToInt32(dr["Stockflow"].ToString());
        }
        if (!dr.IsNull("Quantity"))
        {
          quantity = Utils.StringUtils.StringToDecimal(dr["Quantity"].ToString());
        }
        
        // Flow 1 adds to the origin entry, flows 2 and 3 subtract, flow 5 replaces the running
        // total, and any other flow, or -1 for a NULL flow, leaves it unchanged. Example in query
        // order, all from warehouse 1: flow 1 of 10 gives 10, flow 2 of 4 gives 6, then a flow 5
        // row of 7 with a detail gives 7.
        if (stockFlow == 1)
        {
          itemBatch.Quantity += quantity;
        }
        else if (stockFlow == 2
          || stockFlow == 3)
        {
          itemBatch.Quantity -= quantity;
        }
        else if (stockFlow == 5)
        {
          // A flow 5 line with no detail for this batch sets the total to 0.
          if (!string.IsNullOrEmpty(itemBatchKeyId))
          {
            itemBatch.Quantity = quantity;
          }
          else
          {
            itemBatch.Quantity = 0;
          }
        }

        // When the line also names a destination warehouse, the same quantity is booked there with
        // the opposite sign; flow 5 rows do not touch the destination entry.
        if (destinationWarehouse != 0)
        {
          ItemBatch itemBatchWarehouseDest = new ItemBatch();
          if (dicBatchesWarehouse.ContainsKey(guid + "_" + destinationWarehouse))
          {
            itemBatchWarehouseDest = dicBatchesWarehouse[guid + "_" + destinationWarehouse];
          }
          else
          {
            // A destination first seen through a transfer starts as a copy of the origin entry
            // with quantity 0 and its own warehouse. Example: a flow 2 row of 4 from warehouse 1
            // to warehouse 2 leaves warehouse 1 at -4 and warehouse 2 at 4 when both start at 0.
            itemBatchWarehouseDest = itemBatch.Clone();
            itemBatchWarehouseDest.Quantity = 0;
            itemBatchWarehouseDest.WarehouseId = destinationWarehouse;
            dicBatchesWarehouse.Add(guid + "_" + destinationWarehouse, itemBatchWarehouseDest);
          }

          if (stockFlow == 1)
          {
            itemBatchWarehouseDest.Quantity -= quantity;
          }
          else if (stockFlow == 2
            || stockFlow == 3)
          {
            itemBatchWarehouseDest.Quantity += quantity;
          }
        }
      }

      // Only the first entry's batch type decides the sort order, and every entry is ordered by
      // that one rule. With two or more entries and no batch type, or a suggestion that is none of
      // the four, the entries are returned unsorted.
      if (dicBatchesWarehouse.Count > 1)
      {
        // The unsorted dictionary values stay as the result when the first entry has no batch type
        // or an unlisted suggestion.
        listBatches = dicBatchesWarehouse.Values.ToList();
        if (dicBatchesWarehouse.First().Value.BatchType != null)
        {
          Utils.BatchMovementSuggestion suggestion = dicBatchesWarehouse.First().Value.BatchType.MovementSuggestion;

          // first in first out
          if (suggestion == Utils.BatchMovementSuggestion.FIFO)
          {
            listBatches = dicBatchesWarehouse.Values.OrderBy(x => x.SystemEntryDate).ToList();
          }
          // first expired first out
          else if (suggestion == Utils.BatchMovementSuggestion.FEFO)
          {
            listBatches = dicBatchesWarehouse.Values.OrderBy(x => x.ExpirationDate).ToList();
          }
          // last in first out
          else if (suggestion == Utils.BatchMovementSuggestion.LIFO)
          {
            listBatches = dicBatchesWarehouse.Values.OrderByDescending(x => x.SystemEntryDate).ToList();
          }
          // last expired first out
          else if (suggestion == Utils.BatchMovementSuggestion.LEFO)
          {
            listBatches = dicBatchesWarehouse.Values.OrderByDescending(x => x.ExpirationDate).ToList();
          }
        }
      }
      // for 0 or 1 batches return the values in the Dictionary
      else if (dicBatchesWarehouse.Count == 1)
      {
        listBatches = dicBatchesWarehouse.Values.ToList();
      }

      // The warehouse filter applies only for a positive warehouse; 0, -1 or any negative value
      // keeps the entries of every warehouse. With warehouse 2, only entries whose WarehouseId is
      // 2 remain, including destination-only entries created by transfers.
      if (listBatches.Count > 0 && warehouse != -1 && warehouse > 0)
      {
        listBatches = listBatches.Where(x => x.WarehouseId == warehouse).ToList();
      }

      return listBatches;
    }

    /// <summary>
    /// Adds batch/serial into the database.
    /// </summary>
    /// <param name="itemBatch">A batch/serial information collection</param>
    private void Insert(ItemBatch itemBatch)
    {
      // Create ItemBatch insert command string
      DbParameter[] param = new DbParameter[8];
      // Id is not in the column list, and the row's Guid, KeyId, ItemKeyId and AttributeCode are
      // taken from the entity as given; Update can change none of them later.
      string sql = @"INSERT INTO ItemBatch
		          (
		            Guid, KeyId, ItemKeyId, AttributeCode, BatchTypeId, ExpirationDate, ProductionDate, SystemEntryDate
		          )
		          VALUES
		          (
                    @p_Guid, @p_KeyId, @p_ItemKeyId, @p_AttributeCode, @p_BatchTypeId, @p_ExpirationDate, @p_ProductionDate, @p_SystemEntryDate
		          );";

      // Insert parameters
      param[0] = _currentDb.CreateParameter("@p_Guid", itemBatch.Guid);
      param[1] = _currentDb.CreateParameter("@p_KeyId", itemBatch.KeyId);
      param[2] = _currentDb.CreateParameter("@p_ItemKeyId", itemBatch.ItemKeyId);
      // AttributeCode is sent as it is, so a null code is stored as NULL; the lookups in this
      // class compare it through ifnull, so NULL and an empty string are read alike.
      param[3] = _currentDb.CreateParameter("@p_AttributeCode", itemBatch.AttributeCode);
      param[4] = _currentDb.CreateParameter("@p_BatchTypeId", itemBatch.BatchTypeId);
      param[5] = _currentDb.CreateParameter("@p_ExpirationDate", itemBatch.ExpirationDate);
      param[6] = _currentDb.CreateParameter("@p_ProductionDate", itemBatch.ProductionDate);
      param[7] = _currentDb.CreateParameter("@p_SystemEntryDate", itemBatch.SystemEntryDate);

      // Execute query
      _currentDb.ExecuteCommand(sql, param);

      // Extended properties are saved only after the row insert succeeded, and only on MySql.
      if (_currentDb.DbType == Utils.DbTypes.MySql)
      {
        ExtendableObjectDataProvider<ItemBatch> extendedPropertyProvider = new ExtendableObjectDataProvider<ItemBatch>();

        extendedPropertyProvider.Save(itemBatch, false);
      }
    }

    /// <summary>
    /// Updates batch/serial information.
    /// </summary>
    /// <param name="itemBatch">A batch/serial information collection</param>
    private void Update(ItemBatch itemBatch)
    {
      // Create ItemBatch update command string
      string sql = "UPDATE ItemBatch SET BatchTypeId = @p_BatchTypeId, ExpirationDate = @p_ExpirationDate, ProductionDate = @p_ProductionDate WHERE Guid = @p_Guid;";

      // Update parameters
      DbParameter[] param = new DbParameter[4];
      // Rows are matched by Guid alone, and only the batch type and the two dates are rewritten.
      param[0] = _currentDb.CreateParameter("@p_Guid", itemBatch.Guid);
      param[1] = _currentDb.CreateParameter("@p_BatchTypeId", itemBatch.BatchTypeId);
      param[2] = _currentDb.CreateParameter("@p_ExpirationDate", itemBatch.ExpirationDate);
      param[3] = _currentDb.CreateParameter("@p_ProductionDate", itemBatch.ProductionDate);

      // Execute query!
      _currentDb.ExecuteCommand(sql, param);

      if (_currentDb.DbType == Utils.DbTypes.MySql)
      {
        ExtendableObjectDataProvider<ItemBatch> extendedPropertyProvider = new ExtendableObjectDataProvider<ItemBatch>();

        extendedPropertyProvider.Save(itemBatch, false);
      }
    }

    /// <summary>
    /// Gets a batch/serial collection based on DataRow values
    /// </summary>
    /// <param name="dr">DataRow with ItemBatch information</param>
    /// <returns>ItemBatch collection</returns>
    private ItemBatch GetBatch(DataRow dr)
    {
      // Maps one row of the GetSelect columns; Quantity and WarehouseId are left at their defaults
      // for the caller to set.
      ItemBatch itemBatch = new ItemBatch();

      // A batch read from the database is marked as existing, so saving it again goes through
      // Update when the caller passes IsNew as isNew.
      itemBatch.IsNew = false;

      Guid guid = Guid.Empty;
      if (!dr.IsNull("Guid"))
      {
        // A Guid text that does not parse leaves the new object's Guid as it was created.
        if (Guid.TryParse(dr["Guid"].ToString(), out guid))
        {
          itemBatch.Guid = guid;
        }
      }
      else
      {
        itemBatch.Guid = Guid.Empty;
      }

      if (!dr.IsNull("KeyId"))
      {
        itemBatch.KeyId = dr["KeyId"].ToString();
      }
      else
      {
        // A row without KeyId gives null instead of a partly filled batch.
        return null;
      }

      if (!dr.IsNull("ItemKeyId"))
      {
        itemBatch.ItemKeyId = dr["ItemKeyId"].ToString();
      }

      if (!dr.IsNull("AttributeCode"))
      {
        itemBatch.AttributeCode = dr["AttributeCode"].ToString();
      }

      if (!dr.IsNull("BatchTypeId"))
      {
        itemBatch.BatchTypeId = Convert.ToInt32(dr["BatchTypeId"].ToString());
      }

      if (!dr.IsNull("ExpirationDate"))
      {
        itemBatch.ExpirationDate = Convert.ToDateTime(dr["ExpirationDate"].ToString());
      }

      if (!dr.IsNull("ProductionDate"))
      {
        itemBatch.ProductionDate = Convert.ToDateTime(dr["ProductionDate"].ToString());
      }

      if (!dr.IsNull("SystemEntryDate"))
      {
        itemBatch.SystemEntryDate = Convert.ToDateTime(dr["SystemEntryDate"].ToString());
      }

      // BatchType is resolved from the GlobalVars.GlobalBatchTypes dictionary by id; an id missing
      // there leaves BatchType unset, which makes FillListItemBatch skip its sorting.
      if (Utils.GlobalVars.GlobalBatchTypes.ContainsKey(itemBatch.BatchTypeId))
      {
        itemBatch.BatchType = Utils.GlobalVars.GlobalBatchTypes[itemBatch.BatchTypeId];
      }

      return itemBatch;
    }

    /// <summary>
    /// Gets the basic SELECT with the attributes fields.
    /// </summary>
    /// <returns>The SQL SELECT string</returns>
    private string GetSelect()
    {
      // The column list matches what GetBatch reads; callers append their own WHERE clause.
      return "SELECT Guid, KeyId, ItemKeyId, AttributeCode, BatchTypeId, ExpirationDate, ProductionDate, SystemEntryDate FROM ItemBatch";
    }

    /// <summary>
    /// Returns an Id to use for a new batch
    /// </summary>
    /// <returns>New Id for the next new batch</returns>
    public int GetNextFreeId()
    {
      try
      {
        // ifnull gives 1 for an empty table; otherwise the result is the largest Id plus one, so a
        // largest Id of 41 gives 42.
        DataRow table = _currentDb.GetDataRow("Select ifnull( Max(Id) + 1,1) as Counter From ItemBatch");

        int id;
        // A value that does not parse leaves id at 0, which is returned.
        int.TryParse(table[0].ToString(), out id);

        return id;
      }
      catch (Exception ex)
      {
        Utils.Log.Write(ex);
        // Unlike most methods here, the failure is logged and then thrown on to the caller.
        throw ex;
      }
    }

    /// <summary>
    /// Gets batches/serial items traceability for an ItemKeyId
    /// </summary>
    /// <param name="itemKeyId">The item KeyId</param>
    public DataTable ItemBatchTraceabilityReport(string itemKeyId)
    {
      string terminal;

      // The document identifier text is built as KeyId, space, SerieId, slash, Number; the dialect
      // is chosen by Utils.IniFile.DbType, not by the DbType of this instance's connection.
      if (Utils.IniFile.DbType != Utils.DbTypes.MySql)
      {
        terminal = "xconfigdocumentstypes.KeyId || ' ' || documentsBodys.SerieId || '/' || documentsBodys.Number ";
      }
      else
      {
        terminal = @"
                                                        Concat(xconfigdocumentstypes.KeyId, ' ', documentsBodys.SerieId, '/', documentsBodys.Number) ";
      }

      DbParameter[] parameters = new DbParameter[10];
      // Groups the item's stock orders that have batch details by batch key, attribute code,
      // warehouse and stock flow, newest first; the CASE expressions turn flow and behavior
      // numbers into the translated texts passed as parameters, and any other value gets the
      // @p_unknown text.
      string sql = @"SELECT " + terminal + @" AS DocumentIdentifier,
                            itemstockorders.ItemKeyId,
                            items.description,
                            ItemBatchDetail.ItemBatchKeyId,
                            ItemBatch.AttributeCode,
                            batchtype.Description as BatchTypeDescription,
                            xconfigwarehouses.Description as warehouseDescription,
                            itemStockOrders.TaxPointDate AS StockDate,
                            case
                                when itemstockorders.StockFlow = 1 then @p_stockFlow1
                                when itemstockorders.StockFlow = 2 then @p_stockFlow2
                                when itemstockorders.StockFlow = 3 then @p_stockFlow3
                                when itemstockorders.StockFlow = 4 then @p_stockFlow4
                                when itemstockorders.StockFlow = 5 then @p_stockFlow5
                                else @p_unknown
                            end as StockFlow,     
                            case
                                when DocumentsBodys.StockBehavior = 0 then @p_stockBehavior0
                                when DocumentsBodys.StockBehavior = 1 then @p_stockBehavior1
                                when DocumentsBodys.StockBehavior = 2 then @p_stockBehavior2
                                else @p_unknown
                            end as StockBehavior,
                            documentsBodys.EntityKeyId AS EntityKeyId,
                            entities.Name as EntityDescription,
                            documentsBodys.Terminal AS Terminal
                        FROM
                            itemstockorders
                                INNER JOIN
                            ItemBatchDetail ON itemstockorders.DetailGuid = ItemBatchDetail.DetailGuid
                                INNER JOIN
                            ItemBatch ON ItemBatch.KeyId = ItemBatchDetail.ItemBatchKeyId
                                INNER JOIN
                            documentsbodys ON documentsbodys.Guid = ItemBatchDetail.DetailGuid
                                inner join
                            items ON items.keyid = itemstockorders.itemkeyid
                                inner join
                            xconfigwarehouses ON xconfigwarehouses.id = itemstockorders.WarehouseId
                                inner join
                            batchtype ON batchtype.id = itembatch.batchtypeid
                                inner join
                            xconfigdocumentstypes ON xconfigdocumentstypes.Id = documentsbodys.DocumentTypeId
                                inner join
                            entities ON entities.keyid = documentsbodys.EntityKeyId
                        WHERE
                            itemstockorders.WarehouseId >= 0
                                AND itemstockorders.ItemKeyId = @p_itemKeyId
                        GROUP BY ItemBatchKeyId , AttributeCode , itemstockorders.WarehouseId , itemstockorders.StockFlow
                        ORDER by StockDate DESC;";
      parameters[0] = _currentDb.CreateParameter("@p_itemKeyId", itemKeyId);
      // The translated texts are sent as parameters so the result already holds readable labels in
      // the user's language.
      parameters[1] = _currentDb.CreateParameter("@p_stockFlow1", Utils.Localization.Language.Translate(32202));
      parameters[2] = _currentDb.CreateParameter("@p_stockFlow2", Utils.Localization.Language.Translate(32203));
      parameters[3] = _currentDb.CreateParameter("@p_stockFlow3", Utils.Localization.Language.Translate(20320));
      parameters[4] = _currentDb.CreateParameter("@p_stockFlow4", Utils.Localization.Language.Translate(20321));
      parameters[5] = _currentDb.CreateParameter("@p_stockFlow5", Utils.Localization.Language.Translate(20322));
      parameters[6] = _currentDb.CreateParameter("@p_unknown", Utils.Localization.Language.Translate(32201));
      parameters[7] = _currentDb.CreateParameter("@p_stockBehavior0", Utils.Localization.Language.Translate(37144));
      parameters[8] = _currentDb.CreateParameter("@p_stockBehavior1", Utils.Localization.Language.Translate(37145));
      parameters[9] = _currentDb.CreateParameter("@p_stockBehavior2", Utils.Localization.Language.Translate(37146));

      DataTable table = _currentDb.GetDataTable(sql, parameters);

      // There is no try/catch here, so a failed query reaches the caller.
      DataRow[] rows = table.Select();

      DataTable dt = table.Clone();

      for (int i = 0; i < rows.Length; i++)
      {
        // Each attribute key is replaced with readable "name: value" text in the source row before
        // it is copied into the clone, which has the same schema.
        rows[i]["AttributeCode"] = FillAttributesColumn(rows[i]["AttributeCode"].ToString());

        dt.ImportRow(rows[i]);
      }

      return dt;
    }

    /// <summary>
    /// Gets a the description of each pair AttributeCode.
    /// </summary>
    /// <param name="attributeString">The attributes built key</param>
    /// <returns>The attribute String "AttributeDescription : AttributeValue" or "No Attribute Value" if database row is empty</returns>
    public string FillAttributesColumn(string attributeString)
    {
      if (!string.IsNullOrEmpty(attributeString))
      {
        // The key is split into attribute and value id pairs by ItemAttributeElement.FromKey.
        List<ItemAttributeElement> elements = ItemAttributeElement.FromKey(attributeString);
        List<string> attributes = new List<string>();

        foreach (ItemAttributeElement element in elements)
        {
          // A pair whose attribute is not in GlobalVars.GlobalDicItemAttribute, or whose value id
          // is not among that attribute's Values, is skipped without notice.
          if (Utils.GlobalVars.GlobalDicItemAttribute.ContainsKey(element.ItemAttributeId))
          {
            ItemAttribute attribute = Utils.GlobalVars.GlobalDicItemAttribute[element.ItemAttributeId];
            ItemAttributeValue attributeValue = attribute.Values.FirstOrDefault(x => x.Id == element.ItemAttributeValueId);

            if (attributeValue != null)
            {
              attributes.Add(attribute.Name + ": " + attributeValue.Value);
            }
          }
        }

        // Pairs are joined with "; ", so two known pairs give "Name: Value; Name2: Value2"; if no
        // pair is known, the result is an empty string, not the translated "no attribute" text.
        return string.Join("; ", attributes);
      }
      else
      {
        // Only a null or empty key gives the translated text.
        return Utils.Localization.Language.Translate(39617);
      }
    }

    /// <summary>
    /// Gets the batches/serial items of a document
    /// </summary>
    /// <param name="docDetailGuid">A DocumentLine guid</param>
    /// <returns>A batch/serial item list</returns>
    public List<ItemBatch> GetDetailBatches(string docDetailGuid)
    {
      try
      {
        // Maps its rows inline rather than through GetBatch, because this query also returns the
        // detail row's Quantity and has no SystemEntryDate column.
        List<ItemBatch> batchesList = new List<ItemBatch>();

        DbParameter[] parameters = new DbParameter[1];
        parameters[0] = _currentDb.CreateParameter("@p_DetailGuid", docDetailGuid);
        // ItemBatch is joined on KeyId alone, and DetailGuid is the document line's Guid, so each
        // detail row of that line gives one batch with the quantity recorded on that line.
        string sql = @"SELECT 
                                   ItemBatch.Guid,
                                   ItemBatch.KeyId,
                                   ItemBatch.ItemKeyId,
                                   ItemBatch.AttributeCode,
                                   ItemBatch.ExpirationDate,
                                   ItemBatch.ProductionDate,
                                   ItemBatch.BatchTypeId,
                                   ItemBatchDetail.Quantity
                               FROM
                                   ItemBatchDetail
                                       INNER JOIN
                                   ItemBatch ON ItemBatch.KeyId = ItemBatchDetail.ItemBatchKeyId
                               WHERE
                                   DetailGuid = @p_DetailGuid;";

        DataTable table = _currentDb.GetDataTable(sql, parameters);

        if (table != null && table.Rows.Count > 0)
        {
          ExtendableObjectDataProvider<ItemBatch> extendedPropertyProvider = new ExtendableObjectDataProvider<ItemBatch>();

          for (int i = 0; i < table.Rows.Count; i++)
          {
            DataRow row = table.Rows[i];
            // Unlike GetBatch, a row without KeyId is still added, and IsNew is not set here.
            ItemBatch itemBatch = new ItemBatch();
            Guid guid = Guid.Empty;
            if (!row.IsNull("Guid"))
            {
              if (Guid.TryParse(row["Guid"].ToString(), out guid))
              {
                itemBatch.Guid = guid;
              }
              else
              {
                itemBatch.Guid = Guid.Empty;
              }
            }

            if (!row.IsNull("KeyId"))
            {
              itemBatch.KeyId = row["KeyId"].ToString();
            }

            if (!row.IsNull("ItemKeyId"))
            {
              itemBatch.ItemKeyId = row["ItemKeyId"].ToString();
            }

            if (!row.IsNull("AttributeCode"))
            {
              itemBatch.AttributeCode = row["AttributeCode"].ToString();
            }

            if (!row.IsNull("BatchTypeId"))
            {
              itemBatch.BatchTypeId = Convert.ToInt32(row["BatchTypeId"].ToString());
            }

            if (!row.IsNull("Quantity"))
            {
              itemBatch.Quantity = Utils.StringUtils.StringToDecimal(row["Quantity"].ToString());
            }

            if (!row.IsNull("ExpirationDate"))
            {
              itemBatch.ExpirationDate = Convert.ToDateTime(row["ExpirationDate"].ToString());
            }

            if (!row.IsNull("ProductionDate"))
            {
              itemBatch.ProductionDate = Convert.ToDateTime(row["ProductionDate"].ToString());
            }

            if (Utils.GlobalVars.GlobalBatchTypes.ContainsKey(itemBatch.BatchTypeId))
            {
              itemBatch.BatchType = Utils.GlobalVars.GlobalBatchTypes[itemBatch.BatchTypeId];
            }

            // On MySql each batch's extended properties are filled through the single provider
            // created before the loop.
            if (_currentDb.DbType == Utils.DbTypes.MySql)
            {
              extendedPropertyProvider.Fill(ref itemBatch);
            }
            batchesList.Add(itemBatch);
          }
        }
        // An empty or null result gives an empty list; any exception is logged and also gives an
        // empty list.
        return batchesList;
      }
      catch (Exception ex)
      {
        Utils.Log.Write(ex);
        return new List<ItemBatch>();
      }
    }
  }
}
