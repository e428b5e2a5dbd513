/*
 * Lists geo-localizable entities, updates one entity's coordinates, and sends a message to reload
 * a data list.
 */
using System.Collections.Generic;
using RalnoRa.Entities;

namespace RalnoRa.Framework
{
    public interface IGeoLocalize
    {

        List<IEntityGeoLocalize> AllEntities { get; }
        void UpdateGeoCoordinates(IEntityGeoLocalize entity);
        void SendReloadDataListMessage();
    }


}
