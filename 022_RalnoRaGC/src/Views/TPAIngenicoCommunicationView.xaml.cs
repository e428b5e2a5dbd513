/*
 * Shows a borderless, topmost payment-terminal window that runs one view-model operation on a
 * background thread as soon as the window is first activated, then closes itself when that work
 * finishes. The view model chooses the work: a menu or accounting-period operation, otherwise a
 * purchase or a refund. Its CloseWindowRequest event only records the outcome in _result. The
 * completion handler colours DisplayText green or red from that outcome and then sets
 * DialogResult. OnClosing cancels every close until _canClose has been set, either by the
 * completion handler or by Ok.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using RalnoRa.GC.Utils;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for TPAIngenicoCommunicationView.xaml
    /// </summary>
    public partial class TPAIngenicoCommunicationView : DevExpress.Xpf.Core.DXWindow
    {
        #region Fields
        bool _canClose;
        RalnoRa.ViewModel.TPAIngenicoCommunicationViewModel _viewModel;
        BackgroundWorker _bw;
        /// <summary>
        /// Activated fires every time the window regains focus. This flag makes the handlers attach
        /// and the worker start only once, since calling RunWorkerAsync again while the worker is
        /// busy would throw.
        /// </summary>
        bool _isActivated;
        /// <summary>
        /// False by default, so if CloseWindowRequest is never raised the text turns red and
        /// DialogResult becomes false.
        /// </summary>
        bool _result;
        #endregion

        #region Ctor
     
        public TPAIngenicoCommunicationView(RalnoRa.ViewModel.TPAIngenicoCommunicationViewModel viewModel)
        {
            // Window chrome and the close button are removed and the window is kept on top, so the
            // completion handler and Ok are the only ways the window closes.
            new DXToolWindow(this, new DXToolWindowStyle() { WindowStyle = System.Windows.WindowStyle.None, CloseButton = false, Maximize = false, Minimize = false, Topmost = true });
            InitializeComponent();
            _viewModel = viewModel;
            this.DataContext = _viewModel;
            _bw = new BackgroundWorker();
            _bw.WorkerSupportsCancellation = true;
            _viewModel.CloseWindowRequest += _viewModel_CloseWindowRequest;
            this.Activated += window_activated;
           

        }
        #endregion

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            _canClose = true;
            Close();
        }

        private void window_activated(object sender, EventArgs e)
        {
            if (!_isActivated)
            {
                _isActivated = true;
                _bw.DoWork += (a, b) =>
                {
                            if (_viewModel.IsOperation)
                            {

                                switch (_viewModel.Operation)
                                {
                                    case RalnoRa.Utils.TPAOperation.Menu:
                                        _viewModel.OpenMainMenu();
                                        break;
                                    case RalnoRa.Utils.TPAOperation.OpenAccountingPeriod:
                                        _viewModel.OpenAccountingPeriod();
                                        break;
                                    case RalnoRa.Utils.TPAOperation.CloseAccountingPeriod:
                                        _viewModel.CloseAccountingPeriod();
                                        break;
                                    default:
                                        break;
                                }
                            }
                            else
                            {
                                if (String.IsNullOrEmpty(_viewModel.TPAPaymentIdentification))
                                {
                                    _viewModel.Purchase();

                                }
                                else
                                {

                                    _viewModel.Refund();
                                }
                            }
                };

                // Runs on the UI thread because the worker was started from the Activated handler,
                // so DisplayText can be changed directly.
                _bw.RunWorkerCompleted += (a, b) =>
                {
                    if (_result)
                    {
                        DisplayText.Foreground = Brushes.Green;
                    }
                    else
                    {
                        DisplayText.Foreground = Brushes.Red;
                    }
                    // _canClose is set before DialogResult because setting DialogResult closes a
                    // window shown as a dialog, and OnClosing would otherwise cancel that close.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                            this._canClose = true;
                            this.DialogResult = this._result;
                    }), System.Windows.Threading.DispatcherPriority.Send);
                };
                _bw.RunWorkerAsync();
            }
        }

        private void _viewModel_CloseWindowRequest(object sender, ViewModel.TAPIngenicoCloseWindowEventArgs e)
        {
            // Cancel in the event args means failure; for example, Cancel = false gives _result =
            // true and a green display.
            _result = !e.Cancel;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            e.Cancel = !_canClose;
        }





    }
}
