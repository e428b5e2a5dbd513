using System.Data;
using RalnoRa.Entities;

namespace RalnoRa.Data
{
    public static partial class Db
    {
        /// <summary>
        /// The database check of the back office's maintenance: on MySQL, the tables whose collation
        /// is not the schema's default and those not on the InnoDB engine (SQLite has neither: an
        /// empty diagnosis).
        /// </summary>
        public static BDDiagnosis DiagnoseDatabase()
        {
            var diagnosis = new BDDiagnosis();
            if (CurrentDatabase.DbType != RalnoRa.Utils.DbTypes.MYSQL)
                return diagnosis;
            string collation = DefaultCollation();
            DataTable tables = CurrentDatabase.GetDataTable("select TABLE_NAME, TABLE_COLLATION, ENGINE from information_schema.TABLES where TABLE_SCHEMA = DATABASE() and TABLE_TYPE = 'BASE TABLE';");
            foreach (DataRow row in tables.Rows)
            {
                string table = row["TABLE_NAME"].ToString();
                if (!string.Equals(row["TABLE_COLLATION"].ToString(), collation, System.StringComparison.OrdinalIgnoreCase))
                {
                    diagnosis.OccurrencesCollation++;
                    diagnosis.DetailsCollation.Add(table + ": " + row["TABLE_COLLATION"]);
                }
                if (!string.Equals(row["ENGINE"].ToString(), "InnoDB", System.StringComparison.OrdinalIgnoreCase))
                {
                    diagnosis.OccurrencesEngine++;
                    diagnosis.DetailsEngine.Add(table + ": " + row["ENGINE"]);
                }
            }
            return diagnosis;
        }

        /// <summary>Converts the tables the diagnosis lists to the schema's character set and collation.</summary>
        public static void FixCollation()
        {
            if (CurrentDatabase.DbType != RalnoRa.Utils.DbTypes.MYSQL)
                return;
            DataTable schema = CurrentDatabase.GetDataTable("select DEFAULT_CHARACTER_SET_NAME, DEFAULT_COLLATION_NAME from information_schema.SCHEMATA where SCHEMA_NAME = DATABASE();");
            string charset = schema.Rows[0][0].ToString(), collation = schema.Rows[0][1].ToString();
            foreach (string detail in DiagnoseDatabase().DetailsCollation)
                CurrentDatabase.ExecuteCommand("alter table `" + TableOf(detail) + "` convert to character set " + charset + " collate " + collation + ";");
        }

        /// <summary>Moves the tables the diagnosis lists to the InnoDB engine.</summary>
        public static void FixEngine()
        {
            if (CurrentDatabase.DbType != RalnoRa.Utils.DbTypes.MYSQL)
                return;
            foreach (string detail in DiagnoseDatabase().DetailsEngine)
                CurrentDatabase.ExecuteCommand("alter table `" + TableOf(detail) + "` engine = InnoDB;");
        }

        private static string DefaultCollation()
        {
            return CurrentDatabase.ExecuteScalarCommand("select DEFAULT_COLLATION_NAME from information_schema.SCHEMATA where SCHEMA_NAME = DATABASE();").ToString();
        }

        private static string TableOf(string detail)
        {
            return detail.Substring(0, detail.IndexOf(':')).Replace("`", "``");
        }
    }
}
