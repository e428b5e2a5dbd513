/*
 * Recomputes InvoicePaymentDetails.IsCheckingAccount on both databases in two passes inside one
 * transaction. First each row takes SendToCheckingAccount from its payment type. Then rows
 * matching a ReceiptsBodys line by document type, series and number are forced to 1. Failures roll
 * back and rethrow.
 */
using System;
namespace RalnoRa.Data.UpdateScript {
    public class UpdateScript419 : IUpdateScript {
        public int Version => 419;

        public void ExecuteMySQL(MySqlDA mySqlDa) {
            FixInvoicePaymentDetails(mySqlDa);
        }

        public void ExecuteSQLite(SqliteDA sqliteDa) {
            FixInvoicePaymentDetails(sqliteDa);
        }

        private void FixInvoicePaymentDetails(ISqlDA context) {
            try {
                context.StartTransaction();
                
                // The two passes must keep this order, or the payment-type pass would overwrite
                // the 1 set for receipt matches. Example: with SendToCheckingAccount 0, a row
                // still ends at 1 when a receipt line has the same type, series and invoice
                // number.
                var sql = context.DatabaseType == DatabaseType.MySql ? MySQLCommand : SQLiteCommand;
                context.ExecuteCommand(sql);

                context.CommitTransaction();
            } catch {
                context.RollbackTransaction();

                throw;
            }
        }

        private string MySQLCommand {
            get {
                return @"UPDATE InvoicePaymentDetails ipd
       INNER JOIN
       XConfigPaymentTypes pay ON ipd.paymentTypeId = pay.Id
SET
       ipd.IsCheckingAccount = pay.SendToCheckingAccount;

UPDATE InvoicePaymentDetails ipd
       INNER JOIN
       ReceiptsBodys rb ON ipd.documentTypeId = rb.documentTypeId AND
                           ipd.serieid = rb.serieid AND
                           ipd.InvoiceNumber = rb.Number
SET
       ipd.IsCheckingAccount = 1;";
            }
        }

        private string SQLiteCommand {
            get {
                // WHERE EXISTS limits the first update to rows with a known payment type, matching
                // the MySQL inner join; without it, unmatched rows would be set to NULL.
                return @"UPDATE InvoicePaymentDetails
SET IsCheckingAccount = (
    SELECT SendToCheckingAccount
    FROM XConfigPaymentTypes
    WHERE XConfigPaymentTypes.Id = InvoicePaymentDetails.PaymentTypeId
)
WHERE EXISTS (
    SELECT 1
    FROM XConfigPaymentTypes
    WHERE XConfigPaymentTypes.Id = InvoicePaymentDetails.PaymentTypeId
);

UPDATE InvoicePaymentDetails
SET IsCheckingAccount = 1
WHERE EXISTS (
    SELECT 1
    FROM ReceiptsBodys
    WHERE InvoicePaymentDetails.documentTypeId = ReceiptsBodys.DocumentTypeId AND
          InvoicePaymentDetails.SerieId = ReceiptsBodys.Serieid AND
          InvoicePaymentDetails.InvoiceNumber = ReceiptsBodys.Number
);";
            }
        }
    }

}
