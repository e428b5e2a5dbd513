using System.Collections;
using System.Collections.Generic;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.GC.Core.Presenter
{
    /// <summary>
    /// The types of the treasury's business accounts (AccountType), through AccountTypeProvider;
    /// after a change the program's list (GlobalVars.LoadListAccountType) is read again.
    /// </summary>
    public class AccountTypePresenter : PresenterBase<AccountTypeBE>
    {
        private readonly AccountTypeProvider _provider = new AccountTypeProvider();

        public override List<AccountTypeBE> GetEntityList(bool LoadFullData = false)
        {
            return _provider.GetAll();
        }

        public override IList GetAll(bool LoadFullData = false)
        {
            return GetEntityList(LoadFullData);
        }

        public override AccountTypeBE GetEntity<K>(K id)
        {
            return _provider.Get(System.Convert.ToInt32(id));
        }

        public int GetNextFreeId()
        {
            return _provider.GetNextFreeAccountTypeId();
        }

        /// <summary>False when another type has the description (case aside).</summary>
        public bool IsDescriptionFree(string description)
        {
            return _provider.DescriptionValidation(description);
        }

        /// <summary>A type that business accounts have is kept.</summary>
        public override bool CanDelete(object value)
        {
            return !_provider.HasDocumentsAccount(((AccountTypeBE)value).Id);
        }

        public override bool Save(AccountTypeBE value, bool isNew)
        {
            bool saved = _provider.Save(value, isNew);
            GlobalVars.LoadListAccountType();
            return saved;
        }

        public override bool Delete(AccountTypeBE value)
        {
            bool deleted = _provider.Delete(value);
            GlobalVars.LoadListAccountType();
            return deleted;
        }

        public override bool Save(object value, bool isNew)
        {
            return Save((AccountTypeBE)value, isNew);
        }

        public override bool Delete(object value)
        {
            return Delete((AccountTypeBE)value);
        }
    }
}
