/*
 * Delivery stages 0 to 3, each with a display name. Expedition is the default.
 */
using System.ComponentModel;

namespace RalnoRa.Utils
{
	[TypeConverter(typeof(EnumTypeConverter))]
	public enum DeliveryStatus
	{
		[EnumDisplayName (30154)]
		Expedition = 0,
		[EnumDisplayName (30155)]
		Delivery = 1,
		[EnumDisplayName (30156)]
		Closed = 2,
		[EnumDisplayName (30157)]
		Canceled = 3
	}
}
