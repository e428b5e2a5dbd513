/*
 * Hosts a reminder form inside a DXWindow and keeps the window, scheduler view model and scheduler
 * control given to the constructor. Pressing Enter moves focus forward and skips text boxes that
 * are disabled, read-only or not visible. Cancel closes the virtual keyboard, sets DialogResult to
 * false and closes the window. When GlobalVars.XDSpa is set, the constructor calls
 * EnlargeControls, and the Loaded handler switches to the process's main window.
 */
namespace RalnoRa.UI.Views
{
    using DevExpress.Xpf.Core;
    using DevExpress.Xpf.Scheduler;
    using DevExpress.XtraScheduler;
    using Utils;
    using RalnoRa.Utils;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using RalnoRa.ViewModel;

    /// <summary>
    /// Interaction logic for RemindersFormView.xaml
    /// </summary>
    public partial class RemindersFormView : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Window that hosts this control; Cancel sets its DialogResult and closes it.
        /// </summary>
        private DXWindow _window;
        private SchedulerViewModel _viewModel;
        private SchedulerControl _uiScheduler;
            
        /// <summary>
        /// Реакція на кнопку скасування (закриття вікна без добавлення даних в таблицю)
        /// </summary>
        private void Cancel_button_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.MainWindow.Focus();
            VirtualKeyboard.Close();
            // A false DialogResult is what a ShowDialog caller gets back as the cancelled outcome.
            _window.DialogResult = false;
            _window.Close();
            Application.Current.MainWindow.Focus();
            _window.Close();
        }

        /// <summary>
        /// На клавіатурі натиснули клавішу.
        /// Якщо клавіша - Enter, переходимо на наступний контрол у вікні
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                bool moveFocus;
                // Focus keeps advancing until it lands on an editable visible text box or on any
                // element that is not a text box. For example, Enter in field A with read-only
                // field B next puts focus on field C.
                do
                {
                    MoveFocusNextControl();
                    UIElement el = Keyboard.FocusedElement as UIElement;
                    if (el != null && el is TextBox)
                    {
                        TextBox textBox = (TextBox)el;
                        if (!textBox.IsEnabled || textBox.IsReadOnly || textBox.Visibility != Visibility.Visible)
                        {
                            moveFocus = true;
                        }
                        else
                        {
                            moveFocus = false;
                        }
                    }
                    else
                    {
                        moveFocus = false;
                    }
                }
                while (moveFocus);
                // Marking the key handled stops Enter from routing on to other handlers.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Перемещення фокуса до наступного елемента основного вікна
        /// </summary>
        private void MoveFocusNextControl()
        {
            // When nothing has focus, or the focused element is not a UIElement, focus stays where
            // it is.
            UIElement el = Keyboard.FocusedElement as UIElement;
            if (el != null)
                el.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
        }

        public RemindersFormView(DXWindow window, SchedulerViewModel viewModel, SchedulerControl uiScheduler,
                                 ReminderEventArgs e)
        {
            _window = window;
            _viewModel = viewModel;
            _uiScheduler = uiScheduler;

            // This must run before EnlargeControls, so the XAML controls exist by then.
            InitializeComponent();

            if (GlobalVars.XDSpa)
            {
                EnlargeControls();
            }

            // Loaded fires after the control is placed in the visual tree of the window.
            Loaded += WindowLoaded;
        }

        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            
            if (GlobalVars.XDSpa)
            {
                // The window handle comes from the current process's main window.
                SwitchWindow.ToThis(Process.GetCurrentProcess().MainWindowHandle);
            }
        }

        private void EnlargeControls(){}
    }
}
