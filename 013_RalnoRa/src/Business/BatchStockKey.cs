using System;

namespace RalnoRa.Business
{
    /// <summary>
    /// Identifies the stock of one batch: the item, the batch key, the item attribute (size,
    /// colour...), the warehouse and the origin line whose document moved it. Compared with
    /// <see cref="BatchStockKeyComparer"/>.
    /// </summary>
    public class BatchStockKey
    {
        public string ItemKeyId { get; set; }

        /// <summary>The batch's own key.</summary>
        public string KeyId { get; set; }

        /// <summary>Attribute code; null and empty are the same (no attribute).</summary>
        public string AttributeKey { get; set; }

        public int Warehouse { get; set; }

        /// <summary>The stock-moving origin line the batch was taken from; Guid.Empty when none.</summary>
        public Guid OriginBodyGuid { get; set; }

        public BatchStockKey()
        {
        }

        public BatchStockKey(string itemKeyId, string keyId, string attributeKey)
        {
            ItemKeyId = itemKeyId;
            KeyId = keyId;
            AttributeKey = attributeKey;
        }

        public override string ToString()
        {
            return ItemKeyId + "|" + KeyId + "|" + AttributeKey;
        }
    }
}
