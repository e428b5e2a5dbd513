using System;
using System.Data;
using RalnoRa.Entities;

namespace RalnoRa.Data
{
    /// <summary>
    /// Reads and writes the card-terminal payments and refunds of documents (table
    /// TPAPaymentDetails), with the receipts the terminal printed.
    /// </summary>
    public class TPAPaymentDetailProvider
    {
        private const string SelectColumns = "SELECT Guid, DocumentTypeId, DocumentSerieId, DocumentNumber, PaymentTypeId, DeferredDate, Amount, PaymentIdentification, MerchantReceipt, CustomerReceipt FROM TPAPaymentDetails ";

        private readonly DbUniversal _currentDb;

        public TPAPaymentDetailProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }

        public TPAPaymentDetailProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        public TPAPaymentDetail Get(Guid guid)
        {
            return FromRow(_currentDb.GetDataRow(SelectColumns + "WHERE Guid = @p_guid;", _currentDb.CreateParameter("@p_guid", guid.ToString())));
        }

        /// <summary>
        /// The terminal payment of this document, or null.
        /// </summary>
        public TPAPaymentDetail Get(int documentTypeId, int serieId, int number)
        {
            return FromRow(_currentDb.GetDataRow(SelectColumns + "WHERE DocumentTypeId = @p_type AND DocumentSerieId = @p_serie AND DocumentNumber = @p_number LIMIT 1;",
                _currentDb.CreateParameter("@p_type", documentTypeId),
                _currentDb.CreateParameter("@p_serie", serieId),
                _currentDb.CreateParameter("@p_number", number)));
        }

        public bool Save(TPAPaymentDetail detail, bool isNew)
        {
            if (detail.Guid == Guid.Empty)
            {
                detail.Guid = Guid.NewGuid();
            }

            IDbDataParameter[] parameters =
            {
                _currentDb.CreateParameter("@p_guid", detail.Guid.ToString()),
                _currentDb.CreateParameter("@p_documentTypeId", detail.DocumentTypeId),
                _currentDb.CreateParameter("@p_documentSerieId", detail.DocumentSerieId),
                _currentDb.CreateParameter("@p_documentNumber", detail.DocumentNumber),
                _currentDb.CreateParameter("@p_paymentTypeId", detail.PaymentTypeId),
                _currentDb.CreateParameter("@p_deferredDate", detail.DeferredDate == DateTime.MinValue ? (object)null : detail.DeferredDate),
                _currentDb.CreateParameter("@p_amount", detail.Amount),
                _currentDb.CreateParameter("@p_paymentIdentification", detail.PaymentIdentification),
                _currentDb.CreateParameter("@p_merchantReceipt", detail.MerchantReceipt),
                _currentDb.CreateParameter("@p_customerReceipt", detail.CustomerReceipt)
            };

            string sql = isNew
                ? @"INSERT INTO TPAPaymentDetails (Guid, DocumentTypeId, DocumentSerieId, DocumentNumber, PaymentTypeId, DeferredDate, Amount, PaymentIdentification, MerchantReceipt, CustomerReceipt)
                    VALUES (@p_guid, @p_documentTypeId, @p_documentSerieId, @p_documentNumber, @p_paymentTypeId, @p_deferredDate, @p_amount, @p_paymentIdentification, @p_merchantReceipt, @p_customerReceipt);"
                : @"UPDATE TPAPaymentDetails SET DocumentTypeId = @p_documentTypeId, DocumentSerieId = @p_documentSerieId, DocumentNumber = @p_documentNumber,
                    PaymentTypeId = @p_paymentTypeId, DeferredDate = @p_deferredDate, Amount = @p_amount, PaymentIdentification = @p_paymentIdentification,
                    MerchantReceipt = @p_merchantReceipt, CustomerReceipt = @p_customerReceipt WHERE Guid = @p_guid;";

            return _currentDb.ExecuteCommand(sql, parameters) > 0;
        }

        /// <summary>
        /// Stores a terminal operation under the given guid (a new one when empty), as a new record
        /// or over the stored one.
        /// </summary>
        public bool SaveReceipt(TPAPaymentDetail detail, Guid guid, bool isNew)
        {
            detail.Guid = guid == Guid.Empty ? Guid.NewGuid() : guid;
            return Save(detail, isNew || Get(detail.Guid) == null);
        }

        public bool Delete(Guid guid)
        {
            return _currentDb.ExecuteCommand("DELETE FROM TPAPaymentDetails WHERE Guid = @p_guid;", _currentDb.CreateParameter("@p_guid", guid.ToString())) > 0;
        }

        private static TPAPaymentDetail FromRow(DataRow row)
        {
            if (row == null)
            {
                return null;
            }

            return new TPAPaymentDetail
            {
                Guid = new Guid(row["Guid"].ToString()),
                DocumentTypeId = Convert.ToInt32(row["DocumentTypeId"]),
                DocumentSerieId = Convert.ToInt32(row["DocumentSerieId"]),
                DocumentNumber = Convert.ToInt32(row["DocumentNumber"]),
                PaymentTypeId = Convert.ToInt32(row["PaymentTypeId"]),
                DeferredDate = row["DeferredDate"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(row["DeferredDate"]),
                Amount = Convert.ToDecimal(row["Amount"]),
                PaymentIdentification = row["PaymentIdentification"] == DBNull.Value ? null : row["PaymentIdentification"].ToString(),
                MerchantReceipt = row["MerchantReceipt"] == DBNull.Value ? null : row["MerchantReceipt"].ToString(),
                CustomerReceipt = row["CustomerReceipt"] == DBNull.Value ? null : row["CustomerReceipt"].ToString()
            };
        }
    }
}
