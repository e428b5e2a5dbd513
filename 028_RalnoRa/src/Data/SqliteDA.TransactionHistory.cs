/*
 * Reads and writes four SQLite tables: TransactionHistory, BarPrices, ReasonsCancellation and
 * XConfigExtraPrinters. Each method builds SQL text and, where needed, an array of named
 * SqliteParameter values. It hands them to the shared ExecuteCommand, GetDataRow or GetDataTable
 * helpers of SqliteDA, then copies the result rows column by column into new entity objects.
 * Readers copy a column only when it is not NULL, so a NULL column leaves the property at the
 * entity's default. The writers and single-row readers log a failure through Log.Write and rethrow
 * it. The two SelectAll methods log the failure and return null instead, and GetAllBarPrices has
 * no handler of its own.
 */
using System; 
using System.Data; 

using Mono.Data.Sqlite;
using System.Collections.Generic;
using System.Xml.Serialization;

using RalnoRa.Data;
using RalnoRa.Entities; 
using RalnoRa.Utils; 

namespace RalnoRa.Data
{
	// Summary
	//	Data acess class
	public partial class SqliteDA
	{ 
		#region	TransactionHistory 

		// Summary
		//	Update a TransactionHistoryBE in database table (TransactionHistory)
		public int TransactionHistoryUpdate(TransactionHistoryBE transactionHistor)
		{
			// There are eleven slots, one per placeholder in the UPDATE below. Every column except
			// Id is overwritten from the entity, so a property left at its default is stored as
			// that default.
			var sqLiteParameter = new SqliteParameter[11];
            
            // Id appears only in the WHERE clause. An Id with no matching row changes no rows
            // instead of raising an error.
            var sqlStringCommand = "Update TransactionHistory " + 
                    "   Set        InitialTable = @p_initialTable, FinalTable = @p_finalTable, Employee = @p_employee, ItemKeyId = @p_itemKeyId " + 
                    "       , Date = @p_date, Function = @p_function, Quantity = @p_quantity, TransactionValue = @p_transactionValue " + 
                    "        , EntityKeyId = @p_entityKeyId, EntityDescription = @p_entityDescription " + 
                    "    Where        Id = @p_id;";
			
			try 
			{
				// Parameters are matched by name, not by position. That is why @p_id can sit at
				// index 0 while it is the last placeholder in the SQL text.
				sqLiteParameter[0] = new SqliteParameter("@p_id", DbType.Int32);
				sqLiteParameter[0].Value = transactionHistor.Id;
				sqLiteParameter[1] = new SqliteParameter("@p_initialTable", DbType.Int32);
				sqLiteParameter[1].Value = transactionHistor.InitialTable;
				sqLiteParameter[2] = new SqliteParameter("@p_finalTable", DbType.Int32);
				sqLiteParameter[2].Value = transactionHistor.FinalTable;
				sqLiteParameter[3] = new SqliteParameter("@p_employee", DbType.Int32);
				sqLiteParameter[3].Value = transactionHistor.Employee;
				sqLiteParameter[4] = new SqliteParameter("@p_itemKeyId", DbType.String);
				sqLiteParameter[4].Value = transactionHistor.ItemKeyId;
				sqLiteParameter[4].Size = 25;
				// Date is bound as DbType.Date. The readers below turn it back into a DateTime by
				// calling Convert.ToDateTime on the column's string form.
				sqLiteParameter[5] = new SqliteParameter("@p_date", DbType.Date);
				sqLiteParameter[5].Value = transactionHistor.Date;
				sqLiteParameter[6] = new SqliteParameter("@p_function", DbType.String);
				sqLiteParameter[6].Value = transactionHistor.Function;
				sqLiteParameter[7] = new SqliteParameter("@p_quantity", DbType.Decimal);
				sqLiteParameter[7].Value = transactionHistor.Quantity;
				sqLiteParameter[8] = new SqliteParameter("@p_transactionValue", DbType.Decimal);
				sqLiteParameter[8].Value = transactionHistor.TransactionValue;
				sqLiteParameter[9] = new SqliteParameter("@p_entityKeyId", DbType.String);
				sqLiteParameter[9].Value = transactionHistor.EntityKeyId;
				sqLiteParameter[10] = new SqliteParameter("@p_entityDescription", DbType.String);
				sqLiteParameter[10].Value = transactionHistor.EntityDescription;
				
				// The int from the shared ExecuteCommand helper is passed back to the caller
				// unchanged.
				return ExecuteCommand(sqlStringCommand, sqLiteParameter);
			} 
			catch (Exception ex) 
			{	
				// The exception is logged and then rethrown, so the caller still sees the failure
				// and has to handle it.
				Log.Write(ex);
				throw ex;
			} 
		}		
		// Summary
		//	Delete a TransactionHistoryBE in database table (TransactionHistory)
		// Return
		//	int: equals to 0 when no registers were deleted and different of 0 when  a register was deleted
		public int TransactionHistoryDelete(TransactionHistoryBE transactionHistor)
		{
			// Only Id is read from the passed entity; none of its other properties affect which
			// row is removed.
			var sqLiteParameter = new SqliteParameter[1];
			
			var sqlStringCommand = "Delete from TransactionHistory " +
				"Where " + 
					"Id = @p_id;";
			
			try 
			{
				sqLiteParameter[0] = new SqliteParameter("@p_id", DbType.Int32);
				sqLiteParameter[0].Value = transactionHistor.Id;
				
				return ExecuteCommand(sqlStringCommand, sqLiteParameter);
			} 
			catch (Exception ex) 
			{	
				Log.Write(ex);
				throw ex;
			} 
		}
		// Summary
		// 	Get a TransactionHistoryBE in database table (TransactionHistory)
		public TransactionHistoryBE TransactionHistorySelect(int transactionHistorId)
		{ 
			// A single named parameter carries the key for the WHERE clause.
			var sqLiteParamet = new SqliteParameter[1];
			// This instance is only a starting value. A fresh one is built once a row is found,
			// and null is returned when none is.
			var transactionHistor = new TransactionHistoryBE();

			// This is the shared out target for both decimal parses below.
			decimal decimalOut = 0;

			// ifnull turns a NULL Quantity or TransactionValue into 0 inside SQLite. The IsNull
			// checks for those two columns therefore never skip them, and a stored NULL reads back
			// as 0.
			var sqlStringCommand = "Select " +
                    "Id, InitialTable, FinalTable, Employee, ItemKeyId, Date, Function, ifnull(Quantity,0) as Quantity, ifnull(TransactionValue,0) as TransactionValue " +
                    ", EntityKeyId, EntityDescription " +
                    "From TransactionHistory " +
				"Where " + 
					"Id = @p_id;";
            
			try 
			{ 
				sqLiteParamet[0] = new SqliteParameter("@p_id", DbType.Int32);
				sqLiteParamet[0].Value = transactionHistorId; 
				 
				// A null result from GetDataRow is treated as "no row with this Id", and the
				// method returns null instead of throwing.
				var datarow = GetDataRow(sqlStringCommand, sqLiteParamet);
				if (datarow != null)
				{
					transactionHistor = new TransactionHistoryBE();

					// Each column is copied only when it is not NULL. A NULL column leaves the
					// property at whatever a new TransactionHistoryBE holds.
					if (!datarow.IsNull("Id"))
					{
						// The value goes through ToString and then Convert.ToInt32, so any stored
						// integer above 2147483647 throws OverflowException. That exception is
						// logged and rethrown below.
						transactionHistor.Id = Convert.ToInt32(datarow["Id"].ToString());
					}
					if (!datarow.IsNull("InitialTable"))
					{
						transactionHistor.InitialTable = Convert.ToInt32(datarow["InitialTable"].ToString());
					}
					if (!datarow.IsNull("FinalTable"))
					{
						transactionHistor.FinalTable = Convert.ToInt32(datarow["FinalTable"].ToString());
					}
					if (!datarow.IsNull("Employee"))
					{
						transactionHistor.Employee = Convert.ToInt32(datarow["Employee"].ToString());
					}
					if (!datarow.IsNull("ItemKeyId")) 
					{
						transactionHistor.ItemKeyId = datarow["ItemKeyId"].ToString();
					}
					if (!datarow.IsNull("Date"))
					{
						// Convert.ToDateTime parses the column text using the current culture's
						// rules. Stored text that the culture cannot read throws FormatException,
						// which goes through the same log-and-rethrow path.
						transactionHistor.Date = Convert.ToDateTime(datarow["Date"].ToString());
					}
					if (!datarow.IsNull("Function")) 
					{
						transactionHistor.Function = datarow["Function"].ToString();
					}
					if (!datarow.IsNull("Quantity")) 
					{
						// When StringUtils.TryGetDecimal reports failure, Quantity falls back to 0
						// instead of failing the whole read. For example, a non-numeric text value
						// in the column gives 0.
						if (StringUtils.TryGetDecimal(datarow["Quantity"].ToString(), out decimalOut)) 
						{
							transactionHistor.Quantity = decimalOut;
						}
						else
						{
							transactionHistor.Quantity = 0;
						}
						
					}
					if (!datarow.IsNull("TransactionValue")) 
					{
						// TransactionValue follows the same rule as Quantity: a parse failure
						// stores 0, and a parse success stores the parsed decimal.
						if (StringUtils.TryGetDecimal(datarow["TransactionValue"].ToString(), out decimalOut)) 
						{
							transactionHistor.TransactionValue = decimalOut;
						}
						else
						{
							transactionHistor.TransactionValue = 0;
						}
					}
					if (!datarow.IsNull("EntityKeyId")) 
					{
						transactionHistor.EntityKeyId = datarow["EntityKeyId"].ToString();
					} 
					if (!datarow.IsNull("EntityDescription")) 
					{
						transactionHistor.EntityDescription = datarow["EntityDescription"].ToString();
					}
					
					return transactionHistor;
				}
				else
				{
					return null;
				} 
			} 
			catch (Exception ex) 
			{	
				Log.Write(ex);
				throw ex;
			} 
		}

		// Summary
		// 	Get all Transaction History  in database table (TransactionHistory)
        public List<TransactionHistoryBE> TransactionHistorySelectAll(DateTime initialDate, DateTime finalDate) 
		{
			// This is overwritten with a new instance for each row in the loop.
			var transactionHistor = new TransactionHistoryBE();
            var transactionHistoryBEList = new List<TransactionHistoryBE>();
			DataRow datarow = null;
			DataTable datatable = null;
			decimal decimalOut = 0;
            var whereCondition = "";
            // The date filter is added only when both bounds are set. If either one equals
            // DateTime.MinValue, the WHERE clause stays empty and every row in the table is
            // returned.
            if (initialDate != DateTime.MinValue && finalDate != DateTime.MinValue)
            {
                // strftime reduces Date to its day part and BETWEEN includes both ends, so a row
                // with any time of day on the final date still matches. The bounds are written
                // into the SQL text as yyyy-MM-dd. If the initial date is later than the final
                // date, nothing matches. A Date that strftime cannot read gives NULL, and such
                // rows never match.
                whereCondition = "WHERE strftime('%Y-%m-%d',Date) BETWEEN '" + initialDate.ToString("yyyy-MM-dd") + "' AND '" + finalDate.ToString("yyyy-MM-dd") + "'";
            }
			// There is no ORDER BY, so rows come back in whatever order SQLite produces them.
			var sqlStringCommand = "Select " +
                "Id, InitialTable, FinalTable, Employee, ItemKeyId, Date, Function, ifnull(Quantity,0) as Quantity, ifnull(TransactionValue,0) as TransactionValue " +
                ", EntityKeyId, EntityDescription " +
                "From TransactionHistory " +
                " " + whereCondition + ";";
            
			try 
			{ 
                #region load records
				// No parameter array is passed because the date bounds are already part of the
				// command text.
				datatable = GetDataTable(sqlStringCommand);
				// A null table gives the same empty list as a table with no rows.
				if (datatable != null)
				{
					for (int i = 0; i < datatable.Rows.Count; i++)
					{
						datarow = datatable.Rows[i];
							
						// A new entity is created for every row. Reusing one instance would make
						// every list entry the same object, holding the last row's values.
						transactionHistor = new TransactionHistoryBE();
						
						if (!datarow.IsNull("Id"))
						{
							transactionHistor.Id = Convert.ToInt32(datarow["Id"].ToString());
						}
						if (!datarow.IsNull("InitialTable"))
						{
							transactionHistor.InitialTable = Convert.ToInt32(datarow["InitialTable"].ToString());
						}
						if (!datarow.IsNull("FinalTable"))
						{
							transactionHistor.FinalTable = Convert.ToInt32(datarow["FinalTable"].ToString());
						}
						if (!datarow.IsNull("Employee"))
						{
							transactionHistor.Employee = Convert.ToInt32(datarow["Employee"].ToString());
						}
						if (!datarow.IsNull("ItemKeyId")) 
						{
							transactionHistor.ItemKeyId = datarow["ItemKeyId"].ToString();
						}
						if (!datarow.IsNull("Date"))
						{
							transactionHistor.Date = Convert.ToDateTime(datarow["Date"].ToString());
						}
						if (!datarow.IsNull("Function")) 
						{
							transactionHistor.Function = datarow["Function"].ToString();
						}
						// ifnull in the query means Quantity is never NULL here. The check only
						// matters if the query text changes.
						if (!datarow.IsNull("Quantity")) 
						{
							if (StringUtils.TryGetDecimal(datarow["Quantity"].ToString(), out decimalOut)) 
							{
								transactionHistor.Quantity = decimalOut;
							}
							else 
							{
								transactionHistor.Quantity = 0;
							}
							
						}
						if (!datarow.IsNull("TransactionValue")) 
						{
							if (StringUtils.TryGetDecimal(datarow["TransactionValue"].ToString(), out decimalOut)) 
							{
								transactionHistor.TransactionValue = decimalOut;
							}
							else 
							{
								transactionHistor.TransactionValue = 0;
							}
						}
						if (!datarow.IsNull("EntityKeyId")) 
						{
							transactionHistor.EntityKeyId = datarow["EntityKeyId"].ToString();
						}
						if (!datarow.IsNull("EntityDescription")) 
						{
							transactionHistor.EntityDescription = datarow["EntityDescription"].ToString();
						}
						
						// Rows are added in the order the DataTable holds them.
						transactionHistoryBEList.Add(transactionHistor);
					}
					return transactionHistoryBEList;
				}
				else
				{
					return transactionHistoryBEList;
				} 
                #endregion
			} 
			catch (Exception ex) 
			{	
				Log.Write(ex);
				// Here a failure becomes a null return after logging, not an exception. Callers
				// must tell null (an error) apart from an empty list (no rows).
				return null;
			} 
		}
		#endregion
        // Summary
		//	Create a new BarPricesBE in database table (BarPrices)
		public int BarPricesInsert(BarPricesBE barPrice)
		{
			// The BarPrices key comes from the entity: both Id and PriceId are supplied by the
			// caller.
			var sqLiteParameter = new SqliteParameter[2];
            
			// Both columns are listed explicitly, so the stored Id is exactly barPrice.Id.
			var sqlStringCommand = "Insert into BarPrices(" + 
                    "   Id, PriceId" +
                    ")" +
                    "values(" +
                    "   @p_id, " +
                    "   @p_priceId" +
                    ");";
			
			try 
			{
				sqLiteParameter[0] = new SqliteParameter("@p_id", DbType.Int32);
				sqLiteParameter[0].Value = barPrice.Id;
				sqLiteParameter[1] = new SqliteParameter("@p_priceId", DbType.Int32);
				sqLiteParameter[1].Value = barPrice.PriceId;
				
				return ExecuteCommand(sqlStringCommand, sqLiteParameter);
			} 
			catch (Exception ex) 
			{	
				Log.Write(ex);
				throw ex;
			} 
		}		
		// Summary
		//	Update a  BarPricesBE in database table (BarPrices)
		public int BarPricesUpdate(BarPricesBE barPrice)
		{
			var sqLiteParameter = new SqliteParameter[2];
           
			// Only PriceId changes; Id only selects the row.
			var sqlStringCommand = "Update BarPrices " + 
                    
                "   Set        PriceId = @p_priceId " + 

                "   Where        Id = @p_id;";
			
			try 
			{
				sqLiteParameter[0] = new SqliteParameter("@p_id", DbType.Int32);
				sqLiteParameter[0].Value = barPrice.Id;
				sqLiteParameter[1] = new SqliteParameter("@p_priceId", DbType.Int32);
				sqLiteParameter[1].Value = barPrice.PriceId;
				
				return ExecuteCommand(sqlStringCommand, sqLiteParameter);
			} 
			catch (Exception ex) 
			{	
				Log.Write(ex);
				throw ex;
			} 
		}		
		// Summary
		//	Delete a BarPricesBE in database table (BarPrices)
		// Return
		//	int: equals to 0 when no registers were deleted and different of 0 when  a register was deleted
		public int BarPricesDelete(BarPricesBE barPrice)
		{
			// A single Id parameter is enough because the WHERE clause matches on Id alone.
			var sqLiteParameter = new SqliteParameter[1];
			
			var sqlStringCommand = "Delete from BarPrices " +
				"Where " + 
					"Id = @p_id;";
			
			try 
			{
				sqLiteParameter[0] = new SqliteParameter("@p_id", DbType.Int32);
				sqLiteParameter[0].Value = barPrice.Id;
				
				return ExecuteCommand(sqlStringCommand, sqLiteParameter);
			} 
			catch (Exception ex) 
			{	
				Log.Write(ex);
				throw ex;
			} 
		}
		// Summary
		// 	Get a BarPricesBE in database table (BarPrices)
		public BarPricesBE BarPricesSelect(int barPriceId)
		{ 
			var sqLiteParamet = new SqliteParameter[1];
			var barPrice = new BarPricesBE();
			
			// ifnull makes a NULL PriceId read as 1. The IsNull check below never skips it, so a
			// row with no price set reports PriceId 1.
			var sqlStringCommand = "Select " +
                    "ifnull(PriceId,1) as PriceId " +
                    "From BarPrices " +
				"Where " + 
					"Id = @p_id;";
            
			try 
			{ 
				sqLiteParamet[0] = new SqliteParameter("@p_id", DbType.Int32);
				sqLiteParamet[0].Value = barPriceId; 
				 
				var datarow = GetDataRow(sqlStringCommand, sqLiteParamet);
				if (datarow != null)
				{
					barPrice = new BarPricesBE();

					// Id is not in the select list, so it is copied from the argument. It always
					// matches the row because the WHERE clause used the same value.
					barPrice.Id = barPriceId;
					if (!datarow.IsNull("PriceId")) 
					{
						// Convert.ToInt32 on the string form throws for values outside the Int32
						// range. The exception is logged and rethrown like any other failure here.
						barPrice.PriceId = Convert.ToInt32(datarow["PriceId"].ToString());
					}
					
					return barPrice;
				}
				else
				{
					return null;
				} 
			} 
			catch (Exception ex) 
			{	
				Log.Write(ex);
				throw ex;
			} 
		}
		// Summary
		// 	Get all BarPricesBE in database table (BarPrices)
		public List<BarPricesBE> GetAllBarPrices() 
		{
            // Rows are ordered by Id. This query has no ifnull, so a NULL PriceId is handled
            // differently here than in BarPricesSelect.
            var datatable = GetDataTable("select Id, PriceId from BarPrices order by Id;");
            var barPriceList = new List<BarPricesBE>();
            if (datatable != null)
            {
                BarPricesBE barPrice = null;
                for (int i = 0; i < datatable.Rows.Count; i++)
                {
                    barPrice = new BarPricesBE();
                    // A NULL column arrives as DBNull, whose ToString is an empty string, and
                    // Convert.ToInt32 of an empty string throws FormatException. With no try block
                    // in this method, that exception reaches the caller without being logged.
                    barPrice.Id = Convert.ToInt32(datatable.Rows[i]["Id"].ToString());
                    barPrice.PriceId = Convert.ToInt32(datatable.Rows[i]["PriceId"].ToString());
                    barPriceList.Add(barPrice);
                }
            }
            // The list is empty when the table is null or has no rows.
            return barPriceList;
        }
        // Summary
		//	Create a new ReasonsCancellationBE in database table (ReasonsCancellation)
		public int ReasonsCancellationInsert(ReasonsCancellationBE reasonsCancellation)
		{
			var sqLiteParameter = new SqliteParameter[2];
            
			// Id is not in the column list. The new row's Id comes from the table itself, not from
			// reasonsCancellation.Id.
			var sqlStringCommand = "Insert into ReasonsCancellation(" + 
                    "   Description" +
                    ")" +
                    "values(" +
                    "   @p_description" +
                    ");";
			
			try 
			{
				sqLiteParameter[0] = new SqliteParameter("@p_id", DbType.Int32);
				sqLiteParameter[0].Value = reasonsCancellation.Id;
				sqLiteParameter[1] = new SqliteParameter("@p_description", DbType.String);
				sqLiteParameter[1].Value = reasonsCancellation.Description;
				sqLiteParameter[1].Size = 255;
				
				return ExecuteCommand(sqlStringCommand, sqLiteParameter);
			} 
			catch (Exception ex) 
			{	
				Log.Write(ex);
				throw ex;
			} 
		}		
		// Summary
		//	Update a  ReasonsCancellationBE in database table (ReasonsCancellation)
		public int ReasonsCancellationUpdate(ReasonsCancellationBE reasonsCancellation)
		{
			var sqLiteParameter = new SqliteParameter[2];
           
			// Only Description is written, and Id locates the row.
			var sqlStringCommand = "Update ReasonsCancellation " + 
                    
                "   Set        Description = @p_description " + 

                "   Where        Id = @p_id;";
			
			try 
			{
				sqLiteParameter[0] = new SqliteParameter("@p_id", DbType.Int32);
				sqLiteParameter[0].Value = reasonsCancellation.Id;
				sqLiteParameter[1] = new SqliteParameter("@p_description", DbType.String);
				sqLiteParameter[1].Value = reasonsCancellation.Description;
				sqLiteParameter[1].Size = 255;
				
				return ExecuteCommand(sqlStringCommand, sqLiteParameter);
			} 
			catch (Exception ex) 
			{	
				Log.Write(ex);
				throw ex;
			} 
		}		
		// Summary
		//	Delete a ReasonsCancellationBE in database table (ReasonsCancellation)
		// Return
		//	int: equals to 0 when no registers were deleted and different of 0 when  a register was deleted
		public int ReasonsCancellationDelete(ReasonsCancellationBE reasonsCancellation)
		{
			var sqLiteParameter = new SqliteParameter[2];
			
			// The row is chosen by Id alone; Description has no effect on which row is deleted.
			var sqlStringCommand = "Delete from ReasonsCancellation " +
				"Where " + 
					"Id = @p_id;";
			
			try 
			{
				sqLiteParameter[0] = new SqliteParameter("@p_id", DbType.Int32);
				sqLiteParameter[0].Value = reasonsCancellation.Id;
				sqLiteParameter[1] = new SqliteParameter("@p_description", DbType.String);
				sqLiteParameter[1].Value = reasonsCancellation.Description;
				sqLiteParameter[1].Size = 255;
				
				return ExecuteCommand(sqlStringCommand, sqLiteParameter);
			} 
			catch (Exception ex) 
			{	
				Log.Write(ex);
				throw ex;
			} 
		}
		// Summary
		// 	Get a ReasonsCancellationBE in database table (ReasonsCancellation)
		public ReasonsCancellationBE ReasonsCancellationSelect(int reasonsCancellationId)
		{ 
			// Only @p_id appears in the query text; its value is the argument, not any entity
			// property.
			var sqLiteParamet = new SqliteParameter[2];
			var reasonsCancellation = new ReasonsCancellationBE();
			
			var sqlStringCommand = "Select " +
                    "Id, Description " +
                    "From ReasonsCancellation " +
				"Where " + 
					"Id = @p_id;";
            
			try 
			{ 
				sqLiteParamet[0] = new SqliteParameter("@p_id", DbType.Int32);
				sqLiteParamet[0].Value = reasonsCancellationId;
				sqLiteParamet[1] = new SqliteParameter("@p_description", DbType.String);
				sqLiteParamet[1].Value = reasonsCancellation.Description;
				sqLiteParamet[1].Size = 255;
				 
				// A null result from GetDataRow means no row has this Id, and the method returns
				// null.
				var datarow = GetDataRow(sqlStringCommand, sqLiteParamet);
				if (datarow != null)
				{
					reasonsCancellation = new ReasonsCancellationBE();

					// Id and Description are copied only when not NULL, otherwise they keep the
					// defaults of a new ReasonsCancellationBE.
					if (!datarow.IsNull("Id"))
					{
						reasonsCancellation.Id = Convert.ToInt32(datarow["Id"].ToString());
					}
					if (!datarow.IsNull("Description")) 
					{
						reasonsCancellation.Description = datarow["Description"].ToString();
					}
					
					return reasonsCancellation;
				}
				else
				{
					return null;
				} 
			} 
			catch (Exception ex) 
			{	
				Log.Write(ex);
				throw ex;
			} 
		}

		// Summary
		// 	Get all Reasons Cancellation  in database table (ReasonsCancellation)
        public List<ReasonsCancellationBE> ReasonsCancellationSelectAll() 
		{
			// This is replaced by a new instance for each row.
			var reasonsCancellation = new ReasonsCancellationBE();
            var reasonsCancellationBEList = new List<ReasonsCancellationBE>();
			DataRow datarow = null;
			DataTable datatable = null;
			// There is no WHERE and no ORDER BY, so every row is returned in SQLite's own order.
			var sqlStringCommand = "Select " +
                "Id, Description " +
                "From ReasonsCancellation;";
            
			try 
			{ 
                #region load records
				datatable = GetDataTable(sqlStringCommand);
				// A null table gives an empty list, just as a table with no rows does.
				if (datatable != null)
				{
					for (int i = 0; i < datatable.Rows.Count; i++)
					{
						datarow = datatable.Rows[i];
							
						// A new entity per row keeps list entries independent of one another.
						reasonsCancellation = new ReasonsCancellationBE();
						
						if (!datarow.IsNull("Id"))
						{
							reasonsCancellation.Id = Convert.ToInt32(datarow["Id"].ToString());
						}
						if (!datarow.IsNull("Description")) 
						{
							reasonsCancellation.Description = datarow["Description"].ToString();
						}
						
						reasonsCancellationBEList.Add(reasonsCancellation);
					}
					return reasonsCancellationBEList;
				}
				else
				{
					return reasonsCancellationBEList;
				} 
                #endregion
			} 
			catch (Exception ex) 
			{	
				Log.Write(ex);
				// As with TransactionHistorySelectAll, an error gives null after logging, while no
				// rows gives an empty list.
				return null;
			} 
		}
        // Summary
		//	Create a new XConfigExtraPrintersBE in database table (XConfigExtraPrinters)
		public int XConfigExtraPrintersInsert(XConfigExtraPrintersBE xConfigExtraPrinter)
		{
			var sqLiteParameter = new SqliteParameter[8];
            
			// Id is not in the column list, so the table supplies it. PrinterId is written on
			// insert.
			var sqlStringCommand = "Insert into XConfigExtraPrinters(" + 
                    "   ConfigId, TerminalId, Driver, Port, FunctionName, Report, PrinterId " +
                    ")" +
                    "values(" +
                    "   @p_configId, " +
                    "   @p_terminalId, @p_driver, @p_port, @p_functionName, @p_report, @p_printerId " +
                    ");";
			
			try 
			{
				sqLiteParameter[0] = new SqliteParameter("@p_id", DbType.Int32);
				sqLiteParameter[0].Value = xConfigExtraPrinter.Id;
				sqLiteParameter[1] = new SqliteParameter("@p_configId", DbType.Int32);
				sqLiteParameter[1].Value = xConfigExtraPrinter.ConfigId;
				sqLiteParameter[2] = new SqliteParameter("@p_terminalId", DbType.Int32);
				sqLiteParameter[2].Value = xConfigExtraPrinter.TerminalId;
				sqLiteParameter[3] = new SqliteParameter("@p_driver", DbType.String);
				sqLiteParameter[3].Value = xConfigExtraPrinter.Driver;
				sqLiteParameter[3].Size = 255;
				sqLiteParameter[4] = new SqliteParameter("@p_port", DbType.String);
				sqLiteParameter[4].Value = xConfigExtraPrinter.Port;
				sqLiteParameter[4].Size = 255;
				sqLiteParameter[5] = new SqliteParameter("@p_functionName", DbType.String);
				sqLiteParameter[5].Value = xConfigExtraPrinter.FunctionName;
				sqLiteParameter[5].Size = 50;
				sqLiteParameter[6] = new SqliteParameter("@p_report", DbType.String);
				sqLiteParameter[6].Value = xConfigExtraPrinter.Report;
				sqLiteParameter[6].Size = 255;
				sqLiteParameter[7] = new SqliteParameter("@p_printerId", DbType.Int32);
				sqLiteParameter[7].Value = xConfigExtraPrinter.PrinterId;
				
				// The parameters are matched to placeholders by name, so the array order has no
				// effect on which value goes to which column.
				return ExecuteCommand(sqlStringCommand, sqLiteParameter);
			} 
			catch (Exception ex) 
			{	
				Log.Write(ex);
				throw ex;
			} 
		}		
		// Summary
		//	Update a  XConfigExtraPrintersBE in database table (XConfigExtraPrinters)
		public int XConfigExtraPrintersUpdate(XConfigExtraPrintersBE xConfigExtraPrinter)
		{
			var sqLiteParameter = new SqliteParameter[7];
           
			// PrinterId is neither in the SET list nor bound. An update leaves the stored
			// PrinterId as it was, and only the insert sets it.
			var sqlStringCommand = "Update XConfigExtraPrinters " + 
                    
                "   Set        ConfigId = @p_configId, TerminalId = @p_terminalId, Driver = @p_driver, Port = @p_port, FunctionName = @p_functionName, Report = @p_report " + 
                "   Where        Id = @p_id;";
			
			try 
			{
				// Id is used only in the WHERE clause to pick the row.
				sqLiteParameter[0] = new SqliteParameter("@p_id", DbType.Int32);
				sqLiteParameter[0].Value = xConfigExtraPrinter.Id;
				sqLiteParameter[1] = new SqliteParameter("@p_configId", DbType.Int32);
				sqLiteParameter[1].Value = xConfigExtraPrinter.ConfigId;
				sqLiteParameter[2] = new SqliteParameter("@p_terminalId", DbType.Int32);
				sqLiteParameter[2].Value = xConfigExtraPrinter.TerminalId;
				sqLiteParameter[3] = new SqliteParameter("@p_driver", DbType.String);
				sqLiteParameter[3].Value = xConfigExtraPrinter.Driver;
				sqLiteParameter[3].Size = 255;
				sqLiteParameter[4] = new SqliteParameter("@p_port", DbType.String);
				sqLiteParameter[4].Value = xConfigExtraPrinter.Port;
				sqLiteParameter[4].Size = 255;
				sqLiteParameter[5] = new SqliteParameter("@p_functionName", DbType.String);
				sqLiteParameter[5].Value = xConfigExtraPrinter.FunctionName;
				sqLiteParameter[5].Size = 50;
				sqLiteParameter[6] = new SqliteParameter("@p_report", DbType.String);
				sqLiteParameter[6].Value = xConfigExtraPrinter.Report;
				sqLiteParameter[6].Size = 255;
				
				return ExecuteCommand(sqlStringCommand, sqLiteParameter);
			} 
			catch (Exception ex) 
			{	
				Log.Write(ex);
				throw ex;
			} 
		}		
		// Summary
		//	Delete a XConfigExtraPrintersBE in database table (XConfigExtraPrinters)
		// Return
		//	int: equals to 0 when no registers were deleted and different of 0 when  a register was deleted
		public int XConfigExtraPrintersDelete(XConfigExtraPrintersBE xConfigExtraPrinter)
		{
			var sqLiteParameter = new SqliteParameter[1];
			
			// Only Id decides which row is removed.
			var sqlStringCommand = "Delete from XConfigExtraPrinters " +
				"Where " + 
					"Id = @p_id;";
			
			try 
			{
				sqLiteParameter[0] = new SqliteParameter("@p_id", DbType.Int32);
				sqLiteParameter[0].Value = xConfigExtraPrinter.Id;
				
				return ExecuteCommand(sqlStringCommand, sqLiteParameter);
			} 
			catch (Exception ex) 
			{	
				Log.Write(ex);
				throw ex;
			} 
		}
		// Summary
		// 	Get a XConfigExtraPrintersBE in database table (XConfigExtraPrinters)
		public XConfigExtraPrintersBE XConfigExtraPrintersSelect(int xConfigExtraPrinterId)
		{ 
			var sqLiteParamet = new SqliteParameter[1];
			var xConfigExtraPrinter = new XConfigExtraPrintersBE();
			
			// Neither Id nor PrinterId is selected. Id is taken from the argument, and PrinterId
			// keeps the value a new XConfigExtraPrintersBE holds. ifnull turns a NULL Report into
			// an empty string.
			var sqlStringCommand = "Select " +
                    "ConfigId, TerminalId, Driver, Port, FunctionName,ifnull(Report,'') as Report " +
                    "From XConfigExtraPrinters " +
				"Where " + 
					"Id = @p_id;";
            
			try 
			{ 
				sqLiteParamet[0] = new SqliteParameter("@p_id", DbType.Int32);
				sqLiteParamet[0].Value = xConfigExtraPrinterId; 
				 
				var datarow = GetDataRow(sqlStringCommand, sqLiteParamet);
				if (datarow != null)
				{
					xConfigExtraPrinter = new XConfigExtraPrintersBE();

					// Id is copied from the argument because the WHERE clause guarantees the row
					// has this key.
					xConfigExtraPrinter.Id = xConfigExtraPrinterId;
					if (!datarow.IsNull("ConfigId")) 
					{
						// ConfigId and TerminalId go through the string form and Convert.ToInt32,
						// so values outside the Int32 range throw. The exception is logged and
						// rethrown.
						xConfigExtraPrinter.ConfigId = Convert.ToInt32(datarow["ConfigId"].ToString());
					}
					if (!datarow.IsNull("TerminalId")) 
					{
						xConfigExtraPrinter.TerminalId = Convert.ToInt32(datarow["TerminalId"].ToString());
					}
					if (!datarow.IsNull("Driver")) 
					{
						xConfigExtraPrinter.Driver = datarow["Driver"].ToString();
					}
					if (!datarow.IsNull("Port")) 
					{
						xConfigExtraPrinter.Port = datarow["Port"].ToString();
					}
					if (!datarow.IsNull("FunctionName")) 
					{
						xConfigExtraPrinter.FunctionName = datarow["FunctionName"].ToString();
					}
					// Because of the ifnull in the query, Report is never NULL here. The property
					// is always assigned, possibly with an empty string.
					if (!datarow.IsNull("Report")) 
					{
						xConfigExtraPrinter.Report = datarow["Report"].ToString();
					}
					
					return xConfigExtraPrinter;
				}
				else
				{
					return null;
				} 
			} 
			catch (Exception ex) 
			{	
				Log.Write(ex);
				throw ex;
			} 
		}
    }
}
