using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Newtonsoft.Json;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    /// <summary>
    /// The e-mail uses (table EmailConfigurationUsage): the layout is kept as JSON, the recipients
    /// separated by ';'. A use is looked up for the user first, then for the terminal, then for
    /// the whole company.
    /// </summary>
    public class EmailConfigurationUsageProvider
    {
        private const string Columns = "Select EntityTypeId, EntityId, FunctionId, EmailConfigurationId, Layout, Recipients From EmailConfigurationUsage";

        private readonly DbUniversal _currentDb;

        public EmailConfigurationUsageProvider() => _currentDb = Db.CurrentDatabase;

        public EmailConfigurationUsageProvider(DbUniversal context) => _currentDb = context ?? Db.CurrentDatabase;

        /// <summary>
        /// The use of the function for the current employee and terminal.
        /// </summary>
        public EmailConfigurationUsage Get(FunctionsMailling function)
        {
            return Get(GlobalVars.GlobalEmployeeNumber, IniFile.Terminal, function);
        }

        /// <summary>
        /// The use of the function for the user, else for the terminal, else the company's; null
        /// when none is set.
        /// </summary>
        public EmailConfigurationUsage Get(int userId, int terminalId, FunctionsMailling function)
        {
            return Get(EmailEntityType.User, userId.ToString(), function)
                ?? Get(EmailEntityType.Terminal, terminalId.ToString(), function)
                ?? Get(EmailEntityType.General, "0", function);
        }

        public EmailConfigurationUsage Get(EmailEntityType entityType, string entityId, FunctionsMailling function)
        {
            DataTable table = _currentDb.GetDataTable(Columns + " Where EntityTypeId = @p_type And EntityId = @p_id And FunctionId = @p_function;",
                _currentDb.CreateParameter("@p_type", (int)entityType),
                _currentDb.CreateParameter("@p_id", entityId ?? string.Empty),
                _currentDb.CreateParameter("@p_function", (int)function));
            return table == null || table.Rows.Count == 0 ? null : Read(table.Rows[0]);
        }

        /// <summary>
        /// A use of the e-mail account itself (a scheduled task's notices): no layout or fixed
        /// recipients; null when the account does not exist.
        /// </summary>
        public EmailConfigurationUsage Get(Guid emailConfigurationId)
        {
            return new EmailConfigurationProvider(_currentDb.Connection()).Get(emailConfigurationId) == null ? null
                : new EmailConfigurationUsage { EmailConfigurationId = emailConfigurationId };
        }

        /// <summary>
        /// Every use set for the company, a terminal or a user.
        /// </summary>
        public List<EmailConfigurationUsage> GetAll(EmailEntityType entityType, string entityId)
        {
            DataTable table = _currentDb.GetDataTable(Columns + " Where EntityTypeId = @p_type And EntityId = @p_id Order By FunctionId;",
                _currentDb.CreateParameter("@p_type", (int)entityType),
                _currentDb.CreateParameter("@p_id", entityId ?? string.Empty));
            return table == null ? new List<EmailConfigurationUsage>() : table.Rows.Cast<DataRow>().Select(Read).ToList();
        }

        /// <summary>
        /// Writes the use, replacing the one of the same owner and function.
        /// </summary>
        public bool Save(EmailConfigurationUsage usage, bool isNew)
        {
            IDbDataParameter[] parameters =
            {
                _currentDb.CreateParameter("@p_type", (int)usage.EntityType),
                _currentDb.CreateParameter("@p_id", usage.EntityId ?? string.Empty),
                _currentDb.CreateParameter("@p_function", (int)usage.Function),
                _currentDb.CreateParameter("@p_configuration", usage.EmailConfigurationId.ToString()),
                _currentDb.CreateParameter("@p_layout", JsonConvert.SerializeObject(usage.Layout)),
                _currentDb.CreateParameter("@p_recipients", string.Join(";", usage.Recipients ?? new List<string>()))
            };
            _currentDb.ExecuteCommand("Delete From EmailConfigurationUsage Where EntityTypeId = @p_type And EntityId = @p_id And FunctionId = @p_function;", parameters);
            return _currentDb.ExecuteCommand("Insert Into EmailConfigurationUsage (EntityTypeId, EntityId, FunctionId, EmailConfigurationId, Layout, Recipients) " +
                                             "Values (@p_type, @p_id, @p_function, @p_configuration, @p_layout, @p_recipients);", parameters) > 0;
        }

        public bool Delete(EmailConfigurationUsage usage)
        {
            return _currentDb.ExecuteCommand("Delete From EmailConfigurationUsage Where EntityTypeId = @p_type And EntityId = @p_id And FunctionId = @p_function;",
                _currentDb.CreateParameter("@p_type", (int)usage.EntityType),
                _currentDb.CreateParameter("@p_id", usage.EntityId ?? string.Empty),
                _currentDb.CreateParameter("@p_function", (int)usage.Function)) > 0;
        }

        public bool Save(List<EmailConfigurationUsage> usages)
        {
            return usages.All(usage => Save(usage, false));
        }

        private static EmailConfigurationUsage Read(DataRow row)
        {
            EmailConfigurationUsage usage = new EmailConfigurationUsage
            {
                EntityType = (EmailEntityType)Convert.ToInt32(row["EntityTypeId"]),
                EntityId = row["EntityId"].ToString(),
                Function = (FunctionsMailling)Convert.ToInt32(row["FunctionId"]),
                EmailConfigurationId = Guid.TryParse(row["EmailConfigurationId"].ToString(), out Guid id) ? id : Guid.Empty,
                Recipients = row.IsNull("Recipients") ? new List<string>()
                    : row["Recipients"].ToString().Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).ToList()
            };
            if (!row.IsNull("Layout") && !string.IsNullOrWhiteSpace(row["Layout"].ToString()))
                usage.Layout = JsonConvert.DeserializeObject<EngineLayout>(row["Layout"].ToString()) ?? new EngineLayout();
            return usage;
        }
    }
}
