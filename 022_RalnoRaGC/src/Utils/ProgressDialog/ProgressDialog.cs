using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace RalnoRa.GC.Utils.ProgressDialog
{
    /// <summary>
    /// A modal window with the operation's label and a running progress bar, shown over its owner
    /// while the operation runs away from the screen's thread; it closes when the operation ends
    /// and tells how it ended (its error, when it failed).
    /// </summary>
    public class ProgressDialog : Window
    {
        private ProgressDialogResult _result;

        private ProgressDialog(Window owner, string label)
        {
            Owner = owner;
            Title = label;
            WindowStartupLocation = owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStyle = WindowStyle.ToolWindow;
            var panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(new TextBlock { Text = label, Margin = new Thickness(0, 0, 0, 8) });
            panel.Children.Add(new ProgressBar { IsIndeterminate = true, Width = 300, Height = 16 });
            Content = panel;
        }

        /// <summary>Runs the operation on a background worker while the dialog is shown.</summary>
        public static ProgressDialogResult Execute(Window owner, string label, Action operation)
        {
            var dialog = new ProgressDialog(owner, label);
            var worker = new BackgroundWorker();
            worker.DoWork += (sender, e) => operation();
            worker.RunWorkerCompleted += (sender, e) => dialog.Finish(new ProgressDialogResult(e));
            dialog.Loaded += (sender, e) => worker.RunWorkerAsync();
            dialog.ShowDialog();
            return dialog._result;
        }

        /// <summary>
        /// As Execute, the operation on a thread of its own in a single-threaded apartment (work
        /// that needs one, as the exports that build grids or use the clipboard).
        /// </summary>
        public static ProgressDialogResult ExecuteSTA(Window owner, string label, Action operation)
        {
            var dialog = new ProgressDialog(owner, label);
            var thread = new Thread(() =>
            {
                Exception error = null;
                try
                {
                    operation();
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                dialog.Dispatcher.BeginInvoke((Action)(() => dialog.Finish(new ProgressDialogResult(new RunWorkerCompletedEventArgs(null, error, false)))));
            });
            thread.SetApartmentState(ApartmentState.STA);
            dialog.Loaded += (sender, e) => thread.Start();
            dialog.ShowDialog();
            return dialog._result;
        }

        private void Finish(ProgressDialogResult result)
        {
            _result = result;
            Close();
        }
    }
}
