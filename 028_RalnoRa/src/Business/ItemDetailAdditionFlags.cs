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
        fromScale = 64
    }
}
