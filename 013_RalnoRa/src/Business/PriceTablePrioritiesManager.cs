using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities;

namespace RalnoRa.Business
{
    /// <summary>
    /// A terminal's price table priorities as the priorities screen edits them: the tables in use, in
    /// order, and the ones that can be added (the item's price lines and the tables valid on a date).
    /// </summary>
    public class PriceTablePrioritiesManager
    {
        public List<PriceTablePriorities> InUsePrioritiesList { get; }

        public List<PriceTablePriorities> AvailablePrioritiesList { get; }

        public PriceTablePrioritiesManager(List<PriceTablePriorities> inUsePriorities, DateTime date)
        {
            var priceTables = new PriceTableManager();
            priceTables.LoadPriceTablesHeaders();
            List<PriceTable> tables = priceTables.GetAllPriceTableHeadersList(true);
            InUsePrioritiesList = inUsePriorities;
            AvailablePrioritiesList = tables.Where(t => PriceTableManager.IsValidOn(t, date))
                .Select(t => new PriceTablePriorities { PriceTableId = t.Id }).ToList();
            foreach (PriceTablePriorities priority in InUsePrioritiesList.Concat(AvailablePrioritiesList))
            {
                PriceTable table = tables.FirstOrDefault(t => t.Id == priority.PriceTableId);
                priority.DescriptionHolder = table?.Description;
                priority.StartDateHolder = table == null || table.StartDate == DateTime.MinValue ? string.Empty : table.StartDate.ToShortDateString();
                priority.EndDateHolder = table == null || table.EndDate == DateTime.MinValue || table.EndDate == DateTime.MaxValue ? string.Empty : table.EndDate.ToShortDateString();
            }
        }

        public void Remove(PriceTablePriorities priority)
        {
            InUsePrioritiesList.Remove(priority);
        }

        public void MoveUp(PriceTablePriorities priority)
        {
            Move(priority, -1);
        }

        public void MoveDown(PriceTablePriorities priority)
        {
            Move(priority, 1);
        }

        private void Move(PriceTablePriorities priority, int step)
        {
            int index = InUsePrioritiesList.IndexOf(priority);
            int target = index + step;
            if (index < 0 || target < 0 || target >= InUsePrioritiesList.Count)
                return;
            InUsePrioritiesList[index] = InUsePrioritiesList[target];
            InUsePrioritiesList[target] = priority;
        }
    }
}
