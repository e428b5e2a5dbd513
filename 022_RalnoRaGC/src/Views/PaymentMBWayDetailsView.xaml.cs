/*
 * A modal dialog that collects a phone number and country code for an MBWay payment and then waits
 * for the payment response. The view model drives the waiting through events.
 * RequestTimerInitialization starts a one-second DispatcherTimer and locks the inputs.
 * RequestTimerStopTimer stops the timer, resets the countdown and unlocks the inputs.
 * RequestCancelClicked runs the cancel path. Each tick asks the view model whether the document
 * can be saved after the response, and the window closes with true once it can. Text previews keep
 * the country code to three digits and the phone number to nine.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using RalnoRa.GC.Utils;
using RalnoRa.Utils;
using RalnoRa.ViewModel;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for PaymentMBWayDetailsView.xaml
    /// </summary>
    public partial class PaymentMBWayDetailsView : DXWindow
    {
        RalnoRa.ViewModel.PaymentMBWayDetailsViewModel _viewModel;
        private DispatcherTimer dispatcherTimer;

        public PaymentMBWayDetailsView(RalnoRa.ViewModel.PaymentMBWayDetailsViewModel viewModel)
        {
            DXToolWindow dxTool = new RalnoRa.GC.Utils.DXToolWindow(this, new DXToolWindowStyle { Minimize = false, Maximize = false, Topmost = false });
            _viewModel = viewModel;
            DataContext = _viewModel;
            InitializeComponent();
            _viewModel.RequestTimerInitialization += InitializeTimer;
            _viewModel.RequestTimerStopTimer += StopTimer;

            _viewModel.RequestCancelClicked += CancelMbwayPayment;
            // Stopping the timer on close keeps ticks from calling into the view model after the
            // dialog is gone.
            Closed += (s, e) => { if (dispatcherTimer != null) dispatcherTimer.Stop(); };


            // In MBWay mode the phone field gets focus, with the caret placed at the start.
            if (_viewModel.PaymentMBWay)
            {
                PhoneNumber.Focus();
                PhoneNumber.Select(0,0);
            }
        }

        ~PaymentMBWayDetailsView()
        {
            _viewModel.RequestTimerInitialization -= InitializeTimer;
            _viewModel.RequestTimerStopTimer -= StopTimer;

            _viewModel.RequestCancelClicked -= CancelMbwayPayment;

        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // OK only calls CanSave and sets no result. The window closes later, through the timer
            // tick or the cancel path.
            _viewModel.CanSave();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // When HandleCancel returns true, the window closes with a true result. Otherwise it
            // still closes, with no result set.
            if (_viewModel.HandleCancel())
            {
                SetResult();
                this.Close();
            }
            this.Close();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Escape closes with false and Enter moves focus to the next control. A system key
                // with F10 held down closes with true.
                this.DialogResult = false;
            }
            if (e.Key == Key.Return)
            {
                Utils.Utils.FocusNext();
            }
            if ((e.Key == Key.System) && (Keyboard.IsKeyDown(Key.F10)))
            {
                this.DialogResult = true;
            }
        }

        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // A false answer just waits for the next tick, one second later.
            if (_viewModel.SaveDocumentAfterMBWayResponse())
            {
                SetResult();
                this.Close();
            }
        }
        private void CheckCodCountry_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var textEdit = (TextEdit)sender;  // Converter o sender para TextEdit
            // Input is rejected once the field already holds three characters; otherwise any
            // non-digit in the typed text rejects it. For example, with "35" typed a "1" is
            // accepted, but with "351" every key is rejected.
            if (textEdit.Text.Length >= 3)  // Usa textEdit em vez de sender
            {
                e.Handled = true;
                return;
            }

            string text = e.Text;
            foreach (char c in text)
            {
                if (!char.IsDigit(c))
                {
                    e.Handled = true;
                    break;
                }
            }
        }

        private void CheckBoxMBWay_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var textEdit = (TextEdit)sender;  // Converter o sender para TextEdit

            string text = e.Text;
            foreach (char c in text)
            {
               if (!char.IsDigit(c))
               {
                 e.Handled = true;
                break;
               }
            }

            // Agora, use textEdit para acessar o Text
            if (textEdit.Text.Length >= 9)
            {
               e.Handled = true;
            }
        }
        private void InitializeTimer()
        {
            // Inicie o temporizador
            dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Tick += dispatcherTimer_Tick;
            dispatcherTimer.Interval = TimeSpan.FromSeconds(1); // 1 segundo
            dispatcherTimer.Start();
            // The phone, country, business-account and save controls stay locked while the
            // response is awaited.
            _viewModel.IsPhoneNumberControlEnabled = false;
            _viewModel.IscheckCountryEnabled = false;
            _viewModel.IscomboBusinessAccountEnabled = false;
            _viewModel.IsSaveEnabled = false;
        }

        private void StopTimer()
        {
            // Nothing happens if no timer was ever started. Setting the countdown back to 300
            // makes the next wait start from the full value.
            if (dispatcherTimer != null)
            {
                _viewModel.remainingSeconds = 300;
                dispatcherTimer.Stop();
                _viewModel.IsPhoneNumberControlEnabled = true;
                _viewModel.IscheckCountryEnabled = true;
                _viewModel.IscomboBusinessAccountEnabled = true;
                _viewModel.IsSaveEnabled = true;
            }
        }

        private void SetResult()
        {
            this.DialogResult = true;
        }

        private void CancelMbwayPayment(object sender, EventArgs e)
        {
            // The view model's cancel request reuses the button path. The null event argument is
            // never read by Cancel_Click.
            Cancel_Click(this, null);
        }
    }
}
