/*
 * Loads sales documents from several stores: suspended documents, advancement invoices with value
 * still left to deduct, open global shipment documents, documents matching a payment reference
 * amount, and documents found by guid or by type, series and number across the live, canceled and
 * manual tables. Header rows come from DocumentHeaderProvider or raw SQL, and bodies from
 * GetAllDocumentBodyOf. The document loaders then turn these rows into document objects with
 * BuildFromOldEntities. Failures are logged with Log.Write and returned as null rather than
 * thrown, so callers must tell a null (failure) from an empty list (nothing matched).
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils;
using RalnoRa.Data;
using System.Linq;

namespace RalnoRa.Data
{
    public partial class SalesDocumentProvider
    {
        /// <summary>
        /// Reads one suspended document by guid. The header comes from SuspendedDocumentsHeaders
        /// and its lines from SuspendedDocumentsBodys, and both are combined into a T. It returns
        /// null if the header is missing, the body list is null, or building fails.
        /// </summary>
        public T GetSuspended<T>(Guid documentGuid) where T : ItemTransactionDocument, new()
        {
            DocumentHeaderBE odocH = new DocumentHeaderBE();
            List<DocumentBodyBE> lodocB = new List<DocumentBodyBE>();

            DocumentHeaderProvider docHProv = new DocumentHeaderProvider(_currentDb);

            try
            {

                odocH = docHProv.Get(documentGuid, "SuspendedDocumentsHeaders");

                // The suspended header's Number is overwritten with its row Id, so the built
                // document is numbered by its suspended-table id.
                if (odocH != null)
                    odocH.Number = odocH.Id;

                if (odocH != null)
                    lodocB = GetAllDocumentBodyOf(odocH.Guid, "SuspendedDocumentsBodys");

                // These checks throw inside the try, so the catch below turns them into a logged
                // null return instead of an exception for the caller.
                if (odocH == null)
                    throw new Exception(Language.Translate(41204));

                if (lodocB == null)
                    throw new Exception(Language.Translate(41206));
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }

            // This instance is only a placeholder: it is replaced by the build result, or
            // discarded when the build throws and null is returned.
            T toReturn = new T();

            try
            {

                toReturn = BuildFromOldEntities<T>(odocH, lodocB, true, true);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }

            return toReturn;
        }

        /// <summary>
        /// Builds only headers, passing null bodies, into SalesDocument objects. The last flag is
        /// true, as in GetSuspended, and the header query is limited to suspended documents by the
        /// where clause made from criteria.
        /// </summary>
        public List<ItemTransactionDocument> GetSuspendedList(DocumentSelectionCriteria criteria)
        {
            List<ItemTransactionDocument> documents = new List<ItemTransactionDocument>();
            DocumentHeaderProvider docHProv = new DocumentHeaderProvider(_currentDb);
            List<DocumentHeaderBE> headers = new List<DocumentHeaderBE>();

            try
            {
                //Criar Lista só com os documentos suspensos
                var whereClause = DocumentSelectionCriteriaExtensions.ToWhereClause(criteria);
                headers = GetAllSuspendedHeaders(whereClause);

            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }

            // A failure on any one header makes the whole call return null, and the documents
            // already built are dropped.
            foreach (DocumentHeaderBE header in headers)
            {
                SalesDocument temp = new SalesDocument();

                try
                {
                    temp = BuildFromOldEntities<SalesDocument>(header, null, false, true);
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                    return null;
                }

                documents.Add(temp);
            }

            return documents;
        }

        /// <summary>
        /// Same as the two-argument overload with no ExtraDocReference filter.
        /// </summary>
        public List<ItemTransactionDocument> GetAdvancementTransactions(string entityKeyId)
        {
            return GetAdvancementTransactions(entityKeyId, null);
        }

        /// <summary>
        /// Finds advancement documents for an entity that still have value left to deduct. Type 0
        /// with invoice type FR or FT, or type 2 with CC, counts only if its type is flagged
        /// IsAdvancement. The subquery sums, per origin document, NetPrice × Quantity and
        /// RetailPrice × Quantity of destination lines linked with relation type 1 or 13. A header
        /// is kept if it has no such links or its rounded deducted net is below its rounded
        /// TotalNetAmount. For example, total 100.00 with 40.00 deducted is kept, while 100.00
        /// deducted drops it.
        /// </summary>
        public List<ItemTransactionDocument> GetAdvancementTransactions(string entityKeyId, string extraDocReference)
        {
            List<DbParameter> dbParams = new List<DbParameter>();
            List<ItemTransactionDocument> documents = new List<ItemTransactionDocument>();
            List<DocumentHeaderBE> headers = new List<DocumentHeaderBE>();

            try
            {
                dbParams.Add(_currentDb.CreateParameter("@p_entityKeyId", entityKeyId));
                // The parameter is added under the same IsNullOrWhiteSpace test that adds the AND
                // clause to the SQL below, so the placeholder and its parameter are always present
                // together.
                if (!string.IsNullOrWhiteSpace(extraDocReference))
                {
                    dbParams.Add(_currentDb.CreateParameter("@p_extraDocReference", extraDocReference));
                }
                var sql = $@"SELECT 
                                    dh.*, ifnull(dr.deductedNet,0) as deductedNet, ifnull(dr.deductedGross,0) as deductedGross
                                FROM
                                    documentsHeaders AS dh
                                        INNER JOIN
                                    xconfigdocumentstypes AS doctypes ON dh.documentTypeId = doctypes.id
                                        LEFT JOIN
                                    (SELECT 
                                        dr.OriginDocumentGuid, SUM(db.NetPrice * dr.Quantity) AS deductedNet, SUM(db.RetailPrice * dr.Quantity) AS deductedGross
                                    FROM
                                        documentsbodys AS db
                                    INNER JOIN DocumentsReferences AS dr ON db.guid = dr.DestinationBodyGuid
                                    WHERE
                                        (dr.RelationType = 13 or dr.RelationType = 1)
                                    GROUP BY dr.OriginDocumentGuid) AS dr ON dh.Guid = dr.OriginDocumentguid
                                WHERE
                                    ((doctypes.documenttype = 0 AND (docTypes.InvoiceType = 'FR' OR docTypes.InvoiceType = 'FT')) OR (doctypes.documenttype = 2 AND docTypes.InvoiceType = 'CC'))
                                        AND doctypes.IsAdvancement = 1
                                        AND (dr.OriginDocumentguid IS NULL OR ROUND(IFNULL(dr.deductedNet, 0), 2) < ROUND(IFNULL(dh.TotalNetAmount, 0), 2))
                                        AND dh.EntityKeyId = @p_entityKeyId
                                        {(string.IsNullOrWhiteSpace(extraDocReference) ? string.Empty : "AND dh.ExtraDocReference=@p_extraDocReference ")};";


                // Buscar todos os cabecalhos
                DataTable tableHeads = _currentDb.GetDataTable(sql, dbParams.ToArray());
                // Header rows are parsed without building the document yet; the SQL's ifnull gives
                // deductedNet and deductedGross a value of 0 when no lines reference the header.
                DocumentHeaderBE oHead = null;
                if (tableHeads != null && tableHeads.Rows.Count > 0)
                {
                    for (int i = 0; i < tableHeads.Rows.Count; i++)
                    {

                        oHead = new DocumentHeaderProvider(_currentDb).GetFromDataRow(tableHeads.Rows[i], false);
                        // The returned header carries the remaining amounts, not the original
                        // ones. For example, TotalNetAmount 100.00 minus deductedNet 40.00 gives
                        // 60.00, and Total 123.00 minus deductedGross 49.20 gives 73.80.
                        oHead.TotalNetAmount -= tableHeads.Rows[i]["deductedNet"].ToString().StringToDecimal();
                        oHead.Total -= tableHeads.Rows[i]["deductedGross"].ToString().StringToDecimal();
                        headers.Add(oHead);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }

            foreach (DocumentHeaderBE header in headers)
            {
                SalesDocument temp = new SalesDocument();

                try
                {
                    // Documents are built without bodies, and a failure on any header returns null
                    // for the whole list.
                    temp = BuildFromOldEntities<SalesDocument>(header, null, false, false);
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                    return null;
                }

                documents.Add(temp);
            }

            return documents;
        }

        /// <summary>
        /// Returns at most 20 open headers (Closed = 0) whose document type is flagged
        /// GlobalDocument, newest first by CreationDate and then LoadPlaceDate. Although the join
        /// is a LEFT JOIN, the WHERE test on the joined type drops headers with no matching type
        /// row. dbParams stays empty because the query has no placeholders.
        /// </summary>
        public List<ItemTransactionDocument> GetGlobalShipmentTransactions()
        {
            List<DbParameter> dbParams = new List<DbParameter>();
            List<ItemTransactionDocument> documents = new List<ItemTransactionDocument>();
            List<DocumentHeaderBE> headers = new List<DocumentHeaderBE>();

            string sql = @"SELECT documentsHeaders.*
						  FROM documentsheaders
						       LEFT JOIN xconfigdocumentstypes
						              ON xconfigdocumentstypes.Id = documentsheaders.DocumentTypeId
						 WHERE 
                            xconfigdocumentstypes.GlobalDocument = 1 AND
                            documentsHeaders.Closed = 0
                        ORDER BY documentsheaders.CreationDate DESC, documentsheaders.LoadPlaceDate DESC Limit 20";

            try
            {
                // Buscar todos os cabecalhos
                DataTable tableHeads = _currentDb.GetDataTable(sql, dbParams.ToArray());
                DocumentHeaderBE oHead = null;
                if (tableHeads != null && tableHeads.Rows.Count > 0)
                {
                    for (int i = 0; i < tableHeads.Rows.Count; i++)
                    {

                        oHead = new DocumentHeaderProvider(_currentDb).GetFromDataRow(tableHeads.Rows[i], false);
                        headers.Add(oHead);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }

            foreach (DocumentHeaderBE header in headers)
            {
                SalesDocument temp = new SalesDocument();

                try
                {
                    temp = BuildFromOldEntities<SalesDocument>(header, null, false, false);
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                    return null;
                }

                documents.Add(temp);
            }

            return documents;
        }

        /// <summary>
        /// Finds invoices of type FT, FS or FR whose PaidAmount equals the reference Amount once
        /// both are rounded to 2 decimals. For example, 25.004 matches 25.00. Invoices already
        /// linked to any mbreferences row with RelationType 1 are left out through the left join
        /// plus the Guid IS NULL test.
        /// </summary>
        public List<SalesDocument> GetDocumentsForMBReference(MBReference reference)
        {
            List<DocumentHeaderBE> headers = new List<DocumentHeaderBE>();
            List<SalesDocument> documents = new List<SalesDocument>();

            try
            {
                string sql = " select * from documentsHeaders " +
                             " left join mbreferences " +
                             " on mbreferences.RelationType = 1 and mbreferences.RelatedGuid = documentsheaders.Guid " +
                             " where mbreferences.Guid is null and round(documentsheaders.PaidAmount,2) = round(@p_referenceAmount,2) and documentsHeaders.InvoiceType in ('FT','FS','FR');";

                DataTable tableHead = _currentDb.GetDataTable(sql,
                    _currentDb.CreateParameter("@p_referenceAmount", reference.Amount));
                if (tableHead != null && tableHead.Rows.Count > 0)
                {
                    for (int i = 0; i < tableHead.Rows.Count; i++)
                    {
                        headers.Add(new DocumentHeaderProvider(_currentDb).GetFromDataRow(tableHead.Rows[i], false));
                    }
                }

            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }

            // Headers are built without bodies, and any single failure discards the list and
            // returns null.
            foreach (DocumentHeaderBE docHeaderBE in headers)
            {
                try
                {
                    documents.Add(BuildFromOldEntities<SalesDocument>(docHeaderBE, null, false, false));
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                    return null;
                }
            }

            return documents;
        }


        /// <summary>
        /// Devolve o ID de um documento
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
        public int GetId(Guid guid)
        {
            DocumentHeaderBE odocH = new DocumentHeaderBE();
            DocumentHeaderProvider docHProv = new DocumentHeaderProvider(_currentDb);

            int id = -1;
            try
            {
                // Tries DocumentsHeaders, then DocHeadersCanceled, then DocHeadersManual, and the
                // first table holding the guid supplies the Id. The empty catch swallows errors
                // without logging, so -1 means either not found or a failed lookup.
                odocH = docHProv.Get(guid, "DocumentsHeaders");

                if (odocH == null)
                    odocH = docHProv.Get(guid, "DocHeadersCanceled");

                if (odocH == null)
                    odocH = docHProv.Get(guid, "DocHeadersManual");

                if (odocH != null)
                    id = odocH.Id;
            }
            catch
            {

            }
            return id;
        }

        /// <summary>
        /// Finds a document by type, series and number in DocumentsHeaders, then
        /// DocHeadersCanceled, then DocHeadersManual. Body lines are read from the matching bodies
        /// table only when LoadDetails is true. Otherwise lodocB stays an empty list and is passed
        /// to the build as such.
        /// </summary>
        internal T Get<T>(int documentType, int documentSeries, int documentNumber, bool LoadDetails) where T:ItemTransactionDocument,new()
        {
            DocumentHeaderBE odocH = new DocumentHeaderBE();
            List<DocumentBodyBE> lodocB = new List<DocumentBodyBE>();

            DocumentHeaderProvider docHProv = new DocumentHeaderProvider(_currentDb);

            try
            {

                odocH = docHProv.Get(documentNumber, documentSeries, documentType, "DocumentsHeaders");
                if(LoadDetails)
                    lodocB = GetAllDocumentBodyOf(documentType, documentSeries, documentNumber, "DocumentsBodys");

                // When the live header is missing, the bodies read from DocumentsBodys are
                // replaced by the canceled (and below, the manual) bodies, so header and lines
                // come from the same store.
                if (odocH == null)
                {
                    odocH = docHProv.Get(documentNumber, documentSeries, documentType, "DocHeadersCanceled");
                    if (LoadDetails)
                        lodocB = GetAllDocumentBodyOf(documentType, documentSeries, documentNumber, "DocBodysCanceled");
                }

                if (odocH == null)
                {
                    odocH = docHProv.Get(documentNumber, documentSeries, documentType, "DocHeadersManual");
                    if(LoadDetails)
                        lodocB = GetAllDocumentBodyOf(documentType, documentSeries, documentNumber, "DocBodysManual");
                }

                if (odocH == null)
                    throw new Exception(Language.Translate(41204));

                // The null-body check applies only when details were requested, because without
                // them no body read takes place.
                if (LoadDetails && lodocB == null)
                    throw new Exception(Language.Translate(41206));
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }

            T toReturn = new T();

            try
            {
                toReturn = BuildFromOldEntities<T>(odocH, lodocB, true, false);

                // After the build, only the first relation returned for this type, series and
                // number is copied into OriginReference. With no relations, OriginReference keeps
                // whatever the build set, and an error here still returns null even though the
                // document was built.
                DocumentsRelationsProvider drp = new DocumentsRelationsProvider(_currentDb);
                var relations = drp.GetAllForDocument(documentNumber, documentSeries, documentType);

                if (relations.Count > 0)
                {
                    toReturn.OriginReference.Type = relations[0].RelatedDocumentTypeId;
                    toReturn.OriginReference.Series = relations[0].RelatedSerieId;
                    toReturn.OriginReference.Number = relations[0].RelatedNumber;
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }

            return toReturn;
        }
    }
}
