namespace RalnoRa.Utils
{
	/// <summary>
	/// Specifies identifiers to indicate a User Task's Permission.
	/// </summary>
	public enum UserTaskPermission:int
	{
		/// <summary>
		/// Values are powers of two so they combine bitwise; View plus EditTasks gives 3.
		/// </summary>
		[EnumDisplayName(39023)]
		None			= 0x00,
		[EnumDisplayName(39024)]
		View			= 0x01,
		[EnumDisplayName(39025)]
		EditTasks		= 0x02,
		[EnumDisplayName(39026)]
		EditProjects	= 0x04
	}
}
