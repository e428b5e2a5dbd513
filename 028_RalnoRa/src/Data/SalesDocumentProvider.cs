using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Common;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    public partial class SalesDocumentProvider
    {
        #region Public Functions

        /// <summary>
        /// Reads every line of the document with the given guid from the named body table and
        /// returns them in Id order. Child lines are nested under their parents as described below.
        /// It returns null only when the data table itself is null. Errors are logged and then
        /// rethrown.
        /// </summary>
        public List<DocumentBodyBE> GetAllDocumentBodyOf(Guid documentGuid, string dataTable)
        {
            try
            {
                var parameteres = new DbParameter[1];
                parameteres[0] = _currentDb.CreateParameter("@p_guid", documentGuid);

                var query = "Select DB.Id, DB.Session, DB.Shift, " +
                "DB.SaleZoneAreaObjectId, DB.DocumentTypeId, DB.SerieId, DB.Number, DB.SessionDate, " +
                "DB.CreationUserId, DB.CreationDate, DB.CloseUserId, DB.CloseDate, DB.SortNumber, " +
                "DB.SortLevel, DB.EntityKeyId, DB.ItemKeyId, DB.ItemGroupId," +
                "DB.ItemDescription, DB.ItemType, DB.Quantity, (DB.RetailPrice + 0.000000) as RetailPrice, DB.TaxId, " +
                "DB.TaxValue, (DB.Discount + 0.000000) as Discount, DB.DiscountValue, (DB.TotalIncome + 0.000000) as TotalIncome, (DB.TotalTaxes + 0.000000) as TotalTaxes, (DB.TotalDiscounts + 0.000000) as TotalDiscounts, (DB.HeaderDiscountAmount + 0.000000) as HeaderDiscountAmount, DB.Total, " +
                "DB.PaymentType, DB.Deleted, DB.DeletedDate, DB.OrderNumber, DB.Terminal, DB.NumDocCX, " +
                "DB.Bar, DB.IdShop, DB.ReasonsCancellation, DB.Observation, DB.IsOffer, ifnull(DB.SortKey,0) as SortKey, " +
                "ifnull(HoldingTaxValue,0) as HoldingTaxValue, ifnull(TotalHoldingTaxes,0) as TotalHoldingTaxes, ifnull(DB.CurrencyId, 1) as CurrencyId, DB.CurrencyRate, " +
                "XT.DocumentDescription as TaxDocDescriptionHolder,   " +
                "ifnull(XConfigItemsUnits.Description,'') as ItemUnitDescription, ifnull(XConfigItemsUnits.ShortName,'') as ItemUnit, "+
                "DB.PaymentDivisionDiscount, DB.ServiceTaxValue, DB.ServiceTaxUserId, " +
                "DB.DocumentGuid, DB.Guid, DB.ParentGuid, DB.NetPrice, DB.OriginWarehouse, DB.DestinationWarehouse, " +
                "DB.DiscountPercent1, DB.DiscountPercent2, DB.DiscountPercent3, DB.TotalNetAmount, DB.TotalTaxAmount, " +
                "DB.TotalAmount, DB.TaxPointDate, DB.Commission, DB.StockFlow, DB.StockBehavior, " +
                "DB.LastCostPrice, DB.AverageCostPrice, DB.VolumeCount, DB.Measure1, DB.Measure2, DB.Measure3 " +
                "From " + dataTable + " as DB " +
                "LEFT JOIN xconfigtaxes AS XT ON DB.TaxId = XT.Id "+
                "LEFT JOIN ItemsGroups ON DB.ItemGroupId = ItemsGroups.Id "+
                "LEFT JOIN Items ON DB.ItemKeyId = Items.KeyId "+
                "LEFT JOIN XConfigItemsUnits ON Items.UnitOfSale = XConfigItemsUnits.Id " +
                "WHERE DB.DocumentGuid = @p_guid " +
                "ORDER BY DB.Id; ";

                var holder = _currentDb.GetDataTable(query, parameteres);
                XConfigDocumentsTypesBE documentType = null;
                if (holder != null)
                {
                    var bodyList = new List<DocumentBodyBE>();
                    

                    for (int i = 0; i < holder.Rows.Count; i++)
                    {
                        var bodyBE = new DocumentBodyBE();
                        var row = holder.Rows[i];
                        bodyBE.Id = Convert.ToInt32(row["Id"]);
                        
                        if (!row.IsNull("Session")) bodyBE.Session = Convert.ToInt32(row["Session"].ToString());
                        if (!row.IsNull("Shift")) bodyBE.Shift = Convert.ToInt32(row["Shift"].ToString());
                        if (!row.IsNull("SaleZoneAreaObjectId")) bodyBE.SaleZoneAreaObjectId = Convert.ToInt32(row["SaleZoneAreaObjectId"].ToString());
                        if (!row.IsNull("DocumentTypeId")) bodyBE.DocumentTypeId = Convert.ToInt32(row["DocumentTypeId"].ToString());
                        if (!row.IsNull("SerieId")) bodyBE.SerieId = Convert.ToInt32(row["SerieId"].ToString());
                        if (!row.IsNull("Number")) bodyBE.Number = Convert.ToInt32(row["Number"].ToString());
                        if (!row.IsNull("SessionDate")) bodyBE.SessionDate = Convert.ToDateTime(row["SessionDate"].ToString());
                        if (!row.IsNull("CreationUserId")) bodyBE.CreationUserId = Convert.ToInt32(row["CreationUserId"].ToString());
                        if (!row.IsNull("CloseUserId")) bodyBE.CloseUserId = Convert.ToInt32(row["CloseUserId"].ToString());
                        if (!row.IsNull("SortNumber")) bodyBE.SortNumber = Convert.ToInt32(row["SortNumber"].ToString());
                        if (!row.IsNull("SortLevel")) bodyBE.SortLevel = Convert.ToInt32(row["SortLevel"].ToString());
                        if (!row.IsNull("EntityKeyId")) bodyBE.EntityKeyId = row["EntityKeyId"].ToString();
                        if (!row.IsNull("ItemKeyId")) bodyBE.ItemKeyId = row["ItemKeyId"].ToString();
                        if (!row.IsNull("ItemGroupId")) bodyBE.ItemGroupId = Convert.ToInt32(row["ItemGroupId"].ToString());
                        if (!row.IsNull("ItemDescription")) bodyBE.ItemDescription = row["ItemDescription"].ToString();
                        if (!row.IsNull("ItemType")) bodyBE.ItemType = Convert.ToInt32(row["ItemType"].ToString());
                        if (!row.IsNull("Quantity")) bodyBE.Quantity = StringUtils.StringToDecimal(row["Quantity"].ToString());
                        if (!row.IsNull("RetailPrice")) bodyBE.RetailPrice = StringUtils.StringToDecimal(row["RetailPrice"].ToString());
                        if (!row.IsNull("TaxId")) bodyBE.TaxId = Convert.ToInt32(row["TaxId"].ToString());
                        if (!row.IsNull("TaxValue")) bodyBE.TaxValue = StringUtils.StringToDecimal(row["TaxValue"].ToString());
                        if (!row.IsNull("Discount")) bodyBE.Discount = row["Discount"].ToString();
                        if (!row.IsNull("DiscountValue")) bodyBE.DiscountValue = StringUtils.StringToDecimal(row["DiscountValue"].ToString());
                        if (!row.IsNull("TotalIncome")) bodyBE.TotalIncome = StringUtils.StringToDecimal(row["TotalIncome"].ToString());
                        if (!row.IsNull("TotalTaxes")) bodyBE.TotalTaxes = StringUtils.StringToDecimal(row["TotalTaxes"].ToString());
                        if (!row.IsNull("TotalDiscounts")) bodyBE.TotalDiscounts = StringUtils.StringToDecimal(row["TotalDiscounts"].ToString());
                        if (!row.IsNull("HeaderDiscountAmount")) bodyBE.HeaderDiscountAmount = StringUtils.StringToDecimal(row["HeaderDiscountAmount"].ToString());
                        if (!row.IsNull("Total")) bodyBE.Total = StringUtils.StringToDecimal(row["Total"].ToString());
                        if (!row.IsNull("PaymentType")) bodyBE.PaymentType = Convert.ToInt32(row["PaymentType"].ToString());
                        // How a boolean is stored depends on the database engine, so the
                        // conversion goes through DbUtil with the current DbType.
                        if (!row.IsNull("Deleted")) bodyBE.Deleted = DbUtil.GetBoolean(_currentDb.DbType, row["Deleted"]);
                        if (!row.IsNull("OrderNumber")) bodyBE.OrderNumber = Convert.ToInt32(row["OrderNumber"].ToString());
                        if (!row.IsNull("CreationDate")) bodyBE.CreationDate = Convert.ToDateTime(row["CreationDate"].ToString());
                        if (!row.IsNull("CloseDate")) bodyBE.ClosedDate = Convert.ToDateTime(row["CloseDate"].ToString());
                        if (!row.IsNull("DeletedDate")) bodyBE.DeletedDate = Convert.ToDateTime(row["DeletedDate"].ToString());
                        if (!row.IsNull("Terminal")) bodyBE.Terminal = Convert.ToInt32(row["Terminal"].ToString());
                        if (!row.IsNull("NumDocCX")) bodyBE.NumDocCX = Convert.ToInt32(row["NumDocCX"].ToString());
                        if (!row.IsNull("Bar")) bodyBE.Bar = Convert.ToInt32(row["Bar"].ToString());
                        if (!row.IsNull("IdShop")) bodyBE.IdShop = Convert.ToInt32(row["IdShop"].ToString());
                        if (!row.IsNull("ReasonsCancellation")) bodyBE.ReasonsCancellation = Convert.ToInt32(row["ReasonsCancellation"].ToString());
                        if (!row.IsNull("Observation")) bodyBE.Observation = row["Observation"].ToString();
                        if (!row.IsNull("IsOffer")){
                            
                            // IsOffer is compared as text. "2" means automatic and "1" means
                            // manual; any other non-null value, such as "0", maps to None.
                            var type =row["IsOffer"].ToString(); 
                            if( type == "2") bodyBE.IsOffer = OfferMethod.Automatic;
                            else if(type == "1") bodyBE.IsOffer = OfferMethod.Manual;
                            else bodyBE.IsOffer = OfferMethod.None;
                        }
                        if (!row.IsNull("SortKey")) bodyBE.SortKey = Convert.ToInt32(row["SortKey"].ToString());
                        if (!row.IsNull("HoldingTaxValue")) bodyBE.HoldingTaxValue = StringUtils.StringToDecimal(row["HoldingTaxValue"].ToString());
                        if (!row.IsNull("TotalHoldingTaxes")) bodyBE.TotalHoldingTaxes = StringUtils.StringToDecimal(row["TotalHoldingTaxes"].ToString());
                        if (!row.IsNull("CurrencyId")) bodyBE.CurrencyId = Convert.ToInt32(row["CurrencyId"].ToString());
                        if (!row.IsNull("CurrencyRate")) bodyBE.CurrencyRate = StringUtils.StringToDecimal(row["CurrencyRate"].ToString());
                        if (!row.IsNull("TaxDocDescriptionHolder")) bodyBE.TaxDocDescriptionHolder = row["TaxDocDescriptionHolder"].ToString();
                        if (!row.IsNull("ItemUnitDescription")) bodyBE.ItemUnitDescriptionHolder = row["ItemUnitDescription"].ToString();
                        if (!row.IsNull("ItemUnit")) bodyBE.ItemUnitHolder = row["ItemUnit"].ToString();
                        if (!row.IsNull("PaymentDivisionDiscount")) bodyBE.PaymentDivisionDiscount = StringUtils.StringToDecimal(row["PaymentDivisionDiscount"].ToString());
                        if (!row.IsNull("ServiceTaxValue")) bodyBE.ServiceTaxValue = StringUtils.StringToDecimal(row["ServiceTaxValue"].ToString());
                        if (!row.IsNull("ServiceTaxUserId")) bodyBE.ServiceTaxUserId = Convert.ToInt32(row["ServiceTaxUserId"].ToString());
                        // An empty string is treated the same as NULL. Any other text must be a
                        // valid guid, or the Guid constructor throws and the whole load fails.
                        if (!row.IsNull("DocumentGuid") && !string.IsNullOrEmpty(row["DocumentGuid"].ToString()))
                            bodyBE.DocumentGuid = new Guid(row["DocumentGuid"].ToString());
                        if (!row.IsNull("Guid") && !string.IsNullOrEmpty(row["Guid"].ToString()))
                            bodyBE.Guid = new Guid(row["Guid"].ToString());
                        if (!row.IsNull("ParentGuid") && !string.IsNullOrEmpty(row["ParentGuid"].ToString()))
                            bodyBE.ParentGuid = new Guid(row["ParentGuid"].ToString());
                        if (!row.IsNull("NetPrice")) bodyBE.NetPrice = StringUtils.StringToDecimal(row["NetPrice"].ToString());
                        if (!row.IsNull("OriginWarehouse")) bodyBE.OriginWarehouse = Convert.ToInt32(row["OriginWarehouse"].ToString());
                        if (!row.IsNull("DestinationWarehouse")) bodyBE.DestinationWarehouse = Convert.ToInt32(row["DestinationWarehouse"].ToString());
                        if (!row.IsNull("DiscountPercent1")) bodyBE.DiscountPercent1 = StringUtils.StringToDecimal(row["DiscountPercent1"].ToString());
                        if (!row.IsNull("DiscountPercent2")) bodyBE.DiscountPercent2 = StringUtils.StringToDecimal(row["DiscountPercent2"].ToString());
                        if (!row.IsNull("DiscountPercent3")) bodyBE.DiscountPercent3 = StringUtils.StringToDecimal(row["DiscountPercent3"].ToString());
                        if (!row.IsNull("TotalNetAmount")) bodyBE.TotalNetAmount = StringUtils.StringToDecimal(row["TotalNetAmount"].ToString());
                        if (!row.IsNull("TotalTaxAmount")) bodyBE.TotalTaxAmount = StringUtils.StringToDecimal(row["TotalTaxAmount"].ToString());
                        if (!row.IsNull("TotalAmount")) bodyBE.TotalAmount = StringUtils.StringToDecimal(row["TotalAmount"].ToString());
                        if (!row.IsNull("TaxPointDate")) bodyBE.TaxPointDate = Convert.ToDateTime(row["TaxPointDate"].ToString());
                        if (!row.IsNull("Commission")) bodyBE.Commission = StringUtils.StringToDecimal(row["Commission"].ToString());
                        if (!row.IsNull("StockFlow")) bodyBE.StockFlow = Convert.ToInt32(row["StockFlow"].ToString());
                        if (!row.IsNull("StockBehavior")) bodyBE.StockBehavior = Convert.ToInt32(row["StockBehavior"].ToString());
                        if (!row.IsNull("LastCostPrice")) bodyBE.LastCostPrice = StringUtils.StringToDecimal(row["LastCostPrice"].ToString());
                        if (!row.IsNull("AverageCostPrice")) bodyBE.AverageCostPrice = StringUtils.StringToDecimal(row["AverageCostPrice"].ToString());
                        if (!row.IsNull("VolumeCount")) bodyBE.VolumeCount = StringUtils.StringToDecimal(row["VolumeCount"].ToString());
                        if (!row.IsNull("Measure1")) bodyBE.Measure1 = StringUtils.StringToDecimal(row["Measure1"].ToString());
                        if (!row.IsNull("Measure2")) bodyBE.Measure2 = StringUtils.StringToDecimal(row["Measure2"].ToString());
                        if (!row.IsNull("Measure3")) bodyBE.Measure3 = StringUtils.StringToDecimal(row["Measure3"].ToString());


                        // The document type is resolved once, from the first row, and reused for
                        // all later rows. This assumes every line of one document has the same
                        // DocumentTypeId. If the first row's id matches no configured type, the
                        // lookup is repeated on each row until one matches.
                        if (documentType == null) 
                            documentType = GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(x => x.Id == bodyBE.DocumentTypeId);

                        // A line with a parent guid is nested under its parent only if that parent
                        // was already read. Rows arrive ordered by Id, so a child whose parent has
                        // a higher Id, or is not in the result, stays at top level. Lines with
                        // ItemType 15 always stay at top level, even when they carry a parent
                        // guid.
                        if (bodyBE.ParentGuid != Guid.Empty && bodyBE.ItemType != 15)
                        {
                            // Only top-level entries are searched. A child whose parent is itself
                            // nested will not find that parent and is added at top level.
                            var parent = bodyList.FirstOrDefault(x => x.Guid == bodyBE.ParentGuid);
                            if (parent != null)
                            {
                                parent.ChildList.Add(bodyBE);
                            }
                            else
                            {
                                bodyList.Add(bodyBE);
                            }
                        }
                        else
                        {
                            // A top-level line is kept unless the document type's InvoiceType is
                            // "FRT" or "RTF" and its quantity is negative; such negative lines are
                            // dropped from the list. When no document type was resolved, every
                            // top-level line is kept.
                            if(documentType == null || ((!(documentType.InvoiceType == "FRT" || documentType.InvoiceType == "RTF") || bodyBE.Quantity >= 0)))
                            bodyList.Add(bodyBE);
                        }
                       
                    }

                    return bodyList;
                }
                return null;

            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Looks for the header by id in the active tables first, then the cancelled tables, then
        /// the manual tables. The first match wins, and its lines come from the body table of that
        /// same family. It returns null, after logging, when no header is found, when its lines
        /// cannot be loaded, or when building the document fails.
        /// </summary>
        public T Get<T>(int documentId) where T : ItemTransactionDocument, new()
        {
            DocumentHeaderBE headerBE = new DocumentHeaderBE();
            List<DocumentBodyBE> bodyList = new List<DocumentBodyBE>();
            T doc;

            try
            {
                // 1 - Get Header
                headerBE = DocumentHeaderSelect(documentId, "DocumentsHeaders");
                if (headerBE != null)
                    bodyList = GetAllDocumentBodyOf(headerBE.DocumentTypeId, headerBE.SerieId, headerBE.Number, "DocumentsBodys");



                if (headerBE == null)
                {
                    headerBE = DocumentHeaderSelect(documentId, "DocHeadersCanceled");
                    if (headerBE != null)
                        bodyList = GetAllDocumentBodyOf(headerBE.DocumentTypeId, headerBE.SerieId, headerBE.Number, "DocBodysCanceled");
                }

                if (headerBE == null)
                {
                    headerBE = DocumentHeaderSelect(documentId, "DocHeadersManual");
                    if (headerBE != null)
                        bodyList = GetAllDocumentBodyOf(headerBE.DocumentTypeId, headerBE.SerieId, headerBE.Number, "DocBodysManual");
                }





                if (headerBE == null) throw new Exception("Error loading Header");
                if (bodyList == null) throw new Exception("Error loading BodyList");
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }

            doc = new T();
            try
            {
                // The two flags passed here differ from the suspended load, which passes true for
                // the last flag.
                doc = this.BuildFromOldEntities<T>(headerBE, bodyList, true, false);


                var relationsProvider = new Data.DocumentsRelationsProvider(_currentDb);
                // Only the first relation found is copied into OriginReference. Any further
                // relations are ignored, and with no relations OriginReference is left as built.
                var related = relationsProvider.GetAllForDocument(doc.Number, doc.Series, doc.Type);
                if (related.Count > 0)
                {
                    doc.OriginReference.Type = related[0].RelatedDocumentTypeId;
                    doc.OriginReference.Series = related[0].RelatedSerieId;
                    doc.OriginReference.Number = related[0].RelatedNumber;
                }



            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }
            return doc;
        }
            
        /// <summary>
        /// Same lookup order and failure behaviour as the id overload, but the header is matched by
        /// document guid.
        /// </summary>
        public T Get<T>(Guid documentGuid) where T : ItemTransactionDocument, new()
        {
            DocumentHeaderBE headerBE = new DocumentHeaderBE();
            List<DocumentBodyBE> bodyList = new List<DocumentBodyBE>();
            T doc;

            try
            {
                // 1 - Get Header
                headerBE = DocumentHeaderSelect(documentGuid, "DocumentsHeaders");
                if (headerBE != null)
                    bodyList = GetAllDocumentBodyOf(headerBE.DocumentTypeId, headerBE.SerieId, headerBE.Number, "DocumentsBodys");
                
                
                if (headerBE == null) 
                {
                    headerBE = DocumentHeaderSelect(documentGuid, "DocHeadersCanceled");
                    if (headerBE != null)
                        bodyList = GetAllDocumentBodyOf(headerBE.DocumentTypeId, headerBE.SerieId, headerBE.Number, "DocBodysCanceled");
                }

                if (headerBE == null)
                {
                    headerBE = DocumentHeaderSelect(documentGuid, "DocHeadersManual");
                    if (headerBE != null)
                        bodyList = GetAllDocumentBodyOf(headerBE.DocumentTypeId, headerBE.SerieId, headerBE.Number, "DocBodysManual");
                }


                if (headerBE == null) throw new Exception("Error loading Header");
                if (bodyList == null) throw new Exception("Error loading BodyList");
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }

            doc = new T();
            try
            {
                doc = this.BuildFromOldEntities<T>(headerBE, bodyList, true, false);
                

                var relationsProvider = new Data.DocumentsRelationsProvider(_currentDb);
                var related = relationsProvider.GetAllForDocument(doc.Number, doc.Series, doc.Type);
                if (related.Count > 0)
                {
                    doc.OriginReference.Type = related[0].RelatedDocumentTypeId;
                    doc.OriginReference.Series = related[0].RelatedSerieId;
                    doc.OriginReference.Number = related[0].RelatedNumber;
                }



            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }
            return doc;
        }

        /// <summary>
        /// Suspended documents are stored in their own header and body tables. Lines are matched by
        /// the header's guid rather than by type, series and number.
        /// </summary>
        public T GetSuspended<T>(Guid documentGuid) where T : ItemTransactionDocument, new()
        {
            DocumentHeaderBE headerBE = new DocumentHeaderBE();
            List<DocumentBodyBE> bodyList = new List<DocumentBodyBE>();
            T doc;

            try
            {
                // 1 - Get Header
                headerBE = DocumentHeaderSelect(documentGuid, "SuspendedDocumentsHeaders");
                // The header's Id is copied into Number before the document is built.
                headerBE.Number = headerBE.Id;
                if (headerBE != null)
                    bodyList = GetAllDocumentBodyOf(headerBE.Guid, "SuspendedDocumentsBodys");

                if (headerBE == null) throw new Exception("Error loading Header");
                if (bodyList == null) throw new Exception("Error loading BodyList");
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }

            doc = new T();
            try
            {
                // Passes true for the last flag, unlike the regular loads, and no origin reference
                // is attached.
                doc = this.BuildFromOldEntities<T>(headerBE, bodyList, true, true);
                var relationsProvider = new Data.DocumentsRelationsProvider(_currentDb);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }
            return doc;
        }

        /// <summary>
        /// Builds documents from headers only; no lines are passed in. If any single header fails
        /// to build, the whole call returns null rather than a partial list.
        /// </summary>
        public List<ItemTransactionDocument> GetSuspendedList(DocumentSelectionCriteria criteria)
        {
            List<ItemTransactionDocument> docs = new List<ItemTransactionDocument>();
            List<DocumentHeaderBE> headersList = new List<DocumentHeaderBE>();

            try
            {
                string conditions = GetConditions(criteria);
                headersList = GetAllSuspendedHeaders(conditions);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }

            foreach (DocumentHeaderBE header in headersList)
            {
                SalesDocument doc = new SalesDocument();

                try
                {

                    doc = this.BuildFromOldEntities<SalesDocument>(header, null, false, false);

                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                    return null;
                }
                docs.Add(doc);
            }
            return docs;
        }

        /// <summary>
        /// Lists the customer's advance-payment invoices that are not yet fully deducted. A header
        /// qualifies when its type has documenttype 0, IsAdvancement 1 and InvoiceType "FR", and
        /// either nothing has been deducted from it yet or the deducted sum is still below its
        /// TotalNetAmount.
        /// </summary>
        public List<ItemTransactionDocument> GetAdvancementTransactions(string entityKeyId)
        {
            var parameteres = new DbParameter[1];
            var docs = new List<ItemTransactionDocument>();
            var headersList = new List<DocumentHeaderBE>();


            try
            {
                parameteres[0] = _currentDb.CreateParameter("@p_entityKeyId", entityKeyId);
                var query = "SELECT " +
                                    "dh.*, ifnull(dr.deducted,0) as deducted " +
                                "FROM " +
                                    "documentsHeaders AS dh " +
                                        "INNER JOIN " +
                                    "xconfigdocumentstypes AS doctypes ON dh.documentTypeId = doctypes.id " +
                                        "LEFT JOIN " +
                                    "(SELECT " +
                                        "dr.OriginDocumentGuid, SUM(db.NetPrice) AS deducted " +
                                    "FROM " +
                                        "documentsbodys AS db " +
                                    "INNER JOIN DocumentsReferences AS dr ON db.guid = dr.DestinationBodyGuid " +
                                    "WHERE " +
                                        "dr.RelationType = 13 " +
                                    "GROUP BY dr.OriginDocumentGuid) AS dr ON dh.Guid = dr.OriginDocumentguid " +
                                "WHERE " +
                                    "doctypes.documenttype = 0 " +
                                        "AND doctypes.IsAdvancement = 1 " +
                                        "AND docTypes.InvoiceType = 'FR' " +
                                        "AND (dr.OriginDocumentguid IS NULL OR dr.deducted < dh.TotalNetAmount) " +
                                        "AND dh.EntityKeyId = @p_entityKeyId;";

                var holder = _currentDb.GetDataTable(query, parameteres);
                DocumentHeaderBE header = null;
                if (holder != null && holder.Rows.Count > 0)
                {
                    for (int i = 0; i < holder.Rows.Count; i++)
                    {
                        header = DocumentHeaderBuild(holder.Rows[i], false);
                        // TotalNetAmount is turned into the amount still available. For example, a
                        // net amount of 100.00 with 30.00 already deducted gives 70.00. The ifnull
                        // in the query makes "deducted" 0 when no deductions exist.
                        header.TotalNetAmount -= StringUtils.StringToDecimal(holder.Rows[i]["deducted"].ToString());
                        headersList.Add(header);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }

            foreach (DocumentHeaderBE header in headersList)
            {
                SalesDocument doc = new SalesDocument();

                try
                {

                    // As in the suspended list, a failure on any one header makes the whole result
                    // null.
                    doc = this.BuildFromOldEntities<SalesDocument>(header, null, false, false);

                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                    return null;
                }
                docs.Add(doc);
            }
            return docs;
        }

        /// <summary>
        /// Returns the header Id found by number, series and type, searching the active, cancelled
        /// and manual header tables in that order. It returns -1 when no header matches or when any
        /// error occurs, since exceptions are swallowed.
        /// </summary>
        public int GetId(int documentType, int documentSeries, int documentNumber)
        {
            DocumentHeaderBE headerBE = new DocumentHeaderBE();
            int headerId = -1;

            try
            {
                headerBE = DocumentHeaderSelect(documentNumber, documentSeries, documentType, "DocumentsHeaders");

                if (headerBE == null)
                    headerBE = DocumentHeaderSelect(documentNumber, documentSeries, documentType, "DocHeadersCanceled");

                if (headerBE == null)
                    headerBE = DocumentHeaderSelect(documentNumber, documentSeries, documentType, "DocHeadersManual");

                if (headerBE != null)
                    headerId = headerBE.Id;
            }
            catch { }
            return headerId;
        }

        /// <summary>
        /// Same search order and -1 result as the overload above, matched by guid.
        /// </summary>
        public int GetId(Guid guid)
        {
            DocumentHeaderBE headerBE = new DocumentHeaderBE();
            int headerId = -1;

            try
            {
                headerBE = DocumentHeaderSelect(guid, "DocumentsHeaders");

                if (headerBE == null)
                    headerBE = DocumentHeaderSelect(guid, "DocHeadersCanceled");

                if (headerBE == null)
                    headerBE = DocumentHeaderSelect(guid, "DocHeadersManual");

                if (headerBE != null)
                    headerId = headerBE.Id;
            }
            catch { }
            return headerId;
        }
        #endregion
    }
}
