using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.GC.Core.Presenter
{
    /// <summary>
    /// The item families' budget of one user (UserFamiliesBudgetViewModel): the figures of a family
    /// (and its sub-families) come from the document lines the user created, summed as the
    /// families' budget sums them (cashier flow 1 adds, 2 takes, only current-account documents).
    /// </summary>
    public class UserFamiliesBudgetPresenter : FamiliesBudgetPresenter
    {
        private int _userId;

        public void setUserId(int userId)
        {
            _userId = userId;
        }

        /// <summary>The user's lines of the family and its sub-families: date and signed amount.</summary>
        private List<Tuple<DateTime, decimal>> UserLines(int entityId)
        {
            List<int> families = new List<int> { entityId };
            families.AddRange(FindSubFamilyIds(entityId));
            DbUniversal db = Db.CurrentDatabase;
            DataTable table = db.GetDataTable("SELECT documentsbodys.CreationDate, XConfigDocumentsTypes.CashierFlow, documentsbodys.TotalAmount FROM documentsbodys " +
                "INNER JOIN XConfigDocumentsTypes ON documentsbodys.DocumentTypeId = XConfigDocumentsTypes.Id " +
                "WHERE documentsbodys.CreationUserId = @p_userId AND XConfigDocumentsTypes.CheckingAccountFlow <> 0 AND documentsbodys.ItemGroupId IN (" + string.Join(",", families) + ");",
                new[] { db.CreateParameter("@p_userId", _userId) });
            return table.Rows.Cast<DataRow>().Where(r => !r.IsNull("CreationDate"))
                .Select(r => Tuple.Create(Convert.ToDateTime(r["CreationDate"]), Convert.ToInt32(r["CashierFlow"]) == 1 ? Convert.ToDecimal(r["TotalAmount"]) : Convert.ToInt32(r["CashierFlow"]) == 2 ? -Convert.ToDecimal(r["TotalAmount"]) : 0m)).ToList();
        }

        public override List<decimal> GetTotalAmount(int EntityId, int year)
        {
            List<Tuple<DateTime, decimal>> lines = UserLines(EntityId);
            return Enumerable.Range(1, 12).Select(m => lines.Where(l => l.Item1.Year == year && l.Item1.Month == m).Sum(l => l.Item2)).ToList();
        }

        /// <summary>The user's average of each month over the years that have lines in that month.</summary>
        public new BusinessAccountBudget GetAverageMonthAmount(BusinessAccountBudget item, int EntityId)
        {
            List<Tuple<DateTime, decimal>> lines = UserLines(EntityId);
            applyValuesAndTax(item, Enumerable.Range(1, 12).Select(m => lines.Where(l => l.Item1.Month == m).ToList())
                .Select(month => month.Count == 0 ? 0m : Math.Round(month.Sum(l => l.Item2) / month.Select(l => l.Item1.Year).Distinct().Count(), 2)).ToList(), 0m);
            return item;
        }

        /// <summary>The years of the user's document lines.</summary>
        public new List<int> getYearsWithFamilyDocuments()
        {
            DbUniversal db = Db.CurrentDatabase;
            return db.GetDataTable("SELECT DISTINCT CreationDate FROM documentsbodys WHERE CreationUserId = @p_userId AND CreationDate IS NOT NULL;", new[] { db.CreateParameter("@p_userId", _userId) })
                .Rows.Cast<DataRow>().Select(r => Convert.ToDateTime(r[0]).Year).Distinct().OrderBy(y => y).ToList();
        }
    }
}
