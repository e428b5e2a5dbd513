/*
 * Imports stock data from the source database into this program's documents and stock records.
 * InsertItemStock reads current stock rows, writes one inventory-flow sales document per
 * warehouse, then copies reorder point, restock level and bin location onto the matching stock
 * records. InsertItemStockHistory works warehouse by warehouse on a cloned connection: it builds
 * one inventory document from a year's inventory rows, then one entry and one exit document from
 * the later movements. ImportStockInfo upserts bin locations straight into ItemStock, and
 * InsertEntityContacts copies a party's contacts onto an entity. The import methods share the
 * cancel flag, the _detailProgress text and the ProgressChanged event, and all of them turn size
 * and color IDs into attribute pairs the same way.
 */
using MySql.Data.MySqlClient;
using System;
using System.ComponentModel;
using RalnoRa.Data;
using RalnoRa.Entities;
using static RalnoRa.Entities.CommonStructures;
using RalnoRa.Business;
using RalnoRa.Utils;
using GardeRel.Utils;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace GardeRel.Data
{
    public partial class SageProvider
    {
        /// <summary>
        /// Runs in two passes over the same helper list: first it saves documents per warehouse,
        /// then it updates stock record settings. sizeId and colorId are the attribute keys that
        /// each row's size and color values are paired with. The return value counts every helper
        /// in a group whose warehouse was found, including helpers whose item is missing. Problems
        /// with single items or documents go to errorList. Any other exception is logged and
        /// rethrown.
        /// </summary>
        public int InsertItemStock(int sizeId, int colorId, out List<String> errorList)
        {
            try
            {
                errorList = new List<string>();
                int countSuccess = 0;

                // A null table skips both passes, and the method returns 0 with an empty
                // errorList.
                DataTable data = GetItemStock();

                if (data != null)
                {
                    ItemStockProvider itemStockProvider = new ItemStockProvider(_currentDb);

                    // Precondition: a sales document type configured with the inventory stock flow
                    // must exist. Otherwise parentDocType is null, the lambda on the next line
                    // throws, and the whole import is logged and rethrown before any row is read.
                    var parentDocType = GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(x => x.DocumentType == (int)EDocumentType.Sales && x.StockFlow == (int)StockFlow.inventory);
                    var nature = GlobalVars.GlobalListDocumentTypes2[(int)EDocumentType.Sales].DocumentNatures.FirstOrDefault(x => x.KeyId == parentDocType.InvoiceType);

                    // A single manager serves every warehouse. Its Init at the start of each group
                    // begins a fresh document, so the manager is never shared between warehouses'
                    // documents.
                    SalesDocumentManager documentManager = new SalesDocumentManager(_currentDb, EDocumentType.Sales, nature, StockFlow.inventory);

                    // rows is also the denominator of the first pass's progress percentage, even
                    // though grouping can skip some of the rows.
                    int rows = data.Rows.Count;

                    // Rows are buffered first so that they can be grouped by warehouse and then
                    // walked again in the second pass without requerying.
                    List<ItemStockHelper> list = new List<ItemStockHelper>();
                    for (int i = 0; i < rows; i++)
                    {
                        // Cancelling only stops the reading of rows. The rows already buffered are
                        // still grouped, saved and updated below, so a cancel gives a partial
                        // import rather than none.
                        if (_cancelPending)
                            break;

                        DataRow row = data.Rows[i];
                        int itemSizeId = 0, itemColorId = 0;
                        String binLocation = "";
                        List<ItemAttributeElement> attributes = new List<ItemAttributeElement>();

                        string itemID = row["ItemID"].ToString();
                        // DBNull.ToString() gives an empty string, and Convert.ToInt32 throws on
                        // it. A null or non-numeric SizeID, ColorID or WarehouseId therefore
                        // aborts the whole method through the outer catch.
                        itemSizeId = Convert.ToInt32(row["SizeID"].ToString());
                        itemColorId = Convert.ToInt32(row["ColorID"].ToString());
                        // A null BinLocation stays empty. The second pass reads an empty location
                        // as "nothing to set".
                        if(!row.IsNull("BinLocation"))
                            binLocation = row["BinLocation"].ToString();

                        // Items with both IDs zero get an empty attribute list and are treated as
                        // having no variants. If either ID is non-zero, both pairs are added. For
                        // example, size 3 and color 0 give (sizeId, 3) and (colorId, 0).
                        if (itemColorId != 0 || itemSizeId != 0)
                        {
                            attributes.Add(new ItemAttributeElement(sizeId, itemSizeId));
                            attributes.Add(new ItemAttributeElement(colorId, itemColorId));
                        }

                        int warehouseId = Convert.ToInt32(row["WarehouseId"].ToString());
                        
                        float floatValue;
                        // TryParse sets floatValue to 0 when parsing fails, so an unparseable
                        // quantity imports as 0 instead of throwing. Parsing uses the current
                        // culture's decimal separator. Reusing floatValue is harmless because each
                        // TryParse overwrites it.
                        float.TryParse(row["PhysicalQty2"].ToString(), out floatValue);
                        Decimal availableQty = (Decimal)floatValue;

                        float.TryParse(row["ReorderPoint2"].ToString(), out floatValue);
                        Decimal reorderPoint = (Decimal)floatValue;

                        float.TryParse(row["RestockLevel2"].ToString(), out floatValue);
                        Decimal restockLevel = (Decimal)floatValue;

                        var helper = new ItemStockHelper()
                        {
                            ItemKeyId = itemID,
                            AttributesElements = attributes,
                            WarehouseId = warehouseId,
                            AvailableQty = availableQty,
                            ReorderPoint = reorderPoint,
                            RestockLevel = restockLevel,
                            WarehouseLocation = binLocation
                        };

                        list.Add(helper);
                    }

                    // GroupBy keeps warehouses in the order they first appear in the rows. Each
                    // group keeps its rows in their original order.
                    var grouping = list.GroupBy(x => x.WarehouseId);
                    int progressIndex = 0;

                    int outOf = grouping.Count();

                    foreach (var group in grouping)
                    {
                        // A group is skipped only if its warehouse is missing from the global
                        // list. None of its rows are counted or saved, and one error is recorded
                        // for the whole group.
                        var warehouse = GlobalVars.GlobalListWarehouses.FirstOrDefault(x => x.Id == group.Key);

                        if (warehouse != null)
                        {
                            documentManager.Init();

                            foreach (var helper in group)
                            {
                                // An item missing from the global list gets an error message and
                                // no document line. The rest of the group is still saved.
                                var item = GlobalVars.GlobalListItemBE.FirstOrDefault(x => x.KeyId == helper.ItemKeyId);
                                if (item != null)
                                {
                                    // A new detail line is started before SetItem, so each helper
                                    // fills its own line instead of overwriting the previous one.
                                    documentManager.DetailManager.Init(true, true);

                                    // The same item may stand on several lines (one per attribute
                                    // combination) and take stock below zero: stock is not
                                    // validated (no validateStock flag).
                                    ItemDetailAdditionFlags flags = 0;

                                    documentManager.DetailManager.SetItem(item, helper.AttributesElements, flags);

                                    // The physical quantity is used as it stands. A negative value
                                    // makes the line a negative adjustment, and the branch below
                                    // handles its price.
                                    documentManager.DetailManager.CurrentDetail.Quantity = helper.AvailableQty;

                                    if (helper.AvailableQty < 0)
                                    {
                                        //se o valor em stock for menor que zero, o documento vai ter uma ajuste negativo.
                                        //o custo é mantido por isso definimos o preço a zero.
                                        documentManager.DetailManager.CurrentDetail.Price = new Price()
                                        {
                                            NetPrice = 0,
                                            TaxIncludedPrice = 0
                                        };
                                    }

                                    documentManager.DetailManager.SetOriginWarehouseId(helper.WarehouseId, true);
                                }
                                else
                                {
                                    errorList.Add(String.Format("Stock Inicial de Artigos {0} : {1}", helper.ItemKeyId, "O Artigo não existe"));
                                }
                                // This counts the helper whether or not the item existed. The
                                // count therefore reflects rows processed in known warehouses, not
                                // lines actually added.
                                countSuccess += 1;

                                // progressIndex runs across all groups against the full row count.
                                // For example, with 200 rows, the 50th helper reports "50 de 200"
                                // and 25%. Skipped warehouses keep this pass from reaching 100%.
                                _detailProgress = String.Format("{0} de {1}", progressIndex + 1, rows);
                                if (ProgressChanged != null)
                                    ProgressChanged(this, new ProgressChangedEventArgs(((++progressIndex) * 100) / rows, null));
                            }

                            // Calculate must run before Save. A failure here costs only this
                            // warehouse's document: its message has an empty item key, and the
                            // loop goes on with the next warehouse.
                            try
                            {
                                documentManager.Calculate();
                                documentManager.Save();
                            }
                            catch (Exception e)
                            {
                                errorList.Add(String.Format("Stock Inicial de Artigos {0} : {1}", "", e.Message));
                            }
                        }
                        else
                        {
                            errorList.Add(String.Format("Stock Inicial de Artigos {0} : {1}", group.Key, "O Armazém não existe"));
                        }
                    }

                    // Progress restarts from zero for the second pass and is measured against
                    // list.Count rather than rows.
                    progressIndex = 0;
                    foreach (var helper in list)
                    {
                        // A stock record is touched only when there is something to set. For
                        // example, reorder 0, restock 0 and an empty bin location skip the helper.
                        // Reorder 5 with no bin location still updates the record and writes an
                        // empty location.
                        if ((helper.ReorderPoint > 0 || helper.RestockLevel > 0) || !String.IsNullOrEmpty(helper.WarehouseLocation))
                        {
                            var itemDetailBE = GlobalVars.GlobalListItemBE.FirstOrDefault(x => x.KeyId == helper.ItemKeyId);
                            if (itemDetailBE != null)
                            {
                                // The record is looked up by item, warehouse and attribute
                                // combination. A missing record, such as one for a row whose
                                // document failed, is passed over silently with no error.
                                var itemStockBE = itemStockProvider.Get(itemDetailBE.KeyId, helper.WarehouseId, helper.AttributesElements);
                                if (itemStockBE != null)
                                {
                                    itemStockBE.MinimumQuantity = helper.ReorderPoint;
                                    itemStockBE.RestockQuantity = helper.RestockLevel;
                                    itemStockBE.WarehouseLocation = helper.WarehouseLocation;
                                    itemStockProvider.Save(itemStockBE, false, true);
                                }
                            }
                        }
                        _detailProgress = String.Format("{0} de {1}", progressIndex + 1, list.Count);
                        if (ProgressChanged != null)
                            ProgressChanged(this, new ProgressChangedEventArgs(((++progressIndex) * 100) / list.Count, null));
                    }
                }

                // countSuccess only grows in the first pass, so the second pass never changes the
                // result.
                return countSuccess;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                // The exception is logged before it reaches the caller, who then gets no return
                // value or errorList.
                throw ex;
            }
        }

        /// <summary>
        /// Rebuilds a year's stock history for each warehouse listed in the source. Each warehouse
        /// first gets an inventory document dated at its latest inventory line, then an entry and
        /// an exit document for the movements after that point. serieId sets the inventory
        /// document's series. The result counts the documents that saved successfully, which can be
        /// up to three per warehouse.
        /// </summary>
        public int InsertItemStockHistory(int serieId, int year, int sizeId, int colorId, out List<String> errorList)
        {
            // All documents here are written through a clone of the current database. The clone is
            // closed on both the normal path and the exception path.
            var db = Db.CurrentDatabase.Clone();
            try
            {
                int rows = 0;
                int countSuccess = 0;
                int countSuccessL = 0;
                errorList = new List<string>();

                List<int> warehouseIds = new List<int>();
                DataTable dataWarehouses = GetAllWarehouses();

                if (dataWarehouses != null)
                {
                    foreach (DataRow row in dataWarehouses.Rows)
                    {
                        if (row["WarehouseID"] != null)
                        {
                            warehouseIds.Add(Convert.ToInt32(row["WarehouseID"].ToString()));
                        }
                    }
                }

                //ordenar por armazém
                foreach (var warehouseID in warehouseIds)
                {
                    // Only warehouses that also exist in the global list are processed.
                    var warehouse = GlobalVars.GlobalListWarehouses.FirstOrDefault(x => x.Id == warehouseID);
                    if (warehouse != null)
                    {
                        DataTable data = GetItemStockHistoryInventory(year, warehouseID);

                        if (data != null)
                        {
                            // The floor date stays in place when the inventory query returns no
                            // rows. In that case it is what GetItemStockHistory receives as its
                            // cutoff.
                            DateTime dtMaxDate = new DateTime(1971, 1, 1);
                            if (data.Rows.Count > 0)
                            {
                                // rows grows as each warehouse and phase adds its rows, while
                                // countSuccess keeps climbing. With 100 inventory rows, progress
                                // reaches 100%. Adding 50 daily rows makes rows 150, so the next
                                // row reports 101*100/150 = 67%.
                                rows += data.Rows.Count;

                                var parentDocType = GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(x => x.DocumentType == (int)EDocumentType.Sales && x.StockFlow == (int)StockFlow.inventory);
                                var nature = GlobalVars.GlobalListDocumentTypes2[(int)EDocumentType.Sales].DocumentNatures.FirstOrDefault(x => x.KeyId == parentDocType.InvoiceType);

                                // Init has to come before SetSeries and the entity assignment,
                                // because it starts the document they configure.
                                SalesDocumentManager documentManager = new SalesDocumentManager(db, EDocumentType.Sales, nature, StockFlow.inventory);
                                documentManager.Init();
                                documentManager.SetSeries(serieId);
                                documentManager.CurrentDocument.Entity = new Entity();
                                documentManager.CurrentDocument.Entity.KeyId = "0";

                                foreach (DataRow row in data.Rows)
                                {
                                    int itemSizeId = 0, itemColorId = 0;
                                    List<ItemAttributeElement> attributes = new List<ItemAttributeElement>();

                                    // The break ends only this warehouse's inventory rows. The
                                    // document is still saved and the daily movements below still
                                    // run. Later warehouses break on their first inventory row, so
                                    // their documents are saved with no lines.
                                    if (_cancelPending)
                                        break;

                                    string itemKeyId = row["ItemID"].ToString();
                                    itemSizeId = Convert.ToInt32(row["SizeID"].ToString());
                                    itemColorId = Convert.ToInt32(row["ColorID"].ToString());

                                    if (itemColorId != 0 || itemSizeId != 0)
                                    {
                                        attributes.Add(new ItemAttributeElement(sizeId, itemSizeId));
                                        attributes.Add(new ItemAttributeElement(colorId, itemColorId));
                                    }

                                    decimal qty = StringUtils.StringToDecimal(row["Quantity"].ToString());
                                    // The delivery time is dropped and replaced with 23:59:59 of
                                    // the same day. A delivery at 10:15 becomes 23:59:59, so the
                                    // inventory line counts at the end of its day.
                                    DateTime taxPointDate = Convert.ToDateTime(row["ActualDeliveryDate"].ToString());
                                    taxPointDate = new DateTime(taxPointDate.Year, taxPointDate.Month, taxPointDate.Day);
                                    taxPointDate = taxPointDate.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
                                    // The latest end-of-day time becomes the document's creation
                                    // date and the cutoff for the daily movement query.
                                    if (taxPointDate > dtMaxDate)
                                        dtMaxDate = taxPointDate;

                                    // Negative inventory quantities are skipped without an error,
                                    // but they still advance the progress count.
                                    if (qty >= 0)
                                    {
                                        var item = GlobalVars.GlobalListItemBE.FirstOrDefault(x => x.KeyId == itemKeyId);
                                        if (item != null)
                                        {
                                            documentManager.DetailManager.Init(true, true);

                                            ItemDetailAdditionFlags flags = 0;

                                            documentManager.DetailManager.SetItem(item, attributes, flags);

                                            documentManager.DetailManager.CurrentDetail.Quantity = qty;
                                            documentManager.DetailManager.CurrentDetail.TaxPointDate = taxPointDate;

                                            documentManager.DetailManager.SetOriginWarehouseId(warehouseID, true);
                                        }
                                        else
                                        {
                                            errorList.Add(String.Format("Historico de Stock: O Artigo {0} não existe", itemKeyId));
                                        }
                                    }

                                    // countSuccess counts rows for progress only. The method's
                                    // result comes from countSuccessL.
                                    _detailProgress = String.Format("{0} de {1}", ++countSuccess, rows);
                                    if (ProgressChanged != null)
                                        ProgressChanged(this, new ProgressChangedEventArgs((countSuccess * 100) / rows, null));
                                }

                                try
                                {
                                    // The document is dated at the last inventory line's end of
                                    // day. Save's boolean result is checked, and a false result is
                                    // recorded with the document identifier.
                                    documentManager.SetCreateDate(dtMaxDate);
                                    documentManager.Calculate();
                                    
                                    if (documentManager.Save())
                                    {
                                        countSuccessL++;
                                    }
                                    else
                                    {
                                        errorList.Add(string.Format("Historico de Stock não gravado: {0}", documentManager.CurrentDocument.DocumentIdentifier));
                                    }
                                }
                                catch (Exception e)
                                {
                                    errorList.Add(String.Format("Historico de Stock : {0}", e.Message));
                                }
                            }

                            // This query runs for every warehouse whose inventory query returned a
                            // table, even an empty one. It receives whatever cutoff the inventory
                            // rows produced.
                            DataTable dailyData = GetItemStockHistory(year, warehouseID, dtMaxDate);

                            if (dailyData != null && dailyData.Rows.Count > 0)
                            {
                                rows += dailyData.Rows.Count;

                                // Precondition: sales document types with the ingoing and outgoing
                                // stock flows must both be configured, or the nature lookups below
                                // throw.
                                var stockEntry = GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(x => x.DocumentType == (int)EDocumentType.Sales && x.StockFlow == (int)StockFlow.ingoing);
                                var stockExit = GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(x => x.DocumentType == (int)EDocumentType.Sales && x.StockFlow == (int)StockFlow.outgoing);

                                var stockEntryNature = GlobalVars.GlobalListDocumentTypes2[(int)EDocumentType.Sales].DocumentNatures.FirstOrDefault(x => x.KeyId == stockEntry.InvoiceType);
                                var stockExitNature = GlobalVars.GlobalListDocumentTypes2[(int)EDocumentType.Sales].DocumentNatures.FirstOrDefault(x => x.KeyId == stockExit.InvoiceType);

                                SalesDocumentManager documentManagerStockEntry = new SalesDocumentManager(db, EDocumentType.Sales, stockEntryNature, StockFlow.ingoing);
                                SalesDocumentManager documentManagerStockExit = new SalesDocumentManager(db, EDocumentType.Sales, stockExitNature, StockFlow.outgoing);

                                // Both documents are started before the loop because any row may
                                // go to either of them.
                                documentManagerStockEntry.Init();
                                documentManagerStockExit.Init();

                                foreach (DataRow row in dailyData.Rows)
                                {
                                    int itemSizeId = 0, itemColorId = 0;
                                    List<ItemAttributeElement> attributes = new List<ItemAttributeElement>();

                                    string itemKeyId = row["ItemID"].ToString();
                                    itemSizeId = Convert.ToInt32(row["SizeID"].ToString());
                                    itemColorId = Convert.ToInt32(row["ColorID"].ToString());

                                    if (itemColorId != 0 || itemSizeId != 0)
                                    {
                                        attributes.Add(new ItemAttributeElement(sizeId, itemSizeId));
                                        attributes.Add(new ItemAttributeElement(colorId, itemColorId));
                                    }

                                    decimal qty = StringUtils.StringToDecimal(row["Quantity"].ToString());
                                    DateTime taxPointDate = Convert.ToDateTime(row["ActualDeliveryDate"].ToString());
                                    // An Increase rule sends the row to the entry document with
                                    // its quantity unchanged. Any other rule sends it to the exit
                                    // document with the absolute value, so -4 becomes an exit line
                                    // of 4. Unlike inventory lines, these keep their original time
                                    // of day. This loop does not check for cancellation.
                                    int physicalQtyRule = Convert.ToInt32(row["PhysicalQtyRule"].ToString());

                                    var item = GlobalVars.GlobalListItemBE.FirstOrDefault(x => x.KeyId == itemKeyId);
                                    if (item != null)
                                    {
                                        ItemDetailAdditionFlags flags = 0;

                                        if (physicalQtyRule == (int)PhysicalQtyRule.Increase) //Entrou
                                        {
                                            documentManagerStockEntry.DetailManager.Init(true, true);

                                            documentManagerStockEntry.DetailManager.SetItem(item, attributes, flags);
                                            documentManagerStockEntry.DetailManager.CurrentDetail.Quantity = qty;
                                            documentManagerStockEntry.DetailManager.CurrentDetail.TaxPointDate = taxPointDate;
                                            documentManagerStockEntry.DetailManager.SetOriginWarehouseId(warehouseID, true);
                                        }
                                        else //Saiu
                                        {
                                            documentManagerStockExit.DetailManager.Init(true, true);

                                            documentManagerStockExit.DetailManager.SetItem(item, attributes, flags);
                                            documentManagerStockExit.DetailManager.CurrentDetail.Quantity = Math.Abs(qty);
                                            documentManagerStockExit.DetailManager.CurrentDetail.TaxPointDate = taxPointDate;
                                            documentManagerStockExit.DetailManager.SetOriginWarehouseId(warehouseID, true);
                                        }
                                    }
                                    else
                                    {
                                        errorList.Add(String.Format("Historico de Stock: O Artigo {0} não existe", itemKeyId));
                                    }

                                    _detailProgress = String.Format("{0} de {1}", ++countSuccess, rows);
                                    if (ProgressChanged != null)
                                        ProgressChanged(this, new ProgressChangedEventArgs((countSuccess * 100) / rows, null));
                                }

                                // Entry and exit documents are calculated, validated and saved
                                // separately. A failure or exception in the entry document is
                                // recorded and does not stop the exit document.
                                try
                                {
                                    documentManagerStockEntry.Calculate();
                                    if (documentManagerStockEntry.Validate())
                                    {
                                        if (documentManagerStockEntry.Save())
                                        {
                                            countSuccessL++;
                                        }
                                        else
                                        {
                                            errorList.Add(string.Format("Historico de Stock não gravado: {0}", documentManagerStockEntry.CurrentDocument.DocumentIdentifier));
                                        }
                                    }
                                    else
                                    {
                                        errorList.Add(string.Format("Historico de Stock não validado: {0}", documentManagerStockEntry.CurrentDocument.DocumentIdentifier));
                                    }
                                }
                                catch (Exception e)
                                {
                                    errorList.Add(String.Format("Historico de Stock: {0}", e.Message));
                                }

                                try
                                {
                                    documentManagerStockExit.Calculate();
                                    if (documentManagerStockExit.Validate())
                                    {
                                        if (documentManagerStockExit.Save())
                                        {
                                            countSuccessL++;
                                        }
                                        else
                                        {
                                            errorList.Add(string.Format("Historico de Stock não gravado: {0}", documentManagerStockExit.CurrentDocument.DocumentIdentifier));
                                        }
                                    }
                                    else
                                    {
                                        errorList.Add(string.Format("Historico de Stock não validado: {0}", documentManagerStockExit.CurrentDocument.DocumentIdentifier));
                                    }
                                }
                                catch (Exception e)
                                {
                                    errorList.Add(String.Format("Historico de Stock: {0}", e.Message));
                                }
                            }
                        }
                        else
                        {
                            errorList.Add(String.Format("Historico de Stock : O Armazém {0} não existe", warehouseID));
                        }
                    }
                }
                // Reached only if no exception escaped. The clone is released, and the method
                // returns the number of documents whose Save returned true.
                db.Close();
                db = null;
                return countSuccessL;
            }
            catch (Exception ex)
            {
                // The clone is closed here too, so a failure leaves no connection open before the
                // exception is logged and rethrown.
                db.Close();
                db = null;
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Writes bin locations straight into ItemStock with one SQL upsert per source row, without
        /// going through documents or the stock provider. The result is the number of rows whose
        /// command ran. A cancel returns the count so far.
        /// </summary>
        public int ImportStockInfo(int sizeId, int colorId, out List<String> errorList)
        {
            try
            {
                errorList = new List<string>();
                int countSuccess = 0;

                DataTable data = GetItemStockInfo();

                if (data != null)
                {
                    int rows = data.Rows.Count;

                    // The per-row variables are declared once and reset at the top of each
                    // iteration, so values from a previous row never carry over.
                    DbParameter[] parameter = null;
                    string sql = "";

                    DataRow row;
                    string itemKeyId = "";
                    int warehouseId = 0;
                    int itemSizeId = 0, itemColorId = 0;
                    String binLocation = "";
                    List<ItemAttributeElement> attributes = new List<ItemAttributeElement>();

                    for (int i = 0; i < rows; i++)
                    {
                        if (_cancelPending)
                            break;

                        row = data.Rows[i];

                        itemKeyId = "";
                        warehouseId = 0;
                        itemSizeId = 0; itemColorId = 0;
                        binLocation = "";
                        attributes = new List<ItemAttributeElement>();

                        itemKeyId = row["ItemID"].ToString();
                        warehouseId = Convert.ToInt32(row["WarehouseId"].ToString());
                        itemSizeId = Convert.ToInt32(row["SizeID"].ToString());
                        itemColorId = Convert.ToInt32(row["ColorID"].ToString());
                        if (!row.IsNull("BinLocation"))
                            binLocation = row["BinLocation"].ToString();

                        if (itemColorId != 0 || itemSizeId != 0)
                        {
                            attributes.Add(new ItemAttributeElement(sizeId, itemSizeId));
                            attributes.Add(new ItemAttributeElement(colorId, itemColorId));
                        }

                        // This is MySQL upsert syntax. A row that collides with an existing
                        // ItemStock row on a unique or primary key only has its WarehouseLocation
                        // overwritten. Otherwise a new row is inserted with these four columns.
                        sql =
                            @"INSERT INTO ItemStock
                                (
                                    ItemKeyId, WarehouseId, WarehouseLocation, AttributeCode
                                )
                                values
                                (
                                    @p_itemKeyId, @p_warehouseId, @p_warehouseLocation, @p_attributeCode 
                                ) 
                                 ON DUPLICATE KEY UPDATE WarehouseLocation = @p_warehouseLocation;";

                        parameter = new DbParameter[4];
                        parameter[0] = _currentDb.CreateParameter("@p_itemKeyId", itemKeyId);
                        parameter[1] = _currentDb.CreateParameter("@p_warehouseId", warehouseId);
                        parameter[2] = _currentDb.CreateParameter("@p_warehouseLocation", binLocation);
                        // The attribute list is turned into the stored code. Items whose size and
                        // color are both zero pass an empty list.
                        parameter[3] = _currentDb.CreateParameter("@p_attributeCode", ItemAttributeElement.GetKey(attributes));

                        // Each row runs as its own command, and nothing here wraps them in a
                        // transaction. An exception stops the loop, but rows already written stay
                        // written before the error is logged and rethrown.
                        _currentDb.ExecuteCommand(sql, parameter);

                        countSuccess += 1;

                        // For example, with 40 rows, i = 9 reports "10 de 40" and 10*100/40 = 25%.
                        _detailProgress = String.Format("{0} de {1}", i + 1, rows);
                        if (ProgressChanged != null)
                            ProgressChanged(this, new ProgressChangedEventArgs(((i + 1) * 100) / rows, null));
                    }

                }
                return countSuccess;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Copies the contacts of the source party partyId onto the entity entityKeyId. A contact
        /// whose name matches an existing one updates that contact, and any other contact is added.
        /// Unlike the import methods, exceptions here are logged and swallowed, so the caller
        /// carries on.
        /// </summary>
        private void InsertEntityContacts(string partyId, string entityKeyId, EntityContactType contactType)
        {
            try
            {
                DataTable data = GetCustomerContacts(partyId);

                if (data != null)
                {
                    EntityContactsProvider provider = new EntityContactsProvider(_currentDb);

                    int rows = data.Rows.Count;
                    
                    if(rows > 0)
                    {
                        // Existing contacts are loaded once, before the loop. Contacts saved
                        // during the loop are not added to this list, so two source rows with the
                        // same name both miss the lookup.
                        var list = provider.GetEntityContactsByEntityKeyId(entityKeyId);

                        for (int i = 0; i < data.Rows.Count; i++)
                        {
                            if (_cancelPending)
                                break;

                            DataRow row = data.Rows[i];

                            EntityContactsBE contact = new EntityContactsBE();

                            contact.EntityKeyId = entityKeyId;
                            contact.EntityType = contactType;
                            contact.PicturePath = string.Empty;
                            // A DataRow column never reads as C# null. A DBNull column becomes an
                            // empty string here through DBNull.ToString().
                            if (row["Name"] != null)
                                contact.Name = row["Name"].ToString();
                            if (row["Title"] != null)
                                contact.Title = row["Title"].ToString();
                            // BirthDate is the only field tested for DBNull, because converting
                            // the empty string from a null column to a date would throw.
                            if (row["BirthDate"] != null && row["BirthDate"] != System.DBNull.Value)
                                contact.BirthDate = Convert.ToDateTime(row["BirthDate"].ToString());
                            if (row["Position"] != null)
                                contact.Position = row["Position"].ToString();
                            if (row["Comments"] != null)
                                contact.Obs = row["Comments"].ToString();
                            if (row["EmailAddress"] != null)
                                contact.Email1 = row["EmailAddress"].ToString();
                            if (row["TelephoneNumber"] != null)
                                contact.Phone1 = row["TelephoneNumber"].ToString();
                            // Phone numbers are cut to their first 20 characters. For example, a
                            // 25-character number keeps characters 1 to 20.
                            if (contact.Phone1.Length > 20)
                                contact.Phone1 = contact.Phone1.Substring(0,20);

                            // Contacts are matched by exact, case-sensitive name equality only.
                            var contact1 = list.FirstOrDefault(x => x.Name == contact.Name);

                            if (contact1 == null)
                            {
                                provider.Save(contact, true);
                            }
                            else
                            {
                                // The matched contact's Id is copied, so the save with false
                                // targets the existing record rather than the new object's default
                                // Id.
                                contact.Id = contact1.Id;
                                provider.Save(contact, false);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the error is logged. Contacts saved before the failure stay saved.
                Log.Write(ex);
            }
        }
    }
}
