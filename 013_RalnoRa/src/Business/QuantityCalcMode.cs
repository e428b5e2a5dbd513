using RalnoRa.Utils;

namespace RalnoRa.Business
{
    /// <summary>An item's quantity calculation mode by the names the line rules use (values of ItemQuantityCalcMode).</summary>
    public static class QuantityCalcMode
    {
        /// <summary>The quantity is taken as typed (no weight calculation).</summary>
        public const ItemQuantityCalcMode Quantity = ItemQuantityCalcMode.Default;
        public const ItemQuantityCalcMode KerbWeight = ItemQuantityCalcMode.KerbWeight;
        public const ItemQuantityCalcMode FixedWeightByVolume = ItemQuantityCalcMode.FixedWeightByVolume;
    }
}
