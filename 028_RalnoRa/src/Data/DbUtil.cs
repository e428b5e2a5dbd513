/*
 * Static helpers that build SQL text and read values in ways that depend on the database type,
 * mostly taken from IniFile.DbType. RecreateCustomersSQL wraps caller SQL into a customer query
 * and may use GetSQLOrderBy for numeric key order. CastToInt, CastToDecimal and GetBoolean each
 * have a form reading IniFile.DbType that calls a form taking the type explicitly. The session
 * date helpers can refresh the global configuration, and GetSampleDataRowForTable asks MySQL for a
 * table's columns.
 */
namespace RalnoRa.Data
{
    using System;
    using System.Data;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using MySql.Data.MySqlClient;
    using Npgsql;
    using RalnoRa.Entities;
    using RalnoRa.Utils;

    public static partial class DbUtil
    {
        #region SQL manipulation methods
        public static string RecreateCustomersSQL(string customerSQLText)
        {
            StringBuilder sb = new StringBuilder("SELECT Entities.KeyId, Entities.Name FROM Entities LEFT JOIN Users ON Entities.SalesMan = Users.Id");

            sb.Append(" ");
            sb.Append(customerSQLText);

            bool hasOrderBy = customerSQLText.Contains("order by", StringComparison.OrdinalIgnoreCase);

            // Grouping by Entities.keyid is added only when the caller's text has no group by;
            // both text checks ignore case.
            if (!customerSQLText.Contains("group by", StringComparison.OrdinalIgnoreCase))
            {
                string groupByJoinStr = " group by Entities.keyid";

                if (hasOrderBy)
                {
                    // Inserts just before the space that precedes "order by", so "WHERE
                    // Entities.Type = 1 ORDER BY Name" becomes "WHERE Entities.Type = 1 group by
                    // Entities.keyid ORDER BY Name".
                    sb.Insert(sb.ToString().IndexOf("order by", StringComparison.OrdinalIgnoreCase) - 1, groupByJoinStr);
                }
                else
                {
                    sb.Append(groupByJoinStr);
                }
            }

            if (!hasOrderBy)
            {
                // Without an ordering from the caller, the global sort setting chooses numeric key
                // order or name order.
                if (GlobalVars.GlobalXConfigBE.SortConfiguration.SortCustomerKeyIdAsNumber)
                {
                    sb.Append(" ORDER BY " + DbUtil.GetSQLOrderBy("Entities.KeyId") + "; ");
                }
                else
                {
                    sb.Append(" ORDER BY Entities.Name");
                }
            }
            return sb.ToString();
        }
        #endregion

        #region Order by methods

        public static string GetSQLOrderBy(string columnName)
        {
            // Sorts by the key's integer value, with 0 mapped to 999999999 so it falls after every
            // other key, then by the raw column to break ties; keys "10", "2", "0" sort as 2, 10,
            // 0.
            string orderBy = " (CASE WHEN CAST(<<COLUMNNAME>> as <<INTNAME>>) = 0 THEN 999999999 ELSE CAST(<<COLUMNNAME>> as <<INTNAME>>) END), <<COLUMNNAME>>";
            orderBy = orderBy.Replace("<<COLUMNNAME>>", columnName);

            // Use the right SQLConn...
            if (IniFile.DbType == DbTypes.MYSQL)
                orderBy = orderBy.Replace("<<INTNAME>>", "SIGNED");
            else if (IniFile.DbType == DbTypes.SQLITE)
                orderBy = orderBy.Replace("<<INTNAME>>", "INTEGER");

            return orderBy;
        }

        public static string CastToInt(string columnName, int defaultValue = 0)
        {
            return DbUtil.CastToInt(IniFile.DbType, columnName, defaultValue);
        }
        public static string CastToInt(int dbType, string columnName, int defaultValue = 0)
        {
            string sqlStmt = "";
            // dbType 1 gets ifnull and cast as signed, any other gets coalesce and cast as
            // integer; CastToInt(1, "Qty", 5) returns " cast(ifnull(Qty, 5) as signed) ".
            if (dbType == 1)
            {
                sqlStmt = " cast(ifnull(" + columnName + ", " + defaultValue + ") as signed) ";
            }
            else
            {
                sqlStmt = " cast(coalesce(" + columnName + ", " + defaultValue + ") as integer) ";
            }
            return sqlStmt;
        }

        public static string CastToDecimal(string columnName, int wholeDigits = 12, int decimalDigits = 6, decimal defaultValue = 0.0M)
        {
            return DbUtil.CastToDecimal(IniFile.DbType, columnName, wholeDigits, decimalDigits, defaultValue);
        }
        public static string CastToDecimal(int dbType, string columnName, int wholeDigits, int decimalDigits, decimal defaultValue = 0.0M)
        {
            string sqlStmt = "";
            // Precision differs by branch: with the defaults, dbType 1 gets decimal(18,6) because
            // whole and decimal digits are summed, while other types get decimal(12,6). The
            // default value is written with the invariant culture, so 0.0M appears as 0.0 with a
            // dot in any locale.
            if (dbType == 1)
            {
                sqlStmt =
                    " cast(ifnull(" + columnName + ", " + defaultValue.ToString(CultureInfo.InvariantCulture) + ") as decimal(" +
                                   (wholeDigits + decimalDigits) + "," + decimalDigits + ")) ";
            }
            else
            {
                sqlStmt =
                    " cast(coalesce(" + columnName + ", " + defaultValue.ToString(CultureInfo.InvariantCulture) + ") as decimal(" +
                                   (wholeDigits) + "," + decimalDigits + ")) ";
            }
            return sqlStmt;
        }

        public static bool GetBoolean(this Object field)
        {
            return DbUtil.GetBoolean(IniFile.DbType, field);
        }
        public static bool GetBoolean(this int dbType, Object field)
        {
            bool b = false;
            // For dbType 1 the text rule runs first: "0" or "false" in any case gives false and
            // anything else, such as "1" or "yes", gives true; if reading the text throws, as for
            // a null field, Convert.ToBoolean decides.
            if (dbType == 1)
            {
                try
                {
                    b = (field.ToString() == "0" || field.ToString().Equals("false", StringComparison.InvariantCultureIgnoreCase)) ? false : true;
                }
                catch { b = Convert.ToBoolean(field); }
            }
            else
            {
                // Other types try Convert.ToBoolean first and use the text rule when it throws, so
                // the string "1" fails conversion and ends up true.
                try
                {
                    b = Convert.ToBoolean(field);
                }
                catch { b = (field.ToString() == "0" || field.ToString().Equals("false", StringComparison.InvariantCultureIgnoreCase)) ? false : true; }
            }

            return b;
        }


        public static DateTime GetSessionDateTime()
        {
            XConfigProvider configProvider = new XConfigProvider();
            XConfigBE xconfig = configProvider.Get(IniFile.ConfigID);
            // Replaces GlobalVars.GlobalXConfigBE with the configuration just loaded by
            // IniFile.ConfigID, so this call also refreshes global settings that other code reads.
            GlobalVars.GlobalXConfigBE = xconfig;
            return GetSessionDateTime(xconfig);
        }

        public static DateTime GetSessionDateTime(XConfigBE xconfig)
        {
            try
            {
                // Combines the session date's year, month and day with the current clock time as
                // HH:mm:ss, then parses the text with the current culture.
                string str_dataReceived = xconfig.SessionDate.Year
                    + "-" + xconfig.SessionDate.Month
                    + "-" + xconfig.SessionDate.Day
                    + " " + DateTime.Now.ToString("HH:mm:ss");

                DateTime dataReceived = Convert.ToDateTime(str_dataReceived);
                return dataReceived;
            }
            catch (Exception ex)
            {
                // A failed parse is logged and the global SessionDate is returned instead.
                Log.Write(ex);
                return RalnoRa.Utils.GlobalVars.SessionDate;
            }
        }

        public static DataRow GetSampleDataRowForTable(string table)
        {
            // Always connects to MySQL with the IniFile settings, whatever IniFile.DbType holds.
            string connStr = "server=" + IniFile.DbServer + ";user=" + IniFile.DbUser + ";port=" + IniFile.DbPort + ";pwd=" + IniFile.DbPassword + ";database=" + IniFile.DbName + ";convertzerodatetime=true;";
            using (MySqlConnection conn = new MySqlConnection(connStr))
            {
                using (MySqlCommand cmd = new MySqlCommand())
                {
                    // LIMIT 0 fetches the column layout without rows; backticks in the name are
                    // doubled so it stays one quoted identifier, and a null name becomes empty.
                    cmd.CommandText = "SELECT * FROM `" + (table ?? string.Empty).Replace("`", "``") + "` LIMIT 0";
                    DataSet ds = new DataSet();
                    cmd.Connection = conn;
                    MySqlDataAdapter mySqlDataAdapter = new MySqlDataAdapter(cmd);
                    mySqlDataAdapter.Fill(ds);
                    if (ds.Tables.Count > 0)
                    {
                        if (ds.Tables[0].Rows.Count == 0)
                        {
                            // With no rows, NewRow gives a detached row that carries the table's
                            // columns and can serve as a template.
                            return ds.Tables[0].NewRow();
                        }
                        else
                        {
                            return ds.Tables[0].Rows[0];
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
            }
        }
        #endregion
    }
}
