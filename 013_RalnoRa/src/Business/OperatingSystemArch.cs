/*
 * Target platforms numbered from 1, so 0 matches no member.
 */
namespace RalnoRa.Business
{
	public enum OperatingSystemArch
	{
		Win32 = 1,
		Win64 = 2,
		Linux32 = 3,
		Linux64 = 4,
		MacOS = 5
	}
}
