/*
 * Loads a stored configuration object from the Config table by its Id and SecondaryId and passes
 * the Data text to the object's Deserialize. It queries through the shared controller's Database,
 * and callers reach one instance through GetInstance.
 */
using DiscoCardVerification;
using System;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;


namespace DiscoCardVerification
{
    public class ConfigBO  
    {
        public static ConfigBO _instance;
        ConfigBO _config;

        public static ConfigBO GetInstance()
        {
            if (_instance == null)
            {
                _instance = new ConfigBO();
            }
            return _instance;
        }

        public ConfigBO()
        {

        }

        public ConfigBO(ConfigBO config)
        {
            this._config = config;
        }

        public ConfigBO Config
        {
            get { return _config; }
            set { _config = value; }
        }

        /// <summary>
        /// Single quotes in both keys are doubled before the keys go into the SQL. Returns true
        /// only after Deserialize has run, and a NULL Data column is passed as string.Empty. Any
        /// exception, including one raised when the result has no rows, returns false.
        /// </summary>
        public bool DbSelect(IConfig config)
        {
            try
            {
                string sqlText = "Select " +
                    "Data " +
                    "From Config " +
                    "Where " +
                    "Id = '<<ID>>' " +
                    "AND " +
                    "SecondaryId = '<<SECONDARYID>>';";

                sqlText = sqlText.Replace("<<ID>>", config.Id?.Replace("'", "''"));

                sqlText = sqlText.Replace("<<SECONDARYID>>", config.SecondaryId?.Replace("'", "''"));

                CardVerificator_Controller.GetInstance().Database.OpenConnection();

                var dt = CardVerificator_Controller.GetInstance().Database.GetDataTable(sqlText);

                CardVerificator_Controller.GetInstance().Database.CloseConnection();

                if (dt != null)
                {
                    string data = string.Empty;

                    var dataRow = dt.Rows[0];

                    if (dataRow != null)
                    {
                        if (!dataRow.IsNull("Data"))
                        {
                            data = dataRow["Data"].ToString();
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
