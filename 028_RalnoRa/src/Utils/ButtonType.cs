using System.ComponentModel;

namespace RalnoRa.Utils
{
	/// <summary>
	/// Implicit values from 0. Inserting a member renumbers every later one.
	/// </summary>
	[TypeConverter(typeof(EnumTypeConverter))]
	public enum ButtonType
	{
		Ok,
		Cancel,
		New,
		Save,
		Delete,
		Edit,
		Exit,
		Print,
		Keyboard,
		Add,
		Remove,
		Find,
		KeyboardWithText,
		FindWithText,
		Copy,
		Yes,
		No,
		Update,
		AirMenu,
		Calculator,
		Help,
		Empty,
		EmptyAlternate,
		Up,
		Down
	}
}
