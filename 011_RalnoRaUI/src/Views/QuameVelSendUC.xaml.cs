/*
 * Hosts a sending form. The constructor creates its view model, calls CheckAccount on it and then
 * sets it as DataContext, so bindings see the view model only after that check. The key handlers
 * move focus between the editors. The uiAlfaSender editor's value is mirrored into the AlfaSender
 * dependency property.
 */
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Editors;
using RalnoRa.GC.Core.ViewModel;
using DevExpress.Xpf.Grid;

namespace RalnoRa.UI.Views
{
    /// <summary>
    /// Lógica de interacción para QuameVelSendUC.xaml
    /// </summary>
    public partial class QuameVelSendUC : UserControl
    {
        private QuameVelSendViewModel _viewModel;

        public QuameVelSendUC()
        {
            InitializeComponent();
            _viewModel = new QuameVelSendViewModel();            
            _viewModel.CheckAccount();
            DataContext = _viewModel;
        }

        public QuameVelSendViewModel ViewModel
        {
            get
            {
                return _viewModel;
            }
        }

        /// <summary>
        /// Registered with a null default. In this code only uiAlfaSender_EditValueChanged writes
        /// it, so it holds null until that editor first changes.
        /// </summary>
        public static readonly DependencyProperty AlfaSenderProperty = DependencyProperty.Register("AlfaSender", typeof(string), typeof(QuameVelSendUC), new UIPropertyMetadata(null));

        private void uiMessage_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Key.Enter and Key.Return are the same WPF key value, so both tests match the same
            // key.
            if (e.Key == System.Windows.Input.Key.Enter || e.Key == System.Windows.Input.Key.Return)
            {
                // The equality test requires Shift alone; plain Enter or Ctrl+Shift+Enter leave
                // focus where it is.
                if (System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Shift)
                    uiAlfaSender.Focus();
            }
        }

        private void uiContacts_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Enter || e.Key == System.Windows.Input.Key.Return)
            {
                uiMessage.Focus();
            }
        }

        public string AlfaSender
        {
            get { return (string)GetValue(AlfaSenderProperty); }
            set { SetValue(AlfaSenderProperty, value); }
        }

        private void uiAlfaSender_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            AlfaSender = (string)e.NewValue;
        }
    }
}
