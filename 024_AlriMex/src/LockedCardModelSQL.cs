/*
 * Base for the SQL locked-card models: subclasses implement IsCardLocked, and this class maps
 * query rows into LockedCardsBE objects.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Mono.Data.Sqlite;
using RalnoRa.Entities;

namespace AlriMex
{
	public abstract class LockedCardModelSQL : LockedCardModel
	{
		public abstract LockedCardsBE IsCardLocked(int cardNumber);


		public LockedCardModelSQL()
		{
		}

		/// <summary>
		/// Every row needs Id, Description, KeyId and LockedDate columns. A null or empty table
		/// gives an empty list, and an unparsable Id or date throws.
		/// </summary>
		public List<LockedCardsBE> DataTableToList(DataTable queryResultDT)
		{
			var list = new List<LockedCardsBE>();
			if (queryResultDT != null && queryResultDT.Rows.Count > 0)
			{
				for (int i = 0; i < queryResultDT.Rows.Count; i++)
				{
					var item = new LockedCardsBE();
					item.Id = Convert.ToInt32(queryResultDT.Rows[i]["Id"].ToString());
					item.Description = queryResultDT.Rows[i]["Description"].ToString();
					item.KeyId = queryResultDT.Rows[i]["KeyId"].ToString();
					item.LockedDate = Convert.ToDateTime(queryResultDT.Rows[i]["LockedDate"].ToString());

					list.Add(item);
				}
			}
			return list;
		}
	}
}
