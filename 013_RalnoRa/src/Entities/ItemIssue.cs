/*
 * Holds one issue record of an item: its key, issue id, return week and year, retail price and
 * quantity, plus a hidden warehouse id, generated Guid and new-record flag. The attributes choose
 * which properties show in lists and quick searches and give their localized captions.
 */
using RalnoRa.Utils;

namespace RalnoRa.Entities {
    /// <summary>
    /// Guid, not ItemKeyId or IssueId, is declared as the unique key, so several records may share
    /// an item and issue.
    /// </summary>
    [UniqueKeyId(new string[] {
                "Guid"})]
    [ClassTranslation("Edições")]
    public class ItemIssue {
        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InQuicksearches)]
        [DisplayNameLocalized(37403)]
        public string ItemKeyId { get; set; }
        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InQuicksearches)]
        [DisplayNameLocalized(46606)]
        public string IssueId { get; set; }
        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InQuicksearches)]
        [DisplayNameLocalized(46607)]
        public int ReturnWeek { get; set; }
        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InQuicksearches)]
        [DisplayNameLocalized(46608)]
        public int ReturnYear { get; set; }
        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InQuicksearches)]
        [DisplayNameLocalized(931)]
        public decimal RetailPrice { get; set; }
        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InQuicksearches)]
        [DisplayNameLocalized(40009)]
        public decimal Quantity { get; set; }

        [System.ComponentModel.Browsable(false)]
        public int WarehouseId { get; set; }

        // Joins week and year without padding, e.g. week 7 of 2024 gives "7/2024"; it has no
        // setter.
        public string ReturnWeekHolder {
            get {
                return $"{ReturnWeek}/{ReturnYear}";
            }
        }

        [System.ComponentModel.Browsable(false)]
        public System.Guid Guid { get; set; } = System.Guid.NewGuid();

        [System.ComponentModel.Browsable(false)]
        public bool IsNew { get; set; } = true;
    }
}
