namespace RalnoRa.Entities
{
    using System.ComponentModel;
    using RalnoRa.Data;
    using RalnoRa.Utils;

    /// <summary>
    /// The Stock References
    /// </summary>
    [TypeConverter(typeof(EnumTypeConverter))]
    public enum StockFlow
    {
        /// <summary>
        /// Each display attribute maps a value to a numeric text id.
        /// </summary>
        [EnumDisplayName(32201)]
        none = 0,
        [EnumDisplayName(32202)]
        ingoing = 1,
        [EnumDisplayName(32203)]
        outgoing = 2,
        [EnumDisplayName(20320)]
        transfer = 3,
        [EnumDisplayName(20321)]
        count = 4,
        /// <summary>
        /// Count and inventory are separate flows, each with its own value.
        /// </summary>
        [EnumDisplayName(20322)]
        inventory = 5,
        NoStockFlow = none,
        NotApply = none,
        No = none,
        DONT_CHANGE = none,
        Input = ingoing,
        Return = ingoing,
        Output = outgoing,
        LogisticExit = outgoing,
        // The names the back office (RalnoRa.GC.Core) gives the same flows.
        None = none,
        NoMove = none,
        NoStock = none,
        Neutral = none,
        NoEfect = none,
        In = ingoing,
        INPUT = ingoing,
        EntryStock = ingoing,
        StockInflow = ingoing,
        Out = outgoing,
        Exit = outgoing,
        ExitStock = outgoing,
        StockOutflow = outgoing,
        LogicalOut = outgoing,
        Loss = outgoing,
        ProductionOutput = outgoing,
        Transfer = transfer,
        StockTransfer = transfer,
        WAREHOUSE_TO_WAREHOUSE = transfer,
        INPUT_WAREHOUSE = transfer,
        Internal = transfer,
        Record = count,
        Inventory = inventory
    }
    #region Stock Behaviour
    /// <summary>
    /// The type from where the stock of the document will be assigned to
    /// </summary>
    [TypeConverter(typeof(EnumTypeConverter))]
    public enum StockBehaviour
    {
        /// <summary>
        /// Use Regular Stock
        /// </summary>
        [EnumDisplayName(37144)]
        Available = 0,

        /// <summary>
        /// Use Order Stock field
        /// </summary>
        [EnumDisplayName(37145)]
        Order = 1,

        /// <summary>
        /// Use Consignment Stock field
        /// </summary>
        [EnumDisplayName(37146)]
        Consignment = 2
    }
    #endregion
}
