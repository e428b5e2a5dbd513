using System;
using RalnoRa.Entities;
using static RalnoRa.Utils.SageConnector;

namespace GardeRel.Entities
{
    public partial class SageConfig
    {
        /// <summary>
        /// The fields from here down to _importInactiveSuppliers start as null or false, and the
        /// constructor sets none of them, so every sync and import option stays off until a caller
        /// turns it on.
        /// </summary>
        private String _appPath;
        private Boolean _syncItems;
        private Boolean _syncUsers;
        private Boolean _syncClients;
        private Boolean _syncFamilies;
        private Boolean _syncCovenants;
        private Boolean _syncEntityAddresses;
        /// <summary>
        /// If never assigned, this holds DateTime.MinValue, the default for a DateTime field.
        /// </summary>
        private DateTime _lastSync;
        private String _shippingItemKeyId;
        private Boolean _importDiscontinuedItems;
        private Boolean _importItemsImages;
        private Boolean _importInactiveClients;
        private Boolean _importInactiveSuppliers;
        private PriceConfiguration _priceConfig;
        private ExternalConnectionConfig _extConnection;
        /// <summary>
        /// Unlike the price settings, no instance is created in the constructor, so this stays null
        /// until it is assigned.
        /// </summary>
        public ExternalConnectionConfig ExtConnection { get { return _extConnection; } set { _extConnection = value; } }

        /// <summary>
        /// Only the price configuration is built here, so PriceConfig is non-null on a new instance
        /// while ExtConnection is not.
        /// </summary>
        public SageConfig() 
        {
            // Each of the six price slots gets its own index as its value; for example, Price3 is
            // set to 3.
            _priceConfig = new PriceConfiguration();
            _priceConfig.Price0 = 0;

            _priceConfig.Price1 = 1;

            _priceConfig.Price2 = 2;

            _priceConfig.Price3 = 3;

            _priceConfig.Price4 = 4;

            _priceConfig.Price5 = 5;

            // WorkstationId is fixed at 1 here, and no constructor argument can change it.
            _priceConfig.WorkstationId = 1;
        }

        /// <summary>
        /// The getter and setter only store the value; nothing in this class updates it after a
        /// sync.
        /// </summary>
        public DateTime LastSync
        {
            get { return _lastSync; }
            set { _lastSync = value; }
        }

        public String AppPath
        {
            get { return _appPath; }
            set { _appPath = value; }
        }

        public Boolean SyncItems
        {
            get { return _syncItems; }
            set { _syncItems = value; }
        }
        
        public Boolean SyncUsers
        {
            get { return _syncUsers; }
            set { _syncUsers = value; }
        }

        public Boolean SyncClients
        {
            get { return _syncClients; }
            set { _syncClients = value; }
        }

        public Boolean SyncFamilies
        {
            get { return _syncFamilies; }
            set { _syncFamilies = value; }
        }

        public Boolean SyncCovenants
        {
            get { return _syncCovenants; }
            set { _syncCovenants = value; }
        }

        public bool SyncEntityAddresses
        {
            get { return _syncEntityAddresses; }
            set { _syncEntityAddresses = value; }
        }

        public Boolean ImportDiscontinuedItems
        {
            get { return _importDiscontinuedItems; }
            set { _importDiscontinuedItems = value; }
        }

        public Boolean ImportItemsImages
        {
            get { return _importItemsImages; }
            set { _importItemsImages = value; }
        }

        public Boolean ImportInactiveClients
        {
            get { return _importInactiveClients; }
            set { _importInactiveClients = value; }
        }

        public Boolean ImportInactiveSuppliers
        {
            get { return _importInactiveSuppliers; }
            set { _importInactiveSuppliers = value; }
        }

        /// <summary>
        /// This is null until set, since the constructor gives it no value.
        /// </summary>
        public String ShippingItemKeyId
        {
            get { return _shippingItemKeyId; }
            set { _shippingItemKeyId= value; }
        }

        /// <summary>
        /// There is no setter, so callers change prices by editing members of the returned object
        /// rather than replacing it.
        /// </summary>
        public PriceConfiguration PriceConfig { get { return _priceConfig; } }
    }
}
