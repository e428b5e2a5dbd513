/*
 * Imports rows from an external source database into local stores: supplier prices per item, stock
 * documents with their lines, and customer checking-account adjustments for earlier years. Each
 * public method reads a DataTable through query helpers of this partial class. It maps each row
 * onto a local entity or document and saves it, adding per-row failures to the errorList out
 * parameter and returning the number saved. The three main loops check the shared _cancelPending
 * flag before each row and report through _detailProgress and the ProgressChanged event. Stock
 * documents and checking-account adjustments go through a cloned database connection, while
 * lookups read _currentDb and the caches in GlobalVars.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RalnoRa;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace GardeRel.Data
{
    public partial class SageProvider
    {
        /// <summary>
        /// Replaces the stored item-supplier records with the rows from GetAllItemSuppliers and
        /// returns how many were saved. The sizeId argument is the attribute id paired with each
        /// row's SizeID to build an AttributeKey. Deletion happens before any row is saved, so
        /// after a cancel or failed saves only the rows saved so far remain.
        /// </summary>
        public int ImportItemSupplier(int sizeId, out List<string> errorList)
        {
            // Failures outside the per-row save end the whole import rather than being listed: the
            // query, the delete and any field conversion. They are logged and rethrown.
            try
            {
                errorList = new List<string>();
                int imported = 0;
                var dt = GetAllItemSuppliers();

                // A null table skips everything, and existing records stay untouched, so the
                // method returns 0.
                if (dt != null)
                {
                    ItemSupplier iSupplier = new ItemSupplier();
                    ItemSupplierProvider iSupplierProvider = new ItemSupplierProvider(_currentDb);
                    int attributeValueId = 0;

                    // The count is the denominator of the progress percentage. It is nonzero
                    // whenever the loop body runs.
                    int itemSuppliersCount = dt.Rows.Count;

                    // Deletion is tied to having rows, so an empty result keeps the current
                    // supplier prices instead of wiping them.
                    if (itemSuppliersCount > 0)
                        iSupplierProvider.DeleteAll();

                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        // Checked before each row; breaking out still returns the count saved up
                        // to that point.
                        if (_cancelPending)
                        {
                            break;
                        }

                        //Preencher campos
                        var row = dt.Rows[i];
                        // A fresh record per row, together with resetting attributeValueId, means
                        // a null column leaves its field at the default instead of carrying the
                        // previous row's value.
                        iSupplier = new ItemSupplier();
                        attributeValueId = 0;

                        if (!row.IsNull("ItemId"))
                            iSupplier.ItemId = row["ItemId"].ToString();
                        // A SizeID of zero or below leaves AttributeKey unset. A positive one
                        // builds the key from a single-element list, e.g. sizeId 4 and SizeID 12
                        // give the key of element (4, 12).
                        if (!row.IsNull("SizeID"))
                        {
                            // A value that is not an integer makes Convert.ToInt32 throw, which
                            // reaches the outer catch and stops the import.
                            attributeValueId = Convert.ToInt32(row["SizeID"].ToString());

                            if (attributeValueId > 0)
                            {
                                iSupplier.AttributeKey = ItemAttributeElement.GetKey(new List<ItemAttributeElement> { new ItemAttributeElement(sizeId, attributeValueId) });
                            }
                        }
                        // Each remaining column is copied only when not null; decimals and dates
                        // are converted straight from the raw column value.
                        if (!row.IsNull("RSupplierID"))
                            iSupplier.SupplierId = row["RSupplierID"].ToString();
                        if (!row.IsNull("ReorderID"))
                            iSupplier.SupplierItemId = row["ReorderID"].ToString();
                        if (!row.IsNull("CostPrice"))
                            iSupplier.NetPrice = Convert.ToDecimal(row["CostPrice"]);
                        if (!row.IsNull("TaxIncludedCostPrice"))
                            iSupplier.RetailPrice = Convert.ToDecimal(row["TaxIncludedCostPrice"]);
                        if (!row.IsNull("CostPriceDate"))
                            iSupplier.CostPriceDate = Convert.ToDateTime(row["CostPriceDate"]);
                        if (!row.IsNull("CurrencyID"))
                            iSupplier.CurrencyKeyId = row["CurrencyID"].ToString();
                        if (!row.IsNull("CurrencyExchange"))
                            iSupplier.CurrencyRate = Convert.ToDecimal(row["CurrencyExchange"]);
                        if (!row.IsNull("Discount1"))
                            iSupplier.Discount1 = Convert.ToDecimal(row["Discount1"]);
                        if (!row.IsNull("Discount2"))
                            iSupplier.Discount2 = Convert.ToDecimal(row["Discount2"]);
                        if (!row.IsNull("Discount3"))
                            iSupplier.Discount3 = Convert.ToDecimal(row["Discount3"]);
                        if (!row.IsNull("MinOrder"))
                            iSupplier.MinOrder = Convert.ToDecimal(row["MinOrder"]);

                        //save    
                        try
                        {
                            // A failed save is listed with item, supplier and supplier item ids,
                            // and the loop goes on with the next row, which is not counted.
                            iSupplierProvider.Save(iSupplier);
                            imported++;
                        }
                        catch (Exception ex)
                        {
                            errorList.Add(string.Format("Preço de Fornecedor {0} - {1} - {2} : {3}", iSupplier.ItemId, iSupplier.SupplierId, iSupplier.SupplierItemId, ex.Message));
                        }

                        // Progress is reported whether or not the save succeeded. The percentage
                        // uses integer division, so row 3 of 8 gives 300 / 8 = 37.
                        _detailProgress = string.Format("{0} de {1}", (i + 1), itemSuppliersCount);

                        if (ProgressChanged != null)
                            ProgressChanged(this, new System.ComponentModel.ProgressChangedEventArgs((((i + 1) * 100) / itemSuppliersCount), null));
                    }
                }

                // The count of saved rows, which is lower than the rows read when saves fail or a
                // cancel stops the loop.
                return imported;
            }
            catch (Exception ex)
            {
                // Logged here before rethrowing, so callers receive the exception without the
                // per-row error list being extended.
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// For each source stock document of the mapped codes in the given year, builds a local
        /// stock document with SalesDocumentManager on the cloned connection. It fills the lines
        /// from GetStockDetails, then calculates and saves the document, returning how many saved.
        /// documentsTypes maps a source document code to a local document type id. sizeId and
        /// colorId are the attribute ids paired with each line's SizeID and ColorID.
        /// </summary>
        public int ImportStockDocuments(Dictionary<string, int> documentsTypes, int SeriesId, int year, int sizeId, int colorId, out List<string> errorList)
        {
            // These identifiers live outside the loop so the outer catch can name the document
            // being read when an unexpected failure ended the import.
            errorList = new List<string>();
            string sageDocId = string.Empty;
            string sageDocSerial = string.Empty;
            int sageDocNumber = 0;
            int sageDocStatus = 0;
            int sageTransactionNature = 0;

            // Each stock import works on its own clone of the current database connection, which
            // is closed on both the normal and the failure path. Other provider calls in this method
            // still use the class field _currentDb.
            var cloneDb = Db.CurrentDatabase.Clone();

            try
            {
                int imported = 0;

                // With no mapped codes nothing is queried, and the method closes the clone and
                // returns 0.
                if (documentsTypes.Count > 0)
                {
                    //Preecher parametros do Documento
                    var serie = GlobalVars.GlobalListXConfigDocumentsSeries.FirstOrDefault(x => x.Id == SeriesId);
                    // Series and tax region are looked up once from the global caches and shared
                    // by every document of the run.
                    XConfigRegionBE region = GlobalVars.GlobalListRegions.FirstOrDefault(x => x.Id == GlobalVars.GlobalXConfigBE.RegionId);

                    //obter documentos para importar
                    DataTable dt = GetStockDocuments(documentsTypes.Keys, year);

                    // One manager serves every document. Each iteration assigns a new
                    // CurrentDocument, so all per-document settings below are set again for every
                    // row.
                    SalesDocumentManager manager = new SalesDocumentManager(cloneDb, EDocumentType.Sales, true);

                    if (dt != null && dt.Rows.Count > 0)
                    {
                        // Rows skipped by either continue below also skip their progress report.
                        // The next reported row catches up because the percentage is taken from r.
                        int soDocumentsCount = dt.Rows.Count;

                        for (int r = 0; r < dt.Rows.Count; r++)
                        {
                            if (_cancelPending)
                            {
                                break;
                            }

                            // A new set per document, so items recorded on one inventory document
                            // do not affect the zero lines of the next.
                            HashSet<string> itemsWithMovements = new HashSet<string>();

                            var row = dt.Rows[r];
                            //Obter dados do documento
                            sageDocStatus = Convert.ToInt32(row["TransStatus"].ToString());
                            sageTransactionNature = Convert.ToInt32(row["TransactionNatureID"].ToString());
                            // A row with transaction nature 3009 is imported only when its status
                            // is 7; rows of every other nature are imported whatever their status.
                            if (sageTransactionNature == 3009 && sageDocStatus != 7)
                                continue;
                            // Header fields are converted from their string form. A null numeric
                            // or date column becomes an empty string that Convert rejects, and the
                            // outer catch then ends the whole import.
                            sageDocId = row["TransDocument"].ToString();
                            sageDocSerial = row["TransSerial"].ToString();
                            sageDocNumber = Convert.ToInt32(row["TransDocNumber"].ToString());
                            string extraDocReference = row["ContractReferenceNumber"].ToString();
                            bool taxIncluded = Convert.ToBoolean(row["TransactionTaxIncluded"].ToString());
                            int desWareHouseId = Convert.ToInt32(row["WarehouseReceipt"].ToString());
                            int origWareHouseId = Convert.ToInt32(row["WarehouseOutgoing"].ToString());
                            DateTime createDate = Convert.ToDateTime(row["CreateDate"].ToString());
                            DateTime taxPointDate = Convert.ToDateTime(row["ActualDeliveryDate"].ToString());
                            DateTime docDate = DateTime.Now;
                            // The document code must be a key of documentsTypes; otherwise the
                            // indexer throws and the import stops in the outer catch.
                            int docTypeId = documentsTypes[sageDocId];

                            //Preecher agregação Documento
                            StockDocument doc = new StockDocument();
                            // A new Guid per document; every line later copies it into
                            // DocumentGuid.
                            doc.Guid = Guid.NewGuid();
                            doc.OsDate = DateTime.Now;
                            // The document gets an Entity with KeyId "0" and empty account and
                            // address objects, not a party taken from the source row.
                            doc.Entity = new Entity();
                            doc.Entity.KeyId = "0";
                            doc.Taxes = new List<TaxValue>();
                            doc.Account = new Account();
                            doc.Address = new Address();
                            doc.LoadPlace = new Address();
                            doc.UnloadPlace = new Address();
                            doc.SalesMan = SystemSettings.CurrentUser;
                            doc.SalesManId = SystemSettings.CurrentUser.Id;
                            doc.Currency = GlobalVars.GlobalActualCurrency;
                            doc.TaxRegion = region;
                            doc.Type = docTypeId;
                            // TypeEntity comes from the cached document types; its StockFlow
                            // chooses the warehouses below and is copied onto every line.
                            doc.TypeEntity = GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(x => x.Id == docTypeId);
                            doc.Series = serie.Id;
                            doc.SeriesEntity = serie;

                            // The document is assigned first so the following manager calls act on
                            // it. GetNextNumber computes the next number for this type and series,
                            // passing its date out through docDate, and SetNumber applies it.
                            manager.CurrentDocument = doc;
                            manager.SetNumber(manager.GetNextNumber(manager.CurrentDocument.Type, manager.CurrentDocument.Series, out docDate));

                            manager.CurrentDocument.PaymentMode = new PaymentModeBE();
                            manager.CurrentDocument.PaymentType = new PaymentTypeBE();
                            // The source creation date is passed to the manager and also stored as
                            // CreateDate, while OsDate keeps the import time.
                            manager.SetExternalDocumentSourceCreationDate(createDate);
                            manager.RepeatedStockOption = OptionRepeatItemStock.AddQuantityToOldItem;
                            manager.CurrentDocument.HasTaxIncludedPrices = taxIncluded;
                            manager.CurrentDocument.CreateDate = createDate;
                            // ActualDeliveryDate becomes the default tax point date, which each
                            // line, zero-quantity lines included, copies.
                            manager.DefaultTaxPointDate = taxPointDate;
                            manager.CurrentDocument.ExtraDocReference = extraDocReference;

                            // A transfer moves stock from the outgoing to the receiving warehouse, and an
                            // outgoing flow only takes stock out of the outgoing one. Every other flow, inventory
                            // included, posts to the receiving warehouse with no destination.
                            if (manager.CurrentDocument.TypeEntity.StockFlow == (int)StockFlow.transfer)
                            {
                                manager.DefaultWarehouseId = origWareHouseId;
                                manager.DestinationWarehouseId = desWareHouseId;
                            }
                            else if (manager.CurrentDocument.TypeEntity.StockFlow == (int)StockFlow.outgoing)
                            {
                                manager.DefaultWarehouseId = origWareHouseId;
                                manager.DestinationWarehouseId = 0;
                            }
                            else
                            {
                                manager.DefaultWarehouseId = desWareHouseId;
                                manager.DestinationWarehouseId = 0;
                            }

                            // Without a source contract reference, the reference becomes code,
                            // serial and number, e.g. code "ES", serial "A", number 15 give "ES
                            // A/15". Both branches append the same import note to Observation.
                            if (string.IsNullOrEmpty(manager.CurrentDocument.ExtraDocReference))
                            {
                                manager.CurrentDocument.ExtraDocReference = string.Format("{0} {1}/{2}", sageDocId, sageDocSerial, sageDocNumber);
                                manager.CurrentDocument.Observation += string.Format("Importado de {0} {1}/{2}", sageDocId, sageDocSerial, sageDocNumber);
                            }
                            else
                            {
                                manager.CurrentDocument.Observation += string.Format("Importado de {0} {1}/{2}", sageDocId, sageDocSerial, sageDocNumber);
                            }

                            // Only an exception while building lines clears this flag. A document
                            // with no detail rows keeps it true and is calculated and saved with
                            // no lines.
                            bool success = true;
                            DataTable detailsDataTable = GetStockDetails(sageDocId, sageDocSerial, sageDocNumber);

                            if (detailsDataTable != null && detailsDataTable.Rows.Count > 0)
                            {
                                var details = manager.DetailManager;
                                decimal currencyFactor = 1;
                                try
                                {
                                    for (int o = 0; o < detailsDataTable.Rows.Count; o++)
                                    {
                                        //PREENCHER DETALHE

                                        //Obter dados
                                        var det = detailsDataTable.Rows[o];
                                        int itemSizeId = 0;
                                        int itemColorId = 0;
                                        List<ItemAttributeElement> attributes = new List<ItemAttributeElement>();
                                        string itemId = det["ItemID"].ToString();
                                        itemSizeId = Convert.ToInt32(det["SizeID"].ToString());
                                        itemColorId = Convert.ToInt32(det["ColorID"].ToString());

                                        // Both attribute pairs are added together whenever either
                                        // id is nonzero, so size 3 with color 0 gives [(sizeId,
                                        // 3), (colorId, 0)]. Both zero leave the list empty and
                                        // the line has no AttributesInfo.
                                        if (itemColorId != 0 || itemSizeId != 0)
                                        {
                                            attributes.Add(new ItemAttributeElement(sizeId, itemSizeId));
                                            attributes.Add(new ItemAttributeElement(colorId, itemColorId));
                                        }

                                        // A factor of zero or below is treated as 1 so the
                                        // divisions below cannot divide by zero or flip the sign.
                                        // For example, UnitPrice 200 with factor 2 gives net 100,
                                        // and with factor 0 stays 200.
                                        currencyFactor = StringUtils.StringToDecimal(det["CurrencyFactor"].ToString());

                                        if (currencyFactor <= 0)
                                            currencyFactor = 1;

                                        string itemDesc = det["Description"].ToString();

                                        // Truncation runs before the Trim at the detail, so a long
                                        // description can end up shorter than 200 characters after
                                        // trimming.
                                        if (!string.IsNullOrEmpty(itemDesc) && itemDesc.Length > 200)
                                        {
                                            itemDesc = itemDesc.Substring(0, 200);
                                        }

                                        decimal quantity = StringUtils.StringToDecimal(det["Quantity"].ToString());
                                        decimal netPrice = StringUtils.StringToDecimal(det["UnitPrice"].ToString());
                                        netPrice = decimal.Divide(netPrice, currencyFactor);
                                        decimal discountpercent = StringUtils.StringToDecimal(det["DiscountPercent"].ToString());
                                        decimal taxIncludedPrice = StringUtils.StringToDecimal(det["TaxIncludedPrice"].ToString());
                                        taxIncludedPrice = decimal.Divide(taxIncludedPrice, currencyFactor);

                                        // A cached item is replaced by its Clone() for the line.
                                        // An item missing from the cache still imports as a new
                                        // ItemBE holding only its KeyId, so its BaseGroup is
                                        // whatever that constructor leaves.
                                        ItemBE item = GlobalVars.GlobalListItemBE.FirstOrDefault(x => x.KeyId == itemId);

                                        if (item == null)
                                        {
                                            item = new ItemBE();
                                            item.KeyId = itemId;
                                        }
                                        else
                                            item = item.Clone();

                                        //Preencher agregação
                                        var detail = new SalesDocumentDetail();
                                        if (attributes != null && attributes.Count > 0)
                                        {
                                            var attributeInfo = new ItemDocAttributeInfo();
                                            attributeInfo.Attributes = attributes;
                                            detail.AttributesInfo = attributeInfo;
                                        }
                                        // The quantity of 1 is overwritten by the source quantity
                                        // further down; only that later value is kept.
                                        detail.Quantity = 1;
                                        // The line's warehouses come from the manager values
                                        // chosen above for this document's stock flow.
                                        detail.OriginWarehouse = manager.DefaultWarehouseId;
                                        detail.DestinationWarehouse = manager.DestinationWarehouseId;
                                        detail.StockFlow = (StockFlow)manager.CurrentDocument.TypeEntity.StockFlow;
                                        detail.TaxPointDate = manager.DefaultTaxPointDate;
                                        detail.IsTaxIncluded = manager.CurrentDocument.HasTaxIncludedPrices;
                                        detail.DocumentGuid = manager.CurrentDocument.Guid;
                                        detail.TotalDiscountPercent = manager.CustomerLineDiscount;
                                        detail.Item = item;
                                        // The line key is trimmed, but the set of moved items
                                        // stores the untrimmed itemId. The zero-line step compares
                                        // cached KeyIds against those untrimmed values.
                                        detail.ItemKeyId = itemId.Trim();
                                        detail.ItemGroup = item.BaseGroup;
                                        detail.Description = itemDesc.Trim();
                                        detail.Quantity = quantity;
                                        detail.Price = new RalnoRa.Entities.CommonStructures.Price { TaxIncludedPrice = taxIncludedPrice, NetPrice = netPrice };

                                        // A discount is set only when positive and goes into the
                                        // first percentage slot.
                                        if (discountpercent > 0)
                                            detail.DiscountPercent = new RalnoRa.Entities.CommonStructures.DiscountPercentage { Percentage1 = discountpercent };

                                        manager.CurrentDocument.Details.Add(detail);

                                        // Only stock documents whose type has the inventory flow record
                                        // which items they move. An empty set means no
                                        // zero-quantity lines are added further down, so other
                                        // flows keep just the source lines.
                                        if (manager.IsStock && manager.CurrentDocument.TypeEntity.StockFlow == (int)StockFlow.inventory)
                                        {
                                            if (!itemsWithMovements.Contains(itemId))
                                            {
                                                itemsWithMovements.Add(itemId);
                                            }
                                        }
                                    }

                                    #region ADICIONAR MOVIMENTOS DE VALOR 0 PARA ARTIGOS QUE NÃO APARECEM NO DOCUMENTO
                                    // The set is non-empty only for inventory-flow stock documents
                                    // with at least one line. Every cached item with stock control
                                    // that is not on the document then gets zero-quantity lines:
                                    // one per combination from GenerateAllCombinations(false), or
                                    // a single line without attributes.
                                    if (itemsWithMovements.Count > 0)
                                    {
                                        foreach (ItemBE item in GlobalVars.GlobalListItemBE)
                                        {
                                            if (item.StockControl && !itemsWithMovements.Contains(item.KeyId))
                                            {
                                                if (item.AttributeInfo.HasAttributes)
                                                {
                                                    List<List<ItemAttributeElement>> allCombinations = item.AttributeInfo.GenerateAllCombinations(false);

                                                    foreach (List<ItemAttributeElement> itemAttributes in allCombinations)
                                                    {
                                                        // Each zero line takes its warehouses, flow, dates
                                                        // and discount from the manager's current state, so
                                                        // it matches the real lines of this document.
                                                        SalesDocumentDetail detail = AddVoidItemToInventory(manager, item, itemAttributes);
                                                        manager.CurrentDocument.Details.Add(detail);
                                                    }
                                                }
                                                else
                                                {
                                                    SalesDocumentDetail detail = AddVoidItemToInventory(manager, item, null);
                                                    manager.CurrentDocument.Details.Add(detail);
                                                }
                                            }
                                        }
                                    }
                                    #endregion
                                }
                                catch (Exception ex)
                                {
                                    // Any failure while building lines, the zero-line step
                                    // included, lists the document and skips its save. The lines
                                    // already added stay only on this CurrentDocument, which the
                                    // next iteration replaces.
                                    success = false;
                                    errorList.Add(string.Format("Detalhe de Documento de Stock {0} {1}/{2}: {3}", sageDocId, sageDocSerial, sageDocNumber, ex.Message));
                                }
                            }

                            if (!success)
                                continue;

                            try
                            {
                                // Calculate runs before Save so the saved totals come from the
                                // lines just added.
                                manager.Calculate();

                                // A false result from Save and a thrown exception are both listed,
                                // with different messages, and neither is counted.
                                if (!manager.Save())
                                {
                                    errorList.Add(string.Format("Não foi possível gravar o documento de stock {0} {1}/{2}", sageDocId, sageDocSerial, sageDocNumber));
                                }
                                else
                                {
                                    imported++;
                                }
                            }
                            catch (Exception ex)
                            {
                                errorList.Add(string.Format("Documento de Stock {0} {1}/{2}: {3}", sageDocId, sageDocSerial, sageDocNumber, ex.Message));
                            }

                            _detailProgress = string.Format("{0} de {1}", (r + 1), soDocumentsCount);

                            if (ProgressChanged != null)
                                ProgressChanged(this, new System.ComponentModel.ProgressChangedEventArgs((((r + 1) * 100) / soDocumentsCount), null));
                        }
                    }
                }

                // Success path: the clone is closed once every document has been handled.
                cloneDb.Close();
                cloneDb = null;

                return imported;
            }
            catch (Exception ex)
            {
                cloneDb.Close();
                cloneDb = null;
                // The error entry names the last document whose identifiers were read, which can
                // be an earlier one if the failure came before this row's identifiers were set.
                errorList.Add(string.Format("Erro ao importar {0} {1}/{2}.", sageDocId, sageDocSerial, sageDocNumber));
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Builds, but does not add, a zero-quantity, zero-price line for an item missing from an
        /// inventory document. Warehouses, flow, tax point date, tax-included flag, document Guid
        /// and discount are copied from the manager exactly as for real lines. Null or empty
        /// attributes leave AttributesInfo unset. The description is the cached item's own and is
        /// not truncated.
        /// </summary>
        private SalesDocumentDetail AddVoidItemToInventory(SalesDocumentManager manager, ItemBE item, List<ItemAttributeElement> attributes)
        {
            SalesDocumentDetail detail = new SalesDocumentDetail();

            if (attributes != null && attributes.Count > 0)
            {
                var attributeInfo = new ItemDocAttributeInfo();
                attributeInfo.Attributes = attributes;
                detail.AttributesInfo = attributeInfo;
            }
            detail.Quantity = 0;
            detail.OriginWarehouse = manager.DefaultWarehouseId;
            detail.DestinationWarehouse = manager.DestinationWarehouseId;
            detail.StockFlow = (StockFlow)manager.CurrentDocument.TypeEntity.StockFlow;
            detail.TaxPointDate = manager.DefaultTaxPointDate;
            detail.IsTaxIncluded = manager.CurrentDocument.HasTaxIncludedPrices;
            detail.DocumentGuid = manager.CurrentDocument.Guid;
            detail.TotalDiscountPercent = manager.CustomerLineDiscount;
            detail.Item = item;
            detail.ItemKeyId = item.KeyId;
            detail.ItemGroup = item.BaseGroup;
            detail.Description = item.Description;
            detail.Price = new RalnoRa.Entities.CommonStructures.Price { TaxIncludedPrice = 0, NetPrice = 0 };

            return detail;
        }

        /// <summary>
        /// Creates manual checking-account documents for customers in two passes, returning how
        /// many were saved in both. The first pass covers pending sales documents from
        /// GetPendingSalesDocuments whose reference is in _importedDocuments and uses their
        /// PaidBefore amount. The second covers CustomerLedgerAccount receipts created before the
        /// given year whose reference is not in _importedReceipts.
        /// </summary>
        public int RectifyCustomerCheckingAccount(Dictionary<string, int> documentsTypes, int SeriesId, int year, out List<string> errorList)
        {
            errorList = new List<string>();
            string sageDocId = string.Empty;
            string sageDocSerial = string.Empty;
            int sageDocNumber = 0;

            // Document types are looked up and created through this clone, while entities are read
            // from the global dictionary.
            var cloneDb = Db.CurrentDatabase.Clone();

            try
            {
                int result = 0;

                if (documentsTypes.Count > 0)
                {
                    //Verificar tipos de documento e se não existir criar
                    DocumentTypeProvider docTypeProv = new DocumentTypeProvider(cloneDb);
                    XConfigDocumentsTypesBE ldocTypeIn = null;
                    XConfigDocumentsTypesBE ldocTypeOut = null;

                    // The two document types are looked up by code. When one is missing, its
                    // creation routine runs on the clone and the lookup is repeated.
                    ldocTypeIn = docTypeProv.Get("CCC");
                    // Indica que os tipos de documento não existem e tem que os criar
                    if (ldocTypeIn == null)
                    {
                        UpdateScripts.CreateManualCheckingAccountDocTypes(cloneDb);
                        ldocTypeIn = docTypeProv.Get("CCC");
                    }

                    ldocTypeOut = docTypeProv.Get("CCD");
                    if (ldocTypeOut == null)
                    {
                        UpdateScripts.CreateMoreManualCheckingAccountDocTypes(cloneDb);
                        ldocTypeOut = docTypeProv.Get("CCD");
                    }

                    EntityProvider entProv = new EntityProvider(this._currentDb);
                    // One manager serves both passes; Init(true, 0) before each document clears
                    // the previous one before it is filled.
                    ManualCheckingAccountManager manager = new ManualCheckingAccountManager();

                    //obter documentos para importar
                    DataTable dt = GetPendingSalesDocuments(documentsTypes.Keys, year);

                    if (dt != null && dt.Rows.Count > 0)
                    {
                        int documentsCount = dt.Rows.Count;

                        for (int r = 0; r < dt.Rows.Count; r++)
                        {
                            if (_cancelPending)
                            {
                                break;
                            }

                            var row = dt.Rows[r];
                            //Obter dados do documento
                            sageDocId = row["DocID"].ToString();
                            sageDocSerial = row["DocSerial"].ToString();
                            sageDocNumber = Convert.ToInt32(row["DocNumber"].ToString());
                            string sageDocRef = string.Format("{0} {1}/{2}", sageDocId, sageDocSerial, sageDocNumber);
                            string entityId = row["PartyId"].ToString();
                            // The sign of PaidBefore chooses the document type below; its absolute
                            // value becomes the amount.
                            decimal paidAmount = StringUtils.StringToDecimal(row["PaidBefore"].ToString());

                            //Preencher agregação Documento
                            manager.Init(true, 0);
                            manager.SetSeries(SeriesId);

                            // Only references found in _importedDocuments get an adjustment, e.g.
                            // "FT A/7". When the set is null none do, yet every row still reports
                            // progress.
                            if (_importedDocuments != null && _importedDocuments.Contains(sageDocRef))
                            {
                                // Zero or positive amounts use the "CCD" type and negative ones
                                // the "CCC" type. For example, -50 gives "CCC" with a paid amount
                                // and total of 50.
                                if (paidAmount >= 0)
                                    manager.SetType(ldocTypeOut.Id);
                                else
                                    manager.SetType(ldocTypeIn.Id);

                                // Inactive, forbidden-documents and credit-limit settings are
                                // cleared on the object returned by Clone(), not on the dictionary
                                // entry. An unknown entity is listed and skipped, and its continue
                                // also skips this row's progress report.
                                if (GlobalVars.GlobalDictionaryEntities.ContainsKey(entityId))
                                {
                                    Entity ent = GlobalVars.GlobalDictionaryEntities[entityId].Clone();
                                    ent.Inactive = false;
                                    ent.ForbiddenDocuments = false;
                                    ent.LimitCreditType = CreditLimitTypes.none;

                                    manager.CurrentDocument.Account = ent;
                                    manager.CurrentDocument.Entity = ent;
                                }
                                else
                                {
                                    errorList.Add(string.Format("Acerto Conta Corrente Cliente {0} {1}/{2}: A entidade com o código {3} não foi encontrada", sageDocId, sageDocSerial, sageDocNumber, entityId));
                                    continue;
                                }

                                manager.CurrentDocument.PaidAmount = Math.Abs(paidAmount);
                                // The observation keeps the signed amount and the year, while
                                // PaidAmount holds the absolute value.
                                manager.CurrentDocument.Observation = string.Format("Acerto de Conta Corrente Cliente anterior a {0}. Valor Pago {1}", year, paidAmount);
                                manager.CurrentDocument.ExtraDocReference = sageDocRef;

                                // The first payment type with mechanism "OU" is cloned and marked
                                // SendToCheckingAccount. If none exists, PaymentType stays as Init
                                // left it.
                                var pType = GlobalVars.GlobalListPaymentType.FirstOrDefault(x => x.PaymentMechanism == "OU");

                                if (pType != null)
                                {
                                    manager.CurrentDocument.PaymentType = pType.Clone();
                                    manager.CurrentDocument.PaymentType.SendToCheckingAccount = true;
                                }

                                // Payment mode is the first cached mode whose IncrementDays is 0,
                                // or null when there is none.
                                manager.CurrentDocument.PaymentMode = GlobalVars.GlobalListPaymentMode.FirstOrDefault(x => x.IncrementDays == 0);
                                manager.SetTotalAmount(Math.Abs(paidAmount));

                                try
                                {
                                    // The return value of Save is not checked here, so only an
                                    // exception keeps a document from being counted.
                                    manager.Save();
                                    result++;
                                }
                                catch (Exception ex)
                                {
                                    errorList.Add(string.Format("Acerto Conta Corrente {0} : {1}", sageDocRef, ex.Message));
                                }
                            }

                            _detailProgress = string.Format("{0} de {1}", (r + 1), documentsCount);

                            if (ProgressChanged != null)
                                ProgressChanged(this, new System.ComponentModel.ProgressChangedEventArgs((((r + 1) * 100) / documentsCount), null));

                        }
                    }

                    //recibos
                    var dtTemp = GetDataTable(string.Format("SELECT * FROM CustomerLedgerAccount WHERE TransInstallmentID = -3 AND TotalPendingAmount < 0 AND Year(CreateDate) < {0}", year), null);

                    // The receipt query selects ledger rows with installment id -3, a negative
                    // pending amount and a creation year before the given year. This pass neither
                    // checks _cancelPending nor reports progress.
                    if (dtTemp != null && dtTemp.Rows.Count > 0)
                    {
                        foreach (DataRow row in dtTemp.Rows)
                        {
                            sageDocId = row["TransDocument"].ToString();
                            sageDocSerial = row["TransSerial"].ToString();
                            sageDocNumber = Convert.ToInt32(row["TransDocNumber"].ToString());
                            string sageDocRef = string.Format("{0} {1}/{2}", sageDocId, sageDocSerial, sageDocNumber);

                            // This pass is the reverse of the first: it takes references absent
                            // from _importedReceipts. When the set is null no receipt is
                            // processed.
                            if (_importedReceipts != null && !_importedReceipts.Contains(sageDocRef))
                            {
                                string entityId = row["PartyId"].ToString();
                                decimal amount = StringUtils.StringToDecimal(row["TotalAmount"].ToString());

                                //Preencher agregação Documento
                                manager.Init(true, 0);
                                manager.SetSeries(SeriesId);

                                // The sign rule is also reversed: a negative amount uses "CCD",
                                // and zero or positive uses "CCC".
                                if (amount < 0)
                                    manager.SetType(ldocTypeOut.Id);
                                else
                                    manager.SetType(ldocTypeIn.Id);

                                if (GlobalVars.GlobalDictionaryEntities.ContainsKey(entityId))
                                {
                                    Entity ent = GlobalVars.GlobalDictionaryEntities[entityId].Clone();
                                    ent.Inactive = false;
                                    ent.ForbiddenDocuments = false;
                                    ent.LimitCreditType = CreditLimitTypes.none;

                                    manager.CurrentDocument.Account = ent;
                                    manager.CurrentDocument.Entity = ent;
                                }
                                else
                                {
                                    errorList.Add(string.Format("Acerto Conta Corrente Cliente {0} {1}/{2}: A entidade com o código {3} não foi encontrada", sageDocId, sageDocSerial, sageDocNumber, entityId));
                                    continue;
                                }

                                manager.CurrentDocument.PaidAmount = Math.Abs(amount);
                                manager.CurrentDocument.Observation = string.Format("Acerto de Conta Corrente Cliente anterior a {0}. Valor Pago {1}", year, amount);
                                manager.CurrentDocument.ExtraDocReference = sageDocRef;
                                // The "NU" payment type is assigned as found, without Clone or
                                // SendToCheckingAccount, and may be null.
                                manager.CurrentDocument.PaymentType = GlobalVars.GlobalListPaymentType.FirstOrDefault(x => x.PaymentMechanism == "NU");
                                manager.CurrentDocument.PaymentMode = GlobalVars.GlobalListPaymentMode.FirstOrDefault(x => x.IncrementDays == 0);
                                manager.SetTotalAmount(Math.Abs(amount));

                                try
                                {
                                    // An exception from Save adds nothing to errorList; the row is
                                    // simply not counted and the loop moves on.
                                    manager.Save();
                                    result++;
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                    }

                    // The clone is closed only inside the branch for non-empty documentsTypes.
                    cloneDb.Close();
                    cloneDb = null;
                }

                // The total of adjustments saved by both passes.
                return result;
            }
            catch (Exception ex)
            {
                cloneDb.Close();
                cloneDb = null;
                // Failures outside the per-row save close the clone, add an entry naming the last
                // document reference read, and are logged and rethrown.
                errorList.Add(string.Format("Erro ao importar Acerto Conta Corrente {0} {1}/{2}. Detalhes em baixo", sageDocId, sageDocSerial, sageDocNumber));
                Log.Write(ex);
                throw ex;
            }
        }
    }
}
