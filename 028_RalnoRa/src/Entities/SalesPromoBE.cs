/*
 * Describes a sales promotion: id, description, start and end dates, shop description, the
 * terminals it applies to, and its promo items. Attributes give each property a localized caption,
 * a column width, and whether it shows in lists, forms or as a key field. The constructor sets
 * ShopDescription to "" and TerminalList to an empty array. PromoItems stays null until it is
 * assigned.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Data.Common;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    /// <summary>
    /// UniqueKeyId names Id alone, although Description also carries the KeyField flag further
    /// down.
    /// </summary>
    [ClassTranslation(30438)]
    [UniqueKeyId(new string[] { "Id" })]
    public class SalesPromoBE : ExtendableObject
    {
        private decimal _quantity = 1;
        private bool _afterQuantity = false;

        public SalesPromoBE()
        {
            ShopDescription = "";
            TerminalList = new string[0]; // same as { }
        }

        [DisplayNameLocalized(31630)]
        [BrowsableFlags(BrowsableFlagTypes.KeyField | BrowsableFlagTypes.InForms)]
        public int Id { set; get; }

        [DisplayNameLocalized(31631)]
        [ColumnWidth(180)]
        [BrowsableFlags(BrowsableFlagTypes.InForms | BrowsableFlagTypes.KeyField)]
        public string Description { set; get; }

        [DisplayNameLocalized(31632)]
        [ColumnWidth(90)]
        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        public DateTime InitialDate { set; get; }

        [DisplayNameLocalized(31633)]
        [ColumnWidth(90)]
        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        public DateTime EndDate { set; get; }

        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        [ColumnWidth(250)]
        [DisplayNameLocalized(31634)]
        public string ShopDescription { set; get; }

        [Browsable(false)]
        public string[] TerminalList { set; get; }

        [Browsable(false)]
        public List<PromoItemBE> PromoItems { get; set; }
    }
}
