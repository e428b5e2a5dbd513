namespace RalnoRa.Business
{
    /// <summary>An item's negative stock permission (its NegativeStockPermission column); same values as NegativeStockPermissionFlag.</summary>
    public enum NegativeStockPermissionEnum
    {
        UseWarehouseSettings = 0,
        AllowIssue = 1,
        NotAllowIssue = 2
    }
}
