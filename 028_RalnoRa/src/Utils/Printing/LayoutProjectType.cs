namespace RalnoRa.Utils.Printing
{
	/// <summary>
	/// Specifies identifiers to indicate Layout Project Types.
	/// </summary>
	public enum LayoutProjectType
	{
		/// <summary>
		/// Specifies to create a label document in the Layout Editor.
		/// </summary>
		[EnumDisplayName(30725)]
		Label = 1,
		/// <summary>
		/// Specifies to create a list document in the Layout Editor.
		/// </summary>
		[EnumDisplayName(30726)]
		List = 2,
		/// <summary>
		/// Specifies to create a fannze card document in the Layout Editor.
		/// </summary>
		[EnumDisplayName(30727)]
		Card = 3,
		/// <summary>
		/// Specifies a text document layout (.dok), printed by the coupon printers.
		/// </summary>
		Document = 4,
		/// <summary>
		/// The slip a cash movement is printed on at the closure printer (the ledger's talon list).
		/// </summary>
		Miverio = List
	};
}
