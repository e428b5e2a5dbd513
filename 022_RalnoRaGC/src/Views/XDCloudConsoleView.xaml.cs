/*
 * Hosts the cloud console screen and opens a modal advanced-settings dialog whenever its view
 * model raises RequestAdvancedSettings. The view model becomes the DataContext before
 * InitializeComponent, so XAML bindings resolve against it as soon as they are created.
 * ShowAdvancedOptions only forwards a routed click to the view model's OnRequestAdvancedSettings.
 * The dialog itself is built in the event handler. Close notifies the view model and then raises
 * ViewClosed.
 */
using Microsoft.Web.WebView2.Core;
using System;
using System.Windows;
using Views;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views.CustomControls;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for XDCloudConsoleView.xaml
    /// </summary>
    public partial class XDCloudConsoleView : System.Windows.Controls.UserControl, IView<XDCloudConsoleViewModel>
    {
        private readonly XDCloudConsoleViewModel _viewModel;

        public XDCloudConsoleView(XDCloudConsoleViewModel viewModel)
        {
            _viewModel = viewModel;
            // This is set before InitializeComponent so bindings created while the XAML loads
            // already see the view model.
            DataContext = _viewModel;
            InitializeComponent();
            _viewModel.RequestAdvancedSettings += _viewModel_ShowAdvancedOptions;
        }

        public XDCloudConsoleViewModel ViewModel => _viewModel;

        public object Ribbon => this.MainRibbon;

        public string ViewId => _viewModel.ViewId;

        public WindowTypes Type => (WindowTypes)(-1);

        ViewModelBase IView.ViewModel => _viewModel;

        public event EventHandler<ViewClosedEventArgs> ViewClosed;

        public void Close()
        {
            _viewModel.OnViewClosed();

            if (ViewClosed != null)
            {
                ViewClosedEventArgs e = new ViewClosedEventArgs(_viewModel.ViewId);
                ViewClosed(this, e);
            }
        }

        public void Show()
        {
        }

        public void Show(object Entity)
        {
        }

        #region Show Advanced Options

        private void ShowAdvancedOptions(object sender, RoutedEventArgs e)
        {
            // The dialog is not opened here; it opens in _viewModel_ShowAdvancedOptions when the
            // view model raises its event.
            _viewModel.OnRequestAdvancedSettings();
        }

        private void _viewModel_ShowAdvancedOptions(object sender, RequestEventArgsViewModel e)
        {
            // The settings view shares this console's view model instance, and its own OK and
            // Cancel handlers are handed to the dialog as the button actions.
            XDCloudAdvancedSettingsView xDCloudAdvancedSettingsView = new XDCloudAdvancedSettingsView(_viewModel);
            
            var dialog = new GenericDialogView(
                xDCloudAdvancedSettingsView,
                RalnoRa.Utils.Localization.Language.Translate(44586),
                xDCloudAdvancedSettingsView.OK_Button_Clicked,
                xDCloudAdvancedSettingsView.Cancel_Button_Clicked
            );

            dialog.ResizeMode = ResizeMode.NoResize;
            // Button captions come from the localization table; both buttons get a fixed width of
            // 150.
            dialog.OK_Button.Content = RalnoRa.Utils.Localization.Language.Translate(31);
            dialog.Cancel_Button.Content = RalnoRa.Utils.Localization.Language.Translate(37);
            dialog.OK_Button.Width = 150;
            dialog.Cancel_Button.Width = 150;

            // Closing fires for every way the window can close, including the title bar. Raising a
            // Click on the Cancel button here makes the settings view's cancel handler run in
            // those cases too.
            dialog.Closing += (a, b) =>
            {
                dialog.Cancel_Button.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
            };

            // ShowDialog is modal and returns when the dialog closes.
            dialog.ShowDialog();
        }
        #endregion

    }
}
