using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Windows;
using RalnoRa.Utils.BackgroundProcess;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// The background processes (the main window's progress request): each with its progress, a
    /// cancel button while it runs, its log, and OK to dismiss it once it has ended.
    /// </summary>
    public partial class BackgroundProcessView : DevExpress.Xpf.Core.DXWindow
    {
        private readonly ObservableCollection<BackgroundProcessItem> _processes;

        public BackgroundProcessView(ConcurrentBag<BackgroundProcessItem> processes)
        {
            InitializeComponent();
            Title = Language.Translate(41022);
            uiProcesses.ItemsSource = _processes = new ObservableCollection<BackgroundProcessItem>(processes);
        }

        private static BackgroundProcessItem ItemOf(object sender)
        {
            return (BackgroundProcessItem)((FrameworkElement)sender).DataContext;
        }

        private void DismissClick(object sender, RoutedEventArgs e)
        {
            BackgroundProcessItem item = ItemOf(sender);
            if (item.Process.Status == ProcessStatus.Finish || item.Process.Status == ProcessStatus.Canceled)
            {
                item.DismissCommand.Execute(null);
                _processes.Remove(item);
            }
        }

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            ItemOf(sender).CancelCommand.Execute(null);
        }

        private void ShowLogClick(object sender, RoutedEventArgs e)
        {
            ItemOf(sender).ShowLogCommand.Execute(null);
        }
    }
}
