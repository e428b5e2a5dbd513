using System;
using System.ComponentModel;
using System.Windows;
using DevExpress.Xpf.Core;
using RalnoRa.GC.Core.ViewModel;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// The progress of applying an imported file (SwiftImportApplyView runs it on its own thread): the view model's
    /// progress and row count come from the worker's thread; Cancel cancels the request's token.
    /// </summary>
    public partial class SwiftImportApplyProgressView : DXWindow
    {
        private readonly SwiftImportAppyProgressEventArgs _args;

        public SwiftImportApplyProgressView(SwiftImportAppyProgressEventArgs args)
        {
            _args = args;
            InitializeComponent();
            uiMessage.Text = args.Message;
            uiProgressBar.Maximum = Math.Max(1, args.Maximum);
        }

        public void ViewModel_SetProgressMaximum(object sender, ItemCostEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() => uiProgressBar.Maximum = Math.Max(1, e.Value)));
        }

        public void ViewModel_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() => uiProgressBar.Value = Math.Min(uiProgressBar.Maximum, e.ProgressPercentage)));
        }

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            uiCancel.IsEnabled = false;
            _args.CancellationToken?.Cancel();
        }
    }
}
