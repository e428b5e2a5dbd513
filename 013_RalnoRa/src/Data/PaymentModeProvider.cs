using System.Collections.Generic;
using System.Data;
using System.Linq;
using RalnoRa.Entities;

namespace RalnoRa.Data
{
    /// <summary>
    /// Reads the payment modes (table XConfigPaymentMode), by Id.
    /// </summary>
    public class PaymentModeProvider
    {
        private readonly DbUniversal _currentDb;

        public PaymentModeProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }

        public PaymentModeProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        /// <summary>
        /// Null when there is no payment mode with that Id.
        /// </summary>
        public PaymentModeBE Get(int id)
        {
            DataRow row = _currentDb.GetDataRow("SELECT * FROM XConfigPaymentMode WHERE Id=@p_id;", _currentDb.CreateParameter("@p_id", id));
            return row == null ? null : DataRowMapper.Fill<PaymentModeBE>(row);
        }

        public List<PaymentModeBE> GetAll()
        {
            DataTable table = _currentDb.GetDataTable("SELECT * FROM XConfigPaymentMode ORDER BY Id;");
            return table == null ? new List<PaymentModeBE>() : table.Rows.Cast<DataRow>().Select(DataRowMapper.Fill<PaymentModeBE>).ToList();
        }

        /// <summary>
        /// Inserts the payment mode (its new Id is set on it) or updates the one with its Id. True
        /// when a row was written.
        /// </summary>
        public bool Save(PaymentModeBE paymentMode, bool isNew)
        {
            if (paymentMode == null)
                return false;

            var parameters = new IDbDataParameter[]
            {
                _currentDb.CreateParameter("@p_id", paymentMode.Id),
                _currentDb.CreateParameter("@p_paymentKey", paymentMode.PaymentKey),
                _currentDb.CreateParameter("@p_description", paymentMode.Description ?? string.Empty),
                _currentDb.CreateParameter("@p_incrementDays", paymentMode.IncrementDays),
                _currentDb.CreateParameter("@p_syncStamp", System.DateTime.Now)
            };

            if (!isNew)
            {
                return _currentDb.ExecuteCommand(
                    "UPDATE XConfigPaymentMode SET PaymentKey = @p_paymentKey, Description = @p_description, IncrementDays = @p_incrementDays, SyncStamp = @p_syncStamp WHERE Id = @p_id;",
                    parameters) > 0;
            }

            if (paymentMode.Id <= 0)
            {
                DataRow next = _currentDb.GetDataRow("SELECT IFNULL(MAX(Id), 0) + 1 AS NextId FROM XConfigPaymentMode;");
                paymentMode.Id = next != null ? System.Convert.ToInt32(next["NextId"]) : 1;
                parameters[0] = _currentDb.CreateParameter("@p_id", paymentMode.Id);
            }
            return _currentDb.ExecuteCommand(
                "INSERT INTO XConfigPaymentMode (Id, PaymentKey, Description, IncrementDays, SyncStamp) VALUES (@p_id, @p_paymentKey, @p_description, @p_incrementDays, @p_syncStamp);",
                parameters) > 0;
        }

        /// <summary>
        /// Deletes the payment mode with its Id. True when it was there.
        /// </summary>
        public bool Delete(PaymentModeBE paymentMode)
        {
            if (paymentMode == null)
                return false;
            return _currentDb.ExecuteCommand("DELETE FROM XConfigPaymentMode WHERE Id = @p_id;",
                new IDbDataParameter[] { _currentDb.CreateParameter("@p_id", paymentMode.Id) }) > 0;
        }

        /// <summary>
        /// True when documents were issued with this payment mode.
        /// </summary>
        public bool HasDocumentsAssociated(int id)
        {
            object count = _currentDb.ExecuteScalarCommand("SELECT COUNT(*) FROM DocumentsHeaders WHERE PaymentModeId = @p_id;", _currentDb.CreateParameter("@p_id", id));
            return count != null && count != System.DBNull.Value && System.Convert.ToInt64(count) > 0;
        }
    }
}
