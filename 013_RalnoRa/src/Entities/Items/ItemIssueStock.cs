/*
 * Row model for the stock of one item issue in one warehouse, shown in lists and grids. Attributes
 * from RalnoRa.Utils control the display: localized captions by numeric id, column order, width,
 * cell templates and whether the property appears in lists. ItemDescription is the only computed
 * member; it looks the item up in GlobalVars.GlobalDictionaryItems on every read, so it follows
 * changes to that dictionary. The other members are plain stored values.
 */
using System;
using System.ComponentModel;
using RalnoRa.Utils;

namespace RalnoRa.Entities.Items
{
    public class ItemIssueStock
    {
        /// <summary>
        /// BrowsableAttribute(false) hides the issue key from grids and designers that honor it,
        /// while it still identifies the row in code.
        /// </summary>
        [Browsable(false)]
        public Guid IssueGuid { get; set; }

        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        [EntityType(typeof(ItemBE), "ItemIssue.ItemKeyId", true)]
        [DisplayNameLocalized(39596)]
        [EntityLinkCellTemplate(typeof(ItemBE))]
        [ColumnVisibleIndex(1)]
        public string ItemKeyId { get; set; }

        /// <summary>
        /// Has no BrowsableFlags; its visible index of 2 places it right after the item key column.
        /// </summary>
        [DisplayNameLocalized(70)]
        [ColumnWidth(200)]
        [ColumnVisibleIndex(2)]
        public string ItemDescription
        {
            // Runs a lookup on every get, so a large list triggers one dictionary lookup per row
            // render. An item key missing from the dictionary yields "" rather than null, which
            // keeps the cell blank.
            get
            {
                if (GlobalVars.GlobalDictionaryItems.TryGetValue(ItemKeyId, out ItemBE item))
                {
                    return item.Description;
                }

                return "";
            }
        }

        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        [DisplayNameLocalized(46606)]
        [ColumnVisibleIndex(3)]
        public string IssueId { get; set; }

        /// <summary>
        /// The numeric id is excluded from list columns; WarehouseDescription supplies the text
        /// shown instead.
        /// </summary>
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public int WarehouseId { get; set; }

        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        [DisplayNameLocalized(39602)]
        [ColumnVisibleIndex(4)]
        [ColumnWidth(200)]
        public string WarehouseDescription { get; set; }

        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        [QuantityCellTemplate(EDocumentType.Stock)]
        [DisplayNameLocalized(39603)]
        [ColumnVisibleIndex(5)]
        public decimal AvailableQuantity { get; set; }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        [QuantityCellTemplate(EDocumentType.Stock)]
        [ColumnWidth(200)]
        [DisplayNameLocalized(32119)]
        [ColumnVisibleIndex(6)]
        public decimal CustomerConsignmentQuantity { get; set; }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        [QuantityCellTemplate(EDocumentType.Stock)]
        [ColumnWidth(200)]
        [DisplayNameLocalized(32121)]
        [ColumnVisibleIndex(7)]
        public decimal SupplierConsignmentQuantity { get; set; }

        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        [DateCellTemplate(false, false)]
        [ColumnWidth(150)]
        [DisplayNameLocalized(46607)]
        [ColumnVisibleIndex(8)]
        public int ReturnWeek { get; set; }

        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        [DateCellTemplate(false, false)]
        [ColumnWidth(150)]
        [DisplayNameLocalized(46608)]
        [ColumnVisibleIndex(9)]
        public int ReturnYear { get; set; }

        /// <summary>
        /// Carries no BrowsableFlags, like ItemDescription, and is placed last at visible index 10.
        /// </summary>
        [DisplayNameLocalized(931)]
        [ColumnWidth(150)]
        [AmountCellTemplate(true)]
        [ColumnVisibleIndex(10)]
        public decimal RetailPrice { get; set; }
    }
}
