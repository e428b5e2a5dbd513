namespace RalnoRa.Utils.Printing
{
	/// <summary>
	/// Specifies identifiers to indicate print modes.
	/// </summary>
	public enum PrintingMode
	{
		/// <summary>
		/// Identifies the print mode.
		/// </summary>
		Print = 256,
		/// <summary>
		/// Identifies the preview print mode.
		/// </summary>
		Preview = 512,
		/// <summary>
		/// Identifies the export print mode.
		/// </summary>
		Export = 2048
	}
}
