/*
 * A modal waiting window built from a WaitingDialogViewModel and controlled by the
 * CancellationTokenSource returned from the static Show methods. Cancelling that source closes the
 * dialog. The dialog is closed directly when the cancelling thread owns it, and through its
 * dispatcher otherwise. Depending on WaitingWithMessagePump, the dialog runs either on the
 * application's UI dispatcher or on its own dedicated STA thread. The constructor applies size,
 * font and label-width options from the view model after the XAML is loaded.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Schedulers;
using DevExpress.Xpf.Bars;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Framework;
using DevExpress.Xpf.Core;

namespace RalnoRa.GC.Utils.WaitingDialog
{
    public partial class WaitingDialog : DXWindow
    {
        public WaitingDialog(WaitingDialogViewModel viewModel)
        {
            _viewModel = viewModel;
            // The view model receives the creating thread's context. On a fresh STA thread without
            // one, a DispatcherSynchronizationContext for that thread is created instead.
            _viewModel.SetSyncContext(SynchronizationContext.Current ?? new DispatcherSynchronizationContext());
            DataContext = _viewModel;

            InitializeComponent();

            Topmost = _viewModel.Options.Topmost;

            SetupWindowSize();
            SetupFontSizes();
            SetupTextLabelMaxWidth();

            // Closing the window, by cancellation or by the cancel button, detaches the view model
            // from its notifier.
            Closed += (_, _) =>
            {
                _viewModel.UnsubscribeWaitingNotifier();
            };
        }

        /// <summary>
        /// The caller must cancel the returned source to close the dialog. The cancel options set
        /// closeOnCancel to true and run cancelAction when the button is pressed.
        /// </summary>
        public static CancellationTokenSource ShowWaitingDialog(string caption = null, bool topmost = true, Action cancelAction = null)
        {
            return StartNewWaitingDialogTask(new WaitingDialogViewModel(new WaitingDialogOptions()
            {
                WaitingMessage = caption,
                Topmost = topmost,
                CancelOptions = ValueTuple.Create<bool?, bool, Action>(null, true, cancelAction)
            }));
        }

        public static CancellationTokenSource ShowWaitingDialog(WaitingDialogOptions waitingOptions)
        {
            return StartNewWaitingDialogTask(new WaitingDialogViewModel(waitingOptions));
        }

        public static CancellationTokenSource ShowNotifiableWaitingDialog(WaitingDialogOptions waitingOptions, WaitingNotifier waitingNotifier)
        {
            return StartNewWaitingDialogTask(new WaitingDialogViewModel(waitingOptions, waitingNotifier));
        }


        public static void ShowWaitingDialog(Delegate method, params object[] args)
        {
            ShowWaitingDialog(string.Empty, method, args);
        }

        // erfordert UIThread
        public static void ShowWaitingDialog(string caption, Delegate method, params object[] args)
        {
            var cancellationTokenSource = StartNewWaitingDialogTask(new WaitingDialogViewModel(new WaitingDialogOptions { WaitingMessage = caption }));

            try
            {
                // Runs the work synchronously on the calling thread's dispatcher at ContextIdle
                // priority. The dialog is cancelled after success and also before any exception is
                // rethrown.
                Dispatcher.CurrentDispatcher.Invoke(method, DispatcherPriority.ContextIdle, args);
            }
            catch
            {
                cancellationTokenSource.Cancel();
                throw;
            }

            cancellationTokenSource.Cancel();
        }

        private static CancellationTokenSource StartNewWaitingDialogTask(WaitingDialogViewModel viewModel)
        {
            var cancellationTokenSource = new CancellationTokenSource();
            var cancellationToken = cancellationTokenSource.Token;

            // With a message pump, the dialog is posted to the application's UI dispatcher.
            // Otherwise it gets its own STA thread with a separate dispatcher, so it stays
            // responsive while the UI thread is busy.
            if (viewModel.Options.WaitingWithMessagePump)
                ShowDialogOnUIThreadFromSta(() => ShowDialog(viewModel, cancellationToken), cancellationToken);
            else
                ShowDialogOnStaThread(() => ShowDialog(viewModel, cancellationToken), cancellationToken);

            return cancellationTokenSource;
        }

        /// <summary>
        /// Each call creates a scheduler with one STA thread. ShowDialog's modal loop occupies that
        /// thread until the dialog closes. If the token is already cancelled, the task never
        /// starts.
        /// </summary>
        private static void ShowDialogOnStaThread(Action showDialogAction, CancellationToken cancellationToken)
        {
            Task.Factory.StartNew(() =>
            {
                showDialogAction();
            }, cancellationToken, TaskCreationOptions.None, new StaTaskScheduler(1));
        }

        private static void ShowDialogOnUIThreadFromSta(Action showDialogAction, CancellationToken cancellationToken)
        {
            Task.Factory.StartNew(() =>
            {
                // The STA task only posts the dialog action to the UI dispatcher and returns at
                // once.
                Application.Current.Dispatcher.BeginInvoke(showDialogAction);
            }, cancellationToken, TaskCreationOptions.None, new StaTaskScheduler(1));
        }

        private static void ShowDialog(WaitingDialogViewModel viewModel, CancellationToken cancellationToken)
        {
            var dialog = new WaitingDialog(viewModel);

            // If cancellation already happened, Register runs the callback immediately on this
            // thread. The check below then skips ShowDialog, so an early Cancel never leaves a
            // dialog open.
            cancellationToken.Register(() => CancellationCallback(dialog));

            // ensure the dialog is not displayed when the task has already been cancelled
            if (cancellationToken.IsCancellationRequested)
                return;

            dialog.ShowDialog();
        }

        /// <summary>
        /// The token callback runs on whatever thread calls Cancel, so closing is marshalled to the
        /// dialog's own dispatcher when needed.
        /// </summary>
        private static void CancellationCallback(WaitingDialog dialog)
        {
            Action dialogAction = () =>
            {
                if (dialog == null)
                    return;

                dialog.Close();
            };

            //if executing thread is UIThread immediately execute action, else schedule it
            if (dialog.Dispatcher.CheckAccess())
                dialogAction();
            else
                dialog.Dispatcher.BeginInvoke(dialogAction);
        }

        private void SetupWindowSize()
        {
            // A zero dimension means size to content in that dimension. For example, Width 400
            // with Height 0 gives SizeToContent.Height, and both zero gives WidthAndHeight.
            SizeToContent = _viewModel.Options switch
            {
                { Width: 0, Height: 0 } => SizeToContent.WidthAndHeight,
                { Width: 0 } => SizeToContent.Width,
                { Height: 0 } => SizeToContent.Height,
                _ => SizeToContent.Manual
            };

            Width = _viewModel.Options.Width;
            Height = _viewModel.Options.Height;
        }

        private void SetupFontSizes()
        {
            // A null option keeps the font size defined in XAML.
            TextLabel.FontSize = _viewModel.Options.TextFontSize ?? TextLabel.FontSize;
            CancelButton.FontSize = _viewModel.Options.TextFontSize ?? CancelButton.FontSize;
            Title.FontSize = _viewModel.Options.TitleFontSize ?? Title.FontSize;
        }

        private void SetupTextLabelMaxWidth()
        {
            // When width follows content, the label is not capped. Otherwise, with Width 400 and a
            // cancel button 80 wide, MaxWidth becomes 400 − 60 − 80 = 260.
            if (SizeToContent is SizeToContent.Width or SizeToContent.WidthAndHeight)
                return;

            const int margins = 60;
            TextLabel.MaxWidth = Width - margins - CancelButton.Width;
        }

        /// <summary>
        /// The cancel action runs first. The window then closes only if closeOnCancel is set. The
        /// returned token source is not cancelled here.
        /// </summary>
        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            _viewModel.Options.CancelOptions.Item3?.Invoke();

            if (_viewModel.Options.CancelOptions.Item2)//closeOnCancel
            {
                this.Close();
            }
        }


        /// <summary>
        /// Assigned once in the constructor before InitializeComponent, so bindings see it as the
        /// DataContext.
        /// </summary>
        readonly WaitingDialogViewModel _viewModel;
    }
}
