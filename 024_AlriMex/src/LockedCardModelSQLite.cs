using System;
using System.Data.Common;
using System.Collections.Generic;
using Mono.Data.Sqlite;
using RalnoRa.Entities;

namespace AlriMex
{
	public class LockedCardModelSQLite : LockedCardModelSQL
	{
		private Database database;

		public LockedCardModelSQLite(Database database)
		{
			this.database = database;
		}

		/// <summary>
		/// Returns the first lock row for the card, or null if none. A failed query throws,
		/// so the card is not reported as not locked.
		/// </summary>
		public override LockedCardsBE IsCardLocked(int cardNumber)
		{
			LockedCardsBE card = null;
			List<LockedCardsBE> locked = new List<LockedCardsBE>();
			database.OpenConnection();
			// The key is compared as text, so it must be stored exactly as the plain number.
			// Description is read as empty text when NULL.
			string query = "select id, keyId, ifnull(Description,'') as Description, LockedDate " +
				"from LockedCards where keyid = '" + cardNumber.ToString() + "'";
			try
			{
				// GetDataTable gives null when the query fails.
				System.Data.DataTable result = database.GetDataTable(query);
				if (result == null)
					throw new Exception("The locked cards could not be read.");
				locked = DataTableToList(result);
			}
			finally
			{
				database.CloseConnection();
			}
			if (locked != null && locked.Count > 0)
			{
				card = locked[0];
			}
			return card;
		}

	}
}
