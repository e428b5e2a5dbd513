/*
 * Shows a progress window without a close button for item price changes, bound to its own Message
 * property. The caller supplies the initial maximum and message through the constructor, then
 * attaches the two public handlers to the progress events. Each handler moves onto the progress
 * bar's dispatcher, updates the bar and rebuilds the text, which raises PropertyChanged so
 * bindings to Message refresh.
 */
using DevExpress.Xpf.Core;
using System;
using System.ComponentModel;
using System.Windows;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using static RalnoRa.Utils.Localization;
using System.Windows.Threading;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for ItemPriceChangesProgressDialog.xaml
    /// </summary>
    public partial class ItemPriceChangesProgressDialog : DXWindow, INotifyPropertyChanged
    {
        string _message;
        RalnoRa.GC.Core.ViewModel.ItemPriceProgressEventArgs _eventArgs;
        public ItemPriceChangesProgressDialog(ItemPriceProgressEventArgs eventArgs)
        {
            var dxToolWindow = new DXToolWindow(this, new DXToolWindowStyle() {
                IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/money-update.png",
                IconPathType = UriKind.Absolute,
                CloseButton = false
            });

            InitializeComponent();

            _eventArgs = eventArgs;
            // The window is its own data context, which is why it implements
            // INotifyPropertyChanged for Message.
            this.DataContext = this;

            // Maximum is set before the first SetMessage so the initial text already reports it.
            uiProgressBar.Maximum = eventArgs.Maximum;

            SetMessage();
        }

        private void SetMessage()
        {
            // The message from the constructor's args is kept for the dialog's lifetime; later
            // updates change only the numbers. With Maximum 200 and value 50, the template
            // receives the message, 50 and 200.
            if (!string.IsNullOrEmpty(_eventArgs.Message))
            {
                _message = string.Format(Language.Translate(44141), _eventArgs.Message, uiProgressBar.Value, uiProgressBar.Maximum);
            }
            else
            {
                _message = string.Format(" " + Language.Translate(44142), uiProgressBar.Value, uiProgressBar.Maximum);
            }
            OnPropertyChanged("Message");
        }

        public string Message
        {
            get
            {
                return _message;
            }
        }

        public void ViewModel_SetProgressMaximum(object sender, ItemCostEventArgs e)
        {
            // BeginInvoke queues the update without blocking the raising thread, so these handlers
            // can be called from a worker thread.
            uiProgressBar.Dispatcher.BeginInvoke(new Action(() =>
            {
                uiProgressBar.Maximum = e.Maximum;
                SetMessage();
            }), DispatcherPriority.Normal);
        }

        public void ViewModel_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            uiProgressBar.Dispatcher.BeginInvoke(new Action(() =>
            {
                // ProgressPercentage is used as a raw position against the current Maximum, not as
                // a share of 100.
                uiProgressBar.Value = e.ProgressPercentage;
                SetMessage();
            }), DispatcherPriority.Normal);
        }

        #region Events
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
