/*
 * Login modes numbered 0 to 2. WindowsAuthentication is the default.
 */
namespace RalnoRa.Utils
{
	public enum AuthenticationMode
	{
		[EnumDisplayName (38633)]
		WindowsAuthentication = 0,
		[EnumDisplayName (38634)]
		SqlServer = 1,
		[EnumDisplayName (38635)]
		MixedMode = 2
	}
}
