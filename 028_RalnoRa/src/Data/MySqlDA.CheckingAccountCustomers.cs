/*
 * Provides the MySQL data access for customer checking accounts, their overdue documents and
 * contacts, as part of the partial MySqlDA class. GetCustomerOverDueDocuments runs three queries
 * in order over DocumentsHeaders and DocHeadersManual joined as one set: two sums of signed due
 * values, one for the overdue window and one for documents due later, and then a document list
 * that carries both totals as constant columns. GetCustomerBalance adds up signed
 * CheckingAccountCustomers movements up to a date. The insert, update, delete and select methods
 * work on CheckingAccountCustomers through ExecuteCommand, GetDataRow and GetDataTable, and they
 * copy each non-null column into a CheckingAccountCustomersBE. Errors are logged and rethrown,
 * except in GetCustomerOverDueDocuments, which logs them and returns null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Ionic.Zip;
using MySql.Data.MySqlClient;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    public partial class MySqlDA
    {
        /// <summary>
        /// Builds a statement table of one customer's open documents, meaning those with a DueValue
        /// above 0.01 and due on or after inicialDate. By default it keeps only documents due
        /// before finalDate. Every row also carries the seller's details, the customer's details
        /// and three totals.
        /// </summary>
        public System.Data.DataTable GetCustomerOverDueDocuments(string customerKeyId, string inicialDate, string finalDate, bool notOverDueDocuments){
			try{
				// These three values are pasted into SQL string literals rather than bound as
				// parameters, so each is escaped first. A null value becomes an empty string.
				customerKeyId = MySqlHelper.EscapeString(customerKeyId ?? string.Empty);
				inicialDate = MySqlHelper.EscapeString(inicialDate ?? string.Empty);
				finalDate = MySqlHelper.EscapeString(finalDate ?? string.Empty);

				// First sum, the overdue part: DATE(DueDate) falls in [inicialDate, finalDate).
				// CheckingAccountFlow 1 adds DueValue, flow 2 subtracts it, and any other flow
				// adds 0. Each value is rounded to 2 places before summing. Example: a flow 1
				// document with 100.004 gives 100.00 and a flow 2 document with 30 gives -30, for
				// a total of 70.00.
				string queryString = 	@" SELECT SUM(ROUND(CASE WHEN XConfigDocumentsTypes.CheckingAccountFlow = 1 THEN DueValue WHEN XConfigDocumentsTypes.CheckingAccountFlow = 2 THEN (DueValue * - 1) ELSE 0.000000 END,2))  " +
									@"FROM     Entities,   " +
									@"	   XConfigDocumentsTypes,   " +
									@"	   (SELECT DueValue,  " +					
									@"			   EntityKeyId,   " +
									@"			   DueDate,   " +
									@"			   DocumentTypeId   " +
									@"		FROM DocumentsHeaders   " +
									@"	    UNION ALL  	" +	
									@"		SELECT  " +
									@"		     DueValue,  " +					
									@"			   EntityKeyId,   " +
									@"			   DueDate,   " +
									@"			   DocumentTypeId   " +
									@"		FROM DocHeadersManual   " +
									@"	   ) as Documents   " +
									@" WHERE   " +
									@"	Documents.EntityKeyId = Entities.KeyId   " +
									@"	AND  Documents.DocumentTypeId = XConfigDocumentsTypes.Id   " +
									@"	AND DueValue > 0.01   " +
									@"	AND DATE(DueDate) >= DATE('" + inicialDate + "\')    " +
									@"	AND DATE(DueDate) < DATE('" + finalDate + "\')    " ;
				// The customer filter is appended after the date window, so the whole first query
				// covers a single customer.
				queryString += @" AND Documents.EntityKeyId = '" + customerKeyId + "'";

				// A SUM with no matching rows still returns one row, holding NULL. overDueTotal
				// then holds whatever TryGetDecimal sets, because its return value is ignored.
				DataRow row = this.GetDataRow(queryString);

				Decimal overDueTotal = new Decimal(0);

				if(row != null && row.ItemArray != null && row.ItemArray.Length > 0){
					StringUtils.TryGetDecimal(row[0].ToString(), out overDueTotal);
					// Rounds half away from zero to cents, so 12.345 becomes 12.35.
					overDueTotal = Math.Round(overDueTotal, 2, MidpointRounding.AwayFromZero);
				}

				// Second sum, the part not yet due. It has the same signed rounding but only a
				// lower bound at finalDate, so it counts every document due on or after finalDate,
				// including any due before inicialDate would allow. Its bound meets the first
				// query's upper bound exactly, so no document falls in both sums.
				queryString = 		@" SELECT SUM(ROUND(CASE WHEN XConfigDocumentsTypes.CheckingAccountFlow = 1 THEN DueValue WHEN XConfigDocumentsTypes.CheckingAccountFlow = 2 THEN (DueValue * - 1) ELSE 0.000000 END,2))  " +
									@"FROM     Entities,   " +
									@"	   XConfigDocumentsTypes,   " +
									@"	   (SELECT DueValue,  " +					
									@"			   EntityKeyId,   " +
									@"			   DueDate,   " +
									@"			   DocumentTypeId   " +
									@"		FROM DocumentsHeaders   " +
									@"	    UNION ALL  	" +	
									@"		SELECT  " +
									@"		     DueValue,  " +					
									@"			   EntityKeyId,   " +
									@"			   DueDate,   " +
									@"			   DocumentTypeId   " +
									@"		FROM DocHeadersManual   " +
									@"	   ) as Documents   " +
									@" WHERE   " +
									@"	Documents.EntityKeyId = Entities.KeyId   " +
									@"	AND  Documents.DocumentTypeId = XConfigDocumentsTypes.Id   " +
					@"	AND DueValue > 0.01   " +
					                @"	AND DATE(DueDate) >= DATE('" + finalDate + "\')     " +
									@" AND Documents.EntityKeyId = '" + customerKeyId + "'";

				// Starts at zero, so a missing row leaves the not-yet-due total at 0.
				Decimal toOverDueTotal = new Decimal(0);
				// The row variable is reused. The first total has already been copied out of it.
				row = this.GetDataRow(queryString);
				if(row != null && row.ItemArray != null && row.ItemArray.Length > 0){
					StringUtils.TryGetDecimal(row[0].ToString(), out toOverDueTotal);
					toOverDueTotal = Math.Round(toOverDueTotal, 2, MidpointRounding.AwayFromZero);
				}

				// Detail query. DocId joins the type KeyId, SerieId and Number into "KeyId
				// Serie/Number". Delay is DATEDIFF(DueDate, finalDate), so a document due 10 days
				// before finalDate gets -10. Value and DueValue use the same flow signs as the
				// sums. The seller fields from SolroMex and the three totals are pasted in as
				// escaped string literals and repeat on every row. The totals use ToString("0.00")
				// under the current culture, so 70 plus 25.5 gives DueTotal '70.00', NotDueTotal
				// '25.50' and Total '95.50'.
				queryString = 		@" SELECT " +
									@" CONCAT(XConfigDocumentsTypes.KeyId, ' ', SerieId,'/', Number) as DocId, " +
									@" DATE(CloseDate) as Date,  " +
									@" DATE(DueDate) as DueDate,  " +
									@" (SELECT DATEDIFF(DueDate, date('" + finalDate + @"'))) as Delay,  " +
									@"		ROUND(CASE WHEN XConfigDocumentsTypes.CheckingAccountFlow = 1 THEN Total WHEN XConfigDocumentsTypes.CheckingAccountFlow = 2 THEN (Total * - 1) ELSE 0.000000 END,2) as Value,  " +
									@"		ROUND(CASE WHEN XConfigDocumentsTypes.CheckingAccountFlow = 1 THEN DueValue WHEN XConfigDocumentsTypes.CheckingAccountFlow = 2 THEN (DueValue * - 1) ELSE 0.000000 END,2) as DueValue, " +
									@"		'" + MySqlHelper.EscapeString(SolroMex.ClientComercialName ?? string.Empty) + @"' as LicenseName, " +
									@"		'" + MySqlHelper.EscapeString(SolroMex.ClientAddress ?? string.Empty) + @"' as LicenseAddress, " +
									@"		'" + MySqlHelper.EscapeString(SolroMex.ClientPostalCode ?? string.Empty) + @"' as LicensePostalCode, " +
									@"		'" + MySqlHelper.EscapeString(SolroMex.ClientCity ?? string.Empty) + @"' as LicenseCity, " +
									@"		'" + MySqlHelper.EscapeString(SolroMex.ClientCountry ?? string.Empty) + @"' as LicenseCountry, " +
									@"		'" + MySqlHelper.EscapeString(SolroMex.ClientVat ?? string.Empty) + @"' as LicenseVat, " +
									@"       Name as CustomerName,   " +
									@" 		 Address as CustomerAddress,   " +
									@" 		 PostalCode as CustomerPostalCode,   " +
									@" 		 City as CustomerCity,   " +
									@" 		 Country as CustomerCountry,   " +
									@"		 Entities.KeyId as CustomerKeyId,   " +
									@" '" + overDueTotal.ToString("0.00") + "\' as DueTotal, " +
									@" '" + toOverDueTotal.ToString("0.00") + "\' as NotDueTotal, " +
									@" '" + (overDueTotal + toOverDueTotal).ToString("0.00") + "\' as Total " +
									@" FROM   " + 
									@"		Entities, " +
									@"		( " +
									@" 		    SELECT Number, " +
									@"			         SerieId,   " +					
									@"			         DueValue,   " +
									@"					 Total,  " +
									@"					 EntityKeyId,   " +
									@"                   DueDate,   " +
                                    @"                   CloseDate,   " +
									@"                   DocumentTypeId    " +
									@"                FROM DocumentsHeaders   " +
									@"               UNION ALL  " +
									@"               SELECT Number, " +
									@"			         SerieId,   " +					
									@"			         DueValue,   " +
									@"					 Total,  " +
									@"					 EntityKeyId,   " +
									@"                   DueDate,   " +
                                    @"                   CloseDate,   " +
									@"                   DocumentTypeId    " +
									@"                FROM DocHeadersManual   " +
									@"                ) as Documents,  " +
									@"        XConfigDocumentsTypes " +
									@" WHERE   " +
									@"	Documents.EntityKeyId = Entities.KeyId   " +
									@"	AND Documents.DocumentTypeId = XConfigDocumentsTypes.Id " +
									@"	AND DueValue > 0.01   " +
                                    @"   AND date(DueDate) >= date('" + inicialDate + @"')";
                
				// When notOverDueDocuments is true, this upper bound is skipped and the list also
				// includes documents due on or after finalDate. When it is false, the list matches
				// the window used for DueTotal.
				if(!notOverDueDocuments){
					queryString += @" AND DATE(DueDate) < DATE('" + finalDate + "\')";
				}
				// The customer filter goes last, after the optional date bound, so it applies in
				// both cases.
				queryString +=  @" AND Documents.EntityKeyId = '" + customerKeyId + "'";

				// The result table, with column names set by the aliases above, is returned as is.
				// It can have zero rows.
				DataTable result = this.GetDataTable(queryString);

              
                return result;
			}
			catch(Exception ex){
				// Any failure in the three queries is logged and swallowed, so callers must treat
				// null as an error.
				Log.Write(ex);
				return null;
			}finally{
		    }
		}

        /// <summary>
        /// Uses DateTime.MaxValue as the cut-off, so every movement of the customer counts whatever
        /// its RegisterDate.
        /// </summary>
        public decimal GetCustomerBalance(string customerKeyId)
        {
            return GetCustomerBalance(customerKeyId, DateTime.MaxValue);
        }

        /// <summary>
        /// Returns the signed sum of the customer's CheckingAccountCustomers rows whose
        /// RegisterDate, taken as a date only, is on or before balanceDate. Type 'D' subtracts, 'C'
        /// adds and any other type adds 0, each rounded to 2 places. Example: a C of 150 and a D of
        /// 40 give 110.
        /// </summary>
        public decimal GetCustomerBalance(string customerKeyId, DateTime balanceDate){
			try{
				string getBalanceSql =  @"select
								sum(Total) as Total
								from
								(
									select
										case when Type = 'D' then 
											round(-1 * Total,2)
										else case when Type = 'C' then 
												round(Total,2)
											else 
												round(0,2)
											end
										end as Total
										from CheckingAccountCustomers
										where
											customerKeyId = @p_customerKeyId and
											date(RegisterDate) <= date(@p_balanceDate)
								) tabx;";

				// Both values are bound as parameters, so no escaping is needed here, unlike in
				// GetCustomerOverDueDocuments.
				MySqlParameter[] param = new MySqlParameter[2];
				param[0] = new MySqlParameter("@p_customerKeyId", customerKeyId);
				param[1] = new MySqlParameter("@p_balanceDate", balanceDate);

				// Runs through Db.CurrentDatabase.ExecuteScalarCommand instead of this instance's
				// ExecuteCommand or GetDataRow helpers.
				Object ret = RalnoRa.Data.Db.CurrentDatabase.ExecuteScalarCommand(getBalanceSql, param);
				
				// SUM over no matching rows gives SQL NULL, which arrives as DBNull. A customer
				// with no movements therefore has a balance of 0.
				if(ret is System.DBNull){
					return new Decimal(0);
				}

				// A null scalar is also read as a zero balance.
				if(ret == null){
					return new Decimal(0);
				}

				return StringUtils.StringToDecimal(ret);
			}
			catch(Exception ex){
				Log.Write(ex);
				// Unlike GetCustomerOverDueDocuments, this method propagates failures to the
				// caller after logging them.
				throw ex;
			}
	    }

        #region CheckingAccountCustomer
	

		/// <summary>
		/// Inserts one movement from the entity's fields and returns the value of ExecuteCommand.
		/// Id is not among the inserted columns.
		/// </summary>
		public int CheckingAccountCustomersInsert(RalnoRa.Entities.CheckingAccountCustomersBE checkingAccountCustomer){
		String insertCommand ="Insert into CheckingAccountCustomers(" +
" CustomerKeyId, CustomerName, RegisterDate, ExpirationDate, SerieId, DocNumber, InternalNumber, Description" +
" , Total, Type, CurrencyId, DocumentTypeId, CurrencyRate, SyncStamp ) " +
" values(" +
" @p_customerKeyId, @p_customerName, @p_registerDate, @p_expirationDate, @p_serieId, @p_docNumber, @p_internalNumber" +
" , @p_description, @p_total, @p_type, @p_currencyId, @p_documentTypeId, @p_currencyRate, @p_syncStamp " +
" );";

		// The array needs 15 slots, one per assignment below. A parameter added to the SQL text
		// needs both a new slot and a larger size.
		MySqlParameter[] param = new MySqlParameter[15];
		int ret;
		try{
		  param[0] = new MySqlParameter("@p_id", checkingAccountCustomer.Id);
		
		  param[1] = new MySqlParameter("@p_customerKeyId", checkingAccountCustomer.CustomerKeyId);
		
		  param[2] = new MySqlParameter("@p_customerName", checkingAccountCustomer.CustomerName);
		
		  param[3] = new MySqlParameter("@p_registerDate", checkingAccountCustomer.RegisterDate);
		
		  param[4] = new MySqlParameter("@p_expirationDate", checkingAccountCustomer.ExpirationDate);
		
		  param[5] = new MySqlParameter("@p_serieId", checkingAccountCustomer.SerieId);
		
		  param[6] = new MySqlParameter("@p_docNumber", checkingAccountCustomer.DocNumber);
		
		  param[7] = new MySqlParameter("@p_internalNumber", checkingAccountCustomer.InternalNumber);
		
		  param[8] = new MySqlParameter("@p_description", checkingAccountCustomer.Description);
		
		  param[9] = new MySqlParameter("@p_total", checkingAccountCustomer.Total);
		
		  param[10] = new MySqlParameter("@p_type", checkingAccountCustomer.Type);
		
		  param[11] = new MySqlParameter("@p_currencyId", checkingAccountCustomer.CurrencyId);
		
		  param[12] = new MySqlParameter("@p_documentTypeId", checkingAccountCustomer.DocumentTypeId);
		
		  param[13] = new MySqlParameter("@p_currencyRate", checkingAccountCustomer.CurrencyRate);
		
		  // SyncStamp always comes from the local clock at insert time, not from the entity.
		  param[14] = new MySqlParameter("@p_syncStamp", DateTime.Now);
		  ret = this.ExecuteCommand(insertCommand, param);
		}
		catch(Exception ex){
		  Log.Write(ex);
		  throw ex;
		}finally{
		}
		  // On failure, control never gets here, because the catch rethrows.
		  return ret;
		}
		
		/// <summary>
		/// Overwrites every column of the row whose Id matches the entity's Id, and refreshes
		/// SyncStamp. The value from ExecuteCommand is returned as is.
		/// </summary>
		public int CheckingAccountCustomersUpdate(RalnoRa.Entities.CheckingAccountCustomersBE checkingAccountCustomer){
		String updateCommand ="Update CheckingAccountCustomers " +
" Set " +
" 	CustomerKeyId = @p_customerKeyId, CustomerName = @p_customerName, RegisterDate = @p_registerDate, ExpirationDate = @p_expirationDate" +
" 	, SerieId = @p_serieId, DocNumber = @p_docNumber, InternalNumber = @p_internalNumber, Description = @p_description" +
" 	, Total = @p_total, Type = @p_type, CurrencyId = @p_currencyId, DocumentTypeId = @p_documentTypeId, CurrencyRate = @p_currencyRate, SyncStamp = @p_syncStamp " +
" 	Where " +
" 	Id = @p_id;";

		// The slot order does not matter, because the parameters are matched by name against the
		// SQL text.
		MySqlParameter[] param = new MySqlParameter[15];
		int ret;
		try{
		  param[0] = new MySqlParameter("@p_id", checkingAccountCustomer.Id);
		
		  param[1] = new MySqlParameter("@p_customerKeyId", checkingAccountCustomer.CustomerKeyId);
		
		  param[2] = new MySqlParameter("@p_customerName", checkingAccountCustomer.CustomerName);
		
		  param[3] = new MySqlParameter("@p_registerDate", checkingAccountCustomer.RegisterDate);
		
		  param[4] = new MySqlParameter("@p_expirationDate", checkingAccountCustomer.ExpirationDate);
		
		  param[5] = new MySqlParameter("@p_serieId", checkingAccountCustomer.SerieId);
		
		  param[6] = new MySqlParameter("@p_docNumber", checkingAccountCustomer.DocNumber);
		
		  param[7] = new MySqlParameter("@p_internalNumber", checkingAccountCustomer.InternalNumber);
		
		  param[8] = new MySqlParameter("@p_description", checkingAccountCustomer.Description);
		
		  param[9] = new MySqlParameter("@p_total", checkingAccountCustomer.Total);
		
		  param[10] = new MySqlParameter("@p_type", checkingAccountCustomer.Type);
		
		  param[11] = new MySqlParameter("@p_currencyId", checkingAccountCustomer.CurrencyId);
		
		  param[12] = new MySqlParameter("@p_documentTypeId", checkingAccountCustomer.DocumentTypeId);
		
		  param[13] = new MySqlParameter("@p_currencyRate", checkingAccountCustomer.CurrencyRate);
		
		  // As in the insert, SyncStamp is set from DateTime.Now on every update.
		  param[14] = new MySqlParameter("@p_syncStamp", DateTime.Now);
		  ret = this.ExecuteCommand(updateCommand, param);
		}
		catch(Exception ex){
		  Log.Write(ex);
		  throw ex;
		}finally{
		}
		  return ret;
		}
		
		/// <summary>
		/// Deletes the movement with the entity's Id. No other field of the entity is read.
		/// </summary>
		public int CheckingAccountCustomersDelete(RalnoRa.Entities.CheckingAccountCustomersBE checkingAccountCustomer){
		String deleteCommand ="Delete from CheckingAccountCustomers " +
" 	Where " +
" 		Id = @p_id;";

		MySqlParameter[] param = new MySqlParameter[1];
		int ret;
		try{
		  param[0] = new MySqlParameter("@p_id", checkingAccountCustomer.Id);
		  ret = this.ExecuteCommand(deleteCommand, param);
		}
		catch(Exception ex){
		  Log.Write(ex);
		  throw ex;
		}finally{
		}
		  return ret;
		}
		
		/// <summary>
		/// Deletes by document identity (number, series and document type) rather than by Id, so
		/// every movement matching all three values is removed in one command.
		/// </summary>
		public int CheckingAccountCustomersDelete(int number, int serieId, int documentTypeId){
		String deleteCommand ="Delete from CheckingAccountCustomers " +
" 	Where " +
" 		DocNumber = @p_docNumber and SerieId = @p_serieId and DocumentTypeId = @p_documentTypeId ;";

		MySqlParameter[] param = new MySqlParameter[3];
		int ret;
		try{
		  param[0] = new MySqlParameter("@p_docNumber", number);
		
		  param[1] = new MySqlParameter("@p_serieId", serieId);
		
		  param[2] = new MySqlParameter("@p_documentTypeId", documentTypeId);
		  ret = this.ExecuteCommand(deleteCommand, param);
		}
		catch(Exception ex){
		  Log.Write(ex);
		  throw ex;
		}finally{
		}
		  return ret;
		}
		
		/// <summary>
		/// Loads the movement with the given Id, or returns null when GetDataRow finds no row.
		/// </summary>
		public RalnoRa.Entities.CheckingAccountCustomersBE CheckingAccountCustomersSelect(int checkingAccountCustomerId){
		RalnoRa.Entities.CheckingAccountCustomersBE ret;
		String selectCommand ="Select " +
" 	Id, CustomerKeyId, CustomerName, RegisterDate, ExpirationDate, SerieId, DocNumber, InternalNumber, Description" +
" 	, Total, Type, CurrencyId, DocumentTypeId, CurrencyRate" +
" 	From CheckingAccountCustomers " +
" 	Where " +
" 		Id = @p_id;";

		MySqlParameter[] param = new MySqlParameter[1];
		DataRow row;
		try{
		  param[0] = new MySqlParameter("@p_id", checkingAccountCustomerId);
		
		  row = this.GetDataRow(selectCommand, param);
		  // Each column is copied only when it is not DBNull, so a NULL column leaves the property
		  // at whatever the new entity starts with.
		  if(row != null){
		     ret = new RalnoRa.Entities.CheckingAccountCustomersBE();
			   if(!row.IsNull("Id")){
			     // Integers and dates are turned into text and parsed back with Convert, so the
			     // parse follows the current culture's formats.
			     ret.Id = Convert.ToInt32(row["Id"].ToString());
			   }
			   if(!row.IsNull("CustomerKeyId")){
			     ret.CustomerKeyId = row["CustomerKeyId"].ToString();
			   }
			   if(!row.IsNull("CustomerName")){
			     ret.CustomerName = row["CustomerName"].ToString();
			   }
			   if(!row.IsNull("RegisterDate")){
			     ret.RegisterDate = Convert.ToDateTime(row["RegisterDate"].ToString());
			   }
			   if(!row.IsNull("ExpirationDate")){
			     ret.ExpirationDate = Convert.ToDateTime(row["ExpirationDate"].ToString());
			   }
			   if(!row.IsNull("SerieId")){
			     ret.SerieId = Convert.ToInt32(row["SerieId"].ToString());
			   }
			   if(!row.IsNull("DocNumber")){
			     ret.DocNumber = Convert.ToInt32(row["DocNumber"].ToString());
			   }
			   if(!row.IsNull("InternalNumber")){
			     ret.InternalNumber = Convert.ToInt32(row["InternalNumber"].ToString());
			   }
			   if(!row.IsNull("Description")){
			     ret.Description = row["Description"].ToString();
			   }
			   if(!row.IsNull("Total")){
			     // Decimal columns go through StringUtils.StringToDecimal instead of Convert.
			     ret.Total = StringUtils.StringToDecimal(row["Total"].ToString());
			   }
			   if(!row.IsNull("Type")){
			     ret.Type = row["Type"].ToString();
			   }
			   if(!row.IsNull("CurrencyId")){
			     ret.CurrencyId = Convert.ToInt32(row["CurrencyId"].ToString());
			   }
			   if(!row.IsNull("DocumentTypeId")){
			     ret.DocumentTypeId = Convert.ToInt32(row["DocumentTypeId"].ToString());
			   }
			   if(!row.IsNull("CurrencyRate")){
			     ret.CurrencyRate = StringUtils.StringToDecimal(row["CurrencyRate"].ToString());
			   }
		  }else{
		     ret = null;
		  }
		}
		catch(Exception ex){
		  Log.Write(ex);
		  throw ex;
		}finally{
		}
		  return ret;
		}

        /// <summary>
        /// Looks up a movement by customer key. The query has no ORDER BY and GetDataRow yields one
        /// row, so for a customer with several movements the entity reflects only one of them.
        /// </summary>
        public RalnoRa.Entities.CheckingAccountCustomersBE CheckingAccountCustomersSelect(string CustomerKeyId)
        {
            RalnoRa.Entities.CheckingAccountCustomersBE ret;
            String selectCommand = "Select " +
" 	Id, CustomerKeyId, CustomerName, RegisterDate, ExpirationDate, SerieId, DocNumber, InternalNumber, Description" +
" 	, Total, Type, CurrencyId, DocumentTypeId, CurrencyRate" +
" 	From CheckingAccountCustomers " +
" 	Where " +
" 		CustomerKeyId = @p_customerKeyId;";

            MySqlParameter[] param = new MySqlParameter[1];
            DataRow row;
            try
            {
                param[0] = new MySqlParameter("@p_customerKeyId", CustomerKeyId);

                row = this.GetDataRow(selectCommand, param);
                // No match returns null, the same as the Id overload.
                if (row != null)
                {
                    ret = new RalnoRa.Entities.CheckingAccountCustomersBE();
                    if (!row.IsNull("Id"))
                    {
                        ret.Id = Convert.ToInt32(row["Id"].ToString());
                    }
                    if (!row.IsNull("CustomerKeyId"))
                    {
                        ret.CustomerKeyId = row["CustomerKeyId"].ToString();
                    }
                    if (!row.IsNull("CustomerName"))
                    {
                        ret.CustomerName = row["CustomerName"].ToString();
                    }
                    if (!row.IsNull("RegisterDate"))
                    {
                        ret.RegisterDate = Convert.ToDateTime(row["RegisterDate"].ToString());
                    }
                    if (!row.IsNull("ExpirationDate"))
                    {
                        ret.ExpirationDate = Convert.ToDateTime(row["ExpirationDate"].ToString());
                    }
                    if (!row.IsNull("SerieId"))
                    {
                        ret.SerieId = Convert.ToInt32(row["SerieId"].ToString());
                    }
                    if (!row.IsNull("DocNumber"))
                    {
                        ret.DocNumber = Convert.ToInt32(row["DocNumber"].ToString());
                    }
                    if (!row.IsNull("InternalNumber"))
                    {
                        ret.InternalNumber = Convert.ToInt32(row["InternalNumber"].ToString());
                    }
                    if (!row.IsNull("Description"))
                    {
                        ret.Description = row["Description"].ToString();
                    }
                    if (!row.IsNull("Total"))
                    {
                        ret.Total = StringUtils.StringToDecimal(row["Total"].ToString());
                    }
                    if (!row.IsNull("Type"))
                    {
                        ret.Type = row["Type"].ToString();
                    }
                    if (!row.IsNull("CurrencyId"))
                    {
                        ret.CurrencyId = Convert.ToInt32(row["CurrencyId"].ToString());
                    }
                    if (!row.IsNull("DocumentTypeId"))
                    {
                        ret.DocumentTypeId = Convert.ToInt32(row["DocumentTypeId"].ToString());
                    }
                    if (!row.IsNull("CurrencyRate"))
                    {
                        ret.CurrencyRate = StringUtils.StringToDecimal(row["CurrencyRate"].ToString());
                    }
                }
                else
                {
                    ret = null;
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
            finally
            {
            }
            return ret;
        }

        /// <summary>
        /// Loads every CheckingAccountCustomers row in ascending Id order. It returns an empty list
        /// when the table is empty and null when GetDataTable returns null.
        /// </summary>
        public List<RalnoRa.Entities.CheckingAccountCustomersBE> CheckingAccountCustomerSelectAll()
        {
            RalnoRa.Entities.CheckingAccountCustomersBE ret;
            List<RalnoRa.Entities.CheckingAccountCustomersBE> list = new List<RalnoRa.Entities.CheckingAccountCustomersBE>();

            DataTable table;
            try
            {
                  
                String selectCommand = "Select " +
                                    " 	Id, CustomerKeyId, CustomerName, RegisterDate, ExpirationDate, SerieId, DocNumber, InternalNumber, Description" +
                                    " 	, Total, Type, CurrencyId, DocumentTypeId, CurrencyRate" +
                                    " 	From CheckingAccountCustomers order by Id;";

                
                table = this.GetDataTable(selectCommand);
                if (table != null)
                {
                    // Builds one new entity per row, so the entities in the list share no state.
                    for (int i = 0; i < table.Rows.Count; i++)
                    {
                        DataRow row = table.Rows[i];
                       
                        ret = new RalnoRa.Entities.CheckingAccountCustomersBE();
                        ret.Id = Convert.ToInt32(row["Id"].ToString());
                        if (!row.IsNull("Id"))
                        {
                            ret.Id = Convert.ToInt32(row["Id"].ToString());
                        }
                        if (!row.IsNull("CustomerKeyId"))
                        {
                            ret.CustomerKeyId = row["CustomerKeyId"].ToString();
                        }
                        if (!row.IsNull("CustomerName"))
                        {
                            ret.CustomerName = row["CustomerName"].ToString();
                        }
                        if (!row.IsNull("RegisterDate"))
                        {
                            ret.RegisterDate = Convert.ToDateTime(row["RegisterDate"].ToString());
                        }
                        if (!row.IsNull("ExpirationDate"))
                        {
                            ret.ExpirationDate = Convert.ToDateTime(row["ExpirationDate"].ToString());
                        }
                        if (!row.IsNull("SerieId"))
                        {
                            ret.SerieId = Convert.ToInt32(row["SerieId"].ToString());
                        }
                        if (!row.IsNull("DocNumber"))
                        {
                            ret.DocNumber = Convert.ToInt32(row["DocNumber"].ToString());
                        }
                        if (!row.IsNull("InternalNumber"))
                        {
                            ret.InternalNumber = Convert.ToInt32(row["InternalNumber"].ToString());
                        }
                        if (!row.IsNull("Description"))
                        {
                            ret.Description = row["Description"].ToString();
                        }
                        if (!row.IsNull("Total"))
                        {
                            ret.Total = StringUtils.StringToDecimal(row["Total"].ToString());
                        }
                        if (!row.IsNull("Type"))
                        {
                            ret.Type = row["Type"].ToString();
                        }
                        if (!row.IsNull("CurrencyId"))
                        {
                            ret.CurrencyId = Convert.ToInt32(row["CurrencyId"].ToString());
                        }
                        if (!row.IsNull("DocumentTypeId"))
                        {
                            ret.DocumentTypeId = Convert.ToInt32(row["DocumentTypeId"].ToString());
                        }
                        if (!row.IsNull("CurrencyRate"))
                        {
                            ret.CurrencyRate = StringUtils.StringToDecimal(row["CurrencyRate"].ToString());
                        }
                        // Rows are added in query order, so list positions follow ascending Id.
                        list.Add(ret);

                    }
                    return list;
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
            finally
            {
            }
        }
        #endregion

        #region EntityContact

        
	
		/// <summary>
		/// Inserts a contact into CustomersContacts. The CustomerKeyId column is filled from the
		/// entity's EntityKeyId and SyncStamp from the local clock. The method returns what
		/// EntityContactsSelectId gives right after the insert, not the affected-row count.
		/// </summary>
		public int EntityContactsInsert(RalnoRa.Entities.EntityContactsBE entityContact){
		String insertCommand ="Insert into CustomersContacts(" +
" 	CustomerKeyId, Name, Sex, BirthDate, Address, Phone1, Phone2, MobilePhone1, MobilePhone2, MobilePhone3" +
" 	, Email1, Email2, Email3, Obs, Title, PostalCode, State, Position, SyncStamp, FaceBook, LinkedIn, Skype, PicturePath, EntityType )" +
" values(" +
" 	@p_customerKeyId, @p_name, @p_sex, @p_birthDate, @p_address, @p_phone1, @p_phone2, @p_mobilePhone1, @p_mobilePhone2" +
" 	, @p_mobilePhone3, @p_email1, @p_email2, @p_email3, @p_obs, @p_title, @p_postalCode, @p_state, @p_position, @p_syncStamp, @p_faceBook, @p_linkedIn, @p_skype, @p_picturePath, @p_entityType " +
" 	);";

		// Has 25 slots, matching the assignments below. Any column added to the insert needs a
		// larger size.
		MySqlParameter[] param = new MySqlParameter[25];
		int ret;
		try{
		  param[0] = new MySqlParameter("@p_id", entityContact.Id);
		
		  // The entity's EntityKeyId property feeds the CustomerKeyId column.
		  param[1] = new MySqlParameter("@p_customerKeyId", entityContact.EntityKeyId);
		
		  param[2] = new MySqlParameter("@p_name", entityContact.Name);
		
		  param[3] = new MySqlParameter("@p_sex", entityContact.Sex);
		
		  param[4] = new MySqlParameter("@p_birthDate", entityContact.BirthDate);
		
		  param[5] = new MySqlParameter("@p_address", entityContact.Address);
		
		  param[6] = new MySqlParameter("@p_phone1", entityContact.Phone1);
		
		  param[7] = new MySqlParameter("@p_phone2", entityContact.Phone2);
		
		  param[8] = new MySqlParameter("@p_mobilePhone1", entityContact.MobilePhone1);
		
		  param[9] = new MySqlParameter("@p_mobilePhone2", entityContact.MobilePhone2);
		
		  param[10] = new MySqlParameter("@p_mobilePhone3", entityContact.MobilePhone3);
		
		  param[11] = new MySqlParameter("@p_email1", entityContact.Email1);
		
		  param[12] = new MySqlParameter("@p_email2", entityContact.Email2);
		
		  param[13] = new MySqlParameter("@p_email3", entityContact.Email3);
		
		  param[14] = new MySqlParameter("@p_obs", entityContact.Obs);
		
		  param[15] = new MySqlParameter("@p_title", entityContact.Title);
		
		  param[16] = new MySqlParameter("@p_postalCode", entityContact.PostalCode);
		
		  param[17] = new MySqlParameter("@p_state", entityContact.State);
		
		  param[18] = new MySqlParameter("@p_position", entityContact.Position);
		
		  // SyncStamp comes from DateTime.Now, not from the entity.
		  param[19] = new MySqlParameter("@p_syncStamp", DateTime.Now);
		
		  param[20] = new MySqlParameter("@p_faceBook", entityContact.FaceBook);
		
		  param[21] = new MySqlParameter("@p_linkedIn", entityContact.LinkedIn);
		
		  param[22] = new MySqlParameter("@p_skype", entityContact.Skype);
		
		  param[23] = new MySqlParameter("@p_picturePath", entityContact.PicturePath);
		
		  param[24] = new MySqlParameter("@p_entityType", entityContact.EntityType);
		  // The affected-row count from ExecuteCommand is discarded.
		  ExecuteCommand(insertCommand, param);
          // Must run after the insert above, because its result becomes this method's return
          // value.
          ret = this.EntityContactsSelectId();
		}
		catch(Exception ex){
		  Log.Write(ex);
		  // Failures in either the insert or the follow-up select are logged and rethrown.
		  throw ex;
		}finally{
		}
		  return ret;
		}
		

        #endregion	
    }
}
