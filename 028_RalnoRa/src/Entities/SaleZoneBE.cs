/*
 * Defines two entities, a sale zone and an area linked to a zone through SaleZoneId, each with
 * get/set properties, a shallow Clone and change detection. Change detection folds the fields into
 * an int with ComputeStateHash, stores the result in the constructor and compares it with a fresh
 * computation in HasChanges. Because the baseline is taken while every field still holds its
 * default, setting a property after construction to a value that alters the hash makes HasChanges
 * return true.
 */
using System;

namespace RalnoRa.Entities
{
    public class SaleZoneAreaBE
    {
        private int _initialHashCode;
        private int _id;
        private int _saleZoneId;
        private String _description;

        public SaleZoneAreaBE()
        {
            // Fields are still 0, 0 and null here, so every new area gets the baseline
            // ((17*31+0)*31+0)*31+0 = 506447.
            _initialHashCode = ComputeStateHash();
        }

        public int Id {
            get {
                return this._id;
            }
            set {
                this._id = value;
            }
        }

        public int SaleZoneId
        {
            get
            {
                return this._saleZoneId;
            }
            set
            {
                this._saleZoneId = value;
            }
        }

        public String Description
        {
            get
            {
                return this._description;
            }
            set
            {
                this._description = value;
            }
        }

        public SaleZoneAreaBE Clone()
        {
            // The clone carries the same _initialHashCode, so its HasChanges still measures
            // against the construction-time baseline.
            return (SaleZoneAreaBE)MemberwiseClone();
        }

        public Boolean HasChanges()
        {
            if (_initialHashCode != ComputeStateHash())
                return true;

            return false;
        }

        private int ComputeStateHash()
        {
            // unchecked lets the multiply-and-add wrap around on overflow instead of throwing when
            // the project builds with overflow checking on.
            unchecked
            {
                int hash = 17;
                hash = hash * 31 + _id;
                hash = hash * 31 + _saleZoneId;
                // A null Description contributes 0 rather than calling GetHashCode on null.
                hash = hash * 31 + (_description == null ? 0 : _description.GetHashCode());
                return hash;
            }
        }
    }

    public class SaleZoneBE
    {
        private int _initialHashCode;
        private int _id;
        private String _description;

        public SaleZoneBE() {
            // With _id 0 and _description null, every new zone gets the baseline (17*31+0)*31+0 =
            // 16337.
            _initialHashCode = ComputeStateHash();
        }

        public int Id {
            get {
                return this._id;
            }
            set {
                this._id = value;
            }
        }

        public String Description
        {
            get
            {
                return this._description;
            }
            set
            {
                this._description = value;
            }
        }

        public SaleZoneBE Clone() {
            return (SaleZoneBE)MemberwiseClone();
        }

        public Boolean HasChanges() {
            if (_initialHashCode != ComputeStateHash())
                return true;

            return false;
        }

        private int ComputeStateHash() {
            unchecked {
                int hash = 17;
                hash = hash * 31 + _id;
                hash = hash * 31 + (_description == null ? 0 : _description.GetHashCode());
                return hash;
            }
        }
    }
}
