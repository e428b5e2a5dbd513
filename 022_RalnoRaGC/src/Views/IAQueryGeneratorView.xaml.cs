namespace RalnoRa.GC.Views;

using DevExpress.Xpf.Core;
using System;
using System.Windows;
using System.Windows.Data;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using static RalnoRa.Utils.Localization;

/// <summary>
/// IAQueryGeneratorView extended class
/// </summary>
public partial class IAQueryGeneratorView : DXWindow
{
    private IAQueryGeneratorViewModel _viewModel;

    /// <summary>
    /// IAQueryGeneratorView extended constructor
    /// </summary>
    /// <param name="viewModel">The view model <see cref="IAQueryGeneratorViewModel"/></param>
    public IAQueryGeneratorView(IAQueryGeneratorViewModel viewModel)
    {
        InitializeComponent();
        _viewModel = viewModel;
        DataContext = _viewModel;
        SetAvalonTextEditorControl();
        // This subscription keeps the view reachable from the view model. Because of that, the
        // finalizer that removes it cannot run while the view model is alive.
        _viewModel.RequestCancelClicked += RequestCancelClicked;
    }

    /// <summary>
    /// Destructor
    /// </summary>
    ~IAQueryGeneratorView() => _viewModel.RequestCancelClicked -= RequestCancelClicked;

    /// <summary>
    /// Set the avalon editor control.
    /// </summary>
    private void SetAvalonTextEditorControl()
    {
        EditorIAQueryPrompt.ButtonEditControl.AllowDefaultButton = true;
        EditorIAQueryPrompt.PopupHeader = Language.Translate(46814);
        EditorIAQueryPrompt.PopupTitle = Language.Translate(46813);
        EditorIAQueryPrompt.OpenMaximized = true;
        EditorIAQueryPrompt.AllowPopupResize = true;
        // The binding is set up in code on the inner editor control. TwoWay with the
        // PropertyChanged trigger copies each keystroke into SqlPrompt.
        Binding documentTextBinding = new()
        {
            Path = new PropertyPath(nameof(IAQueryGeneratorViewModel.SqlPrompt)),
            Source = _viewModel,
            Mode = BindingMode.TwoWay,
            UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
        };

        _ = BindingOperations.SetBinding(
            EditorIAQueryPrompt.AvalonTextEditorControl,
            AvalonTextEditor.DocumentTextProperty,
            documentTextBinding);
    }

    /// <summary>
    /// Execute button is clicked
    /// </summary>
    /// <param name="sender">object sender</param>
    /// <param name="e">RoutedEventArgs</param>
    private void ExecuteClick(object sender, RoutedEventArgs e)
    {
        _viewModel.ExecutePrompt();
    }

    /// <summary>
    /// Cancel button is clicked
    /// </summary>
    /// <param name="sender">object sender</param>
    /// <param name="e">RoutedEventArgs</param>
    private void CancelClik(object sender, RoutedEventArgs e)
    {
        // The Cancel button reuses the view model's cancel handler, so both paths close the window
        // the same way.
        RequestCancelClicked(this, EventArgs.Empty);
    }

    /// <summary>
    /// Closes the view on a cancel request.
    /// </summary>
    /// <param name="sender">The sender component.</param>
    /// <param name="e">The event args, <see cref="EventArgs"/>.</param>
    private void RequestCancelClicked(object sender, EventArgs e)
    {
        Close();
    }
}
