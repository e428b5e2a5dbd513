namespace RalnoRa.Business
{
    /// <summary>
    /// An item's NegativeStockPermission: follow the general setting, allow or refuse selling below zero.
    /// </summary>
    public enum NegativeStockOption
    {
        Default = 0,
        NegativeStock = 1,
        NoNegativeStock = 2
    }
}
