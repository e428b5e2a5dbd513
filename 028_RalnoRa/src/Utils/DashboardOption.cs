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
		Universal = 4,
		/// <summary>The standard dashboard with only its grids.</summary>
		DashboardXtraGridsOnly = 5,
		// The names the preferences and dashboard screens give them: the standard (system)
		// dashboard, and the user's dynamic dashboard (Preferences.DefaultDynamicDashboard).
		DashboardStandard = System,
		DynamicDashboard = User,
		Dynamic = User
	}
}
