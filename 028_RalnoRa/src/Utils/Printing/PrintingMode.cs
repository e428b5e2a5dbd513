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
		Export = 2048,

		// The names the back office's screens give the same modes: straight to the printer (labels
		// included), a view of the result only, a PDF export.
		Direct = Print,
		Immediately = Print,
		Printing = Print,
		Printer = Print,
		Bitmap = Print,
		ModifyLabel = Print,
		ModifyRegion = Print,
		SaveRegionByEntityKey = Print,
		ViewOnly = Preview,
		PdfExport = Export,
		// A report exported to the file LayoutName names (the matching-accounts mail attachments).
		Report = Export,
		Silent = Print
	}
}
