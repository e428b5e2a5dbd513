/*
 * Kinds of cloud sync service work. Display attributes take numbers rather than text, and
 * Synchronization uses the same number as the notification kind of that name.
 */
using RalnoRa.Utils;

namespace RalnoRa.CloudSync
{
	public enum CloudSyncServiceCategory
	{
		[EnumDisplayName(37204)]
		Entities = 0,
		[EnumDisplayName(46391)]
		Accumulated = 1,
		[EnumDisplayName(46392)]
		Login = 2,
		[EnumDisplayName(46393)]
		UploadSaft = 3,
		[EnumDisplayName(46409)]
		Recalculation = 4,
		[EnumDisplayName(43608)]
		Synchronization = 5,
		[EnumDisplayName(46410)]
		TableConfiguration = 6
	}
}
