namespace RalnoRa.Utils.Printing
{
	/// <summary>
	/// Specifies identifiers to indicate print types.
	/// </summary>
	public enum PrintingType
	{
		/// <summary>
		/// Identifies the txt printing.
		/// </summary>
		Dok	= 0,
		/// <summary>
		/// These values have no display attribute and continue sequentially after Dok.
		/// </summary>
		ListLabel	= 1,
		SyvoVans	= 2
	}
}
