using System;
using System.Data;

namespace AlriMex
{
	/// <summary>
	/// The POS's SQLite database file (DatabaseURI of the configuration), with the SQLite forms of
	/// the models. At the first connection the ban list gets the numbered rows the program reads
	/// (CustomersBlackList.Id), which the POS's table does not have.
	/// </summary>
	public class SQLite : Database
	{
		private const string PROVIDER_NAME = "Mono.Data.Sqlite";

		public SQLite(string databaseUri)
			: base("Data Source=" + databaseUri, PROVIDER_NAME)
		{
			AddBlacklistId();
		}

		public override CardsModel GetCardsModel()
		{
			return new CardsModelSQLite(this);
		}

		public override CustomersBlacklistModel GetCustomersBlacklistModel()
		{
			return new CustomersBlacklistModelSQLite(this);
		}

		public override SeriesModel GetSeriesModel()
		{
			return new SeriesModelPOS();
		}

		protected override LockedCardModel GetLockedCardModel()
		{
			return new LockedCardModelSQLite(this);
		}

		/// <summary>The rowid of the last insert on this (open) connection.</summary>
		public override long GetLastInsertId()
		{
			DataTable result = GetDataTable("select last_insert_rowid()");
			return result == null || result.Rows.Count == 0 ? -1 : Convert.ToInt64(result.Rows[0][0]);
		}

		/// <summary>
		/// SQLite cannot add a numbered key to a table, so the table is rebuilt with one, its
		/// rows copied in order.
		/// </summary>
		private void AddBlacklistId()
		{
			OpenConnection();
			try
			{
				DataTable columns = GetDataTable("PRAGMA table_info(CustomersBlackList)");
				if (columns == null || columns.Rows.Count == 0)
					return;
				foreach (DataRow column in columns.Rows)
					if (string.Equals(column["name"].ToString(), "Id", StringComparison.OrdinalIgnoreCase))
						return;
				ExecuteCommand(
					"BEGIN;" +
					"CREATE TABLE CustomersBlackListNumbered (Id INTEGER PRIMARY KEY AUTOINCREMENT, CustomerKeyId VARCHAR(25), " +
					"EndDate DATETIME, Reason VARCHAR(255), SaleZoneAreaObjectId INT, StartDate DATETIME);" +
					"INSERT INTO CustomersBlackListNumbered (CustomerKeyId, EndDate, Reason, SaleZoneAreaObjectId, StartDate) " +
					"SELECT CustomerKeyId, EndDate, Reason, SaleZoneAreaObjectId, StartDate FROM CustomersBlackList ORDER BY rowid;" +
					"DROP TABLE CustomersBlackList;" +
					"ALTER TABLE CustomersBlackListNumbered RENAME TO CustomersBlackList;" +
					"COMMIT;");
			}
			finally
			{
				CloseConnection();
			}
		}
	}
}
