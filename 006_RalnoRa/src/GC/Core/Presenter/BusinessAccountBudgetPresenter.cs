/*
 * Fills BusinessAccountBudget months from the business-account ledger. Each method creates a
 * BusinessAccountLedgerProvider and gathers one value per month of a year: either the balance for
 * each month, starting on its first day, or the provider's monthly averages. It then either
 * returns that raw list or passes it to the base class's applyValuesAndTax with zero growth, which
 * stores magnitudes in M1..M12 and flags negative months with 1. Overloads that take an
 * EntityAccessResult limit the ledger query to the current user's own entries, found through a
 * SHA1 hash of the user name, unless access is Full. The null-entity members return null or do
 * nothing.
 */
using System;
using System.Collections.Generic;

using RalnoRa.Framework;
using RalnoRa.Utils;
using RalnoRa.Entities;
using RalnoRa.Data;

namespace RalnoRa.GC.Core.Presenter

{
    public class BusinessAccountBudgetPresenter : BudgetPresenter
    {
        #region Specific methods

        /// <summary>
        /// The year must be within DateTime's range of 1 to 9999, or the constructor throws. The
        /// date set before the loop is replaced on each pass, where month i becomes midnight on the
        /// first of month i. Growth 0 keeps the ledger values as reported, apart from the split
        /// into magnitude and sign.
        /// </summary>
        public void UpdateValuesFromLedger(BusinessAccountBudget item, int yearBudgetGen)
        {
          BusinessAccountLedgerProvider blp = new BusinessAccountLedgerProvider();
          List<decimal> monthTotalAmount = new List<decimal>(12);
          DateTime monthLimitStart = new DateTime(yearBudgetGen, 1, 1, 0, 0, 0);
          for (int i = 1; i <= 12; i++)
          {
            monthLimitStart = new DateTime(yearBudgetGen, i, 1, 0, 0, 0);
            monthTotalAmount.Add(blp.GetTotalBalanceAccountMonth(item.EntityId, monthLimitStart));
          }
          applyValuesAndTax(item, monthTotalAmount, 0);
        }

        public void UpdateValuesFromLedger(BusinessAccountBudget item, int yearBudgetGen, EntityAccessResult access)
        {
          BusinessAccountLedgerProvider blp = new BusinessAccountLedgerProvider();
          List<decimal> monthTotalAmount = new List<decimal>(12);
          DateTime monthLimitStart = new DateTime(yearBudgetGen, 1, 1, 0, 0, 0);


          for (int i = 1; i <= 12; i++)
          {
            monthLimitStart = new DateTime(yearBudgetGen, i, 1, 0, 0, 0);
            // Every access adds a month total, as applyValuesAndTax needs all twelve. Any access
            // other than Full passes the SHA1 hash (as movements keep it in CreatedBy) of the current user's name to the ledger so
            // totals cover that user's own data.
            if (access == EntityAccessResult.Full)
              monthTotalAmount.Add(blp.GetTotalBalanceAccountMonth(item.EntityId, monthLimitStart));
            else
            monthTotalAmount.Add(blp.GetTotalBalanceAccountMonth(item.EntityId, monthLimitStart, RalnoRa.Utils.Hash.GetHash(RalnoRa.Framework.SystemSettings.CurrentUser.Name, RalnoRa.Utils.Hash.HashType.SHA1, null)));
          }
          applyValuesAndTax(item, monthTotalAmount, 0);
        }

        /// <summary>
        /// The list allocated first is replaced by the provider's list, so that list's length, not
        /// the capacity of 12, decides whether applyValuesAndTax can read all twelve months.
        /// </summary>
        public void GetAverageMonthAmount(BusinessAccountBudget item, int EntityId)
        {
          BusinessAccountLedgerProvider blp = new BusinessAccountLedgerProvider();
          List<decimal> monthAmount = new List<decimal>(12);
          monthAmount = blp.GetAverageMonthAccountAmount(EntityId);
          applyValuesAndTax(item, monthAmount, 0);
        }

        public void GetAverageMonthAmount(BusinessAccountBudget item, int EntityId, EntityAccessResult access)
        {
          BusinessAccountLedgerProvider blp = new BusinessAccountLedgerProvider();
          // The capacity of 12 adds no elements; Count stays 0 until a branch assigns the
          // provider's list. Full access assigns the whole account's, any other the user's own.
          List<decimal> monthAmount = new List<decimal>(12);
          if (access == EntityAccessResult.Full)
            monthAmount = blp.GetAverageMonthAccountAmount(EntityId);
          else
            monthAmount = blp.GetAverageMonthAccountAmount(EntityId, RalnoRa.Utils.Hash.GetHash(RalnoRa.Framework.SystemSettings.CurrentUser.Name, RalnoRa.Utils.Hash.HashType.SHA1, null));

          applyValuesAndTax(item, monthAmount, 0);
        }

        /// <summary>
        /// Unlike UpdateValuesFromLedger, this keeps the signs and writes nothing to an item; index
        /// 0 holds January's balance.
        /// </summary>
        public override List<decimal> GetTotalAmount(int EntityId, int year)
        {
            BusinessAccountLedgerProvider blp = new BusinessAccountLedgerProvider();
            List<decimal> monthTotalAmount = new List<decimal>(12);
            DateTime monthLimitStart = new DateTime(year, 1, 1);
            for (int i = 1; i <= 12; i++)
            {
                monthLimitStart = new DateTime(year, i, 1, 0, 0, 0);
                monthTotalAmount.Add(blp.GetTotalBalanceAccountMonth(EntityId, monthLimitStart));
            }
            return monthTotalAmount;
        }

      public override List<decimal> GetTotalAmount(int EntityId, int year, EntityAccessResult access)
      {
        BusinessAccountLedgerProvider blp = new BusinessAccountLedgerProvider();
        List<decimal> monthTotalAmount = new List<decimal>(12);
        DateTime monthLimitStart = new DateTime(year, 1, 1);
        for (int i = 1; i <= 12; i++)
        {
          monthLimitStart = new DateTime(year, i, 1, 0, 0, 0);
          // As in UpdateValuesFromLedger, every access value other than Full takes the
          // hashed own-data path here.
          if (access == EntityAccessResult.Full)
          monthTotalAmount.Add(blp.GetTotalBalanceAccountMonth(EntityId, monthLimitStart));
        else
          monthTotalAmount.Add(blp.GetTotalBalanceAccountMonth(EntityId, monthLimitStart, Hash.GetHash(SystemSettings.CurrentUser.Name, Hash.HashType.SHA1, null)));
        }
        return monthTotalAmount;
      }


        /// <summary>
        /// Returns null for every year and access value, so callers must handle a null result.
        /// </summary>
        public override BusinessAccountBudget GetTotalAmountForNullEntity(int yearBudgetGen, EntityAccessResult access = EntityAccessResult.Full)
        {
            return null;
        }

        /// <summary>
        /// Leaves the item unchanged.
        /// </summary>
        public override void GetTotalAmountForNullEntity(BusinessAccountBudget item, int year)
        {
        }

        #endregion


    }
}
