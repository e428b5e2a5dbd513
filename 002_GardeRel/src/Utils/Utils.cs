using System;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace GardeRel.Utils
{
    public static class Utils
    {
        /// <summary>The prefix a Sage supplier id takes as a key of the product's entities (the queries
        /// read suppliers as 'F' + SupplierID), apart from the customers of the same number.</summary>
        public const string SUPPLIER_PREFIX = "F";
    }

    /// <summary>How a Sage stock line moves the quantity (its PhysicalQtyRule column): 2 adds to the stock.</summary>
    public enum PhysicalQtyRule
    {
        Increase = 2
    }

    public enum AuthenticationMode
    {
        [EnumDisplayName(38633)]
        WindowsAuthentication,
        [EnumDisplayName(38634)]
        SqlServer,
        [EnumDisplayName(38635)]
        MixedMode
    }
    /// <summary>
    /// These values are numeric payment mechanism codes and are listed out of order. Casts depend
    /// on the numbers, not the order, so a value must not be renumbered.
    /// </summary>
    public enum SagePaymentMechanism
    {
        Change = 1,
        NU = 0,
        CH = 4,
        CC = 2,
        CO = 5,
        CS = 6,
        DE = 7,
        LC = 9,
        TB = 11
    }
    /// <summary>
    /// These are bit flags, so a selection can combine several tables, e.g. Client | Item = 5. Any
    /// new member needs the next unused power of two.
    /// </summary>
    [Flags]
    public enum ImportTables
    {
        None = 0,
        Client = 1,
        Supplier = 2,
        Item = 4,
        Family = 8,
        User = 16,
        ExtraAddress = 32,
        ConvenantAgreement = 64,
        Warehouses = 128,
        OtherEntities = 256,
        Banks = 512,
        PaymentMode = 1024
    }

    [Flags]
    public enum ImportDocuments
    {
        None = 0,
        Sales = 1,
        Purchases = 2,
        Stocks = 4
    }

    [Flags]
    public enum ImportMovements
    {
        None = 0,
        CustomerBalance = 1,
        SupplierBalance = 2,
        ItemStock = 4
    }

    /// <summary>Every table the converter imports (the slide's "all" box).</summary>
    public static class AllImportTables
    {
        public const ImportTables Value = ImportTables.Client | ImportTables.Supplier | ImportTables.Item | ImportTables.Family | ImportTables.User |
            ImportTables.ExtraAddress | ImportTables.ConvenantAgreement | ImportTables.Warehouses | ImportTables.OtherEntities | ImportTables.Banks | ImportTables.PaymentMode;
    }

    /// <summary>Every movement the converter imports (the slide's "all" box).</summary>
    public static class AllImportMovements
    {
        public const ImportMovements Value = ImportMovements.CustomerBalance | ImportMovements.SupplierBalance | ImportMovements.ItemStock;
    }

    /// <summary>Every kind of document the converter imports (the slide's "all" box).</summary>
    public static class AllImportDocuments
    {
        public const ImportDocuments Value = ImportDocuments.Sales | ImportDocuments.Purchases | ImportDocuments.Stocks;
    }
}
