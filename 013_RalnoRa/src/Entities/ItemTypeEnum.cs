namespace RalnoRa.Entities
{
    /// <summary>
    /// Item types by the number stored in ItemBE.ItemType and DocumentBodyBE.ItemType, under the names
    /// the document code uses (the numbers agree with RalnoRa.Utils.ItemType and ItemTypes).
    /// </summary>
    public enum ItemTypeEnum
    {
        Article = 0,
        MenuChild = 3,
        Menu = 4,
        Service = 5,
        Combo = 6,
        InCredit = 9,
        InCashier = 16,
        OutCashier = 17,
        BundleRelationship = 18,
        ConsignmentContract = 19,
        Promotion = 22,
        PaymentFee = 24,
        SerialNumber = 25,
        BundleChildren = 26,
        VirtualComponent = 27,
        NormalComponent = 28,
        Print = 29,
        Submit = 30,
        OutCredit = 31,
        Pizza = 6,
        SetMenu = Menu,
        PartialMenu = MenuChild,
        PartialPizzaMenu = 7
    }
}
