using System.Collections.Generic;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.GC.Core.Presenter
{
    /// <summary>Presenter of the treasury account headings (the headings screen), kept in GlobalVars.GlobalListAccountHeading.</summary>
    public class AccountHeadingPresenter : GlobalListPresenter<AccountHeadingBE>
    {
        private readonly AccountHeadingBO _headings = new AccountHeadingBO();

        protected override List<AccountHeadingBE> List
        {
            get
            {
                if (GlobalVars.GlobalListAccountHeading == null)
                    GlobalVars.LoadListAccountHeading();
                return GlobalVars.GlobalListAccountHeading;
            }
        }

        protected override bool Same(AccountHeadingBE a, AccountHeadingBE b) => a.Id == b.Id;

        protected override bool SaveToDatabase(AccountHeadingBE value, bool isNew) => new AccountHeadingProvider().Save(value, isNew);

        protected override bool DeleteFromDatabase(AccountHeadingBE value) => new AccountHeadingProvider().Delete(value);

        public AccountHeadingBE GetAccountHeading(int id) => List.Find(x => x.Id == id);

        public int GetAccountHeadingIndex(AccountHeadingBE accountHeading) => IndexOf(accountHeading);

        public AccountHeadingBE Get(int index) => At(index);

        public int LastAccountIndex => LastIndex;

        public int GetNextFreeAccountId() => _headings.GetNextFreeAccountHeadingId();

        /// <summary>Treasury movements were entered under this heading (it can no longer be deleted).</summary>
        public bool HasDocumentsAssociated(AccountHeadingBE accountHeading) => _headings.HasDocumentsAssociated(accountHeading.Id);
    }
}
