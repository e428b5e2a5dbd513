/*
 * Pairs an item type id with its description. It also publishes int constants taken from the
 * ItemType enum, so callers can compare ids with enum members without casting.
 */
using System.Xml.Serialization;
using RalnoRa.Utils;

namespace RalnoRa.Entities {
    /// <summary>
    /// The constants are const, so their values are copied into calling code at compile time. A
    /// change to the ItemType enum reaches callers only after they are recompiled.
    /// </summary>
    public class ItemTypeBE {

        // The item types that the POS offers for an item (036 ItemTypeHelper), as the numbers ItemBE.ItemType
        // stores; each option's caption is the display text of its ItemType member.
        public const int Item = (int)ItemType.Normal;
        public const int SetMenu = (int)ItemType.SetMenu;
        public const int SetPromotion = (int)ItemType.SetPromotion;
        public const int Menu = (int)ItemType.Menu;
        public const int Promotion = (int)ItemType.Promotion;
        public const int Service = (int)ItemType.Service;
        public const int Pizza = (int)ItemType.Pizza;
        public const int Portion = (int)ItemType.Portion;
        public const int Booklet = (int)ItemType.Booklet;
        public const int Reserve = (int)ItemType.Reserve;
        public const int TourismTax = (int)ItemType.Fractionated;
        public const int EcoFee = (int)ItemType.EcoTax;
        public const int Base = (int)ItemType.CashIn;
        public const int Kilogram = (int)ItemType.CashOut;
        public const int ParkingTicket = (int)ItemType.Composite;
        public const int Entry = (int)ItemType.Entry;
        public const int Exit = (int)ItemType.Exit;
        public const int SubscriptionPeriod = (int)ItemType.SubscriptionPeriod;
        public const int PromotionPrice = (int)ItemType.PromotionPrice;

        /// <summary>
        /// Set only by the parameterless constructor; the two-argument constructor leaves it 0, and
        /// HasChanges then compares against 0.
        /// </summary>
        private int _initialHashCode;

        private int _id;
        private string _description;

        public ItemTypeBE(int Id, string Description) {
            _id = Id;
            _description = Description;
        }

        public ItemTypeBE() {
            // Baseline for HasChanges, taken before Id and Description are set.
            _initialHashCode = this.GetHashCode();
        }

        public int Id {
            get { return _id; }
            set { _id = value; }
        }

        public string Description {
            get { return _description; }
            set { _description = value; }
        }

        public ItemTypeBE Clone() {
            // Makes a shallow copy that includes the baseline. Both data fields are an int and a
            // string, so the copy shares nothing that can change in place.
            return (ItemTypeBE)this.MemberwiseClone();
        }

        public bool HasChanges() {
            if (this._initialHashCode != this.GetHashCode())
                return true;
            return false;
        }
    }
}
