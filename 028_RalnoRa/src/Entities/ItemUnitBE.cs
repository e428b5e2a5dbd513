/*
 * Describes a unit of measure: an id, a description, a short name, a formula flag, decimal places
 * and an owned ItemMeasures object. Formula has no field of its own and only forwards to Measures,
 * so it reads null and ignores writes while Measures is null. Clone copies Measures too, so a
 * copied unit's formula can change without touching the source.
 */
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    [ClassTranslation(36675, 32180)]
    [UniqueKeyId(new string[] { "Id" })]
    public class ItemUnitBE
    {
        private int _initialHashCode;

        private int _id;
        private string _description;
        private string _shortName;
        private bool _useFormula;
        private ItemMeasures _measures;

        public ItemUnitBE()
        {
            // Baseline for HasChanges, taken before _measures is created.
            _initialHashCode = this.GetHashCode();
            // Every new unit starts with its own ItemMeasures. The Measures setter can still
            // replace it with null, or with an object another unit also uses.
            _measures = new ItemMeasures();
        }

        [BrowsableFlags(BrowsableFlagTypes.InListBox | BrowsableFlagTypes.InQuicksearches)]
        [ColumnWidth(45)]
        [DisplayNameLocalized(36666)]
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.InListBox | BrowsableFlagTypes.InQuicksearches)]
        [DisplayNameLocalized(36667)]
        [ColumnWidth(120)]
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.InListBox | BrowsableFlagTypes.InQuicksearches)]
        [DisplayNameLocalized(31643)]
        [ColumnWidth(45)]
        public string ShortName
        {
            get { return _shortName; }
            set { _shortName = value; }
        }

        [ColumnWidth(20)]
        [DisplayNameLocalized(37285)]
        [BrowsableFlags(BrowsableFlagTypes.InListBox | BrowsableFlagTypes.InQuicksearches)]
        public bool UseFormula
        {
            get { return _useFormula; }
            set { _useFormula = value; }

        }

        [DisplayNameLocalized(37284)]
        [ColumnWidth(300)]
        [BrowsableFlags(BrowsableFlagTypes.InListBox | BrowsableFlagTypes.InQuicksearches)]
        public string Formula
        {
            get { if (this._measures != null) { return this._measures.Formula; } else { return null; } }
            // With no Measures object, an assigned formula is dropped without error.
            set { if (this._measures != null) { this._measures.Formula = value; } }
        }

        /// <summary>
        /// The decimal places of quantities in this unit; -1 (the default) takes the document's
        /// default quantity decimals.
        /// </summary>
        public int DecimalPlaces { get; set; } = -1;

        public ItemMeasures Measures
        {
            get { return _measures; }
            set { _measures = value; }
        }

        public ItemUnitBE Clone()
        {
            ItemUnitBE o = (ItemUnitBE)this.MemberwiseClone();
            // Gives the copy a separate ItemMeasures through its Clone; this call needs Measures
            // to be non-null.
            o.Measures = this.Measures.Clone();
            return o;
        }

        public bool HasChanges()
        {
            // Compares GetHashCode now with the constructor's baseline; a clone carries its
            // source's baseline.
            if (this._initialHashCode != this.GetHashCode())
                return true;
            return false;
        }

    }
}
