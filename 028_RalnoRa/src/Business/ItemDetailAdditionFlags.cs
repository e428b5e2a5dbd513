using System;

namespace RalnoRa.Business
{
    /// <summary>
    /// Flags to control the DetailRows addition
    /// </summary>
    [Flags()]
    public enum ItemDetailAdditionFlags
    {
        none = 0,
        validate = 1,
        validateStock = 2,
        updateStock = 4,
        isBulkOperation = 8,
        resetChildDetails = 16,
        force = 32,
        fromScale = 64,
        /// <summary>The item type is not checked (the caller already did).</summary>
        noValidateItemType = 128,
        /// <summary>The item is inserted even when unavailable for the document type.</summary>
        SkipUnavailabilityCheck = 256,
        /// <summary>A discontinued item is inserted without asking.</summary>
        AllowDiscountinued = 512,
        /// <summary>The item is one attribute combination of another (size, colour...).</summary>
        IsAttributeItem = 1024,
        /// <summary>A weighed item is not read from the scale.</summary>
        NotUseScales = 2048,
        None = none,
        AllowMerge = 4096,
        AllowTimeUpdate = 8192,
        AskUserToChooseCombo = 16384,
        ExecuteCollections = 32768,
        HasTaxIncludedPrices = 65536,
        RecalculateTotalsOnItemAdded = 131072,
        RefreshGuiOnCalculateSuccess = 262144,
        UseNewAdditionRequestObserver = 524288
    }
}
