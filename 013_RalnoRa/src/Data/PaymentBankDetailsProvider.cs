using System;
using RalnoRa.Entities;

namespace RalnoRa.Data
{
    /// <summary>
    /// Reads and writes the bank data of payment lines.
    /// </summary>
    public class PaymentBankDetailsProvider
    {
        private readonly DbUniversal _currentDb;

        public PaymentBankDetailsProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }

        public PaymentBankDetailsProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        /// <summary>
        /// The bank data with this guid, or null.
        /// </summary>
        public PaymentBankDetail Get(Guid guid)
        {
            return _currentDb.PaymentBankDetailSelect(guid);
        }

        public bool Save(PaymentBankDetail bankDetail, bool isNew)
        {
            if (isNew)
            {
                _currentDb.PaymentBankDetailInsert(bankDetail);
            }
            else
            {
                _currentDb.PaymentBankDetailUpdate(bankDetail);
            }
            return true;
        }

        public bool Delete(PaymentBankDetail bankDetail)
        {
            _currentDb.PaymentBankDetailDelete(bankDetail);
            return true;
        }
    }
}
