/*
 * Database upgrade step for version 431. It fills XConfigPaymentTypes.VisibleOnXDOrders for every
 * row that has a non-empty PaymentMechanism. The MySQL and SQLite entry points run the same
 * UPDATE. That statement is built by quoting each supported mobile-order payment mechanism into an
 * IN list.
 */
using System;
using System.Linq;
using RalnoRa.Entities.SyncServer;
using RalnoRa.Utils;

namespace RalnoRa.Data.UpdateScript
{
    public class UpdateScript431 : IUpdateScript
    {
        public int Version => 431;

        public void ExecuteMySQL(MySqlDA mySqlDA)
        {
            SetVisibleOnXDOrdersDefaultValues(mySqlDA);
        }

        public void ExecuteSQLite(SqliteDA sqliteDA)
        {
            SetVisibleOnXDOrdersDefaultValues(sqliteDA);
        }

        /// <summary>Atualiza o valor para as colunas <c>VisibleOnXDOrders</c></summary>
        private static void SetVisibleOnXDOrdersDefaultValues(ISqlDA database)
        {
            try
            {
                // Each supported mechanism is wrapped in single quotes, so values A and B become
                // 'A', 'B' in the IN list.
                var paymentMechanismsList = MobileOrdersConfig.GetSupportedPaymentMechanisms()
                    .Select(m => $"'{m}'").ToList();
                var paymentMechanisms = string.Join(", ", paymentMechanismsList);

                // Matching rows get 1 and all other rows get NULL rather than 0. Rows whose
                // mechanism is null or empty keep their current value.
                string sqlUpdateScript = 
                    "UPDATE XConfigPaymentTypes" +
                        "\r\nSET VisibleOnXDOrders = CASE" +
                            $"\r\n    WHEN PaymentMechanism IN ({paymentMechanisms}) THEN 1" +
                            "\r\n    ELSE NULL" +
                        "\r\nEND " +
                        "\r\n    WHERE PaymentMechanism IS NOT NULL AND PaymentMechanism != '';";
                
                database.ExecuteCommand(sqlUpdateScript);
            }
            catch (Exception e)
            {
                Log.Write($"Unexpected error setting default values for VisibleOnXDOrders column on XConfigPaymentTypes: {e}.");
                // The error is logged and then rethrown, so the caller running the upgrade still
                // receives it.
                throw;
            }
        }
    }
}
