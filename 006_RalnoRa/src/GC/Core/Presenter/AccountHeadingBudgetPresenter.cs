using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.GC.Core.Presenter
{
    /// <summary>
    /// Budget presenter whose figures are the business account movements of each account heading
    /// (EntityId -1 or 0: the movements without a heading), limited to the accounts and movements
    /// the user may see (GeneratePermissionsClause, the ledger screen's restriction clause).
    /// </summary>
    public class AccountHeadingBudgetPresenter : BudgetPresenter
    {
        /// <summary>The entity of the movement budgeted here.</summary>
        protected virtual int EntityOf(BusinessAccountLedgerBE ledger)
        {
            return ledger.AccountHeadingId;
        }

        public string GeneratePermissionsClause()
        {
            return new BusinessAccountLedgerPresenter().GetAccountRestrictionClause();
        }

        private IEnumerable<BusinessAccountLedgerBE> Ledgers(int entityId, string permissionsClause)
        {
            return new BusinessAccountLedgerProvider().GetBusinessAccountLedgerWithRestrictions(permissionsClause)
                .Where(l => !l.IsPending && EntityOf(l) == Math.Max(entityId, 0)).ToList();
        }

        private static List<decimal> MonthTotals(IEnumerable<BusinessAccountLedgerBE> ledgers, int year)
        {
            return Enumerable.Range(1, 12).Select(m => ledgers.Where(l => l.CreationDate.Year == year && l.CreationDate.Month == m)
                .Sum(l => l.BalanceType == BalanceTypes.credit ? l.Amount : -l.Amount)).ToList();
        }

        public void UpdateValuesFromLedger(BusinessAccountBudget item, int year, string permissionsClause)
        {
            applyValuesAndTax(item, MonthTotals(Ledgers(item.EntityId, permissionsClause), year), 0);
        }

        public void GetAverageMonthAmount(BusinessAccountBudget item, int entityId, string permissionsClause)
        {
            applyValuesAndTax(item, BusinessAccountLedgerProvider.MonthAverages(Ledgers(entityId, permissionsClause)), 0);
        }

        /// <summary>Every month takes the entity's default balance type (1 debit, 2 credit).</summary>
        public void ApplyDefaultBalance(BusinessAccountBudget item, int defaultBalanceType)
        {
            item.T1 = item.T2 = item.T3 = item.T4 = item.T5 = item.T6 = item.T7 = item.T8 = item.T9 = item.T10 = item.T11 = item.T12 = defaultBalanceType;
        }

        public override List<decimal> GetTotalAmount(int EntityId, int year)
        {
            return MonthTotals(Ledgers(EntityId, GeneratePermissionsClause()), year);
        }

        /// <summary>Partial access counts only the user's own movements.</summary>
        public override List<decimal> GetTotalAmount(int EntityId, int year, EntityAccessResult access)
        {
            IEnumerable<BusinessAccountLedgerBE> ledgers = Ledgers(EntityId, GeneratePermissionsClause());
            if (access != EntityAccessResult.Full)
            {
                string hashedUserName = Hash.GetHash(SystemSettings.CurrentUser.Name, Hash.HashType.SHA1, null);
                ledgers = ledgers.Where(l => l.CreatedBy == hashedUserName);
            }
            return MonthTotals(ledgers, year);
        }

        public override BusinessAccountBudget GetTotalAmountForNullEntity(int year, EntityAccessResult access = EntityAccessResult.Full)
        {
            var item = new BusinessAccountBudget { EntityId = -1 };
            applyValuesAndTax(item, GetTotalAmount(0, year, access), 0);
            return item;
        }

        /// <summary>The movements without an entity in the year.</summary>
        public override void GetTotalAmountForNullEntity(BusinessAccountBudget item, int year)
        {
            applyValuesAndTax(item, GetTotalAmount(0, year), 0);
        }
    }
}
