namespace RalnoRa.Utils.Printing
{
	/// <summary>
	/// Specifies identifiers to indicate print export formats.
	/// </summary>
	public enum ExportFormats
	{
		/// <summary>
		/// Identifies the pdf export format.
		/// </summary>
		PDF = 0,
		/// <summary>
		/// Identifies the rich html export format.
		/// </summary>
		HTML = 1,
		/// <summary>
		/// Identifies the rich text export format.
		/// </summary>
		RTF = 2
	}
}
