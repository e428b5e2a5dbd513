/*
 * Reads, inserts, updates and deletes rows of the DocumentsReferences table. Each row links an
 * origin document line (a document Guid plus a body Guid) to a destination document line, with a
 * quantity and a relation type. Every operation runs parameterized SQL through the DbUniversal
 * kept in _currentDb. The two read methods build a DocumentReferenceBE per result row, taking
 * type, series and number from the joined DocumentsHeaders rows. For service and production
 * orders, GetAllForDocument asks those order providers for the origin identifier instead. Save
 * routes to Insert or Update, and Get, GetAll and Fill throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Utils;
using System.Data;
using System.Data.Common;

namespace RalnoRa.Data
{
    /// <summary>
    /// Implements the entity provider contract for document links; only the list, delete and save
    /// members do any work.
    /// </summary>
    public class DocumentReferenceProvider : IEntityProvider<DocumentReferenceBE>
    {
        /// <summary>
        /// Set once by a constructor and used for every query and command here; GetAllForDocument
        /// also passes it to the order providers, so their lookups go through the same instance.
        /// </summary>
        DbUniversal _currentDb;

        public DocumentReferenceProvider()
        {
            // Without an explicit context the provider binds to whatever Db.CurrentDatabase is at
            // construction time.
            this._currentDb = Db.CurrentDatabase;
        }

        public DocumentReferenceProvider(DbUniversal context)
        {
            // Lets a caller supply its own context instead of the global current database.
            this._currentDb = context;
        }

        /// <summary>
        /// Nota: Não será usado
        /// </summary>
        public DocumentReferenceBE Get(string KeyId)
        {
            // Links are only read as lists per document, never by a single key.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns every link where the given document is either the origin or the destination,
        /// optionally narrowed to one relation type, with Unknown meaning all types. Origin headers
        /// are LEFT joined, so links whose origin has no DocumentsHeaders row still come back. The
        /// INNER join on the destination drops links whose destination header is missing.
        /// </summary>
        public List<DocumentReferenceBE> GetAllForDocument(Guid originDocumentGuid, DocumentRelationType relationType)
        {
            DbParameter[] spParams = new DbParameter[2];

            String SQL = @"
                        Select documentsreferences.OriginDocumentGuid,
                               documentsreferences.OriginBodyGuid,
                               documentsreferences.Quantity,
                               documentsreferences.DestinationDocumentGuid,
                               documentsreferences.DestinationBodyGuid,
                               documentsreferences.RelationType,
                               Origin.DocumentTypeId AS OriginDocumentTypeId,
                               Origin.SerieId AS OriginSerieId,
                               Origin.Number AS OriginNumber,
                               Origin.DocReference AS DocReference,
							   Origin.CreationDate as OriginCreationDate,
                               Destination.DocumentTypeId AS DestinationDocumentTypeId,
                               Destination.SerieId AS DestinationSerieId,
                               Destination.Number AS DestinationNumber
                        From (documentsreferences LEFT JOIN DocumentsHeaders AS Origin ON documentsreferences.OriginDocumentGuid = Origin.Guid)
                             INNER JOIN DocumentsHeaders AS Destination ON documentsreferences.DestinationDocumentGuid = Destination.Guid
                        Where (documentsreferences.OriginDocumentGuid = @p_originDocumentGuid OR documentsreferences.DestinationDocumentGuid = @p_originDocumentGuid)
                                <<RELATIONTYPE>>;";           
            String PartialSQL = @" and documentsreferences.RelationType = @p_relationType ";
            
            // With Unknown the placeholder becomes an empty string and every relation type
            // matches; the relation parameter below is created either way.
            SQL = SQL.Replace("<<RELATIONTYPE>>", relationType != DocumentRelationType.Unknown ? PartialSQL : "");

            //Pode acontecer um artigo estar consolidado em vários documentos 
            //porém embora retorne docs diferentes pode ser um mesmo doc por isso verificamos se é assim
            //para não repetir muitas vezes o tipo, serie e numero do documento para o mesmo doc
            Dictionary<Guid, DocumentIdentifier> AlreadySearchedIdenz = new Dictionary<Guid, DocumentIdentifier>();


            try
            {
                List<DocumentReferenceBE> Lst = new List<DocumentReferenceBE>();
                DocumentReferenceBE Doc = null;

                // Guids are bound as their string form, and the same parameter is compared against
                // both the origin and the destination column.
                spParams[0] = _currentDb.CreateParameter("@p_originDocumentGuid", originDocumentGuid.ToString());
                spParams[1] = _currentDb.CreateParameter("@p_relationType", (int)relationType);

                DataTable Dt = _currentDb.GetDataTable(SQL, spParams);

                decimal qty = 0;
                // A null table yields an empty list rather than an error.
                if (Dt != null)
                {

                    for (int i = 0; i < Dt.Rows.Count; i++)
                    {
                        Doc = new DocumentReferenceBE();

                        // A column value that does not parse as a Guid makes the constructor
                        // throw, which ends the whole call through the catch below.
                        Doc.OriginDocumentGuid = new Guid(Dt.Rows[i]["OriginDocumentGuid"].ToString());
                        Doc.OriginBodyGuid = new Guid(Dt.Rows[i]["OriginBodyGuid"].ToString());
                        // An unparseable quantity becomes 0 instead of failing the row.
                        if (!StringUtils.TryGetDecimal(Dt.Rows[i]["Quantity"].ToString(), out qty))
                        {
                            qty = 0;
                        }
                        Doc.Quantity = qty;
                        
                        Doc.DestinationDocumentGuid = new Guid(Dt.Rows[i]["DestinationDocumentGuid"].ToString());
                        Doc.DestinationBodyGuid = new Guid(Dt.Rows[i]["DestinationBodyGuid"].ToString());
                        // The stored integer is cast straight to the enum, so a value with no
                        // named member is still accepted.
                        Doc.RelationType = (DocumentRelationType)Convert.ToInt32(Dt.Rows[i]["RelationType"].ToString());

                        // For order relations the origin identifier comes from the matching order
                        // provider rather than the header join. The dictionary caches it per
                        // origin Guid. For example, three rows sharing one service order origin
                        // cause one provider call on the first row and two cache hits afterwards.
                        if (Doc.RelationType == DocumentRelationType.ServiceOrder)
                        {
                            
                            if (AlreadySearchedIdenz.ContainsKey(Doc.OriginDocumentGuid))
                            {
                                Doc.OriginDocIdentifier = AlreadySearchedIdenz[Doc.OriginDocumentGuid];
                            }
                            else
                            {
                                // A new provider is built on each cache miss and shares this
                                // instance's context.
                                ServiceOrderProvider Prov = new ServiceOrderProvider(this._currentDb);
                                Doc.OriginDocIdentifier = Prov.GetDocIdentifier(Doc.OriginDocumentGuid);
                            }
                            
                        }
                        else if (Doc.RelationType == DocumentRelationType.ProductionOrder)
                        {

                            if (AlreadySearchedIdenz.ContainsKey(Doc.OriginDocumentGuid))
                            {
                                Doc.OriginDocIdentifier = AlreadySearchedIdenz[Doc.OriginDocumentGuid];
                            }
                            else
                            {
                                ProductionOrderProvider Prov = new ProductionOrderProvider(this._currentDb);
                                Doc.OriginDocIdentifier = Prov.GetDocIdentifier(Doc.OriginDocumentGuid);
                            }
                        }
                        else if(!(Dt.Rows[i]["OriginDocumentTypeId"] is System.DBNull)) //as vezes existem origens que nao vem da tabela Documents Header (ex: MTP)
                        {
                            // The origin identifier is built from the LEFT joined header columns;
                            // when OriginDocumentTypeId is DBNull, neither OriginDocIdentifier nor
                            // ExternalDocIdentifier is assigned for the row.
                            Doc.OriginDocIdentifier = new DocumentIdentifier();
                            Doc.OriginDocIdentifier.Type = Convert.ToInt32(Dt.Rows[i]["OriginDocumentTypeId"].ToString());
                            Doc.OriginDocIdentifier.Series = Convert.ToInt32(Dt.Rows[i]["OriginSerieId"].ToString());
                            Doc.OriginDocIdentifier.Number = Convert.ToInt32(Dt.Rows[i]["OriginNumber"].ToString());
                            Doc.OriginDocIdentifier.CreationDate = Convert.ToDateTime(Dt.Rows[i]["OriginCreationDate"].ToString());

                            // DocReference is loaded into the key through ConcatenatedString and
                            // read back as Expression, which becomes the row's external
                            // identifier.
                            CommonStructures.ExternalDocumentPrimaryKey externalKey = new CommonStructures.ExternalDocumentPrimaryKey();
                            externalKey.ConcatenatedString = Dt.Rows[i]["DocReference"].ToString();
                            Doc.ExternalDocIdentifier = externalKey.Expression;
                        }

                        // Destination fields are always read, since the INNER join guarantees a
                        // header row; CreationDate is not filled for the destination.
                        Doc.DestinationDocIdentifier = new DocumentIdentifier();
                        Doc.DestinationDocIdentifier.Type = Convert.ToInt32(Dt.Rows[i]["DestinationDocumentTypeId"].ToString());
                        Doc.DestinationDocIdentifier.Series = Convert.ToInt32(Dt.Rows[i]["DestinationSerieId"].ToString());
                        Doc.DestinationDocIdentifier.Number = Convert.ToInt32(Dt.Rows[i]["DestinationNumber"].ToString());

                        Lst.Add(Doc);

                        //guarda identificador de documento para utilizar, se for necessário, no próximo loop
                        if (!AlreadySearchedIdenz.ContainsKey(Doc.OriginDocumentGuid))
                        {
                            // Only the first row per origin Guid is stored, so the cached value is
                            // whatever that first row produced, regardless of its relation type.
                            AlreadySearchedIdenz.Add(Doc.OriginDocumentGuid, Doc.OriginDocIdentifier);
                        }

                    }
                }


                return Lst;
            }
            catch (Exception ex)
            {
                // Failures are logged before being rethrown to the caller.
                Log.Write(ex);
                throw ex;
            }
        }

        public List<DocumentReferenceBE> GetAllForDocument(Guid originDocumentGuid)
        {
            // Unknown disables the relation filter, so all links of the document in either
            // direction are returned.
            return GetAllForDocument(originDocumentGuid, DocumentRelationType.Unknown);
        }

        public List<DocumentReferenceBE> GetAll()
        {
            // Listing every link in the table is not offered.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Removes the single link matched by its four Guids; quantity and relation type play no
        /// part in the match. Returns true whenever the command completes, because the affected row
        /// count is not checked, so a link that matched nothing still reports true.
        /// </summary>
        public bool Delete(DocumentReferenceBE doc)
        {
            DbParameter[] spParams = new DbParameter[5];
            string SQL = @"
                    delete from DocumentsReferences
                    where  
                        OriginDocumentGuid = @p_originDocumentGuid and
                        OriginBodyGuid = @p_originBodyGuid and
                        DestinationDocumentGuid = @p_destinationDocumentGuid and 
                        DestinationBodyGuid = @p_destinationBodyGuid";           
            

            try
            {
                spParams[0] = _currentDb.CreateParameter("@p_originDocumentGuid", doc.OriginDocumentGuid.ToString());
                spParams[1] = _currentDb.CreateParameter("@p_originBodyGuid", doc.OriginBodyGuid.ToString());
                spParams[2] = _currentDb.CreateParameter("@p_destinationDocumentGuid", doc.DestinationDocumentGuid.ToString());
                spParams[3] = _currentDb.CreateParameter("@p_destinationBodyGuid", doc.DestinationBodyGuid.ToString());
                spParams[4] = _currentDb.CreateParameter("@p_relationType", (int)doc.RelationType);

                _currentDb.ExecuteCommand(SQL, spParams);

                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Removes every link in which the document is the origin or the destination, whatever the
        /// relation type.
        /// </summary>
        public int DeleteAllForDocument(Guid DocumentGuid)
        {
            return DeleteAllForDocument(DocumentGuid, DocumentRelationType.Unknown);
        }

        /// <summary>
        /// Returns the affected row count from ExecuteCommand. With a specific type, only links of
        /// that type go. For example, a document with two ServiceOrder links and one
        /// ProductionOrder link loses 2 rows when ServiceOrder is passed.
        /// </summary>
        public int DeleteAllForDocument(Guid DocumentGuid, DocumentRelationType RelationType)
        {
            DbParameter[] spParams = new DbParameter[2];

            String SQL = "Delete from DocumentsReferences where  (OriginDocumentGuid = @p_originDocumentGuid OR DestinationDocumentGuid = @p_originDocumentGuid)";

            if (RelationType != DocumentRelationType.Unknown)
            {
                // Appended after the parenthesised OR, so the type filter applies to both
                // directions instead of binding only to the destination comparison.
                SQL += " and RelationType = @p_relationType";
            }


            try
            {
                spParams[0] = _currentDb.CreateParameter("@p_originDocumentGuid", DocumentGuid.ToString());
                // Created even for Unknown, when the SQL has no matching placeholder.
                spParams[1] = _currentDb.CreateParameter("@p_relationType", (int)RelationType);

                // The count comes straight from ExecuteCommand and is returned unchanged, so 0
                // means no link involved the document.
                int i =_currentDb.ExecuteCommand(SQL, spParams);

                return i;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// isNew picks between Insert and Update. Failures are logged only here, because Insert and
        /// Update just rethrow. The result is true on success; otherwise the call throws.
        /// </summary>
        public bool Save(DocumentReferenceBE Entity, bool isNew)
        {
            try
            {
                if (isNew)
                {
                    Insert(Entity);
                }
                else
                {
                    Update(Entity);
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }

        }

        /// <summary>
        /// Writes one link row with all six columns; this method does not check whether a row with
        /// the same Guids already exists.
        /// </summary>
        void Insert(DocumentReferenceBE doc)
        {
            DbParameter[] spParams = new DbParameter[6];
            
            String SQL = @"insert into DocumentsReferences
                  (
                    OriginDocumentGuid, OriginBodyGuid, Quantity, DestinationDocumentGuid, DestinationBodyGuid, RelationType
                  )
                  values
                  (
                    @p_originDocumentGuid, @p_originBodyGuid, @p_quantity, @p_destinationDocumentGuid, @p_destinationBodyGuid, @p_relationType
                  )";

            
            try
            {
                spParams[0] = _currentDb.CreateParameter("@p_originDocumentGuid", doc.OriginDocumentGuid.ToString());
                spParams[1] = _currentDb.CreateParameter("@p_originBodyGuid", doc.OriginBodyGuid.ToString());
                // Quantity is bound as a decimal while the Guids are bound as strings.
                spParams[2] = _currentDb.CreateParameter("@p_quantity", doc.Quantity);
                spParams[3] = _currentDb.CreateParameter("@p_destinationDocumentGuid", doc.DestinationDocumentGuid.ToString());
                spParams[4] = _currentDb.CreateParameter("@p_destinationBodyGuid", doc.DestinationBodyGuid.ToString());
                spParams[5] = _currentDb.CreateParameter("@p_relationType", (int)doc.RelationType);

                _currentDb.ExecuteCommand(SQL, spParams);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// The key Guids come from the entity itself, so a link whose Guids no longer match a
        /// stored row updates nothing. Nothing is returned, so that case looks the same as success
        /// to Save.
        /// </summary>
        void Update(DocumentReferenceBE doc)
        {
            DbParameter[] spParams = new DbParameter[6];

            // The WHERE matches the link by all four Guids, so only that link's quantity and
            // relation type are rewritten.
            String SQL = @"
                    update DocumentsReferences
                    set
                        Quantity = @p_quantity,
                        DestinationDocumentGuid = @p_destinationDocumentGuid,
                        DestinationBodyGuid = @p_destinationBodyGuid,
                        RelationType = @p_relationType
                    where  
                        OriginDocumentGuid = @p_originDocumentGuid and
                        OriginBodyGuid = @p_originBodyGuid and
                        DestinationDocumentGuid = @p_destinationDocumentGuid and
                        DestinationBodyGuid = @p_destinationBodyGuid;";

            try
            {
                spParams[0] = _currentDb.CreateParameter("@p_originDocumentGuid", doc.OriginDocumentGuid.ToString());
                spParams[1] = _currentDb.CreateParameter("@p_originBodyGuid", doc.OriginBodyGuid.ToString());
                spParams[2] = _currentDb.CreateParameter("@p_quantity", doc.Quantity);
                spParams[3] = _currentDb.CreateParameter("@p_destinationDocumentGuid", doc.DestinationDocumentGuid.ToString());
                spParams[4] = _currentDb.CreateParameter("@p_destinationBodyGuid", doc.DestinationBodyGuid.ToString());
                spParams[5] = _currentDb.CreateParameter("@p_relationType", (int)doc.RelationType);

                _currentDb.ExecuteCommand(SQL, spParams);
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        public void Fill(DocumentReferenceBE Entity)
        {
            // Filling an existing entity from storage is not offered.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns the same shape as GetAllForDocument, but both header joins are INNER and each
        /// accepts either end of the link. When only the destination end has a header, both the
        /// Origin and the Destination columns come from that one destination header. When both ends
        /// have headers, the link joins four times, once for each pairing, so it can appear in the
        /// list more than once.
        /// </summary>
        public List<DocumentReferenceBE> GetAllForDocumentFromServiceOrder(Guid originDocumentGuid, DocumentRelationType relationType)
        {
            DbParameter[] spParams = new DbParameter[2];

            String SQL = @"
                        Select documentsreferences.OriginDocumentGuid,
                               documentsreferences.OriginBodyGuid,
                               documentsreferences.Quantity,
                               documentsreferences.DestinationDocumentGuid,
                               documentsreferences.DestinationBodyGuid,
                               documentsreferences.RelationType,
                               Origin.DocumentTypeId AS OriginDocumentTypeId,
                               Origin.SerieId AS OriginSerieId,
                               Origin.Number AS OriginNumber,
                               Origin.DocReference AS DocReference,
							   Origin.CreationDate as OriginCreationDate,
                               Destination.DocumentTypeId AS DestinationDocumentTypeId,
                               Destination.SerieId AS DestinationSerieId,
                               Destination.Number AS DestinationNumber
                        From (documentsreferences INNER JOIN DocumentsHeaders AS Origin ON documentsreferences.OriginDocumentGuid = Origin.Guid OR documentsreferences.DestinationDocumentGuid = Origin.Guid)
                             INNER JOIN DocumentsHeaders AS Destination ON documentsreferences.DestinationDocumentGuid = Destination.Guid OR documentsreferences.OriginDocumentGuid = Destination.Guid
                        Where Origin.Guid<>'00000000-0000-0000-0000-000000000000' AND (documentsreferences.OriginDocumentGuid = @p_originDocumentGuid OR documentsreferences.DestinationDocumentGuid = @p_originDocumentGuid)
                                <<RELATIONTYPE>>;";
            String PartialSQL = @" and documentsreferences.RelationType = @p_relationType ";

            // Same relation filter splicing as in GetAllForDocument: Unknown leaves every type in.
            SQL = SQL.Replace("<<RELATIONTYPE>>", relationType != DocumentRelationType.Unknown ? PartialSQL : "");

            try
            {
                List<DocumentReferenceBE> Lst = new List<DocumentReferenceBE>();
                DocumentReferenceBE Doc = null;

                spParams[0] = _currentDb.CreateParameter("@p_originDocumentGuid", originDocumentGuid.ToString());
                spParams[1] = _currentDb.CreateParameter("@p_relationType", (int)relationType);

                DataTable Dt = _currentDb.GetDataTable(SQL, spParams);

                decimal qty = 0;
                // As above, a null table yields an empty list.
                if (Dt != null)
                {

                    for (int i = 0; i < Dt.Rows.Count; i++)
                    {
                        Doc = new DocumentReferenceBE();

                        Doc.OriginDocumentGuid = new Guid(Dt.Rows[i]["OriginDocumentGuid"].ToString());
                        Doc.OriginBodyGuid = new Guid(Dt.Rows[i]["OriginBodyGuid"].ToString());
                        // An unparseable quantity becomes 0 here as well.
                        if (!StringUtils.TryGetDecimal(Dt.Rows[i]["Quantity"].ToString(), out qty))
                        {
                            qty = 0;
                        }
                        Doc.Quantity = qty;
                        Doc.DestinationDocumentGuid = new Guid(Dt.Rows[i]["DestinationDocumentGuid"].ToString());
                        Doc.DestinationBodyGuid = new Guid(Dt.Rows[i]["DestinationBodyGuid"].ToString());
                        Doc.RelationType = (DocumentRelationType)Convert.ToInt32(Dt.Rows[i]["RelationType"].ToString());

                        // The origin identifier is always read from the joined header row, with no
                        // cache and no order provider. The INNER joins ensure every returned row
                        // has header values.
                        Doc.OriginDocIdentifier = new DocumentIdentifier();
                        Doc.OriginDocIdentifier.Type = Convert.ToInt32(Dt.Rows[i]["OriginDocumentTypeId"].ToString());
                        Doc.OriginDocIdentifier.Series = Convert.ToInt32(Dt.Rows[i]["OriginSerieId"].ToString());
                        Doc.OriginDocIdentifier.Number = Convert.ToInt32(Dt.Rows[i]["OriginNumber"].ToString());
                        Doc.OriginDocIdentifier.CreationDate = Convert.ToDateTime(Dt.Rows[i]["OriginCreationDate"].ToString());

                        // The external identifier is set on every row here, not only on rows with
                        // a LEFT joined origin header.
                        CommonStructures.ExternalDocumentPrimaryKey externalKey = new CommonStructures.ExternalDocumentPrimaryKey();
                        externalKey.ConcatenatedString = Dt.Rows[i]["DocReference"].ToString();
                        Doc.ExternalDocIdentifier = externalKey.Expression;

                        // Destination type, series and number are read the same way as in
                        // GetAllForDocument, again without a creation date.
                        Doc.DestinationDocIdentifier = new DocumentIdentifier();
                        Doc.DestinationDocIdentifier.Type = Convert.ToInt32(Dt.Rows[i]["DestinationDocumentTypeId"].ToString());
                        Doc.DestinationDocIdentifier.Series = Convert.ToInt32(Dt.Rows[i]["DestinationSerieId"].ToString());
                        Doc.DestinationDocIdentifier.Number = Convert.ToInt32(Dt.Rows[i]["DestinationNumber"].ToString());

                        Lst.Add(Doc);

                    }
                }


                // Each joined row becomes one entry, so repeated pairings of the same link stay in
                // the list.
                return Lst;
            }
            catch (Exception ex)
            {
                // Logged and rethrown, matching the other read method.
                Log.Write(ex);
                throw ex;
            }
        }
    }
}
