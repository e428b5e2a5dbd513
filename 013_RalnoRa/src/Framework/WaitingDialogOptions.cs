/*
 * Configures and drives a waiting dialog. WaitingDialogOptions holds layout, text and behaviour
 * settings with one rule: setting its cancel options fills in a missing Enable flag from whether a
 * cancel action was given. WaitingNotifier lets the code doing the work change the dialog's
 * message, title and cancel action, enable or disable its cancel button, and show or hide it. Each
 * of these raises an event through the inherited ExecuteActionAndPostIfNeeded helper. EndWaiting
 * cancels the token source in Cts, which the owner must set for cancellation to reach anyone.
 */
using System;
using System.Threading;
using RalnoRa.Utils;

namespace RalnoRa.Framework
{
    public class WaitingDialogOptions
    {
        /// <summary>
        /// Backing field that stores the cancel options after the setter has filled in Enable.
        /// </summary>
        private (bool? Enable, bool AllowEscapeBindKey, Action CancelAction) _cancelOptions;

        public int Width { get; set; }

        public int Height { get; set; }

        public string Title { get; set; }

        public string WaitingMessage { get; set; }

        public ItemGroupOrientation Orientation { get; set; }

        public double? TextFontSize { get; set; }

        public double? TitleFontSize { get; set; }

        /// <summary>
        /// Escape-key closing, the spinner and topmost are on unless a caller turns them off.
        /// </summary>
        public bool CanCloseWithEscapeBindKey { get; set; } = true;

        public bool WithSpinner { get; set; } = true;

        public bool Topmost { get; set; } = true;

        public (bool? Enable, bool AllowEscapeBindKey, Action CancelAction) CancelOptions
        {
            // Before any assignment, the default tuple has a null Enable. After an assignment,
            // Enable is never null.
            get => _cancelOptions;
            set
            {
                // An explicit Enable is kept; otherwise Enable is true only when CancelAction is
                // set. For example, (null, false, action) is stored as (true, false, action), and
                // (null, true, null) as (false, true, null).
                _cancelOptions = (value.Enable ?? (value.CancelAction is not null), value.AllowEscapeBindKey, value.CancelAction);
            }
        }

        public bool WaitingWithMessagePump { get; set; }
    }
    /// <summary>
    /// Represents an observer that waits, normally, on a separate thread, that is an only-one client. 
    /// It delegates quite the whole work to another entity. 
    /// </summary>
    public class WaitingNotifier : DispatchingNotifier
    {
        #region Events

        public event Action<string> WaitingMessageChanged;

        public event Action<string> TitleMessageChanged;

        /// <summary>
        /// Handlers receive the new cancel action, which may be null.
        /// </summary>
        public event Action<Action> CancelActionChanged;

        public event Action CancelButtonEnabled;

        public event Action CancelButtonDisabled;

        public event Action DialogShown;

        public event Action DialogHidden;
        #endregion

        #region Cts
        public CancellationTokenSource Cts { get; set; }
        #endregion

        ~WaitingNotifier()
        {
            // Only disposes Cts; any pending cancellation must come from EndWaiting.
            Cts?.Dispose();
        }

        public void ChangeWaitingMessage(string message)
        {
            ExecuteActionAndPostIfNeeded(WaitingMessageChanged, message);
        }

        public void ChangeTitleMessage(string title)
        {
            ExecuteActionAndPostIfNeeded(TitleMessageChanged, title);
        }

        public void ChangeCancelAction(Action cancelAction)
        {
            ExecuteActionAndPostIfNeeded(CancelActionChanged, cancelAction);
        }

        public void EnableCancelButton()
        {
            ExecuteActionAndPostIfNeeded(CancelButtonEnabled);
        }

        public void DisableCancelButton()
        {
            ExecuteActionAndPostIfNeeded(CancelButtonDisabled);
        }

        public void ShowDialog()
        {
            ExecuteActionAndPostIfNeeded(DialogShown);
        }

        public void HideDialog()
        {
            ExecuteActionAndPostIfNeeded(DialogHidden);
        }

        /// <summary>
        /// Sends the cancellation request to the interested calling client.
        /// </summary>
        public void EndWaiting()
        {
            ExecuteActionAndPostIfNeeded(() =>
            {
                // Nothing is cancelled if Cts was never set.
                Cts?.Cancel();
            });
        }
    }
}
