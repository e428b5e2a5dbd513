namespace RalnoRa.Business
{
    /// <summary>Item kinds of online menu PLUs, by item type (ItemType values): ItemType names the menus.</summary>
    public enum ItAllTypes
    {
        Normal = 0,
        ItemType = 4
    }
}
