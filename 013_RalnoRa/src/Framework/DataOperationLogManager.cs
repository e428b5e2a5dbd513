using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Framework
{
    /// <summary>
    /// The data operation log (table DataOperationLog) of the data protection settings: while
    /// GDPR.UseOperationLog is on, each configured operation on a record type that holds personal
    /// data is written with the user, the terminal and the record's key (and the whole record when
    /// FullOperationLog is set).
    /// </summary>
    public static class DataOperationLogManager
    {
        private static Listener _listener;

        /// <summary>The record types the log can be set for: those that hold personal data.</summary>
        public static List<Type> AvailableLogTypes
        {
            get
            {
                return typeof(HasSensitiveDataAttribute).Assembly.GetTypes()
                    .Where(t => t.GetCustomAttributes(typeof(HasSensitiveDataAttribute), false).Length > 0).ToList();
            }
        }

        /// <summary>Registers the saved configuration with the data operations, replacing the earlier one.</summary>
        public static void RegisterFromConfig()
        {
            if (_listener != null)
            {
                DataOperationsManager.Unregister(_listener);
                _listener = null;
            }

            if (GlobalVars.GDPR == null || !GlobalVars.GDPR.UseOperationLog)
            {
                return;
            }

            _listener = new Listener();
            foreach (var config in new ConfigProvider().GetAll<DataOperationLogConfig>("DataOperationLog").Where(c => c.EntityType != null))
            {
                _listener.Configs[config.EntityType] = config;
                DataOperationsManager.Register(_listener, (DataOperations)config.OperationFlags, new List<Type> { config.EntityType });
            }
        }

        private class Listener : IDataOperationListener
        {
            public readonly Dictionary<Type, DataOperationLogConfig> Configs = new Dictionary<Type, DataOperationLogConfig>();

            public void OnCreate(object entity) { Write(entity, DataOperations.Create); }
            public void OnRead(object entity) { Write(entity, DataOperations.Read); }
            public void OnUpdate(object entity) { Write(entity, DataOperations.Update); }
            public void OnDelete(object entity) { Write(entity, DataOperations.Delete); }
            public void OnCheckEdition(EntityCheckMessage message) { }
            public List<Type> GetTypesToListen() { return Configs.Keys.ToList(); }
            public void Dispose() { }

            private void Write(object entity, DataOperations operation)
            {
                if (entity == null || !Configs.TryGetValue(entity.GetType(), out var config))
                {
                    return;
                }

                try
                {
                    var db = Db.CurrentDatabase;
                    db.ExecuteCommand("INSERT INTO DataOperationLog (UserId, Terminal, DataType, OperationFlags, KeyId, OSDate, FullOperationLog, ObjectState) " +
                                      "VALUES (@p_user, @p_terminal, @p_type, @p_operation, @p_key, @p_date, @p_full, @p_state);",
                        db.CreateParameter("@p_user", GlobalVars.GlobalEmployeeNumber),
                        db.CreateParameter("@p_terminal", IniFile.Terminal),
                        db.CreateParameter("@p_type", entity.GetType().Name),
                        db.CreateParameter("@p_operation", (int)operation),
                        db.CreateParameter("@p_key", config.GetKeyId(entity)),
                        db.CreateParameter("@p_date", DateTime.Now),
                        db.CreateParameter("@p_full", config.FullOperationLog),
                        db.CreateParameter("@p_state", config.FullOperationLog ? JsonConvert.SerializeObject(entity) : null));
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                }
            }
        }
    }
}
