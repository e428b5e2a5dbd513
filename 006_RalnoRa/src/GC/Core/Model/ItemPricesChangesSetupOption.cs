using System;
using RalnoRa.Utils;

namespace RalnoRa.GC.Core.Model
{
    /// <summary>
    /// Members start at 1, so an unset field (0) matches none of them. Display names come from
    /// EnumDisplayNameAttribute.
    /// </summary>
    public enum ItemPricesChangesSetupOption
    {
        [EnumDisplayNameAttribute(35726)]
        ItemCostData = 1,
        [EnumDisplayNameAttribute(35727)]
        ItemListing = 2,
        [EnumDisplayNameAttribute(36495)]
        Manual = 3,
        [EnumDisplayNameAttribute(36638)]
        ItemCriteria = 4,
        [EnumDisplayNameAttribute(32746)]
        PurchaseDocument = 5,
        // The setup wizard's options: items read from chosen purchase documents, a group of items
        // by criteria, and the three it finishes from its first page.
        FilterSourceItems = PurchaseDocument,
        GroupPriceChanging = ItemCriteria,
        ClearPriceChangedSource = 6,
        SavePriceChanging = 7,
        SaveSchedulePriceChanging = 8
    }
}
