/*
 * Plain data containers with no behaviour beyond one computed property. ClosureSlip carries a
 * title, a date, a closure type, decimal and count totals, and lists of row objects. The row
 * classes hold the per-terminal, per-payment, per-user, per-item, per-document and manual ledger
 * figures that those lists contain. Several row types reuse others by inheritance: ItemSales and
 * ItemCanceled build on ItemGroupSales, and CheckingAccountDocument and DocumentCanceled build on
 * ClosureDocument. Nothing here fills, validates or sums the values, so whoever builds an instance
 * must set every property.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Utils;

namespace RalnoRa
{
    /// <summary>
    /// None of the list properties is initialised here, so each starts out null. Code that reads a
    /// slip must check for null, or the producer must assign each list, even an empty one.
    /// </summary>
    public class ClosureSlip
    {
        public string Title { get; set; }
        public DateTime ClosureDate { get; set; }
        public Utils.TipoFecho ClosureType { get; set; }
        public decimal TotalWithoutServices { get; set; }
        public decimal TotalSales { get; set; }
        public int TotalPersons { get; set; }
        public decimal TotalServices { get; set; }
        public decimal TotalDeliveryTaxes { get; set; }
        public decimal TotalDeliverySales { get; set; }
        public decimal TotalCahier { get; set; }
        public decimal TotalAccountLedger { get; set; }
        /// <summary>
        /// The Payments row type is shared by PaymentResumeByTerminal, PaymentResume and
        /// SalesResumeByTerminal, so a change to Payments affects all three lists.
        /// </summary>
        public List<Payments> PaymentResumeByTerminal { get; set; }
        public List<Payments> PaymentResume { get; set; }
        public List<Payments> SalesResumeByTerminal { get; set; }
        public List<UserSales> SalesUserResume { get; set; }
        /// <summary>
        /// TaxResume is the only list whose row type comes from the Entities namespace rather than
        /// from this file.
        /// </summary>
        public List<Entities.TaxValue> TaxResume { get; set; }
        public List<ItemGroupSales> ItemGroupSalesResume { get; set; }
        public List<ItemSales> ItemSalesResume { get; set; }
        public List<DocumentCountersSales> DocumentCountersSalesResume { get; set; }
        public List<ClosureDocument> DocumentTotalSalesBySeriesResume { get; set; }
        public List<DocumentCanceled> DocumentCanceledResume { get; set; }
        public List<ItemsDiscounts> ItemsDiscountByUser { get; set; }
        public List<ItemCanceled> ItemsCanceled { get; set; }
        public List<CheckingAccountDocument> CheckingAccountDebit { get; set; }
        public List<CheckingAccountDocument> CheckingAccountCredit { get; set; }
        /// <summary>
        /// ItemOffers reuses ItemSales and SalesUserCreation reuses UserSales, so these lists carry
        /// the same fields as ItemSalesResume and SalesUserResume.
        /// </summary>
        public List<ItemSales> ItemOffers { get; set; }
        public List<UserSales> SalesUserCreation { get; set; }
        public List<ManualAccountLedger> ManualAccountLedger { get; set; }
    }

    public class Payments
    {
        public int TerminalId { get; set; }
        public string TerminalDesription { get; set; }
        public int PaymentTypeId { get; set; }
        public string PaymentDescription { get; set; }
        public int CurrencyId { get; set; }
        public decimal CurrencyRate { get; set; }
        public string CurrencyDescription { get; set; }
        public decimal SubTotal { get; set; }
        public decimal Total { get; set; }
    }
    public class UserSales
    {
        public int UserId { get; set; }
        public string UserName { get; set; }
        public decimal TotalServiceTax { get; set; }
        public decimal SubTotal { get; set; }
        public decimal Total { get; set; }
    }
    public class ItemGroupSales
    {
        public int GroupId { get; set; }
        public string GroupDescription { get; set; }
        public decimal Quantity { get; set; }
        public decimal Total { get; set; }
    }
    /// <summary>
    /// Inherits GroupId, GroupDescription, Quantity and Total, so every item row also carries the
    /// group fields alongside its own item identity.
    /// </summary>
    public class ItemSales : ItemGroupSales
    {
        public string ItemKeyId { get; set; }
        public int ItemType { get; set; }
        public string ItemDescription { get; set; }
       
    }
    /// <summary>
    /// Extends ItemSales, and through it ItemGroupSales, with user fields and a cancellation date.
    /// </summary>
    public class ItemCanceled : ItemSales
    {
        public int UserId { get; set; }
        public string UserName { get; set; }
        public DateTime CanceledDate { get; set; }

    }
    public class DocumentCountersSales
    {
        public string DocumentTypeKeyId { get; set; }
        public string SeriesDescription { get; set; }
        public string DocumentTypeDescription { get; set; }
        public int MinNumber { get; set; }
        public int MaxNumber { get; set; }
    }
    public class ClosureDocument
    {
        public string DocumentTypeKeyId { get; set; }
        public string SeriesDescription { get; set; }
        public int SeriesId { get; set; }
        public string DocumentTypeDescription { get; set; }
        public decimal Total { get; set; }
    }
    /// <summary>
    /// Extends ClosureDocument with customer, date, currency and numbering fields, while Total and
    /// the series fields stay in the base class.
    /// </summary>
    public class CheckingAccountDocument : ClosureDocument
    {
        public string CustomerKeyId { get; set; }
        public string CustomerName { get; set; }
        public DateTime RegisterDate { get; set; }
        public DateTime ExpirationDate { get; set; }
        public int InternalNumber { get; set; }
        public string Type { get; set; }
        public int CurrencyId { get; set; }
        public decimal CurrencyRate { get; set; }
        public int Number { get; set; }
    }
    /// <summary>
    /// Number is declared here rather than on ClosureDocument, so the base type has no number;
    /// CheckingAccountDocument declares its own separate Number.
    /// </summary>
    public class DocumentCanceled : ClosureDocument
    {
        /// <summary>
        /// Computed on every read from the other properties and never stored. For example,
        /// DocumentTypeKeyId "FT", SeriesId 3 and Number 15 give "FT 3/15". A null
        /// DocumentTypeKeyId concatenates as empty, giving " 3/15".
        /// </summary>
        public string DocumentIdentifier { get { return DocumentTypeKeyId + " " + SeriesId + "/" + Number; } }
        public int Number { get; set; }
        public DateTime CloseDate { get; set; }
        public int UserId { get; set; }
        public string UserName { get; set; }
    }
    public class ItemsDiscounts
    {
        public int UserId { get; set; }
        public string UserName { get; set; }
        public string ItemKeyId { get; set; }
        public string ItemDescription { get; set; }
        public decimal OriginalTotal { get; set; }
        public decimal DiscountAmount { get; set; }
        public decimal Total { get; set; }
    }
    public class ManualAccountLedger 
    {
        public DateTime PaymentDate { get; set; }
        public string Comments { get; set; }
        public string BalanceType { get; set; }
        public decimal Total { get; set; }
    }

}
