/*
 * Represents one row of a menu composition: either the menu's header row or an item offered at a
 * given level and position, with a price, an image, a display order and optional complements. Each
 * constructor ends by hashing every field into a baseline, and HasChanges recomputes that hash to
 * tell whether any field has moved since. IsMenuHeader tells the two kinds of row apart by
 * comparing MenuId with ItemId.
 */
using System.Collections.Generic;

namespace RalnoRa.Entities
{
    /// <summary>
    /// Menu Composition BE
    /// </summary>
    public partial class MenuCompositionBE
    {
        #region Fields

        /// <summary>
        /// Baseline from ComputeStateHash, taken as the last step of each constructor. No method
        /// resets it, so an object filled by setters after construction reports changes.
        /// </summary>
        private int _initialHashCode;

        private string _menuId;                     // Id of the Menu Header
        private string _menuImage;                  // Image representing the menu on the PosStation
        private int _menuQuantity;                  // Quantity needed as input for generating header
        private string _lineHeader;                 // Header of this line
        private int _lineLevel;                     // Level of options on the line
        private int _linePosition;                  // Number of this line
        private string _itemId;                     // ID of the item
        private string _itemDescription;            // Description of the item
        private decimal _itemPrice;                 // Price of the item
        private bool _itemRequired;                 // Required or not
        private string _itemImage;                  // Image to represent the item
        private int _itemOrder;                     // The index that this item should appear
        private int _lineItems;                     // Number of items in the line
        private bool _isFamiN;
        private bool _isFamiNZeroPrice;
        private decimal _realItemPrice;
        private List<ItemBE> _complementsList;
        #endregion

        #region Constructors

        /// <summary>
        /// Records the change-tracking baseline, as the other two constructors do.
        /// </summary>
        public MenuCompositionBE()
        {
            _initialHashCode = ComputeStateHash();
        }

        /// <summary>
        /// Builds a row with only its keys and position set. The change-tracking baseline is
        /// taken after them.
        /// </summary>
        public MenuCompositionBE(string menuId, string itemId, int lineLevel, int linePosition, bool isFamiNZeroPrice)
        {
            _menuId = menuId;
            _itemId = itemId;
            _lineLevel = lineLevel;
            _linePosition = linePosition;
            _isFamiNZeroPrice = isFamiNZeroPrice;
            _initialHashCode = ComputeStateHash();
        }

        /// <summary>
        /// Same as the five-argument form, with IsFamiNZeroPrice left false.
        /// </summary>
        public MenuCompositionBE(string menuId, string itemId, int lineLevel, int linePosition)
        {
            _menuId = menuId;
            _itemId = itemId;
            _lineLevel = lineLevel;
            _linePosition = linePosition;
            _initialHashCode = ComputeStateHash();
        }

        #endregion

        #region Public Properties

        public string MenuId
        {
            get { return _menuId; }
            set { _menuId = value; }
        }

        public string MenuImage
        {
            get { return _menuImage; }
            set { _menuImage = value; }
        }

        public int MenuQuantity
        {
            get { return _menuQuantity; }
            set { _menuQuantity = value; }
        }

        public string LineHeader
        {
            get { return _lineHeader; }
            set { _lineHeader = value; }
        }

        public int LineLevel
        {
            get { return _lineLevel; }
            set { _lineLevel = value; }
        }

        public int LinePosition
        {
            get { return _linePosition; }
            set { _linePosition = value; }
        }

        public string ItemId
        {
            get { return _itemId; }
            set { _itemId = value; }
        }

        public string ItemDescription
        {
            get { return _itemDescription; }
            set { _itemDescription = value; }
        }

        public decimal ItemPrice
        {
            get { return _itemPrice; }
            set { _itemPrice = value; }
        }

        public bool ItemRequired
        {
            get { return _itemRequired; }
            set { _itemRequired = value; }
        }

        public string ItemImage
        {
            get { return _itemImage; }
            set { _itemImage = value; }
        }

        public int ItemOrder
        {
            get { return _itemOrder; }
            set { _itemOrder = value; }
        }

        public int LineItems
        {
            get { return _lineItems; }
            set { _lineItems = value; }
        }

        public bool IsFamiN
        {
            get { return _isFamiN; }
            set { _isFamiN = value; }
        }

        public bool IsFamiNZeroPrice
        {
            get { return _isFamiNZeroPrice; }
            set { _isFamiNZeroPrice = value; }
        }

        public decimal RealItemPrice
        {
            get { return _realItemPrice; }
            set { _realItemPrice = value; }
        }

        /// <summary>
        /// Verifies if is the Header Line of the Composition
        /// </summary>
        public bool IsMenuHeader
        {
            get
            {
                // A row is the header only when MenuId is non-empty and equal to ItemId: MenuId
                // "M1" with ItemId "M1" gives true, "M1" with "I7" gives false, and an empty or
                // null MenuId gives false even when ItemId is equally empty.
                if (!string.IsNullOrEmpty(MenuId) && MenuId == ItemId)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public List<ItemBE> ComplementsList
        {
            get { return _complementsList; }
            set { _complementsList = value; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Shallow copy: the clone shares ComplementsList with the original and keeps the
        /// original's baseline hash, so its HasChanges compares against the state the original was
        /// built with.
        /// </summary>
        public MenuCompositionBE Clone()
        {
            return (MenuCompositionBE)this.MemberwiseClone();
        }

        /// <summary>
        /// Compares hashes, not fields, so a new state whose hash happens to equal the baseline
        /// value reads as unchanged.
        /// </summary>
        public bool HasChanges()
        {
            if (_initialHashCode != this.ComputeStateHash())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Starts at 17 and, for each field in turn, multiplies by 31 and adds that field's hash,
        /// so the order of the terms matters; unchecked lets the arithmetic wrap instead of
        /// throwing on overflow. Null strings add 0. Equal decimals with different scale, such as
        /// 1.0 and 1.00, hash alike, so a change of scale alone is not seen.
        /// </summary>
        private int ComputeStateHash()
        {
            unchecked
            {
                int hash = 17;
                hash = hash * 31 + (_menuId == null ? 0 : _menuId.GetHashCode());
                hash = hash * 31 + (_menuImage == null ? 0 : _menuImage.GetHashCode());
                // Ints hash to their own value and bools to 1 or 0, so these terms add the raw
                // values.
                hash = hash * 31 + _menuQuantity.GetHashCode();
                hash = hash * 31 + (_lineHeader == null ? 0 : _lineHeader.GetHashCode());
                hash = hash * 31 + _lineLevel.GetHashCode();
                hash = hash * 31 + _linePosition.GetHashCode();
                hash = hash * 31 + (_itemId == null ? 0 : _itemId.GetHashCode());
                hash = hash * 31 + (_itemDescription == null ? 0 : _itemDescription.GetHashCode());
                hash = hash * 31 + _itemPrice.GetHashCode();
                hash = hash * 31 + _itemRequired.GetHashCode();
                hash = hash * 31 + (_itemImage == null ? 0 : _itemImage.GetHashCode());
                hash = hash * 31 + _itemOrder.GetHashCode();
                hash = hash * 31 + _lineItems.GetHashCode();
                hash = hash * 31 + _isFamiN.GetHashCode();
                hash = hash * 31 + _isFamiNZeroPrice.GetHashCode();
                hash = hash * 31 + _realItemPrice.GetHashCode();
                // List<T> hashes by reference, so adding, removing or changing complements in the
                // same list leaves the hash unchanged; only assigning a different list, or null,
                // registers.
                hash = hash * 31 + (_complementsList == null ? 0 : _complementsList.GetHashCode());
                return hash;
            }
        }

        #endregion
    }
}
