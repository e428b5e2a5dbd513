namespace RalnoRa.GC.Core.Presenter
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using RalnoRa.Data;
    using RalnoRa.Entities;
    using RalnoRa.Framework;
    using RalnoRa.Utils;

    /// <summary>
    /// The other addresses of customers and suppliers (EntityAddresses). Keyed by an entity
    /// (CurrentEntityKeyId) with onlyEntityAddresses set, the list holds that entity's addresses;
    /// otherwise every address. The index navigation of the address screen works on that list.
    /// </summary>
    public class EntityAddressPresenter : PresenterBase<EntityAddress>, IGeoLocalize
    {
        private readonly EntityAddressProvider _provider;
        private readonly bool _onlyEntityAddresses;
        private string _currentEntityKeyId;
        private List<EntityAddress> _addresses;

        /// <param name="entityKeyId">The entity whose addresses are handled (may be empty).</param>
        /// <param name="hideInactive">Kept for the callers: addresses have no inactive state.</param>
        /// <param name="onlyEntityAddresses">Restrict the list to the addresses of entityKeyId.</param>
        public EntityAddressPresenter(string entityKeyId, bool hideInactive = true, bool onlyEntityAddresses = false)
        {
            _provider = new EntityAddressProvider();
            _currentEntityKeyId = entityKeyId;
            _onlyEntityAddresses = onlyEntityAddresses;
        }

        public EntityAddressProvider Provider => _provider;

        /// <summary>The entity whose addresses are listed; setting it reloads the list.</summary>
        public string CurrentEntityKeyId
        {
            get => _currentEntityKeyId;
            set
            {
                _currentEntityKeyId = value;
                _addresses = null;
            }
        }

        private List<EntityAddress> Addresses
        {
            get
            {
                if (_addresses == null)
                {
                    List<EntityAddress> all = _provider.GetAll() ?? new List<EntityAddress>();
                    _addresses = _onlyEntityAddresses && !string.IsNullOrEmpty(_currentEntityKeyId)
                        ? all.Where(x => string.Equals(x.EntityKeyId, _currentEntityKeyId, StringComparison.OrdinalIgnoreCase)).ToList()
                        : _onlyEntityAddresses ? new List<EntityAddress>() : all;
                }
                return _addresses;
            }
        }

        /// <summary>The index of the last address; -1 when there is none.</summary>
        public int LastAddressIndex => Addresses.Count - 1;

        /// <summary>The position of the address (by Id) in the list, or -1.</summary>
        public int GetAddressIndex(EntityAddress address)
        {
            return address == null ? -1 : Addresses.FindIndex(x => x.Id == address.Id);
        }

        /// <summary>The address at this position, or null.</summary>
        public EntityAddress GetAddressFromIndex(int index)
        {
            return index >= 0 && index < Addresses.Count ? Addresses[index] : null;
        }

        /// <summary>
        /// Finds the customer the addresses belong to: the one whose code is searchString, or the
        /// one picked in the customer search started with that text.
        /// </summary>
        public bool FindEntity(out Entity result, string searchString)
        {
            result = null;
            if (!string.IsNullOrEmpty(searchString))
                result = new EntityProvider().Get(searchString);

            if (result == null)
                result = RalnoRa.GC.Core.Utils.Search.FindEntity<Entity>(new EntityPresenter(EntityTypes.CUSTOMER), null, searchString ?? string.Empty);

            return result != null;
        }

        #region PresenterBase members

        public override List<EntityAddress> GetEntityList(bool LoadFullData = false)
        {
            return Addresses;
        }

        public override IList GetAll(bool LoadFullData = false)
        {
            return GetEntityList(LoadFullData);
        }

        public override EntityAddress GetEntity<K>(K id)
        {
            if (id is EntityAddress address)
                return address;
            return int.TryParse(Convert.ToString(id), out int number) ? _provider.Get(number) : null;
        }

        public override bool Save(EntityAddress value, bool isNew)
        {
            if (string.IsNullOrEmpty(value.EntityKeyId))
                value.EntityKeyId = _currentEntityKeyId;

            bool saved = _provider.Save(value, isNew);
            if (saved)
            {
                _addresses = null;
                if (isNew)
                    DataOperationsManager.OnCreate(value);
                else
                    DataOperationsManager.OnUpdate(value);
            }
            return saved;
        }

        public override bool Save(object value, bool isNew)
        {
            return value is EntityAddress address && Save(address, isNew);
        }

        public override bool Delete(EntityAddress value)
        {
            bool deleted = _provider.Delete(value);
            if (deleted)
            {
                _addresses = null;
                DataOperationsManager.OnDelete(value);
            }
            return deleted;
        }

        public override bool Delete(object value)
        {
            return value is EntityAddress address && Delete(address);
        }

        #endregion

        #region IGeoLocalize

        public List<IEntityGeoLocalize> AllEntities => Addresses.Cast<IEntityGeoLocalize>().ToList();

        public void UpdateGeoCoordinates(IEntityGeoLocalize entity)
        {
            _provider.UpdateGeoCoordinates(entity);
        }

        public void SendReloadDataListMessage()
        {
            NetworkSyncUtils.SendReloadDataListMessage(typeof(EntityAddress));
        }

        #endregion
    }
}
