/*
 * Describes a loading or unloading place for grids, storage and maps. Attributes on each property
 * set its column width, its localized header and whether it is shown or stored, and Latitude and
 * Longitude are also flagged for the web. Address and State are unstored aliases over Description
 * and City, and ToAddress copies the same fields into a new Address. The constructor records a
 * baseline hash and stamps SyncStamp with the local time, and HasChanges compares that baseline
 * with the current GetHashCode().
 */
using System;
using System.ComponentModel;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    [UniqueKeyId(new string[] { "Id" })]
    [ClassTranslation(31503)]
    public class LoadUnloadPlaceBE : ExtendableObject, IEntityGeoLocalize
    {
        #region Fields

        // Baseline captured in the constructor before _syncStamp is assigned; HasChanges compares
        // against it, and nothing here resets it.
        private int _initialHashCode;

        private int _id;
        private string _description;
        private DateTime _syncStamp;
        private string _city;
        private string _postalCode;
        private string _country;
        private int _warehouseId;
        private string _latitude;
        private string _longitude;

        #endregion

        #region Constructors

        public LoadUnloadPlaceBE()
        {
            _initialHashCode = GetHashCode();
            // Local time, not UTC, so the stamp depends on the machine's time zone.
            _syncStamp = DateTime.Now;
        }

        #endregion

        #region Public Properties

        [ColumnWidth(50.0)]
        [DisplayNameLocalized(31562)]
        [BrowsableFlags(BrowsableFlagTypes.Browsable | BrowsableFlagTypes.ForDatabase)]
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        [DisplayNameLocalized(31563)]
        [BrowsableFlags(BrowsableFlagTypes.Browsable | BrowsableFlagTypes.ForDatabase)]
        [ColumnWidth(250.0)]
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        [Browsable(false)]
        public DateTime SyncStamp
        {
            get { return _syncStamp; }
            set { _syncStamp = value; }
        }

        [DisplayNameLocalized(31564)]
        [BrowsableFlags(BrowsableFlagTypes.Browsable | BrowsableFlagTypes.ForDatabase)]
        public string City
        {
            get { return _city; }
            set { _city = value; }
        }

        [ColumnWidth(90.0)]
        [BrowsableFlags(BrowsableFlagTypes.Browsable | BrowsableFlagTypes.ForDatabase)]
        [DisplayNameLocalized(31565)]
        public string PostalCode
        {
            get { return _postalCode; }
            set { _postalCode = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.Browsable | BrowsableFlagTypes.ForDatabase)]
        [DisplayNameLocalized(31566)]
        public string Country
        {
            get { return _country; }
            set { _country = value; }
        }

        [DisplayNameLocalized(32096)]
        [BrowsableFlags(BrowsableFlagTypes.Browsable | BrowsableFlagTypes.ForDatabase)]
        public int WarehouseId
        {
            get { return _warehouseId; }
            set { _warehouseId = value; }
        }

        [Latitude]
        [DisplayNameLocalized(31288)]
        [BrowsableFlags(BrowsableFlagTypes.Browsable | BrowsableFlagTypes.ForDatabase | BrowsableFlagTypes.ForWeb)]
        public string Latitude
        {
            get { return _latitude; }
            // Every assignment goes through StringUtils.ValidateStringLength with a limit of 20,
            // so the stored value is whatever that call returns, not necessarily the raw input.
            set { _latitude = StringUtils.ValidateStringLength(value, 20); }
        }

        [DisplayNameLocalized(31289)]
        [BrowsableFlags(BrowsableFlagTypes.Browsable | BrowsableFlagTypes.ForDatabase | BrowsableFlagTypes.ForWeb)]
        [Longitude]
        public string Longitude
        {
            get { return _longitude; }
            set { _longitude = StringUtils.ValidateStringLength(value, 20); }
        }

        #endregion Public Properties

        #region Public Non Persisted Properties

        // Alias of Description: reading or writing Address reads or writes the same field, so the
        // two can never disagree.
        [Browsable(false)]
        public string Address { get { return _description; } set { _description = value; } }

        /// <summary>
        /// Maps to the city name
        /// </summary>
        [Browsable(false)]
        public string State { get { return _city; } set { _city = value; } }

        #endregion

        #region Public Methods

        // Shallow copy; the fields declared here are values or immutable strings, and the baseline
        // field is copied along with them.
        public LoadUnloadPlaceBE Clone()
        {
            return (LoadUnloadPlaceBE)MemberwiseClone();
        }

        public bool HasChanges()
        {
            if (_initialHashCode != this.GetHashCode())
            {
                return true;
            }
            return false;
        }

        // Builds a new Address on each call, with Description as Line1; StateOrProvince is always
        // empty even though the State property maps to the city.
        public Address ToAddress()
        {
            Address address = new Address();
            address.Line1 = this.Description;
            address.PostalCode = this.PostalCode;
            address.StateOrProvince = string.Empty;
            address.City = this.City;
            address.Country = this.Country;
            return address;
        }
        #endregion
    }
}
