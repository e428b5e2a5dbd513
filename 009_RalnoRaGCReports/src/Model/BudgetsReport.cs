/*
 * Declares two plain row types for budget reports, with no logic. BudgetTableData holds
 * per-entity, per-year totals with balance and deviation; BudgetChartData holds a budget name,
 * month label and total. Attributes supply the localized headers and the cell formats, such as
 * debit or credit amounts and percentages.
 */
using System;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Reports.Data;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Reports.Model
{
    public class BudgetTableData
    {
        [DisplayNameLocalized(37691)]
        public int BudgetId { get; set; }

        [DisplayNameLocalized(31804)]
        public string EntityDescription { get; set; }

        /// <summary>
        /// Unlike its neighbours, it carries no display attribute.
        /// </summary>
        public string EntityId { get; set; }

        [DisplayNameLocalized(10346)]
        public int Year { get; set; }

        [DisplayNameLocalized(32088)]
        [AmountWithDebitCreditCellTemplate("D", "C")]
        public decimal Total { get; set; }

        [DisplayNameLocalized(32088)]
        [AmountWithDebitCreditCellTemplate("D", "C")]
        public decimal Balance { get; set; }

        [DisplayNameLocalized(37223)]
        [PercentageCellTemplate()]
        public decimal Deviation { get; set; }
    }

    public class BudgetChartData
    {
        public string BudgetName { get; set; }
        public string Month { get; set; }

        [DisplayNameLocalized(14467)]
        [AmountCellTemplate()]
        public decimal Total { get; set; }
    }
}
