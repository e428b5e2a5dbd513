/*
 * Describes one configurable entry of a pizza configuration, tied to its parent by PizzaConfigId,
 * with an item key, descriptions, a price and an integer type. It tracks edits by hashing its
 * fields at construction and comparing that hash in HasChanges.
 */
using System;

namespace RalnoRa.Entities
{
    public class PizzaConfigItemBE
    {
        #region Fields
        private int _initialHashCode;

        private int _id;
        private int _pizzaConfigId;
        private string _itemKeyId;
        private string _itemDescription;
        private string _description;
        private decimal _price;
        private int _type;

        #endregion

        #region Constructors

        public PizzaConfigItemBE()
        {
            // Baseline over the default values; a later change to any field normally makes
            // HasChanges true, and no method resets the baseline.
            _initialHashCode = ComputeStateHash();
        }

        #endregion

        #region Public properties
        public int Id { get { return _id; } set { _id = value; } }
        public int PizzaConfigId { get { return _pizzaConfigId; } set { _pizzaConfigId = value; } }
        public string ItemKeyId { get { return _itemKeyId; } set { _itemKeyId = value; } }
        public string ItemDescription { get { return _itemDescription; } set { _itemDescription = value; } }
        public string Description { get { return _description; } set { _description = value; } }
        public decimal Price { get { return _price; } set { _price = value; } }
        public int Type { get { return _type; } set { _type = value; } }
        #endregion

        #region Clone Method

        /// <summary>
        /// Shallow copy, baseline included; every field is a value or an immutable string, so the
        /// copy is independent.
        /// </summary>
        public PizzaConfigItemBE Clone()
        {
            return (PizzaConfigItemBE)this.MemberwiseClone();
        }

        #endregion

        #region HasChanges Method

        public bool HasChanges()
        {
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
        /// Folds the seven fields with 17 and 31 under unchecked, adding ints directly and 0 for
        /// null strings; reordering the terms changes every hash.
        /// </summary>
        private int ComputeStateHash()
        {
            unchecked
            {
                int hash = 17;
                hash = hash * 31 + _id;
                hash = hash * 31 + _pizzaConfigId;
                hash = hash * 31 + (_itemKeyId == null ? 0 : _itemKeyId.GetHashCode());
                hash = hash * 31 + (_itemDescription == null ? 0 : _itemDescription.GetHashCode());
                hash = hash * 31 + (_description == null ? 0 : _description.GetHashCode());
                hash = hash * 31 + _price.GetHashCode();
                hash = hash * 31 + _type;
                return hash;
            }
        }

        #endregion
    }
}
