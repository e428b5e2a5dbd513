namespace RalnoRa.Business
{
    /// <summary>Entity account classes (keys of an entity's Types; same values as EntityTypes.CUSTOMER/SUPPLIER).</summary>
    public enum EnumAccountsClassification
    {
        Customers = 0,
        Suppliers = 1
    }
}
