using System;
using System.Collections.Generic;

namespace RalnoRa.Framework.Search
{
	/// <summary>
	/// Provides a way to gather and convert data from an object to an object to be indexed, and vice-versa.
	/// </summary>
	public interface ILuceneSearchEntityProvider
	{
		/// <summary>
		/// Gets the <see cref="Type"/> identifier of this entity provider.
		/// </summary>
		Type Id { get; }

		/// <summary>
		/// Gets all <see cref="EntityIndexData"/> from the given entity.
		/// </summary>
		/// <param name="Entity">The entity to get the index data from.</param>
		/// <returns>An <see cref="EntityIndexData"/> object with the data to be indexed.</returns>
		EntityIndexData GetIndexData(object Entity);

		/// <summary>
		/// Gets the identifier of a given entity.
		/// </summary>
		/// <param name="Entity">The entity to get the identifier.</param>
		/// <returns>A string representing the identifier for the given entity.</returns>
		string GetEntityId(object Entity);

		/// <summary>
		/// Converts an <see cref="EntityIndexData"/> data type into an entity.
		/// </summary>
		/// <param name="Values">An <see cref="EntityIndexData"/> with the data to be converted in an entity.</param>
		/// <returns>An entity with the indexed data of type <see cref="Type"/> corresponding to the <see cref="Id"/> of this entity provider.</returns>
		object ConvertToEntity(EntityIndexData Values);

		/// <summary>
		/// Gets all the <see cref="EntityIndexData"/> to build or rebuild the indexer engine.
		/// </summary>
		/// <returns>A list of all entities with the data to build an entire indexer engine.</returns>
		List<EntityIndexData> GetIndexData();
		
		/// <summary>
		/// Gets whether to build this index on application startup or not.
		/// </summary>
		bool BuildOnStartup { get; }
	}
}
