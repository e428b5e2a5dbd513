/*
 * Advanced settings panel for the cloud console, bound to a view model passed in and kept for
 * later calls. The hosting window calls OK_Button_Clicked or Cancel_Button_Clicked and passes
 * itself so the panel can set its DialogResult. OK validates first, then saves, and shows a
 * message either way. Cancel closes with false and then reloads the advanced settings through the
 * view model.
 */
using System.ComponentModel;
using System.Windows.Controls;
using DevExpress.Xpf.Core;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using static RalnoRa.Utils.Localization;

namespace Views
{
    /// <summary>
    /// Interaction logic for XDCloudAdvancedSettingsView.xaml
    /// </summary>
    public partial class XDCloudAdvancedSettingsView : UserControl, INotifyPropertyChanged
    {
        private readonly XDCloudConsoleViewModel _viewModel;

        #region Constructor
        public XDCloudAdvancedSettingsView(XDCloudConsoleViewModel viewModel)
        {
            _viewModel = viewModel;
            DataContext = _viewModel;
            InitializeComponent();
        }
        #endregion

        #region Internal Methods
        internal void Cancel_Button_Clicked(DXWindow window)
        {
            window.DialogResult = false;
            // The view model is shared with the caller, so settings are fetched again after a
            // cancel.
            _viewModel.GetAdvancedSettings();
        }

        internal void OK_Button_Clicked(DXWindow window)
        {
            (bool status, string mess) = _viewModel.ValidateAdvancedSetting();
            // Saving is tried only after validation passes; if validation passes but saving fails,
            // the message shown is the one validation returned.
            if (status && _viewModel.SaveAdvancedSetting())
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Information,
                    RalnoRa.Utils.Localization.Language.Translate(46881), RalnoRa.Utils.Localization.Language.Translate(46882));
                window.DialogResult = true;
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Stop,
                    RalnoRa.Utils.Localization.Language.Translate(46881), mess);
            }
        }
        #endregion

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
