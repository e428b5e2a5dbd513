using RalnoRa.Utils;

namespace RalnoRa.Business
{
    /// <summary>
    /// Kinds of composite items the sale rules tell apart (an item's CompositeType). Standard is the
    /// plain composite; variants and price-dependent composites have no stored kind of their own
    /// yet, so they take values no stored item holds.
    /// </summary>
    public static class CompositeTypes
    {
        public const CompositeType Standard = CompositeType.Composite;
        public const CompositeType Variant = (CompositeType)4;
        public const CompositeType Dependent_Price_And_Available = (CompositeType)5;
    }
}
