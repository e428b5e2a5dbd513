/*
 * An entity exposing the Guid that identifies it for cloud sync.
 */
using System;
using RalnoRa.Entities;

namespace RalnoRa.CloudSync
{
	public interface ICloudSyncEntity
	{
		Guid SyncGuid { get; }
	}
}
