/*
 * When ClientCountryCode is 55, copies InformCpfBeforeInvoice from one XConfigPrinterBr row into
 * RequestVatOnAccount of every terminal row, without a transaction. LIMIT 1 has no ORDER BY, so
 * with several printer rows the row that supplies the value is unspecified, and with none every
 * terminal gets NULL.
 */
using System;
using RalnoRa.Utils;

namespace RalnoRa.Data.UpdateScript
{
    internal class UpdateScript435 : IUpdateScript
    {
        public int Version => 435;

        public void ExecuteMySQL(MySqlDA mySqlDA)
        {
            Execute(mySqlDA);
        }

        public void ExecuteSQLite(SqliteDA sqliteDA)
        {
            Execute(sqliteDA);
        }

        private void Execute(ISqlDA context)
        {
            if (SolroMex.ClientCountryCode != 55) 
                return;
            
            const string sql = @"
    UPDATE xconfigterminals SET RequestVatOnAccount = (
        SELECT InformCpfBeforeInvoice FROM XConfigPrinterBr
        LIMIT 1
    );";

            context.ExecuteCommand(sql);
        }
    }
}
