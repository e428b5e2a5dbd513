using System.Collections.Generic;
using RalnoRa.Entities;

namespace RalnoRa.Framework
{
	/// <summary>
	/// Supplies the entities that carry geographic coordinates and updates them one at a time.
	/// </summary>
	public interface IGeoLocalize
	{
		List<IEntityGeoLocalize> AllEntities { get; }
		void UpdateGeoCoordinates(IEntityGeoLocalize entity);

        /// <summary>
        /// Frequesta a lista actual de entidades que têm locações geor definidas para ser reconstruida.
        /// </summary>
        void SendReloadDataListMessage();
	}
}
