/*
 * Reads, writes and deletes rows of the DocumentsReferences table. Each row links an origin
 * document and body line to a destination document and body line, with a quantity, a relation type
 * and a tag. Every statement runs on the one DbUniversal held in _currentDb, which is chosen at
 * construction. The GetAllForDocument overloads and GetAllForDetail build their SQL and pass the
 * DataTable to GetAllForDocument(DataTable), which maps the rows and resolves origin identifiers,
 * using ServiceOrderProvider or ProductionOrderProvider for those relation types.
 * GetReferencedQuantities sums linked quantities per origin body line, Save routes to Insert or
 * Update, and the delete methods remove one exact link or all links of a document. Service-order
 * and item-contract origins have their own queries and their own row mapping.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;

using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Entities;

namespace RalnoRa.Data
{
    /// <summary>
    /// Serves DocumentReferenceBE through both IEntityProvider interfaces. Get, GetAll and Fill
    /// throw NotSupportedException, so lookups go through the GetAllFor... methods instead.
    /// </summary>
    public class DocumentReferenceProvider :
        IEntityProvider<DocumentReferenceBE>,
        IEntityProvider<DocumentReferenceBE, string>
    {
        /// <summary>
        /// Database used by every query and command in this class, and also handed to
        /// ServiceOrderProvider and ProductionOrderProvider when origin identifiers are resolved. A
        /// constructor sets it and nothing here reassigns it.
        /// </summary>
        DbUniversal _currentDb;

        /// <summary>
        /// Captures the database that Db.CurrentDatabase returns at construction time. Reassigning
        /// that property later does not change which database this instance uses.
        /// </summary>
        public DocumentReferenceProvider()
        {
            _currentDb = RalnoRa.Data.Db.CurrentDatabase;
        }
        /// <summary>
        /// Uses the given database, so callers can run these statements against a context other
        /// than the current one.
        /// </summary>
        public DocumentReferenceProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        #region IEntityProvider<DocumentReferenceBE, string> implementation
        /// <summary>
        /// Single-key lookup is not offered. Callers use the GetAllFor... methods instead.
        /// </summary>
        public DocumentReferenceBE Get(string KeyId)
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// Devuelve los documentos que tienen una referencia cruzada con el documento de entrada.
        /// Como todas las referencias cruzadas se guardan desde arriba hacia abajo(se pueden guardar las inversas pero se buscan como las directas) 
        /// </summary>
        public List<DocumentReferenceBE> GetAllForDocument(Guid originDocumentGuid, List<DocumentRelationType> relationTypes, DocumentRelationDirection direction)
        {

            // One parameter is enough because each direction's clause reuses
            // @p_originDocumentGuid, once or twice.
            DbParameter[] parameters = new DbParameter[1];
            string whereClause = string.Empty;

            // Dependiendo del filtro de direccion, filtramos los documentos por la guid que es su origen, su destino o ambos.
            if (direction == DocumentRelationDirection.DocumentRelationAnyDiretion)
            {
                // With any direction, the document matches whether it is the origin or the
                // destination of the link. The parentheses keep this OR separate from the
                // relation-type filter that is appended below with "and".
                whereClause = "(documentsreferences.OriginDocumentGuid = @p_originDocumentGuid OR documentsreferences.DestinationDocumentGuid = @p_originDocumentGuid)";
            }
            else if (direction == DocumentRelationDirection.DocumentRelationAsOrigin)
            {
                // Only links that leave this document.
                whereClause = "documentsreferences.OriginDocumentGuid = @p_originDocumentGuid";
            }
            else if (direction == DocumentRelationDirection.DocumentRelationAsDestination)
            {
                // Only links that arrive at this document.
                whereClause = "documentsreferences.DestinationDocumentGuid = @p_originDocumentGuid";
            }

            // Filtro por tipo de relacion, si llega 'Unknown', no filtramos por tipo de relacion, si no, filtramos por la lista de tipos que recibimos como parametro
            if (!relationTypes.Contains(DocumentRelationType.Unknown))
            {
                // The listed relation types are joined with OR inside one parenthesised group, so
                // a row matches if its type is any of them.
                whereClause += " and (";
                foreach (DocumentRelationType relType in relationTypes)
                {
                    // Each enum value is written into the SQL as its integer. For a list whose
                    // values cast to 3 and 5, the clause gains " and (
                    // DocumentsReferences.RelationType = 3 OR DocumentsReferences.RelationType = 5
                    // OR" at this point.
                    whereClause += " DocumentsReferences.RelationType = " + ((int)relType).ToString() + " OR";
                }

                // The loop leaves a trailing " OR". ReplaceLast is given that text and " )" to
                // close the group opened above.
                whereClause = whereClause.ReplaceLast(" OR", " )");
            }

            // The LEFT JOINs keep links whose origin header or origin body line is not found,
            // leaving those columns NULL. The INNER JOIN drops links whose destination header is
            // missing. Suspended is the constant 0, so the mapping sets IsSuspended to false for
            // every row from this query.
            string sqlGetList = $@"
                        Select documentsreferences.OriginDocumentGuid,
                               documentsreferences.OriginBodyGuid,
                               documentsreferences.Quantity,
                               documentsreferences.DestinationDocumentGuid,
                               documentsreferences.DestinationBodyGuid,
                               documentsreferences.RelationType,
                               documentsreferences.Tag,
                               Origin.DocumentTypeId AS OriginDocumentTypeId,
                               Origin.SerieId AS OriginSerieId,
                               Origin.Number AS OriginNumber,
                               Origin.DocReference AS DocReference,
							   Origin.CreationDate as OriginCreationDate,
                               Origin.ExtraDocReference as ExtraDocReference,
                               OriginBody.TaxPointDate AS OriginBodyTaxPointDate,
                               Destination.DocumentTypeId AS DestinationDocumentTypeId,
                               Destination.SerieId AS DestinationSerieId,
                               Destination.Number AS DestinationNumber,
                               0 as Suspended
                        From (documentsreferences 
                                LEFT JOIN DocumentsHeaders AS Origin ON documentsreferences.OriginDocumentGuid = Origin.Guid
                                LEFT JOIN DocumentsBodys AS OriginBody ON documentsreferences.OriginBodyGuid = OriginBody.Guid)
                             INNER JOIN 
                        DocumentsHeaders AS Destination ON documentsreferences.DestinationDocumentGuid = Destination.Guid
                        Where {whereClause};";


            // The Guid is sent in its string form, the same form Insert and Delete use for the
            // Guid columns.
            parameters[0] = _currentDb.CreateParameter("@p_originDocumentGuid", originDocumentGuid.ToString());

            DataTable dt = _currentDb.GetDataTable(sqlGetList, parameters);

            // Mapping, origin lookups for service and production orders, and logging of failures
            // all happen in GetAllForDocument(DataTable).
            return GetAllForDocument(dt);
        }

        /// <summary>
        /// Returns, for each origin body line, its own quantity and the sum of quantities over its
        /// links, keyed by OriginBodyGuid. For example, a line with Quantity 10 that is linked
        /// twice, with 4 and 3, gets OriginalQuantity 10 and TotalQuantity 7. Lines with no links
        /// do not appear in the result.
        /// </summary>
        public Dictionary<Guid, BodyReferenceQuantities> GetReferencedQuantities(List<Guid> originBodyGuids, List<DocumentRelationType> relationTypes)
        {
            // An empty list returns an empty dictionary before any SQL is built, so the IN list is
            // never empty.
            if( originBodyGuids.Count == 0)
                return new Dictionary<Guid, BodyReferenceQuantities>();

            // The Guids are written into the SQL as quoted literals in their hyphenated form,
            // comma-separated, e.g. "'g1','g2'". No parameters are used for this query.
            string sqlGuids = string.Join(",", originBodyGuids.Select(g => string.Format("'{0}'", g)));
            string whereClause = $"documentsreferences.OriginBodyGuid IN ({sqlGuids})";

            // Filtro por tipo de relacion, si llega 'Unknown', no filtramos por tipo de relacion, si no, filtramos por la lista de tipos que recibimos como parametro
            if (!relationTypes.Contains(DocumentRelationType.Unknown))
            {
                // Builds the same OR group of relation types as GetAllForDocument, closed the same
                // way through ReplaceLast.
                whereClause += " and (";
                foreach (DocumentRelationType relType in relationTypes)
                {
                    whereClause += " documentsreferences.RelationType = " + ((int)relType).ToString() + " OR";
                }

                whereClause = whereClause.ReplaceLast(" OR", " )");
            }


            // Rows are grouped by OriginBodyGuid alone. OriginalQuantity comes through a LEFT
            // JOIN, so it is NULL for a link whose origin body line is missing.
            var sqlGetList = @"Select documentsreferences.OriginDocumentGuid,
       documentsreferences.OriginBodyGuid,
       OriginBody.Quantity AS OriginalQuantity,
       SUM(documentsreferences.Quantity) AS TotalQuantity
From documentsreferences 
        LEFT JOIN DocumentsBodys AS OriginBody ON documentsreferences.OriginBodyGuid = OriginBody.Guid
Where " + whereClause + @"
Group By documentsreferences.OriginBodyGuid";

            // Runs without a parameter array, since every value is already in the text.
            DataTable dt = _currentDb.GetDataTable(sqlGetList);
            return FillBodyReferenceQuantities(dt);
        }

        /// <summary>
        /// Turns the grouped rows into entries keyed by OriginBodyGuid. A null table gives an empty
        /// dictionary.
        /// </summary>
        private Dictionary<Guid, BodyReferenceQuantities> FillBodyReferenceQuantities(DataTable dt)
        {

            Dictionary<Guid, BodyReferenceQuantities> quantities = new Dictionary<Guid, BodyReferenceQuantities>();

            if (dt == null)
                return quantities;

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // When TryGetDecimal reports failure for either quantity, 0 is stored instead. The
                // Guid constructor has no such fallback and throws FormatException if a column's
                // text is not a Guid.
                BodyReferenceQuantities qt = new BodyReferenceQuantities()
                {
                    OriginDocumentGuid = new System.Guid(dt.Rows[i]["OriginDocumentGuid"].ToString()),
                    OriginBodyGuid = new System.Guid(dt.Rows[i]["OriginBodyGuid"].ToString()),
                    OriginalQuantity = (!StringUtils.TryGetDecimal(dt.Rows[i]["OriginalQuantity"].ToString(), out decimal originalQuantity)) ? 0 : originalQuantity,
                    TotalQuantity = (!StringUtils.TryGetDecimal(dt.Rows[i]["TotalQuantity"].ToString(), out decimal totalQuantity)) ? 0 : totalQuantity,
                };

                // If the same OriginBodyGuid appears twice, the first row is kept and later ones
                // are skipped rather than throwing on a duplicate key.
                if ( !quantities.ContainsKey(qt.OriginBodyGuid) )
                    quantities.Add(qt.OriginBodyGuid, qt);
            }

            return quantities;
        }

        /// <summary>
        /// Shorthand for a single relation type, in either direction. Unknown means no type filter.
        /// </summary>
        public List<DocumentReferenceBE> GetAllForDocument(Guid originDocumentGuid, DocumentRelationType relationType)
        {
            return GetAllForDocument(originDocumentGuid, new List<DocumentRelationType> { relationType }, DocumentRelationDirection.DocumentRelationAnyDiretion);
        }

        /// <summary>
        /// Shorthand for a list of relation types, in either direction.
        /// </summary>
        public List<DocumentReferenceBE> GetAllForDocument(Guid originDocumentGuid, List<DocumentRelationType> relationTypes)
        {
            return GetAllForDocument(originDocumentGuid, relationTypes, DocumentRelationDirection.DocumentRelationAnyDiretion);
        }

        /// <summary>
        /// Returns links where the given body line is either the origin line or the destination
        /// line, optionally limited to one relation type. The column list matches GetAllForDocument
        /// so the rows can share its mapping.
        /// </summary>
        public List<DocumentReferenceBE> GetAllForDetail(Guid originDetailGuid, DocumentRelationType relationType)
        {
            DbParameter[] parameters = new DbParameter[2];
            string sqlGetList = @"
                        Select documentsreferences.OriginDocumentGuid,
                               documentsreferences.OriginBodyGuid,
                               documentsreferences.Quantity,
                               documentsreferences.DestinationDocumentGuid,
                               documentsreferences.DestinationBodyGuid,
                               documentsreferences.RelationType,
                               documentsreferences.Tag,
                               Origin.DocumentTypeId AS OriginDocumentTypeId,
                               Origin.SerieId AS OriginSerieId,
                               Origin.Number AS OriginNumber,
                               Origin.DocReference AS DocReference,
							   Origin.CreationDate as OriginCreationDate,
                               Origin.ExtraDocReference as ExtraDocReference,
                               OriginBody.TaxPointDate AS OriginBodyTaxPointDate,
                               Destination.DocumentTypeId AS DestinationDocumentTypeId,
                               Destination.SerieId AS DestinationSerieId,
                               Destination.Number AS DestinationNumber,
                               0 as Suspended
                        From (documentsreferences 
                                LEFT JOIN DocumentsHeaders AS Origin ON documentsreferences.OriginDocumentGuid = Origin.Guid
                                LEFT JOIN DocumentsBodys AS OriginBody ON documentsreferences.OriginBodyGuid = OriginBody.Guid)
                             INNER JOIN DocumentsHeaders AS Destination ON documentsreferences.DestinationDocumentGuid = Destination.Guid
                        Where (documentsreferences.OriginBodyGuid = @p_originBodyGuid OR documentsreferences.DestinationBodyGuid = @p_originBodyGuid)
                                <<RELATIONTYPE>>;";

            string strRelation = " and documentsreferences.RelationType = @p_relationType ";
            // <<RELATIONTYPE>> becomes the extra condition, or nothing when the type is Unknown,
            // so Unknown returns links of every type.
            sqlGetList = sqlGetList.Replace("<<RELATIONTYPE>>", (relationType == DocumentRelationType.Unknown) ? "" : strRelation);

            parameters[0] = _currentDb.CreateParameter("@p_originBodyGuid", originDetailGuid.ToString());
            // The relation-type parameter is created in both cases, even though the text only
            // refers to it when the placeholder was filled.
            parameters[1] = _currentDb.CreateParameter("@p_relationType", (int)relationType);

            DataTable dt = _currentDb.GetDataTable(sqlGetList, parameters);

            // Same mapping as the document queries, including the service- and production-order
            // lookups.
            return GetAllForDocument(dt);
        }

        /// <summary>
        /// Devuelve los documentos que tienen una referencia cruzada con el documento de entrada.
        /// Como todas las referencias cruzadas se guardan desde arriba hacia abajo(se pueden guardar las inversas pero se buscan como las directas) 
        /// </summary>
        public List<DocumentReferenceBE> GetAllForDocument(Guid originDocumentGuid)
        {
            // Unknown turns off the type filter, so all links in either direction are returned.
            return GetAllForDocument(originDocumentGuid, DocumentRelationType.Unknown);
        }

        /// <summary>
        /// Maps each row to a DocumentReferenceBE, in table order. A null table gives an empty
        /// list. Any exception during mapping is logged and rethrown, so callers get either the
        /// whole list or the exception.
        /// </summary>
        internal List<DocumentReferenceBE> GetAllForDocument(DataTable dt)
        {
            List<DocumentReferenceBE> entityList = new List<DocumentReferenceBE>();

            try
            {
                // Esta lista  solo contiene los documentos nuevos de NavisionIntegration, para no tener que llamar al API de SO 
                // cada vez por cada referencia.
                Dictionary<Guid, DocumentIdentifier> serviceOrdersReferenced = new Dictionary<Guid, DocumentIdentifier>();

                // auxBe is reassigned on each pass, so every row gets its own object.
                DocumentReferenceBE auxBe = null;
                if (dt != null)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        auxBe = new DocumentReferenceBE();
                        auxBe.OriginDocumentGuid = new System.Guid(dt.Rows[i]["OriginDocumentGuid"].ToString());
                        auxBe.OriginBodyGuid = new System.Guid(dt.Rows[i]["OriginBodyGuid"].ToString());
                        // Quantity falls back to 0 when TryGetDecimal fails. The Guid columns and
                        // RelationType have no fallback and throw on values they cannot read.
                        auxBe.Quantity = (!StringUtils.TryGetDecimal(dt.Rows[i]["Quantity"].ToString(), out decimal quantity)) ? 0 : quantity;
                        auxBe.DestinationDocumentGuid = new System.Guid(dt.Rows[i]["DestinationDocumentGuid"].ToString());
                        auxBe.DestinationBodyGuid = new System.Guid(dt.Rows[i]["DestinationBodyGuid"].ToString());
                        // The stored integer is read through its text and Convert.ToInt32, then
                        // cast to the enum, even if it is not one of the enum's named values.
                        auxBe.RelationType = (DocumentRelationType)System.Convert.ToInt32(dt.Rows[i]["RelationType"].ToString());

                        // Tag is set only when IsNullOrNotExists returns false. Otherwise the
                        // property keeps whatever value DocumentReferenceBE starts with.
                        if (!dt.Rows[i].IsNullOrNotExists("Tag"))
                            auxBe.Tag = dt.Rows[i]["Tag"].ToString();

                        // For ServiceOrder and ProductionOrder links, the origin identifier comes
                        // from the matching provider, or from the dictionary when an earlier row
                        // in this call had the same origin. The joined Origin columns are not read
                        // for these links.
                        if (auxBe.RelationType == DocumentRelationType.ServiceOrder)
                        {
                            // A hit reuses the stored identifier, which may be null if the earlier
                            // row had none.
                            if (serviceOrdersReferenced.ContainsKey(auxBe.OriginDocumentGuid))
                            {
                                // Si el documento de SO ya lo tenemos leido, lo reusamos para no llamar al API.
                                auxBe.OriginDocIdentifier = serviceOrdersReferenced[auxBe.OriginDocumentGuid];
                            }
                            else
                            {
                                // Si el documento de SO está en BD de NavisionIntegration, lo cargamos y lo guardamos en la lista para no tener que llamar al API.
                                ServiceOrderProvider soProvider = new ServiceOrderProvider( _currentDb );
                                // A new provider is created on the same database for each origin
                                // not yet seen in this call.
                                auxBe.OriginDocIdentifier = soProvider.GetDocIdentifier(auxBe.OriginDocumentGuid);
                            }

                        }
                        else if (auxBe.RelationType == DocumentRelationType.ProductionOrder)
                        {
                            // The dictionary is shared across relation types. A hit can therefore
                            // return an identifier that came from an earlier row of any type with
                            // the same origin Guid.
                            if (serviceOrdersReferenced.ContainsKey(auxBe.OriginDocumentGuid))
                            {
                                // Si el documento de PO ya lo tenemos leido, lo reusamos para no llamar al API.
                                auxBe.OriginDocIdentifier = serviceOrdersReferenced[auxBe.OriginDocumentGuid];
                            }
                            else
                            {
                                // Si el documento de PO está en BD de NavisionIntegration, lo cargamos y lo guardamos en la lista para no tener que llamar al API.
                                ProductionOrderProvider poProvider = new ProductionOrderProvider(_currentDb);
                                // Same pattern as for service orders, using
                                // ProductionOrderProvider.
                                auxBe.OriginDocIdentifier = poProvider.GetDocIdentifier(auxBe.OriginDocumentGuid);
                            }

                        }
                        else if (!(dt.Rows[i]["OriginDocumentTypeId"] is DBNull))
                        {
                            // Rows of any other type get their identifier from the joined Origin
                            // header. When the LEFT JOIN found no header, OriginDocumentTypeId is
                            // NULL and OriginDocIdentifier is not assigned here.
                            auxBe.OriginDocIdentifier = new DocumentIdentifier();
                            auxBe.OriginDocIdentifier.Type = System.Convert.ToInt32(dt.Rows[i]["OriginDocumentTypeId"].ToString());
                            auxBe.OriginDocIdentifier.Series = System.Convert.ToInt32(dt.Rows[i]["OriginSerieId"].ToString());
                            auxBe.OriginDocIdentifier.Number = System.Convert.ToInt32(dt.Rows[i]["OriginNumber"].ToString());
                            // Type, series and number go through Convert.ToInt32 on their text,
                            // and the creation date through Convert.ToDateTime on its text, so all
                            // of them follow the current culture's formats.
                            auxBe.OriginDocIdentifier.CreationDate = System.Convert.ToDateTime(dt.Rows[i]["OriginCreationDate"].ToString());
                            
                            // TaxPointDate comes from the origin body line. It is set only when
                            // that line was found and its date is not NULL.
                            if ( !(dt.Rows[i]["OriginBodyTaxPointDate"] is DBNull) )
                                auxBe.OriginDocIdentifier.TaxPointDate = System.Convert.ToDateTime(dt.Rows[i]["OriginBodyTaxPointDate"].ToString());

                            // DocReference is loaded into
                            // ExternalDocumentPrimaryKey.ConcatenatedString, and the struct's
                            // Expression becomes the external identifier.
                            CommonStructures.ExternalDocumentPrimaryKey externalPK = default(CommonStructures.ExternalDocumentPrimaryKey);
                            externalPK.ConcatenatedString = dt.Rows[i]["DocReference"].ToString();
                            auxBe.ExternalDocIdentifier = externalPK.Expression;

                            // When Expression gives null or empty, ExtraDocReference from the
                            // header is used instead.
                            if ( string.IsNullOrEmpty(auxBe.ExternalDocIdentifier) )
                                auxBe.ExternalDocIdentifier = dt.Rows[i]["ExtraDocReference"].ToString();

                        }

                        // The INNER JOIN guarantees a destination header, so the destination
                        // identifier is filled for every row.
                        auxBe.DestinationDocIdentifier = new DocumentIdentifier();
                        auxBe.DestinationDocIdentifier.Type = System.Convert.ToInt32(dt.Rows[i]["DestinationDocumentTypeId"].ToString());
                        auxBe.DestinationDocIdentifier.Series = System.Convert.ToInt32(dt.Rows[i]["DestinationSerieId"].ToString());
                        auxBe.DestinationDocIdentifier.Number = System.Convert.ToInt32(dt.Rows[i]["DestinationNumber"].ToString());
                        // Both queries that reach this method select 0 as Suspended, which
                        // Convert.ToBoolean turns into false.
                        auxBe.DestinationDocIdentifier.IsSuspended = System.Convert.ToBoolean(dt.Rows[i]["Suspended"]);

                        entityList.Add(auxBe);

                        // Only the first row per origin Guid is remembered, whatever its type and
                        // even if its identifier is null. Later ServiceOrder or ProductionOrder
                        // rows with that origin reuse it.
                        if (!serviceOrdersReferenced.ContainsKey(auxBe.OriginDocumentGuid))
                            serviceOrdersReferenced.Add(auxBe.OriginDocumentGuid, auxBe.OriginDocIdentifier);

                    }
                }
            }
            catch (Exception e)
            {
                // The failure is logged here and then rethrown to the caller.
                RalnoRa.Utils.Log.Write(e);
                throw e;
            }

            return entityList;
        }

        /// <summary>
        /// Listing every link is not offered.
        /// </summary>
        public List<DocumentReferenceBE> GetAll()
        {
            throw new NotSupportedException();
        }


        /// <summary>
        /// Con este metodo se borrará una relacion cruzada
        /// Ponemos como clave OriginDocumentGuid, OriginBodyGuid 
        /// </summary>
        /// <returns>True si todo ha ido bien</returns>
        public bool Delete(DocumentReferenceBE doc)
        {
            DbParameter[] parameters = new DbParameter[5];

            // The link is matched by its four Guids alone. Relation type, quantity and tag play no
            // part in which rows are removed.
            string sqlDelete = @"
                    delete from DocumentsReferences
                    where  
                        OriginDocumentGuid = @p_originDocumentGuid and
                        OriginBodyGuid = @p_originBodyGuid and
                        DestinationDocumentGuid = @p_destinationDocumentGuid and 
                        DestinationBodyGuid = @p_destinationBodyGuid";

            try
            {
                parameters[0] = _currentDb.CreateParameter("@p_originDocumentGuid", doc.OriginDocumentGuid.ToString());
                parameters[1] = _currentDb.CreateParameter("@p_originBodyGuid", doc.OriginBodyGuid.ToString());
                parameters[2] = _currentDb.CreateParameter("@p_destinationDocumentGuid", doc.DestinationDocumentGuid.ToString());
                parameters[3] = _currentDb.CreateParameter("@p_destinationBodyGuid", doc.DestinationBodyGuid.ToString());
                parameters[4] = _currentDb.CreateParameter("@p_relationType", (int)doc.RelationType);

                // Returns true whenever ExecuteCommand does not throw, including when no row
                // matched.
                _currentDb.ExecuteCommand(sqlDelete, parameters);
            }
            catch (Exception e)
            {
                RalnoRa.Utils.Log.Write(e);
                throw e;
            }

            return true;
        }

        /// <summary>
        /// Removes every link in which the document is either origin or destination, whatever its
        /// type.
        /// </summary>
        public int DeleteAllForDocument(Guid DocumentGuid)
        {
            return DeleteAllForDocument(DocumentGuid, DocumentRelationType.Unknown);
        }

        /// <summary>
        /// Removes links on both sides. Unknown removes links of every type.
        /// </summary>
        public int DeleteAllForDocument(Guid DocumentGuid, DocumentRelationType RelationType)
        {
            return DeleteAllForDocument(DocumentGuid, RelationType, true, true);
        }

        /// <summary>
        /// Borra todas las relaciones de un documento sin limitar a las de un tipo en concreto.
        /// Permite borrar solo las que son de origen, las que son de destino, o todas sin tener en cuenta cual es el origen o el destino
        /// </summary>
        /// <param name="DocumentGuid"></param>
        /// <param name="WhereIsOrigin"></param>
        /// <param name="WhereIsDestination"></param>
        /// <returns> El número de filas afectadas, normalmente las que se han borrado.</returns>
        public int DeleteAllForDocument(Guid DocumentGuid, DocumentRelationType RelationType, bool WhereIsOrigin, bool WhereIsDestination)
        {
            string where = null;
            // Chooses which side the document must be on. Because both operands are plain bools, &
            // gives the same result as && here.
            if (WhereIsOrigin & WhereIsDestination)
            {
                where = "(OriginDocumentGuid = @p_documentGuid OR DestinationDocumentGuid = @p_documentGuid)";
            }
            else if (WhereIsOrigin)
            {
                where = "OriginDocumentGuid = @p_documentGuid";
            }
            else if (WhereIsDestination)
            {
                where = "DestinationDocumentGuid = @p_documentGuid";
            }
            else
            {
                // If neither side is chosen, a SystemException with a message from
                // Language.Translate is thrown before any SQL runs.
                throw new SystemException(Language.Translate(41480));
            }

            DbParameter[] parameters = new DbParameter[2];

            // Example: with origin only and a specific type, the text becomes "Delete from
            // DocumentsReferences where OriginDocumentGuid = @p_documentGuid and RelationType =
            // @p_relationType".
            string sqlDelete = "Delete from DocumentsReferences where " + where;
            
            // Unknown adds no type condition.
            if ( RelationType != DocumentRelationType.Unknown)
                sqlDelete += " and RelationType = @p_relationType";

            try
            {
                parameters[0] = _currentDb.CreateParameter("@p_documentGuid", DocumentGuid.ToString());
                // The relation-type parameter is created even when the text has no type condition.
                parameters[1] = _currentDb.CreateParameter("@p_relationType", (int)RelationType);

                // Returns the count that ExecuteCommand reports.
                return _currentDb.ExecuteCommand(sqlDelete, parameters);
            }
            catch (Exception e)
            {
                RalnoRa.Utils.Log.Write(e);
                throw e;
            }
        }

        /// <summary>
        /// Inserta o actualiza una relacion cruzada
        /// </summary>
        /// <returns>True si todo ha ido bien</returns>
        public bool Save(DocumentReferenceBE Entity, bool isNew)
        {
            try
            {
                // isNew alone decides between INSERT and UPDATE, so the caller must already know
                // whether the link exists.
                if (isNew)
                    Insert(Entity);
                else
                    Update(Entity);
            }
            catch (Exception e)
            {
                // Insert and Update rethrow without logging, so their failures are logged here.
                RalnoRa.Utils.Log.Write(e);
                throw e;
            }

            // True is returned whenever no exception occurred, even if an UPDATE matched no row.
            return true;
        }

        /// <summary>
        /// Writes one new link, filling all seven columns from the entity.
        /// </summary>
        private void Insert(DocumentReferenceBE doc)
        {
            DbParameter[] parameters = new DbParameter[7];

            string sqlInsert = @"insert into DocumentsReferences
                  (
                    OriginDocumentGuid, OriginBodyGuid, Quantity, DestinationDocumentGuid, DestinationBodyGuid, RelationType, Tag
                  )
                  values
                  (
                    @p_originDocumentGuid, @p_originBodyGuid, @p_quantity, @p_destinationDocumentGuid, @p_destinationBodyGuid, @p_relationType, @p_tag
                  )";

            try
            {
                parameters[0] = _currentDb.CreateParameter("@p_originDocumentGuid", doc.OriginDocumentGuid.ToString());
                parameters[1] = _currentDb.CreateParameter("@p_originBodyGuid", doc.OriginBodyGuid.ToString());
                parameters[2] = _currentDb.CreateParameter("@p_quantity", doc.Quantity);
                parameters[3] = _currentDb.CreateParameter("@p_destinationDocumentGuid", doc.DestinationDocumentGuid.ToString());
                parameters[4] = _currentDb.CreateParameter("@p_destinationBodyGuid", doc.DestinationBodyGuid.ToString());
                parameters[5] = _currentDb.CreateParameter("@p_relationType", (int)doc.RelationType);
                // Tag is passed exactly as the entity holds it.
                parameters[6] = _currentDb.CreateParameter("@p_tag", doc.Tag);

                // Runs as a single statement. Nothing here checks for an existing row with the
                // same Guids.
                _currentDb.ExecuteCommand(sqlInsert, parameters);
            }
            catch (Exception e)
            {
                // Rethrows to Save, which logs the failure.
                throw e;
            }
        }

        private void Update(DocumentReferenceBE doc)
        {
            // The two destination parameters feed both the SET and the WHERE, so the destination
            // Guids written are the same ones matched and never change through this method.
            DbParameter[] parameters = new DbParameter[7];

            // The link is matched by all four Guids, so only its quantity, relation type and tag
            // are rewritten; other links leaving the same origin line keep theirs.
            string sqlUpdate = @"
                    update DocumentsReferences
                    set
                        Quantity = @p_quantity,
                        DestinationDocumentGuid = @p_destinationDocumentGuid,
                        DestinationBodyGuid = @p_destinationBodyGuid,
                        RelationType = @p_relationType,
                        Tag = @p_tag
                    where  
                        OriginDocumentGuid = @p_originDocumentGuid and
                        OriginBodyGuid = @p_originBodyGuid and
                        DestinationDocumentGuid = @p_destinationDocumentGuid and
                        DestinationBodyGuid = @p_destinationBodyGuid;";

            try
            {
                parameters[0] = _currentDb.CreateParameter("@p_originDocumentGuid", doc.OriginDocumentGuid.ToString());
                parameters[1] = _currentDb.CreateParameter("@p_originBodyGuid", doc.OriginBodyGuid.ToString());
                parameters[2] = _currentDb.CreateParameter("@p_quantity", doc.Quantity);
                parameters[3] = _currentDb.CreateParameter("@p_destinationDocumentGuid", doc.DestinationDocumentGuid.ToString());
                parameters[4] = _currentDb.CreateParameter("@p_destinationBodyGuid", doc.DestinationBodyGuid.ToString());
                parameters[5] = _currentDb.CreateParameter("@p_relationType", (int)doc.RelationType);
                parameters[6] = _currentDb.CreateParameter("@p_tag", doc.Tag);

                // Runs as a single statement. A link that does not match all four Guids is left as
                // it was.
                _currentDb.ExecuteCommand(sqlUpdate, parameters);
            }
            catch (Exception e)
            {
                // Rethrows to Save, which logs the failure.
                throw e;
            }
        }

        /// <summary>
        /// Filling an existing entity is not offered.
        /// </summary>
        public void Fill(DocumentReferenceBE Entity)
        {
            throw new NotSupportedException();
        }
        #endregion IEntityProvider<DocumentReferenceBE, string> implementation


        /// <summary>
        /// Devuelve los documentos que tienen una referencia cruzada con el documento de la labor de entrada.
        /// Basicamente la labor es un documento normal de servicio, pero como aun no ha llegado a NAV se guarda en otra tabla. Por lo tanto en lo que respecta a las relaciones
        /// debemos hacer una implementación especifica.
        /// Como todas las referencias cruzadas se guardan desde arriba hacia abajo(se pueden guardar las inversas pero se buscan como las directas) 
        /// </summary>
        public List<DocumentReferenceBE> GetAllForDocumentFromServiceOrder(Guid originDocumentGuid, DocumentRelationType relationType)
        {
            DbParameter[] parameters = new DbParameter[2];

            // Origins come from serviceOrder instead of DocumentsHeaders. Both joins are INNER, so
            // links missing either side are dropped. The Guid filter and the optional type filter
            // sit in the ON clause of the origin join, which for an INNER JOIN limits rows the
            // same way a WHERE would. OriginDocumentTypeId is the constant -2 written in the
            // query.
            string sqlGetList = @"
                       SELECT 
                            documentsreferences.OriginDocumentGuid,
                            documentsreferences.OriginBodyGuid,
                            documentsreferences.Quantity,
                            documentsreferences.DestinationDocumentGuid,
                            documentsreferences.DestinationBodyGuid,
                            documentsreferences.RelationType,
                            documentsreferences.Tag,
                            - 2 AS OriginDocumentTypeId,
                            Origin.Serie AS OriginSerieId,
                            Origin.Number AS OriginNumber,
                            Origin.CreationDate AS OriginCreationDate,
                            Destination.DocumentTypeId AS DestinationDocumentTypeId,
                            Destination.SerieId AS DestinationSerieId,
                            Destination.Number AS DestinationNumber,
                            Destination.CreationDate AS destinationCreationDate
                        FROM
                            documentsreferences
                                INNER JOIN
                            serviceOrder AS Origin ON documentsreferences.OriginDocumentGuid = Origin.Guid
                                AND origin.guid = @p_originDocumentGuid
                                <<RELATIONTYPE>>
                                INNER JOIN
                            DocumentsHeaders AS Destination ON documentsreferences.DestinationDocumentGuid = Destination.Guid;";

            string strRelation = " and documentsreferences.RelationType = @p_relationType ";
            // Unknown removes the placeholder, so links of every type are returned.
            sqlGetList = sqlGetList.Replace("<<RELATIONTYPE>>", (relationType == DocumentRelationType.Unknown) ? "" : strRelation);

            try
            {
                List<DocumentReferenceBE> entityList = new List<DocumentReferenceBE>();

                DocumentReferenceBE auxBe = null;

                parameters[0] = _currentDb.CreateParameter("@p_originDocumentGuid", originDocumentGuid.ToString());
                // The relation-type parameter is created in both cases, as in GetAllForDetail.
                parameters[1] = _currentDb.CreateParameter("@p_relationType", (int)relationType);

                DataTable dt = _currentDb.GetDataTable(sqlGetList, parameters);

                // The mapping is inline here. There are no provider calls and no cache,
                // OriginDocIdentifier is always built from the serviceOrder columns, and
                // IsSuspended is not set.
                if (dt != null)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        auxBe = new DocumentReferenceBE();
                        auxBe.OriginDocumentGuid = new System.Guid(dt.Rows[i]["OriginDocumentGuid"].ToString());
                        auxBe.OriginBodyGuid = new System.Guid(dt.Rows[i]["OriginBodyGuid"].ToString());
                        auxBe.Quantity = (!StringUtils.TryGetDecimal(dt.Rows[i]["Quantity"].ToString(), out decimal quantity)) ? 0 : quantity;
                        auxBe.DestinationDocumentGuid = new System.Guid(dt.Rows[i]["DestinationDocumentGuid"].ToString());
                        auxBe.DestinationBodyGuid = new System.Guid(dt.Rows[i]["DestinationBodyGuid"].ToString());
                        auxBe.RelationType = (DocumentRelationType)System.Convert.ToInt32(dt.Rows[i]["RelationType"].ToString());

                        auxBe.OriginDocIdentifier = new DocumentIdentifier();
                        // Every row from this query carries the same type value, -2.
                        auxBe.OriginDocIdentifier.Type = System.Convert.ToInt32(dt.Rows[i]["OriginDocumentTypeId"].ToString());
                        auxBe.OriginDocIdentifier.Series = System.Convert.ToInt32(dt.Rows[i]["OriginSerieId"].ToString());
                        auxBe.OriginDocIdentifier.Number = System.Convert.ToInt32(dt.Rows[i]["OriginNumber"].ToString());
                        auxBe.OriginDocIdentifier.CreationDate = System.Convert.ToDateTime(dt.Rows[i]["OriginCreationDate"].ToString());

                        // The destination identifier comes from the joined DocumentsHeaders row.
                        auxBe.DestinationDocIdentifier = new DocumentIdentifier();
                        auxBe.DestinationDocIdentifier.Type = System.Convert.ToInt32(dt.Rows[i]["DestinationDocumentTypeId"].ToString());
                        auxBe.DestinationDocIdentifier.Series = System.Convert.ToInt32(dt.Rows[i]["DestinationSerieId"].ToString());
                        auxBe.DestinationDocIdentifier.Number = System.Convert.ToInt32(dt.Rows[i]["DestinationNumber"].ToString());

                        // Same Tag rule as in GetAllForDocument(DataTable).
                        if (!dt.Rows[i].IsNullOrNotExists("Tag"))
                            auxBe.Tag = dt.Rows[i]["Tag"].ToString();

                        entityList.Add(auxBe);
                    }
                }

                return entityList;
            }
            catch (Exception e)
            {
                // The failure is logged and rethrown. A null table instead yields an empty list.
                RalnoRa.Utils.Log.Write(e);
                throw e;
            }
        }

        /// <summary>
        /// Devuelve las referencias cruzadas de tipo ItemContract cuyo origen es el registro de contrato de entrada.
        /// </summary>
        public List<DocumentReferenceBE> GetAllForItemContract(Guid originRecordGuid)
        {
            // The type is fixed to ItemContract. No other relation type is returned.
            DocumentRelationType presuRelationType = DocumentRelationType.ItemContract;

            DbParameter[] parameters = new DbParameter[2];
            // Origins come from ItemContractRecord. The destination join accepts a header whose
            // Guid equals either the link's destination or its origin, so one link yields a row
            // for each header matched either way.
            string sqlGetList = @"
                        Select documentsreferences.OriginDocumentGuid,
                               documentsreferences.OriginBodyGuid,
                               documentsreferences.Quantity,
                               documentsreferences.DestinationDocumentGuid,
                               documentsreferences.DestinationBodyGuid,
                               documentsreferences.RelationType,
                               documentsreferences.Tag,
							   Origin.RecordDate as OriginCreationDate,
                               Destination.DocumentTypeId AS DestinationDocumentTypeId,
                               Destination.SerieId AS DestinationSerieId,
                               Destination.Number AS DestinationNumber
                        From (documentsreferences INNER JOIN ItemContractRecord AS Origin ON documentsreferences.OriginDocumentGuid = Origin.Guid)
                             INNER JOIN DocumentsHeaders AS Destination ON documentsreferences.DestinationDocumentGuid = Destination.Guid OR documentsreferences.OriginDocumentGuid = Destination.Guid
                        Where Origin.Guid<>'00000000-0000-0000-0000-000000000000' AND (documentsreferences.OriginDocumentGuid = @p_originDocumentGuid)
                                and documentsreferences.RelationType = @p_relationType;";

            try
            {
                List<DocumentReferenceBE> entityList = new List<DocumentReferenceBE>();

                DocumentReferenceBE auxBe = null;

                // The record Guid is sent in its string form, the same as in the document queries.
                parameters[0] = _currentDb.CreateParameter("@p_originDocumentGuid", originRecordGuid.ToString());
                parameters[1] = _currentDb.CreateParameter("@p_relationType", (int)presuRelationType);

                DataTable dt = _currentDb.GetDataTable(sqlGetList, parameters);

                if (dt != null)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        auxBe = new DocumentReferenceBE();
                        auxBe.OriginDocumentGuid = new System.Guid(dt.Rows[i]["OriginDocumentGuid"].ToString());
                        auxBe.OriginBodyGuid = new System.Guid(dt.Rows[i]["OriginBodyGuid"].ToString());
                        auxBe.Quantity = (!StringUtils.TryGetDecimal(dt.Rows[i]["Quantity"].ToString(), out decimal quantity)) ? 0 : quantity;
                        auxBe.DestinationDocumentGuid = new System.Guid(dt.Rows[i]["DestinationDocumentGuid"].ToString());
                        auxBe.DestinationBodyGuid = new System.Guid(dt.Rows[i]["DestinationBodyGuid"].ToString());
                        auxBe.RelationType = (DocumentRelationType)System.Convert.ToInt32(dt.Rows[i]["RelationType"].ToString());

                        // OriginDocIdentifier is an empty DocumentIdentifier. None of the origin
                        // columns are copied into it.
                        auxBe.OriginDocIdentifier = new DocumentIdentifier();

                        // The destination identifier is filled from the joined header. IsSuspended
                        // is not set.
                        auxBe.DestinationDocIdentifier = new DocumentIdentifier();
                        auxBe.DestinationDocIdentifier.Type = System.Convert.ToInt32(dt.Rows[i]["DestinationDocumentTypeId"].ToString());
                        auxBe.DestinationDocIdentifier.Series = System.Convert.ToInt32(dt.Rows[i]["DestinationSerieId"].ToString());
                        auxBe.DestinationDocIdentifier.Number = System.Convert.ToInt32(dt.Rows[i]["DestinationNumber"].ToString());

                        if (!dt.Rows[i].IsNullOrNotExists("Tag"))
                            auxBe.Tag = dt.Rows[i]["Tag"].ToString();

                        entityList.Add(auxBe);
                    }
                }

                // Returns an empty list when the table is null or has no rows.
                return entityList;
            }
            catch (Exception e)
            {
                RalnoRa.Utils.Log.Write(e);
                throw e;
            }
        }

        /// <summary>
        /// Same as GetAllForItemContract, but selects ItemContract links whose destination is the
        /// given document.
        /// </summary>
        public List<DocumentReferenceBE> GetAllForItemContractFromDocument(Guid originDocumentdGuid)
        {
            DocumentRelationType presuRelationType = DocumentRelationType.ItemContract;

            DbParameter[] parameters = new DbParameter[2];
            // Differs from GetAllForItemContract only in filtering on DestinationDocumentGuid
            // instead of OriginDocumentGuid.
            string sqlGetList = @"
                        Select documentsreferences.OriginDocumentGuid,
                               documentsreferences.OriginBodyGuid,
                               documentsreferences.Quantity,
                               documentsreferences.DestinationDocumentGuid,
                               documentsreferences.DestinationBodyGuid,
                               documentsreferences.RelationType,
                               documentsreferences.Tag,
							   Origin.RecordDate as OriginCreationDate,
                               Destination.DocumentTypeId AS DestinationDocumentTypeId,
                               Destination.SerieId AS DestinationSerieId,
                               Destination.Number AS DestinationNumber
                        From (documentsreferences INNER JOIN ItemContractRecord AS Origin ON documentsreferences.OriginDocumentGuid = Origin.Guid)
                             INNER JOIN DocumentsHeaders AS Destination ON documentsreferences.DestinationDocumentGuid = Destination.Guid OR documentsreferences.OriginDocumentGuid = Destination.Guid
                        Where Origin.Guid<>'00000000-0000-0000-0000-000000000000' AND (documentsreferences.DestinationDocumentGuid = @p_originDocumentGuid)
                                and documentsreferences.RelationType = @p_relationType;";

            try
            {
                List<DocumentReferenceBE> entityList = new List<DocumentReferenceBE>();

                DocumentReferenceBE auxBe = null;

                parameters[0] = _currentDb.CreateParameter("@p_originDocumentGuid", originDocumentdGuid);
                parameters[1] = _currentDb.CreateParameter("@p_relationType", (int)presuRelationType);

                // Rows are mapped the same way as in GetAllForItemContract.
                DataTable dt = _currentDb.GetDataTable(sqlGetList, parameters);

                if (dt != null)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        auxBe = new DocumentReferenceBE();
                        auxBe.OriginDocumentGuid = new System.Guid(dt.Rows[i]["OriginDocumentGuid"].ToString());
                        auxBe.OriginBodyGuid = new System.Guid(dt.Rows[i]["OriginBodyGuid"].ToString());
                        auxBe.Quantity = (!StringUtils.TryGetDecimal(dt.Rows[i]["Quantity"].ToString(), out decimal quantity)) ? 0 : quantity;
                        auxBe.DestinationDocumentGuid = new System.Guid(dt.Rows[i]["DestinationDocumentGuid"].ToString());
                        auxBe.DestinationBodyGuid = new System.Guid(dt.Rows[i]["DestinationBodyGuid"].ToString());
                        auxBe.RelationType = (DocumentRelationType)System.Convert.ToInt32(dt.Rows[i]["RelationType"].ToString());

                        // Origin identifier left empty, as in GetAllForItemContract.
                        auxBe.OriginDocIdentifier = new DocumentIdentifier();

                        auxBe.DestinationDocIdentifier = new DocumentIdentifier();
                        auxBe.DestinationDocIdentifier.Type = System.Convert.ToInt32(dt.Rows[i]["DestinationDocumentTypeId"].ToString());
                        auxBe.DestinationDocIdentifier.Series = System.Convert.ToInt32(dt.Rows[i]["DestinationSerieId"].ToString());
                        auxBe.DestinationDocIdentifier.Number = System.Convert.ToInt32(dt.Rows[i]["DestinationNumber"].ToString());

                        if (!dt.Rows[i].IsNullOrNotExists("Tag"))
                            auxBe.Tag = dt.Rows[i]["Tag"].ToString();

                        entityList.Add(auxBe);
                    }
                }

                // Failures below are logged and rethrown. A null table gives an empty list.
                return entityList;
            }
            catch (Exception e)
            {
                RalnoRa.Utils.Log.Write(e);
                throw e;
            }
        }
    }
}
