namespace RalnoRa
{
    /// <summary>
    /// Item types by the number stored in ItemBE.ItemType and DocumentBodyBE.ItemType, under the names
    /// of the table and export code (the numbers agree with RalnoRa.Utils.ItemType and ItemTypeEnum).
    /// </summary>
    public enum ItemTypes
    {
        Sample = 0,
        SingleQuantityMenu = 1,
        Series = 2,
        ComplementMenu = 3,
        ComboMenu = 4,
        Service = 5,
        ServiceMenu = 5,
        CatalogComboMenu = 6,
        MultipleQuantityMenu = 7,
        ShipmentCost = 10,
        Freight = 10,
        SUPLEMENTO_DE_QUANTIDADES = 11,
        Comment = 12,
        OpenEconomicTax = 15,
        CashierMovementIncome = 16,
        CashierMovementCost = 17,
        CompositeItem = 18,
        ItemContract = 19,
        HoldingTax = 21,
        Discount = 22,
        GeneratedEconomicTax = 23,
        PaymentFee = 24
    }
}
