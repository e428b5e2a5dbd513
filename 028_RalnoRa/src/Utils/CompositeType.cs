namespace RalnoRa.Utils
{
    /// <summary>
    /// The numbers are display text ids.
    /// </summary>
    public enum CompositeType
	{
		[EnumDisplayName (39717)]
		Composite= 0,		
		[EnumDisplayName (39751)]
		ProductionComposite = 1,		
		[EnumDisplayName (39752)]
		ProductionDeComposite= 2,
		None = 3,
		ItemList = 4,
		BUNDLE = 5,
		Vouchers = 6,
		/// <summary>An assembled (produced) composite, as the production wizards name it.</summary>
		Composed = ProductionComposite
	}
}
