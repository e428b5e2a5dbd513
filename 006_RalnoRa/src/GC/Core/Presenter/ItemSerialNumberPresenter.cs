using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.GC.Core.Presenter
{
    /// <summary>
    /// The serial numbers of items: for the item screen (the stock of each serial) and for a
    /// document line (the serials of its item, variant, batch and warehouse that can move with the
    /// line's stock flow).
    /// </summary>
    public class ItemSerialNumberPresenter : PresenterBase<ItemSerialNumber>
    {
        private readonly ItemSerialNumberProvider _provider = new ItemSerialNumberProvider();
        private readonly string _itemKeyId;
        private readonly string _attributeCode;
        private readonly Guid _batchGuid;
        private readonly int _warehouse = -1;

        public ItemSerialNumberPresenter()
        {
        }

        /// <summary>For a document line: its item, variant and batch, how it moves stock and from which warehouse.</summary>
        public ItemSerialNumberPresenter(string itemKeyId, string attributeCode, Guid batchGuid, StockFlow stockFlow, ItemMovementType movementType, int warehouse, bool allowNegativeStock)
            : this(itemKeyId, attributeCode, batchGuid, stockFlow, movementType, warehouse, allowNegativeStock, Guid.Empty)
        {
        }

        /// <param name="originBodyGuid">The line the document was made from (a conversion): its serials are the ones offered.</param>
        public ItemSerialNumberPresenter(string itemKeyId, string attributeCode, Guid batchGuid, StockFlow stockFlow, ItemMovementType movementType, int warehouse, bool allowNegativeStock, Guid originBodyGuid)
        {
            _itemKeyId = itemKeyId;
            _attributeCode = attributeCode;
            _batchGuid = batchGuid;
            _warehouse = warehouse;
            StockFlow = stockFlow;
            MovementType = movementType;
            AllowNegativeStock = allowNegativeStock;
            OriginBodyGuid = originBodyGuid;
        }

        public StockFlow StockFlow { get; }

        public ItemMovementType MovementType { get; }

        public bool AllowNegativeStock { get; }

        public Guid OriginBodyGuid { get; }

        /// <summary>The type of the document the line belongs to.</summary>
        public XConfigDocumentsTypesBE DocumentType { get; set; }

        public ItemSerialNumber Get(string value, int identifier, string itemKeyId, string attributeCode, Guid batchGuid, int warehouse)
        {
            return _provider.Get(value, identifier, itemKeyId, attributeCode, batchGuid, warehouse);
        }

        public bool VerifyIfExist(string value, int identifier, string itemKeyId, int typeId, string attributeCode, bool isGlobal)
        {
            return _provider.VerifyIfExist(value, identifier, itemKeyId, typeId, isGlobal);
        }

        /// <summary>The stock of each serial number of the item, by warehouse.</summary>
        public List<ItemSerialNumberStock> GetAllItemSerialNumberStock(string itemKeyId)
        {
            return _provider.GetAllItemSerialNumberStock(itemKeyId);
        }

        public override List<ItemSerialNumber> GetEntityList(bool LoadFullData = false)
        {
            if (string.IsNullOrEmpty(_itemKeyId))
                return _provider.GetAll();
            return _provider.GetAll(_itemKeyId, _attributeCode, _batchGuid, _warehouse);
        }

        public override IList GetAll(bool LoadFullData = false)
        {
            return GetEntityList(LoadFullData);
        }

        public override bool Save(ItemSerialNumber value, bool isNew)
        {
            return _provider.Save(value, isNew);
        }

        public override bool Delete(ItemSerialNumber value)
        {
            return _provider.Delete(value);
        }

        public override bool Save(object value, bool isNew)
        {
            return Save((ItemSerialNumber)value, isNew);
        }

        public override bool Delete(object value)
        {
            return Delete((ItemSerialNumber)value);
        }
    }
}
