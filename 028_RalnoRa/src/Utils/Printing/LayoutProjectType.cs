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
		/// A layout for the web (the default kind of a new print layout).
		/// </summary>
		Web = 5,
		/// <summary>
		/// A layout for mobile devices.
		/// </summary>
		Mobile = 6,
		/// <summary>
		/// Avery label sheets (a PDF filled label by label).
		/// </summary>
		EtiquetasAvery = 7,
		/// <summary>
		/// The text of a short message.
		/// </summary>
		Sms = 8,
		/// <summary>
		/// A layout for any record (the task window offers these and the tasks' own).
		/// </summary>
		General = 9,
		/// <summary>
		/// A layout of a user task.
		/// </summary>
		Task = 10,
		/// <summary>
		/// The slip a cash movement is printed on at the closure printer (the ledger's talon list).
		/// </summary>
		Miverio = List,
		/// <summary>
		/// Free content written by the user (the mailing's own e-mail text instead of a template).
		/// </summary>
		Generic = 11
	};
}
