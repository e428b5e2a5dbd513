/*
 * A tax exemption entry named by its Description, shown in lists and quick searches; Editable
 * starts true and is hidden from property grids.
 */
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    [GenericCrudProperty("Description")]
    [ClassTranslation(45849)]
    public class TaxExemption
    {
        [DisplayNameLocalized(45850)]
        [BrowsableFlags(BrowsableFlagTypes.InLists| BrowsableFlagTypes.InQuicksearches)]
        public string Description { get; set; }

        [System.ComponentModel.Browsable(false)]
        public bool Editable { get; set; } = true;
    }
}
