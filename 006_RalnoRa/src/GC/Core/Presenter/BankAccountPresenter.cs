using System.Collections;
using System.Collections.Generic;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.GC.Core.Presenter
{
    /// <summary>
    /// The bank accounts (BankAccountProvider) of one kind, of the entity given (CurrentEntity, its
    /// KeyId) or of all; the bank account screen and the remittances use it.
    /// </summary>
    public class BankAccountPresenter : PresenterBase<BankAccount>
    {
        private readonly BankAccountProvider _provider = new BankAccountProvider();
        private readonly BankAccountType _type;

        public BankAccountPresenter(BankAccountType type)
        {
            _type = type;
        }

        public BankAccountPresenter(string entityKeyId, BankAccountType type) : this(type)
        {
            CurrentEntity = entityKeyId;
        }

        /// <summary>The KeyId of the entity whose accounts are listed; null for all of the kind.</summary>
        public string CurrentEntity { get; set; }

        public override List<BankAccount> GetEntityList(bool LoadFullData = false)
        {
            return CurrentEntity == null ? _provider.GetAll(_type) : _provider.GetAll(CurrentEntity, _type);
        }

        public override IList GetAll(bool LoadFullData = false)
        {
            return GetEntityList(LoadFullData);
        }

        public List<BankAccount> GetAll(BankAccountType type)
        {
            return _provider.GetAll(type);
        }

        public BankAccount Get(string entityKeyId, BankAccountType type)
        {
            return _provider.Get(entityKeyId, type);
        }

        public override bool Save(BankAccount value, bool isNew)
        {
            return _provider.Save(value, isNew);
        }

        public override bool Save(object value, bool isNew)
        {
            return Save((BankAccount)value, isNew);
        }

        public override bool Delete(BankAccount value)
        {
            return _provider.Delete(value);
        }

        public override bool Delete(object value)
        {
            return Delete((BankAccount)value);
        }

        public int GetNextSugestedBankAccountId()
        {
            return _provider.GetNextSugestedBankAccountId();
        }

        public bool HasBankReceipts(int bankAccountId)
        {
            return _provider.HasBankReceipts(bankAccountId);
        }

        /// <summary>A mandate already used by a bank receipt is kept.</summary>
        public bool CanDeleteDirectDebit(CustomerDirectDebit directDebit)
        {
            return !new CustomerDirectDebitProvider().HasBankReceipts(directDebit.EndToEndId);
        }
    }
}
