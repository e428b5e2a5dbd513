namespace RalnoRa.Utils.Brazil
{
    /// <summary>
    /// Sections of a delivery platform's menu that map onto item types here: a combo is a menu
    /// item (ItemType.Menu) and a pizza a pizza (ItemType.Pizza); the values are those item types.
    /// </summary>
    public enum ItemTypeExtendedSectionType : short
    {
        Combo = 4,
        Pizza = 6
    }
}
