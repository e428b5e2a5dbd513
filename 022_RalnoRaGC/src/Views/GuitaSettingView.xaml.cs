namespace RalnoRa.GC.Views;

using System.Windows;
using RalnoRa.GC.Utils;
using RalnoRa.ViewModel;
using DevExpress.Xpf.Core;

/// <summary>
/// Settings window for the Guita configuration.
/// </summary>
public partial class GuitaSettingView : DXWindow
{
    GuitaSettingViewModel _viewModel;

    /// <summary>
    /// Creates the settings window and loads the current configuration.
    /// </summary>
    /// <param name="viewModel">The settings view model.</param>
    public GuitaSettingView(GuitaSettingViewModel viewModel)
    {
        // The tool-window style is attached before InitializeComponent, so it is in place when the
        // XAML is applied.
        InitializeDXToolWindow();
        _viewModel = viewModel;
        DataContext = viewModel;
        // The configuration is loaded before InitializeComponent, so the bindings read the loaded
        // values on first evaluation.
        _viewModel.GetGuitaConfig();
        InitializeComponent();
    }

    private void InitializeDXToolWindow()
    {
        _ = new DXToolWindow(this, new DXToolWindowStyle());
    }
    private void BtnCancelClick(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void BtnFinishClick(object sender, RoutedEventArgs e)
    {
        // Finish saves but does not close the window; only Cancel closes it.
        _viewModel.Save();
    }

}
