namespace RalnoRa
{
    /// <summary>
    /// Item types (int constants) by the number stored in ItemBE.ItemType and DocumentBodyBE.ItemType, under the names
    /// of the table and export code (the numbers agree with RalnoRa.Utils.ItemType and ItemTypeEnum).
    /// </summary>
    public static class ItemTypes
    {
        public const int Sample = 0;
        public const int SingleQuantityMenu = 1;
        public const int Series = 2;
        public const int ComplementMenu = 3;
        public const int ComboMenu = 4;
        public const int Service = 5;
        public const int ServiceMenu = 5;
        public const int CatalogComboMenu = 6;
        public const int MultipleQuantityMenu = 7;
        public const int ShipmentCost = 10;
        public const int Freight = 10;
        public const int SUPLEMENTO_DE_QUANTIDADES = 11;
        public const int Comment = 12;
        public const int OpenEconomicTax = 15;
        public const int CashierMovementIncome = 16;
        public const int CashierMovementCost = 17;
        public const int CompositeItem = 18;
        public const int ItemContract = 19;
        public const int HoldingTax = 21;
        public const int Discount = 22;
        public const int GeneratedEconomicTax = 23;
        public const int PaymentFee = 24;
        /// <summary>Items sold by time (RalnoRa.Utils.ItemType.Time).</summary>
        public const int ItemTime = 2;
        /// <summary>Subtitle lines: a heading in the document, no tax (RalnoRa.Utils.ItemType.PizzaSubtitle).</summary>
        public const int SubTitle = 7;
        /// <summary>The balance line that opens an insurance deductible document pair (the deductible item, RalnoRa.Utils.ItemType.InsuranceDeductible).</summary>
        public const int InitialBalance = 14;
    }
}
