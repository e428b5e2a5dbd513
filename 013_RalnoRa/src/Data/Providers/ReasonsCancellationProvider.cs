using System;
using System.Collections.Generic;

namespace RalnoRa.Data.Providers
{
    /// <summary>
    /// The reasons a line or a document may be cancelled with (table ReasonsCancellation).
    /// </summary>
    public class ReasonsCancellationProvider
    {
        private readonly DbUniversal _currentDb;

        public ReasonsCancellationProvider() : this(Db.CurrentDatabase)
        {
        }

        public ReasonsCancellationProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        public List<Entities.ReasonsCancellationBE> GetAll()
        {
            return _currentDb.ReasonsCancellationSelectAll() ?? new List<Entities.ReasonsCancellationBE>();
        }

        public Entities.ReasonsCancellationBE Get(int id)
        {
            return _currentDb.ReasonsCancellationSelect(id);
        }

        public int Insert(Entities.ReasonsCancellationBE reason)
        {
            return _currentDb.ReasonsCancellationInsert(reason);
        }

        public int Update(Entities.ReasonsCancellationBE reason)
        {
            return _currentDb.ReasonsCancellationUpdate(reason);
        }

        public int Delete(Entities.ReasonsCancellationBE reason)
        {
            return _currentDb.ReasonsCancellationDelete(reason);
        }

        /// <summary>
        /// The reason may be deleted: no cancelled line (the record of cancelled lines,
        /// DocumentsBodysDeleted, nor a document's lines) was cancelled with it.
        /// </summary>
        public bool VerifyDocumentsDeleted(int reasonId)
        {
            return Count("DocumentsBodysDeleted", reasonId) == 0 && Count("DocumentsBodys", reasonId) == 0;
        }

        private long Count(string table, int reasonId)
        {
            object count = _currentDb.ExecuteScalarCommand($"SELECT COUNT(*) FROM {table} WHERE ReasonsCancellation = @p_reason",
                _currentDb.CreateParameter("@p_reason", reasonId));
            return count == null || count == DBNull.Value ? 0 : Convert.ToInt64(count);
        }
    }
}
