/*
 * Stores up to ten free-form name and value pairs for one item key, plus a sync stamp. Slot N is
 * held in two separate properties, PropertyNameN and PropertyValueN, so a name and its value
 * belong together only by their shared number. Nothing checks for duplicate names, empty slots or
 * a value without a name, and an unset slot reads null. Clone gives a shallow copy, and HasChanges
 * compares GetHashCode with the value the constructor stored.
 */
using System;

using System.Xml.Serialization;

namespace RalnoRa.Entities {
    public partial class ItemsExtraFieldsBE {

        /// <summary>
        /// Baseline taken by the constructor before any field is assigned; MemberwiseClone copies
        /// it into clones.
        /// </summary>
        private int _initialHashCode;

        /// <summary>
        /// Key of the item these extra fields belong to; nothing here checks that such an item
        /// exists.
        /// </summary>
        private string _itemKeyId;
        /// <summary>
        /// Slots run from 1 to 10 as name and value field pairs. Code that reads them must keep
        /// each pair's numbers equal.
        /// </summary>
        private string _propertyName1;
        private string _propertyValue1;
        private string _propertyName2;
        private string _propertyValue2;
        private string _propertyName3;
        private string _propertyValue3;
        private string _propertyName4;
        private string _propertyValue4;
        private string _propertyName5;
        private string _propertyValue5;
        private string _propertyName6;
        private string _propertyValue6;
        private string _propertyName7;
        private string _propertyValue7;
        private string _propertyName8;
        private string _propertyValue8;
        private string _propertyName9;
        private string _propertyValue9;
        private string _propertyName10;
        private string _propertyValue10;
        private DateTime _syncStamp;

        public ItemsExtraFieldsBE() {
            _initialHashCode = this.GetHashCode();
            // Uses local time, not UTC; loaded records can replace it through SyncStamp.
            _syncStamp = DateTime.Now;
        }

        public string ItemKeyId {
            get { return _itemKeyId; }
            set { _itemKeyId = value; }
        }

        /// <summary>
        /// Name and value setters are independent, so clearing a name leaves its value in place,
        /// and the other way round.
        /// </summary>
        public string PropertyName1 {
            get { return _propertyName1; }
            set { _propertyName1 = value; }
        }

        public string PropertyValue1 {
            get { return _propertyValue1; }
            set { _propertyValue1 = value; }
        }

        public string PropertyName2 {
            get { return _propertyName2; }
            set { _propertyName2 = value; }
        }

        public string PropertyValue2 {
            get { return _propertyValue2; }
            set { _propertyValue2 = value; }
        }

        public string PropertyName3 {
            get { return _propertyName3; }
            set { _propertyName3 = value; }
        }

        public string PropertyValue3 {
            get { return _propertyValue3; }
            set { _propertyValue3 = value; }
        }

        public string PropertyName4 {
            get { return _propertyName4; }
            set { _propertyName4 = value; }
        }

        public string PropertyValue4 {
            get { return _propertyValue4; }
            set { _propertyValue4 = value; }
        }

        public string PropertyName5 {
            get { return _propertyName5; }
            set { _propertyName5 = value; }
        }

        public string PropertyValue5 {
            get { return _propertyValue5; }
            set { _propertyValue5 = value; }
        }

        /// <summary>
        /// Slots 6 onward work exactly like slots 1 to 5. There is no count of used slots, so
        /// readers must test each name for null or empty.
        /// </summary>
        public string PropertyName6 {
            get { return _propertyName6; }
            set { _propertyName6 = value; }
        }

        public string PropertyValue6 {
            get { return _propertyValue6; }
            set { _propertyValue6 = value; }
        }

        public string PropertyName7 {
            get { return _propertyName7; }
            set { _propertyName7 = value; }
        }

        public string PropertyValue7 {
            get { return _propertyValue7; }
            set { _propertyValue7 = value; }
        }

        public string PropertyName8 {
            get { return _propertyName8; }
            set { _propertyName8 = value; }
        }

        public string PropertyValue8 {
            get { return _propertyValue8; }
            set { _propertyValue8 = value; }
        }

        public string PropertyName9 {
            get { return _propertyName9; }
            set { _propertyName9 = value; }
        }

        public string PropertyValue9 {
            get { return _propertyValue9; }
            set { _propertyValue9 = value; }
        }

        public string PropertyName10 {
            get { return _propertyName10; }
            set { _propertyName10 = value; }
        }

        /// <summary>
        /// Slot 10 is the last one; there is no field here for an eleventh pair.
        /// </summary>
        public string PropertyValue10 {
            get { return _propertyValue10; }
            set { _propertyValue10 = value; }
        }

        public DateTime SyncStamp {
            get { return _syncStamp; }
            set { _syncStamp = value; }
        }

        public ItemsExtraFieldsBE Clone() {
            // Every field is a string, an int or a DateTime, so the shallow copy shares nothing
            // that can be changed in place.
            return (ItemsExtraFieldsBE)this.MemberwiseClone();
        }

        public bool HasChanges() {
            // Returns true when GetHashCode now differs from the value the constructor stored.
            if (this._initialHashCode != this.GetHashCode())
                return true;
            return false;
        }
    }
}
