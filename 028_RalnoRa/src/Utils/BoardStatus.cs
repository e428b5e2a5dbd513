/*
 * Board states take implicit values, from NeverOpened at 0 through Finalized at 9, and are
 * followed by alias names. Aliases share a value, so a switch can hold only one case per value,
 * and ToString on such a value may return any of its names.
 */
using System.ComponentModel;

namespace RalnoRa.Utils
{
	[TypeConverter(typeof(EnumTypeConverter))]
		public enum BoardStatus{ 
		[EnumDisplayName(30144)]
		NeverOpened, 
		[EnumDisplayName(30145)]
		WithMovement, 
		[EnumDisplayName(30146)]
		Closed, 
		[EnumDisplayName(30147)]
		SubTotal, 
		[EnumDisplayName(30148)]
		Activated,
		Disabled,
		StandBy,
		Dirty,
		InPreferences,
		Finalized,
		Free = NeverOpened,
		FREE = NeverOpened,
		Freetable = NeverOpened,
		Available = NeverOpened,
		None = NeverOpened,
		Open = WithMovement,
		OPEN = WithMovement,
		Busy = WithMovement,
		Occupied = WithMovement,
		WithSales = WithMovement,
		WithConsumption = WithMovement,
		Paid = Closed,
		Partial = SubTotal,
		Subtotal = SubTotal,
		Scont = SubTotal,
		/// <summary>
		/// ACTIVE is WithMovement and INACTIVE is SubTotal. Close is NeverOpened, while CLOSED is
		/// Closed, so check each alias's target before using it.
		/// </summary>
		ACTION = Activated,
		ACTIVE = WithMovement,
		INACTIVE = SubTotal,
		UPDATING = Activated,
		CLOSED = Closed,
		UNRECOGNIZED = NeverOpened,
		Close = NeverOpened
	}
}
