/*
 * Base for the SQL-backed customer blacklist models. Subclasses list, ban and unban customers,
 * while this class turns query rows into CustomerBlacklistBE objects and holds the list that
 * subclasses store through Cache after each database read.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Mono.Data.Sqlite;

namespace AlriMex
{
	public abstract class CustomersBlacklistModelSQL : AlriMex.CustomersBlacklistModel
	{
		private List<CustomerBlacklistBE> cache;
		public abstract List<CustomerBlacklistBE> GetAllBlacklistedCustomers(bool viaCache);

		public abstract void BanCustomer(CustomerBlacklistBE customerBanned);

		public abstract void UnBanCustomer(CustomerBlacklistBE customerBanned);

		/// <summary>
		/// Gives an empty list for a null or empty table. Id and both dates are parsed from their
		/// string form, so an unparsable value throws.
		/// </summary>
		public List<CustomerBlacklistBE> DataTableToList(DataTable queryResultDT)
		{
			var list = new List<CustomerBlacklistBE>();
			if (queryResultDT != null && queryResultDT.Rows.Count > 0)
			{
				for (int i = 0; i < queryResultDT.Rows.Count; i++)
				{
					var item = new CustomerBlacklistBE();
					item.Id = Convert.ToInt32(queryResultDT.Rows[i]["Id"].ToString());
					item.CustomerKeyId = queryResultDT.Rows[i]["CustomerKeyId"].ToString();
					item.EndDate = Convert.ToDateTime(queryResultDT.Rows[i]["EndDate"].ToString());
					item.StartDate = Convert.ToDateTime(queryResultDT.Rows[i]["StartDate"].ToString());
					item.Reason = queryResultDT.Rows[i]["Reason"].ToString();

					list.Add(item);
				}
			}
			return list;
		}
		public List<CustomerBlacklistBE> Cache
		{
			get
			{
				return cache;
			}
			set
			{
				cache = value;
			}
		}
		public List<CustomerBlacklistBE> GetCache()
		{
			return cache;
		}
	}
}
