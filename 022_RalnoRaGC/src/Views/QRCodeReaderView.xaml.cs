namespace RalnoRa.GC.Views;

using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

/// <summary>
/// QRCodeReaderView.xaml extended class
/// </summary>
public partial class QRCodeReaderView : DevExpress.Xpf.Core.DXWindow, IDisposable
{
    private DocumentImporterIAViewModel _viewModel;
    private bool _disposed;
    private bool _closeChannelOnWindowCloseEvent = true;
    private CancellationTokenSource _cancellationTokenSource;

    /// <summary>
    /// DocumentImporter QRCodeReaderView.xaml constructor
    /// </summary>
    /// <param name="viewModel">the parameter view model of <see cref="DocumentImporterIAViewModel"/></param>
    public QRCodeReaderView(DocumentImporterIAViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
        _viewModel = viewModel;
        // The view model can close this window, for example once pairing completes; the handler is
        // removed in Window_Closing.
        _viewModel.RequestCloseQRCodeView += CloseRequestQRCodeView;
        Loaded += QRCodeReaderView_Loaded;
    }

    /// <summary>
    /// Loaded event from DocumentImporter QRCode
    /// </summary>
    /// <param name="sender">object sender</param>
    /// <param name="e">RoutedEventArgs</param>
    private void QRCodeReaderView_Loaded(object sender, RoutedEventArgs e)
    {
        try
        {
            // The waiting dialog's token source is passed to the channel setup, so cancelling
            // either the dialog or the window stops the setup.
            _cancellationTokenSource = MessageDispatcher.ShowWaitingDialog(Language.Translate(30284), true);
            // This call is not awaited, so exceptions raised after its first await are not caught
            // here.
            _viewModel.SetupCommunicationChannelAsync(_cancellationTokenSource);
        }
        catch (Exception ex)
        {
            Log.Write(ex);
        }
    }

    /// <summary>
    /// Cancel button clicked by user
    /// </summary>
    /// <param name="sender">object sender</param>
    /// <param name="e">RoutedEventArgs</param>
    private void CancelClick(object sender, RoutedEventArgs e) => Close();

    /// <summary>
    /// Close the request for QR code view
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="eventArgs">The event arguments.</param>
    private void CloseRequestQRCodeView(object sender, EventArgs eventArgs)
    {
        // A close requested by the view model skips CloseChannelCommunication in Window_Closing.
        _closeChannelOnWindowCloseEvent = false;
        // The request can arrive off the UI thread, so Close is marshalled to the application
        // dispatcher.
        Application.Current.Dispatcher.Invoke(() =>
        {
            Close();
        });
    }

    /// <summary>
    /// Window Closing Event 
    /// </summary>
    /// <param name="sender">object sender</param>
    /// <param name="e">CancelEventArgs</param>
    private async void Window_Closing(object sender, CancelEventArgs e)
    {
        try
        {
            if (_closeChannelOnWindowCloseEvent)
            {
                // Closing continues while this await runs, because the handler returns at the
                // first await without setting e.Cancel.
                await _viewModel.CloseChannelCommunication().ConfigureAwait(true);
            }

            _cancellationTokenSource?.Cancel();
            _viewModel.RequestCloseQRCodeView -= CloseRequestQRCodeView;
            // The view model is disposed here and again in Dispose, so its Dispose must tolerate
            // repeated calls.
            _viewModel.Dispose();
        }
        catch (Exception ex)
        {
            Log.Write(ex);
        }
    }

    /// <summary>
    /// Dispose method
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        System.GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Dispose method
    /// </summary>
    /// <param name="disposing">The disposing.</param>
    protected virtual void Dispose(bool disposing)
    {
        // The _disposed flag makes repeated Dispose calls do nothing after the first.
        if (!_disposed)
        {
            if (disposing)
            {
                _viewModel?.Dispose();
            }

            _disposed = true;            
        }
    }
}
