/*
 * Assigns a fixed integer to each layout kind, from SalesDocument at 0 through CovenantsAgreement
 * at 107. The 108 members cover every value in that range with no gaps. Because every value is
 * written out, reordering or inserting lines does not shift existing numbers. Any number stored or
 * exchanged as an int keeps meaning the same member only while these assignments stay fixed.
 */
namespace RalnoRa.Utils
{
    /// <summary>
    /// Casting an int to this enum does not check the range, so a value such as 108 gives an
    /// unnamed BaseLayouts. Use Enum.IsDefined when the input is unchecked.
    /// </summary>
    public enum BaseLayouts
    {
        /// <summary>
        /// At zero, this is default(BaseLayouts), so an uninitialised field or a missing value of
        /// this type reads as SalesDocument.
        /// </summary>
        SalesDocument = 0,
        ReceiptDocument = 1,
        CustomerAccountData = 2,
        CustomerDueDocuments = 3,
        AgeBalance = 4,
        CustomerList = 5,
        CustomerPhotoList = 6,
        CustomerLabel = 7,
        TaxCodeList = 8,
        TaxList = 9,
        CountryList = 10,
        DocumentTypeList = 11,
        RegionList = 12,
        SalesPromoLists = 13,
        DocumentSeriesList = 14,
        DocumentsCountersList = 15,
        ItemsLabel = 16,
        TaxGroupsList = 17,
        CurrencyList = 18,
        AddressList = 19,
        PaymentPeriodList = 20,
        PaymentTypesList = 21,
        TotalByDayReport = 22,
        AgeBalanceReport = 23,
        AverageConsumptionPersonReport = 24,
        BalanceSheetReport = 25,
        CustomerBalanceReport = 26,
        CustomerDetailBalanceReport = 27,
        CustomerHoldingTaxReport = 28,
        GroupList = 29,
        ItemGroupList = 30,
        ItemList = 31,
        ProfitReport = 32,
        SalesByClientReport = 33,
        TotalItemGroupsReport = 34,
        TotalItemsReport = 35,
        TotalOffersReport = 36,
        TotalPaymentTypesReport = 37,
        TotalTerminalsReport = 38,
        TotalUsersReport = 39,
        UserList = 40,
        CurrentStockReport = 41,
        EmployeeCheckingReport = 42,
        SalesDocumentReport = 43,
        SalesDocumentDetailReport = 44,
        AccountType = 45,
        AccountHeading = 46,
        BusinessAccount = 47,
        TopSalesByCustomerReport = 48,
        GlobalAccountancy = 49,
        AccountancyByDay = 50,
        AccountancyByDocumentSerie = 51,
        AccountancyByItemGroup = 52,
        TotalUsersCommission = 53,
        DetailedCommission = 54,
        ATPendingData = 55,
        TotalPerHourData = 56,
        TotalSalesPluBySalesmanData = 57,
        SalesBySalesZoneData = 58,
        PurchaseDocument = 59,
        XDCertify = 60,
        IssuedReceiptsReport = 61,
        DetailReceiptsReport = 62,
        SalesDocumentA5 = 63,
        SalesDocumentProfitMargin = 64,
        CheckingAccountMovements = 65,
        ItemMovementsByWarehouse = 66,
        GlobalItemMovements = 67,
        CustomerAccountGlobalData = 68,
        AppInventoryDemoListItems = 69,
        StockDocument = 70,
        BusinessAccountCategories = 71,
        BusinessAccountLedger = 72,
        FixedExpensesAndRevenues = 73,
        BusinessAccountLedgerReport = 74,
        BankReceiptReport = 75,
        BankRemittanceReport = 76,
        PointsDiscountDocument = 77,
        ListingPending = 78,
        TotalByPostalCode = 79,
        TotalByItemGroupPerYear = 80,
        XDFreeIssuedSalesReport = 81,
        XDFreeDetailSalesReport = 82,
        AppointmentsByEntitiesReport = 83,
        CardOfEntities = 84,
        ServiceOrderAccessoriesLabel = 85,
        /// <summary>
        /// These three label entries keep consecutive values 85, 86 and 87. Adding another variant
        /// must take an unused number, not renumber them.
        /// </summary>
        ServiceOrderAccessoriesLabelFull = 86,
        ServiceOrderAccessoriesLabelStandart = 87,
        ServiceOrder = 88,
        InterventionOrder = 89,
        InterventionsReport = 90,
        ServiceOrdersReport = 91,
        EquipmentsReport = 92,
        EntityContractsReport = 93,
        EquipmentList = 94,
        ContractsList = 95,
        SalesDocumentRecargo = 96,
        ShortInvoice = 97,
        ManualCheckingAccount = 98,
        CustomersWithCanceledDocuments = 99,
        ManualCheckingAccountReport = 100,
        SalesDocumentCupon = 101,
        ReceiptDocumentCupon = 102,
        DayCloseReport = 103,
        OfferTicket = 104,
        SalesPendingConversions = 105,
        PurchasePendingConversions = 106,
        /// <summary>
        /// Highest value in use. A new member should take 108 or above, so that no existing number
        /// is reused.
        /// </summary>
        CovenantsAgreement = 107
    };
}
