/*
 * Reads and writes three kinds of MySQL rows through parameterized SQL: receipt tax details,
 * references that link an origin document line to a destination document line, and payment bank
 * details. Each method builds an SQL string and fills a MySqlParameter array with named values. It
 * then passes both to GetDataRow, GetDataTable or ExecuteCommand, which this partial class shares
 * with its other parts. Read methods copy each column into an entity object, and write methods
 * return the integer from ExecuteCommand unchanged. Every method writes any exception to Log.Write
 * and then rethrows it, so callers still see the failure rather than a default value.
 */
using System;
using System.Collections.Generic;
using System.Data;
using RalnoRa.Entities;
using MySql.Data.MySqlClient;

using RalnoRa.Utils;
using System.Data.Common;

namespace RalnoRa.Data
{
    public partial class MySqlDA
    {
        #region ReceiptDetail

        /// <summary>
        /// Loads one tax detail by its Id. When GetDataRow gives back null, the method returns
        /// null. Otherwise it returns an entity with every selected column copied in.
        /// </summary>
        public ReceiptTaxDetailBE ReceiptTaxDetailSelect(int id)
        {
            MySqlParameter[] prms = new MySqlParameter[1];
            // Id is left out of the select list because it is already known; the entity takes it
            // from the argument instead.
            string SQL = @"select
                    IdBody, TaxId, TaxValue, CurrencyId, CurrencyRate, TotalIncome, TotalTaxes, NetAmount, DueValue, Total, TaxAmount, SecondTaxAmount, SecondTaxId, SecondTaxValue
                  from ReceiptsTaxDetails
                  Where Id = @p_Id";
            try
            {
                prms[0] = new MySqlParameter("@p_Id", id);
                DataRow row = GetDataRow(SQL, prms);
                if (row != null)
                {
                    ReceiptTaxDetailBE recTaxDetail = new ReceiptTaxDetailBE();
                    recTaxDetail.Id = id;
                    // Each column is first turned into text, then converted: integer columns go
                    // through Convert.ToInt32 and money or rate columns through
                    // StringUtils.StringToDecimal. A NULL column is not converted and gives 0
                    // instead, so a NULL SecondTaxId reads back as 0, not as an error.
                    if (!row.IsNull("IdBody")) { recTaxDetail.IdBody = Convert.ToInt32(row["IdBody"].ToString()); } else { recTaxDetail.IdBody = 0; }
                    if (!row.IsNull("TaxId")) { recTaxDetail.TaxId = Convert.ToInt32(row["TaxId"].ToString()); } else { recTaxDetail.TaxId = 0; }
                    if (!row.IsNull("TaxValue")) { recTaxDetail.TaxValue = StringUtils.StringToDecimal(row["TaxValue"].ToString()); } else { recTaxDetail.TaxValue = 0; }
                    if (!row.IsNull("CurrencyId")) { recTaxDetail.CurrencyId = Convert.ToInt32(row["CurrencyId"].ToString()); } else { recTaxDetail.CurrencyId = 0; }
                    if (!row.IsNull("CurrencyRate")) { recTaxDetail.CurrencyRate = StringUtils.StringToDecimal(row["CurrencyRate"].ToString()); } else { recTaxDetail.CurrencyRate = 0; }
                    if (!row.IsNull("TotalIncome")) { recTaxDetail.TotalIncome = StringUtils.StringToDecimal(row["TotalIncome"].ToString()); } else { recTaxDetail.TotalIncome = 0; }
                    if (!row.IsNull("TotalTaxes")) { recTaxDetail.TotalTaxes = StringUtils.StringToDecimal(row["TotalTaxes"].ToString()); } else { recTaxDetail.TotalTaxes = 0; }
                    if (!row.IsNull("NetAmount")) { recTaxDetail.NetAmount = StringUtils.StringToDecimal(row["NetAmount"].ToString()); } else { recTaxDetail.NetAmount = 0; }
                    if (!row.IsNull("DueValue")) { recTaxDetail.DueValue = StringUtils.StringToDecimal(row["DueValue"].ToString()); } else { recTaxDetail.DueValue = 0; }
                    if (!row.IsNull("Total")) { recTaxDetail.Total = StringUtils.StringToDecimal(row["Total"].ToString()); } else { recTaxDetail.Total = 0; }
                    if (!row.IsNull("TaxAmount")) { recTaxDetail.TaxAmount = StringUtils.StringToDecimal(row["TaxAmount"].ToString()); } else { recTaxDetail.TaxAmount = 0; }
                    if (!row.IsNull("SecondTaxAmount")) { recTaxDetail.SecondTaxAmount = StringUtils.StringToDecimal(row["SecondTaxAmount"].ToString()); } else { recTaxDetail.SecondTaxAmount = 0; }
                    if (!row.IsNull("SecondTaxId")) { recTaxDetail.SecondTaxId = Convert.ToInt32(row["SecondTaxId"].ToString()); } else { recTaxDetail.SecondTaxId = 0; }
                    if (!row.IsNull("SecondTaxValue")) { recTaxDetail.SecondTaxValue = StringUtils.StringToDecimal(row["SecondTaxValue"].ToString()); } else { recTaxDetail.SecondTaxValue = 0; }

                    return recTaxDetail;
                }
                else
                {
                    return null;
                }
            }
            catch (System.Exception ex)
            {
                // The exception is logged here and passed on, so a failed query reaches the caller
                // as an exception, never as a null result.
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Loads every tax detail whose IdBody equals body.Id. The result is an empty list, never
        /// null, when no row matches or GetDataTable gives back null. body is read inside the try
        /// block, so a null body is also logged before its exception is rethrown.
        /// </summary>
        public List<ReceiptTaxDetailBE> ReceiptTaxDetailSelect(ReceiptBodyBE body)
        {
            List<ReceiptTaxDetailBE> list = new List<ReceiptTaxDetailBE>();
            // Unlike the single-row overload, this query selects Id, because each returned row
            // carries its own key.
            string SQL = "select Id, IdBody, TaxId, TaxValue, CurrencyId, CurrencyRate, TotalIncome, TotalTaxes, NetAmount, DueValue, Total, TaxAmount, SecondTaxAmount, SecondTaxId, SecondTaxValue from ReceiptsTaxDetails where IdBody = @p_IdBody;";
            try
            {
                MySqlParameter[] prms = new MySqlParameter[1];
                prms[0] = new MySqlParameter("@p_IdBody", body.Id);
                DataTable dt = GetDataTable(SQL, prms);
                if (dt != null)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        DataRow row = dt.Rows[i];

                        ReceiptTaxDetailBE recTaxDetail = new ReceiptTaxDetailBE();
                        // Id is converted without a NULL check. DBNull turns into empty text, and
                        // Convert.ToInt32 would throw on it, failing the whole list.
                        recTaxDetail.Id = Convert.ToInt32( row["Id"].ToString() );
                        // The where clause guarantees the column equals body.Id, so the argument
                        // is used instead of the selected IdBody column.
                        recTaxDetail.IdBody = body.Id;
                        if (!row.IsNull("TaxId")) { recTaxDetail.TaxId = Convert.ToInt32(row["TaxId"].ToString()); } else { recTaxDetail.TaxId = 0; }
                        if (!row.IsNull("TaxValue")) { recTaxDetail.TaxValue = StringUtils.StringToDecimal(row["TaxValue"].ToString()); } else { recTaxDetail.TaxValue = 0; }
                        if (!row.IsNull("CurrencyId")) { recTaxDetail.CurrencyId = Convert.ToInt32(row["CurrencyId"].ToString()); } else { recTaxDetail.CurrencyId = 0; }
                        if (!row.IsNull("CurrencyRate")) { recTaxDetail.CurrencyRate = StringUtils.StringToDecimal(row["CurrencyRate"].ToString()); } else { recTaxDetail.CurrencyRate = 0; }
                        if (!row.IsNull("TotalIncome")) { recTaxDetail.TotalIncome = StringUtils.StringToDecimal(row["TotalIncome"].ToString()); } else { recTaxDetail.TotalIncome = 0; }
                        if (!row.IsNull("TotalTaxes")) { recTaxDetail.TotalTaxes = StringUtils.StringToDecimal(row["TotalTaxes"].ToString()); } else { recTaxDetail.TotalTaxes = 0; }
                        if (!row.IsNull("NetAmount")) { recTaxDetail.NetAmount = StringUtils.StringToDecimal(row["NetAmount"].ToString()); } else { recTaxDetail.NetAmount = 0; }
                        if (!row.IsNull("DueValue")) { recTaxDetail.DueValue = StringUtils.StringToDecimal(row["DueValue"].ToString()); } else { recTaxDetail.DueValue = 0; }
                        if (!row.IsNull("Total")) { recTaxDetail.Total = StringUtils.StringToDecimal(row["Total"].ToString()); } else { recTaxDetail.Total = 0; }
                        if (!row.IsNull("TaxAmount")) { recTaxDetail.TaxAmount = StringUtils.StringToDecimal(row["TaxAmount"].ToString()); } else { recTaxDetail.TaxAmount = 0; }
                        if (!row.IsNull("SecondTaxAmount")) { recTaxDetail.SecondTaxAmount = StringUtils.StringToDecimal(row["SecondTaxAmount"].ToString()); } else { recTaxDetail.SecondTaxAmount = 0; }
                        if (!row.IsNull("SecondTaxId")) { recTaxDetail.SecondTaxId = Convert.ToInt32(row["SecondTaxId"].ToString()); } else { recTaxDetail.SecondTaxId = 0; }
                        if (!row.IsNull("SecondTaxValue")) { recTaxDetail.SecondTaxValue = StringUtils.StringToDecimal(row["SecondTaxValue"].ToString()); } else { recTaxDetail.SecondTaxValue = 0; }

                        // Rows are added in the order the table holds them; the query has no order
                        // by clause, so that order is left to the database.
                        list.Add(recTaxDetail);
                    }
                }
                return list;
            }
            catch (System.Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        #endregion

        #region Documents References

        /// <summary>
        /// Stores one reference that links an origin document and body line to a destination
        /// document and body line, with a quantity and a relation type.
        /// </summary>
        public int DocumentReferenceInsert(DocumentReferenceBE doc)
        {
            string SQL = @"insert into DocumentsReferences
                  (
                    OriginDocumentGuid, OriginBodyGuid, Quantity, DestinationDocumentGuid, DestinationBodyGuid, RelationType
                  )
                  values
                  (
                    @p_originDocumentGuid, @p_originBodyGuid, @p_quantity, @p_destinationDocumentGuid, @p_destinationBodyGuid, @p_relationType
                  )";

            try
            {
                MySqlParameter[] prms = new MySqlParameter[6];
                // Each Guid is bound as its standard hyphenated text. DocumentReferenceSelect
                // reads these columns back with new Guid(string).
                prms[0] = new MySqlParameter("@p_originDocumentGuid", doc.OriginDocumentGuid.ToString());
                prms[1] = new MySqlParameter("@p_originBodyGuid", doc.OriginBodyGuid.ToString());
                prms[2] = new MySqlParameter("@p_quantity", doc.Quantity);
                prms[3] = new MySqlParameter("@p_destinationDocumentGuid", doc.DestinationDocumentGuid.ToString());
                prms[4] = new MySqlParameter("@p_destinationBodyGuid", doc.DestinationBodyGuid.ToString());
                // The relation type is stored as its integer enum value and cast back to the enum
                // when the rows are read.
                prms[5] = new MySqlParameter("@p_relationType", (int)doc.RelationType);
                return ExecuteCommand(SQL, prms);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }           
        }

        /// <summary>
        /// Matches rows on the origin document and origin body pair only, so every row sharing that
        /// pair gets the new quantity, destination and relation type. The origin columns cannot be
        /// changed here, because they are what the update matches on.
        /// </summary>
        public int DocumentReferenceUpdate(DocumentReferenceBE doc)
        {
            string SQL = @"
                    update DocumentsReferences
                    set
                        Quantity = @p_quantity,
                        DestinationDocumentGuid = @p_destinationDocumentGuid,
                        DestinationBodyGuid = @p_destinationBodyGuid,
                        RelationType = @p_relationType
                    where  
                        OriginDocumentGuid = @p_originDocumentGuid and
                        OriginBodyGuid = @p_originBodyGuid;";

            try
            {
                MySqlParameter[] prms = new MySqlParameter[6];
                prms[0] = new MySqlParameter("@p_originDocumentGuid", doc.OriginDocumentGuid.ToString());
                prms[1] = new MySqlParameter("@p_originBodyGuid", doc.OriginBodyGuid.ToString());
                prms[2] = new MySqlParameter("@p_quantity", doc.Quantity);
                prms[3] = new MySqlParameter("@p_destinationDocumentGuid", doc.DestinationDocumentGuid.ToString());
                prms[4] = new MySqlParameter("@p_destinationBodyGuid", doc.DestinationBodyGuid.ToString());
                prms[5] = new MySqlParameter("@p_relationType", (int)doc.RelationType);
                return ExecuteCommand(SQL, prms);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Removes a reference that matches all four Guids. The relation type is not part of the
        /// where clause, so references of any type between the same two lines are removed together.
        /// </summary>
        public int DocumentReferenceDelete(DocumentReferenceBE doc)
        {
            string SQL = @"
                    delete from DocumentsReferences
                    where  
                        OriginDocumentGuid = @p_originDocumentGuid and
                        OriginBodyGuid = @p_originBodyGuid and
                        DestinationDocumentGuid = @p_destinationDocumentGuid and 
                        DestinationBodyGuid = @p_destinationBodyGuid";

            try
            {
                MySqlParameter[] prms = new MySqlParameter[5];
                prms[0] = new MySqlParameter("@p_originDocumentGuid", doc.OriginDocumentGuid.ToString());
                prms[1] = new MySqlParameter("@p_originBodyGuid", doc.OriginBodyGuid.ToString());
                prms[2] = new MySqlParameter("@p_destinationDocumentGuid", doc.DestinationDocumentGuid.ToString());
                prms[3] = new MySqlParameter("@p_destinationBodyGuid", doc.DestinationBodyGuid.ToString());
                prms[4] = new MySqlParameter("@p_relationType", (int)doc.RelationType);
                return ExecuteCommand(SQL, prms);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Passes Unknown, which the overload below treats as no type filter. Every reference in
        /// which the document is either origin or destination is therefore deleted.
        /// </summary>
        public int DocumentReferenceDeleteAll(Guid DocumentGuid)
        {
            return DocumentReferenceDeleteAll(DocumentGuid, DocumentRelationType.Unknown);
        }

        /// <summary>
        /// Deletes the references in which DocumentGuid is on either side. Only a relation type
        /// other than Unknown narrows the delete to that type.
        /// </summary>
        public int DocumentReferenceDeleteAll(Guid DocumentGuid, DocumentRelationType RelationType)
        {
            // The same placeholder is compared against both Guid columns. The parentheses keep the
            // OR together, so an appended type filter applies to both sides; without them, AND
            // would bind tighter and filter only the destination match.
            string SQL = @"Delete from DocumentsReferences where  (OriginDocumentGuid = @p_originDocumentGuid OR DestinationDocumentGuid = @p_originDocumentGuid)";

            if (RelationType != DocumentRelationType.Unknown)
            {
                // Example: with a non-Unknown type, the statement ends with
                // "...DestinationDocumentGuid = @p_originDocumentGuid) and RelationType =
                // @p_relationType".
                SQL += " and RelationType = @p_relationType";
            }

            try
            {
                MySqlParameter[] prms = new MySqlParameter[2];
                prms[0] = new MySqlParameter("@p_originDocumentGuid", DocumentGuid.ToString());
                // The relation parameter is bound in both cases; when the type is Unknown, the SQL
                // contains no placeholder that uses it.
                prms[1] = new MySqlParameter("@p_relationType", (int)RelationType);
                return ExecuteCommand(SQL, prms);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Returns the references where the given document is either the origin or the destination,
        /// with the type, series and number of the headers joined in. Only references whose origin
        /// and destination both have a header are returned, because of the inner joins.
        /// </summary>
        public List<DocumentReferenceBE> DocumentReferenceSelect(Guid originDocumentGuid, DocumentRelationType relationType)
        {
            // The <<RELATIONTYPE>> marker is not valid SQL and must be replaced before the query
            // runs; the replacement happens just below.
            string SQL = @"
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
                               Destination.DocumentTypeId AS DestinationDocumentTypeId,
                               Destination.SerieId AS DestinationSerieId,
                               Destination.Number AS DestinationNumber
                        From (documentsreferences INNER JOIN DocumentsHeaders AS Origin ON documentsreferences.OriginDocumentGuid = Origin.Guid)
                             INNER JOIN DocumentsHeaders AS Destination ON documentsreferences.DestinationDocumentGuid = Destination.Guid
                        Where Origin.Guid<>'00000000-0000-0000-0000-000000000000' AND (documentsreferences.OriginDocumentGuid = @p_originDocumentGuid OR documentsreferences.DestinationDocumentGuid = @p_originDocumentGuid)
                                <<RELATIONTYPE>>;";

            string condRelationType = " and documentsreferences.RelationType = @p_relationType ";

            // Example: with Unknown, the marker becomes an empty string and rows of every type are
            // returned. With any other value, the marker becomes an extra "and ... =
            // @p_relationType" after the parenthesized OR, so the filter covers both directions.
            SQL = SQL.Replace("<<RELATIONTYPE>>", (relationType != DocumentRelationType.Unknown ? condRelationType : ""));

            try
            {
                List<DocumentReferenceBE> list = new List<DocumentReferenceBE>();
                DocumentReferenceBE doc = null;

                MySqlParameter[] prms = new MySqlParameter[2];
                prms[0] = new MySqlParameter("@p_originDocumentGuid", originDocumentGuid.ToString());
                prms[1] = new MySqlParameter("@p_relationType", (int)relationType);
                DataTable dt = GetDataTable(SQL, prms);
                // One quantity variable serves as the out target for every row. It is set back to
                // 0 whenever TryGetDecimal fails, so an unreadable Quantity never carries over the
                // previous row's value.
                decimal quantity = 0;
                if (dt != null)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        doc = new DocumentReferenceBE();
                        // new Guid(string) throws on text that is not a Guid, such as the empty
                        // text of a NULL column. Such an error stops the whole list, and the
                        // exception is logged and rethrown.
                        doc.OriginDocumentGuid = new Guid(dt.Rows[i]["OriginDocumentGuid"].ToString());
                        doc.OriginBodyGuid = new Guid(dt.Rows[i]["OriginBodyGuid"].ToString());
                        if (!StringUtils.TryGetDecimal(dt.Rows[i]["Quantity"].ToString(), out quantity)) { quantity = 0; }
                        doc.Quantity = quantity;
                        doc.DestinationDocumentGuid = new Guid(dt.Rows[i]["DestinationDocumentGuid"].ToString());
                        doc.DestinationBodyGuid = new Guid(dt.Rows[i]["DestinationBodyGuid"].ToString());
                        // The cast accepts any integer, including one that the
                        // DocumentRelationType enum does not define.
                        doc.RelationType = (DocumentRelationType)Convert.ToInt32(dt.Rows[i]["RelationType"].ToString());

                        // The type, series and number come from the header joined under the alias
                        // Origin; the destination values further down come from the alias
                        // Destination.
                        doc.OriginDocIdentifier = new DocumentIdentifier();
                        doc.OriginDocIdentifier.Type = Convert.ToInt32(dt.Rows[i]["OriginDocumentTypeId"].ToString());
                        doc.OriginDocIdentifier.Series = Convert.ToInt32(dt.Rows[i]["OriginSerieId"].ToString());
                        doc.OriginDocIdentifier.Number = Convert.ToInt32(dt.Rows[i]["OriginNumber"].ToString());
                        
                        // The external identifier is built only from the origin header's
                        // DocReference text. That text goes into ConcatenatedString, and the
                        // Expression property is then read into ExternalDocIdentifier.
                        CommonStructures.ExternalDocumentPrimaryKey externalDocumentPK = new CommonStructures.ExternalDocumentPrimaryKey();
                        externalDocumentPK.ConcatenatedString = dt.Rows[i]["DocReference"].ToString();
                        doc.ExternalDocIdentifier = externalDocumentPK.Expression;

                        doc.DestinationDocIdentifier = new DocumentIdentifier();
                        doc.DestinationDocIdentifier.Type = Convert.ToInt32(dt.Rows[i]["DestinationDocumentTypeId"].ToString());
                        doc.DestinationDocIdentifier.Series = Convert.ToInt32(dt.Rows[i]["DestinationSerieId"].ToString());
                        doc.DestinationDocIdentifier.Number = Convert.ToInt32(dt.Rows[i]["DestinationNumber"].ToString());

                        list.Add(doc);
                    }
                }
                // Returns an empty list when no reference matches or when GetDataTable gives back
                // null.
                return list;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        #endregion


        #region PaymentBankDetail
        
        /// <summary>
        /// Insert a Payment Bank details
        /// </summary>
        /// <param name="bankDetail">PaymentBankDetail</param>
        /// <returns>rows affected</returns>
        public int PaymentBankDetailInsert(PaymentBankDetail bankDetail)
        {
            // The column list, the values list and the parameter array all have 15 entries in the
            // same order; adding a column means extending all three together.
            string SQL = @"insert into PaymentBankDetails
                  (
                    Guid, Number, SerieId, DocumentTypeId, PaymenttypeId, PaymentMechanism, DeferredDate, AccountNumber, CheckSequenceNumber, Amount,  Observation, ImageGuid, BankKeyId, BankDescription, BusinessAccountId
                  )
                  values
                  (
                    @p_guid, @p_number, @p_serieId, @p_documentTypeId, @p_paymenttypeId, @p_paymentMechanism, @p_deferredDate, @p_accountNumber, @p_checkSequenceNumber, @p_amount,  @p_observation, @p_imageGuid, @p_bankKeyId, @p_bankDescription, @p_businessAccountId
                  )";

            try
            {
                // The array length must equal the number of parameters assigned below, so it has
                // to grow with any new column.
                MySqlParameter[] prms = new MySqlParameter[15];
                prms[0] = new MySqlParameter("@p_guid", bankDetail.Guid.ToString());
                prms[1] = new MySqlParameter("@p_number", bankDetail.Number);
                prms[2] = new MySqlParameter("@p_serieId", bankDetail.SerieId);
                prms[3] = new MySqlParameter("@p_documentTypeId", bankDetail.DocumentTypeId);
                prms[4] = new MySqlParameter("@p_paymenttypeId", bankDetail.PaymenTypeId);
                prms[5] = new MySqlParameter("@p_paymentMechanism", bankDetail.PaymentMechanism);
                prms[6] = new MySqlParameter("@p_deferredDate", bankDetail.DeferredDate);
                prms[7] = new MySqlParameter("@p_accountNumber", bankDetail.AccountNumber);
                prms[8] = new MySqlParameter("@p_checkSequenceNumber", bankDetail.CheckSequenceNumber);
                prms[9] = new MySqlParameter("@p_amount", bankDetail.Amount);
                prms[10] = new MySqlParameter("@p_observation", bankDetail.Observation);
                // Guid and ImageGuid are bound as text, the same way the document reference
                // methods bind their Guids.
                prms[11] = new MySqlParameter("@p_imageGuid", bankDetail.ImageGuid.ToString());
                prms[12] = new MySqlParameter("@p_bankKeyId", bankDetail.BankKeyId);
                prms[13] = new MySqlParameter("@p_bankDescription", bankDetail.BankDescription);
                prms[14] = new MySqlParameter("@p_businessAccountId", bankDetail.BusinessAccountId);
                return ExecuteCommand(SQL, prms);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }


        /// <summary>
        /// Update a bank datail
        /// </summary>
        /// <param name="bankDetail">PaymentBankDetail</param>
        /// <returns>rows affected</returns>
        public int PaymentBankDetailUpdate(PaymentBankDetail bankDetail)
        {
            // Matches a row on Guid alone and overwrites every other column, including Number,
            // SerieId and DocumentTypeId. The bankDetail passed in must therefore be fully filled,
            // or the stored values are replaced with whatever the object holds.
            string SQL = @"
                    update PaymentBankDetails
                    set
                        Number = @p_number, SerieId = @p_serieId, DocumentTypeId = @p_documentTypeId, 
                        PaymenttypeId = @p_paymenttypeId, PaymentMechanism = @p_paymentMechanism, DeferredDate = @p_deferredDate, AccountNumber = @p_accountNumber, CheckSequenceNumber = @p_checkSequenceNumber, 
                        Amount = @p_amount,  Observation = @p_observation, ImageGuid = @p_imageGuid, BankKeyId = @p_bankKeyId, BankDescription = @p_bankDescription, BusinessAccountId = @p_businessAccountId
                    where  
                        Guid = @p_guid;";

            try
            {
                MySqlParameter[] prms = new MySqlParameter[15];
                prms[0] = new MySqlParameter("@p_guid", bankDetail.Guid.ToString());
                prms[1] = new MySqlParameter("@p_number", bankDetail.Number);
                prms[2] = new MySqlParameter("@p_serieId", bankDetail.SerieId);
                prms[3] = new MySqlParameter("@p_documentTypeId", bankDetail.DocumentTypeId);
                prms[4] = new MySqlParameter("@p_paymenttypeId", bankDetail.PaymenTypeId);
                prms[5] = new MySqlParameter("@p_paymentMechanism", bankDetail.PaymentMechanism);
                prms[6] = new MySqlParameter("@p_deferredDate", bankDetail.DeferredDate);
                prms[7] = new MySqlParameter("@p_accountNumber", bankDetail.AccountNumber);
                prms[8] = new MySqlParameter("@p_checkSequenceNumber", bankDetail.CheckSequenceNumber);
                prms[9] = new MySqlParameter("@p_amount", bankDetail.Amount);
                prms[10] = new MySqlParameter("@p_observation", bankDetail.Observation);
                prms[11] = new MySqlParameter("@p_imageGuid", bankDetail.ImageGuid.ToString());
                prms[12] = new MySqlParameter("@p_bankKeyId", bankDetail.BankKeyId);
                prms[13] = new MySqlParameter("@p_bankDescription", bankDetail.BankDescription);
                prms[14] = new MySqlParameter("@p_businessAccountId", bankDetail.BusinessAccountId);
                return ExecuteCommand(SQL, prms);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }


        /// <summary>
        /// Delete a Payment Bank details
        /// </summary>
        /// <param name="number">Number</param>
        /// <param name="serieId">serieId</param>
        /// <param name="DocumentTypeId">DOcType</param>
        /// <returns>rows affected</returns>
        public int PaymentBankDetailDelete(int number, int serieId, int DocumentTypeId)
        {
            // Removes every row that shares all three values, not just one. The result tells how
            // many rows ExecuteCommand reports.
            string SQL = @"
                    delete from PaymentBankDetails
                    where  
                        Number = @p_number and SerieId = @p_serieId and DocumentTypeId = @p_documentTypeId;";

            try
            {
                MySqlParameter[] prms = new MySqlParameter[3];
                prms[0] = new MySqlParameter("@p_number", number);
                prms[1] = new MySqlParameter("@p_serieId", serieId);
                prms[2] = new MySqlParameter("@p_documentTypeId", DocumentTypeId);
                return ExecuteCommand(SQL, prms);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Delete a Payment Bank details
        /// </summary>
        /// <param name="bankDetail">PaymentBankDetail</param>
        /// <returns>rows affected</returns>
        public int PaymentBankDetailDelete(PaymentBankDetail bankDetail)
        {
            // Deletes by Guid, the same key the update uses, so only rows with that exact Guid are
            // removed.
            string SQL = @"
                    delete from PaymentBankDetails
                    where  
                        Guid = @p_guid;";

            try
            {
                MySqlParameter[] prms = new MySqlParameter[1];
                // Unlike the insert and update, this binds the Guid value itself rather than its
                // ToString text.
                prms[0] = new MySqlParameter("@p_guid", bankDetail.Guid);
                return ExecuteCommand(SQL, prms);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        #endregion
    }
}
