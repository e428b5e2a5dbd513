using System;
using System.Data;
using RalnoRa.Entities;

namespace RalnoRa.Data.Providers
{
    /// <summary>
    /// Reads and writes the Guita wallet payments of documents (table GuitaPaymentDetails).
    /// </summary>
    public class GuitaPaymentDetailProvider
    {
        private readonly DbUniversal _currentDb;

        public GuitaPaymentDetailProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }

        public GuitaPaymentDetailProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        /// <summary>
        /// The Guita payment of this document, or null.
        /// </summary>
        public PaymentGuitaDetail GetByDocumentGuid(Guid documentGuid)
        {
            DataRow row = _currentDb.GetDataRow(@"SELECT Guid, DocumentGuid, TransactionId, DocumentNumber, DocumentSerieId, DocumentTypeId, Amount
                FROM GuitaPaymentDetails WHERE DocumentGuid = @p_guid;", _currentDb.CreateParameter("@p_guid", documentGuid.ToString()));

            if (row == null)
            {
                return null;
            }

            return new PaymentGuitaDetail
            {
                Guid = new Guid(row["Guid"].ToString()),
                DocumentGuid = new Guid(row["DocumentGuid"].ToString()),
                TransactionId = Guid.TryParse(row["TransactionId"].ToString(), out Guid transactionId) ? transactionId : Guid.Empty,
                DocumentNumber = Convert.ToInt32(row["DocumentNumber"]),
                DocumentSerieId = Convert.ToInt32(row["DocumentSerieId"]),
                DocumentTypeId = Convert.ToInt32(row["DocumentTypeId"]),
                Amount = Convert.ToDecimal(row["Amount"])
            };
        }

        public bool Save(PaymentGuitaDetail detail)
        {
            return Save(detail, true);
        }

        public bool Save(PaymentGuitaDetail detail, bool isNew)
        {
            IDbDataParameter[] parameters =
            {
                _currentDb.CreateParameter("@p_guid", detail.Guid.ToString()),
                _currentDb.CreateParameter("@p_documentGuid", detail.DocumentGuid.ToString()),
                _currentDb.CreateParameter("@p_transactionId", detail.TransactionId.ToString()),
                _currentDb.CreateParameter("@p_documentNumber", detail.DocumentNumber),
                _currentDb.CreateParameter("@p_documentSerieId", detail.DocumentSerieId),
                _currentDb.CreateParameter("@p_documentTypeId", detail.DocumentTypeId),
                _currentDb.CreateParameter("@p_amount", detail.Amount)
            };

            string sql = isNew
                ? @"INSERT INTO GuitaPaymentDetails (Guid, DocumentGuid, TransactionId, DocumentNumber, DocumentSerieId, DocumentTypeId, Amount)
                    VALUES (@p_guid, @p_documentGuid, @p_transactionId, @p_documentNumber, @p_documentSerieId, @p_documentTypeId, @p_amount);"
                : @"UPDATE GuitaPaymentDetails SET DocumentGuid = @p_documentGuid, TransactionId = @p_transactionId, DocumentNumber = @p_documentNumber,
                    DocumentSerieId = @p_documentSerieId, DocumentTypeId = @p_documentTypeId, Amount = @p_amount WHERE Guid = @p_guid;";

            return _currentDb.ExecuteCommand(sql, parameters) > 0;
        }
    }
}
