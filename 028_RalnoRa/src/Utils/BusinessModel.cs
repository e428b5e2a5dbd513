using System.ComponentModel;

namespace RalnoRa.Utils
{
	/// <summary>
	/// Region codes. Implicit values from 0, so append new ones at the end.
	/// </summary>
	[TypeConverter(typeof(EnumTypeConverter))]
	public enum BusinessModel
	{
		EN_UK,
		PT_AT,
		BR_SPAULO,
		ES_ES,
		PT_AO,
		IT_IT,
		PT_MZ,
		FR_FR,
		/// <summary>No business model chosen (a brand that binds none).</summary>
		POCenterNotBound = -1
	
	}
}
