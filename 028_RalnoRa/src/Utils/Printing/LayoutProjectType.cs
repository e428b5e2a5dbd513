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
		/// A layout for any record (the task window offers these and the tasks' own).
		/// </summary>
		General = 9,
		/// <summary>
		/// A layout of a user task.
		/// </summary>
		Task = 10
	};
}
