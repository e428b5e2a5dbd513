/*
 * On MySQL, and only when ClientCountryCode is 55, fills PaymentTypeId, Operation, Amount and
 * HostNSU in tefhistory by parsing them out of the text in the data column. Each UPDATE changes a
 * row only while the column still holds the value its WHERE clause checks (0, -1, or NULL or
 * empty) and the quoted key appears in data. All four statements run in one transaction that is
 * rolled back on failure.
 */
using System;
using RalnoRa.Utils;

namespace RalnoRa.Data.UpdateScript
{
    internal class UpdateScript436 : IUpdateScript
    {
        public int Version => 436;

        /// <summary>
        /// SQLite databases are left unchanged by this version.
        /// </summary>
        public void ExecuteSQLite(SqliteDA sqliteDA)
        {
            // No Sqlite necessary to run this one.
        }

        public void ExecuteMySQL(MySqlDA mySqlDA)
        {
            if (SolroMex.ClientCountryCode != 55) 
                return;
            
            try
            {
                mySqlDA.StartTransaction();

                // 1) PaymentTypeId
                string sqlPaymentTypeId = @"
    UPDATE tefhistory
    SET PaymentTypeId = " + ExtractJsonValueAs("Id", "UNSIGNED") + @"
    WHERE PaymentTypeId = 0
      AND LOCATE('""Id""', data) > 0;";

                // 2) Operation
                string sqlOperation = @"
    UPDATE tefhistory
    SET Operation = " + ExtractJsonValueAs("Operation", "UNSIGNED") + @"
    WHERE Operation = -1
      AND LOCATE('""Operation""', data) > 0;";

                // 3) Amount
                string sqlAmount = @"
    UPDATE tefhistory
    SET Amount = " + ExtractJsonValueAs("Amount", "DECIMAL(18,6)") + @"
    WHERE Amount = 0
      AND LOCATE('""Amount""', data) > 0;";

                // 4) HostNSU (strip off double-quotes, then TRIM)
                string sqlHostNSU = @"
    UPDATE tefhistory
    SET HostNSU = TRIM(BOTH '""' FROM " + ExtractJsonValueAs("HostNSU", "CHAR(50)") + @")
    WHERE (HostNSU IS NULL OR HostNSU = '')
      AND LOCATE('""HostNSU""', data) > 0;";

                // Each statement reads only data and writes a different column, so their order
                // does not change the result.
                mySqlDA.ExecuteCommand(sqlPaymentTypeId);
                mySqlDA.ExecuteCommand(sqlOperation);
                mySqlDA.ExecuteCommand(sqlAmount);
                mySqlDA.ExecuteCommand(sqlHostNSU);

                mySqlDA.CommitTransaction();
            }
            catch
            {
                mySqlDA.RollbackTransaction();
                throw;
            }
        }

        /// <summary>
        /// Parses "jsonKey" from the "data" column via substring:
        ///  1) Finds the first ':' after the occurrence of "jsonKey"
        ///  2) Takes substring up to the next ',' or '}'
        ///  3) Trims spaces, casts to castSqlType
        /// </summary>
        private string ExtractJsonValueAs(string jsonKey, string castSqlType)
        {
            // Worked example for jsonKey Amount with data {"Id": 3, "Amount": 12.5}: after the
            // colon the text trims to 12.5}, the cut at ',' leaves it as it is, the cut at '}'
            // gives 12.5, and the cast yields 12.5. Only the first occurrence of the quoted key is
            // used, a value containing a comma is cut at that comma, and a quoted string keeps its
            // quotes. The doubled '}}' in the interpolated string produces a single '}' in the
            // SQL.
            return $@"
    CAST(
      TRIM(
        BOTH ' ' FROM
        SUBSTRING_INDEX(
          SUBSTRING_INDEX(
            TRIM(SUBSTRING(data, LOCATE(':', data, LOCATE('""{jsonKey}""', data)) + 1)),
            ',', 1
          ),
          '}}', 1
        )
      ) AS {castSqlType}
    )";
        }
    }
}
