/*
 * Reads and writes the per-line extras of sales documents: attribute selections, stock batches,
 * serial numbers and item issues, plus an amount check for MB Way refunds. Attribute writes put
 * one row per selected attribute into detailitemattributesmapping, then derive a summary row in
 * ItemAttributeDetails from those rows, using MySQL or PostgreSQL SQL chosen by _currentDb.DbType.
 * Batch and serial-number loaders run only when the matching license module is active. They turn
 * DataTable rows into entity objects and either attach them to a detail or group them by line
 * Guid. Several loaders log and swallow errors and return what they have, while the write and
 * delete paths let errors reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Utils;
using RalnoRa.Data.Providers;
using RalnoRa.License;
using RalnoRa.Business;
using System.Data.Common;
using static RalnoRa.Utils.Localization;
using Dapper;
using Dapper.Contrib;
using Dapper.Contrib.Extensions;

namespace RalnoRa.Data
{
    public partial class SalesDocumentProvider
    {
        #region Attributes block

        /// <summary>
        /// Insere os atributos das linhas do documento
        /// </summary>
        /// <param name="detail">linha do documento de venda</param>
        /// <returns>número de registos inseridos</returns>
        private int InsertDetailAttributes(DocumentDetail detail, bool isStockDocument)
        {
            // Returns 0 without touching the database when there is no item or the item has no
            // attributes, so lines of items without attributes pass through silently.
            if (detail == null || detail.Item == null || detail.Item.AttributeInfo == null || !detail.Item.AttributeInfo.HasAttributes)
                return 0; ;

            // The expected count depends on the document kind: for a stock document only the
            // item's stock attributes are counted. Example: an item with three attributes, two of
            // them stock attributes, needs exactly two selected attributes on a stock document and
            // three otherwise.
            var count = detail.Item.AttributeInfo.Attributes.Count;
            if (isStockDocument)
                count = detail.Item.AttributeInfo.GetStockAttributes().Count;

            // A missing or mismatched selection is logged and thrown with message 40780 plus the
            // item key, before anything is written.
            if (detail.AttributesInfo == null || detail.AttributesInfo.Attributes == null || detail.AttributesInfo.Attributes.Count != count)
            {
                Exception ex = new Exception(Language.Translate(40780) + " - " + detail.ItemKeyId);
                Log.Write(ex);
                throw ex;
            }
            try
            {
                string command = "";
                string commandItemAttributeDetails = "";
                // INSERT IGNORE (ON CONFLICT DO NOTHING on PostgreSQL) skips a row that clashes with
                // an existing key instead of failing the whole batch.
                var seed = _currentDb.DbType == DatabaseType.PostgreSQL
                    ? " Insert into detailitemattributesmapping (DocumentGuid, DetailGuid, ItemKeyId, AttributeId, AttributeValueId, ValueOrder) values ("
                    : " Insert ignore into detailitemattributesmapping (DocumentGuid, DetailGuid, ItemKeyId, AttributeId, AttributeValueId, ValueOrder) values (";
                // PostgreSQL needs the conflict clause after the values list, while MySQL carries
                // IGNORE in the seed, so its statement just closes.
                var seedEnd = _currentDb.DbType == DatabaseType.PostgreSQL ? ") on conflict do nothing; " : "); ";
                // Six parameters per attribute, one per column. Example: two attributes give
                // twelve parameters, @p_0DocumentGuid to @p_1ValueOrder, and two insert statements
                // joined into one command string.
                DbParameter[] parameters = new DbParameter[detail.AttributesInfo.Attributes.Count * 6];
                var p = 0;
                for (var i = 0; i < detail.AttributesInfo.Attributes.Count; i++)
                {
                    // Each statement gets its own numbered parameter names so that all rows can be
                    // sent in a single command.
                    command += seed + $"@p_{i}DocumentGuid, @p_{i}DetailGuid, @p_{i}ItemKeyId, @p_{i}AttributeId, @p_{i}AttributeValueId, @p_{i}ValueOrder" + seedEnd;
                    parameters[p++] = _currentDb.CreateParameter("@p_" + i.ToString() + "DocumentGuid", detail.DocumentGuid);
                    parameters[p++] = _currentDb.CreateParameter("@p_" + i.ToString() + "DetailGuid", detail.Guid);
                    parameters[p++] = _currentDb.CreateParameter("@p_" + i.ToString() + "ItemKeyId", detail.ItemKeyId);
                    parameters[p++] = _currentDb.CreateParameter("@p_" + i.ToString() + "AttributeId", detail.AttributesInfo.Attributes[i].ItemAttributeId);
                    parameters[p++] = _currentDb.CreateParameter("@p_" + i.ToString() + "AttributeValueId", detail.AttributesInfo.Attributes[i].ItemAttributeValueId);
                    // ValueOrder is the attribute's position in the selection list, starting at 0.
                    parameters[p++] = _currentDb.CreateParameter("@p_" + i.ToString() + "ValueOrder", i);
                }

                // The summary row stores two codes per line. AttributeCode covers all mapped
                // attributes. StockAttributeCode covers those whose ItemAttributeMapping row has
                // StockControl 1 or that have no such row (the left join gives null). Each code is
                // the pairs {AttributeId,AttributeValueId} ordered by attribute id and joined by
                // ';', so attributes 5=12 and 3=7 give {3,7};{5,12}.
                if (_currentDb.DbType == DatabaseType.MySql)
                {
                    commandItemAttributeDetails = @"INSERT IGNORE INTO ItemAttributeDetails (DocumentGuid, DetailGuid, AttributeCode, StockAttributeCode)
                             SELECT 
                                 attribs.DocumentGuid,
                                 attribs.DetailGuid,
                                 GROUP_CONCAT('{',
                                     attribs.Attributeid,
                                     ',',
                                     attribs.attributevalueid,
                                     '}'
                                     ORDER BY attribs.Attributeid
                                     SEPARATOR ';') AS AttributeCode,
                                     (SELECT 
                                             GROUP_CONCAT('{',
                                                     attribs2.Attributeid,
                                                     ',',
                                                     attribs2.attributevalueid,
                                                     '}'
                                                     ORDER BY attribs2.Attributeid
                                                     SEPARATOR ';') AS AttributeCode2
                                         FROM
                                             DetailItemAttributesMapping AS attribs2
                                                 LEFT JOIN
                                             ItemAttributeMapping AS iam2 ON attribs2.ItemKeyId = iam2.ItemKeyId
                                                 AND attribs2.AttributeId = iam2.AttributeId
                                                 AND attribs2.AttributeValueId = iam2.AttributeValueId
                                         WHERE
                                             (iam2.StockControl = 1 OR ISNULL(iam2.StockControl))
                                             AND attribs2.DocumentGuid = attribs.DocumentGuid
                                             AND attribs2.DetailGuid = attribs.DetailGuid
                                         GROUP BY attribs2.DocumentGuid , attribs2.DetailGuid) AS StockAttributeCode
                             FROM
                                 DetailItemAttributesMapping AS attribs
                                     LEFT JOIN
                                 ItemAttributeMapping AS iam ON attribs.ItemKeyId = iam.ItemKeyId
                                     AND attribs.AttributeId = iam.AttributeId
                                     AND attribs.AttributeValueId = iam.AttributeValueId
                             WHERE attribs.DocumentGuid = @p_0DocumentGuid and attribs.detailGuid = @p_0DetailGuid
                             GROUP BY attribs.DocumentGuid , attribs.DetailGuid ";

                }
                else if (_currentDb.DbType == DatabaseType.PostgreSQL)
                {
                    // Builds the same summary as the MySQL branch, using || concatenation and IS
                    // NULL. Unlike that branch, it has no clause to skip rows that already exist.
                    commandItemAttributeDetails = @"INSERT INTO ItemAttributeDetails ( DocumentGuid, DetailGuid,AttributeCode, StockAttributeCode ) 
                                     SELECT attribs.DocumentGuid,
                                            attribs.DetailGuid,
                                            GROUP_CONCAT( '{' || attribs.Attributeid || ',' || attribs.attributevalueid || '}', ';' ORDER BY attribs.Attributeid ) AS AttributeCode,
                                            ( 
                                                SELECT GROUP_CONCAT( '{' || attribs2.Attributeid || ',' || attribs2.attributevalueid || '}', ';' ORDER BY attribs2.Attributeid ) AS AttributeCode2
                                                  FROM DetailItemAttributesMapping AS attribs2
                                                            LEFT JOIN 
                                                       ItemAttributeMapping AS iam2 ON attribs2.ItemKeyId = iam2.ItemKeyId 
                                                            AND attribs2.AttributeId = iam2.AttributeId 
                                                            AND attribs2.AttributeValueId = iam2.AttributeValueId
                                                 WHERE 
                                                       ( iam2.StockControl = 1 OR iam2.StockControl IS NULL ) 
                                                       AND attribs2.DocumentGuid = attribs.DocumentGuid 
                                                       AND attribs2.DetailGuid = attribs.DetailGuid
                                                 GROUP BY attribs2.DocumentGuid, attribs2.DetailGuid
                                            ) 
                                            AS StockAttributeCode
                                       FROM DetailItemAttributesMapping AS attribs
                                            LEFT JOIN ItemAttributeMapping AS iam
                                                   ON attribs.ItemKeyId = iam.ItemKeyId AND attribs.AttributeId = iam.AttributeId AND attribs.AttributeValueId = iam.AttributeValueId
                                      WHERE attribs.DocumentGuid = @p_0DocumentGuid and attribs.detailGuid = @p_0DetailGuid
                                      GROUP BY attribs.DocumentGuid, attribs.DetailGuid;";
                }
                // The mapping rows must be written first, because the summary statement reads them
                // back from detailitemattributesmapping. The value returned is the row count of
                // both statements together.
                var rowsMapping = _currentDb.ExecuteCommand(command, parameters);
                // The summary statement reuses the whole parameter array but reads only
                // @p_0DocumentGuid and @p_0DetailGuid. That is enough because every attribute's
                // parameters carry the same document and detail Guid.
                return rowsMapping + _currentDb.ExecuteCommand(commandItemAttributeDetails, parameters);
            }
            catch (Exception ex)
            {
                // Errors are logged here and rethrown, so SaveAttributes and other callers see the
                // failure.
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Atualiza os atributos da linha do documento
        /// </summary>
        /// <param name="detail">Linha do documento</param>
        /// <returns>número de registos atualizados</returns>
        private int UpdateDetailAttributesDocumentGuid(SalesDocumentDetail detail)
        {
            // Same early exit as the insert, but the count check always uses all of the item's
            // attributes, with no stock-only variant.
            if (detail == null || detail.Item == null || detail.Item.AttributeInfo == null || !detail.Item.AttributeInfo.HasAttributes)
                return 0;

            if (detail.AttributesInfo == null || detail.AttributesInfo.Attributes == null || detail.AttributesInfo.Attributes.Count != detail.Item.AttributeInfo.Attributes.Count)
            {
                // Uses message 41272 and, unlike the insert, does not append the item key.
                Exception ex = new Exception(Language.Translate(41272));
                Log.Write(ex);
                throw ex;
            }
            try
            {
                string command = "";
                var seed = " Update detailitemattributesmapping Set ";
                var commandDetailItemAttributes = " Update ItemAttributeDetails Set ";
                DbParameter[] parameters = new DbParameter[detail.AttributesInfo.Attributes.Count * 2];
                var p = 0;
                // Each iteration appends one update of the mapping rows and one of the summary
                // row, both filtered by the line's Guid. N attributes therefore produce 2N
                // statements and 2N parameters, all holding the same two values.
                for (var i = 0; i < detail.AttributesInfo.Attributes.Count; i++)
                {
                    command += seed + $"DocumentGuid = @p_{i}DocumentGuid where DetailGuid = @p_{i}DetailGuid;";
                    command += commandDetailItemAttributes + $"DocumentGuid = @p_{i}DocumentGuid where DetailGuid = @p_{i}DetailGuid;";
                    parameters[p++] = _currentDb.CreateParameter("@p_" + i.ToString() + "DocumentGuid", detail.DocumentGuid);
                    parameters[p++] = _currentDb.CreateParameter("@p_" + i.ToString() + "DetailGuid", detail.Guid);
                }

                // Returns whatever ExecuteCommand reports for the combined command; SaveAttributes
                // compares it with the attribute count.
                return _currentDb.ExecuteCommand(command, parameters);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Guarda os atributos do artigo
        /// </summary>
        /// <param name="body">linha a gravar</param>
        public bool SaveAttributes(DocumentBodyBE body, ItemBE item, bool isNew)
        {
            // Builds a temporary detail from the persisted body so that the insert and update
            // helpers, which work on document details, can be reused.
            SalesDocumentDetail detail = new SalesDocumentDetail();

            if (item == null)
            {
                // When no item is passed, it is looked up by key in the global item list. If none
                // matches, Item stays null and both helpers return 0 at once.
                detail.Item = GlobalVars.GlobalListItemBE.FirstOrDefault(x => x.KeyId == body.ItemKeyId);
            }
            else
            {
                detail.Item = item;
            }

            detail.Guid = body.Guid;
            detail.DocumentGuid = body.DocumentGuid;
            detail.AttributesInfo = body.AttributesInfo;
            var rowsAffected = 0;
            // New lines get mapping and summary rows inserted as a non-stock document. Existing
            // lines only have their rows moved to the body's DocumentGuid.
            if (isNew)
                rowsAffected = InsertDetailAttributes(detail, false);
            else
                rowsAffected = UpdateDetailAttributesDocumentGuid(detail);

            // Success means there was no attribute selection or at least one row was affected per
            // attribute. Example: three inserted attributes give three mapping rows plus one
            // summary row, and 4 >= 3. An item without attributes but with a non-empty selection
            // returns 0 and gives false.
            return detail.AttributesInfo == null || rowsAffected >= detail.AttributesInfo.Attributes.Count;
        }


        public void DeleteDetailAttributes(Guid detailGuid)
        {
            try
            {
                // Removes both the per-attribute mapping rows and the summary row of one line in
                // one command, keyed only by the line Guid.
                var command = @"delete from detailitemattributesmapping where DetailGuid = @p_detailGuid;
                               delete from itemattributedetails where DetailGuid = @p_detailGuid;";

                DbParameter[] parameters = new DbParameter[1];

                parameters[0] = _currentDb.CreateParameter("@p_detailGuid", detailGuid);

                _currentDb.ExecuteCommand(command, parameters);
            }
            catch (Exception ex)
            {
                // Logged and rethrown; the method reports nothing about how many rows were
                // removed.
                Log.Write(ex);
                throw ex;
            }
        }

        private void DeleteDocumentDetailsAttributes(Guid documentGuid)
        {
            try
            {
                // Same cleanup for every line of a document, keyed by DocumentGuid instead of a
                // line Guid.
                var command = @"delete from detailitemattributesmapping where DocumentGuid = @p_documentGuid;
                               delete from itemattributedetails where DocumentGuid = @p_documentGuid;";

                DbParameter[] parameters = new DbParameter[1];

                parameters[0] = _currentDb.CreateParameter("@p_documentGuid", documentGuid);

                _currentDb.ExecuteCommand(command, parameters);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        #endregion

        #region Batches

        public void GetDetailBatches(DocumentDetail detail)
        {
            try
            {
                // Without the StockBatches module nothing is read and detail.Batches is left as it
                // is.
                if (SolroMex.IsModuleActive(LicenseModules.StockBatches)) //Validar licença
                {
                    var parameters = new DbParameter[3];
                    parameters[0] = _currentDb.CreateParameter("@p_detailGuid", detail.Guid);
                    parameters[1] = _currentDb.CreateParameter("@p_itemKeyId", detail.ItemKeyId);

                    // Batches are matched by the key built from the line's attribute selection. A
                    // line without a selection matches only batches stored with an empty attribute
                    // code.
                    if (detail.AttributesInfo != null)
                        parameters[2] = _currentDb.CreateParameter("@p_attributeCode", ItemAttributeElement.GetKey(detail.AttributesInfo.Attributes));
                    else
                        parameters[2] = _currentDb.CreateParameter("@p_attributeCode", "");

                    // Returns the batches linked to this line through ItemBatchDetail for this
                    // item and attribute code, with the quantity taken from the link row.
                    var command = @"SELECT
                                   	   BatchDetail.DetailGuid,
                                       ItemBatch.Guid,
                                       ItemBatch.KeyId,
                                       ItemBatch.ItemKeyId,
                                       ItemBatch.AttributeCode,
                                       ItemBatch.ExpirationDate,
                                       ItemBatch.ProductionDate,
                                       ItemBatch.BatchTypeId,
                                       BatchDetail.Quantity
                                   FROM
                                       DocumentsBodys AS db
                                           INNER JOIN
                                       ItemBatch ON db.ItemKeyId = ItemBatch.ItemKeyId
                                           LEFT JOIN
                                       ItemBatchDetail AS BatchDetail ON db.Guid = BatchDetail.DetailGuid
                                           AND BatchDetail.ItemBatchKeyId = ItemBatch.KeyId
                                   WHERE
                                       BatchDetail.DetailGuid = @p_detailGuid
                                           AND ItemBatch.ItemKeyId = @p_itemKeyId
                                           AND ItemBatch.AttributeCode = @p_attributeCode;";

                    DataTable dt = _currentDb.GetDataTable(command, parameters);
                    // FillDetailBatches appends to any list already on the detail, so calling this
                    // twice for the same detail adds the same batches twice.
                    FillDetailBatches(dt, detail);

                }


            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so a failed read looks to the caller like a
                // line with no batches.
                Log.Write(ex);
            }
        }

        internal Dictionary<Guid, List<ItemBatch>> GetProductionOrderBatches(Guid orderGuid, StockFlow stockFlow)
        {
            // Maps each line of the production order (the origin body) to the batches of the
            // document lines linked to it with relation type 14 and the given stock flow.
            var result = new Dictionary<Guid, List<ItemBatch>>();

            // Every join is inner, so only destination lines that actually have batch links
            // produce rows.
            var commandBatches = @"
            SELECT
                dr.OriginBodyGuid,
                ItemBatch.Guid,
                ItemBatch.KeyId,
                ItemBatch.ItemKeyId,
                ItemBatch.AttributeCode,
                ItemBatch.ExpirationDate,
                ItemBatch.ProductionDate,
                ItemBatch.BatchTypeId,
                BatchDetail.Quantity
            FROM
                documentsreferences as dr
	                INNER JOIN
                DocumentsBodys AS db on dr.destinationBodyGuid = db.Guid AND dr.DestinationDocumentguid = db.DocumentGuid AND dr.RelationType = 14
                   INNER JOIN
                ItemBatch ON db.ItemKeyId = ItemBatch.ItemKeyId
                   INNER JOIN
                ItemBatchDetail AS BatchDetail ON db.Guid = BatchDetail.DetailGuid
                   AND BatchDetail.ItemBatchKeyId = ItemBatch.KeyId
                WHERE
	                dr.originDocumentGuid = @p_guid AND db.StockFlow = @p_stockFlow;";

            try
            {
                if (SolroMex.IsModuleActive(LicenseModules.StockBatches))
                {
                    var parameters = new DbParameter[2];
                    parameters[0] = _currentDb.CreateParameter("@p_guid", orderGuid);
                    // The StockFlow value is passed as its integer form to compare with
                    // db.StockFlow.
                    parameters[1] = _currentDb.CreateParameter("@p_stockFlow", (int)stockFlow);

                    DataTable dt;
                    dt = _currentDb.GetDataTable(commandBatches, parameters);
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        for (var i = 0; i < dt.Rows.Count; i++)
                        {
                            var dr = dt.Rows[i];
                            // Rows whose OriginBodyGuid is null or not a valid Guid are skipped.
                            // The rest are grouped, and each key's list is created the first time
                            // that key appears. Example: three rows for body A and one for body B
                            // give A with 3 batches and B with 1.
                            if (!dr.IsNull("OriginBodyGuid") && Guid.TryParse(dr["OriginBodyGuid"].ToString(), out Guid originationBody))
                            {
                                // criar a chave 
                                if (!result.ContainsKey(originationBody))
                                    result.Add(originationBody, new List<ItemBatch>());

                                result[originationBody].Add(GetDetailBatch(dr));
                            }
                        }
                    }

                }

            }
            catch (Exception ex)
            {
                // Logged and swallowed. The dictionary is returned holding whatever was added
                // before the failure, and it is empty when the module is off.
                Log.Write(ex);
            }

            return result;
        }

        internal Dictionary<Guid, List<ItemSerialNumber>> GetProductionOrderSerialNumbers(Guid orderGuid, StockFlow stockFlow)
        {
            // Same grouping as GetProductionOrderBatches, but for serial numbers linked through
            // ItemSerialNumberDetail and gated by the StockSerialNumber module.
            var result = new Dictionary<Guid, List<ItemSerialNumber>>();

            var commandBatches = @"
            SELECT
                dr.OriginBodyGuid,
                isn.Guid,
                isn.ItemKeyId,
                isn.Identifier1,
                isn.Identifier2,
                isn.Identifier3,
                isn.SerialNumberType,
                isn.AttributeCode,
                isn.BatchGuid
            FROM
	            documentsreferences as dr
		            INNER JOIN
	            DocumentsBodys AS db on dr.destinationBodyGuid = db.Guid AND dr.DestinationDocumentguid = db.DocumentGuid AND dr.RelationType = 14
		            INNER JOIN
                ItemSerialNumberDetail AS isnd on db.Guid = isnd.DetailGuid
                    INNER JOIN
                ItemSerialNumber AS isn ON isnd.SerialNumberGuid = isn.Guid
            WHERE
                dr.originDocumentGuid = @p_guid AND db.StockFlow = @p_stockFlow;";

            try
            {
                if (SolroMex.IsModuleActive(LicenseModules.StockSerialNumber))
                {
                    var parameters = new DbParameter[2];
                    parameters[0] = _currentDb.CreateParameter("@p_guid", orderGuid);
                    parameters[1] = _currentDb.CreateParameter("@p_stockFlow", (int)stockFlow);

                    DataTable dt;
                    dt = _currentDb.GetDataTable(commandBatches, parameters);

                    // Row-to-object mapping is delegated to ItemSerialNumberProvider, which
                    // receives each row as it comes from this query.
                    var serNumberProvider = new ItemSerialNumberProvider(_currentDb);

                    if (dt != null && dt.Rows.Count > 0)
                    {
                        for (var i = 0; i < dt.Rows.Count; i++)
                        {
                            var dr = dt.Rows[i];
                            if (!dr.IsNull("OriginBodyGuid") && Guid.TryParse(dr["OriginBodyGuid"].ToString(), out Guid originationBody))
                            {
                                // criar a chave 
                                if (!result.ContainsKey(originationBody))
                                    result.Add(originationBody, new List<ItemSerialNumber>());

                                result[originationBody].Add(serNumberProvider.GetItemSerialNumber(dr));
                            }
                        }
                    }

                }

            }
            catch (Exception ex)
            {
                // Logged and swallowed like the batch version, returning the groups built so far.
                Log.Write(ex);
            }

            return result;
        }

        private void FillDetailBatches(DataTable dt, DocumentDetail detail)
        {
            // A null or empty table leaves detail.Batches untouched. Otherwise each row becomes a
            // batch, appended to the existing list or to a new one.
            if (dt != null && dt.Rows.Count > 0)
            {
                for (var i = 0; i < dt.Rows.Count; i++)
                {
                    var dr = dt.Rows[i];
                    var itemBatch = GetDetailBatch(dr);

                    if (detail.Batches != null)
                        detail.Batches.Add(itemBatch);
                    else
                        detail.Batches = new List<ItemBatch> { itemBatch };
                }
            }
        }

        private ItemBatch GetDetailBatch(DataRow dr)
        {
            // Builds one batch from a row. Every column is optional, and a null column leaves its
            // property at the default.
            var extObjProvider = new ExtendableObjectDataProvider<ItemBatch>(_currentDb);
            ItemBatch itemBatch = new ItemBatch();
            var gui = Guid.Empty;
            if (!dr.IsNull("Guid"))
            {
                // An unparsable Guid text gives Guid.Empty instead of an exception.
                if (Guid.TryParse(dr["Guid"].ToString(), out gui))
                    itemBatch.Guid = gui;
                else
                    itemBatch.Guid = Guid.Empty;
            }

            if (!dr.IsNull("KeyId"))
                itemBatch.KeyId = dr["KeyId"].ToString();

            if (!dr.IsNull("ItemKeyId"))
                itemBatch.ItemKeyId = dr["ItemKeyId"].ToString();

            if (!dr.IsNull("AttributeCode"))
                itemBatch.AttributeCode = dr["AttributeCode"].ToString();

            // BatchTypeId and the dates are parsed from their text form with Convert, which throws
            // on text that is not a number or date; the dates are parsed with the current culture.
            // Quantity goes through StringUtils.StringToDecimal.
            if (!dr.IsNull("BatchTypeId"))
                itemBatch.BatchTypeId = Convert.ToInt32(dr["BatchTypeId"].ToString());

            if (!dr.IsNull("Quantity"))
                itemBatch.Quantity = StringUtils.StringToDecimal(dr["Quantity"].ToString());

            if (!dr.IsNull("ExpirationDate"))
                itemBatch.ExpirationDate = Convert.ToDateTime(dr["ExpirationDate"].ToString());

            if (!dr.IsNull("ProductionDate"))
                itemBatch.ProductionDate = Convert.ToDateTime(dr["ProductionDate"].ToString());

            // The BatchType object comes from the global cache by id, and an id not in the cache
            // leaves BatchType unset. After that, extended fields are loaded with an extra lookup,
            // but only in Gestao program mode on MySQL.
            if (GlobalVars.GlobalBatchTypes.ContainsKey(itemBatch.BatchTypeId))
                itemBatch.BatchType = GlobalVars.GlobalBatchTypes[itemBatch.BatchTypeId];


            ////Validar se é sgestao deve ter extencao Entidades 
            if (SolroMex.DefaultXDProg == XDProg.Gestao && _currentDb.DbType == DatabaseType.MySql)
                extObjProvider.Fill(ref itemBatch); //Povoar Campos extendidos Entidade

            return itemBatch;
        }

        private Dictionary<Guid, List<ItemBatch>> GetAllBatches(DataTable dt)
        {
            // Groups batches by the DetailGuid column, so the batches of many lines can be loaded
            // from one table.
            Dictionary<Guid, List<ItemBatch>> result = new Dictionary<Guid, List<ItemBatch>>();
            if (dt == null)
            {
                return result;
            }

            if (dt != null && dt.Rows.Count > 0)
            {
                // One extension provider serves all rows here, where GetDetailBatch creates a new
                // one per row.
                var extObjProvider = new ExtendableObjectDataProvider<ItemBatch>(_currentDb);
                for (var i = 0; i < dt.Rows.Count; i++)
                {
                    var dr = dt.Rows[i];
                    ItemBatch itemBatch = new ItemBatch();
                    var detGuid = Guid.Empty;
                    var gui = Guid.Empty;

                    // A null or unparsable DetailGuid leaves detGuid at Guid.Empty, so such rows
                    // are gathered under the Guid.Empty key.
                    if (!dr.IsNull("DetailGuid"))
                        Guid.TryParse(dr["DetailGuid"].ToString(), out detGuid);

                    if (!dr.IsNull("Guid"))
                    {
                        if (Guid.TryParse(dr["Guid"].ToString(), out gui))
                            itemBatch.Guid = gui;
                        else
                            itemBatch.Guid = Guid.Empty;
                    }

                    if (!dr.IsNull("KeyId"))
                        itemBatch.KeyId = dr["KeyId"].ToString();

                    if (!dr.IsNull("ItemKeyId"))
                        itemBatch.ItemKeyId = dr["ItemKeyId"].ToString();

                    if (!dr.IsNull("AttributeCode"))
                        itemBatch.AttributeCode = dr["AttributeCode"].ToString();

                    // Column handling matches GetDetailBatch, so the same parsing rules and
                    // exceptions apply.
                    if (!dr.IsNull("BatchTypeId"))
                        itemBatch.BatchTypeId = Convert.ToInt32(dr["BatchTypeId"].ToString());

                    if (!dr.IsNull("Quantity"))
                        itemBatch.Quantity = StringUtils.StringToDecimal(dr["Quantity"].ToString());

                    if (!dr.IsNull("ExpirationDate"))
                        itemBatch.ExpirationDate = Convert.ToDateTime(dr["ExpirationDate"].ToString());

                    if (!dr.IsNull("ProductionDate"))
                        itemBatch.ProductionDate = Convert.ToDateTime(dr["ProductionDate"].ToString());

                    if (GlobalVars.GlobalBatchTypes.ContainsKey(itemBatch.BatchTypeId))
                        itemBatch.BatchType = GlobalVars.GlobalBatchTypes[itemBatch.BatchTypeId];

                    if (!result.ContainsKey(detGuid))
                        result.Add(detGuid, new List<ItemBatch>());

                    // The batch is placed in its group first. The extended-field fill below then
                    // runs under the same Gestao-on-MySQL condition as GetDetailBatch.
                    result[detGuid].Add(itemBatch);


                    ////Validar se é sgestao deve ter extencao Entidades 
                    if (SolroMex.DefaultXDProg == XDProg.Gestao && _currentDb.DbType == DatabaseType.MySql)
                        extObjProvider.Fill(ref itemBatch); //Povoar Campos extendidos Entidade
                }

            }

            return result;
        } 
        #endregion

        #region MBWay refunds

        public void GetDetailRefundMBWay(DocumentReferenceBE reference, decimal amount)
        {
            try
            {
                // Finds the MB Way payment recorded for the reference's origin document.
                PaymentMBWayDetailsProvider paymentMBWayDetailProvider = new PaymentMBWayDetailsProvider(_currentDb);
                PaymentMBWayDetail paymentMBWayDetail = paymentMBWayDetailProvider.GetByDocumentGuid(reference.OriginDocumentGuid);
                // A refund larger than the recorded payment amount is rejected, an equal amount
                // passes, and no recorded payment means no check. Example: a 20.00 payment allows
                // a 20.00 refund but not 20.01.
                if (paymentMBWayDetail != null && amount > paymentMBWayDetail.Amount)
                    throw new DocumentValidationException("Valor Superior");
            }
            catch (DocumentValidationException)
            {
                // Validation failures reach the caller unchanged. Any other error, such as a
                // failed lookup, is only logged, and the method returns as if the amount were
                // valid.
                throw;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        #endregion

        #region Item Serial Numbers

        public void GetDetailSerialNumbers(DocumentDetail detail)
        {
            try
            {
                if (SolroMex.IsModuleActive(LicenseModules.StockSerialNumber))
                {
                    // Reads the serial numbers linked to this line through the shared serial
                    // number provider.
                    List<ItemSerialNumber> results = _itemSerialNumberProvider.GetAll(detail.Guid);
                    // A null or empty result leaves any list already on the detail untouched
                    // rather than clearing it.
                    if (results != null && results.Count > 0)
                    {
                        detail.ListItemSerialNumber = results;
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged and swallowed, so a failed read looks like a line without serial numbers.
                Log.Write(ex);
            }
        }

        private Dictionary<Guid, List<ItemSerialNumber>> GetAllSerialNumbers(DataTable dt)
        {
            Dictionary<Guid, List<ItemSerialNumber>> results = new Dictionary<Guid, List<ItemSerialNumber>>();

            // A null table gives an empty dictionary even when the module is active.
            if (dt == null)
            {
                return results;
            }
            try
            {
                if (SolroMex.IsModuleActive(LicenseModules.StockSerialNumber))
                {
                    // With the module active, the provider's grouping is returned directly;
                    // otherwise the empty dictionary below is returned.
                    return _itemSerialNumberProvider.GetAll(dt);
                }
            }
            catch (Exception ex)
            {
                // Unlike the single-line loader, errors here are logged and rethrown.
                Log.Write(ex);
                throw ex;
            }

            return results;
        }

        private void DeleteSerialNumbers(Guid documentGuid)
        {
            // Only the link rows between the document's lines and serial numbers are removed; the
            // ItemSerialNumber rows stay. Errors are not caught here.
            if (SolroMex.IsModuleActive(LicenseModules.StockSerialNumber))
            {
                var command = @"DELETE FROM ItemSerialNumberDetail WHERE DocumentGuid = @p_documentGuid;";

                DbParameter[] parameters = new DbParameter[1];

                parameters[0] = _currentDb.CreateParameter("@p_documentGuid", documentGuid);

                _currentDb.ExecuteCommand(command, parameters);
            }
        }

        private Dictionary<Guid, List<ItemIssue>> GetAllItemIssues(DataTable dt)
        {
            Dictionary<Guid, List<ItemIssue>> results = new Dictionary<Guid, List<ItemIssue>>();
            if (dt == null)
            {
                return results;
            }

            // Follows the serial-number pattern for item issues under the StockItemIssue module,
            // with a new ItemIssueProvider per call and no error handling.
            if (SolroMex.IsModuleActive(LicenseModules.StockItemIssue))
            {
                return new ItemIssueProvider(_currentDb).GetAll(dt);
            }

            return results;
        }

        #endregion

        public bool SaveBatches(DocumentBodyBE body)
        {
            // Wraps the body's single batch in a temporary detail so the shared insert helpers can
            // be reused. Unlike the private overload, it does not check the StockBatches module.
            SalesDocumentDetail detail = new SalesDocumentDetail();
            detail.Guid = body.Guid;
            detail.DocumentGuid = body.DocumentGuid;
            detail.Batches = new List<ItemBatch>();
            detail.Batches.Add(body.ItemBatch);

            var rowsBatches = InsertBatches(detail);
            var rowsBatchesDetail = InsertDetailBatches(detail);
            // True when at least one batch row and at least one link row were reported. With one
            // batch, counts of 1 and 1 pass, while 0 for either gives false.
            return rowsBatches >= detail.Batches.Count  && rowsBatchesDetail >= 1;
        }

        private int SaveBatches(DocumentDetail detail)
        {
            // Writes only when the module is licensed and the line has batches; the batch rows go
            // first, then their links to the line.
            if (SolroMex.IsModuleActive(LicenseModules.StockBatches))
            {
                if (detail.Batches != null && detail.Batches.Count > 0)
                {
                    InsertBatches(detail); //Inserir lote se não existir. Sai logo caso já exista
                    InsertDetailBatches(detail); //Inserir ligação do lote a uma detail
                }
            }

            // Always returns 0; the counts from the two inserts are not passed on.
            return 0;
        }

        private void SaveItemIssue(SalesDocumentDetail detail)
        {
            // Item issues are saved only with the StockItemIssue module and a non-empty list: the
            // issues first, then their links to the line.
            if (SolroMex.IsModuleActive(LicenseModules.StockItemIssue))
            {
                List<ItemIssue> itemIssues = detail.ItemIssues;
                if (itemIssues != null && itemIssues.Count > 0)
                {
                    var itemIssueProvider = new ItemIssueProvider(_currentDb);
                    itemIssueProvider.InsertItemIssue(detail);
                    itemIssueProvider.InsertDetailItemIssue(detail);
                }

            }
        }

    }
}
