namespace RalnoRa.Utils
{
    /// <summary>
    /// The units of sale (XConfigItemsUnits ids) the program gives the items it creates itself:
    /// 1 is the unit every installation starts with.
    /// </summary>
    public enum ItemSalesUnit
    {
        Unit = 1
    }
}
