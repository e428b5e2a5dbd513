/*
 * Holds one imported spreadsheet row describing a document line. It is tied to SalesDocumentDetail
 * through ExtendableObjectEquivalent and inherits ItemAttributesHolder. The attributes decide
 * where each property appears (lists, quick searches, edit views), its localized display-name id,
 * its column width and its SwiftImportField flag. Numeric and date values are nullable, so an
 * empty cell stays distinct from zero.
 */
using System;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    [ExtendableObjectEquivalent(typeof(SalesDocumentDetail))]
    public class DocumentExcelImportItem : ItemAttributesHolder
    {
        /// <summary>
        /// Listed only in lists and flagged false for SwiftImportField. Nothing in this class
        /// groups rows by it.
        /// </summary>
        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        [DisplayNameLocalized(31325)]
        [SwiftImportField(false)]
        public string GroupKeyId { get; set; }

        /// <summary>
        /// EntityKeyId and KeyId are the only properties marked SwiftImportField(true). Both also
        /// appear in quick searches with a width of 150.
        /// </summary>
        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InQuicksearches)]
        [DisplayNameLocalized(35016)]
        [ColumnWidth(150)]
        [SwiftImportField(true)]
        public string EntityKeyId { get; set; }

        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InQuicksearches)]
        [DisplayNameLocalized(31311)]
        [ColumnWidth(150)]
        [SwiftImportField(true)]
        public string KeyId { get; set; }

        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InQuicksearches)]
        [DisplayNameLocalized(31314)]
        [ColumnWidth(230)]
        [SwiftImportField(false)]
        public string Description { get; set; }

        /// <summary>
        /// The only property shown in edit views rather than lists, rendered with the quantity cell
        /// template.
        /// </summary>
        [BrowsableFlags(BrowsableFlagTypes.InEditViews)]
        [QuantityCellTemplate]
        [SwiftImportField(false)]
        [DisplayNameLocalized(39616)]
        public decimal? Quantity { get; set; }

        /// <summary>
        /// Rendered with the amount cell template, and null when the row gives no price.
        /// </summary>
        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        [AmountCellTemplate(true)]
        [DisplayNameLocalized(32516)]
        [SwiftImportField(false)]
        public decimal? UnitPrice { get; set; }

        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        [DisplayNameLocalized(32171)]
        [SwiftImportField(false)]
        public decimal? Discount1 { get; set; }

        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        [DisplayNameLocalized(32172)]
        [SwiftImportField(false)]
        public decimal? Discount2 { get; set; }

        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        [DisplayNameLocalized(32173)]
        [SwiftImportField(false)]
        public decimal? Discount3 { get; set; }

        /// <summary>
        /// Nullable, so a row without a warehouse yields null rather than 0.
        /// </summary>
        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        [DisplayNameLocalized(31984)]
        [SwiftImportField(false)]
        public int? Warehouse { get; set; }

        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        [DisplayNameLocalized(39615)]
        [SwiftImportField(false)]
        public string Batch { get; set; }

        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        [DisplayNameLocalized(45673)]
        [SwiftImportField(false)]
        public DateTime? BatchExpirationDate { get; set; }


        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        [DisplayNameLocalized(39674)]
        [SwiftImportField(false)]
        public string SerialNumber { get; set; }

        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        [DisplayNameLocalized(32071)]
        [SwiftImportField(false)]
        public string ExtraDocReference { get; set; }


        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        [DisplayNameLocalized(46091)]
        [SwiftImportField(false)]
        public int? AddressId { get; set; }

        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        [DisplayNameLocalized(46092)]
        [SwiftImportField(false)]
        public int? UnloadAddressId { get; set; }

        /// <summary>
        /// The only property with no SwiftImportField attribute.
        /// </summary>
        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        [DisplayNameLocalized(32059)]
        public string Observations { get; set; }
    }
}
