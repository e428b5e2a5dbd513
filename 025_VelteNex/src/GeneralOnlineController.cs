using System;
using System.Data;

namespace VelteNex
{
    /// <summary>What every online view of the monitor shares: the POS's session date.</summary>
    public class GeneralOnlineController
    {
        private readonly Database database;

        public GeneralOnlineController(Database database)
        {
            this.database = database;
        }

        /// <summary>The session date of the POS (XConfig row 1); fails when the database cannot tell it.</summary>
        public DateTime RetrieveDatabaseDate()
        {
            database.OpenConnection();
            DataTable table = database.GetDataTable("SELECT SessionDate FROM XConfig WHERE Id = 1");
            database.CloseConnection();
            return Convert.ToDateTime(table.Rows[0]["SessionDate"]);
        }
    }
}
