/*
 * Implements the customer blacklist on MySQL through the shared Database object. Each operation
 * opens the connection, runs its SQL, closes the connection and only then throws any exception it
 * collected. A read lists every blacklist row joined to its entity name and refreshes the
 * inherited cache, and an unban patches the matching cached row so later cached reads show the new
 * end date. A ban is refused when the customer already has a row whose EndDate equals the fixed
 * value in the check query, which this code treats as a current ban.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MySqlConnector;

namespace AlriMex
{
	public class CustomersBlacklistModelSQLMy : CustomersBlacklistModelSQL
	{
		private Database database;

		public CustomersBlacklistModelSQLMy(Database database)
		{
			this.database = database;

		}

		/// <summary>
		/// Returns the cache without querying only when viaCache is true and a cache exists.
		/// Otherwise it reads the table and replaces the cache, even with an empty list from a
		/// failed read.
		/// </summary>
		public override List<CustomerBlacklistBE> GetAllBlacklistedCustomers(bool viaCache)
		{
			var l = new List<CustomerBlacklistBE>();
			if (!viaCache || Cache == null)
			{
				database.OpenConnection();
				string query = @"SELECT customersblacklist.Id As Id,CustomerKeyId,StartDate,EndDate,Reason, Name AS CustomerName  FROM
									customersblacklist
									LEFT JOIN entities ON entities.keyid = customersblacklist.customerKeyId";


				// GetDataTable returns null on a failed query, and DataTableToList maps that null
				// to an empty list.
				try
				{
					l = DataTableToList(database.GetDataTable(query));
				}
				catch (Exception)
				{
				}

				Cache = l.Clone();
				database.CloseConnection();
			}
			else
			{
				l = Cache.Clone();
			}
			return l;
		}

		/// <summary>
		/// Failures are stored in exception and thrown after CloseConnection, so the connection is
		/// closed first. On success the new row's id is written back to customerBanned.Id.
		/// </summary>
		public override void BanCustomer(CustomerBlacklistBE customerBanned)
		{
			CustomerBlacklistOperationException exception = null;

			database.OpenConnection();
			if (customerBanned.CustomerKeyId != null)
			{
				string endDate = customerBanned.EndDate.ToString("yyyy-MM-dd HH:mm");
				string startDate = customerBanned.StartDate.ToString("yyyy-MM-dd HH:mm");
				// Both a null and an empty SaleZoneAreaObjectId are stored as "-1".
				string saleZoneAreaObjectId = string.IsNullOrEmpty(customerBanned.SaleZoneAreaObjectId) ? "-1" : customerBanned.SaleZoneAreaObjectId;
				// Backslashes and single quotes are doubled before the key goes inside quotes, so
				// O'Neil becomes O''Neil. EndDate is compared as it is, with no date() around it.
				string checkCommand = "select 1 from customersblacklist where CustomerKeyId = '" + customerBanned.CustomerKeyId.Replace("\\", "\\\\").Replace("'", "''") + "' AND EndDate = date('1900-01-01')";
				DataTable verifyResult = database.GetDataTable(checkCommand);
				// A null table from a failed check is handled like an empty one, so the insert is
				// still attempted.
				if ((verifyResult != null && verifyResult.Rows.Count <= 0) || verifyResult == null)
				{
					string query = "Insert into CustomersBlacklist(CustomerKeyId,SaleZoneAreaObjectId,StartDate,EndDate,Reason)values(@p_customerKeyId,@p_saleZoneAreaObjectId,@p_startDate,@p_endDate,@p_reason);";
					IDbDataParameter[] parameters = new IDbDataParameter[] {
						new MySqlParameter("@p_customerKeyId", customerBanned.CustomerKeyId),
						new MySqlParameter("@p_saleZoneAreaObjectId", saleZoneAreaObjectId),
						new MySqlParameter("@p_startDate", startDate),
						new MySqlParameter("@p_endDate", endDate),
						new MySqlParameter("@p_reason", customerBanned.Reason ?? "")
					};

					// ExecuteCommand returns -1 when the command fails and 0 when no row was
					// written. Both cases raise CustomerBlacklistOperationException.
					if (database.ExecuteCommand(query, parameters) <= 0)
					{
						exception = new CustomerBlacklistOperationException("User <" + customerBanned.CustomerKeyId + "> is already banned.");
					}
					else
					{
						// Read while the connection is still open, before CloseConnection runs.
						customerBanned.Id = (int)database.GetLastInsertId();
					}
				}
				else
				{
					exception = new CustomerAlreadyBannedException("User <" + customerBanned.CustomerKeyId + "> is already banned.");
				}
			}
			else
			{
				exception = new InvalidCustomerKeyIdException();
			}
			database.CloseConnection();
			if (exception != null)
			{
				throw exception;
			}
		}

		/// <summary>
		/// Sets the EndDate of the row whose Id matches customerUnBanned.Id. CustomerKeyId is only
		/// tested for null and is not part of the query.
		/// </summary>
		public override void UnBanCustomer(CustomerBlacklistBE customerUnBanned)
		{
			CustomerBlacklistOperationException exception = null;
			string query = "";
			database.OpenConnection();
			if (customerUnBanned.CustomerKeyId != null)
			{
				// EndDate is written as yyyy-MM-dd HH:mm text, so seconds are not stored.
				query = "Update CustomersBlacklist SET EndDate = '" + customerUnBanned.EndDate.ToString("yyyy-MM-dd HH:mm")
				+ "' WHERE Id = " + customerUnBanned.Id.ToString() + ";";
				// An unknown Id (0 rows) or a failed command (-1) raises
				// CustomerBlacklistOperationException and leaves the cache untouched.
				if (database.ExecuteCommand(query) <= 0)
				{
					exception = new CustomerBlacklistOperationException("User <" + customerUnBanned.CustomerKeyId + "> is already banned.");
				}
				else
				{
					// Updates the cached entry only when the cache is loaded and holds this Id.
					var cached = Cache?.Where(o => o.Id == customerUnBanned.Id).LastOrDefault();
					if (cached != null) cached.EndDate = customerUnBanned.EndDate;
				}
			}
			else
			{
				exception = new InvalidCustomerKeyIdException();
			}
			database.CloseConnection();
			if (exception != null)
			{
				throw exception;
			}
		}



	

	}
}
