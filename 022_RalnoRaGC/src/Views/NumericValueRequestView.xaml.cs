/*
 * A modal dialog that asks for a single number described by a NumericRequestEventArgs, whose Value
 * the XAML edits directly through the NumericRequest binding. The input mask depends on whether a
 * price or a quantity is requested. Accepting validates the value and clears Cancel. Every other
 * way of closing leaves Cancel at true, the value the constructor sets.
 */
using DevExpress.Xpf.Core;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using Key = System.Windows.Input.Key;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for NumericValueRequestView.xaml
    /// </summary>
    public partial class NumericValueRequestView : DXWindow, INotifyPropertyChanged
    {
        private NumericRequestEventArgs _numericRequest;

        public NumericValueRequestView(NumericRequestEventArgs numericRequest)
        {
            new DXToolWindow(this, new DXToolWindowStyle() { IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/gear.png", IconPathType = System.UriKind.Absolute });
            this.InitializeComponent();
            _numericRequest = numericRequest;
            this.Title = _numericRequest.Caption;
            // Cancel starts as true, so closing the window without accepting still reports a
            // cancellation to the caller.
            _numericRequest.Cancel = true;
            this.DataContext = this;
            // Focus is set three ways so that the value editor holds both logical and keyboard
            // focus as the dialog opens.
            uiValue.Focus();
            FocusManager.SetFocusedElement(this, uiValue);
            Keyboard.Focus(uiValue);
            this.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(this_PreviewKeyDown);
        }
        
        public NumericRequestEventArgs NumericRequest
        {
            get { return _numericRequest; }
            set { _numericRequest = value; }
        }

        public string Mask
        {
            get
            {
                // Prices use the global currency's DecimalItemPlaces for decimals, defaulting to
                // two when that count is zero. For example, 3 places gives
                // "#,###,###,###,##0.000". The symbol is prefixed with a backslash so the mask
                // treats it as literal text. It goes before the number when SymbolPosition is 0
                // and after it otherwise.
                if (_numericRequest.IsPrice)
                {
                    string m = null;
                    DocumentCurrencyBE c = GlobalVars.GlobalCurrency;
                    if (c.DecimalItemPlaces > 0)
                    {
                        m = string.Format("#,###,###,###,##0.{0}", new string('0', c.DecimalItemPlaces));
                    }
                    else
                    {
                        m = "#,###,###,###,##0.00";
                    }

                    if (c.SymbolPosition == 0)
                        m = string.Format("{1} {0}", m, "\\"+c.Symbol);
                    else
                        m = string.Format("{0} {1}", m, "\\" + c.Symbol);

                    return m;
                }
                else
                {
                    // Quantities use the configured decimal places only when QuantityDecimalsType
                    // is 1, and with 0 places there is no decimal part. Any other type always gets
                    // three decimals, giving "#,###,###,###,##0.000".
                    string m = "#,###,###,###,##0";
                    if (GlobalVars.GlobalXConfigBE.OtherConfigurations.QuantityDecimalsType == 1)
                    {
                        if (GlobalVars.GlobalXConfigBE.OtherConfigurations.QuantityDecimalsPlaces > 0)
                            m += string.Format("." + new string('0', GlobalVars.GlobalXConfigBE.OtherConfigurations.QuantityDecimalsPlaces));
                    }
                    else
                    {
                        m += string.Format("." + new string('0', 3));
                    }

                    return m;
                }
            }
        }
        
        private void uiValue_GotFocus(object sender, RoutedEventArgs e)
        {
            // SelectAll is deferred through the dispatcher so that it runs after the editor has
            // finished handling the focus change.
            this.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                (sender as DevExpress.Xpf.Editors.TextEdit).SelectAll();
            }));
        }

        private void this_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                AcceptValue();
            }
        }

        private void btsave_Click(object sender, RoutedEventArgs e)
        {
            AcceptValue();
        }

        /// <summary>
        /// The two rules differ by kind. A quantity must be greater than zero, while a price may be
        /// zero but not negative. For example, a Value of 0 is rejected for a quantity but accepted
        /// for a price. On rejection the text is reselected for retyping and a warning is shown,
        /// and the dialog stays open.
        /// </summary>
        private void AcceptValue()
        {
            if (_numericRequest.Value <= 0 && !_numericRequest.IsPrice)
            {
                this.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    uiValue.SelectAll();
                }));
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(37797), Language.Translate(38612));
            }
            else if (_numericRequest.Value < 0 && _numericRequest.IsPrice)
            {
                this.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    uiValue.SelectAll();
                }));
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(37797), Language.Translate(38613));
            }
            else
            {
                // Only here is Cancel cleared, before DialogResult closes the dialog.
                _numericRequest.Cancel = false;
                this.DialogResult = true;
            }
        }

        private void btCancel_Click(object sender, RoutedEventArgs e)
        {
            _numericRequest.Cancel = true;
            this.DialogResult = false;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
