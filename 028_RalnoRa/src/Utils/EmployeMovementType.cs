/*
 * Movement kinds 0 to 5, plus aliases: Enter, Apontar and CheckedIn equal InMovement, and
 * DesApontar and CheckedOut equal OutMovement.
 */
using System.ComponentModel;

namespace RalnoRa.Utils
{
	[TypeConverter(typeof(EnumTypeConverter))]
	public enum EmployeMovementType
	{
		NotMovement = 0,
		InMovement = 1,
		OutMovement = 2,
		EmployeeEntry = 3,
		EmployeeExit = 4,
		Login = 5,
		Normal = NotMovement,
		Enter = InMovement,
		Apontar = InMovement,
		CheckedIn = InMovement,
		DesApontar = OutMovement,
		CheckedOut = OutMovement
	}
}
