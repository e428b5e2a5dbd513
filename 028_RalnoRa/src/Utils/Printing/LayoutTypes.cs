namespace RalnoRa.Utils.Printing
{
	/// <summary>
	/// Specifies identifiers to indicate layout's documents type.
	/// </summary>
	public enum LayoutTypes
	{
		/// <summary>
		/// Identifies the rich list and label format.
		/// </summary>
		[EnumDisplayName(31104)]
		ListAndLabel = 0,
		/// <summary>
		/// Identifies the rich html format.
		/// </summary>
		Html = 1,
		/// <summary>
		/// Identifies the Short Message Service format.
		/// </summary>
		SMS,
		/// <summary>
		/// A PDF document filled by the program (the Avery label sheets).
		/// </summary>
		Pdf = 3,
		/// <summary>
		/// The list and label layout, as the layout screens name it.
		/// </summary>
		Layout = ListAndLabel,
		/// <summary>
		/// A print layout (list and label).
		/// </summary>
		Print = ListAndLabel,
		/// <summary>
		/// Identifies a layout that prints one record (a user task).
		/// </summary>
		Document = 4,
		/// <summary>
		/// An e-mail layout (the html format).
		/// </summary>
		Email = Html,
		/// <summary>
		/// A report layout sent with an e-mail (list and label).
		/// </summary>
		Report = ListAndLabel
	};
}
