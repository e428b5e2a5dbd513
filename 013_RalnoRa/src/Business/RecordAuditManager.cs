using System;
using System.Data;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Interfaces;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    /// <summary>
    /// Writes the transaction audit log (table RecordAudit, when the advanced flag
    /// UseTransactionAuditLog is set): which record was created, changed or deleted, when, by
    /// which user and on which terminal.
    /// </summary>
    public static class RecordAuditManager
    {
        public enum Operations
        {
            Created,
            Updated,
            Deleted
        }

        public static void AddNewRecord(DbUniversal database, object entity, Operations operation)
        {
            if (entity == null)
                return;

            string identifier = entity is IRecordAuditEntity auditEntity ? auditEntity.GetEntityIdentifier()
                : entity is DocumentHeaderBE header ? header.DocumentIdentifier
                : entity.ToString();

            database.ExecuteCommand(
                "INSERT INTO RecordAudit (EntityType, EntityIdentifier, Operation, UserId, Terminal, OperationDate) VALUES (@p_entityType, @p_entityIdentifier, @p_operation, @p_userId, @p_terminal, @p_operationDate);",
                new IDbDataParameter[]
                {
                    database.CreateParameter("@p_entityType", entity.GetType().Name),
                    database.CreateParameter("@p_entityIdentifier", identifier),
                    database.CreateParameter("@p_operation", (int)operation),
                    database.CreateParameter("@p_userId", SystemSettings.CurrentUser?.Id ?? 0),
                    database.CreateParameter("@p_terminal", IniFile.Terminal),
                    database.CreateParameter("@p_operationDate", DateTime.Now)
                });
        }
    }
}
