/*
 * Supplies the item batches a document line may use, for one item, attribute code and warehouse
 * fixed at construction. That state picks the source. Batches come from the line the document was
 * made from when an origin body Guid is given, from every batch of the item when
 * GlobalVars.IsOffline is set, and otherwise from ItemBatchProvider for the warehouse. Most paths
 * then pass each batch through FillOriginalQuantity, which shifts its Quantity by what the line
 * being edited originally recorded for that batch. The IEntityLookup members hand the search to
 * Search.FindEntity, passing this presenter or a given list as the source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;

using RalnoRa.Entities;
using RalnoRa.Data;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Framework;
using RalnoRa.Data.Providers;
using RalnoRa.GC.Reports.Utils;
using RalnoRa.GC.Core.Utils;
using RalnoRa.Business;


namespace RalnoRa.GC.Core.Presenter
{
    public class ItemBatchPresenter : PresenterBase<ItemBatch>, IEntityLookup<ItemBatch, string>
    {
        /// <summary>
        /// Guid.Empty means no origin line. Any other value switches Get(ItemBatch) and
        /// GetEntityList to the origin line's batches, and Get by key as well when the flow is
        /// warehouse-to-warehouse.
        /// </summary>
        private Guid _originBodyGuid = Guid.Empty;
        private ItemBatchProvider _provider;
        private string _itemKeyId;
        private string _attributeCode;
        private StockFlow _stockFlow;
        private ItemMovementType _itemMovementType;
        private bool _controlStock;
        private bool _allowNegativeStock;
        private int _warehouse;
        /// <summary>
        /// Quantities the edited line originally recorded per batch key; null or empty makes
        /// FillOriginalQuantity do nothing.
        /// </summary>
        private Dictionary<BatchStockKey, decimal> _originalBatches;
        /// <summary>
        /// A key shared across calls: FillOriginalQuantity overwrites its KeyId for each batch it
        /// checks, while the rest of the key set by the caller stays fixed.
        /// </summary>
        private BatchStockKey _actualBatchStockKey;
        /// <summary>
        /// Leaves item, attribute code and warehouse unset. GetEntityList then reaches GetAllOfItem
        /// with no filters and returns every batch, online or offline.
        /// </summary>
        public ItemBatchPresenter()
        {
            _provider = new ItemBatchProvider(false);
        }

        /// <summary>
        /// The provider receives controlStock; a null originBodyGuid keeps Guid.Empty, which turns
        /// off the origin-line branches.
        /// </summary>
        public ItemBatchPresenter(string itemKeyId, string attributeCode, StockFlow stockFlow, bool controlStock, ItemMovementType itemMovementType, int warehouse, bool allowNegativeStock = false, 
            Guid? originBodyGuid = null, Dictionary<BatchStockKey, decimal> originalBatches = null, BatchStockKey actualBatchStockKey = null)
        {
            _controlStock = controlStock;
            _provider = new ItemBatchProvider(_controlStock);
            _itemKeyId = itemKeyId;
            _attributeCode = attributeCode;
            _stockFlow = stockFlow;
            _itemMovementType = itemMovementType;
            _allowNegativeStock = allowNegativeStock;
            _warehouse = warehouse;
            if (originBodyGuid != null)
                _originBodyGuid = originBodyGuid.Value;
            _originalBatches = originalBatches;
            _actualBatchStockKey = actualBatchStockKey;
        }

        /// <summary>
        /// Tries three sources in order. First comes the origin line, for warehouse-to-warehouse
        /// flows with an origin Guid. Next, when offline, come the item's batches in any warehouse.
        /// Otherwise the provider supplies the batch for the given warehouse. Offline lookups
        /// filter by the constructor's item and attribute code, not the parameters, and skip
        /// FillOriginalQuantity.
        /// </summary>
        public ItemBatch Get(string keyid, string itemKeyId, string attributeCode, int warehouse)
        {
            if (_originBodyGuid != Guid.Empty && _stockFlow == StockFlow.WAREHOUSE_TO_WAREHOUSE)
            {
                var reference = GetReference(keyid, itemKeyId, warehouse, _originBodyGuid);
                FillOriginalQuantity(reference, keyid);
                return reference;
            }

            if (GlobalVars.IsOffline)
            {
                var list = GetAllOfItem(_itemKeyId, _attributeCode);
                if (list != null && list.Count > 0)
                {
                    return list.FirstOrDefault(x => x.KeyId == keyid);
                }
                return null;
            }

            var itemBatch = _provider.Get(keyid, itemKeyId, attributeCode, warehouse);
            if (itemBatch != null)
            {
                // Quantity is adjusted in place on the object that is returned.
                FillOriginalQuantity(itemBatch, keyid);
                if (_controlStock)
                {
                    if (_stockFlow == StockFlow.WAREHOUSE_TO_WAREHOUSE || _stockFlow == StockFlow.INPUT_WAREHOUSE)
                    {
                        if (_itemMovementType == ItemMovementType.OUTPUT)
                        {
                            if (_allowNegativeStock)
                            {
                                return itemBatch;
                            }
                            return itemBatch;
                        }
                    }
                }

            }
            return itemBatch;
        }

        /// <summary>
        /// Unlike the key overload, this uses the origin line whenever an origin Guid is set,
        /// whatever the stock flow, and has no offline branch.
        /// </summary>
        public ItemBatch Get(ItemBatch batch)
        {
            if (_originBodyGuid != Guid.Empty)
            {
                var reference = GetReference(batch.KeyId, batch.ItemKeyId, batch.WarehouseId, _originBodyGuid);
                FillOriginalQuantity(reference, batch.KeyId);
                return reference;
            }
            
            var itemBatch = _provider.Get(batch.KeyId, batch.ItemKeyId, batch.AttributeCode, batch.WarehouseId);
            if (itemBatch != null)
            {
                FillOriginalQuantity(itemBatch, batch.KeyId);
                if (_controlStock)
                {
                    if (_stockFlow == StockFlow.WAREHOUSE_TO_WAREHOUSE || _stockFlow == StockFlow.INPUT_WAREHOUSE)
                    {
                        if (_itemMovementType == ItemMovementType.OUTPUT)
                        {
                            if (_allowNegativeStock)
                            {
                                return itemBatch;
                            }
                            return itemBatch;
                        }
                    }
                }
            }

            return itemBatch;
        }

        /// <summary>
        /// Uses the arguments, not the constructor's filters. Any exception is logged and gives an
        /// empty list, so an empty result may also mean a failed read.
        /// </summary>
        public List<ItemBatch> GetList(string itemKeyId, string attributeCode, int warehouse)
        {
            try
            {
                List<ItemBatch> batches = _provider.GetList(itemKeyId, attributeCode, warehouse);
                foreach (ItemBatch batch in batches)
                {
                    FillOriginalQuantity(batch, batch.KeyId);
                }
                return batches;

            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return new List<ItemBatch>();
            }
        }

        #region IPresenter<ItemBatch> Members

        /// <summary>
        /// Provider exceptions become false without being logged, whereas Delete logs them.
        /// </summary>
        public override bool Save(ItemBatch batchType, bool isNew)
        {
            try
            {
                if (_provider.Save(batchType, isNew))
                    return true;
                return false;
            }
            catch (Exception)
            {
                return false;
            }
            
        }

        public override bool Save(object value, bool isNew)
        {
            return Save((ItemBatch)value, isNew);
        }

        public override bool Delete(ItemBatch batchType)
        {
            try
            {
                if (_provider.Delete(batchType))
                    return true;
                return false;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }

        }

        public override bool Delete(object value)
        {
            return Delete((ItemBatch)value);
        }

        public override IList GetAll(bool LoadFullData = false)
        {
            return GetEntityList(false);
        }

        #endregion

        #region [public] {methods} Generic Functions

        /// <summary>
        /// Chooses the list from the constructor state. With an origin Guid, it takes the origin
        /// line's adjusted batches with Quantity above zero. When offline, it takes all the item's
        /// batches, unadjusted. For controlled output in WAREHOUSE_TO_WAREHOUSE or INPUT_WAREHOUSE,
        /// it takes the warehouse batches, positive ones only unless negative stock is allowed.
        /// Otherwise it takes the warehouse batches when an item key is set, or every matching
        /// batch in any warehouse.
        /// </summary>
        public override List<ItemBatch> GetEntityList(bool LoadFullData = false)
        {
            if (_originBodyGuid != Guid.Empty)
            {
                List<ItemBatch> batches = GetListReferences(_itemKeyId, _attributeCode, _warehouse, _originBodyGuid, false);
                foreach(ItemBatch batch in batches)
                {
                    FillOriginalQuantity(batch, batch.KeyId);
                }
                // The filter runs after the adjustment. A batch at 0, of which the edited line
                // moved 2 under a warehouse-to-warehouse flow, shows as 2 and stays in the list.
                return batches.FindAll(x => x.Quantity > 0);
            }
            else if (GlobalVars.IsOffline)
            {
                return GetAllOfItem(_itemKeyId, _attributeCode);
            }
            else
            {
                if (_controlStock)
                {
                    if (_stockFlow == StockFlow.WAREHOUSE_TO_WAREHOUSE || _stockFlow == StockFlow.INPUT_WAREHOUSE)
                    {
                        if (_itemMovementType == ItemMovementType.OUTPUT)
                        {
                            List<ItemBatch> batches = _provider.GetList(_itemKeyId, _attributeCode, _warehouse);
                            foreach (ItemBatch batch in batches)
                            {
                                FillOriginalQuantity(batch, batch.KeyId);
                            }
                            if (_allowNegativeStock)
                            {
                                return batches; 
                            }
                            // Example: adjusted quantities 5, 0 and -2 keep only the batch at 5.
                            return batches.FindAll(x => x.Quantity > 0);
                        }
                    }
                }
                if (!String.IsNullOrEmpty(_itemKeyId))
                {
                    List<ItemBatch> batches = _provider.GetList(_itemKeyId, _attributeCode, _warehouse);
                    foreach (ItemBatch batch in batches)
                    {
                        FillOriginalQuantity(batch, batch.KeyId);
                    }
                    return batches;
                }
                else
                {
                    List<ItemBatch> batches = GetAllOfItem(_itemKeyId, _attributeCode);
                    foreach (ItemBatch batch in batches)
                    {
                        FillOriginalQuantity(batch, batch.KeyId);
                    }
                    return batches;
                }
            }
        }

        #endregion [public] {methods} Generic Functions

        #region IEntityLookup<ItemBatch, string> Members

        public ItemBatch Find(object parent, string searchString, out string keyId, out string description)
        {
            return Find(searchString, out keyId, out description);
        }

        public ItemBatch Find(string searchString, out string ItemKeyId, out string description)
        {
            // The key out parameter receives the found batch's KeyId, or stays empty when nothing
            // is found; description is always left empty.
            ItemKeyId = "";
            description = "";

            ItemBatch value = new ItemBatch();

            value = Search.FindEntity(this, value, searchString, false, false, false);

            if (value != null)
                ItemKeyId = value.KeyId;

            return value;
         }

        public ItemBatch Find(object parent, List<ItemBatch> list, string searchString, out string ItemKeyId, out string description)
        {
            ItemKeyId = "";
            description = "";

            ItemBatch value = new ItemBatch();

            // Searches the given list rather than this presenter.
            value = Search.FindEntity(list, value, searchString, false);

            if (value != null)
                ItemKeyId = value.KeyId;

            return value;
        }

        public string GetDescription(ref string ItemKeyId, out ItemBatch Entity)
        {
            Entity = null;
            return "";
        }

        public void GetKeyAndDescription(ItemBatch value, out string keyId, out string Description)
        {
            // Only the key is filled; Description stays empty even for a found batch.
            keyId = "";
            Description = "";

            if (value != null)
                keyId = value.KeyId;
        }

        #endregion


        private void FillOriginalQuantity(ItemBatch itemBatch, string batchKeyId)
        {
            // Adjusts Quantity in place only when the batch, the original quantities and the
            // shared key are all present and the key is found. INPUT subtracts the original
            // quantity, WAREHOUSE_TO_WAREHOUSE adds it, and other flows leave it. Example: a batch
            // at 10 that the line recorded as 3 becomes 7 for INPUT and 13 for a
            // warehouse-to-warehouse flow.
            if (itemBatch != null && _originalBatches != null && _originalBatches.Count > 0 && _actualBatchStockKey != null)
            {
                // The shared key is changed here, so the lookup matches on this batch's KeyId
                // together with whatever else the caller set in the key.
                _actualBatchStockKey.KeyId = batchKeyId;
                if (_originalBatches.ContainsKey(_actualBatchStockKey))
                {
                    if (_stockFlow == StockFlow.INPUT)
                    {
                        itemBatch.Quantity -= _originalBatches[_actualBatchStockKey];
                    }
                    else if (_stockFlow == StockFlow.WAREHOUSE_TO_WAREHOUSE)
                    {
                        itemBatch.Quantity += _originalBatches[_actualBatchStockKey];
                    }
                }
            }
        }
    
        #region Batches of the origin line

        /// <summary>The item's batches (any warehouse), of the variant when one is given.</summary>
        private List<ItemBatch> GetAllOfItem(string itemKeyId, string attributeCode)
        {
            // An empty item key or attribute code drops that filter. Item keys compare
            // case-insensitively and attribute codes exactly; warehouse is not tested.
            return _provider.GetAll().Where(x => (string.IsNullOrEmpty(itemKeyId) || string.Equals(x.ItemKeyId, itemKeyId, StringComparison.OrdinalIgnoreCase))
                && (string.IsNullOrEmpty(attributeCode) || x.AttributeCode == attributeCode)).ToList();
        }

        /// <summary>
        /// A batch as the line the document was made from moved it (its quantity is the one of that
        /// line): conversions take the origin line's batches.
        /// </summary>
        private ItemBatch GetReference(string keyId, string itemKeyId, int warehouse, Guid originBodyGuid)
        {
            // Matches KeyId exactly and ItemKeyId case-insensitively, ignoring attribute code and
            // warehouse. The first match wins, or null when there is none.
            return _provider.GetDetailBatches(originBodyGuid.ToString())
                .FirstOrDefault(x => x.KeyId == keyId && string.Equals(x.ItemKeyId, itemKeyId, StringComparison.OrdinalIgnoreCase));
        }

        private List<ItemBatch> GetListReferences(string itemKeyId, string attributeCode, int warehouse, Guid originBodyGuid, bool includeUnknownBatch)
        {
            // Filters the origin line's batches like GetAllOfItem, except that the item key is
            // always compared and never acts as a wildcard.
            return _provider.GetDetailBatches(originBodyGuid.ToString())
                .Where(x => string.Equals(x.ItemKeyId, itemKeyId, StringComparison.OrdinalIgnoreCase) && (string.IsNullOrEmpty(attributeCode) || x.AttributeCode == attributeCode))
                .ToList();
        }

        #endregion
    }
}
