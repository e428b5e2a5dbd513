using RalnoRa.Utils;

namespace RalnoRa.Business
{
    /// <summary>
    /// How a composite item's component quantity is set, by the names the line rules use (values of
    /// CompositeDetailQuantityType): a proportional component takes a share of a range.
    /// </summary>
    public static class CompositeQuantityType
    {
        public const CompositeDetailQuantityType Fixed = CompositeDetailQuantityType.Fixed;
        public const CompositeDetailQuantityType Proportional = CompositeDetailQuantityType.Ranged;
        public const CompositeDetailQuantityType Unlimited = CompositeDetailQuantityType.Unlimited;
    }
}
