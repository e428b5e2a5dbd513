/*
 * Lists day-close blocks with explicit, non-sequential numbers, so the listed order is not numeric
 * order: TotalByPaymentTypes is 206 while TotalByPaymentTypeAndTerminal, listed before it, is
 * 20083. No member is zero, so default(DayCloseBlocks) matches no named block, and a new member
 * needs its own explicit number.
 */
namespace RalnoRa.Entities
{

    public enum DayCloseBlocks
    {
        DocumentCounters = 4003,
        TerminalTotalSales = 5018,
        TotalByPaymentTypeAndTerminal = 20083,
        TotalByPaymentTypes = 206,
        TotalByPaymentTypesDistinctFlow = 46064,
        TotalByDocumentTypeAndSeries = 20084,
        CashMovements = 20085,
        CashierOut = 20047,
        CashierMovements = 20086,
        CashierMovementsGrouped = 39890,
        CashierCheck = 10162,
        ZoneTotal = 10349,
        TotalUserInvoices = 20127,
        TotalUserOrders = 20128,
        Discounts = 20088,
        CancelledMovements = 10343,
        OpenTables = 30206,
        CancelledInvoices = 20089,
        CheckingAccountDebit = 40602,
        CheckingAccountCredit = 40603,
        SalesTaxReport = 20097,
        OfferTotal = 5044,
        SalesTotal = 14202,
        CustomerAverageConsumption = 10320,
        DrawerOpeningReport = 39370,
        FamilyTotals = 10350,
        ItemTotals = 5056,
        MenuItemTotals = 38912,
        TotalByCashierItemEmployee = 47304,
    }
}
