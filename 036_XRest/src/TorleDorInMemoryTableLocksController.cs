using System;
using System.Collections.Concurrent;
using System.Linq;
using RalnoRa.Business;
using RalnoRa.Entities;
using static RalnoRa.Utils.Localization;

namespace XRest
{
    /// <summary>
    /// Garante que as mesas do XD Pay não fiquem bloqueadas por muito tempo caso o terminal pare de responder
    /// Tem uma rotina que automaticamente a cada 2 minutos libera as mesas bloqueadas há mais tempo que o limite
    /// </summary>
    internal class TorleDorInMemoryTableLocksController : IDisposable
    {
        private System.Threading.Timer _expiredLocksCleanUpTimer;
        
        /// <summary>
        /// Se uma mesa passar 10 minutos bloqueada (minutos em _expirationTimeInMinutes)
        /// o processo automático vai desbloqueá-la automaticamente
        /// </summary>
        private const int _expirationTimeInMinutes = 10;

        /// <summary>
        /// Guarda a lista de mesas e seus locks em memória
        /// </summary>
        private ConcurrentDictionary<int, TorleDorTable> _tables = new ConcurrentDictionary<int, TorleDorTable>();

        internal TorleDorInMemoryTableLocksController()
        {
            // The first sweep runs 12 minutes after creation, and later sweeps run every 2
            // minutes. An expired table can therefore stay held for up to about 2 minutes past the
            // 10-minute limit.
            _expiredLocksCleanUpTimer = new System.Threading.Timer(CleanUpExpiredLocks, null, TimeSpan.FromMinutes(_expirationTimeInMinutes + 2), TimeSpan.FromMinutes(2));
        }

        private void CleanUpExpiredLocks(object state)
        {
            var now = DateTime.UtcNow;

            if (_tables.Count == 0)
            {
                return;
            }

            var lockedTables = _tables.Where(x =>
                x.Value.State == TorleDorTableState.BlockCardAndCheckSubtotal
                && (now - x.Value.ChangeToCurrentStateAt).TotalMinutes > _expirationTimeInMinutes).ToList();

            if (lockedTables.Count == 0)
            {
                return;
            }

            // One manager with a cloned database is created per sweep, and only when some table
            // has expired.
            var tableManager = new TableManager(RalnoRa.Data.Db.CurrentDatabase.Clone());

            foreach (var kv in lockedTables)
            {
                var value = kv.Value;
                var guid = value.LockOn(false);

                // Another holder has this table, so it is skipped here and checked again on the
                // next sweep.
                if (guid == Guid.Empty)
                {
                    continue;
                }

                if (value.State == TorleDorTableState.BlockCardAndCheckSubtotal)
                {
                    // The state is checked again under the table's own lock, because the table may
                    // have moved on between the snapshot and LockOn.
                    if ((DateTime.UtcNow - value.ChangeToCurrentStateAt).TotalMinutes > _expirationTimeInMinutes)
                    {
                        // A failure to release in the database is ignored. The in-memory state is
                        // still reset so the terminal's table is freed.
                        try
                        {
                            tableManager.MarkBoardExclusivityReleaseLockIfLocksAreEnabled(value.TableId, true);
                        }
                        catch
                        {
                        }

                        value.UpdateState(TorleDorTableState.None, true);
                    }
                }

                value.LockOff(guid);
            }
        }

        private TorleDorTable GetTable(int tableId)
        {
            TorleDorTable tableDTO;
            if (!_tables.TryGetValue(tableId, out tableDTO))
            {
                tableDTO = new TorleDorTable(tableId, _expirationTimeInMinutes);
                // If another thread added the table first, its instance is used, so every caller
                // shares one lock object per table.
                if (!_tables.TryAdd(tableId, tableDTO))
                {
                    _tables.TryGetValue(tableId, out tableDTO);
                }
            }

            return tableDTO;
        }

        /// <summary>
        /// Tenta obter o lock relacionado a table.
        /// </summary>
        /// <param name="tableId">Identificador da mesa</param>
        /// <param name="throwExceptionOnLockFailure">Se true, uma exceção será disparada caso a mesa esteja bloqueada</param>
        /// <param name="table">Mesa que teve o lock adquirido, caso tenha ocorrido com sucesso</param>
        /// <returns>Identificador de sessão do lock (Guid.Empty caso não tenha sido possível travar a mesa)</returns>
        internal Guid TableLockOn(int tableId, bool throwExceptionOnLockFailure, out TorleDorTable table)
        {
            table = null;
            // Tables are created on first request and are never removed from the dictionary.
            var tableObj = GetTable(tableId);
            var guid = tableObj.LockOn(false);

            // On failure, with no exception requested, this returns Guid.Empty and table stays
            // null.
            if (guid != Guid.Empty)
            {
                table = tableObj;
            }
            else if (throwExceptionOnLockFailure)
            {
                throw new MobileException(811,
                            Language.Translate(43309, new[] { "TorleDor" }), string.Empty, tableId);
            }

            return guid;
        }

        #region IDisposable
        private bool _disposedValue;

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    // descartar estado gerenciado (objetos gerenciados)
                    _expiredLocksCleanUpTimer?.Dispose();
                    _tables?.Clear();
                }

                // definir campos grandes como nulos
                _expiredLocksCleanUpTimer = null;
                // After Dispose the dictionary is null, so no other member may be called.
                _tables = null;
                _disposedValue = true;
            }
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            // Não altere este código. Coloque o código de limpeza em "Dispose(bool disposing)".
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
        #endregion IDisposable
    }

}
