/*
 * Reads document relations in both directions. GetHeaderDocumentRelationList treats the given
 * document as the source of its relations, and GetAllRelationsOf treats it as the related target.
 * Both select from DocumentsRelations through GetDataTable and map each row to a
 * DocumentsRelationsBE, returning an empty list when nothing matches. On failure the first logs
 * and rethrows, while the second logs and returns what it has built so far.
 */
using System;
using System.Data;
using MySql.Data.MySqlClient;
using System.Collections.Generic;


using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Utils;


namespace RalnoRa.Data
{
    public partial class MySqlDA
    {
        /// <summary>
        /// Vai buscar a lista de Ligações de Documentos do Header
        /// </summary>
        public List<DocumentsRelationsBE> GetHeaderDocumentRelationList(int number, int serieId, int documentTypeId)
        {
            List<DocumentsRelationsBE> documentList = new List<DocumentsRelationsBE>();

            // The header union over the regular, manual and canceled header tables is joined on
            // the relation's own Number, SerieId and DocumentTypeId. So RelatedCreationDate holds
            // the creation date of the queried document, not of the related one. Because the WHERE
            // tests DHAM columns, a relation whose document is in none of the three header tables
            // is not returned.
            String query = string.Format(@"SELECT DocumentsRelations.Id AS Id,
										       DocumentsRelations.DocumentTypeId AS DocumentTypeId,
										       DocumentsRelations.SerieId AS SerieId,
										       DocumentsRelations.Number AS Number,
										       RelatedDocumentTypeId,
										       RelatedSerieId,
										       RelatedNumber,
										       KeyId AS RelatedKeyId,
										       DHAM.CreationDate AS RelatedCreationDate
										  FROM DocumentsRelations
										       LEFT JOIN XconfigDocumentsTypes
										              ON XconfigDocumentsTypes.Id = DocumentsRelations.RelatedDocumentTypeId
										       LEFT JOIN ( 
										    SELECT Number,
										           SerieId,
										           DocumentTypeId,
										           Creationdate
										      FROM DocumentsHeaders
										    UNION ALL
										    SELECT Number,
										           SerieId,
										           DocumentTypeId,
										           Creationdate
										      FROM DocHeadersManual
										    UNION ALL
										    SELECT Number,
										           SerieId,
										           DocumentTypeId,
										           Creationdate
										      FROM DocHeadersCanceled 
										) 
										AS DHAM
										              ON DHAM.Number = DocumentsRelations.Number 
										AND
										DHAM.SerieId = DocumentsRelations.SerieId 
										AND
										DHAM.DocumentTypeId = DocumentsRelations.DocumentTypeId
										 WHERE DHAM.Number = '<<NUMBER>>' 
										       AND
										       DHAM.SerieId = '<<SERIEID>>' 
										       AND
										       DHAM.DocumentTypeId = '<<DOCUMENTTYPEID>>';");

            // The placeholders sit inside quotes in the SQL and are filled with each integer's
            // ToString text, so for number 15 the filter reads DHAM.Number = '15'.
            query = query.Replace("<<NUMBER>>", number.ToString());
            query = query.Replace("<<SERIEID>>", serieId.ToString());
            query = query.Replace("<<DOCUMENTTYPEID>>", documentTypeId.ToString());

            try
            {
                DataTable documentListTable = GetDataTable(query);
                for (int i = 0; i < documentListTable.Rows.Count; i++)
                {
                    DataRow drTemp = documentListTable.Rows[i];

                    DocumentsRelationsBE opTemp = new DocumentsRelationsBE();

                    // Id is converted without a null check. Every other column is assigned only
                    // when not NULL, so a NULL leaves that property at its default.
                    opTemp.Id = Convert.ToInt32(drTemp["Id"].ToString());

                    if (!drTemp.IsNull("DocumentTypeId")) opTemp.DocumentTypeId = Convert.ToInt32(drTemp["DocumentTypeId"].ToString());
                    if (!drTemp.IsNull("SerieId")) opTemp.SerieId = Convert.ToInt32(drTemp["SerieId"].ToString());
                    if (!drTemp.IsNull("Number")) opTemp.Number = Convert.ToInt32(drTemp["Number"].ToString());
                    if (!drTemp.IsNull("RelatedDocumentTypeId")) opTemp.RelatedDocumentTypeId = Convert.ToInt32(drTemp["RelatedDocumentTypeId"].ToString());
                    if (!drTemp.IsNull("RelatedSerieId")) opTemp.RelatedSerieId = Convert.ToInt32(drTemp["RelatedSerieId"].ToString());
                    if (!drTemp.IsNull("RelatedNumber")) opTemp.RelatedNumber = Convert.ToInt32(drTemp["RelatedNumber"].ToString());
                    if (!drTemp.IsNull("RelatedKeyId")) opTemp.RelatedKeyId = drTemp["RelatedKeyId"].ToString();
                    // The date is turned into text and parsed back with Convert.ToDateTime, which
                    // uses the current culture.
                    if (!drTemp.IsNull("RelatedCreationDate")) opTemp.RelatedCreationDate = Convert.ToDateTime(drTemp["RelatedCreationDate"].ToString());

                    documentList.Add(opTemp);
                }

                return documentList;
            }
            catch(Exception e)
            {
                // The exception is logged and thrown again, so a caller never receives a partial
                // list from this method.
                Log.Write(e);
                throw e;
            }
        }

        /// <summary>
        /// Obtem todas as relações de documentos de um documento do ticket(body)
        /// </summary>
        public List<DocumentsRelationsBE> GetAllRelationsOf(int documentTypeId, int serieId, int number)
        {
            List<DocumentsRelationsBE> relations = new List<DocumentsRelationsBE>();

            MySqlParameter[] dbPars = new MySqlParameter[3];
            // Matches rows where the given document is on the Related side. Each result's
            // DocumentTypeId, SerieId and Number therefore identify a document that points to it.
            String query = @"
				select 
					id,DocumentTypeId, SerieId, Number, RelatedDocumentTypeId, RelatedSerieId, RelatedNumber
					from DocumentsRelations
					where
						(RelatedDocumentTypeId = @p_documentTypeId and RelatedSerieId = @p_serieId and RelatedNumber = @p_number);";

            dbPars[0] = new MySqlParameter("@p_documentTypeId", documentTypeId);
            dbPars[1] = new MySqlParameter("@p_serieId", serieId);
            dbPars[2] = new MySqlParameter("@p_number", number);

            try
            {
                DataTable dtRelations = GetDataTable(query, dbPars);

                // A null table is treated as no rows, and the empty list is returned.
                if (dtRelations != null)
                {
                    for (int i = 0; i < dtRelations.Rows.Count; i++)
                    {
                        DocumentsRelationsBE irBe = new DocumentsRelationsBE();

                        // No column is checked for NULL here. A NULL becomes an empty string,
                        // Convert.ToInt32 throws, and the catch below lets the method return the
                        // rows added before it.
                        irBe.Id = Convert.ToInt32(dtRelations.Rows[i]["Id"].ToString());
                        irBe.DocumentTypeId = Convert.ToInt32(dtRelations.Rows[i]["DocumentTypeId"].ToString());
                        irBe.SerieId = Convert.ToInt32(dtRelations.Rows[i]["SerieId"].ToString());
                        irBe.Number = Convert.ToInt32(dtRelations.Rows[i]["Number"].ToString());
                        irBe.RelatedDocumentTypeId = Convert.ToInt32(dtRelations.Rows[i]["RelatedDocumentTypeId"].ToString());
                        irBe.RelatedSerieId = Convert.ToInt32(dtRelations.Rows[i]["RelatedSerieId"].ToString());
                        irBe.RelatedNumber = Convert.ToInt32(dtRelations.Rows[i]["RelatedNumber"].ToString());
                        relations.Add(irBe);
                    }
                }
            }
            catch (Exception e)
            {
                // The error is only logged and execution reaches the return, so a failure yields
                // an empty or partial list rather than an exception.
                Log.Write(e);
            }

            return relations;
        }
    }
}
