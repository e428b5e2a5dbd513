/*
 * Reads rows of the XConfigPaymentTypes table into PaymentTypeBE objects and writes them back, all
 * through the single DbUniversal connection fixed when the provider is built. The four read
 * methods share one column list in which flag and account columns pass through DbUtil.CastToInt
 * for the connection's DbType, and each row is copied field by field, skipping database nulls.
 * Writes go through Save, which picks Insert or Update; on SQLite, Delete, Insert and Update also
 * call ExtendableObjectDataProvider before running their own table command. The remaining helpers
 * count documents that reference a payment type, suggest the next Id, look up a payment mechanism
 * in a global in-memory list, and insert or update just the Id and description. Most methods log
 * an exception and rethrow it, while HasDocumentsAssociated turns any failure into false.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

using System.Data.Common;
using RalnoRa.Entities;
using RalnoRa.Utils;
using RalnoRa.Data.Providers;

namespace RalnoRa.Data
{
	/// <summary>
	/// Implements IEntityProvider for PaymentTypeBE, and adds lookup and maintenance helpers beyond
	/// that interface in the Others region.
	/// </summary>
	public class PaymentTypeProvider : IEntityProvider<PaymentTypeBE>
	{
	    #region Properties

	    /// <summary>
	    /// Connection used by every method, including its DbType, which decides the SQL expressions
	    /// built by DbUtil and whether the SQLite-only extended-property steps run.
	    /// </summary>
	    private DbUniversal _currentDb;

	    #endregion

	    #region Constructor

	    /// <summary>
	    /// Binds the provider to whatever Db.CurrentDatabase holds at construction time; a later
	    /// change to that value does not reach this instance.
	    /// </summary>
	    public PaymentTypeProvider()
		{
		    _currentDb = Db.CurrentDatabase;
		}

		/// <summary>
		/// Lets a caller supply a specific connection context instead of the global current
		/// database.
		/// </summary>
		public PaymentTypeProvider(DbUniversal context)
		{
			_currentDb = context;
		}

	    #endregion

	    #region IEntityProvider Members

	    /// <summary>
	    /// Returns the payment type with the given Id, or null when no row matches; columns that
	    /// are null in the database leave the matching entity properties at their defaults.
	    /// </summary>
	    public PaymentTypeBE Get(int paymentTypeId)
		{
			// The Id column is not selected, because the caller already knows it; each CastToInt
			// expression is aliased back to its column name, so the dr lookups below keep working
			// for any DbType.
			string strSql = @"Select 
	Description, 
	 " + DbUtil.CastToInt(_currentDb.DbType, "RequiresExchange", 0) + @" as RequiresExchange, 
	 " + DbUtil.CastToInt(_currentDb.DbType, "PaymentGroup", 0) + @" as PaymentGroup, 
	 " + DbUtil.CastToInt(_currentDb.DbType, "SendToCheckingAccount", 0) + @" as SendToCheckingAccount, 
	ifnull(SyncStamp,'1900-01-01') as SyncStamp,
PaymentMechanism,
	 " + DbUtil.CastToInt(_currentDb.DbType, "BusinessAccountId", 0) + @" as BusinessAccountId, 
	 " + DbUtil.CastToInt(_currentDb.DbType, "VisibleDelivery", 0) + @" as VisibleDelivery, 
	CurrencyId,
SortOrder, 
	 " + DbUtil.CastToInt(_currentDb.DbType, "CashierAccountId", 0) + @" as CashierAccountId, 
	ImageName, 
	 " + DbUtil.CastToInt(_currentDb.DbType, "IssueDirectDebit", 0) + @" as IssueDirectDebit, 
	 " + DbUtil.CastToInt(_currentDb.DbType, "Inactive", 0) + @" as Inactive 
From XConfigPaymentTypes
Where    
    Id = @p_id;";

			try
			{
				DbParameter[] aParams = new DbParameter[1];
				// The single parameter carries the Id that the WHERE clause filters on.
				aParams[0] = _currentDb.CreateParameter("@p_Id", paymentTypeId);
				
				// A null row means no payment type has that Id, which falls through to the null
				// return at the end.
				DataRow dr = _currentDb.GetDataRow(strSql, aParams);

				if (dr != null)
				{
					PaymentTypeBE paymentType = new PaymentTypeBE();
					// Id is copied from the argument, since the query does not return it.
					paymentType.Id = paymentTypeId;

					if (dr.IsNull("Description") == false)
					{
						paymentType.Description = dr["Description"].ToString();
					}
					if (dr.IsNull("RequiresExchange") == false)
					{
						// Boolean columns are read through DbUtil.GetBoolean with the DbType,
						// because the stored form of the flag comes from the CastToInt expression
						// for that database.
						paymentType.RequiresExchange = DbUtil.GetBoolean(_currentDb.DbType, dr["RequiresExchange"]);
					}
					if (dr.IsNull("SendToCheckingAccount") == false)
					{
						paymentType.SendToCheckingAccount = DbUtil.GetBoolean(_currentDb.DbType, dr["SendToCheckingAccount"]);
					}
					if (dr.IsNull("SyncStamp") == false)
					{
						// Because the query wraps SyncStamp in ifnull, a stored null arrives as
						// the '1900-01-01' fallback and is still parsed, so this property is set
						// for every row returned.
						paymentType.SyncStamp = Convert.ToDateTime(dr["SyncStamp"].ToString());
					}
					if (dr.IsNull("PaymentMechanism") == false)
					{
						paymentType.PaymentMechanism = dr["PaymentMechanism"].ToString();
					}
					if (dr.IsNull("PaymentGroup") == false)
					{
						// The PaymentGroup column fills the entity's Group property; the two names
						// differ here and in every write method.
						paymentType.Group = Convert.ToInt32(dr["PaymentGroup"].ToString());
					}
					if (dr.IsNull("BusinessAccountId") == false)
					{
						paymentType.BusinessAccountId = Convert.ToInt32(dr["BusinessAccountId"].ToString());
					}
					if (dr.IsNull("VisibleDelivery") == false)
					{
						paymentType.VisibleDelivery = DbUtil.GetBoolean(_currentDb.DbType, dr["VisibleDelivery"]);
					}
					if (dr.IsNull("CurrencyId") == false)
					{
						paymentType.CurrencyId = Convert.ToInt32(dr["CurrencyId"].ToString());
					}
					if (dr.IsNull("SortOrder") == false)
					{
						paymentType.SortOrder = Convert.ToInt32(dr["SortOrder"].ToString());
					}
					if (dr.IsNull("CashierAccountId") == false)
					{
						paymentType.CashierAccountId = Convert.ToInt32(dr["CashierAccountId"].ToString());
					}
					if (dr.IsNull("ImageName") == false)
					{
						paymentType.ImageName = dr["ImageName"].ToString();
					}
					// This line is needed to set the value to empty and to not rise error.
					else paymentType.ImageName = string.Empty;
					
					if (dr.IsNull("IssueDirectDebit") == false)
					{
						paymentType.IssueDirectDebit = DbUtil.GetBoolean(_currentDb.DbType, dr["IssueDirectDebit"]); 
					}
					if (dr.IsNull("Inactive") == false)
					{
						paymentType.Inactive = DbUtil.GetBoolean(_currentDb.DbType, dr["Inactive"]);
					}

					// Reached only when a row exists; the entity is fully populated at this point.
					return paymentType;
				}

				//Nenhum registo encontrado.
				return null;
			}
			catch (Exception ex)
			{
				// The exception is logged here and then passed back to the caller, so callers
				// still see every failure.
				Utils.Log.Write(ex);
				throw ex;
			}
		}

		/// <summary>
		/// Loads every payment type ordered by Id, mapping each row with the same rules as Get,
		/// except that Id is read from the row.
		/// </summary>
		public List<PaymentTypeBE> GetAll()
		{
			try
			{
				List<PaymentTypeBE> paymentsTypeList = new List<global::RalnoRa.Entities.PaymentTypeBE>();
				DataTable ptTable = new DataTable();
				
				// Same column list as Get plus Id; with no WHERE clause this reads the whole table
				// in ascending Id order.
				ptTable = _currentDb.GetDataTable(@"select 	Id,Description,	 " + DbUtil.CastToInt(_currentDb.DbType, "RequiresExchange", 0) + @" as RequiresExchange, 	" + DbUtil.CastToInt(_currentDb.DbType, "PaymentGroup", 0) + @" as PaymentGroup, 
								   " + DbUtil.CastToInt(_currentDb.DbType, "SendToCheckingAccount", 0) + @" as SendToCheckingAccount, 
	ifnull(SyncStamp,'1900-01-01') as SyncStamp,
PaymentMechanism,
								   " + DbUtil.CastToInt(_currentDb.DbType, "BusinessAccountId", 0) + @" as BusinessAccountId, 
								   " + DbUtil.CastToInt(_currentDb.DbType, "VisibleDelivery", 0) + @" as VisibleDelivery, 
								CurrencyId,SortOrder, 
								   " + DbUtil.CastToInt(_currentDb.DbType, "CashierAccountId", 0) + @" as CashierAccountId, 
	ImageName, 
								   " + DbUtil.CastToInt(_currentDb.DbType, "IssueDirectDebit", 0) + @" as IssueDirectDebit, 
								   " + DbUtil.CastToInt(_currentDb.DbType, "Inactive", 0) + @" as Inactive 
								from XConfigPaymentTypes Order by Id;");
				// A null table gives a null result, while a table with no rows gives an empty
				// list; callers have to handle both.
				if (ptTable != null)
				{
					PaymentTypeBE paymentType;
					for (int i = 0; i < ptTable.Rows.Count; i++)
					{
						DataRow dr = ptTable.Rows[i];

						paymentType = new PaymentTypeBE();
						// Unlike Get, the Id comes from the row, because no single Id is known in
						// advance.
						if (dr.IsNull("Id") == false)
						{
							paymentType.Id = Convert.ToInt32(dr["Id"].ToString());
						}
						if (dr.IsNull("Description") == false)
						{
							paymentType.Description = dr["Description"].ToString();
						}
						if (dr.IsNull("RequiresExchange") == false)
						{
							paymentType.RequiresExchange = DbUtil.GetBoolean(_currentDb.DbType, dr["RequiresExchange"]); 
						}
						if (dr.IsNull("SendToCheckingAccount") == false)
						{
							paymentType.SendToCheckingAccount = DbUtil.GetBoolean(_currentDb.DbType, dr["SendToCheckingAccount"]);
						}
						if (dr.IsNull("SyncStamp") == false)
						{
							paymentType.SyncStamp = Convert.ToDateTime(dr["SyncStamp"].ToString());
						}
						if (dr.IsNull("PaymentMechanism") == false)
						{
							paymentType.PaymentMechanism = dr["PaymentMechanism"].ToString();
						}
						if (dr.IsNull("PaymentGroup") == false)
						{
							paymentType.Group = Convert.ToInt32(dr["PaymentGroup"].ToString());
						}
						if (dr.IsNull("BusinessAccountId") == false)
						{
							paymentType.BusinessAccountId = Convert.ToInt32(dr["BusinessAccountId"].ToString());
						}
						if (dr.IsNull("VisibleDelivery") == false)
						{
							paymentType.VisibleDelivery = DbUtil.GetBoolean(_currentDb.DbType, dr["VisibleDelivery"]);
						}
						if (dr.IsNull("CurrencyId") == false)
						{
							paymentType.CurrencyId = Convert.ToInt32(dr["CurrencyId"].ToString());
						}
						if (dr.IsNull("SortOrder") == false)
						{
							paymentType.SortOrder = Convert.ToInt32(dr["SortOrder"].ToString());
						}
						if (dr.IsNull("CashierAccountId") == false)
						{
							paymentType.CashierAccountId = Convert.ToInt32(dr["CashierAccountId"].ToString());
						}
						if (dr.IsNull("ImageName") == false)
						{
							paymentType.ImageName = dr["ImageName"].ToString();
						}
						// This line is needed to set the value to empty and to not rise error.
						else paymentType.ImageName = string.Empty;
						
						if (dr.IsNull("IssueDirectDebit") == false)
						{
							paymentType.IssueDirectDebit = DbUtil.GetBoolean(_currentDb.DbType, dr["IssueDirectDebit"]);
						}
						if (dr.IsNull("Inactive") == false)
						{
							paymentType.Inactive = DbUtil.GetBoolean(_currentDb.DbType, dr["Inactive"]);
						}

						// One entity per row, so the list keeps the query's Id order.
						paymentsTypeList.Add(paymentType);
					}

					return paymentsTypeList;
				}
				return null;
			}
			catch (Exception ex)
			{
				Utils.Log.Write(ex);
				throw ex;
			}
		}

		/// <summary>
		/// Same mapping as GetAll, restricted to rows whose PaymentGroup equals the numeric value
		/// of the given enum member.
		/// </summary>
		public List<PaymentTypeBE> GetPaymentTypesByGroup(PaymentTypeGroup ptg)
		{
			try
			{
				List<PaymentTypeBE> paymentsTypeList = new List<global::RalnoRa.Entities.PaymentTypeBE>();
				DataTable ptTable = new DataTable();
				// The enum is cast to int and written into the SQL text; for a member whose value
				// is 2 the filter reads "Where PaymentGroup = 2 Order by Id".
				ptTable = _currentDb.GetDataTable(@"select 	Id,Description,	 " + DbUtil.CastToInt(_currentDb.DbType, "RequiresExchange", 0) + @" as RequiresExchange, 	
" + DbUtil.CastToInt(_currentDb.DbType, "PaymentGroup", 0) + @" as PaymentGroup, 
	   " + DbUtil.CastToInt(_currentDb.DbType, "SendToCheckingAccount", 0) + @" as SendToCheckingAccount, 
	ifnull(SyncStamp,'1900-01-01') as SyncStamp,
PaymentMechanism,
	   " + DbUtil.CastToInt(_currentDb.DbType, "BusinessAccountId", 0) + @" as BusinessAccountId, 
	   " + DbUtil.CastToInt(_currentDb.DbType, "VisibleDelivery", 0) + @" as VisibleDelivery, 
	CurrencyId,SortOrder, 
	   " + DbUtil.CastToInt(_currentDb.DbType, "CashierAccountId", 0) + @" as CashierAccountId, 
	ImageName, 
	   " + DbUtil.CastToInt(_currentDb.DbType, "IssueDirectDebit", 0) + @" as IssueDirectDebit, 
	   " + DbUtil.CastToInt(_currentDb.DbType, "Inactive", 0) + @" as Inactive 
	from XConfigPaymentTypes 
	Where PaymentGroup = " + (int)ptg + " Order by Id;");
				// Null table gives null and no matching rows gives an empty list, the same as
				// GetAll.
				if (ptTable != null)
				{
					PaymentTypeBE paymentType;
					for (int i = 0; i < ptTable.Rows.Count; i++)
					{
						DataRow dr = ptTable.Rows[i];

						paymentType = new PaymentTypeBE();
						if (dr.IsNull("Id") == false)
						{
							paymentType.Id = Convert.ToInt32(dr["Id"].ToString());
						}
						if (dr.IsNull("Description") == false)
						{
							paymentType.Description = dr["Description"].ToString();
						}
						if (dr.IsNull("RequiresExchange") == false)
						{
							paymentType.RequiresExchange = DbUtil.GetBoolean(_currentDb.DbType, dr["RequiresExchange"]);
						}
						if (dr.IsNull("SendToCheckingAccount") == false)
						{
							paymentType.SendToCheckingAccount = DbUtil.GetBoolean(_currentDb.DbType, dr["SendToCheckingAccount"]);
						}
						if (dr.IsNull("SyncStamp") == false)
						{
							paymentType.SyncStamp = Convert.ToDateTime(dr["SyncStamp"].ToString());
						}
						if (dr.IsNull("PaymentMechanism") == false)
						{
							paymentType.PaymentMechanism = dr["PaymentMechanism"].ToString();
						}
						if (dr.IsNull("PaymentGroup") == false)
						{
							paymentType.Group = Convert.ToInt32(dr["PaymentGroup"].ToString());
						}
						if (dr.IsNull("BusinessAccountId") == false)
						{
							paymentType.BusinessAccountId = Convert.ToInt32(dr["BusinessAccountId"].ToString());
						}
						if (dr.IsNull("VisibleDelivery") == false)
						{
							paymentType.VisibleDelivery = DbUtil.GetBoolean(_currentDb.DbType, dr["VisibleDelivery"]);
						}
						if (dr.IsNull("CurrencyId") == false)
						{
							paymentType.CurrencyId = Convert.ToInt32(dr["CurrencyId"].ToString());
						}
						if (dr.IsNull("SortOrder") == false)
						{
							paymentType.SortOrder = Convert.ToInt32(dr["SortOrder"].ToString());
						}
						if (dr.IsNull("CashierAccountId") == false)
						{
							paymentType.CashierAccountId = Convert.ToInt32(dr["CashierAccountId"].ToString());
						}
						if (dr.IsNull("ImageName") == false)
						{
							paymentType.ImageName = dr["ImageName"].ToString();
						}
						// This line is needed to set the value to empty and to not rise error.
						else paymentType.ImageName = string.Empty;
						
						if (dr.IsNull("IssueDirectDebit") == false)
						{
							paymentType.IssueDirectDebit = DbUtil.GetBoolean(_currentDb.DbType, dr["IssueDirectDebit"]);
						}
						if (dr.IsNull("Inactive") == false)
						{
							paymentType.Inactive = DbUtil.GetBoolean(_currentDb.DbType, dr["Inactive"]);
						}

						paymentsTypeList.Add(paymentType);
					}

					return paymentsTypeList;
				}
				return null;
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				throw ex;
			}
		}

		/// <summary>
		/// Removes the payment type whose Id matches the entity's Id and returns true whenever no
		/// exception occurs, even if no row had that Id.
		/// </summary>
		public bool Delete(PaymentTypeBE paymentType)
		{
			const string strSql = @"Delete from XConfigPaymentTypes 
Where    
    Id = @p_id;";

			try
			{
				DbParameter[] aParams = new DbParameter[1];
				// Only the entity's Id is used; its other properties do not affect the delete.
				aParams[0] = _currentDb.CreateParameter("@p_Id", paymentType.Id);

				// On SQLite, the entity's extended object properties are deleted first through
				// ExtendableObjectDataProvider, before the table row itself; on other database
				// types this step is skipped.
				if (_currentDb.DbType == DbTypeConnection.Sqlite)
				{
                    // Delete object properties.
                    var dataProvider = new ExtendableObjectDataProvider<PaymentTypeBE>(_currentDb);
                    dataProvider.Delete(paymentType);
				}

				// The row delete runs after the optional property cleanup, so a failure in that
				// cleanup stops it from running.
				_currentDb.ExecuteCommand(strSql, aParams);

				// The return value carries no row count; failures surface only as rethrown
				// exceptions.
				return true;
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				throw ex;
			}
		}

		/// <summary>
		/// Dispatches on isNew to Insert or Update and returns true when neither throws; the caller
		/// decides which path applies, and nothing here checks whether the Id already exists.
		/// </summary>
		public bool Save(PaymentTypeBE Entity, bool isNew)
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
		/// Inserts a full row using the Id carried by the entity; GetNextSugestedId returns max(Id)
		/// + 1, which is one value a caller could use.
		/// </summary>
		private void Insert(PaymentTypeBE paymentType)
		{
			const string strSql = @"Insert into XConfigPaymentTypes(
    Id,
Description,
RequiresExchange,
SendToCheckingAccount,
    SyncStamp, PaymentMechanism,
    PaymentGroup, BusinessAccountId, VisibleDelivery, CurrencyId,
    SortOrder, CashierAccountId, ImageName, IssueDirectDebit, Inactive)
values(
    @p_id,
    @p_description,
    @p_requiresExchange,
    @p_sendToCheckingAccount,
    @p_syncStamp, @p_paymentMechanism,
    @p_group, @p_businessAccountId, @p_visibleDelivery, @p_currencyId,
    @p_sortOrder, @p_CashierAccountId, @p_imageName, @p_issueDirectDebit, @p_inactive 
    );";

			try
			{
				// Fifteen parameters, one for each of the fifteen columns listed in the INSERT
				// statement.
				DbParameter[] aParams = new DbParameter[15];
				aParams[0] = _currentDb.CreateParameter("@p_Id", paymentType.Id);
				aParams[1] = _currentDb.CreateParameter("@p_Description", paymentType.Description);
				aParams[2] = _currentDb.CreateParameter("@p_RequiresExchange", paymentType.RequiresExchange);
				aParams[3] = _currentDb.CreateParameter("@p_SendToCheckingAccount", paymentType.SendToCheckingAccount);
				// SyncStamp is always stamped with the current local time, whatever value the
				// entity holds.
				aParams[4] = _currentDb.CreateParameter("@p_syncStamp", DateTime.Now);
				aParams[5] = _currentDb.CreateParameter("@p_paymentMechanism", paymentType.PaymentMechanism);
				aParams[6] = _currentDb.CreateParameter("@p_group", paymentType.Group);
				aParams[7] = _currentDb.CreateParameter("@p_businessAccountId", paymentType.BusinessAccountId);
				aParams[8] = _currentDb.CreateParameter("@p_visibleDelivery", paymentType.VisibleDelivery);
				aParams[9] = _currentDb.CreateParameter("@p_currencyId", paymentType.CurrencyId);
				aParams[10] = _currentDb.CreateParameter("@p_sortOrder", paymentType.SortOrder);
				aParams[11] = _currentDb.CreateParameter("@p_CashierAccountId", paymentType.CashierAccountId);
				aParams[12] = _currentDb.CreateParameter("@p_imageName", paymentType.ImageName);
				aParams[13] = _currentDb.CreateParameter("@p_issueDirectDebit", paymentType.IssueDirectDebit);
				aParams[14] = _currentDb.CreateParameter("@p_inactive", paymentType.Inactive);
				
				// On SQLite, the entity's extended properties are saved, with false as the second
				// argument, before the main row is inserted.
				if (_currentDb.DbType == DbTypeConnection.Sqlite)
				{
					var dataProvider = new ExtendableObjectDataProvider<PaymentTypeBE>(_currentDb);
					dataProvider.Save(paymentType, false);
				}	
				
				// The table insert runs last, so an exception from the SQLite property save stops
				// the row from being written.
				_currentDb.ExecuteCommand(strSql, aParams);
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				throw ex;
			}
		}

		/// <summary>
		/// Overwrites every column except Id for the row whose Id matches the entity, so any
		/// property left at its default overwrites the stored value.
		/// </summary>
		private void Update(PaymentTypeBE paymentType)
		{
			const string strSql = @"Update XConfigPaymentTypes
    Set 
        Description = @p_description,
        RequiresExchange = @p_requiresExchange,
        SendToCheckingAccount = @p_sendToCheckingAccount, 
        PaymentGroup = @p_group, 
        SyncStamp = @p_syncStamp, 	PaymentMechanism = @p_paymentMechanism, 
        BusinessAccountId = @p_businessAccountId, 	VisibleDelivery = @p_visibleDelivery, 
        CurrencyId = @p_currencyId,
	SortOrder = @p_sortOrder, CashierAccountId = @p_CashierAccountId, 
        ImageName = @p_imageName, IssueDirectDebit = @p_issueDirectDebit, Inactive = @p_inactive 
    Where 
        Id = @p_id;";

			try
			{
				DbParameter[] aParams = new DbParameter[15];
				aParams[0] = _currentDb.CreateParameter("@p_Id", paymentType.Id);
				aParams[1] = _currentDb.CreateParameter("@p_Description", paymentType.Description);
				aParams[2] = _currentDb.CreateParameter("@p_RequiresExchange", paymentType.RequiresExchange);
				aParams[3] = _currentDb.CreateParameter("@p_sendToCheckingAccount", paymentType.SendToCheckingAccount);
				// As in Insert, each update refreshes SyncStamp to the current local time.
				aParams[4] = _currentDb.CreateParameter("@p_syncStamp", DateTime.Now);
				aParams[5] = _currentDb.CreateParameter("@p_paymentMechanism", paymentType.PaymentMechanism);
				aParams[6] = _currentDb.CreateParameter("@p_group", paymentType.Group);
				aParams[7] = _currentDb.CreateParameter("@p_businessAccountId", paymentType.BusinessAccountId);
				aParams[8] = _currentDb.CreateParameter("@p_visibleDelivery", paymentType.VisibleDelivery);
				aParams[9] = _currentDb.CreateParameter("@p_currencyId", paymentType.CurrencyId);
				aParams[10] = _currentDb.CreateParameter("@p_sortOrder", paymentType.SortOrder);
				aParams[11] = _currentDb.CreateParameter("@p_CashierAccountId", paymentType.CashierAccountId);
				aParams[12] = _currentDb.CreateParameter("@p_imageName", paymentType.ImageName);
				aParams[13] = _currentDb.CreateParameter("@p_issueDirectDebit", paymentType.IssueDirectDebit);
				aParams[14] = _currentDb.CreateParameter("@p_inactive", paymentType.Inactive);
				
				// The same SQLite extended-property save as in Insert runs before the table
				// update.
				if (_currentDb.DbType == DbTypeConnection.Sqlite)
				{
					var dataProvider = new ExtendableObjectDataProvider<PaymentTypeBE>(_currentDb);
					dataProvider.Save(paymentType, false);
				}	
					
				// The table update runs after the extended-property save, so if that save throws,
				// the row keeps its old values.
				_currentDb.ExecuteCommand(strSql, aParams);
			}
			catch (Exception e)
			{
				Log.Write(e);
				throw e;
			}
		}

		#endregion

		#region Others
		
		/// <summary>
		/// Check if this forma de pagamento is associated to any document.
		/// </summary>
		/// <param name="paymentTypeId">Id of this forma de pagamento.</param>
		/// <returns>True if this forma de pagamento is associated to any document and false otherwise.</returns>
		public bool HasDocumentsAssociated(int paymentTypeId)
		{
			// Any error, including a missing result row, is swallowed by the catch below and
			// reported as false.
			try
			{
				// Collects matching Ids from four document tables with UNION ALL and counts them;
				// with 2 rows in DocumentsHeaders and 1 in receiptspaymentdetails the count is 3,
				// and the Id is compared as a quoted text value.
				string strSqlHasDocs = "select Count(Id) from ( " 
										+ "	select Id from DocumentsHeaders where PaymentType = '" + paymentTypeId + "' " 
										+ "	 union all "
										+ "	select        Id from docheaderscanceled where PaymentType = '" + paymentTypeId + "' "
										+ "	 union all "
										+ "	select        Id from receiptspaymentdetails where PaymentTypeId = '" + paymentTypeId + "' "
										+ "	 union all " 
										+ "	select Id from docheadersmanual where PaymentType = '" + paymentTypeId + "') as tab";
				
				// The count query always yields one row, and its first column holds the total.
				var dr = _currentDb.GetDataRow(strSqlHasDocs);
				
				var hasDocs = Convert.ToInt32(dr[0].ToString());
				// Any non-zero total means at least one document refers to this payment type.
				if (hasDocs != 0) // Contains docs
				{
					return true;
				}
				return false;
			}
			catch(Exception)
			{
				// A query failure yields false, which a caller cannot tell apart from "no
				// documents".
				return false;
			}
		}
		
		/// <summary>
		/// Gets the next sugested id of payments.
		/// </summary>
		/// <returns>The next sugested id.</returns>
		public int GetNextSugestedId()
		{
			// ifnull maps an empty table to 0 before adding one, so an empty table suggests 1 and
			// a table whose highest Id is 7 suggests 8.
			string strSql = "select ifnull(max(id),0) + 1 as Id from XConfigPaymentTypes";
			
			var dr = _currentDb.GetDataRow(strSql);
			if (dr != null)
			{
				return Convert.ToInt32(dr[0].ToString());
			}
			// Zero is returned only when the query yields no row.
			return 0;
		}
		
		/// <summary>
		/// Get the payment type mechanism.
		/// </summary>
		/// <param name="paymentTypeId">Id of payment type.</param>
		/// <returns>Payment tyme mechanism</returns>
		public string GetPaymentMechanism(int paymentTypeId)
		{
			// Reads the in-memory GlobalVars.GlobalListPaymentType instead of the database, so the
			// answer reflects that list as it currently stands.
			var list = GlobalVars.GlobalListPaymentType;
			for (int i = 0; i < list.Count; i++)
			{
				if (paymentTypeId == list[i].Id)
				{
					// The first entry with a matching Id decides the result; an empty or null
					// mechanism on that entry is reported as PaymentMechanism.NU.
					return !string.IsNullOrEmpty(list[i].PaymentMechanism) ? list[i].PaymentMechanism : PaymentMechanism.NU.ToString();
				}
			}
			// When no entry has the Id, the method reports PaymentMechanism.OU.
			return PaymentMechanism.OU.ToString();
		}
		
		/// <summary>
		/// Insert or updates one payment type. If the payment type does not exists, the method insert one new payment type. If payment type still exists, updates it.
		/// </summary>
		/// <param name="paymentBE">Instance of payment type being insert or updated.</param>
		/// <returns>If payment type still exists, return an integer greater than zero indicating the number of changes made reflecting the execution result.</returns>
		public int InsertOrUpdate(PaymentTypeBE paymentBE)
		{
			// Checks by Id whether the row exists, then updates only the description or inserts a
			// minimal row, and returns the count from ExecuteCommand.
			try
			{
				string strSql = "";
				// The Id is written into the SQL text and used only to test whether a row already
				// exists.
				string strSqlPayment = " SELECT Id FROM XConfigPaymentTypes WHERE Id = " + paymentBE.Id;

				DbParameter[] aParams = new DbParameter[1];
				// A null description is stored as an empty string; the same parameter serves both
				// the UPDATE and the INSERT.
				aParams[0] = _currentDb.CreateParameter("@p_description", paymentBE.Description ?? string.Empty);

				// A non-null row means the Id exists, which selects the UPDATE branch.
				var dr = _currentDb.GetDataRow(strSqlPayment);
				if (dr != null) 
				{ 
					// For an existing row only Description changes; every other column, including
					// SyncStamp, keeps its stored value.
					strSql = " UPDATE XConfigPaymentTypes SET " 
							+ " Description = @p_description"
							+ " WHERE Id = " + paymentBE.Id;
				}
				else 
				{
					// A new row gets only Id, Description and the two flags written as 0 or 1, so
					// for an entity with RequiresExchange true and SendToCheckingAccount false the
					// values are (Id, @p_description, 1, 0); every other column takes whatever the
					// table supplies.
					strSql = " INSERT INTO XConfigPaymentTypes " 
							+ " (Id, Description, RequiresExchange, SendToCheckingAccount) " 
							+ " values (" + paymentBE.Id + ",@p_description," 
							+ ((paymentBE.RequiresExchange == false) ? '0' : '1') + "," 
							+ ((paymentBE.SendToCheckingAccount == false) ? "0" : "1") + ")";
				}
				// The count from ExecuteCommand is passed straight back to the caller as the
				// result.
				var result = _currentDb.ExecuteCommand(strSql, aParams);
				
				return result;
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				throw ex;
			}
		}
		
		/// <summary>
		/// Builds the same entities as GetAll, in Id order, but returns them in a non-generic
		/// ArrayList.
		/// </summary>
		public ArrayList GetArrayList()
		{
			try
			{
				ArrayList paymentsTypeList = new ArrayList();
				DataTable ptTable = new DataTable();
				
				// Same query as GetAll: every row in the table, sorted by Id.
				ptTable = _currentDb.GetDataTable(@"select 	Id,Description,	" + DbUtil.CastToInt(_currentDb.DbType, "RequiresExchange", 0) + @" as RequiresExchange, 	" + DbUtil.CastToInt(_currentDb.DbType, "PaymentGroup", 0) + @" as PaymentGroup, 
								   " + DbUtil.CastToInt(_currentDb.DbType, "SendToCheckingAccount", 0) + @" as SendToCheckingAccount, 
	ifnull(SyncStamp,'1900-01-01') as SyncStamp,
PaymentMechanism,
								   " + DbUtil.CastToInt(_currentDb.DbType, "BusinessAccountId", 0) + @" as BusinessAccountId, 
								   " + DbUtil.CastToInt(_currentDb.DbType, "VisibleDelivery", 0) + @" as VisibleDelivery, 
								CurrencyId,SortOrder, 
								   " + DbUtil.CastToInt(_currentDb.DbType, "CashierAccountId", 0) + @" as CashierAccountId, 
	ImageName, 
								   " + DbUtil.CastToInt(_currentDb.DbType, "IssueDirectDebit", 0) + @" as IssueDirectDebit, 
								   " + DbUtil.CastToInt(_currentDb.DbType, "Inactive", 0) + @" as Inactive 
								from XConfigPaymentTypes Order by Id;");
				// Null table gives null and an empty table gives an empty ArrayList, matching
				// GetAll.
				if (ptTable != null)
				{
					PaymentTypeBE paymentType;
					for (int i = 0; i < ptTable.Rows.Count; i++)
					{
						DataRow dr = ptTable.Rows[i];

						paymentType = new PaymentTypeBE();
						if (dr.IsNull("Id") == false)
						{
							paymentType.Id = Convert.ToInt32(dr["Id"].ToString());
						}
						if (dr.IsNull("Description") == false)
						{
							paymentType.Description = dr["Description"].ToString();
						}
						if (dr.IsNull("RequiresExchange") == false)
						{
							paymentType.RequiresExchange = DbUtil.GetBoolean(_currentDb.DbType, dr["RequiresExchange"]);
						}
						if (dr.IsNull("SendToCheckingAccount") == false)
						{
							paymentType.SendToCheckingAccount = DbUtil.GetBoolean(_currentDb.DbType, dr["SendToCheckingAccount"]);
						}
						if (dr.IsNull("SyncStamp") == false)
						{
							paymentType.SyncStamp = Convert.ToDateTime(dr["SyncStamp"].ToString());
						}
						if (dr.IsNull("PaymentMechanism") == false)
						{
							paymentType.PaymentMechanism = dr["PaymentMechanism"].ToString();
						}
						if (dr.IsNull("PaymentGroup") == false)
						{
							paymentType.Group = Convert.ToInt32(dr["PaymentGroup"].ToString());
						}
						if (dr.IsNull("BusinessAccountId") == false)
						{
							paymentType.BusinessAccountId = Convert.ToInt32(dr["BusinessAccountId"].ToString());
						}
						if (dr.IsNull("VisibleDelivery") == false)
						{
							paymentType.VisibleDelivery = DbUtil.GetBoolean(_currentDb.DbType, dr["VisibleDelivery"]);
						}
						if (dr.IsNull("CurrencyId") == false)
						{
							paymentType.CurrencyId = Convert.ToInt32(dr["CurrencyId"].ToString());
						}
						if (dr.IsNull("SortOrder") == false)
						{
							paymentType.SortOrder = Convert.ToInt32(dr["SortOrder"].ToString());
						}
						if (dr.IsNull("CashierAccountId") == false)
						{
							paymentType.CashierAccountId = Convert.ToInt32(dr["CashierAccountId"].ToString());
						}
						if (dr.IsNull("ImageName") == false)
						{
							paymentType.ImageName = dr["ImageName"].ToString();
						}
						// This line is needed to set the value to empty and to not rise error.
						else paymentType.ImageName = string.Empty;
						
						if (dr.IsNull("IssueDirectDebit") == false)
						{
							paymentType.IssueDirectDebit = DbUtil.GetBoolean(_currentDb.DbType, dr["IssueDirectDebit"]);
						}
						if (dr.IsNull("Inactive") == false)
						{
							paymentType.Inactive = DbUtil.GetBoolean(_currentDb.DbType, dr["Inactive"]);
						}

						// Entries are stored as object, so callers have to cast each one back to
						// PaymentTypeBE.
						paymentsTypeList.Add(paymentType);
					}

					// Returned in the same Id order as the rows of the query.
					return paymentsTypeList;
				}
				return null;
			}
			catch (Exception ex)
			{
				Utils.Log.Write(ex);
				throw ex;
			}
		}
		
		#endregion
	}
}
