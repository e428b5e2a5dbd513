/*
 * Loads one configuration entry by Id and SecondaryId from the Config table and passes its Data
 * text to the entry's own Deserialize. A shared instance is created by the first GetInstance call.
 */
using System;
using System.Data;

namespace AlriMex
{
    public class ConfigBO
    {
        public static ConfigBO _instance;
        private ConfigBO _config;
        private Database _dataBase;

        /// <summary>
        /// The first caller's database is kept; the argument of every later call is ignored.
        /// </summary>
        public static ConfigBO GetInstance(Database dataBase)
        {
            if (_instance == null)
            {
                _instance = new ConfigBO(dataBase);
            }
            return _instance;
        }

        public ConfigBO(Database dataBase)
        {
            _dataBase = dataBase;
        }

        public ConfigBO(Database dataBase, ConfigBO config)
        {
            _dataBase = dataBase;
            _config = config;
        }

        public ConfigBO Config
        {
            get { return _config; }
            set { _config = value; }
        }

        /// <summary>
        /// Returns true only when a row was read and deserialized. An empty table makes Rows[0]
        /// throw, and the catch turns that into false, as it does any database or Deserialize
        /// error. A NULL Data column is passed on as an empty string.
        /// </summary>
        public bool DbSelect(RalnoRa.Entities.IConfig config)
        {
            try
            {
                string qry = "Select         Data " +
                "   From Config " +
                "   Where        Id = '<<ID>>'" +
                "    AND    SecondaryId = '<<SECONDARYID>>';";
                qry = qry.Replace("<<ID>>", (config.Id ?? string.Empty).Replace("'", "''"));
                qry = qry.Replace("<<SECONDARYID>>", (config.SecondaryId ?? string.Empty).Replace("'", "''"));

                _dataBase.OpenConnection();
                DataTable result = _dataBase.GetDataTable(qry);
                _dataBase.CloseConnection();

                if (result != null)
                {
                    string data = string.Empty;
                    DataRow row = result.Rows[0];
                    if (row != null)
                    {
                        if (!row.IsNull("Data"))
                        {
                            data = row["Data"].ToString();
                        }

                        config.Deserialize(data);

                        return true;
                    }
                    return false;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
