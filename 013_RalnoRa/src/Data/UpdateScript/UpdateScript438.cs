/*
 * On MySQL, and only when ClientCountryCode is 55, copies every tefhistory row into
 * teftransactiondetails with one INSERT ... SELECT. Columns that tefhistory holds directly are
 * copied as they are, while InvoiceIdentification, TotalServiceTax and TefCounter are parsed out
 * of the data text. Each new row gets a fresh UUID() and a Status of -1.
 */
using System;
using RalnoRa.Utils;

namespace RalnoRa.Data.UpdateScript
{
    internal class UpdateScript438 : IUpdateScript
    {
        public int Version => 438;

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

            // UserId is the CreationUserId of the document header with the same Guid, or NULL when
            // no header matches. InvoiceIdentification is cast to CHAR(20) and then has its
            // surrounding double quotes stripped.
            string sql = @"
    INSERT INTO teftransactiondetails (
        Guid,
        DocumentGuid,
        CreatedAt,
        Amount,
        InvoiceIdentification,
        Nsu,
        HostNsu,
        TefOperation,
        AcquirerCnpj,
        CardBrand,
        AuthorizationCode,
        PaymentTypeId,
        TotalServiceTax,
        UserId,
        TefCounter,
        Status
    )
    SELECT
        UUID(),
        th.DocumentGuid,
        th.TransactionDate,
        th.Amount,
        TRIM(BOTH '""' FROM " + ExtractJsonValueAs("InvoiceIdentification", "CHAR(20)") + @") AS InvoiceIdentification,
        th.NSUTEF,
        th.HostNSU,
        th.Operation,
        th.AcquirerCnpj,
        th.CardBrand,
        th.CardAuthorizationCode,
        th.PaymentTypeId,
        " + ExtractJsonValueAs("TotalServiceTax", "DECIMAL(18,6)") + @" AS TotalServiceTax,
        (SELECT CreationUserId FROM documentsheaders WHERE Guid = th.DocumentGuid) AS UserId,
        " + ExtractJsonValueAs("TefCounter", "UNSIGNED") + @" AS TefCounter,
        -1
    FROM tefhistory th;";
            mySqlDA.ExecuteCommand(sql);
        }
        
        /// <summary>
        /// Parses the value the same substring way as in UpdateScript436, but wrapped in a CASE, so
        /// a row whose data lacks the quoted key yields NULL. This matters here because the INSERT
        /// has no WHERE clause to skip such rows.
        /// </summary>
        private string ExtractJsonValueAs(string jsonKey, string castSqlType) {
            return $@"
        CASE
            WHEN LOCATE('""{jsonKey}""', data) = 0 THEN NULL
            ELSE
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
                )
        END";
        }
    }
}
