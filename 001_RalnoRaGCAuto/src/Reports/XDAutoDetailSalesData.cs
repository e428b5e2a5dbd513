/*
 * Describes one row of a vehicle-related sales detail report. Each public property is a column,
 * and its attributes supply the header text, column width, cell template and link target. The
 * class holds no logic, so other code fills and reads instances as plain data. Several attributes
 * name sibling properties as strings (TypeKeyId, Guid, EntityKeyId, VehicleId, ItemKeyId,
 * CurrencyId), so those property names act as a contract inside the class.
 */
using System;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.GC.Auto.Reports
{
	public class XDAutoDetailSalesData
	{
		/// <summary>
		/// The link template names TypeKeyId and Guid as strings. Both are properties of this
		/// class, so a rename of either must be copied into this attribute.
		/// </summary>
		[EntityLinkCellTemplate("TypeKeyId", DocTypeField.Guid, "Guid")]
		[DisplayNameLocalized(35268, null)]
		public string DocShortName { get; set; }

		/// <summary>
		/// Series, TypeKeyId and Number are the only columns carrying the InDetail browsable flag.
		/// </summary>
		[ColumnWidth(50.0)]
		[BrowsableFlags(BrowsableFlagTypes.InDetail)]
		[EntityLinkCellTemplate(typeof(XConfigDocumentsSeriesBE), null)]
		[DisplayNameLocalized(35047, null)]
		public int Series { get; set; }

		[BrowsableFlags(BrowsableFlagTypes.InDetail)]
		[ColumnWidth(50.0)]
		[DisplayNameLocalized(35044, null)]
		public string TypeKeyId { get; set; }

		[BrowsableFlags(BrowsableFlagTypes.InDetail)]
		[ColumnWidth(50.0)]
		[DisplayNameLocalized(35046, null)]
		public int Number { get; set; }

		[DisplayNameLocalized(35053, null)]
		public DateTime CreateDate { get; set; }

		/// <summary>
		/// EntityType passes this property's own name as a string, so the literal must match
		/// EntityKeyId exactly.
		/// </summary>
		[ColumnCustomSort(ColumnCustomSort.ColumnCustomSortMode.Default)]
		[ColumnWidth(60.0)]
		[DisplayNameLocalized(35060, null)]
		[EntityType(typeof(Entity), "EntityKeyId", true)]
		[EntityLinkCellTemplate(typeof(Entity), null)]
		public string EntityKeyId { get; set; }

		[DisplayNameLocalized(35061, null)]
		[ColumnWidth(200.0)]
		public string EntityDescription { get; set; }

		/// <summary>
		/// The same self-naming pattern holds here, but the key is an int, while EntityKeyId and
		/// ItemKeyId are strings.
		/// </summary>
		[ColumnWidth(60.0)]
		[EntityType(typeof(XDfree01), "VehicleId", true)]
		[DisplayNameLocalized(39882, null)]
		[EntityLinkCellTemplate(typeof(XDfree01), null)]
		public int VehicleId { get; set; }

		[DisplayNameLocalized(39883, null)]
		public string Brand { get; set; }

		[ColumnWidth(200.0)]
		[DisplayNameLocalized(39884, null)]
		public string Model { get; set; }

		[DisplayNameLocalized(39885, null)]
		public string PlateNumber { get; set; }

		/// <summary>
		/// Kms and CurrentKms pass literal header text, where the other columns pass numeric
		/// localized ids.
		/// </summary>
		[DisplayNameLocalized("Kms (doc)")]
		public int Kms { get; set; }

		[DisplayNameLocalized("Kms (atuais)")]
		public int CurrentKms { get; set; }

		[ColumnWidth(80.0)]
		[EntityType(typeof(ItemBE), "ItemKeyId", true)]
		[EntityLinkCellTemplate(typeof(ItemBE), null)]
		[DisplayNameLocalized(35088, null)]
		public string ItemKeyId { get; set; }

		[DisplayNameLocalized(35089, null)]
		[ColumnWidth(200.0)]
		public string ItemDescription { get; set; }

		[QuantityCellTemplate]
		[DisplayNameLocalized(35093, null)]
		[ColumnWidth(60.0)]
		public decimal Quantity { get; set; }

		/// <summary>
		/// Each column using AmountWithCurrencyFieldCellTemplate names CurrencyId as a string, so
		/// all of them depend on that property keeping its name.
		/// </summary>
		[ColumnWidth(80.0)]
		[AmountWithCurrencyFieldCellTemplate("CurrencyId")]
		[DisplayNameLocalized(35097, null)]
		public decimal NetPrice { get; set; }

		[ColumnWidth(80.0)]
		[DisplayNameLocalized(35094, null)]
		[AmountWithCurrencyFieldCellTemplate("CurrencyId")]
		public decimal RetailPrice { get; set; }

		/// <summary>
		/// Discount is a string, while DiscountPercent1 to DiscountPercent3 are decimals, even
		/// though all four use the percentage cell template.
		/// </summary>
		[PercentageCellTemplate]
		[DisplayNameLocalized(35096, null)]
		[ColumnWidth(60.0)]
		public string Discount { get; set; }

		[ColumnWidth(60.0)]
		[PercentageCellTemplate]
		[DisplayNameLocalized(35245, null)]
		public decimal DiscountPercent1 { get; set; }

		[PercentageCellTemplate]
		[ColumnWidth(60.0)]
		[DisplayNameLocalized(35246, null)]
		public decimal DiscountPercent2 { get; set; }

		[DisplayNameLocalized(35247, null)]
		[PercentageCellTemplate]
		[ColumnWidth(60.0)]
		public decimal DiscountPercent3 { get; set; }

		/// <summary>
		/// TaxValue uses the percentage template, while TotalTaxAmount below uses the currency
		/// amount template.
		/// </summary>
		[DisplayNameLocalized(35095, null)]
		[PercentageCellTemplate]
		[ColumnWidth(80.0)]
		public decimal TaxValue { get; set; }

		[EntityLinkCellTemplate(typeof(ItemGroupBE), null)]
		[DisplayNameLocalized(35090, null)]
		[ColumnWidth(60.0)]
		public int ItemGroupId { get; set; }

		[ColumnWidth(200.0)]
		[DisplayNameLocalized(35091, null)]
		public string ItemGroupDescription { get; set; }

		[DisplayNameLocalized(35244, null)]
		[AmountWithCurrencyFieldCellTemplate("CurrencyId")]
		public decimal TotalGrossAmount { get; set; }

		[DisplayNameLocalized(35067, null)]
		[AmountWithCurrencyFieldCellTemplate("CurrencyId")]
		public decimal DiscountValue { get; set; }

		[DisplayNameLocalized(35070, null)]
		[AmountWithCurrencyFieldCellTemplate("CurrencyId")]
		public decimal TotalDiscounts { get; set; }

		[DisplayNameLocalized(35068, null)]
		[AmountWithCurrencyFieldCellTemplate("CurrencyId")]
		public decimal TotalNetAmount { get; set; }

		[AmountWithCurrencyFieldCellTemplate("CurrencyId")]
		[DisplayNameLocalized(35069, null)]
		public decimal TotalTaxAmount { get; set; }

		[AmountWithCurrencyFieldCellTemplate("CurrencyId")]
		[DisplayNameLocalized(35071, null)]
		public decimal Total { get; set; }

		[AmountWithCurrencyFieldCellTemplate("CurrencyId")]
		[DisplayNameLocalized(35098, null)]
		public decimal TotalAmount { get; set; }

		[ColumnWidth(100.0)]
		[DisplayNameLocalized(35323, null)]
		[EntityLinkCellTemplate(typeof(SalesZone), null)]
		public int SalesZoneId { get; set; }

		[ColumnWidth(250.0)]
		[DisplayNameLocalized(35324, null)]
		public string SalesZoneName { get; set; }

		[DisplayNameLocalized(35048, null)]
		[EntityLinkCellTemplate(typeof(TerminalBE), null)]
		public int Terminal { get; set; }

		[DisplayNameLocalized(35092, null)]
		public int ItemType { get; set; }

		[EntityLinkCellTemplate(typeof(UserBE), null)]
		[DisplayNameLocalized(35054, null)]
		public int CreationUserId { get; set; }

		[DisplayNameLocalized(35055, null)]
		public string CreationUserName { get; set; }

		[DisplayNameLocalized(35045, null)]
		public string TypeDescription { get; set; }

		[DisplayNameLocalized(35066, null)]
		public string EntityVat { get; set; }

		[EntityLinkCellTemplate(typeof(PaymentTypeBE), null)]
		[DisplayNameLocalized(35072, null)]
		public int PaymentTypeId { get; set; }

		[DisplayNameLocalized(35073, null)]
		public string Observations { get; set; }

		/// <summary>
		/// HoldingTaxValue through PaidAmount are decimals with only a display name: no cell
		/// template or width, unlike the currency-templated totals above.
		/// </summary>
		[DisplayNameLocalized(35080, null)]
		public decimal HoldingTaxValue { get; set; }

		[DisplayNameLocalized(35081, null)]
		public decimal TotalHoldingTaxes { get; set; }

		[DisplayNameLocalized(35082, null)]
		public decimal DueValue { get; set; }

		[DisplayNameLocalized(35083, null)]
		public decimal PaidAmount { get; set; }

		[DisplayNameLocalized(35099, null)]
		public string PaymentTypeDescription { get; set; }

		/// <summary>
		/// CurrencyId is the property that every currency-templated amount column refers to by
		/// name.
		/// </summary>
		[DisplayNameLocalized(35042, null)]
		[EntityLinkCellTemplate(typeof(DocumentCurrencyBE), null)]
		public int CurrencyId { get; set; }

		/// <summary>
		/// Guid has no display name and only the internal browsable flag, yet DocShortName's link
		/// template refers to it by name.
		/// </summary>
		[BrowsableFlags(BrowsableFlagTypes.BrowsableFlagInternal)]
		public Guid Guid { get; set; }
	}
}
