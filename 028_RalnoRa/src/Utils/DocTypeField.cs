using System.ComponentModel;

namespace RalnoRa.Utils
{
	/// <summary>
	/// Values start at 1, so 0 matches no member.
	/// </summary>
	[TypeConverter(typeof(EnumTypeConverter))]
	public enum DocTypeField
	{
		[EnumDisplayName (37562)]
		KeyId = 1,
		[EnumDisplayName (37029)]
		Id = 2,
		[EnumDisplayName (37563)]
		Guid = 3,
		HeaderIdGuid = 4
	}
}
