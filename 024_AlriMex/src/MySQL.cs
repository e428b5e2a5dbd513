using System;
using System.Data;

namespace AlriMex
{
	/// <summary>
	/// The POS's MySQL (or MariaDB) database of the configuration, through MySqlConnector (its
	/// provider registered in app.config). The models are the MySQL ones; the locked-cards lookup
	/// is plain SQL, shared with SQLite. At the first connection the ban list gets the numbered
	/// rows the program reads (CustomersBlackList.Id), which the POS's table does not have.
	/// </summary>
	public class MySQL : Database
	{
		private const string PROVIDER_NAME = "MySqlConnector";

		public MySQL(string host, int port, string username, string password, string databaseName)
			: base(ConnectionString(host, port, username, password, databaseName), PROVIDER_NAME)
		{
			AddBlacklistId();
		}

		private static string ConnectionString(string host, int port, string username, string password, string databaseName)
		{
			return "Server=" + host + ";Port=" + port + ";Database=" + databaseName + ";User ID=" + username +
				";Password=" + password + ";Allow User Variables=True;convertzerodatetime=true;charset=utf8";
		}

		public override CardsModel GetCardsModel()
		{
			return new CardsModelSQLMy(this);
		}

		public override CustomersBlacklistModel GetCustomersBlacklistModel()
		{
			return new CustomersBlacklistModelSQLMy(this);
		}

		public override SeriesModel GetSeriesModel()
		{
			return new SeriesModelPOS();
		}

		protected override LockedCardModel GetLockedCardModel()
		{
			return new LockedCardModelSQLite(this);
		}

		/// <summary>The id of the last insert on this (open) connection.</summary>
		public override long GetLastInsertId()
		{
			DataTable result = GetDataTable("SELECT LAST_INSERT_ID()");
			return result == null || result.Rows.Count == 0 ? -1 : Convert.ToInt64(result.Rows[0][0]);
		}

		private void AddBlacklistId()
		{
			OpenConnection();
			try
			{
				DataTable id = GetDataTable("SHOW COLUMNS FROM CustomersBlackList LIKE 'Id'");
				if (id != null && id.Rows.Count == 0)
					ExecuteCommand("ALTER TABLE CustomersBlackList ADD COLUMN Id INT NOT NULL AUTO_INCREMENT PRIMARY KEY FIRST");
			}
			finally
			{
				CloseConnection();
			}
		}
	}
}
