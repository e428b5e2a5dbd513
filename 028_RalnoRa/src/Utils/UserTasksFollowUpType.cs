using System;
using Newtonsoft.Json;
using System.ComponentModel;

namespace RalnoRa.Utils
{
	/// <summary>
	/// Specifies identifiers to indicate a User Task's Follow up Type.
	/// </summary>
	[TypeConverter(typeof(EnumTypeConverter))]
	public enum UserTasksFollowUpType:int
	{
		/// <summary>
		/// Values are sequential, not bit flags. None is 0, the default of an unset field, and is
		/// distinct from NoDate (5).
		/// </summary>
		[EnumDisplayName(39014)]
			None	= 0x00,
		[EnumDisplayName(39015)]
			Today	= 0x01,
		[EnumDisplayName(39016)]
			Tomorrow	= 0x02,
		[EnumDisplayName(39017)]
			ThisWeek	= 0x03,
		[EnumDisplayName(39018)]
			NextWeek	= 0x04,
		[EnumDisplayName(39019)]
			NoDate	= 0x05,
		[EnumDisplayName(39020)]
			Custom	= 0x06,

		// How the task is followed up (the task's summary reads FollowUp as one of these).
			Call	= 0x07,
			Visit	= 0x08,
			Show	= 0x09,
			Demonstration	= 0x0A,
			Email	= 0x0B,
			Mailing	= 0x0C,
			Other	= 0x0D
	}
}
