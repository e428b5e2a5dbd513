using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Framework;

namespace RalnoRa.CloudSync
{
    /// <summary>
    /// Sends an entity to the cloud as soon as it is created, changed or deleted here, when the
    /// cloud account syncs single entities (XDCloud.SingleEntitySync) and its type is synchronized.
    /// </summary>
    public class EntityCloudSyncOperationListener : IDataOperationListener
    {
        private readonly EntitiesCloudSyncManager _manager;

        public EntityCloudSyncOperationListener(EntitiesCloudSyncManager manager)
        {
            _manager = manager;
        }

        public void RegisterListeners()
        {
            DataOperationsManager.Register(this, DataOperations.Create | DataOperations.Update | DataOperations.Delete);
        }

        public void Unregister()
        {
            DataOperationsManager.Unregister(this);
        }

        public void OnCreate(object entity) => Sync(entity, DataOperations.Create);

        public void OnRead(object entity)
        {
        }

        public void OnUpdate(object entity) => Sync(entity, DataOperations.Update);

        public void OnDelete(object entity) => Sync(entity, DataOperations.Delete);

        public void OnCheckEdition(EntityCheckMessage message)
        {
        }

        /// <summary>The types that have a cloud table configuration.</summary>
        public List<Type> GetTypesToListen()
        {
            return _manager.SynchronizedTypes;
        }

        public void Dispose()
        {
            Unregister();
        }

        private void Sync(object entity, DataOperations operation)
        {
            var settings = ConfigHelper.Load<RalnoRa.Entities.XDCloud>(RalnoRa.Entities.XDCloud.IConfigId);
            if (settings != null && settings.SingleEntitySync)
                _manager.SyncEntity(entity, operation);
        }
    }
}
