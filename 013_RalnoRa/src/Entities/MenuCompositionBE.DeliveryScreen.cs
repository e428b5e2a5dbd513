namespace RalnoRa.Entities
{
    public partial class MenuCompositionBE
    {
        /// <summary>
        /// Equal choices of the menu are grouped into one line.
        /// </summary>
        public bool IsGroupable { get; set; }

        public decimal OriginalRetailPrice { get; set; }

        /// <summary>
        /// A copy with its own complements' list (the items in it are shared), so the copy's list
        /// can be changed without touching this line's.
        /// </summary>
        public MenuCompositionBE DeepClone()
        {
            MenuCompositionBE copy = Clone();
            copy.ComplementsList = ComplementsList != null ? new System.Collections.Generic.List<ItemBE>(ComplementsList) : new System.Collections.Generic.List<ItemBE>();
            return copy;
        }

        /// <summary>
        /// Whether the line is a remark typed on the menu screen: such remarks are saved as items whose key is
        /// "_{terminal}_{unique id}".
        /// </summary>
        public bool IsItemObservation()
        {
            return !string.IsNullOrEmpty(ItemId) && ItemId.StartsWith("_");
        }

        /// <summary>
        /// The delivery screen's names of the line: its level (as a number and as text), whether
        /// a choice is required, and the family of a family line ("G" and the family's Id for an
        /// ItemId ending in FAMI_Id, empty for an item line).
        /// </summary>
        public int ProductLineLevel => LineLevel;

        public string ProductLineId => LineLevel.ToString();

        public Utils.YesOrNoEnum IsMandatory => ItemRequired ? Utils.YesOrNoEnum.YES : Utils.YesOrNoEnum.NO;

        public string ItemGroupId => ItemId != null && ItemId.Contains("FAMI_") ? "G" + ItemId.Substring(ItemId.IndexOf("FAMI_") + 5) : string.Empty;
    }
}
