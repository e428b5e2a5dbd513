/*
 * Moves document body lines between SQLite tables and adjusts their amounts. Lines are copied out
 * of the TmpDocumentsTables working area into a final table, into DocumentsBodysOpen or into a
 * per-terminal TmpDocumentsBodys table, and the copied rows are then deleted from the source. Rows
 * can also be moved back or removed by RollBackDocumentsBodys. Each query is a string whose
 * <<TOKEN>> placeholders are swapped in with string.Replace. Some values are bound as
 * SqliteParameters, and the text is run through Db.CurrentDatabase.ExecuteCommand. Results also
 * depend on shared settings in IniFile and GlobalVars, which choose sort order, terminal table
 * names and document dates.
 */
namespace RalnoRa.Data
{
	using Mono.Data.Sqlite;
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Data.Common;
	using SU = RalnoRa.Utils.StringUtils;
	using StringBuilder = System.Text.StringBuilder;
	using System.Linq;
	using RalnoRa.Utils;
	using RalnoRa.Entities;
	
	public partial class SqliteDA {
		/// <summary>
		/// Move a reduced to the final table
		/// </summary>
		/// <param name="doc">Document to be moved.</param>
		public bool MoveBodysToFinalTable(DocumentHeaderBE doc, string destinationTable, XConfigBE xconfig, XConfigDocumentsTypesBE docType)
		{
			// One script with three statements. It inserts every qualifying temp line of the
			// document's sale zone area into the destination table, then deletes that area's rows
			// from TmpDocumentsTables and from the terminal's TmpDocumentsBodys table. Header
			// values from doc replace the per-line type, serie, number, close user and payment
			// type, so every copied line carries the header's identity. Deleted is reset to 0,
			// StockFlow and StockBehavior come from docType, and TaxPointDate falls back to the
			// close date unless it is later than 1900-01-01. Every <<TOKEN>> must be replaced
			// before execution, or the SQL is invalid.
			string query = " insert into <<DESTINATIONTABLE>> " +

                "     (   Terminal, " +
                "     NumDocCx, " +
                "     Session, " +
                "     Shift, " +
                "     SaleZoneAreaObjectId, " +
                "     DocumentTypeId, " +
                "     SerieId," +
                "     Number," +
				"     OrderNumber," +
                "     SessionDate," +
                "     CreationUserId," +
                "     CreationDate, " +
                "     CloseUserId, " +
                "     CloseDate, " +
                "     SortLevel, " +
                "     EntityKeyId, " +
                "     ItemKeyId, " +
                "     ItemGroupId, " +
                "     ItemDescription, " +
                "     ItemType, " +
                "     Quantity, " +
                "     RetailPrice, " +
                "     TaxId," +
                "     TaxValue, " +
                "     Discount, " +
                "     DiscountValue, " +
                "     TotalIncome, " +
                "     TotalTaxes, " +
                "     TotalDiscounts," +
                "     Total, " +
                "     PaymentType, " +
                "     Deleted, " +
                "     DeletedDate, " +
                "     Bar, " +
                "     SortNumber, " +
				"     IdShop, " +
				" 	 ReasonsCancellation, " +
        		" 	 Observation, " +
				"     IsOffer, " +
				"     SortKey, " +
				"     HoldingTaxValue, " +
				"     TotalHoldingTaxes, " +
                "     CurrencyId, " +
                "     CurrencyRate, " +
				"     PaymentDivisionDiscount, " +
				"     ServiceTaxValue, " +
				"     ServiceTaxUserId, " +
								
				"     DocumentGuid, " +
                "     Guid, " +
                "     ParentGuid, " +
                "     NetPrice, " +

				"     OriginWarehouse, " +
				"     DestinationWarehouse, " +

				"     DiscountPercent1, " +
				"     DiscountPercent2, " +
				"     DiscountPercent3, " +

				"     TotalNetAmount, " +
				"     TotalTaxAmount, " + 
				"     TotalAmount, " + 
				"     TaxPointDate, " +
				"     HeaderDiscountAmount, " +
				
				"     StockFlow, " + 
				"     StockBehavior, " +
				"     TaxAmount, " +
				"     SecondTaxAmount, " +
				"     SecondTaxId, " +
				"     SecondTaxValue " +

                " ) " +

                "      select " +
                "     TmpDocumentsTables.Terminal, " +
                "     TmpDocumentsTables.NumDocCx, " +
                "     TmpDocumentsTables.Session, " +
                "     TmpDocumentsTables.Shift, " +
                "     <<TABLENUMBER>> as SaleZoneAreaObjectId, " +
				"     <<DOCUMENTTYPEID>> as DocumentTypeId, " +
                "     <<SERIE>> as SerieId, " +
                "     <<DOCUMENTNUMBER>> as Number, " +
				"     ifnull(OrderNumber,0)as OrderNumber, " +
                "     <<SESSIONDATE>> as SessionDate, " +

                "     TmpDocumentsTables.CreationUserId, " +
                "     <<CREATIONDATE>> as CreationDate, " +
                "     <<EMPLOYEE>> as CloseUserId, " +
                "     <<CLOSEDATE>> as CloseDate, " +
                "     TmpDocumentsTables.SortLevel as SortLevel, " +
                "     @p_entityKeyId as EntityKeyId, " +
                "     TmpDocumentsTables.ItemKeyId, " +
                "     TmpDocumentsTables.ItemGroupId, " +
                "     TmpDocumentsTables.ItemDescription, " +
                "     TmpDocumentsTables.ItemType, " +
                "     TmpDocumentsTables.Quantity, " +
                "     TmpDocumentsTables.RetailPrice, " +
                "     TmpDocumentsTables.TaxId, " +
                "     TmpDocumentsTables.TaxValue, " +
                "     TmpDocumentsTables.Discount, " +
                "     TmpDocumentsTables.DiscountValue, " +
                "     TmpDocumentsTables.TotalIncome, " +
                "     TmpDocumentsTables.TotalTaxes, " +
                "     TmpDocumentsTables.TotalDiscounts, " +
                "     TmpDocumentsTables.Total, " +
                "     <<PAYMENTTYPE>> as PaymentType, " +
                "     0 as Deleted, " +
                "     '0001-01-01' as DeletedDate, " +
                "     TmpDocumentsTables.Bar, " +
				"     case when ItemsGroups.DocumentsPrintingOrder > 0 then " +
                "         ItemsGroups.DocumentsPrintingOrder " +
                "     else " +
				"         999999 " +
                "     end as SortNumber, " +
				"	  IdShop, " +
				"	  ReasonsCancellation, " +
				"	  Observation, " +
				"     IsOffer, " +
				"     SortKey, " +
				"     HoldingTaxValue, " +
				"     TotalHoldingTaxes, " +
                "     CurrencyId, " +
                "     CurrencyRate, " +
				"    PaymentDivisionDiscount, " +
				"     ServiceTaxValue, " +
				"     ServiceTaxUserId, " +
								
				"'" + doc.Guid + "' as DocumentGuid, " +
                "     Guid, " +
                "     ParentGuid, " +
                "     NetPrice, " +

				"     OriginWarehouse, " +
				"     DestinationWarehouse, " +

				"     DiscountPercent1, " +
				"     DiscountPercent2, " +
				"     DiscountPercent3, " +
				
				"     TotalNetAmount, " +
				"     TotalTaxAmount, " + 
				"     TotalAmount, " + 
				"     Case When TaxPointDate > '1900-01-01' Then TaxPointDate Else <<CLOSEDATE>> End as TaxPointDate, " +
				"     HeaderDiscountAmount, " +

				"     " + docType.StockFlow + "    as StockFlow, " + 
				"     " + docType.StockBehaviour + "    as StockBehavior, " +
				"     TaxAmount, " +
				"     SecondTaxAmount, " +
				"     SecondTaxId, " +
				"     SecondTaxValue " +


                "     from TmpDocumentsTables " +
                "     left join ItemsGroups on " +
                "         TmpDocumentsTables.ItemGroupId = ItemsGroups.Id " +
				"     left join Items on " +
                "         TmpDocumentsTables.ItemKeyId = Items.KeyId " +

                "     where " +
                "         TmpDocumentsTables.SaleZoneAreaObjectId = <<TABLENUMBER>> " +
				"         AND TmpDocumentsTables.ItemKeyId <> '9011' " +
                "         AND TmpDocumentsTables.ItemKeyId <> '9012' " +
            	"         AND TmpDocumentsTables.ItemKeyId <> '9017' " +
				"         AND TmpDocumentsTables.ItemType <> 8 " +
				"     Order by " +
                "         <<SORTMODE>>; " +

                "    delete from TmpDocumentsTables where TmpDocumentsTables.SaleZoneAreaObjectId = <<TABLENUMBER>>; " +
				"    delete from TmpDocumentsBodys<<TERMINAL>> where TmpDocumentsBodys<<TERMINAL>>.SaleZoneAreaObjectId = <<TABLENUMBER>>;";

			// The ORDER BY sets the order in which rows are inserted. Mode 0 sorts by group print
			// order and then by description. Any other mode keeps the order in which lines were
			// added to the temp table (its Id). Lines whose group is missing, or has no positive
			// DocumentsPrintingOrder, get 999999 and so sort after groups with a smaller order.
			if (IniFile.TerminalConfiguration.DocumentSortMode == 0) {
				query = query.Replace("<<SORTMODE>>", "TmpDocumentsTables.SortNumber, TmpDocumentsTables.ItemDescription");
			}else{
				query = query.Replace("<<SORTMODE>>", "TmpDocumentsTables.SortNumber, TmpDocumentsTables.Id ");
			}

			// The table name is spliced in verbatim. It cannot be a bound parameter because SQLite
			// does not accept parameters for identifiers.
			query = query.Replace("<<DESTINATIONTABLE>>", destinationTable);
			query = query.Replace("<<SESSIONNUMBER>>", doc.Session.ToString());
			// string.Replace replaces every occurrence. This token appears in the select list, the
			// WHERE filter and both DELETE statements, so only this area's lines are copied and
			// only they are removed.
			query = query.Replace("<<TABLENUMBER>>", doc.SaleZoneAreaObjectId.ToString());

			query = query.Replace("<<DOCUMENTTYPEID>>", doc.DocumentTypeId.ToString());
			query = query.Replace("<<SERIE>>", doc.SerieId.ToString());

			query = query.Replace("<<DOCUMENTNUMBER>>", doc.Number.ToString());

			query = query.Replace("<<EMPLOYEE>>", doc.CloseUserId.ToString());
			query = query.Replace("<<PAYMENTTYPE>>", doc.PaymentType.ToString());

			// Builds the per-terminal table name. For example, terminal 3 targets
			// TmpDocumentsBodys3.
			query = query.Replace("<<TERMINAL>>", IniFile.Terminal.ToString());
            
			//Se existe doc externo
			if(doc.ExternalDocumentPrimaryKey.IsValid && !string.IsNullOrEmpty(doc.ExternalDocumentPrimaryKey.SourceBilling) && (doc.ExternalDocumentPrimaryKey.SourceBilling.Equals("M") || doc.ExternalDocumentPrimaryKey.SourceBilling.Equals("D")))
			{
				// Applies to an external document whose SourceBilling is "M" or "D". The creation
				// and close dates both take the external CreationDate as a quoted 'yyyy-MM-dd
				// HH:mm:ss' literal, while the session date is kept from each temp line.
				query = query.Replace("<<CREATIONDATE>>", "'" + Convert.ToDateTime(doc.ExternalDocumentPrimaryKey.CreationDate).ToString("yyyy-MM-dd HH:mm:ss") + "'");
				query = query.Replace("<<CLOSEDATE>>", "'" + Convert.ToDateTime(doc.ExternalDocumentPrimaryKey.CreationDate).ToString("yyyy-MM-dd HH:mm:ss") + "'");
				query = query.Replace("<<SESSIONDATE>>", "TmpDocumentsTables.SessionDate");
			}
			else//Se nao existe doc externo
			{
				// When a document is being re-edited, all three dates use the re-edit close day
				// joined to the current clock time. For example, that day plus the time at the
				// call, such as 14:05:09, becomes 'day 14:05:09'.
				if(GlobalVars.GlobalReEditDocumentNumber > 0)
				{
					query = query.Replace("<<CREATIONDATE>>", "'" + GlobalVars.GlobalReEditCloseDate.ToString("yyyy-MM-dd") + " " + DateTime.Now.ToString("HH:mm:ss") + "'");
					query = query.Replace("<<SESSIONDATE>>", "'" + GlobalVars.GlobalReEditCloseDate.ToString("yyyy-MM-dd") + " " + DateTime.Now.ToString("HH:mm:ss") + "'");
					query = query.Replace("<<CLOSEDATE>>", "'" + GlobalVars.GlobalReEditCloseDate.ToString("yyyy-MM-dd") + " " + DateTime.Now.ToString("HH:mm:ss") + "'");
				}
				else if(GlobalVars.GlobalCurrentDocumentDate != DateTime.MinValue)
				{
					// When a document date has been set (it is not DateTime.MinValue), it is used
					// the same way: that day plus the current time for creation, session and close
					// dates.
					query = query.Replace("<<CREATIONDATE>>", "'" + GlobalVars.GlobalCurrentDocumentDate.ToString("yyyy-MM-dd") + " " + DateTime.Now.ToString("HH:mm:ss") + "'");
					query = query.Replace("<<SESSIONDATE>>", "'" + GlobalVars.GlobalCurrentDocumentDate.ToString("yyyy-MM-dd") + " " + DateTime.Now.ToString("HH:mm:ss") + "'");
					query = query.Replace("<<CLOSEDATE>>", "'" + GlobalVars.GlobalCurrentDocumentDate.ToString("yyyy-MM-dd") + " " + DateTime.Now.ToString("HH:mm:ss") + "'");
				}
				else
				{
					// With no override, the creation and session dates are kept per line from the
					// temp table, and only the close date comes from the header's CreationDate
					// with its time.
					query = query.Replace("<<CREATIONDATE>>", "TmpDocumentsTables.CreationDate");
					query = query.Replace("<<SESSIONDATE>>", "TmpDocumentsTables.SessionDate");
					query = query.Replace("<<CLOSEDATE>>", "'" + doc.CreationDate.ToString("yyyy-MM-dd HH:mm:ss") + "'");
				}
			}

			// Only the entity key is bound as a parameter. A null EntityKeyId is stored as an
			// empty string rather than NULL.
			SqliteParameter[] parameters = new SqliteParameter[1];
			parameters[0] = new SqliteParameter("@p_entityKeyId", DbType.String);
			parameters[0].Value = doc.EntityKeyId ?? string.Empty;
						
			// Returns true when the command reports a positive affected-row count, and false
			// otherwise.
			return (Db.CurrentDatabase.ExecuteCommand(query, parameters) > 0);
		}
		/// <summary>
		/// Pushes per-tax rounding differences into the stored body lines so that line totals match
		/// the rounded document totals. For each TaxValue with a non-zero NetRoundValue or
		/// TotalRoundValue, it first tries to subtract the whole difference from one matching line.
		/// If no line can take it, it applies the difference one smallest currency unit at a time.
		/// The caller's TaxValue objects are decremented in that fallback. Returns false only when
		/// an exception is logged.
		/// </summary>
		public bool AdjustMatchDocumentBody(DocumentHeaderBE header, List<TaxValue> taxValueList, string tableName)
		{
			try
			{
				foreach (TaxValue tax in taxValueList)
				{
					// Taxes with no rounding difference are skipped entirely and issue no query.
					if (Math.Abs(tax.NetRoundValue) > 0 || Math.Abs(tax.TotalRoundValue) > 0)
					{
						SqliteParameter[] pars = new SqliteParameter[6];

						// The inner SELECT with LIMIT 1 picks exactly one line of this document
						// and tax that stays positive after the subtraction, keeps net ≤ total,
						// and is not item '9017'. In SQLite, every SET expression reads the row's
						// old values, so each formula repeats "TotalAmount - (@p_totalAmount)"
						// instead of reading the updated column. Example with 2 decimals: total
						// 12.32, net 10.01, total diff 0.02 and net diff 0.01 give total 12.30,
						// net 10.00 and TotalTaxAmount 2.30. TaxAmount is then 2.30 minus
						// SecondTaxAmount.
						string query =
							" UPDATE <<TABLENAME>>  SET " + 
							"	TotalAmount = TotalAmount - (@p_totalAmount), " + 
							"	TotalNetAmount = TotalNetAmount - (@p_totalNetamount), " + 
							"	TotalTaxAmount = Round((TotalAmount - (@p_totalAmount)) - (TotalNetAmount - (@p_totalNetamount))," + header.OriginalCurrency.DecimalPlaces + "), " + 
							"	TaxAmount = Round(((TotalAmount - (@p_totalAmount)) - (TotalNetAmount - (@p_totalNetamount)) - SecondTaxAmount)," + header.OriginalCurrency.DecimalPlaces + "), " +
                            "   HeaderDiscountAmount = Total - (TotalAmount - (@p_totalAmount)), " +
                            "   TotalDiscounts = (TotalDiscounts - HeaderDiscountAmount) + Total - (TotalAmount - (@p_totalAmount))" + 
						" WHERE id =(" +
                            "              SELECT id " +
                            "               FROM <<TABLENAME>>" +
                            "             WHERE    DocumentTypeId = @p_documentTypeId " + 
                            "   and SerieId = @p_serieId " + 
							"	and Number = @p_number " + 
							"	and TaxId = @p_taxId " + 
							"	and TotalNetAmount - (@p_totalNetamount) > 0 " + 
							"	and TotalAmount - (@p_totalAmount) > 0 " +
                            "   and TotalNetAmount - (@p_totalNetamount) <= TotalAmount - (@p_totalAmount) " +
                            "   and ItemKeyId <> '9017' LIMIT 1); ";

						// The table name is spliced in as text, and the same name is used in both
						// the UPDATE and its subquery.
						query = query.Replace ("<<TABLENAME>>", tableName);

						pars[0] = new SqliteParameter("@p_documentTypeId", DbType.Int32);
						pars[0].Value = header.DocumentTypeId;

						pars[1] = new SqliteParameter("@p_serieId", DbType.Int32);
						pars[1].Value = header.SerieId;

						pars[2] = new SqliteParameter("@p_number", DbType.Int32);
						pars[2].Value = header.Number;

						pars[3] = new SqliteParameter("@p_taxId", DbType.Int32);
						pars[3].Value = tax.Id;

						// These decimal differences are subtracted. A positive value lowers the
						// line's amounts and a negative value raises them.
						pars[4] = new SqliteParameter("@p_totalNetamount", DbType.Decimal);
						pars[4].Value = tax.NetRoundValue;

						pars[5] = new SqliteParameter("@p_totalAmount", DbType.Decimal);
						pars[5].Value = tax.TotalRoundValue;

						int rowsChange = Db.CurrentDatabase.ExecuteCommand(query, pars);

						// No single line could absorb the whole difference. The code falls back to
						// steps of one smallest currency unit: val = 10^-DecimalPlaces, so 2
						// decimals give 0.01. Each step's sign follows the sign of its remaining
						// difference.
						if (rowsChange == 0) 
						{
							decimal val = (decimal)Math.Pow(10, -1 * header.OriginalCurrency.DecimalPlaces);
							// If a difference is zero, its step takes the negative sign. That step
							// is never used, because the loop checks Abs > 0 before applying it.
							decimal tempNetValue = tax.NetRoundValue > 0 ? val : -1 * val;
							decimal tempTotalValue = tax.TotalRoundValue > 0 ? val : -1 * val;
							
							bool firstCycle = false;
							// The enclosing check already guarantees a non-zero difference here,
							// so the loop is always entered at least once.
							if (Math.Abs(tax.NetRoundValue) > 0 || Math.Abs(tax.TotalRoundValue) > 0) {
								firstCycle = true;
							}
							// Each pass applies one unit to whichever differences remain and
							// subtracts that unit from the TaxValue. For example, NetRoundValue
							// 0.03 with 2 decimals takes three passes of 0.01, provided the UPDATE
							// finds a row each time.
							while (firstCycle)
							{
								if (Math.Abs(tax.NetRoundValue) > 0)
								{
									// This constructor takes the value directly, so the parameter
									// type is inferred from the decimal.
									pars [4] = new SqliteParameter ("@p_totalNetamount", tempNetValue);
									tax.NetRoundValue -= tempNetValue;
								}
								else
								{
									// A zero parameter leaves that column unchanged while the
									// other difference keeps moving.
									pars [4] = new SqliteParameter ("@p_totalNetamount", DbType.Decimal);
									pars [4].Value = 0m;
								}
								if (Math.Abs(tax.TotalRoundValue) > 0)
								{
									pars [5] = new SqliteParameter ("@p_totalAmount", tempTotalValue);
									tax.TotalRoundValue -= tempTotalValue;
								}
								else
								{
									pars [5] = new SqliteParameter ("@p_totalAmount", DbType.Decimal);
									pars [5].Value = 0m;
								}

								rowsChange = Db.CurrentDatabase.ExecuteCommand (query, pars);

								// The loop stops once both differences reach zero, or as soon as
								// an update changes no row.
								if ((Math.Abs (tax.NetRoundValue) <= 0 && Math.Abs (tax.TotalRoundValue) <= 0) || rowsChange <= 0)
								{
									firstCycle = false;
									break;
								}
							}							
						}
					}
				}
                // Returns true even when part of a difference could not be placed on any line.
                return true;
			}catch(Exception ex)
			{
				// Any database error is logged and reported as false instead of being thrown.
				Log.Write (ex);
                return false;
			}
		}
		/// <summary>
		/// Roll back documents bodys.
		/// </summary>
		/// <param name="fromTableName">From table name.</param>
		/// <param name="doc">Document header.</param>
		/// <param name="toTableName">To table name.</param>
		public bool RollBackDocumentsBodys(string fromTableName, DocumentHeaderBE doc, string toTableName)
		{
			try
			{
				// Reads the source table's columns and leaves out Id, so the destination assigns
				// its own ids. A comma is appended after every column whose index is not the last
				// one.
				List<string> bodyFildsList = GetTableColumns(fromTableName);
				string bodys_fields = string.Empty;
				for (int i = 0; i < bodyFildsList.Count; i++)
				{
					if (bodyFildsList[i] != "Id")
					{

						bodys_fields += bodyFildsList[i];
						
						if (i < bodyFildsList.Count - 1)
						{
							bodys_fields += ",";
						}
					}
				}
				
				// Copies the document's rows, matched by type, serie, number and guid, into the
				// destination table. It then deletes the source rows carrying that DocumentGuid.
				string roll_back_query = "INSERT INTO <<TOTABLENAME>> ( <<BODYFILDS>> ) " +
					"SELECT <<BODYFILDS>> FROM <<FROMTABLENAME>> " + 
					"WHERE DocumentTypeId = @p_documentTypeId and SerieId = @p_serieId and Number = @p_number and DocumentGuid = @p_documentGuid;" + 
					"DELETE FROM <<FROMTABLENAME>> WHERE DocumentGuid = @p_documentGuid and DocumentGuid = @p_documentGuid;";

				// A null or empty destination turns this into a plain delete of the document's
				// rows with no copy.
				if (string.IsNullOrEmpty (toTableName)) 
				{
					roll_back_query = "DELETE FROM <<FROMTABLENAME>> WHERE DocumentTypeId = @p_documentTypeId and SerieId = @p_serieId and Number = @p_number and DocumentGuid = @p_documentGuid;";
				}

				// One column list serves both sides of the copy, so the destination must have
				// every column of the source except Id.
				roll_back_query = roll_back_query.Replace("<<BODYFILDS>>", bodys_fields);
				roll_back_query = roll_back_query.Replace("<<TOTABLENAME>>", toTableName);
				roll_back_query = roll_back_query.Replace("<<FROMTABLENAME>>", fromTableName);
				
				SqliteParameter[] parameters = new SqliteParameter[4];
				
				parameters[0] = new SqliteParameter("@p_documentTypeId", DbType.Int32);
				parameters[0].Value = doc.DocumentTypeId; 
				
				parameters[1] = new SqliteParameter("@p_serieId", DbType.Int32);
				parameters[1].Value = doc.SerieId; 
				
				parameters[2] = new SqliteParameter("@p_number", DbType.Int32);
				parameters[2].Value = doc.Number; 
				
				parameters[3] = new SqliteParameter("@p_documentGuid", DbType.String);
				// The guid is compared in its ToString form, so the stored DocumentGuid must use
				// the same text format.
				parameters[3].Value = doc.Guid.ToString(); 
				
				// Returns true when the command reports a positive affected-row count.
				return (Db.CurrentDatabase.ExecuteCommand(roll_back_query, parameters) > 0);
			}catch(Exception ex)
			{
				// Errors are logged and then rethrown, so the caller still sees the failure.
				Log.Write(ex);
				throw ex;
			}
		}
		/// <summary>
		/// Move from tmp tables to document bodys open tables.
		/// </summary>
		public void MoveToDocumentsBodysOpen()
		{
			try
			{
				// This column list includes Id, so rows keep their temp-table ids in
				// DocumentsBodysOpen. Every listed column must exist in both tables.
				string fields = "Id, " +
					" Session, " +
					" Shift, " +
					" Terminal, " +
					" NumDocCX, " +
					" SaleZoneAreaObjectId, " +
					" SerieId, " +
					" Number, " +
					" OrderNumber, " +
					" SessionDate, " +
					" CreationUserId, " +
					" CreationDate, " +
					" CloseUserId, " +
					" CloseDate, " +
					" SortNumber, " +
					" SortLevel, " +
					" EntityKeyId, " +
					" ItemKeyId, " +
					" ItemGroupId, " +
					" ItemDescription, " +
					" ItemType, " +
					" Quantity, " +
					" RetailPrice, " +
					" TaxId, " +
					" TaxValue, " +
					" Discount, " +
					" DiscountValue, " +
					" TotalIncome, " +
					" TotalTaxes, " +
					" TotalDiscounts, " +
					" Total, " +
					" PaymentType, " +
					" Deleted, " +
					" DeletedDate, " +
					" Bar, " +
					" DocumentTypeId, " +
					" IdShop, " +
					" ReasonsCancellation, " +
					" Observation, " +
					" IsOffer, " +
					" SortKey, " +
					" HoldingTaxValue, " +
					" TotalHoldingTaxes, " +
					" CurrencyId, " +
					" CurrencyRate, " +
					" PaymentDivisionDiscount, " +
					" ServiceTaxValue, " +
					" ServiceTaxUserId, " +
										
					" DocumentGuid, " + 
					" Guid, " + 
					" ParentGuid, " + 
					" NetPrice, " + 
					
					" OriginWarehouse, " +
					" DestinationWarehouse, " +
					
					" DiscountPercent1, " +
					" DiscountPercent2, " +
					" DiscountPercent3, " +
					
					" TotalNetAmount, " +
					" TotalTaxAmount, " + 
					" TotalAmount, " +
					" TaxPointDate, " +
					" HeaderDiscountAmount, " +

					" StockFlow, " + 
					" StockBehavior, " +
					" TaxAmount, " +
					" SecondTaxAmount, " +
					" SecondTaxId, " +
					" SecondTaxValue, " +
					" Measure1, " +
					" Measure2, " +
					" Measure3 "; 
												
				// Copies every row of TmpDocumentsTables with no filter, whatever its table or
				// terminal.
				string open_query = "INSERT INTO DocumentsBodysOpen ( <<BODYFILDS>> ) " + 
					"SELECT <<BODYFILDS>> FROM TmpDocumentsTables;";
				
				open_query = open_query.Replace("<<BODYFILDS>>", fields);
				
				Db.CurrentDatabase.ExecuteCommand(open_query);
				
				// Empties the whole temp table as a separate command. If the insert throws,
				// control jumps to the catch, so the rows are not deleted.
				string delete_query = "DELETE FROM TmpDocumentsTables";
				
				Db.CurrentDatabase.ExecuteCommand(delete_query);
			}catch(Exception ex)
			{
				// Failures are only logged, and the caller gets no signal that rows were not
				// moved.
				Log.Write (ex);
			}
		}
		/// <summary>
		/// Move from tmp tables to document bodys tables.
		/// </summary>
		/// <param name="terminal">Terminal.</param>
		public void MoveFromTablesToTmp(int terminal)
		{
			try
			{
				// Id is left out here, so the per-terminal table generates new ids for the copied
				// rows.
				string fields =  
					" Session, " +
					" Shift, " +
					" Terminal, " +
					" NumDocCX, " +
					" SaleZoneAreaObjectId, " +
					" SerieId, " +
					" Number, " +
					" OrderNumber, " +
					" SessionDate, " +
					" CreationUserId, " +
					" CreationDate, " +
					" CloseUserId, " +
					" CloseDate, " +
					" SortNumber, " +
					" SortLevel, " +
					" EntityKeyId, " +
					" ItemKeyId, " +
					" ItemGroupId, " +
					" ItemDescription, " +
					" ItemType, " +
					" Quantity, " +
					" RetailPrice, " +
					" TaxId, " +
					" TaxValue, " +
					" Discount, " +
					" DiscountValue, " +
					" TotalIncome, " +
					" TotalTaxes, " +
					" TotalDiscounts, " +
					" Total, " +
					" PaymentType, " +
					" Deleted, " +
					" DeletedDate, " +
					" Bar, " +
					" DocumentTypeId, " +
					" IdShop, " +
					" ReasonsCancellation, " +
					" Observation, " +
					" IsOffer, " +
					" SortKey, " +
					" HoldingTaxValue, " +
					" TotalHoldingTaxes, " +
					" CurrencyId, " +
					" CurrencyRate, " +
					" PaymentDivisionDiscount, " +
					" ServiceTaxValue, " +
					" ServiceTaxUserId, " +
										
					" DocumentGuid, " + 
					" Guid, " + 
					" ParentGuid, " + 
					" NetPrice, " + 
					
					" OriginWarehouse, " +
					" DestinationWarehouse, " +

					" DiscountPercent1, " +
					" DiscountPercent2, " +
					" DiscountPercent3, " +

					" TotalNetAmount, " +
					" TotalTaxAmount, " + 
					" TotalAmount, " +
					" TaxPointDate, " +
					" HeaderDiscountAmount, " +

					" StockFlow, " + 
					" StockBehavior, " +
					" TaxAmount, " +
					" SecondTaxAmount, " +
					" SecondTaxId, " +
					" SecondTaxValue, " +
					" Measure1, " +
					" Measure2, " +
					" Measure3 "; 
												
				// The target table name is built from the terminal argument, while the row filter
				// compares SaleZoneAreaObjectId with IniFile.Terminal.
				string insert_query = "INSERT INTO TmpDocumentsBodys" + terminal + " " + 
					" ( <<BODYFILDS>> ) SELECT <<BODYFILDS>> FROM TmpDocumentsTables Where SaleZoneAreaObjectId = " + IniFile.Terminal + ";";
				
				insert_query = insert_query.Replace("<<BODYFILDS>>", fields);
				
				Db.CurrentDatabase.ExecuteCommand(insert_query);
				
				// Removes the moved lines from the working table, filtering SaleZoneAreaObjectId
				// by the terminal argument.
				string delete_query = "DELETE FROM TmpDocumentsTables Where SaleZoneAreaObjectId = " + terminal + ";";
				
				Db.CurrentDatabase.ExecuteCommand(delete_query);
			}catch(Exception ex)
			{
				// Errors are logged and swallowed. If the insert fails, the delete is skipped.
				Log.Write (ex);
			}
		}
        /// <summary>
        /// Updates the documents menu.
        /// </summary>
		/// <param name="boardNumber">Board number.</param>
        public int UpdateDocumentsMenu(int boardNumber)
        {
            try
            {
                string query =
				" UPDATE TmpDocumentsTables " +
                            " SET " +
							"     RetailPrice = RetailPrice - ifnull(" +
							"								( " +
							"								SELECT sum( RetailPrice ) " +
							"								FROM TmpDocumentsTables x " +
							"								WHERE x.ItemType <> 4 AND x.SortLevel = TmpDocumentsTables.SortLevel and x.SaleZoneAreaObjectId = " + boardNumber + " " +
							"								GROUP BY SortLevel " +
							"								) , 0), " +
							"     Total = Quantity * RetailPrice " +
							"				- ifnull( " +
							"								( " +
							"								SELECT sum( RetailPrice ) " +
							"								FROM TmpDocumentsTables x " +
							"								WHERE x.ItemType <> 4 " +
							"								AND x.SortLevel = TmpDocumentsTables.SortLevel " +
							"								AND x.SaleZoneAreaObjectId = " + boardNumber + " " +
							"								GROUP BY SortLevel " +
							"								) ,0) - " + 
							"             (TotalDiscounts - ifnull( " +
							"								( " +
							"								SELECT sum( TotalDiscounts ) " +
							"								FROM TmpDocumentsTables x WHERE x.ItemType <> 4 " +
							"								AND x.SortLevel = TmpDocumentsTables.SortLevel AND x.SaleZoneAreaObjectId = " + boardNumber + " " +
							"								GROUP BY SortLevel ),0)) " +
							",     TotalTaxes = round " +
							"(" +
							"((RetailPrice - ifnull " +
							"(" +
							"( " +
							"SELECT sum( RetailPrice ) " +
							"FROM TmpDocumentsTables x " +
							"WHERE x.ItemType <> 4 " +
							"AND x.SortLevel = TmpDocumentsTables.SortLevel and x.SaleZoneAreaObjectId = " + boardNumber + " " +
							"GROUP BY SortLevel " +
							"), 0 " +
							")) * Quantity) " +
							"- (((RetailPrice - ifnull " +
							"(" +
							"( " +
							"SELECT sum( RetailPrice ) " +
							"FROM TmpDocumentsTables x " +
							"WHERE x.ItemType <> 4 " +
							"AND x.SortLevel = TmpDocumentsTables.SortLevel and x.SaleZoneAreaObjectId = " + boardNumber + " " +
							"GROUP BY SortLevel " +
							"),0 " +
							")) * Quantity) / (1+ ((TaxValue + SecondTaxValue) * 0.01))) + 0.000000, 6)" +
							",     TotalIncome = round " +
							"( (Quantity * RetailPrice - ifnull " +
							"(" +
							"( " +
							"SELECT sum( RetailPrice ) " +
							"FROM TmpDocumentsTables x " +
							"WHERE x.ItemType <> 4 " +
							"AND x.SortLevel = TmpDocumentsTables.SortLevel and x.SaleZoneAreaObjectId = " + boardNumber + " " +
							"GROUP BY SortLevel " +
							"),0 " +
							")) " +
							"- (((RetailPrice - ifnull " +
							"(" +
							"( " +
							"SELECT sum( RetailPrice ) " +
							"FROM TmpDocumentsTables x " +
							"WHERE x.ItemType <> 4 " +
							"AND x.SortLevel = TmpDocumentsTables.SortLevel and x.SaleZoneAreaObjectId = " + boardNumber + " " +
							"GROUP BY SortLevel " +
							"), 0 " +
							")) * Quantity) " +
							"- (((RetailPrice - ifnull " +
							"(" +
							"( " +
							"SELECT sum( RetailPrice ) " +
							"FROM TmpDocumentsTables x " +
							"WHERE x.ItemType <> 4 " +
							"AND x.SortLevel = TmpDocumentsTables.SortLevel and x.SaleZoneAreaObjectId = " + boardNumber + " " +
							"GROUP BY SortLevel " +
							"), 0) " +
							") * Quantity) / (1+ ((TaxValue + SecondTaxValue)* 0.01)))) + 0.000000, 6) " +
							" WHERE " +
							"     SortLevel > 1 AND " +
							"     ItemType = 4 AND " +
							"     SaleZoneAreaObjectId = " + boardNumber + "; " +
							
							" UPDATE tmpdocumentstables " +
							" 			SET " +
							" 			discountvalue = ifnull((SELECT " +
							" 			discountvalue " +
							" 			FROM " +
							" 			tmpdocumentstables y " +
							" 			WHERE " +
							" 			y.SortLevel = tmpdocumentstables.SortLevel " +
							" 			AND ItemType = 4 " +
							" 			AND SalezoneAreaObjectId = " + boardNumber + "),0) " +
							" 			WHERE " +
							" 			SalezoneAreaObjectId = " + boardNumber + ""+
							" 			 AND ItemType <> 4 " +
							" 			 AND SortLevel > 1; ";

				// Returns the affected-row count reported by the command, or 0 when an exception
				// is logged. A 0 is therefore also what a board with no matching lines returns.
				return Db.CurrentDatabase.ExecuteCommand(query);
            }catch(Exception ex)
            {
                Log.Write(ex);
				return 0;
            }
        }
        /// <summary>
        /// Downgrades the documents menu.
        /// </summary>
		/// <param name="boardNumber">Board number.</param>
        public int DowngradeDocumentsMenu(int boardNumber)
        {
            try
            {
                // Mirrors UpdateDocumentsMenu with the sign flipped: it adds the other lines'
                // summed RetailPrice and TotalDiscounts back onto the header line before
                // recomputing the totals. Example: header price 5 with other lines summing 10
                // becomes 15. If the other lines are unchanged, this restores the RetailPrice that
                // the update subtracted. The second statement again copies the header's
                // discountvalue to the lines at that SortLevel.
                string query =
                " UPDATE TmpDocumentsTables " +
                            " SET " +
							"     RetailPrice = RetailPrice + ifnull(" +
							"								( " +
							"								SELECT sum( RetailPrice ) " +
							"								FROM TmpDocumentsTables x " +
							"								WHERE x.ItemType <> 4 AND x.SortLevel = TmpDocumentsTables.SortLevel and x.SaleZoneAreaObjectId = " + boardNumber + " " +
							"								GROUP BY SortLevel " +
							"								) , 0), " +
                            "     Total = Quantity * RetailPrice " +
							"				+ ifnull( " +
							"								( " +
							"								SELECT sum( RetailPrice ) " +
							"								FROM TmpDocumentsTables x " +
							"								WHERE x.ItemType <> 4 " +
							"								AND x.SortLevel = TmpDocumentsTables.SortLevel " +
							"								AND x.SaleZoneAreaObjectId = " + boardNumber + " " +
							"								GROUP BY SortLevel " +
							"								) ,0) - " + 
							"             (TotalDiscounts + ifnull( " +
							"								( " +
							"								SELECT sum( TotalDiscounts ) " +
							"								FROM TmpDocumentsTables x WHERE x.ItemType <> 4 " +
							"								AND x.SortLevel = TmpDocumentsTables.SortLevel AND x.SaleZoneAreaObjectId = " + boardNumber + " " +
							"								GROUP BY SortLevel ),0)) " +
							",     TotalTaxes = round " +
							"(" +
							"((RetailPrice + ifnull " +
							"(" +
							"( " +
							"SELECT sum( RetailPrice ) " +
							"FROM TmpDocumentsTables x " +
							"WHERE x.ItemType <> 4 " +
							"AND x.SortLevel = TmpDocumentsTables.SortLevel and x.SaleZoneAreaObjectId = " + boardNumber + " " +
							"GROUP BY SortLevel " +
							"), 0 " +
							")) * Quantity) " +
							"- (((RetailPrice + ifnull " +
							"(" +
							"( " +
							"SELECT sum( RetailPrice ) " +
							"FROM TmpDocumentsTables x " +
							"WHERE x.ItemType <> 4 " +
							"AND x.SortLevel = TmpDocumentsTables.SortLevel and x.SaleZoneAreaObjectId = " + boardNumber + " " +
							"GROUP BY SortLevel " +
							"),0 " +
							")) * Quantity) / (1+ ((TaxValue + SecondTaxValue) * 0.01))) + 0.000000, 6)" +
							",     TotalIncome = round " +
							"( (Quantity * RetailPrice + ifnull " +
							"(" +
							"( " +
							"SELECT sum( RetailPrice ) " +
							"FROM TmpDocumentsTables x " +
							"WHERE x.ItemType <> 4 " +
							"AND x.SortLevel = TmpDocumentsTables.SortLevel and x.SaleZoneAreaObjectId = " + boardNumber + " " +
							"GROUP BY SortLevel " +
							"),0 " +
							")) " +
							"- (((RetailPrice + ifnull " +
							"(" +
							"( " +
							"SELECT sum( RetailPrice ) " +
							"FROM TmpDocumentsTables x " +
							"WHERE x.ItemType <> 4 " +
							"AND x.SortLevel = TmpDocumentsTables.SortLevel and x.SaleZoneAreaObjectId = " + boardNumber + " " +
							"GROUP BY SortLevel " +
							"), 0 " +
							")) * Quantity) " +
							"- (((RetailPrice + ifnull " +
							"(" +
							"( " +
							"SELECT sum( RetailPrice ) " +
							"FROM TmpDocumentsTables x " +
							"WHERE x.ItemType <> 4 " +
							"AND x.SortLevel = TmpDocumentsTables.SortLevel and x.SaleZoneAreaObjectId = " + boardNumber + " " +
							"GROUP BY SortLevel " +
							"), 0) " +
							") * Quantity) / (1+ ((TaxValue + SecondTaxValue) * 0.01)))) + 0.000000, 6) " +
                            " WHERE " +
                            "     SortLevel > 1 AND " +
                            "     ItemType = 4 AND " +
							"     SaleZoneAreaObjectId = " + boardNumber + "; " +
							
							" UPDATE tmpdocumentstables " +
							" 			SET " +
							" 			discountvalue = ifnull((SELECT " +
							" 			discountvalue " +
							" 			FROM " +
							" 			tmpdocumentstables y " +
							" 			WHERE " +
							" 			y.SortLevel = tmpdocumentstables.SortLevel " +
							" 			AND ItemType = 4 " +
							" 			AND SalezoneAreaObjectId = " + boardNumber + "),0) " +
							" 			WHERE " +
							" 			SalezoneAreaObjectId = " + boardNumber + ""+
							" 			 AND ItemType <> 4 " +
							" 			 AND SortLevel > 1; ";
				
				// Same return rule as the update: the affected-row count, or 0 after a logged
				// exception.
				return Db.CurrentDatabase.ExecuteCommand(query);
            }catch(Exception ex)
            {
                Log.Write(ex);
				return 0;
            }
        }
		public void UpdateHoldingTaxes(DocumentHeaderBE document, string tableName)
		{
			// For the document's ItemType 5 lines, sets the holding tax rate and computes
			// TotalHoldingTaxes as TotalIncome × rate / 100. The .000000 literals force real
			// arithmetic, so an integer rate is not truncated by SQLite integer division. Example:
			// TotalIncome 200 at rate 25 gives 50.
			string query = @"update <<TABLENAME>> 
 set 
	HoldingTaxValue = @p_taxValue, 
	TotalHoldingTaxes =  TotalIncome * (((@p_taxValue) + 0.000000) / 100.000000)
 where 
	Number = @p_number and 
	SerieId = @p_serieId and 
	DocumentTypeId = @p_documentTypeId and 
	ItemType = 5; ";
			
			query = query.Replace("<<TABLENAME>>", tableName);
			SqliteParameter[] paramters = new SqliteParameter[4];
			// These parameters use the value constructor, so each one's type is inferred from the
			// document field.
			paramters[0] = new SqliteParameter("@p_taxValue", document.HoldingTaxValue);
			paramters[1] = new SqliteParameter("@p_number", document.Number);
			paramters[2] = new SqliteParameter("@p_serieId", document.SerieId);
			paramters[3] = new SqliteParameter("@p_documentTypeId", document.DocumentTypeId);
			
			try
			{
				// Runs through the class's own ExecuteCommand rather than Db.CurrentDatabase, and
				// the affected-row count is not returned.
				ExecuteCommand(query, paramters);
			}catch(Exception ex)
			{
				// Errors are logged and rethrown, so the caller must handle the failure.
				Log.Write(ex);
				throw ex;
			}
		}

	}
}
