using System;
using System.Collections.Generic;

namespace RalnoRa.Business
{
    /// <summary>
    /// Two batch keys are the same batch when item, batch key, attribute, warehouse and origin line
    /// match; keys compare
    /// case-insensitively and trimmed (item codes are typed by users), and a null attribute equals
    /// an empty one.
    /// </summary>
    public class BatchStockKeyComparer : IEqualityComparer<BatchStockKey>
    {
        private static string Normalize(string value)
        {
            return (value ?? string.Empty).Trim().ToUpperInvariant();
        }

        public bool Equals(BatchStockKey x, BatchStockKey y)
        {
            if (ReferenceEquals(x, y))
                return true;
            if (x == null || y == null)
                return false;
            return Normalize(x.ItemKeyId) == Normalize(y.ItemKeyId)
                && Normalize(x.KeyId) == Normalize(y.KeyId)
                && Normalize(x.AttributeKey) == Normalize(y.AttributeKey)
                && x.Warehouse == y.Warehouse
                && x.OriginBodyGuid == y.OriginBodyGuid;
        }

        public int GetHashCode(BatchStockKey obj)
        {
            if (obj == null)
                return 0;
            unchecked
            {
                int hash = StringComparer.Ordinal.GetHashCode(Normalize(obj.ItemKeyId));
                hash = hash * 31 + StringComparer.Ordinal.GetHashCode(Normalize(obj.KeyId));
                hash = hash * 31 + StringComparer.Ordinal.GetHashCode(Normalize(obj.AttributeKey));
                hash = hash * 31 + obj.Warehouse;
                hash = hash * 31 + obj.OriginBodyGuid.GetHashCode();
                return hash;
            }
        }
    }
}
