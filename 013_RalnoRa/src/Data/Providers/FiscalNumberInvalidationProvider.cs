using System;
using System.Collections.Generic;
using System.Data;
using RalnoRa.Entities.Brazil;
using RalnoRa.Entities.Brazil.NFe;
using RalnoRa.Utils;

namespace RalnoRa.Data.Providers
{
    /// <summary>
    /// Reads and writes the fiscalnumberinvalidations table: the ranges of NF-e/NFC-e numbers
    /// voided at SEFAZ (inutilização). Failures are logged and rethrown.
    /// </summary>
    public class FiscalNumberInvalidationProvider
    {
        private readonly DbUniversal _currentDb;

        public FiscalNumberInvalidationProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        /// <summary>
        /// Inserts the record (isNew, which sets its Id) or updates the row with its Id.
        /// </summary>
        public bool Save(FiscalNumberInvalidation invalidation, bool isNew)
        {
            string query = isNew
                ? @"INSERT INTO fiscalnumberinvalidations (AuthorizationDate, ProtocolNumber, StartNumber, EndNumber, DocType, SerieId, Environment, Justification, Terminal, UserId)
                    VALUES (@p_authorizationDate, @p_protocolNumber, @p_startNumber, @p_endNumber, @p_docType, @p_serieId, @p_environment, @p_justification, @p_terminal, @p_userId);"
                : @"UPDATE fiscalnumberinvalidations SET AuthorizationDate = @p_authorizationDate, ProtocolNumber = @p_protocolNumber,
                    StartNumber = @p_startNumber, EndNumber = @p_endNumber, DocType = @p_docType, SerieId = @p_serieId, Environment = @p_environment,
                    Justification = @p_justification, Terminal = @p_terminal, UserId = @p_userId WHERE Id = @p_id;";

            try
            {
                bool saved = _currentDb.ExecuteCommand(query,
                    _currentDb.CreateParameter("@p_id", invalidation.Id),
                    _currentDb.CreateParameter("@p_authorizationDate", invalidation.AuthorizationDate),
                    _currentDb.CreateParameter("@p_protocolNumber", invalidation.ProtocolNumber),
                    _currentDb.CreateParameter("@p_startNumber", invalidation.StartNumber),
                    _currentDb.CreateParameter("@p_endNumber", invalidation.EndNumber),
                    _currentDb.CreateParameter("@p_docType", (int)invalidation.DocType),
                    _currentDb.CreateParameter("@p_serieId", invalidation.SerieId),
                    _currentDb.CreateParameter("@p_environment", (int)invalidation.Environment),
                    _currentDb.CreateParameter("@p_justification", invalidation.Justification),
                    _currentDb.CreateParameter("@p_terminal", invalidation.Terminal),
                    _currentDb.CreateParameter("@p_userId", invalidation.UserId)) > 0;

                if (saved && isNew)
                {
                    invalidation.Id = Convert.ToInt32(_currentDb.ExecuteScalarCommand("SELECT MAX(Id) FROM fiscalnumberinvalidations;"));
                }
                return saved;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        public List<FiscalNumberInvalidation> GetAll()
        {
            var result = new List<FiscalNumberInvalidation>();
            try
            {
                DataTable table = _currentDb.GetDataTable("SELECT * FROM fiscalnumberinvalidations;");
                if (table == null)
                {
                    return result;
                }

                foreach (DataRow row in table.Rows)
                {
                    result.Add(new FiscalNumberInvalidation
                    {
                        Id = row.GetValueOrFallback<int>("Id"),
                        AuthorizationDate = row.GetValueOrFallback<DateTime>("AuthorizationDate"),
                        ProtocolNumber = row.GetValueOrFallback<string>("ProtocolNumber"),
                        StartNumber = row.GetValueOrFallback<int>("StartNumber"),
                        EndNumber = row.GetValueOrFallback<int>("EndNumber"),
                        DocType = (BRDocumentType)row.GetValueOrFallback<int>("DocType"),
                        SerieId = row.GetValueOrFallback<int>("SerieId"),
                        Environment = (NfeEnvironment)row.GetValueOrFallback<int>("Environment"),
                        Justification = row.GetValueOrFallback<string>("Justification"),
                        Terminal = row.GetValueOrFallback<int>("Terminal"),
                        UserId = row.GetValueOrFallback<int>("UserId")
                    });
                }
                return result;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }
    }
}
