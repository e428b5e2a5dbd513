/*
 * Keeps the shared list GlobalVars.GlobalListFixedExpensesAndRevenues in step with the database
 * for fixed expense and revenue entries. Save and Delete write through
 * FixedExpensesAndRevenuesProvider first and change the shared list only when the provider reports
 * success. Reads serve that list directly, while a few lookups go straight to the provider. The
 * explicit InMemoryOperationProvider members change only the shared list, never the provider, and
 * ignore any failure. Members named for revenues filter on BalanceType 1 and those named for
 * expenses on 2, so their indexes count positions within that subset.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;

using RalnoRa.Data;
using RalnoRa.Entities;
using static RalnoRa.Utils.Localization;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.GC.Core.Presenter
{
    /// <summary>
    /// Besides the presenter overrides, the class implements InMemoryOperationProvider explicitly;
    /// those members are reached only through the interface and edit the cached list alone.
    /// </summary>
    public class FixedExpensesAndRevenuesPresenter :   PresenterBase<Entities.FixedExpensesAndRevenues>, InMemoryOperationProvider
    {
        #region IPresenter<FixedExpensesAndRevenues> Members

        /// <summary>
        /// Persists through a fresh provider. A new entry is appended to the shared list; an
        /// existing one replaces the cached entry with the same Id. Any exception yields false.
        /// </summary>
        public override bool Save(Entities.FixedExpensesAndRevenues value, bool isNew)
        {
            try
            {
                FixedExpensesAndRevenuesProvider provider = new FixedExpensesAndRevenuesProvider();
                bool ret = provider.Save(value, isNew);

                // The cache changes only after a successful provider save, so a failed write
                // leaves the list as it was.
                if (ret)
                {
                    if (isNew)
                    {
                        GlobalVars.GlobalListFixedExpensesAndRevenues.Add(value);
                    }
                    else
                    {
                        int index =  GlobalVars.GlobalListFixedExpensesAndRevenues.FindIndex(x => x.Id == value.Id);
                        GlobalVars.GlobalListFixedExpensesAndRevenues[index] = value;
                    }
                }

                return ret;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// A null value fails, and so does any one of these: CreationDate later than PaymentDate,
        /// CurrencyId below 1, Amount zero or negative, or BalanceType other than 1 or 2. Example:
        /// Amount 50, CurrencyId 1, BalanceType 2 and CreationDate on PaymentDate passes; the same
        /// entry with CurrencyId 0 fails.
        /// </summary>
        public override bool CanSave(object value)
        {
            Entities.FixedExpensesAndRevenues fixedExpensesAndRevenues = (Entities.FixedExpensesAndRevenues)value;

            if (fixedExpensesAndRevenues != null)
            {
                bool a = fixedExpensesAndRevenues.CreationDate > fixedExpensesAndRevenues.PaymentDate;
                bool b = fixedExpensesAndRevenues.CurrencyId < 1;
                bool c = fixedExpensesAndRevenues.Amount <= 0;
                bool d = fixedExpensesAndRevenues.BalanceType != 1 && fixedExpensesAndRevenues.BalanceType != 2;

                if (a || b || c || d)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Asks for confirmation only when the user preference is on; a No answer returns false
        /// without touching the database or the cache.
        /// </summary>
        public override bool Delete(Entities.FixedExpensesAndRevenues value)
        {
            // None means no dialog was shown. The second test below lets the delete go
            // ahead without an answer when confirmation is turned off.
            MessageResult answer = MessageResult.None;

            if (SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
            {
                answer = MessageDispatcher.Show(Language.Translate(36198), Language.Translate(36199), MessageButton.YesNo, MessageImage.Question);
            }

            if (answer == MessageResult.Yes || !SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
            {
                Entities.FixedExpensesAndRevenues fixedExpensesAndRevenues = value;
                
                FixedExpensesAndRevenuesProvider provider = new FixedExpensesAndRevenuesProvider();
                bool ret = provider.Delete(value);
                
                // After a successful delete, the entry leaves the cache if it is there. The
                // ledger's pending fixed movements for this Id between InitialDate and FinalDate
                // are then deleted, even when the entry was not cached.
                if (ret)
                {
                    var item = GlobalVars.GlobalListFixedExpensesAndRevenues.FirstOrDefault(x => x.Id == fixedExpensesAndRevenues.Id);
                    if (item != null)
                    {
                        GlobalVars.GlobalListFixedExpensesAndRevenues.Remove(item);
                    }
                    BusinessAccountLedgerProvider businessAccountLedgerProvider = new BusinessAccountLedgerProvider();
                    businessAccountLedgerProvider.DeletePendingFixedMovements(fixedExpensesAndRevenues.Id, fixedExpensesAndRevenues.InitialDate, fixedExpensesAndRevenues.FinalDate);
                }

                return ret;
            }

            return false;
        }

        /// <summary>
        /// Returns the shared list itself, so a caller that changes it changes the cache;
        /// LoadFullData is ignored.
        /// </summary>
        public override IList GetAll(bool LoadFullData = false)
        {
            return GlobalVars.GlobalListFixedExpensesAndRevenues;
        }

        #endregion

        #region InMemoryOperationProvider Members

        public override bool Save(object value, bool isNew)
        {
            return Save((Entities.FixedExpensesAndRevenues)value, isNew);
        }

        public override bool Delete(object value)
        {
            return Delete((Entities.FixedExpensesAndRevenues)value);
        }

        #endregion

        #region [public] {methods} Generic Functions

        public override List<Entities.FixedExpensesAndRevenues> GetEntityList(bool LoadFullData = false)
        {
            return GlobalVars.GlobalListFixedExpensesAndRevenues;
        }

        #endregion [public] {methods} Generic Functions
        #region [public] {methods} Generic Functions

        /// <summary>
        /// Reads from the database through the provider, not the cache; GetEntity converts its key
        /// with Convert.ToInt32 and comes here.
        /// </summary>
        public Entities.FixedExpensesAndRevenues GetFixedExpensesAndRevenues(int keyId)
        {
            FixedExpensesAndRevenuesProvider provider = new FixedExpensesAndRevenuesProvider();
            return provider.Get(keyId);
        }

        /// <summary>
        /// Index is a position in the whole shared list; an index out of range makes the list
        /// indexer throw ArgumentOutOfRangeException.
        /// </summary>
        public Entities.FixedExpensesAndRevenues GetFixedExpensesAndRevenuesFromGlobal(int index)
        {
            return GlobalVars.GlobalListFixedExpensesAndRevenues[index];
        }

        /// <summary>
        /// Index counts only BalanceType 1 entries, in list order. With the list [type 2, type 1,
        /// type 1], index 1 returns the third entry of the shared list.
        /// </summary>
        public Entities.FixedExpensesAndRevenues GetFixedRevenuesFromGlobal(int index)
        {
            return GlobalVars.GlobalListFixedExpensesAndRevenues.FindAll(x => x.BalanceType == 1)[index];
        }

        public Entities.FixedExpensesAndRevenues GetFixedExpensesFromGlobal(int index)
        {
            return GlobalVars.GlobalListFixedExpensesAndRevenues.FindAll(x => x.BalanceType == 2)[index];
        }

        public override bool CanDelete(object value)
        {
            return true;
        }


        public override Entities.FixedExpensesAndRevenues GetEntity<Key>(Key id)
        {
            return GetFixedExpensesAndRevenues(Convert.ToInt32(id));
        }

        public int LastFixedExpensesAndRevenuesIndex
        {
            get { return GlobalVars.GlobalListFixedExpensesAndRevenues.Count - 1; }
        }

        /// <summary>
        /// Each of these last-index properties is its subset's count minus one, so it is -1 when
        /// the subset is empty; use it as the upper bound for the matching getter above.
        /// </summary>
        public int LastFixedExpenseIndex
        {
            get { return GlobalVars.GlobalListFixedExpensesAndRevenues.FindAll(x => x.BalanceType == 2).Count - 1; }
        }

        public int LastFixedRevenueIndex
        {
            get { return GlobalVars.GlobalListFixedExpensesAndRevenues.FindAll(x => x.BalanceType == 1).Count - 1; }
        }

        /// <summary>
        /// Retrieves the FixedExpensesAndRevenues Index
        /// </summary>
        /// <param name="keyId">Id of the FixedExpensesAndRevenues to retrieve the Index</param>
        /// <returns>Returns the FixedExpensesAndRevenues Global List Index</returns>
        public int GetFixedExpensesAndRevenuesIndex(int keyId)
        {
            // FindIndex gives -1 when no cached entry has this Id.
            return GlobalVars.GlobalListFixedExpensesAndRevenues.FindIndex(x => x.Id == keyId);
        }


        public int getNextFreeFixedExpensesAndRevenuesId()
        {
            FixedExpensesAndRevenuesProvider provider = new FixedExpensesAndRevenuesProvider();
            // The next Id comes from the provider, not from the cache.
            return provider.getNextId();
        }



        #endregion [public] {methods} Generic Functions

        #region InMemoryOperationProvider

        /// <summary>
        /// Adds to the cache only, with no database write and no duplicate check; if the cast
        /// fails, the exception is swallowed.
        /// </summary>
        void InMemoryOperationProvider.Save(object entity)
        {
            try
            {
                var fixedExpensesAndRevenues = (FixedExpensesAndRevenues)entity;
                GlobalVars.GlobalListFixedExpensesAndRevenues.Add(fixedExpensesAndRevenues);
            }
            catch (Exception)
            {
            }
        }

        void InMemoryOperationProvider.Update(object entity)
        {
            try
            {
                var fixedExpensesAndRevenues = (FixedExpensesAndRevenues)entity;

                // FindIndex yields -1 for an unknown Id, which the range test turns into a no-op
                // instead of an exception.
                int index = GlobalVars.GlobalListFixedExpensesAndRevenues.FindIndex(x => x.Id == fixedExpensesAndRevenues.Id);
                if (index >= 0 && index <= GlobalVars.GlobalListFixedExpensesAndRevenues.Count - 1)
                {
                    GlobalVars.GlobalListFixedExpensesAndRevenues[index] = fixedExpensesAndRevenues;
                }
            }
            catch (Exception)
            {
            }
        }

        void InMemoryOperationProvider.Delete(object entity)
        {
            try
            {
                var fixedExpensesAndRevenues = (FixedExpensesAndRevenues)entity;

                // Removes only the first cached entry with this Id; an unknown Id leaves the list
                // untouched.
                int index = GlobalVars.GlobalListFixedExpensesAndRevenues.FindIndex(x => x.Id == fixedExpensesAndRevenues.Id);
                if (index >= 0 && index <= GlobalVars.GlobalListFixedExpensesAndRevenues.Count - 1)
                {
                    GlobalVars.GlobalListFixedExpensesAndRevenues.RemoveAt(index);
                }
            }
            catch (Exception)
            {
            }
        }

        IEnumerable InMemoryOperationProvider.GetList()
        {
            return GlobalVars.GlobalListFixedExpensesAndRevenues;
        }

        void InMemoryOperationProvider.ReloadList()
        {
            // Refills the shared list through GlobalVars as a whole.
            GlobalVars.LoadListFixedExpensesAndRevenues();
        }

        public List<Entities.FixedExpensesAndRevenues> GetFixedExpensesAndRevenuesPendingByDate(DateTime dataFinal)
        {
            FixedExpensesAndRevenuesProvider provider = new FixedExpensesAndRevenuesProvider();
            // Pending entries up to dataFinal come straight from the provider, bypassing the
            // cache.
            return provider.GetFixedExpensesAndRevenuesPendingByDate(dataFinal);
        }

        public List<Entities.FixedExpensesAndRevenues> GetFixedExpensesAndRevenuesByAccount(int businessAccount)
        {
            FixedExpensesAndRevenuesProvider provider = new FixedExpensesAndRevenuesProvider();
            return provider.GetFixedExpensesAndRevenuesPendingByDate(businessAccount);
        }

        #endregion
    }
}
