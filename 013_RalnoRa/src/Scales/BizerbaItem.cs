/*
 * One item record for the scale's item file; BizerbaSendItemsFunction fills every property, most
 * of them with constant values.
 */
namespace RalnoRa.Scales
{
    public class BizerbaItem
    {
        public BizerbaStatus Status { get; set; }
        /// <summary>
        /// GetListItems puts the item's PLU in both ProdutNumber and ItemNumber.
        /// </summary>
        public int ProdutNumber { get; set; }
        public int ItemNumber { get; set; }
        public int Department { get; set; }
        public int ItemGroup { get; set; }
        public string EAN { get; set; }
        /// <summary>
        /// Price in hundredths: GetListItems turns 8.50 into 850, truncating any further decimals.
        /// </summary>
        public int Price { get; set; }
        public int Tare { get; set; }
        public int Validity { get; set; }
        public int AdicionalText1 { get; set; }
        public int AdicionalText2 { get; set; }
        public int AdicionalText3 { get; set; }
        public int AdicionalText4 { get; set; }
        public BizerbaYesNo ChangeBasePrice { get; set; }
        /// <summary>
        /// Weight for items of the weight type, Unit for all other items.
        /// </summary>
        public BizerbaItemType ItemType { get; set; }
        public int FixedWeight { get; set; }
        public string Logo { get; set; }
        public string ItemDescription { get; set; }
        public int TextField1 { get; set; }
        public int TextField2 { get; set; }
        public int TextField3 { get; set; }
        public int TextField4 { get; set; }
        public int TextField5 { get; set; }
        public int TextField6 { get; set; }
        public int TextField7 { get; set; }
        public int TextField8 { get; set; }
        public int TextField9 { get; set; }
        public int TextField10 { get; set; }
        public int CodeContent { get; set; }
        public int CodeStructure { get; set; }
        public BizerbaPriceType PriceType { get; set; }
        public int ExtraPrice { get; set; }
        public string LabelParameter { get; set; }
        public string CodeType { get; set; }
    }
}
