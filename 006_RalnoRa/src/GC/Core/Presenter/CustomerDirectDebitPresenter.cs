using System.Collections.Generic;
using RalnoRa.Data;
using RalnoRa.Entities;

namespace RalnoRa.GC.Core.Presenter
{
    /// <summary>The direct debit mandates of a customer's bank account (CustomerDirectDebitProvider).</summary>
    public class CustomerDirectDebitPresenter
    {
        private readonly CustomerDirectDebitProvider _provider = new CustomerDirectDebitProvider();

        public List<CustomerDirectDebit> GetAll(int entityBankAccountId)
        {
            return _provider.GetAll(entityBankAccountId);
        }

        public bool DeleteAll(int entityBankAccountId)
        {
            return _provider.DeleteAll(entityBankAccountId);
        }

        /// <summary>Stores the mandates as new rows (the account's were deleted before); true when all are stored.</summary>
        public bool SaveAll(List<CustomerDirectDebit> directDebits)
        {
            bool saved = true;
            foreach (CustomerDirectDebit directDebit in directDebits)
                saved &= _provider.Save(directDebit, true);
            return saved;
        }
    }
}
