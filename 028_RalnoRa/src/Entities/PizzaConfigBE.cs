/*
 * Configures how an item is sold as a pizza: item counts, free-item and free-ingredient counts, a
 * minimum price, selling rules, tablet settings and a list of PizzaConfigItemBE entries. Change
 * tracking hashes the stored fields at construction and again in HasChanges. ChangeDescription is
 * not part of that hash.
 */
using System.Collections.Generic;

namespace RalnoRa.Entities
{
    public class PizzaConfigBE
    {
        #region Fields
        /// <summary>
        /// Baseline from ComputeStateHash over the default values. No method resets it, so filling
        /// the object after construction reports changes.
        /// </summary>
        private int _initialHashCode;

        private int _id;
        private string _itemKeyId;
        private int _numberItems;
        private decimal _minimumPrice;
        private int _maximumItems;
        private int _sellingRules;
        private bool _payBorder;
        private int _numberFreeItems;
        private bool _free;
        private bool _isTablet;
        private string _tabletTerminals;
        private bool _closeAfterFlavor;
        private int _numberFreeIngredients;
        private int _groupIdForObservations;
        private int _pvpForObservations;

        private List<PizzaConfigItemBE> _listConfigItems;
        #endregion

        #region Constructors

        public PizzaConfigBE()
        {
            _initialHashCode = ComputeStateHash();
        }

        #endregion

        #region Public properties

        public int Id { get { return _id; } set { _id = value; } }
        public string ItemKeyId { get { return _itemKeyId; } set { _itemKeyId = value; } }
        public int NumberItems { get { return _numberItems; } set { _numberItems = value; } }
        public decimal MinimumPrice { get { return _minimumPrice; } set { _minimumPrice = value; } }
        public int MaximumItems { get { return _maximumItems; } set { _maximumItems = value; } }
        public int SellingRules { get { return _sellingRules; } set { _sellingRules = value; } }
        public bool PayBorder { get { return _payBorder; } set { _payBorder = value; } }
        public int NumberFreeItems { get { return _numberFreeItems; } set { _numberFreeItems = value; } }
        public bool Free { get { return _free; } set { _free = value; } }
        public bool IsTablet { get { return _isTablet; } set { _isTablet = value; } }
        public string TabletTerminals { get { return _tabletTerminals; } set { _tabletTerminals = value; } }
        public bool CloseAfterFlavor { get { return _closeAfterFlavor; } set { _closeAfterFlavor = value; } }
        public int NumberFreeIngredients { get { return _numberFreeIngredients; } set { _numberFreeIngredients = value; } }
        public int GroupIdForObservations { get { return _groupIdForObservations; } set { _groupIdForObservations = value; } }
        public int PvpForObservations { get { return _pvpForObservations; } set { _pvpForObservations = value; } }

        /// <summary>
        /// The line's description is made from the chosen flavours (a pizza's); off for items sold
        /// in fractions that keep their own description. Not stored: true for every stored pizza.
        /// </summary>
        public bool ChangeDescription { get; set; } = true;

        /// <summary>
        /// Null until assigned, because the constructor creates no list.
        /// </summary>
        public List<PizzaConfigItemBE> ListConfigItems { get { return _listConfigItems; } set { _listConfigItems = value; } }
        #endregion

        #region Clone Method

        /// <summary>
        /// Shallow copy: the clone and the original share ListConfigItems, so editing items through
        /// one is visible through the other, and the baseline hash is copied too.
        /// </summary>
        public PizzaConfigBE Clone()
        {
            return (PizzaConfigBE)this.MemberwiseClone();
        }

        #endregion

        #region HasChanges Method

        public bool HasChanges()
        {
            // Compares hashes, not fields, so a changed state that hashes to the baseline value
            // reads as unchanged.
            if (_initialHashCode != this.ComputeStateHash())
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Folds every stored field with 17 and 31: ints are added directly, bools add 1 or 0, null
        /// strings and a null list add 0, and unchecked lets overflow wrap. ChangeDescription is
        /// left out, so toggling it never makes HasChanges true.
        /// </summary>
        private int ComputeStateHash()
        {
            unchecked
            {
                int hash = 17;
                hash = hash * 31 + _id;
                hash = hash * 31 + (_itemKeyId == null ? 0 : _itemKeyId.GetHashCode());
                hash = hash * 31 + _numberItems;
                hash = hash * 31 + _minimumPrice.GetHashCode();
                hash = hash * 31 + _maximumItems;
                hash = hash * 31 + _sellingRules;
                hash = hash * 31 + _payBorder.GetHashCode();
                hash = hash * 31 + _numberFreeItems;
                hash = hash * 31 + _free.GetHashCode();
                hash = hash * 31 + _isTablet.GetHashCode();
                hash = hash * 31 + (_tabletTerminals == null ? 0 : _tabletTerminals.GetHashCode());
                hash = hash * 31 + _closeAfterFlavor.GetHashCode();
                hash = hash * 31 + _numberFreeIngredients;
                hash = hash * 31 + _groupIdForObservations;
                hash = hash * 31 + _pvpForObservations;
                // The list hashes by reference: adding, removing or editing items in the same list
                // keeps the hash, and only assigning another list, or null, changes it.
                hash = hash * 31 + (_listConfigItems == null ? 0 : _listConfigItems.GetHashCode());
                return hash;
            }
        }

        #endregion
    }
}
