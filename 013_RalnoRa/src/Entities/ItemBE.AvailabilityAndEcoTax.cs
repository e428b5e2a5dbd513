using System;
using System.Collections.Generic;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    /// <summary>
    /// Eco-tax behaviour, online and digital-menu visibility, availability, cost protection and
    /// the reserved item keys.
    /// </summary>
    public partial class ItemBE
    {
        /// <summary>
        /// Item types (ItemType) by the names the item screen and the self-service orders use; the
        /// numbers are those of RalnoRa.Utils.ItemType.
        /// </summary>
        public static class ItemTypes
        {
            public const int NormalProduction = (int)Utils.ItemType.Normal;
            public const int NormalPurchaseProduction = (int)Utils.ItemType.Normal;
            public const int Service = (int)Utils.ItemType.Service;
            public const int SupplierService = (int)Utils.ItemType.Service;
            public const int Family = (int)Utils.ItemType.Family;
        }

        public static class ItemTypeEnum
        {
            public const int Modi = (int)Utils.ItemType.Complement;
            public const int Observation = (int)Utils.ItemType.Observation;
        }

        /// <summary>
        /// The kind of item a fee is charged as: a service, neither stock nor a menu.
        /// </summary>
        public static class ItemClass
        {
            public const int OTHERS = (int)Utils.ItemType.Service;
        }

        /// <summary>
        /// Item keys the program keeps for its own lines (advances, value reductions, corrections,
        /// top-ups, ...); users cannot create items with them.
        /// </summary>
        public static class Reserved
        {
            public static readonly IReadOnlyCollection<string> ReservedItems = new HashSet<string>
            {
                "9000", "9001", "9002", "9003", "9004", "9005", "9006", "9007", "9008", "9009",
                "9010", "9011", "9012", "9013", "9014", "9015", "9016", "9017", "9018"
            };
        }

        /// <summary>
        /// The row identifier that other systems (online menus, cloud sync) know the item by.
        /// </summary>
        [DBField("SyncGuid")]
        public Guid Guid { get; set; }

        /// <summary>
        /// Eco tax that is only shown on the document (the fuel-tax description), not charged.
        /// </summary>
        public bool InformativeTax { get; set; }

        /// <summary>
        /// Eco tax whose VAT cannot be deducted; it is charged as a value added to the document.
        /// </summary>
        public bool IgnoreTaxDeduction { get; set; }

        /// <summary>
        /// Online shop visibility: 0 follows the item's family, 1 shows the item, other values
        /// hide it.
        /// </summary>
        public int AvailableOnline { get; set; }

        /// <summary>
        /// Digital menu visibility: 0 follows the item's family, 1 shows the item, other values
        /// hide it.
        /// </summary>
        public int OnDigitalMenu { get; set; }

        /// <summary>
        /// Dine-in (1), take-away (2) and online shop (4) availability as a bit mask.
        /// </summary>
        public int RestrictedAvailability { get; set; }

        public bool IsFavorite { get; set; }

        /// <summary>
        /// The supplier's own code for the item.
        /// </summary>
        public string SupplierItemId { get; set; }

        /// <summary>
        /// Sales may not go below the purchase net price.
        /// </summary>
        public bool BlockSalesBelowCostPrice { get; set; }

        /// <summary>
        /// The item cannot be sold before this moment. A past date (or none) leaves it available;
        /// DateTime.MaxValue marks it unavailable until further notice.
        /// </summary>
        public DateTime UnavailableUntil { get; set; }

        /// <summary>
        /// An eco-tax item that is only informative.
        /// </summary>
        public bool IsInformativeEcoTax()
        {
            return ItemType == (int)Utils.ItemType.EcoTax && InformativeTax;
        }

        /// <summary>
        /// An eco-tax item whose VAT cannot be deducted.
        /// </summary>
        public bool IsUndeductableEcoTax()
        {
            return ItemType == (int)Utils.ItemType.EcoTax && IgnoreTaxDeduction;
        }

        /// <summary>
        /// Composite whose components are fixed.
        /// </summary>
        public bool HasClosedComposition()
        {
            return ClosedComposite;
        }

        /// <summary>
        /// Unavailable until a known date that is still to come.
        /// </summary>
        public bool IsTemporaryUnavailable()
        {
            return UnavailableUntil > DateTime.Now && UnavailableUntil.Date < DateTime.MaxValue.Date;
        }

        /// <summary>
        /// Unavailability stops sales only; purchases and stock documents still take the item.
        /// </summary>
        public bool IsUnavailableTo(EDocumentType documentType)
        {
            return documentType == EDocumentType.Sales && UnavailableUntil > DateTime.Now;
        }

        /// <summary>
        /// Makes the item unavailable until further notice (UnavailableUntil at DateTime.MaxValue),
        /// or lifts that (a temporary unavailability is kept). The document type is the one the
        /// screen names; unavailability applies to every sale.
        /// </summary>
        public void SetUnavailabilityTo(EDocumentType documentType, bool unavailable)
        {
            if (unavailable)
            {
                UnavailableUntil = DateTime.MaxValue;
            }
            else if (UnavailableUntil.Date == DateTime.MaxValue.Date)
            {
                UnavailableUntil = DateTime.MinValue;
            }
        }

        /// <summary>
        /// Lifts a temporary unavailability when false (the caller sets the new end when true).
        /// </summary>
        public void SetTemporarySaleUnavailability(bool temporary)
        {
            if (!temporary && IsTemporaryUnavailable())
            {
                UnavailableUntil = DateTime.MinValue;
            }
        }

        /// <summary>
        /// A new item with its own identifier, ready to be filled from a model.
        /// </summary>
        public static ItemBE NewItem()
        {
            return new ItemBE { Guid = Guid.NewGuid() };
        }

        /// <summary>Brazil: the FCP (poverty fund) rate of the item's ICMS.</summary>
        public decimal FcpTax { get; set; }
    }
}
