/*
 * Describes an entity group: an Id, a description, default payment mode and type, price line,
 * credit alert and limit values, limit days and a discount. It is a plain property bag with no
 * logic. Attributes on the class and on each property carry numeric text ids for localized
 * captions, list visibility flags, column widths, cell templates and a string-number sort for the
 * Id. UniqueKeyId names Id as the key property.
 */
using RalnoRa.Data;
using RalnoRa.Framework;
using RalnoRa.Utils;
using MySql.Data.MySqlClient;
using Npgsql;
using NpgsqlTypes;

namespace RalnoRa.Entities
{
    [ClassTranslation(36727)]
    [UniqueKeyId("Id")]
    public class EntityGroups
    {
        /// <summary>
        /// Id and Description are the only properties flagged InAll; every other property is
        /// flagged InLists.
        /// </summary>
        [DisplayNameLocalized(36728)]
        [ColumnCustomSort(ColumnCustomSort.ColumnCustomSortMode.StringNumber)]
        [BrowsableFlags(BrowsableFlagTypes.InAll)]
        [ColumnWidth(75)]
        public int Id
        {
            set { _id = value; }
            get { return _id; }
        }
        private int _id;

        [ColumnWidth(200)]
        [DisplayNameLocalized(36729)]
        [BrowsableFlags(BrowsableFlagTypes.InAll)]
        public string Description
        {
            set { _description = value; }
            get { return _description; }
        }
        private string _description;

        /// <summary>
        /// Stored as a plain int; the cell template attribute pairs it with payment modes for
        /// display.
        /// </summary>
        [DisplayNameLocalized(36730)]
        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        [PaymentModesCellTemplate]
        public int DefaultPaymentMode
        {
            get { return _defaultPaymentMode; }
            set { _defaultPaymentMode = value; }
        }
        private int _defaultPaymentMode;

        /// <summary>
        /// Stored as a plain int like DefaultPaymentMode, with a template for payment types.
        /// </summary>
        [PaymentTypesCellTemplate]
        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        [DisplayNameLocalized(36731)]
        public int DefaultPaymentType
        {
            get { return _defaultPaymentType; }
            set { _defaultPaymentType = value; }
        }
        private int _defaultPaymentType;

        /// <summary>
        /// PriceLine holds the enum's value as an int, while LimitCreditType below is typed as its
        /// enum. Both use EnumCellTemplate with the enum type passed explicitly.
        /// </summary>
        [EnumCellTemplate(typeof(PriceLines), false, true)]
        [DisplayNameLocalized(36733)]
        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        public int PriceLine { get; set; }

        [DisplayNameLocalized(36734)]
        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        [AmountCellTemplate]
        public decimal AlertCredit { get; set; }

        [DisplayNameLocalized(36732)]
        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        [EnumCellTemplate(typeof(CreditLimitTypes), false, false)]
        public CreditLimitTypes LimitCreditType { get; set; }

        /// <summary>
        /// Both LimitCredit and AlertCredit are decimals shown through the amount template.
        /// </summary>
        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        [AmountCellTemplate]
        [DisplayNameLocalized(36735)]
        public decimal LimitCredit { get; set; }

        [DisplayNameLocalized(36736)]
        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        public int LimitDays { get; set; }
       
        /// <summary>
        /// A decimal shown through the percentage template; the scale of the stored number is not
        /// set here.
        /// </summary>
        [PercentageCellTemplate]
        [DisplayNameLocalized(36737)]
        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        public decimal Discount { get; set; }
    }
}
