using RalnoRa.Entities;

namespace RalnoRa.GC.Core.Model
{
    /// <summary>
    /// What the price changes setup chose: the kind of listing (SelectedSetupOption) and the
    /// document, item and entity filters the cost changes are read with.
    /// </summary>
    public class ItemPriceChangesSetupVars : ItemCostChangeCriteria
    {
        public ItemPricesChangesSetupOption SelectedSetupOption { get; set; }
    }
}
