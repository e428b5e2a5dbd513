using System.ComponentModel;

namespace RalnoRa.Utils
{
	/// <summary>
	/// NotMovement is 0 and the default.
	/// </summary>
	[TypeConverter(typeof(EnumTypeConverter))]
	public enum EmployeMovementType
	{
		NotMovement = 0,
		InMovement = 1,
		OutMovement = 2
	}
}
