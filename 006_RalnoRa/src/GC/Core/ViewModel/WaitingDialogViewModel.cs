using System;
using System.Threading;
using RalnoRa.Framework;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The waiting dialog's state (022 WaitingDialog): its options, the title and message shown and
    /// whether cancel is enabled. A WaitingNotifier, when given, changes them from the working
    /// thread; the changes are posted to the dialog's thread (SetSyncContext).
    /// </summary>
    public class WaitingDialogViewModel : BindableBase
    {
        private readonly WaitingNotifier _notifier;
        private SynchronizationContext _syncContext;
        private string _title;
        private string _waitingMessage;
        private bool _cancelEnabled;

        public WaitingDialogViewModel(WaitingDialogOptions options) : this(options, null)
        {
        }

        public WaitingDialogViewModel(WaitingDialogOptions options, WaitingNotifier waitingNotifier)
        {
            Options = options;
            _title = options.Title;
            _waitingMessage = options.WaitingMessage;
            _cancelEnabled = options.CancelOptions.Enable == true;
            _notifier = waitingNotifier;
            if (_notifier != null)
            {
                _notifier.WaitingMessageChanged += OnWaitingMessageChanged;
                _notifier.TitleMessageChanged += OnTitleMessageChanged;
                _notifier.CancelActionChanged += OnCancelActionChanged;
                _notifier.CancelButtonEnabled += OnCancelButtonEnabled;
                _notifier.CancelButtonDisabled += OnCancelButtonDisabled;
            }
        }

        public WaitingDialogOptions Options { get; }

        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value, nameof(Title)); }
        }

        public string WaitingMessage
        {
            get { return _waitingMessage; }
            set { SetProperty(ref _waitingMessage, value, nameof(WaitingMessage)); }
        }

        public bool CancelEnabled
        {
            get { return _cancelEnabled; }
            set { SetProperty(ref _cancelEnabled, value, nameof(CancelEnabled)); }
        }

        /// <summary>The context of the dialog's thread, where the notifier's changes are applied.</summary>
        public void SetSyncContext(SynchronizationContext syncContext)
        {
            _syncContext = syncContext;
        }

        public void UnsubscribeWaitingNotifier()
        {
            if (_notifier == null)
                return;
            _notifier.WaitingMessageChanged -= OnWaitingMessageChanged;
            _notifier.TitleMessageChanged -= OnTitleMessageChanged;
            _notifier.CancelActionChanged -= OnCancelActionChanged;
            _notifier.CancelButtonEnabled -= OnCancelButtonEnabled;
            _notifier.CancelButtonDisabled -= OnCancelButtonDisabled;
        }

        private void OnWaitingMessageChanged(string message) => Post(() => WaitingMessage = message);

        private void OnTitleMessageChanged(string title) => Post(() => Title = title);

        private void OnCancelButtonEnabled() => Post(() => CancelEnabled = true);

        private void OnCancelButtonDisabled() => Post(() => CancelEnabled = false);

        private void OnCancelActionChanged(Action cancelAction)
        {
            Post(() =>
            {
                Options.CancelOptions = (null, Options.CancelOptions.AllowEscapeBindKey, cancelAction);
                CancelEnabled = Options.CancelOptions.Enable == true;
            });
        }

        private void Post(Action action)
        {
            if (_syncContext == null)
                action();
            else
                _syncContext.Post(_ => action(), null);
        }
    }
}
