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
    }
}
