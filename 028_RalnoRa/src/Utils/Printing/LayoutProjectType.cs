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
		/// Free content written by the user (the mailing's own e-mail text instead of a template).
		/// </summary>
		Generic = 11
	};
}
