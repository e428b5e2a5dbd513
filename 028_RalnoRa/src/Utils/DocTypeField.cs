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
		HeaderIdGuid = 4,
		// The document type's KeyId (its model), as the document converter names it.
		MODEL_TYPE = KeyId
	}
}
