using System;
using System.Collections.Generic;
using System.Linq;
using static RalnoRa.Entities.CommonStructures;

namespace RalnoRa.Entities
{
    /// <summary>
    /// What a document line and a component of a line share: the item, its quantity and price,
    /// the warehouses and stock movement, cost prices, and the batches, serial numbers, item
    /// issues and attributes the stock needs.
    /// </summary>
    public abstract class DocumentDetail : ExtendableObject
    {
        private ItemBE _item;

        protected DocumentDetail()
        {
            Guid = Guid.NewGuid();
            _item = new ItemBE();
            Batches = new List<ItemBatch>();
            ListItemSerialNumber = new List<ItemSerialNumber>();
            ItemIssues = new List<ItemIssue>();
        }

        public Guid Guid { get; set; }

        public Guid DocumentGuid { get; set; }

        public Guid ParentGuid { get; set; }

        public ItemBE Item
        {
            get => _item;
            set => _item = value;
        }

        public string ItemKeyId { get; set; }

        /// <summary>
        /// The line's text is the description of its item.
        /// </summary>
        public string Description
        {
            get => Item?.Description;
            set {
                if (Item != null) {
                    Item.Description = value;
                }
            }
        }

        public decimal Quantity { get; set; }

        public decimal VolumeCount { get; set; }

        public Price Price { get; set; }

        public int OriginWarehouse { get; set; }

        public int DestinationWarehouse { get; set; }

        public StockFlow StockFlow { get; set; }

        public StockBehaviour StockBehavior { get; set; }

        public decimal LastCostPrice { get; set; }

        public decimal AverageCostPrice { get; set; }

        public decimal TotalNetAmount { get; set; }

        public DateTime TaxPointDate { get; set; }

        /// <summary>The id of the line's tax (the tax column of the lines grids).</summary>
        public virtual int DefaultTaxId { get; set; }

        public int SortKey { get; set; }

        public List<ItemBatch> Batches { get; set; }

        public List<ItemSerialNumber> ListItemSerialNumber { get; set; }

        public List<ItemIssue> ItemIssues { get; set; }

        public ItemDocAttributeInfo AttributesInfo { get; set; }

        /// <summary>
        /// The attribute values of the line (null without attributes).
        /// </summary>
        public List<ItemAttributeElement> ItemAttributes => AttributesInfo?.Attributes;

        /// <summary>
        /// The attribute key of the line, as stored with the body ("" without attributes).
        /// </summary>
        public string AttributesHolder => ItemAttributeElement.GetKey(ItemAttributes);

        /// <summary>
        /// Stock of the item in the origin warehouse, for the line's attributes.
        /// </summary>
        public ItemStock CurrentStock { get; set; }

        /// <summary>
        /// Stock of the item and attributes in every warehouse.
        /// </summary>
        public List<ItemStock> StockData { get; set; }

        public bool HasAttributes()
        {
            return AttributesInfo != null && AttributesInfo.Attributes != null && AttributesInfo.Attributes.Count > 0;
        }

        /// <summary>
        /// A copy whose lists can change without touching this line; with generateNewGuid the
        /// copy gets a Guid of its own.
        /// </summary>
        public DocumentDetail Clone(bool generateNewGuid)
        {
            var clone = (DocumentDetail)MemberwiseClone();
            CopyListsTo(clone);
            if (generateNewGuid) {
                clone.Guid = Guid.NewGuid();
            }
            return clone;
        }

        protected void CopyListsTo(DocumentDetail clone)
        {
            clone.Batches = Batches?.ToList();
            clone.ListItemSerialNumber = ListItemSerialNumber?.ToList();
            clone.ItemIssues = ItemIssues?.ToList();
            clone.StockData = StockData?.ToList();
            if (AttributesInfo != null) {
                clone.AttributesInfo = AttributesInfo.Clone();
            }
            clone.CustomValues = new Dictionary<string, object>(CustomValues, StringComparer.InvariantCultureIgnoreCase);
        }
    }
}
