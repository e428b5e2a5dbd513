using System;
using System.Collections.Generic;
using RalnoRa.Entities;

namespace RalnoRa.Framework
{
    /// <summary>
    /// Receives the create, read, update and delete notifications that DataOperationsManager sends
    /// for the entity types it registered for.
    /// </summary>
    public interface IDataOperationListener : IDisposable
    {
        void OnCreate(object entity);
        void OnRead(object entity);
        void OnUpdate(object entity);
        void OnDelete(object entity);

        /// <summary>Asked whether an entity is being edited here.</summary>
        void OnCheckEdition(EntityCheckMessage message);

        /// <summary>The types listened to when none are given at registration.</summary>
        List<Type> GetTypesToListen();
    }
}
