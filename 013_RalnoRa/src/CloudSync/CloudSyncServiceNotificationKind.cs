/*
 * Sync notification kinds, from plain synchronization through information and warning to error.
 */
using RalnoRa.Utils;

namespace RalnoRa.CloudSync
{
	public enum CloudSyncServiceNotificationKind
	{
		[EnumDisplayName(43608)]
		Synchronization = 0,
		[EnumDisplayName(43609)]
		Information = 1,
		[EnumDisplayName(43610)]
		Warning = 2,
		[EnumDisplayName(43611)]
		Error = 3
	}
}
