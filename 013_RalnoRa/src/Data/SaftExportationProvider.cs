using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    /// <summary>
    /// The record of the SAF-T files exported (table SaftExportations).
    /// </summary>
    public class SaftExportationProvider
    {
        private readonly DbUniversal _currentDb;

        public SaftExportationProvider() : this(Db.CurrentDatabase)
        {
        }

        public SaftExportationProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        public bool Save(SaftExportation exportation, bool isNew)
        {
            IDbDataParameter[] parameters =
            {
                _currentDb.CreateParameter("@p_id", exportation.Id),
                _currentDb.CreateParameter("@p_exportDate", exportation.ExportDate),
                _currentDb.CreateParameter("@p_userId", exportation.UserId),
                _currentDb.CreateParameter("@p_terminal", exportation.Terminal),
                _currentDb.CreateParameter("@p_saftVersion", (int)exportation.Version),
                _currentDb.CreateParameter("@p_saftType", (int)exportation.Type)
            };
            return _currentDb.ExecuteCommand(isNew
                ? "INSERT INTO SaftExportations (ExportDate, UserId, Terminal, SaftVersion, SaftType) VALUES (@p_exportDate, @p_userId, @p_terminal, @p_saftVersion, @p_saftType);"
                : "UPDATE SaftExportations SET ExportDate = @p_exportDate, UserId = @p_userId, Terminal = @p_terminal, SaftVersion = @p_saftVersion, SaftType = @p_saftType WHERE Id = @p_id;",
                parameters) > 0;
        }

        /// <summary>Every export, the latest first.</summary>
        public List<SaftExportation> GetAll()
        {
            DataTable table = _currentDb.GetDataTable("SELECT Id, ExportDate, UserId, Terminal, SaftVersion, SaftType FROM SaftExportations ORDER BY ExportDate DESC, Id DESC;");
            if (table == null)
            {
                return new List<SaftExportation>();
            }

            return table.Rows.Cast<DataRow>().Select(row => new SaftExportation
            {
                Id = row.GetValueOrFallback<int>("Id"),
                ExportDate = row.GetValueOrFallback<DateTime>("ExportDate"),
                UserId = row.GetValueOrFallback<int>("UserId"),
                Terminal = row.GetValueOrFallback<int>("Terminal"),
                Version = (SaftPTVersion)row.GetValueOrFallback<int>("SaftVersion"),
                Type = (SaftExportation.SaftType)row.GetValueOrFallback<int>("SaftType")
            }).ToList();
        }

        /// <summary>
        /// A SAF-T file of the documents issued (invoicing, full or simplified) was exported already.
        /// </summary>
        public bool AlreadyExported()
        {
            object count = _currentDb.ExecuteScalarCommand("SELECT COUNT(*) FROM SaftExportations WHERE SaftType IN (@p_invoicing, @p_simplified);",
                _currentDb.CreateParameter("@p_invoicing", (int)SaftExportation.SaftType.Invoicing),
                _currentDb.CreateParameter("@p_simplified", (int)SaftExportation.SaftType.SimplifiedInvoicing));
            return count != null && count != DBNull.Value && Convert.ToInt64(count) > 0;
        }
    }
}
