using System;
using System.Windows;
using System.Windows.Input;
using DevExpress.Xpf.Core;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using RalnoRa.GC.Utils.WaitingDialog;
using RalnoRa.Utils;
using RalnoRa.ViewModel;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// General Setting view
    /// </summary>
    public partial class AGTGeneralSettingsView : DXWindow
	{

        /// <summary>
        /// the view model
        /// </summary>
        private readonly AgtGeneralSettingsViewModel _viewModel;

        /// <summary>
        /// Initialize a new instance of this class 
        /// </summary>
        public AGTGeneralSettingsView( )
        {
            new DXToolWindow(this, new DXToolWindowStyle());
            InitializeComponent();
            _viewModel = new AgtGeneralSettingsViewModel();
            _viewModel.CloseViewRequest += CloseViewRequest;
            _viewModel.ExecuteWithWaitingDialog += ExecuteWaitingAction;

            // The view model must exist before this runs, and it runs before DataContext is set,
            // so the Production radio button picks up the initial value on first binding.
            DetermineEnvironmentFromBaseUrl( );


            // Assigned last, after event handlers and the environment flag are in place, so
            // bindings never read a half-initialized view model.
            DataContext = _viewModel;
        }

        /// <summary>
        /// Skip to next field instead of just marking the field as valid
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Return is handled; other keys pass through. With IsDefault on OK, Return may
            // also trigger OK depending on routing.
            if (e.Key != Key.Return) return;
            FocusNext();
        }

        private void FocusNext()
        {
            var tRequest = new TraversalRequest(FocusNavigationDirection.Next);

            // Does nothing when no element holds keyboard focus or the focused element is not a
            // UIElement.
            if (Keyboard.FocusedElement is UIElement keyboardFocus)
                keyboardFocus.MoveFocus(tRequest);
        }

        /// <summary>
        /// Ok click event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OkClick(object sender, RoutedEventArgs e)
        {
            // The window is not closed here; closing depends on the view model raising
            // CloseViewRequest.
            _viewModel.SaveConfig();
        }

        /// <summary>
        /// Cancel click event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CancelClick(object sender, RoutedEventArgs e)
        {
            // Close DialogResult false
            DialogResult = false;
            // Setting DialogResult throws unless the window was shown with ShowDialog.
            Close();
        }

        /// <summary>
        /// Close view request
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CloseViewRequest(object sender, EventArgs e)
        {
            Close();
        }



        private void TestAgtKeyPairClick(object sender, RoutedEventArgs e)
        {
            _viewModel.TestCommunication();
        }

        /// <summary>
        /// Decides the actual environment determined by the configured base url and sets it as active
        /// </summary>
        public void DetermineEnvironmentFromBaseUrl()
        {
            // Only Production is bound; Homologation shares the radio group, so setting
            // IsProduction to false leaves Homologation as the checked choice.
            if (GlobalVars.GlobalAGTSettings.IsBaseUrl)
            {
                _viewModel.IsProduction = true;
            }
            else
            {
                _viewModel.IsProduction = false;
            }
        }

        /// <summary>
        /// Call from Viewmodel to run an action behind the waiting dialog
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExecuteWaitingAction(object sender, ExecuteWithWaitingDialogEventArgs e)
        {
            WaitingDialog.ShowWaitingDialog(e.ActionTitle, e.Action);
        }


    }
}
