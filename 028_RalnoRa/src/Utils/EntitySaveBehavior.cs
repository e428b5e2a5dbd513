/*
 * Save behaviors numbered 1 to 3, so 0 names no member.
 */
namespace RalnoRa.Utils
{
	public enum EntitySaveBehavior
	{
		[EnumDisplayName(31869)]
		KeepCurrent = 1,
		[EnumDisplayName(31870)]
		CreateNew = 2,
		Close = 3
	}
}
