/*
 * Reads stored configuration objects of one IConfig type from the Config table, picking MySQL or
 * SQLite parameter classes from the preferences. GetAll asks a new instance for its Id, selects
 * every Data row with that Id, and deserializes each non-null Data text into its own new instance.
 */
using System;
using System.Collections.Generic;

using System.Data;
using MySqlConnector;
using Mono.Data.Sqlite;
using RalnoRa.Entities;
using static DiscoCardVerification.Enums;


namespace DiscoCardVerification
{
	public class ConfigController
	{
        /// <summary>
        /// Another ConfigController, set by the second constructor or the Config property; GetAll
        /// does not read it.
        /// </summary>
        private ConfigController _config;
        private Database database;
        private PreferencesBE prefs;

        public ConfigController(Database db, PreferencesBE preferenses){
            database = db;
            prefs = preferenses;
        }

        public ConfigController(ConfigController config, Database db, PreferencesBE preferenses) {
            _config = config;
            database = db;
            prefs = preferenses;
        }

        public ConfigController Config {
            get { return _config; }
            set { _config = value; }
        }

        public List<T> GetAll<T>() where T : IConfig, new() {
            string s = "";
            DataRow row;
            DataTable t;
            IDbDataParameter[] parameters;
            string cmdText = "SELECT Data" +
                "   FROM Config" +
                "  WHERE Id = @p_id;";
            try {
                T t1 = new T();
                // The first T exists only to supply the Id. The MySQL parameter takes the value
                // directly, while the SQLite parameter is typed as a string and gets its value
                // afterwards.
                if (prefs.DatabaseType == DatabaseType.MYSQL) {
                    parameters = new MySqlParameter[] { new MySqlParameter("@p_id", t1.Id) };
                } else {
                    parameters = new SqliteParameter[] { new SqliteParameter("@p_id", DbType.String) };
                    parameters[0].Value = t1.Id;
                }
                t = database.GetDataTable(cmdText, parameters);
                // A null table returns null, not an empty list; any exception is printed to the
                // console and thrown again.
                if(t == null) { return null; }
                List<T> returnValues = new List<T>();
                for (int i = 0; i < t.Rows.Count; i++) {
                    row = t.Rows[i];
                    if (row != null && !row.IsNull("Data"))
                    {
                        t1 = new T();
                        s = row["Data"].ToString();
                        t1.Deserialize(s);
                        returnValues.Add(t1);
                    }
                }
                return returnValues;
            } catch (Exception ex) {
                Console.WriteLine(ex);
                throw ex;
            }
        }


    }

}
