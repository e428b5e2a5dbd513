using System;
using System.Collections.Generic;
using System.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    /// <summary>
    /// Reads and writes the log of the functions used (table CommandExecutionLog).
    /// </summary>
    public class CommandExecutionLogProvider
    {
        private readonly DbUniversal _currentDb;

        public CommandExecutionLogProvider() : this(Db.CurrentDatabase)
        {
        }

        public CommandExecutionLogProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        public bool Insert(CommandExecutionLog log)
        {
            return _currentDb.ExecuteCommand(
                "INSERT INTO CommandExecutionLog (UserId, CommandId, ViewId, Terminal, OSDate) VALUES (@p_userId, @p_commandId, @p_viewId, @p_terminal, @p_osDate);",
                _currentDb.CreateParameter("@p_userId", log.UserId),
                _currentDb.CreateParameter("@p_commandId", log.CommandId ?? string.Empty),
                _currentDb.CreateParameter("@p_viewId", log.ViewId ?? string.Empty),
                _currentDb.CreateParameter("@p_terminal", log.Terminal),
                _currentDb.CreateParameter("@p_osDate", log.OSDate)) > 0;
        }

        /// <summary>
        /// The whole log, the latest first.
        /// </summary>
        public List<CommandExecutionLog> GetAll()
        {
            var logs = new List<CommandExecutionLog>();
            DataTable table = _currentDb.GetDataTable("SELECT Id, UserId, CommandId, ViewId, Terminal, OSDate FROM CommandExecutionLog ORDER BY OSDate DESC, Id DESC;");
            foreach (DataRow row in (table ?? new DataTable()).Rows)
            {
                logs.Add(new CommandExecutionLog
                {
                    Id = Convert.ToInt32(row["Id"]),
                    UserId = Convert.ToInt32(row["UserId"]),
                    CommandId = row["CommandId"].ToString(),
                    ViewId = row["ViewId"].ToString(),
                    Terminal = Convert.ToInt32(row["Terminal"]),
                    OSDate = row["OSDate"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(row["OSDate"])
                });
            }
            return logs;
        }

        /// <summary>
        /// Removes what was logged before the given day.
        /// </summary>
        public int DeleteAll(DateTime before)
        {
            return _currentDb.ExecuteCommand("DELETE FROM CommandExecutionLog WHERE date(OSDate) < date(@p_before);",
                _currentDb.CreateParameter("@p_before", before.ToString("yyyy-MM-dd")));
        }
    }
}
