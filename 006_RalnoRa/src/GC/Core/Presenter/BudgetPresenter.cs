/*
 * Mediates between budget screens and BudgetProvider for BusinessAccountBudget records, each
 * holding twelve monthly amounts M1..M12 with a matching flag T1..T12. Each call creates a new
 * BudgetProvider, so the class keeps no state between calls. Save, delete and lookup methods pass
 * through to the provider, and deletes are gated by a Yes/No dialog when the current user's
 * AskUpdateConfirmation preference is set. The month helpers work on an item in memory: Clear
 * resets it, applyValuesAndTax and applyMultipleTax fill or grow its amounts, and getValueByMonth
 * reads a month back as a signed value, positive when the flag is 2 and negative otherwise.
 * Subclasses supply the ledger-based month totals through the abstract members.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using RalnoRa.Framework;
using RalnoRa.Utils;
using RalnoRa.Entities;
using RalnoRa.Data;
using static RalnoRa.Utils.Localization;




namespace RalnoRa.GC.Core.Presenter
{
    public abstract class BudgetPresenter : PresenterBase<BusinessAccountBudget>
    {
        #region Abstracts
        /// <summary>
        /// Implementations return one value per month with January at index 0; applyValuesAndTax
        /// reads indexes 0 to 11, so a shorter list passed to it throws.
        /// </summary>
        public abstract List<decimal> GetTotalAmount(int EntityId, int year);
        /// <summary>
        /// The access overload lets implementations narrow the totals when access is not Full.
        /// </summary>
        public abstract List<decimal> GetTotalAmount(int EntityId, int year, EntityAccessResult access);
        /// <summary>
        /// The derived presenter shown here returns null from this member and does nothing in the
        /// overload below.
        /// </summary>
        public abstract BusinessAccountBudget GetTotalAmountForNullEntity(int year, EntityAccessResult access = EntityAccessResult.Full);
        public abstract void GetTotalAmountForNullEntity(BusinessAccountBudget item, int year);
        #endregion 
        #region Overrides
        /// <summary>
        /// Any exception from the provider is caught and reported as false, the same result as a
        /// refused save, so callers cannot tell the two apart.
        /// </summary>
        public override bool Save(BusinessAccountBudget value, bool isNew)
        {
            try
            {
                return new BudgetProvider().Save(value, isNew);

            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The direct cast throws InvalidCastException for an object of another type; only a null
        /// item yields false.
        /// </summary>
        public override bool CanSave(object value)
        {
            BusinessAccountBudget item = (BusinessAccountBudget)value;
            if (item != null)
                return true;
            else
                return false;
        }
        #region 2013-04-12 Delete support updated to support more than 1 entries with same budgetId
        /// <summary>
        /// Goes through the typed Delete, so the confirmation dialog applies on this path too.
        /// </summary>
        public override bool Delete(object value)
        {
          return Delete((BusinessAccountBudget) value);
        }


        /// <summary>
        /// Removes every entry that shares the given budget id, with one provider call per entry. A
        /// failed delete does not stop the loop: the result becomes false, but later entries are
        /// still attempted. If no entries match, the method returns true. Declining the dialog
        /// returns false and leaves the data untouched.
        /// </summary>
        public  bool DeleteByBudgetId(int value)
        {
          MessageResult result = MessageResult.None;
          if (SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
          {
            result = MessageDispatcher.Show(Language.Translate(36173),
              Language.Translate(36174),
              MessageButton.YesNo, MessageImage.Question);
          }
          // With confirmation off, result stays None and the second clause lets the delete go
          // ahead.
          if ((result == MessageResult.Yes) || (!SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation))
          {
            bool result2=true;

            BudgetProvider budgetprovider = new BudgetProvider();
            foreach (BusinessAccountBudget item in budgetprovider.GetAllByBudget(value))
            {
              if (!budgetprovider.Delete(item))
                result2 = false;
            }

            return result2;
          }
          else
            return false;
        }

        /// <summary>
        /// The &amp;&amp; short-circuits, so the provider's Delete runs only after a Yes, or at
        /// once when confirmation is off; a No returns false with nothing deleted.
        /// </summary>
        public override bool Delete(BusinessAccountBudget value)
        {
          MessageResult result = MessageResult.None;
          if (SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
          {
            result = MessageDispatcher.Show(Language.Translate(36173),
              Language.Translate(36174),
              MessageButton.YesNo, MessageImage.Question);
          }
          return ((result == MessageResult.Yes) || (!SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)) &&
                 new BudgetProvider().Delete(value);
        }
        #endregion
        /// <summary>
        /// Returns the provider's list through the base class's untyped IList contract.
        /// </summary>
        public override IList GetAll(bool LoadFullData = false)
        {
            BudgetProvider itemes = new BudgetProvider();
            return itemes.GetAll();
        }
        /// <summary>
        /// Casts and then calls the typed Save, whose catch covers the provider call; a value of
        /// another type throws at the cast, before that try block is reached.
        /// </summary>
        public override bool Save(object value, bool isNew)
        {
            return Save((BusinessAccountBudget)value, isNew);
        }
        #endregion

        #region Entity operations
        public override List<BusinessAccountBudget> GetEntityList(bool LoadFullData = false)
        {
            return new BudgetProvider().GetAll();
        }

        /// <summary>
        /// Convert.ChangeType turns the key into an int first, so an int, a numeric string such as
        /// "42" or a long within range all work; a key that cannot convert throws before the
        /// provider is called.
        /// </summary>
        public override BusinessAccountBudget GetEntity<K>(K id)
        {
            return new BudgetProvider().Get((int)Convert.ChangeType(id, typeof(int)));
        }

        public List<BusinessAccountBudget> GetByBudgetId(int budgetId)
        {
          return new BudgetProvider().GetAllByBudget(budgetId);
        }



        #endregion

        #region Child operations


        /// <summary>
        /// A budget id groups several entries (see DeleteByBudgetId), while GetNextFreeId below
        /// gives the id of a single entry; both values come from the provider.
        /// </summary>
        public int GetNextFreeBudgetId()
        {
            return new BudgetProvider().GetNextFreeBudgetId();
        }

        public int GetNextFreeId()
        {
          return new BudgetProvider().GetNextFreeId();
        }

      public List<int> getBudgetList(string EntityDescription, string SecundaryId = null)
      {
        BudgetProvider bp = new BudgetProvider();
        if (SecundaryId != null) {
          return bp.getBudgetList(EntityDescription, SecundaryId);
        }
        else
        {
          return bp.getBudgetList(EntityDescription, null);
        }

      }

        /// <summary>
        /// Only a strictly positive month counts, so an item whose months are all zero or negative
        /// is reported empty. The chain stops at the first positive month, and a null item throws.
        /// </summary>
        public bool CheckIsEmpty(BusinessAccountBudget item)
        {
            bool isEmpty = true;
            if (item.M1 > 0) isEmpty = false;
            else if (item.M2 > 0) isEmpty = false;
            else if (item.M3 > 0) isEmpty = false;
            else if (item.M4 > 0) isEmpty = false;
            else if (item.M5 > 0) isEmpty = false;
            else if (item.M6 > 0) isEmpty = false;
            else if (item.M7 > 0) isEmpty = false;
            else if (item.M8 > 0) isEmpty = false;
            else if (item.M9 > 0) isEmpty = false;
            else if (item.M10 > 0) isEmpty = false;
            else if (item.M11 > 0) isEmpty = false;
            else if (item.M12 > 0) isEmpty = false;
            else isEmpty = true;
            return isEmpty;
        }
        /// <summary>
        /// The provider takes entityIdString before SecundaryId, the reverse of this method's
        /// parameter order, so keep that order when editing the call.
        /// </summary>
        public List<BusinessAccountBudget> getBudgetFullEntriesList(string EntityDescription, int SelectedYear, string EntityDataTableName, string SecundaryId, string entityIdString = "Id", string WhereClause = "")
        {
          return new BudgetProvider().getBudgetFullEntriesList(EntityDescription, SelectedYear, EntityDataTableName,  entityIdString, SecundaryId, WhereClause);
        }
        public List<BusinessAccountBudget> getBudgetEntriesList(string EntityDescription, int SelectedYear, string SecundaryId = null)
        {
            BudgetProvider bp = new BudgetProvider();
            if (SecundaryId == null)
            {
                return bp.getBudgetEntriesList(EntityDescription, SelectedYear, null);
            }
            else
            {
                return bp.getBudgetEntriesList(EntityDescription, SelectedYear, SecundaryId);
            }
        }



        /// <summary>
        /// Resets all twelve months to zero with flag 2, which getValueByMonth reads as positive
        /// and applyMultipleTax grows by the revenue rate.
        /// </summary>
        public void Clear(BusinessAccountBudget item)
        {
            item.T1 = item.T2 = item.T3 = item.T4 = item.T5 = item.T6 = item.T7 = item.T8 = item.T9 = item.T10 = item.T11 = item.T12 = 2;
            item.M1 = item.M2 = item.M3 = item.M4 = item.M5 = item.M6 = item.M7 = item.M8 = item.M9 = item.M10 = item.M11 = item.M12 = 0;
        }

        /// <summary>
        /// Stores each month's magnitude in M and its sign in T: a negative total sets T to 1,
        /// while a non-negative one leaves T as it was, so callers that need flag 2 reset the item
        /// with Clear first. Example: a total of -100 with growthTax 0.05 gives T = 1 and M = 100 +
        /// 5 = 105. A null list leaves the item untouched; a list with fewer than twelve entries
        /// throws partway, after the earlier months are written.
        /// </summary>
        public void applyValuesAndTax(BusinessAccountBudget item, List<decimal> monthTotals, decimal growthTax)
        {
            if (monthTotals != null)
            {
                // Only the flag assignment depends on the if; the amount on the same line is set
                // for every month, whatever its sign.
                if (monthTotals[0] < 0) item.T1 = 1; item.M1 = Math.Abs(monthTotals[0]) + (Math.Abs(monthTotals[0]) * growthTax);
                if (monthTotals[1] < 0) item.T2 = 1; item.M2 = Math.Abs(monthTotals[1]) + (Math.Abs(monthTotals[1]) * growthTax);
                if (monthTotals[2] < 0) item.T3 = 1; item.M3 = Math.Abs(monthTotals[2]) + (Math.Abs(monthTotals[2]) * growthTax);
                if (monthTotals[3] < 0) item.T4 = 1; item.M4 = Math.Abs(monthTotals[3]) + (Math.Abs(monthTotals[3]) * growthTax);
                if (monthTotals[4] < 0) item.T5 = 1; item.M5 = Math.Abs(monthTotals[4]) + (Math.Abs(monthTotals[4]) * growthTax);
                if (monthTotals[5] < 0) item.T6 = 1; item.M6 = Math.Abs(monthTotals[5]) + (Math.Abs(monthTotals[5]) * growthTax);
                if (monthTotals[6] < 0) item.T7 = 1; item.M7 = Math.Abs(monthTotals[6]) + (Math.Abs(monthTotals[6]) * growthTax);
                if (monthTotals[7] < 0) item.T8 = 1; item.M8 = Math.Abs(monthTotals[7]) + (Math.Abs(monthTotals[7]) * growthTax);
                if (monthTotals[8] < 0) item.T9 = 1; item.M9 = Math.Abs(monthTotals[8]) + (Math.Abs(monthTotals[8]) * growthTax);
                if (monthTotals[9] < 0) item.T10 = 1; item.M10 = Math.Abs(monthTotals[9]) + (Math.Abs(monthTotals[9]) * growthTax);
                if (monthTotals[10] < 0) item.T11 = 1; item.M11 = Math.Abs(monthTotals[10]) + (Math.Abs(monthTotals[10]) * growthTax);
                if (monthTotals[11] < 0) item.T12 = 1; item.M12 = Math.Abs(monthTotals[11]) + (Math.Abs(monthTotals[11]) * growthTax);
            }
        }

        /// <summary>
        /// Only flag 2 gives a positive value; 1 or any other flag returns the amount negated, so
        /// T3 = 1 with M3 = 40 and a March date gives -40. The day and year of the date do not
        /// matter.
        /// </summary>
        public decimal getValueByMonth(BusinessAccountBudget item, DateTime month)
        {
            if (month.Month == 1)
            {
                return (item.T1 == 2) ? item.M1 : -item.M1;
            }
            else if (month.Month == 2)
            {
                return (item.T2 == 2) ? item.M2 : -item.M2;
            }
            else if (month.Month == 3)
            {
                return (item.T3 == 2) ? item.M3 : -item.M3;
            }
            else if (month.Month == 4)
            {
                return (item.T4 == 2) ? item.M4 : -item.M4;
            }
            else if (month.Month == 5)
            {
                return (item.T5 == 2) ? item.M5 : -item.M5;
            }
            else if (month.Month == 6)
            {
                return (item.T6 == 2) ? item.M6 : -item.M6;
            }
            else if (month.Month == 7)
            {
                return (item.T7 == 2) ? item.M7 : -item.M7;
            }
            else if (month.Month == 8)
            {
                return (item.T8 == 2) ? item.M8 : -item.M8;
            }
            else if (month.Month == 9)
            {
                return (item.T9 == 2) ? item.M9 : -item.M9;
            }
            else if (month.Month == 10)
            {
                return (item.T10 == 2) ? item.M10 : -item.M10;
            }
            else if (month.Month == 11)
            {
                return (item.T11 == 2) ? item.M11 : -item.M11;
            }
            else if (month.Month == 12)
            {
                return (item.T12 == 2) ? item.M12 : -item.M12;
            }
            return 0;
        }

        /// <summary>
        /// Both rates are added to the base rather than compounded: each month gains growthtax plus
        /// the rate chosen by its flag, the revenue rate for 2 and the expense rate otherwise.
        /// Example: M1 = 200, T1 = 2, growthRevTax 0.1 and growthtax 0.02 give 200 + 20 + 4 = 224.
        /// A second call compounds, because it starts from the grown amounts.
        /// </summary>
        public void applyMultipleTax(BusinessAccountBudget item, decimal growthtax, decimal growthExpTax, decimal growthRevTax)
        {
            if (item.T1 == 2)
                item.M1 = item.M1 + (item.M1 * growthRevTax) + (item.M1 * growthtax);
            else
                item.M1 = item.M1 + (item.M1 * growthExpTax) + (item.M1 * growthtax);
            if (item.T2 == 2)
                item.M2 = item.M2 + (item.M2 * growthRevTax) + (item.M2 * growthtax); 
            else
                item.M2 = item.M2 + (item.M2 * growthExpTax) + (item.M2 * growthtax);
            if (item.T3 == 2)
                item.M3 = item.M3 + (item.M3 * growthRevTax) + (item.M3 * growthtax);
            else
                item.M3 = item.M3 + (item.M3 * growthExpTax) + (item.M3 * growthtax);
            if (item.T4 == 2)
                item.M4 = item.M4 + (item.M4 * growthRevTax) + (item.M4 * growthtax);
            else
                item.M4 = item.M4 + (item.M4 * growthExpTax) + (item.M4 * growthtax);
            if (item.T5 == 2)
                item.M5 = item.M5 + (item.M5 * growthRevTax) + (item.M5 * growthtax);
            else
                item.M5 = item.M5 + (item.M5 * growthExpTax) + (item.M5 * growthtax);
            if (item.T6 == 2)
                item.M6 = item.M6 + (item.M6 * growthRevTax) + (item.M6 * growthtax);
            else
                item.M6 = item.M6 + (item.M6 * growthExpTax) + (item.M6 * growthtax);
            if (item.T7 == 2)
                item.M7 = item.M7 + (item.M7 * growthRevTax) + (item.M7 * growthtax);
            else
                item.M7 = item.M7 + (item.M7 * growthExpTax) + (item.M7 * growthtax);
            if (item.T8 == 2)
                item.M8 = item.M8 + (item.M8 * growthRevTax) + (item.M8 * growthtax);
            else
                item.M8 = item.M8 + (item.M8 * growthExpTax) + (item.M8 * growthtax);
            if (item.T9 == 2)
                item.M9 = item.M9 + (item.M9 * growthRevTax) + (item.M9 * growthtax);
            else
                item.M9 = item.M9 + (item.M9 * growthExpTax) + (item.M9 * growthtax);
            if (item.T10 == 2)
                item.M10 = item.M10 + (item.M10 * growthRevTax) + (item.M10 * growthtax);
            else
                item.M10 = item.M10 + (item.M10 * growthExpTax) + (item.M10 * growthtax);
            if (item.T11 == 2)
                item.M11 = item.M11 + (item.M11 * growthRevTax) + (item.M11 * growthtax);
            else
                item.M11 = item.M11 + (item.M11 * growthExpTax) + (item.M11 * growthtax);
            if (item.T12 == 2)
                item.M12 = item.M12 + (item.M12 * growthRevTax) + (item.M12 * growthtax);
            else
                item.M12 = item.M12 + (item.M12 * growthExpTax) + (item.M12 * growthtax);
        }
        /// <summary>
        /// A provider result of 0 is taken to mean there is no current budget, and the next free
        /// budget id from the same provider is returned instead.
        /// </summary>
        public int getCurrentBudgetID(string EntityDescription, int SelectedBudget, string SecundaryId = null)
        {
            int currentBudgetId = 0;
            BudgetProvider bp = new BudgetProvider();
            if (SecundaryId == null)
            {
                currentBudgetId = bp.getCurrentBudgetID(EntityDescription, SelectedBudget, null);

            }
            else
            {
                currentBudgetId = bp.getCurrentBudgetID(EntityDescription, SelectedBudget, SecundaryId);
            }
            if (currentBudgetId == 0)
            {
                return bp.GetNextFreeBudgetId();
            }
            return currentBudgetId;
        }
        public BusinessAccountBudget GetNullEntity(string EntityDescription, int SelectedBudget, string SecundaryId, string whereclause)
        {
            return new BudgetProvider().GetNullEntity(EntityDescription, SelectedBudget, SecundaryId, whereclause);
        }
        #endregion
    }
}
