using System;
using RalnoRa.Entities;

namespace RalnoRa.Data
{
    /// <summary>
    /// The communications sent to the entities (table EntityComunicationLog, the names its report reads).
    /// </summary>
    public class EntityCommunicationLogProvider
    {
        private readonly DbUniversal _currentDb;

        public EntityCommunicationLogProvider() => _currentDb = Db.CurrentDatabase;

        public EntityCommunicationLogProvider(DbUniversal context) => _currentDb = context ?? Db.CurrentDatabase;

        public bool Save(EntityCommunicationLog log)
        {
            if (log.Guid == Guid.Empty)
                log.Guid = Guid.NewGuid();
            return _currentDb.ExecuteCommand("Insert Into EntityComunicationLog (Guid, KeyId, ComunicationType, SendDate, SendedTo, Subject, ComunicationDescriptor) " +
                                             "Values (@p_guid, @p_keyId, @p_type, @p_sendDate, @p_sendedTo, @p_subject, @p_descriptor);",
                _currentDb.CreateParameter("@p_guid", log.Guid.ToString()),
                _currentDb.CreateParameter("@p_keyId", log.KeyId),
                _currentDb.CreateParameter("@p_type", (int)log.Type),
                _currentDb.CreateParameter("@p_sendDate", log.SendDate),
                _currentDb.CreateParameter("@p_sendedTo", log.SendedTo),
                _currentDb.CreateParameter("@p_subject", log.Subject),
                _currentDb.CreateParameter("@p_descriptor", log.ComunicationDescriptor)) > 0;
        }
    }
}
