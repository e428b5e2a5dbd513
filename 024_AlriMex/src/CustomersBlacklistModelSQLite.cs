/*
 * Implements the customer blacklist on SQLite through the shared Database object. Each operation
 * opens the connection, runs its SQL, closes the connection and then throws any exception it
 * collected. Reads list every blacklist row with its entity name and refresh the inherited cache,
 * and unbans patch the cached row so cached reads match the database. A ban is refused when the
 * customer already has a row whose EndDate falls on the fixed day in the check query, which this
 * code treats as a current ban.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Mono.Data.Sqlite;

namespace AlriMex
{
	public class CustomersBlacklistModelSQLite : CustomersBlacklistModelSQL
	{
		private Database database;

		public CustomersBlacklistModelSQLite(Database database)
		{
			this.database = database;

		}

		/// <summary>
		/// Returns the cache without a query only when viaCache is true and the cache is set.
		/// Otherwise it reads the table, and even an empty result from a failed read becomes the
		/// new cache.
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


				// GetDataTable yields null on a failed query, and DataTableToList turns that into
				// an empty list.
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
		/// Problems are kept in exception and thrown after CloseConnection, so the connection is
		/// not left open. On success the new row's id is copied into customerBanned.Id.
		/// </summary>
		public override void BanCustomer(CustomerBlacklistBE customerBanned)
		{
			CustomerBlacklistOperationException exception = null;

			database.OpenConnection();
			if (customerBanned.CustomerKeyId != null)
			{
				string endDate = customerBanned.EndDate.ToString("yyyy-MM-dd HH:mm");
				string startDate = customerBanned.StartDate.ToString("yyyy-MM-dd HH:mm");
				// Only a null SaleZoneAreaObjectId becomes "-1"; an empty string is stored as it
				// is.
				string saleZoneAreaObjectId = customerBanned.SaleZoneAreaObjectId == null ? "-1" : customerBanned.SaleZoneAreaObjectId;
				// Single quotes in the key are doubled before it is quoted. date(EndDate) drops
				// the time part, so a row on that day at any hour counts as a current ban.
				string query = "select 1 from customersblacklist where CustomerKeyId = '" + customerBanned.CustomerKeyId.Replace("'", "''") + "' AND date(EndDate) = date('1900-01-01')";
				DataTable verifyResult = database.GetDataTable(query);

				// A null table from a failed check counts as no rows, so the insert still goes
				// ahead.
				if ((verifyResult != null && verifyResult.Rows.Count <= 0) || verifyResult == null)
				{
					query = "Insert into CustomersBlacklist(CustomerKeyId,SaleZoneAreaObjectId,StartDate,EndDate,Reason)values(@p_customerKeyId,@p_saleZoneAreaObjectId,@p_startDate,@p_endDate,@p_reason);";
					IDbDataParameter[] parameters = new IDbDataParameter[] {
						new SqliteParameter("@p_customerKeyId", customerBanned.CustomerKeyId),
						new SqliteParameter("@p_saleZoneAreaObjectId", saleZoneAreaObjectId),
						new SqliteParameter("@p_startDate", startDate),
						new SqliteParameter("@p_endDate", endDate),
						new SqliteParameter("@p_reason", customerBanned.Reason ?? "")
					};

					// -1 means the command failed and 0 means no row was written. Both raise
					// CustomerBlacklistOperationException.
					if (database.ExecuteCommand(query, parameters) <= 0)
					{
						exception = new CustomerBlacklistOperationException("User <" + customerBanned.CustomerKeyId + "> is already banned.");
					}
					else
					{
						// Read before CloseConnection below, on the same open connection.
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
		/// Sets EndDate on the row with customerUnBanned.Id. CustomerKeyId is only checked for null
		/// and is not used in the query.
		/// </summary>
		public override void UnBanCustomer(CustomerBlacklistBE customerUnBanned)
		{
			CustomerBlacklistOperationException exception = null;
			string query = "";
			database.OpenConnection();
			if (customerUnBanned.CustomerKeyId != null)
			{
				// EndDate is formatted as yyyy-MM-dd HH:mm, so seconds are dropped.
				query = "Update CustomersBlacklist SET EndDate = '" + customerUnBanned.EndDate.ToString("yyyy-MM-dd HH:mm")
				+ "' WHERE Id = " + customerUnBanned.Id.ToString() + ";";
				// Zero affected rows (unknown Id) or -1 (failed command) raise
				// CustomerBlacklistOperationException, and the cache is not touched.
				if (database.ExecuteCommand(query) <= 0)
				{
					exception = new CustomerBlacklistOperationException("User <" + customerUnBanned.CustomerKeyId + "> is already banned.");
				}
				else
				{
					// Updates the cached entry in place. Nothing is changed when the cache is null or
					// has no row with that Id.
					var cached = Cache == null ? null : Cache.Where(o => o.Id == customerUnBanned.Id).LastOrDefault();
					if (cached != null)
					{
						cached.EndDate = customerUnBanned.EndDate;
					}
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
