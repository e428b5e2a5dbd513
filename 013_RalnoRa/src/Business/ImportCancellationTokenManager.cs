/*
 * Keeps a thread-safe registry of cancellation tokens for running document imports, each keyed by
 * a fresh Guid and optionally tied to a hub channel id. Callers Create an entry, look it up by
 * operation id or channel id, and cancel or remove it. Cancel leaves the entry in place, while
 * Remove and RemoveAndCancel take it out. Both disposal paths cancel every registered token and
 * clear the registry. The async path first waits a bounded time for entries to disappear.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    public sealed class ImportCancellationTokenManager : IDisposable, IAsyncDisposable
    {
        /// <summary>
        /// Keyed by the Guid generated in Create, so keys never collide and TryAdd cannot fail for
        /// a new entry.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, IADocumentImportCancellationToken> _importerIACancelTokens = new ConcurrentDictionary<Guid, IADocumentImportCancellationToken>();        
        private bool _disposedValue;

        /// <summary>
        /// Cancels the matching import but keeps its entry, so later lookups still find it; returns
        /// false for an unknown id.
        /// </summary>
        public bool Cancel(Guid operationId)
        {
            if (_importerIACancelTokens.TryGetValue(operationId, out IADocumentImportCancellationToken token))
            {
                token.Cancel();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Cancels every token and passes each non-blank channel id to the callback. A single try
        /// surrounds the loop, so an exception in one callback is logged and the remaining tokens
        /// are left uncancelled.
        /// </summary>
        public void CancelAndClose(Action<string> closeCommunicationChannelXDGC)
        {
            try
            {
                foreach (IADocumentImportCancellationToken item in _importerIACancelTokens.Values)
                {
                    item.Cancel();

                    if (!string.IsNullOrWhiteSpace(item.ChannelId))
                    {
                        closeCommunicationChannelXDGC(item.ChannelId);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        /// <summary>
        /// The caller keeps ownership of the CancellationTokenSource; the returned token carries
        /// the new operation id that is needed for the id-based calls.
        /// </summary>
        public IADocumentImportCancellationToken Create(CancellationTokenSource cts, string channelId)
        {
            Guid operationId = Guid.NewGuid();
            var importToken = new IADocumentImportCancellationToken(operationId, cts, channelId);

            _importerIACancelTokens.TryAdd(operationId, importToken);

            return importToken;
        }

        public IADocumentImportCancellationToken Get(Guid operationId)
        {
            _importerIACancelTokens.TryGetValue(operationId, out IADocumentImportCancellationToken result);
            return result;
        }

        /// <summary>
        /// Linear scan that returns the first entry with an exactly equal channel id, or null for a
        /// blank id or no match.
        /// </summary>
        public IADocumentImportCancellationToken Get(string channelId)
        {
            if (string.IsNullOrWhiteSpace(channelId)) return null;

            return _importerIACancelTokens.Values.FirstOrDefault(x => x.ChannelId == channelId);
        }

        public void Remove(Guid operationId)
        {
            _importerIACancelTokens.TryRemove(operationId, out _);
        }

        /// <summary>
        /// Removes before cancelling, so only the caller that wins the removal cancels the token
        /// and receives it.
        /// </summary>
        public bool RemoveAndCancel(Guid operationId, out IADocumentImportCancellationToken token)
        {

            if (_importerIACancelTokens.TryRemove(operationId, out token))
            {
                token.Cancel();
                return true;
            }

            return false;
        }


        public ImportCancellationTokenManager()
        {

        }

        /// <summary>
        /// Only the disposing path cancels and clears; a call with false, as made from
        /// DisposeAsync, just marks the instance disposed.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    try
                    {
                        Cancel();
                        _importerIACancelTokens.Clear();
                    }
                    catch (Exception ex)
                    {
                        Log.Write(ex);
                    }
                }

                _disposedValue = true;
            }            
        }

        private void Cancel()
        {
            foreach (var iaCancelTokens in _importerIACancelTokens.Values)
            {
                iaCancelTokens.Cancel();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        public async ValueTask DisposeAsync()
        {
            await DisposeAsyncCore().ConfigureAwait(false);

            Dispose(false);

            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Gives other code up to five waits of 400 ms, 2000 ms in all, to remove entries after
        /// cancellation. The wait ends early once the registry is empty, and whatever remains is
        /// cleared afterwards.
        /// </summary>
        private async ValueTask DisposeAsyncCore()
        {
            // Passo 1: Cancelar tokens atuais
            Cancel();

            // Passo 2: Aguardar desconexões sem bloquear thread
            for (int iCounter = 0; _importerIACancelTokens.Count > 0 && iCounter < 5; iCounter++)
            {
                await Task.Delay(400);
            }

            // Passo 3: Limpar recursos
            _importerIACancelTokens.Clear();
        }
    }
}
