using System;
using Newtonsoft.Json;
using System.ComponentModel;

namespace RalnoRa.Utils
{
	/// <summary>
	/// Specifies identifiers to indicate a User Task's Priority Type.
	/// </summary>
	[TypeConverter(typeof(EnumTypeConverter))]
	public enum UserTasksPriorityType:int
	{
		/// <summary>
		/// Values rise with urgency from VeryLow 1 to Urgent 5, so numeric comparison orders
		/// priorities. None is 0.
		/// </summary>
		[EnumDisplayName(39008)]
			None	= 0x00,
		[EnumDisplayName(39009)]
			VeryLow	= 0x01,
		[EnumDisplayName(39010)]
			Low	= 0x02,
		[EnumDisplayName(39011)]
			Normal	= 0x03,
		[EnumDisplayName(39012)]
			High	= 0x04,
		[EnumDisplayName(39013)]
			Urgent	= 0x05
	}
}
