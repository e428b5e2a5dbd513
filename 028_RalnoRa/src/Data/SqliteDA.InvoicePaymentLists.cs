/*
 * Reads and writes invoice payment detail rows and document relation rows in the SQLite database
 * for this partial SqliteDA class. Each method builds SQL text, binds its values as
 * SqliteParameter objects or splices them into the text, and runs it through ExecuteCommand,
 * GetDataRow or GetDataTable. Read methods copy each column into the entity only when it is not
 * DBNull, so absent values keep the entity's defaults. Invoice payment data is keyed by the triple
 * of invoice number, serie id and document type id, while relation rows are also addressed by
 * their own Id. Failures are always logged, but some methods then rethrow while others return -1
 * or null.
 */
using System;
using System.Collections.Generic;
using Mono.Data.Sqlite;
using System.Data;
using RalnoRa.Utils;
using RalnoRa.Entities;

namespace RalnoRa.Data
{
	/// <summary>
	/// Sqlite database access class
	/// </summary>
	public partial class SqliteDA
	{
		/// <summary>
		/// Deletes all InvoicePaymentDetails of a document
		/// </summary>
		/// <returns>The InvoicePaymentDetails delete all.</returns>
		public int InvoicePaymentDetailsDeleteAll(DocumentHeaderBE documentHeader)
		{
			// Holds the value ExecuteCommand returns for the combined two-statement command.
			int result;
			// Six parameters because the second statement uses its own "0"-suffixed names, bound
			// to the same three header values as the first.
			SqliteParameter[] parameters = new SqliteParameter[6];
			string commandText;
			
			// Two deletes run as one command, clearing both the payment detail rows and the bank
			// payment rows of the same document; the first table matches on invoicenumber, the
			// second on number.
			commandText =	@"
				delete from invoicepaymentdetails 
				where    
					invoicenumber = @p_number and 
					serieid = @p_serieId and 
					documenttypeid = @p_documentTypeId; 

				delete from paymentbankdetails 
				where  
					number = @p_number0 and 
					serieid = @p_serieId0 and 
					documenttypeid = @p_documentTypeId0; ";
						
			try
			{
				//
				// Fill parameters
				parameters[0] = new SqliteParameter("@p_number", DbType.Int32);
				// The header's Number is matched against the invoicenumber column of the payment
				// details.
				parameters[0].Value = documentHeader.Number;
				parameters[1] = new SqliteParameter("@p_serieId", DbType.Int32);
				parameters[1].Value = documentHeader.SerieId;
				parameters[2] = new SqliteParameter("@p_documentTypeId", DbType.Int32);
				parameters[2].Value = documentHeader.DocumentTypeId;
				// Repeats the three key values under the suffixed names the paymentbankdetails
				// delete refers to.
				parameters[3] = new SqliteParameter("@p_number0", DbType.Int32);
				parameters[3].Value = documentHeader.Number;
				parameters[4] = new SqliteParameter("@p_serieId0", DbType.Int32);
				parameters[4].Value = documentHeader.SerieId;
				parameters[5] = new SqliteParameter("@p_documentTypeId0", DbType.Int32);
				parameters[5].Value = documentHeader.DocumentTypeId;
				
				// Execute Command
				result = ExecuteCommand(commandText, parameters);		
			}
			catch (Exception ex)
			{
				// Logs the failure and then rethrows, so the caller still receives the exception.
				Utils.Log.Write(ex);
				throw ex;
			}
			return result;
		}	
		
		/// <summary>
		/// InvoicePaymentDetailss the select.
		/// </summary>
		/// <returns>The select.</returns>
		/// <param name="invoicePaymentDetailId">Invoice payment detail identifier.</param>
		public InvoicePaymentDetailsBE InvoicePaymentDetailsSelect(int invoicePaymentDetailId)
		{
			// Stays unassigned unless a row is found, since the null branch returns before it is
			// used.
			InvoicePaymentDetailsBE entity;
			DataRow returnRow;
			SqliteParameter[] parameters = new SqliteParameter[1];
			// Looks up one payment detail row by its primary Id and selects every column the
			// entity maps.
			string commandText = 
				@"Select 		Id, InvoiceNumber, SerieId, DocumentTypeId, CurrencyId, CurrencyRate, PaymentTypeId, Total, PaymentMechanism, IsChange, TipValue, ChildGuid 	From InvoicePaymentDetails	Where		Id = @p_id;";
						
			try
			{
				// Fill parameters
				parameters[0] = new SqliteParameter("@p_id", DbType.Int32);
				// The caller's Id is the only filter, so at most one row is expected back.
				parameters[0].Value = invoicePaymentDetailId;
				
				// Get data row
				returnRow = GetDataRow(commandText, parameters);
				
				// A null row means no payment detail has this Id, and the method returns null
				// rather than throwing.
				if (returnRow != null)
				{
					// Define Entity
					entity = new InvoicePaymentDetailsBE();

					// Every column is guarded by IsNull, so a NULL in the database leaves that
					// property at its default value.
					if (!returnRow.IsNull("Id"))
					{
						entity.Id = Convert.ToInt32(returnRow["Id"].ToString());
					}
					if (!returnRow.IsNull("InvoiceNumber"))
					{
						entity.InvoiceNumber = Convert.ToInt32(returnRow["InvoiceNumber"].ToString());
					}
					if (!returnRow.IsNull("SerieId"))
					{
						entity.SerieId = Convert.ToInt32(returnRow["SerieId"].ToString());
					}
					if (!returnRow.IsNull("DocumentTypeId"))
					{
						entity.DocumentTypeId = Convert.ToInt32(returnRow["DocumentTypeId"].ToString());
					}
					if (!returnRow.IsNull("CurrencyId"))
					{
						entity.CurrencyId = Convert.ToInt32(returnRow["CurrencyId"].ToString());
					}
					if (!returnRow.IsNull("CurrencyRate"))
					{
						// Decimal columns are converted through their text form with
						// StringUtils.StringToDecimal instead of a direct cast.
						entity.CurrencyRate = StringUtils.StringToDecimal(returnRow["CurrencyRate"].ToString());
					}
					if (!returnRow.IsNull("PaymentTypeId"))
					{
						entity.PaymentTypeId = Convert.ToInt32(returnRow["PaymentTypeId"].ToString());
					}
					if (!returnRow.IsNull("Total"))
					{
						entity.Total = StringUtils.StringToDecimal(returnRow["Total"].ToString());
					}
					if (!returnRow.IsNull("PaymentMechanism"))
					{
						// PaymentMechanism is kept as the raw text of the column.
						entity.PaymentMechanism = returnRow["PaymentMechanism"].ToString();
					}
					if (!returnRow.IsNull("IsChange"))
					{
						// IsChange is read through DbUtil.GetBoolean, which receives the raw
						// column value rather than its text.
						entity.IsChange = DbUtil.GetBoolean(returnRow["IsChange"]);
					}
					if (!returnRow.IsNull("TipValue"))
					{
						entity.TipValue = StringUtils.StringToDecimal(returnRow["TipValue"].ToString());
					}
					if (!returnRow.IsNull("ChildGuid"))
					{
						// ChildGuid is stored as text, so it is parsed back with the Guid
						// constructor; text that is not a GUID makes it throw, which reaches the
						// catch block.
						entity.ChildGuid = new Guid(returnRow["ChildGuid"].ToString());
					}
										
					return entity;
				}
				else
				{
					return null;
				}
			}
			catch (Exception ex)
			{
				// Logs and rethrows, so a bad row surfaces to the caller instead of returning a
				// partial entity.
				Utils.Log.Write(ex);
				throw ex;				
			}
		}
		
	    /// <summary>
	    /// Selects the I pd documents by payment type.
	    /// </summary>
	    /// <returns>The I pd documents by payment type.</returns>
	    /// <param name="invoiceNumber">Invoice number.</param>
	    /// <param name="invoiceSerieId">Invoice serie identifier.</param>
	    /// <param name="invoiceDocumentTypeId">Invoice document type identifier.</param>
		public List<InvoicePaymentDetailsBE> SelectInvoicePaymentDetailsHeaderList(
		      int invoiceNumber,
		      int invoiceSerieId,
		      int invoiceDocumentTypeId)
		{
			DataTable returnTable;
			InvoicePaymentDetailsBE entity;
            // The three integers are spliced straight into the SQL text; for example invoice 15,
            // serie 2, type 3 gives "where InvoiceNumber = 15 and SerieId = 2 and DocumentTypeId =
            // 3". ifnull turns a NULL IsChange into 0, and rows come back in ascending Id order.
            string commandText = "select Id, InvoiceNumber, SerieId, DocumentTypeId, CurrencyId, CurrencyRate, PaymentTypeId, Total, PaymentMechanism, ifnull(IsChange,0) as IsChange, TipValue, ChildGuid from InvoicePaymentDetails where InvoiceNumber = " + invoiceNumber + " and SerieId = " + invoiceSerieId + " and DocumentTypeId = " + invoiceDocumentTypeId + " order by Id;";
						
			try
			{
				// Runs through Db.CurrentDatabase rather than this instance's own GetDataTable
				// helper.
				returnTable = Db.CurrentDatabase.GetDataTable(commandText);
				
				List<InvoicePaymentDetailsBE> returnList = new List<InvoicePaymentDetailsBE>();
				
				// A null table yields the same empty list as a table with no rows.
				if (returnTable != null)
				{
					// Percorrer colecção
					for (int i = 0; i < returnTable.Rows.Count; i++)
					{
						// Define entity
						entity = new InvoicePaymentDetailsBE();
						var dr = returnTable.Rows[i];
						if (!dr.IsNull("Id"))
						{
							// Id is converted from the column value directly, unlike the other
							// integer columns, which go through ToString first.
							entity.Id = Convert.ToInt32(dr["Id"]);
						}
						if (!dr.IsNull("InvoiceNumber"))
						{
							entity.InvoiceNumber = Convert.ToInt32(dr["InvoiceNumber"].ToString());
						}
						if (!dr.IsNull("SerieId"))
						{
							entity.SerieId = Convert.ToInt32(dr["SerieId"].ToString());
						}
						if (!dr.IsNull("DocumentTypeId"))
						{
							entity.DocumentTypeId = Convert.ToInt32(dr["DocumentTypeId"].ToString());
						}
						if (!dr.IsNull("CurrencyId"))
						{
							entity.CurrencyId = Convert.ToInt32(dr["CurrencyId"].ToString());
						}
						if (!dr.IsNull("CurrencyRate"))
						{
							entity.CurrencyRate = StringUtils.StringToDecimal(dr["CurrencyRate"].ToString());
						}
						if (!dr.IsNull("PaymentTypeId"))
						{
							entity.PaymentTypeId = Convert.ToInt32(dr["PaymentTypeId"].ToString());
						}
						if (!dr.IsNull("Total"))
						{
							entity.Total = StringUtils.StringToDecimal(dr["Total"].ToString());
						}
						if (!dr.IsNull("PaymentMechanism"))
						{
							entity.PaymentMechanism = dr["PaymentMechanism"].ToString();
						}
						if (!dr.IsNull("IsChange"))
						{
							// After the ifnull in the query, this column is not NULL here, so
							// IsChange is always assigned.
							entity.IsChange = DbUtil.GetBoolean(dr["IsChange"]);
						}
						if (!dr.IsNull("TipValue"))
						{
							entity.TipValue = StringUtils.StringToDecimal(dr["TipValue"].ToString());
						}
						if (!dr.IsNull("ChildGuid"))
						{
							entity.ChildGuid = new Guid(dr["ChildGuid"].ToString());
						}
						
						// Add to collection
						returnList.Add(entity);
					}
					// Both branches return the list, empty when nothing matched.
					return returnList;
				}
				else
				{
					return returnList;
				}
			}
			catch (Exception ex)
			{
				Utils.Log.Write(ex);
				// Unlike the single-row select, failure returns null instead of rethrowing, so
				// callers must tell null (error) apart from an empty list (no rows).
				return null;
			}
		}
			
		/// <summary>
		/// Insert the I pd documents by payment type.
		/// </summary>
		/// <returns>The I pd documents by payment type.</returns>
		/// <param name="invoicePaymentDetailsList">Invoice payment details list.</param>
		public int InsertInvoicePaymentDetailsHeadersList(List<InvoicePaymentDetailsBE> invoicePaymentDetailsList)
		{
			// Accumulates one INSERT statement per entity so the whole list is written in a single
			// ExecuteCommand call.
			string commandText;
			List<SqliteParameter> parameters;
			int result;
			
			commandText = "";
			// Collects 11 parameters per entity; three entities give 33.
			parameters = new List<SqliteParameter>();
			
			try
			{			
				// Define SQL						
				int j = 0;
				// The counter j starts at 0 and increments once per entity, making each batch's
				// parameter names unique, for example @p_total0 for the first entity and @p_total1
				// for the second. With an empty list the loop never runs, so ExecuteCommand
				// receives an empty command text and no parameters.
				foreach (var entity in invoicePaymentDetailsList)
				{	
					// Id is left out of the column list, so the database assigns it.
					commandText +=
						@"Insert into InvoicePaymentDetails(	InvoiceNumber,   SerieId,   DocumentTypeId,   CurrencyId,   CurrencyRate,   PaymentTypeId,   Total,   PaymentMechanism,    IsChange,    TipValue,    ChildGuid )values(	@p_invoiceNumber" + j.ToString() + ",   @p_serieId" + j.ToString() + ",   @p_documentTypeId" + j.ToString() + ",   @p_currencyId" + j.ToString() + ",    @p_currencyRate" + j.ToString() + ",    @p_paymentTypeId" + j.ToString() + ",    @p_total" + j.ToString() + ",    @p_paymentMechanism" + j.ToString() + ",    @p_isChange" + j.ToString() + ",    @p_TipValue" + j.ToString() + ",    @p_childGuid" + j.ToString() + " );";
						
					// Fill parameters
					parameters.Add(new SqliteParameter("@p_invoiceNumber" + j.ToString(), DbType.Int32));
					// Count - 1 indexes the parameter just added, so each value lands on the name
					// created on the line before.
					parameters[parameters.Count - 1].Value = entity.InvoiceNumber;
					parameters.Add(new SqliteParameter("@p_serieId" + j.ToString(), DbType.Int32));
					parameters[parameters.Count - 1].Value = entity.SerieId;
					parameters.Add(new SqliteParameter("@p_documentTypeId" + j.ToString(), DbType.Int32));
					parameters[parameters.Count - 1].Value = entity.DocumentTypeId;
					parameters.Add(new SqliteParameter("@p_currencyId" + j.ToString(), DbType.Int32));
					parameters[parameters.Count - 1].Value = entity.CurrencyId;
					parameters.Add(new SqliteParameter("@p_currencyRate" + j.ToString(), DbType.Decimal));
					parameters[parameters.Count - 1].Value = entity.CurrencyRate;
					parameters.Add(new SqliteParameter("@p_paymentTypeId" + j.ToString(), DbType.Int32));
					parameters[parameters.Count - 1].Value = entity.PaymentTypeId;
					parameters.Add(new SqliteParameter("@p_total" + j.ToString(), DbType.Decimal));
					parameters[parameters.Count - 1].Value = entity.Total;
					parameters.Add(new SqliteParameter("@p_paymentMechanism" + j.ToString(), DbType.String));
					parameters[parameters.Count - 1].Value = entity.PaymentMechanism;
					// IsChange is bound as a boolean, while the list query reads it back with
					// ifnull and DbUtil.GetBoolean.
					parameters.Add(new SqliteParameter("@p_isChange" + j.ToString(), DbType.Boolean));
					parameters[parameters.Count - 1].Value = entity.IsChange;
					parameters.Add(new SqliteParameter("@p_TipValue" + j.ToString(), DbType.Decimal));
					parameters[parameters.Count - 1].Value = entity.TipValue;
					parameters.Add(new SqliteParameter("@p_childGuid" + j.ToString(), DbType.String));
					// The Guid is written as its string form, which is the text that the select
					// methods parse back with the Guid constructor.
					parameters[parameters.Count - 1].Value = entity.ChildGuid.ToString();
					// Must advance after each entity; without it, later statements would reuse the
					// first entity's parameter names.
					j += 1;
				}
				
				// Execute command
				result = ExecuteCommand(commandText, parameters.ToArray());		
			}
			catch (Exception ex)
			{
				Utils.Log.Write(ex);
				// Failure returns -1 instead of throwing, so callers must check the result.
				result = -1;
			}
			// Returns whatever ExecuteCommand reported for the whole batch.
			return result;
		}
		
		/// <summary>
		/// Deletes the I pd documents by payment type.
		/// </summary>
		/// <returns>The I pd documents by payment type.</returns>
		/// <param name="documentHeader">Document header.</param>
		public int DeleteInvoiceDetailsHeadersList(DocumentHeaderBE documentHeader)
		{
			// Unlike InvoicePaymentDetailsDeleteAll, this removes only the InvoicePaymentDetails
			// rows of the document and leaves paymentbankdetails untouched.
			SqliteParameter[] parameters = new SqliteParameter[3];
			string commandText = 
				@"Delete from InvoicePaymentDetails	Where		InvoiceNumber = @p_invoiceNumber and SerieId = @p_serieId and DocumentTypeId = @p_documentTypeId;";
						
			try
			{
				// Fill parameters
				parameters[0] = new SqliteParameter("@p_invoiceNumber", DbType.Int32);
				// The header's Number is bound to the InvoiceNumber column.
				parameters[0].Value = documentHeader.Number;
				parameters[1] = new SqliteParameter("@p_serieId", DbType.Int32);
				parameters[1].Value = documentHeader.SerieId;
				parameters[2] = new SqliteParameter("@p_documentTypeId", DbType.Int32);
				parameters[2].Value = documentHeader.DocumentTypeId;
				
				// Execute command
				return ExecuteCommand(commandText, parameters);
			}
			catch (Exception ex)
			{
				Utils.Log.Write(ex);
				// Returns -1 on failure rather than rethrowing, matching the insert method of the
				// same list.
				return -1;
			}
		
		}
		
		/// <summary>
		/// Inserts a new relation
		/// </summary>
		public int DocumentsRelationsInsert(DocumentsRelationsBE documentsRelation)
		{
			int result;
			// Seven parameters are bound, including one for the relation's Id.
			SqliteParameter[] parameters = new SqliteParameter[7];
			// Id is not in the column list, so the database assigns it.
			string commandText = 
				@"
				Insert into DocumentsRelations(	
					DocumentTypeId, SerieId, Number, RelatedDocumentTypeId, RelatedSerieId, RelatedNumber)
				values(	
					@p_documentTypeId, @p_serieId, @p_number, @p_relatedDocumentTypeId, @p_relatedSerieId, @p_relatedNumber	);";
						
			try
			{
				// Fill parameters
				parameters[0] = new SqliteParameter("@p_id", DbType.Int32);
				parameters[0].Value = documentsRelation.Id;
				parameters[1] = new SqliteParameter("@p_documentTypeId", DbType.Int32);
				parameters[1].Value = documentsRelation.DocumentTypeId;
				parameters[2] = new SqliteParameter("@p_serieId", DbType.Int32);
				parameters[2].Value = documentsRelation.SerieId;
				parameters[3] = new SqliteParameter("@p_number", DbType.Int32);
				parameters[3].Value = documentsRelation.Number;
				parameters[4] = new SqliteParameter("@p_relatedDocumentTypeId", DbType.Int32);
				parameters[4].Value = documentsRelation.RelatedDocumentTypeId;
				parameters[5] = new SqliteParameter("@p_relatedSerieId", DbType.Int32);
				parameters[5].Value = documentsRelation.RelatedSerieId;
				parameters[6] = new SqliteParameter("@p_relatedNumber", DbType.Int32);
				parameters[6].Value = documentsRelation.RelatedNumber;
				
				// Execute Command
				result = ExecuteCommand(commandText, parameters);		
			}
			catch (Exception ex)
			{
				Utils.Log.Write(ex);
				// Logs and rethrows, so a failed insert reaches the caller.
				throw ex;
			}
			return result;
		}
		
		/// <summary>
		/// Updates a relation
		/// </summary>
		public int DocumentsRelationsUpdate(DocumentsRelationsBE documentsRelation)
		{
			int result;
			SqliteParameter[] parameters = new SqliteParameter[7];
			// Overwrites all six key columns of the row whose Id matches; an Id with no row leaves
			// the table unchanged.
			string commandText = 
				@"Update DocumentsRelations	Set 		DocumentTypeId = @p_documentTypeId, SerieId = @p_serieId, Number = @p_number, RelatedDocumentTypeId = @p_relatedDocumentTypeId		, RelatedSerieId = @p_relatedSerieId, RelatedNumber = @p_relatedNumber	Where 		Id = @p_id;";
						
			try
			{
				// Fill parameters
				parameters[0] = new SqliteParameter("@p_id", DbType.Int32);
				// The relation's Id selects the row; the other six values replace its stored ones.
				parameters[0].Value = documentsRelation.Id;
				parameters[1] = new SqliteParameter("@p_documentTypeId", DbType.Int32);
				parameters[1].Value = documentsRelation.DocumentTypeId;
				parameters[2] = new SqliteParameter("@p_serieId", DbType.Int32);
				parameters[2].Value = documentsRelation.SerieId;
				parameters[3] = new SqliteParameter("@p_number", DbType.Int32);
				parameters[3].Value = documentsRelation.Number;
				parameters[4] = new SqliteParameter("@p_relatedDocumentTypeId", DbType.Int32);
				parameters[4].Value = documentsRelation.RelatedDocumentTypeId;
				parameters[5] = new SqliteParameter("@p_relatedSerieId", DbType.Int32);
				parameters[5].Value = documentsRelation.RelatedSerieId;
				parameters[6] = new SqliteParameter("@p_relatedNumber", DbType.Int32);
				parameters[6].Value = documentsRelation.RelatedNumber;
				
				// Execute Command
				result = ExecuteCommand(commandText, parameters);		
			}
			catch (Exception ex)
			{
				Utils.Log.Write(ex);
				// Logs and rethrows, as the insert does.
				throw ex;
			}
			return result;
		}

		/// <summary>
		/// Deletes a document relation
		/// </summary>
		public int DocumentsRelationsDelete(DocumentsRelationsBE documentsRelation)
		{
	        SqliteParameter[] parameters = new SqliteParameter[1];
			// Deletes a relation by Id alone; the other fields of the entity are not used.
			string commandText = 
				@"Delete from DocumentsRelations	Where		Id = @p_id;";
						
			try
			{
				// Fill parameters
				parameters[0] = new SqliteParameter("@p_id", DbType.Int32);
				parameters[0].Value = documentsRelation.Id;
				
				// Execute Command
                return ExecuteCommand(commandText, parameters);		
			}
			catch (Exception ex)
			{
				Utils.Log.Write(ex);
				// Logs and rethrows.
				throw ex;
			}
		}		
		
		/// <summary>
		/// DocumentsRelationss the select.
		/// </summary>
		/// <returns>The select.</returns>
		/// <param name="documentsRelationId">Documents relation identifier.</param>
		public DocumentsRelationsBE DocumentsRelationsSelect(int documentsRelationId)
		{
		    DocumentsRelationsBE entity;
			DataRow returnRow;
			SqliteParameter[] parameters = new SqliteParameter[1];
			// Id is not selected because the caller already supplies it.
			string commandText = 
				@"Select 		DocumentTypeId, SerieId, Number, RelatedDocumentTypeId, RelatedSerieId, RelatedNumber	From DocumentsRelations	Where		Id = @p_id;";
						
			try
			{
				// Fill parameters
				parameters[0] = new SqliteParameter("@p_id", DbType.Int32);
				parameters[0].Value = documentsRelationId;
				
				// Get data row
				returnRow = GetDataRow(commandText, parameters);
				
				// No matching Id returns null.
				if (returnRow != null)
				{
					// Define Entity
					entity = new DocumentsRelationsBE();
					
					// The entity's Id is filled from the argument, since the query does not return
					// that column.
					entity.Id = documentsRelationId;
					
					if (!returnRow.IsNull("DocumentTypeId"))
					{
						entity.DocumentTypeId = Convert.ToInt32(returnRow["DocumentTypeId"].ToString());
					}
					if (!returnRow.IsNull("SerieId"))
					{
						entity.SerieId = Convert.ToInt32(returnRow["SerieId"].ToString());
					}
					if (!returnRow.IsNull("Number"))
					{
						entity.Number = Convert.ToInt32(returnRow["Number"].ToString());
					}
					if (!returnRow.IsNull("RelatedDocumentTypeId"))
					{
						entity.RelatedDocumentTypeId = Convert.ToInt32(returnRow["RelatedDocumentTypeId"].ToString());
					}
					if (!returnRow.IsNull("RelatedSerieId"))
					{
						entity.RelatedSerieId = Convert.ToInt32(returnRow["RelatedSerieId"].ToString());
					}
					if (!returnRow.IsNull("RelatedNumber"))
					{
						entity.RelatedNumber = Convert.ToInt32(returnRow["RelatedNumber"].ToString());
					}
					
					return entity;
				}
				else
				{
					return null;
				}
			}
			catch (Exception ex)
			{
				Utils.Log.Write(ex);
				// Logs and rethrows.
				throw ex;				
			}
		}
			
			
		/// <summary>
		/// Gets all document relations beetween two dates filtering by document creation date
		/// </summary>
		public List<DocumentsRelationsBE> GetDocumentsRelationBetween(DateTime initialDate, DateTime finalDate) {
			var ret = new List<DocumentsRelationsBE>();
			// The left join to XconfigDocumentsTypes on the related document type supplies KeyId
			// as RelatedKeyId. DHAM gathers headers from the regular, manual and canceled tables,
			// and it is joined on the relation's own number, serie and type, so
			// RelatedCreationDate is the creation date of that document. The WHERE filter on
			// creationdate drops relations with no header in any of the three tables, since their
			// date is NULL.
			var commandText = @"
									SELECT
									    DocumentsRelations.Id as Id,
									    DocumentsRelations.DocumentTypeId as DocumentTypeId,
									    DocumentsRelations.SerieId as SerieId,
									    DocumentsRelations.Number as Number,
									    RelatedDocumentTypeId,
									    RelatedSerieId,
									    RelatedNumber,
									    KeyId as RelatedKeyId,
									    DHAM.CreationDate as RelatedCreationDate
									FROM
									    DocumentsRelations
									        left join
									    XconfigDocumentsTypes ON XconfigDocumentsTypes.Id = DocumentsRelations.RelatedDocumentTypeId
									        left join
									    (select
									        Number, SerieId, DocumentTypeId, Creationdate
									    from
									        DocumentsHeaders union all select
									        Number, SerieId, DocumentTypeId, Creationdate
									    from
									        DocHeadersManual union all select
									        Number, SerieId, DocumentTypeId, Creationdate
									    from
									        DocHeadersCanceled) as DHAM ON DHAM.Number = DocumentsRelations.Number
									        and DHAM.SerieId = DocumentsRelations.SerieId
									        and DHAM.DocumentTypeId = DocumentsRelations.DocumentTypeId
									WHERE
									    date(creationdate) >= date('<<INITIALDATE>>')
										and date(creationdate) <= date('<<FINALDATE>>');
								";

			// The placeholders are replaced with date-only text in yyyy-MM-dd form, the format
			// SQLite's date() yields, so both bounds are whole days and are inclusive.
			commandText = commandText.Replace("<<INITIALDATE>>", initialDate.ToString("yyyy-MM-dd"));
			// Any time of day in finalDate is dropped, so every document created during that final
			// day still matches.
			commandText = commandText.Replace("<<FINALDATE>>", finalDate.ToString("yyyy-MM-dd"));

			try
			{
				// Uses this instance's GetDataTable with no parameters, since the dates are
				// already spliced into the text.
				var dt = GetDataTable(commandText);

				        
				for (int i = 0; i < dt.Rows.Count; i++) {
					var dr = dt.Rows[i];
					var dre = new DocumentsRelationsBE();
					// Id is converted without an IsNull check, since it comes from the relation
					// table's own Id column.
					dre.Id = Convert.ToInt32(dr["Id"].ToString());
					if (!dr.IsNull("DocumentTypeId")) {
						dre.DocumentTypeId = Convert.ToInt32(dr["DocumentTypeId"].ToString());
					}
					if (!dr.IsNull("SerieId")) {
						dre.SerieId = Convert.ToInt32(dr["SerieId"].ToString());
					}
					if (!dr.IsNull("Number")) {
						dre.Number = Convert.ToInt32(dr["Number"].ToString());
					}
					if (!dr.IsNull("RelatedDocumentTypeId")) {
						dre.RelatedDocumentTypeId = Convert.ToInt32(dr["RelatedDocumentTypeId"].ToString());
					}
					if (!dr.IsNull("RelatedSerieId")) {
						dre.RelatedSerieId = Convert.ToInt32(dr["RelatedSerieId"].ToString());
					}
					if (!dr.IsNull("RelatedNumber")) {
						dre.RelatedNumber = Convert.ToInt32(dr["RelatedNumber"].ToString());
					}
					if (!dr.IsNull("RelatedKeyId")) {
						// RelatedKeyId stays text; it is NULL when the related document type has
						// no row in XconfigDocumentsTypes.
						dre.RelatedKeyId = dr["RelatedKeyId"].ToString();
					}
					if (!dr.IsNull("RelatedCreationDate")) {
						// The creation date is parsed from its text with Convert.ToDateTime, so it
						// depends on how that text is written in the header tables.
						dre.RelatedCreationDate = Convert.ToDateTime(dr["RelatedCreationDate"].ToString());
					}
					ret.Add(dre);
				}
				
				return ret;
			}
			catch (Exception ex) {
				// Logs and rethrows, so callers never receive a partly filled list.
				Log.Write(ex);
                throw ex;
			}
		}
	}
}
