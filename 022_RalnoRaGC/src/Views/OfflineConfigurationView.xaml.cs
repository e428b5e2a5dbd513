/*
 * Window for editing offline settings through OfflineConfigurationViewModel. After a successful
 * save it can build the offline database for the local terminal while a progress bar counts
 * through seven steps. Status events from the static OfflineDatabaseManager move the bar forward
 * one step at a time. The view model's ProgressBarImportCloseRequest closes the bar and resets the
 * step counter. The window also acts as an IView, raising ViewClosed with its id when it closes,
 * and it colours the connection test label by the test result.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Utils;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.ViewModel;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Lógica de interacción para OfflineConfigurationView.xaml
    /// </summary>
    public partial class OfflineConfigurationView : DXWindow, IView
    {
        private OfflineConfigurationViewModel _viewModel;

        /// <summary>
        /// Next step number shown on the progress bar, out of 7; it starts at 1 and goes back to 1
        /// when the bar is closed.
        /// </summary>
        private int _progress = 1;

        /// <summary>
        /// Created only when the user agrees to initialise the offline database after a save; both
        /// the status handler and the close handler use it.
        /// </summary>
        private GenericProgressBarView _progressBar;

        public OfflineConfigurationView(OfflineConfigurationViewModel viewModel)
        {
            new DXToolWindow(this, new DXToolWindowStyle
            {
                IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/database-delete.png",
                IconPathType = UriKind.Absolute
            });

            InitializeComponent();
            this._viewModel = viewModel;
            this.DataContext = this._viewModel;
            Owner = Application.Current.MainWindow;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            // Subscribes to a static event, so this window stays reachable from
            // OfflineDatabaseManager until the handler is removed when the window closes.
            OfflineDatabaseManager.StatusChanged += this.OfflineDatabaseManager_StatusChanged;
            _viewModel.ProgressBarImportCloseRequest += _viewModel_ProgressBarImportCloseRequest;
            // On close, the first handler raises IView.ViewClosed with this view's id and the
            // second detaches from the static status event.
            Closed += (s, e) => ViewClosed?.Invoke(this, new ViewClosedEventArgs(((IView)this).ViewId));
            Closed += (s, e) => OfflineDatabaseManager.StatusChanged -= this.OfflineDatabaseManager_StatusChanged;
        }

        #region Implementation of IView

        private event EventHandler<ViewClosedEventArgs> ViewClosed;

        event EventHandler<ViewClosedEventArgs> IView.ViewClosed
        {
            add
            {
                // Handlers are always added; they are only removed once ViewClosed already has a
                // subscriber.
                ViewClosed += value;
            }
            remove
            {
                // Removal is skipped when there are no subscribers; otherwise it locks on the
                // current delegate instance.
                if (ViewClosed != null)
                    lock (ViewClosed)
                    {
                        ViewClosed -= value;
                    }
            }
        }

        object IView.Ribbon
        {
            get { return null; }
        }

        string IView.ViewId
        {
            get { return "OfflineConfigurationView"; }
        }

        public WindowTypes Type
        {
            get { return WindowTypes.Entity; }
        }

        public ViewModelBase ViewModel
        {
            get { return _viewModel; }
        }

        void IView.Show()
        {
            Show();
        }

        void IView.Show(object Entity)
        {
            Show();
        }

        void IView.Close()
        {
            Close();
        }

        #endregion Implementation of IView
        private void btSave_Click(object sender, RoutedEventArgs e)
        {

            if (this._viewModel.Save())
            {
                // The database is offered only when the saved terminal is the one set for this
                // machine in IniFile.Terminal and that terminal has offline series.
                if (IniFile.Terminal == this._viewModel.Terminal.Id && this._viewModel.Terminal.HasOfflineSeries)
                {
                    if (MessageDispatcher.Show(Language.Translate(38629), Language.Translate(38520), MessageButton.YesNo,
                                               MessageImage.Question) ==
                        MessageResult.Yes)
                    {
                        _progressBar = new GenericProgressBarView(Application.Current.MainWindow, "PowerON");
                        // The bar opens at step 1 of 7. Because the status handler uses
                        // post-increment, the first status update also shows 1 and leaves 2 for
                        // the next one.
                        _progressBar.SetCurrentProgressValue(_progress, 7, Language.Translate(2));
                        _progressBar.Show();
                        this._viewModel.InitializeOfflineDataBase();
                    }
                }
            }
            // The grid is refreshed whatever the outcome of Save and of the question.
            dataGrid.RefreshData();
        }

        protected void OfflineDatabaseManager_StatusChanged(object sender, OfflineProgressArgs e)
        {
            try
            {
                // Each reported status becomes a text message and moves the bar one step. Any
                // exception while updating is logged and not rethrown, so it does not reach the
                // code that raised the status event.
                string statusMessage = OfflineDatabaseManager.GetStatusMessage(e.Status);
                this._progressBar.SetCurrentProgressValue(_progress++, 7, statusMessage);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        private void _viewModel_ProgressBarImportCloseRequest(object sender, EventArgs e)
        {
            // Resetting to 1 lets the next database initialisation start its bar again from the
            // first step.
            _progress = 1;
            _progressBar.CloseProgressBarView();
        }

        private void btTest_Click(object sender, RoutedEventArgs e)
        {
            var isConnected = this._viewModel.TestConnection();
            if (isConnected)
            {
                lbConnectionTestMesssage.Foreground = Brushes.Green;
            }
            else
            {
                lbConnectionTestMesssage.Foreground = Brushes.Red;
            }
        }

        private void TextEdit_Validate(object sender, ValidationEventArgs e)
        {
            // Only empty text is handled here: the result stays valid and the translated text is
            // set as the error content. Non-empty text is left as the editor decided.
            if (string.IsNullOrEmpty(((TextEditBase)sender).Text))
            {
                e.IsValid = true;
                e.ErrorContent = Language.Translate(44228);
            }
        }
    }
}
