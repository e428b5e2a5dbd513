using System;
using System.Data;
using RalnoRa.Entities;

namespace RalnoRa.Data
{
    /// <summary>
    /// Reads and writes the MB WAY payments of documents (table MbwayPaymentDetails).
    /// </summary>
    public class PaymentMBWayDetailsProvider
    {
        private const string SelectColumns = "SELECT Guid, SerieId, PaymentTypeId, DocumentTypeId, Number, PhoneNumber, TransactionId, DocumentGuid, Date, Amount, BusinessAccountId FROM MbwayPaymentDetails ";

        private readonly DbUniversal _currentDb;

        public PaymentMBWayDetailsProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }

        public PaymentMBWayDetailsProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        public PaymentMBWayDetail Get(Guid guid)
        {
            return FromRow(_currentDb.GetDataRow(SelectColumns + "WHERE Guid = @p_guid;", _currentDb.CreateParameter("@p_guid", guid.ToString())));
        }

        /// <summary>
        /// The MB WAY payment of this document, or null.
        /// </summary>
        public PaymentMBWayDetail GetByDocumentGuid(Guid documentGuid)
        {
            return FromRow(_currentDb.GetDataRow(SelectColumns + "WHERE DocumentGuid = @p_guid;", _currentDb.CreateParameter("@p_guid", documentGuid.ToString())));
        }

        public bool Save(PaymentMBWayDetail detail, bool isNew)
        {
            int phoneNumber;
            int.TryParse(detail.PhoneNumber, out phoneNumber);

            IDbDataParameter[] parameters =
            {
                _currentDb.CreateParameter("@p_guid", detail.Guid.ToString()),
                _currentDb.CreateParameter("@p_serieId", detail.SerieId),
                _currentDb.CreateParameter("@p_paymentTypeId", detail.PaymentTypeId),
                _currentDb.CreateParameter("@p_documentTypeId", detail.DocumentTypeId),
                _currentDb.CreateParameter("@p_number", detail.Number),
                _currentDb.CreateParameter("@p_phoneNumber", phoneNumber),
                _currentDb.CreateParameter("@p_transactionId", detail.TransactionId ?? string.Empty),
                _currentDb.CreateParameter("@p_documentGuid", detail.DocumentGuid.ToString()),
                _currentDb.CreateParameter("@p_date", detail.Date == DateTime.MinValue ? DateTime.Now : detail.Date),
                _currentDb.CreateParameter("@p_amount", detail.Amount),
                _currentDb.CreateParameter("@p_businessAccountId", detail.BusinessAccountId)
            };

            string sql = isNew
                ? @"INSERT INTO MbwayPaymentDetails (Guid, SerieId, PaymentTypeId, DocumentTypeId, Number, PhoneNumber, TransactionId, DocumentGuid, Date, Amount, BusinessAccountId)
                    VALUES (@p_guid, @p_serieId, @p_paymentTypeId, @p_documentTypeId, @p_number, @p_phoneNumber, @p_transactionId, @p_documentGuid, @p_date, @p_amount, @p_businessAccountId);"
                : @"UPDATE MbwayPaymentDetails SET SerieId = @p_serieId, PaymentTypeId = @p_paymentTypeId, DocumentTypeId = @p_documentTypeId, Number = @p_number,
                    PhoneNumber = @p_phoneNumber, TransactionId = @p_transactionId, DocumentGuid = @p_documentGuid, Date = @p_date, Amount = @p_amount,
                    BusinessAccountId = @p_businessAccountId WHERE Guid = @p_guid;";

            return _currentDb.ExecuteCommand(sql, parameters) > 0;
        }

        public bool Delete(PaymentMBWayDetail detail)
        {
            _currentDb.ExecuteCommand("DELETE FROM MbwayPaymentDetails WHERE Guid = @p_guid;", _currentDb.CreateParameter("@p_guid", detail.Guid.ToString()));
            return true;
        }

        private static PaymentMBWayDetail FromRow(DataRow row)
        {
            if (row == null)
            {
                return null;
            }

            return new PaymentMBWayDetail
            {
                Guid = new Guid(row["Guid"].ToString()),
                SerieId = Convert.ToInt32(row["SerieId"]),
                PaymentTypeId = Convert.ToInt32(row["PaymentTypeId"]),
                DocumentTypeId = Convert.ToInt32(row["DocumentTypeId"]),
                Number = Convert.ToInt32(row["Number"]),
                PhoneNumber = row["PhoneNumber"].ToString(),
                TransactionId = row["TransactionId"].ToString(),
                DocumentGuid = new Guid(row["DocumentGuid"].ToString()),
                Date = Convert.ToDateTime(row["Date"]),
                Amount = Convert.ToDecimal(row["Amount"]),
                BusinessAccountId = Convert.ToInt32(row["BusinessAccountId"])
            };
        }
    }
}
