using System.ComponentModel;

namespace RalnoRa.Utils
{
	/// <summary>
	/// System and User are hidden from browsable lists.
	/// </summary>
	public enum DashboardOption
	{
		[EnumDisplayName ("Sistema")]
		[Browsable(false)]
		System = 1,
		[EnumDisplayName ("Oculto")]
		Hidden = 2,
		[Browsable(false)]
		[EnumDisplayName ("Utilizador")]
		User = 3,
		[EnumDisplayName ("Definições Gerais")]
		Universal = 4
	}
}
