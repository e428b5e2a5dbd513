using System;
using System.Data;
using RalnoRa.Utils;

namespace XRest.Util
{
    /// <summary>
    /// What the summary e-mail of a close carries (ResumeEmailGenerator): the report's tables as
    /// DayCloseManager gives them, the sales totals, the kind of close and the session day.
    /// </summary>
    public class ResumeEmailData
    {
        public DataTable TerminalData { get; set; }
        public DataTable TotalTerminalData { get; set; }
        public DataTable EmployeeData { get; set; }
        public DataTable FamiliasData { get; set; }
        public DataTable DiscountsData { get; set; }
        public DataTable TaxasIvaData { get; set; }
        public DataTable CanceledDocsData { get; set; }
        public DataTable CanceledProductsData { get; set; }
        public DataTable AveragePeopleData { get; set; }
        public DataTable MoneyMovementsData { get; set; }
        public DataTable MovementsData { get; set; }
        public DataTable MovementsDiferencesData { get; set; }
        public DataTable PLUData { get; set; }
        public DataTable PLUMenuData { get; set; }
        public DataTable CheckingAccountDebitData { get; set; }
        public DataTable CheckingAccountCreditData { get; set; }

        public decimal TotalSales { get; set; }
        public decimal TotalWithoutServices { get; set; }
        public decimal TotalServices { get; set; }
        public decimal TotalCashierDocuments { get; set; }

        public TipoFecho TypeClose { get; set; }
        public DateTime Date { get; set; }
    }
}
