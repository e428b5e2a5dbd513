/*
 * Turns entities into EntityIndexData and back, either one entity at a time or for all entities at
 * once. Each provider is identified by its Type Id.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Entities;

namespace RalnoRa.Framework.Search
{
    public interface ISearchEntityProvider
	{		
		Type Id { get; }
		EntityIndexData GetIndexData (object Entity);
		string GetEntityId (object Entity);
		object ConvertToEntity (EntityIndexData Values);
		List<EntityIndexData> GetIndexData ();
		bool BuildOnStartup {get;}
	}
}
