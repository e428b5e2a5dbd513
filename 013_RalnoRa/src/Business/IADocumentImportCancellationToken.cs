/*
 * Pairs a CancellationTokenSource with an OperationId and an optional ChannelId.
 * DocumentImporterManager looks these up by channel and cancels or removes them by operation id.
 * The source may be null or replaced later. Token then falls back to CancellationToken.None and
 * IsCancellationRequested to false, and disposal releases the source once.
 */
using System;
using System.Threading;

namespace RalnoRa.Business
{
    /// <summary>
    /// Controls cancellation for operations in DocumentImporterManager.
    /// </summary>
    public sealed class IADocumentImportCancellationToken : IDisposable
    {
        private bool _disposedValue;
        /// <summary>
        /// Owned by this object and disposed with it. Null after disposal.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        public string ChannelId { get; }
        public Guid OperationId { get; }
        public CancellationToken Token => _cancellationTokenSource?.Token ?? CancellationToken.None;

        /// <summary>
        /// An empty channel id means EndOperation has no channel to close.
        /// </summary>
        public IADocumentImportCancellationToken(Guid operationId, CancellationTokenSource cts) : this(operationId, cts, string.Empty)
        { }
        public IADocumentImportCancellationToken(Guid operationId, CancellationTokenSource cts, string channelId)
        {
            OperationId = operationId;
            _cancellationTokenSource = cts;
            ChannelId = channelId;
        }
        public void Cancel() { _cancellationTokenSource?.Cancel(); }
        public bool IsCancellationRequested => _cancellationTokenSource?.IsCancellationRequested ?? false;
        /// <summary>
        /// Replaces the source without disposing the previous one.
        /// </summary>
        public void SetCancellationTokenSource(CancellationTokenSource cts) { _cancellationTokenSource = cts; }
        private void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    _cancellationTokenSource?.Dispose();
                    _cancellationTokenSource = null;
                }

                _disposedValue = true;
            }
        }
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }
}
