/*
 * A UserControl for editing serial-number info through a SerialNumberInfoViewModel built from the
 * event args. On load it focuses the first TextEdit inside the first item container of
 * uiItemsControl. Save, Validate and AutoFill pass through to the view model. Unloaded detaches
 * both handlers, so a later reload does not repeat the focus step.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DevExpress.Xpf.Editors;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.GC.Core.ViewModel;

namespace RalnoRa.GC.Views.UserControls
{
    /// <summary>
    /// Interação lógica para SerialNumberInfoUC.xaml
    /// </summary>
    public partial class SerialNumberInfoUC : UserControl
    {
        #region Variáveis;

        private SerialNumberInfoViewModel _viewModel;

        #endregion

        #region Construtor;

        public SerialNumberInfoUC(ItemSerialNumberInfoEventArgs args)
        {
            // DataContext is set before InitializeComponent so XAML bindings resolve against the
            // view model from the start.
            this.DataContext = _viewModel = new SerialNumberInfoViewModel(args);

            InitializeComponent();

            this.Loaded += SerialNumberInfoUC_Loaded;
            this.Unloaded += SerialNumberInfoUC_Unloaded;
        }

        #endregion

        #region Eventos;

        private void SerialNumberInfoUC_Loaded(object sender, RoutedEventArgs e)
        {
            // When no container exists for index 0 yet, ContainerFromIndex gives null, the search
            // returns null, and no editor gets focus.
            TextEdit textEdit = FindVisualChild<TextEdit>(this.uiItemsControl.ItemContainerGenerator.ContainerFromIndex(0));
            FocusManager.SetFocusedElement(this.uiItemsControl, textEdit);
        }

        /// <summary>
        /// Depth-first search that checks each child before going into it. For a container whose
        /// first child is a Border holding a TextEdit and whose second child is a TextEdit, the
        /// nested one inside the Border is returned. Returns null for a null start or no match.
        /// </summary>
        public T FindVisualChild<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        return (T)child;
                    }

                    T childOfChild = FindVisualChild<T>(child);
                    if (childOfChild != null)
                    {
                        return childOfChild;
                    }
                }
            }
            return null;
        }

        private void SerialNumberInfoUC_Unloaded(object sender, RoutedEventArgs e)
        {
            // After the first unload, later Loaded events no longer move focus.
            this.Loaded -= SerialNumberInfoUC_Loaded;
            this.Unloaded -= SerialNumberInfoUC_Unloaded;
        }

        public void Save()
        {
            _viewModel.Save();
        }

        public FunctionResponse Validate()
        {
            return _viewModel.Validate();
        }

        public void AutoFill()
        {
            if (Keyboard.FocusedElement is FrameworkElement focusedElement)
            {
                // Focus moves to the next element and then back, so the focused editor leaves
                // focus once before the view model's AutoFill runs.
                focusedElement.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                focusedElement.Focus();
            }

            var token = _viewModel.AutoFill();
            
            // Whatever AutoFill returns is cancelled and disposed immediately when it is not null.
            if(token != null)
            {
                token.Cancel();
                token.Dispose();
            }
        }

        #endregion
    }
}
