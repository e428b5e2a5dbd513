/*
 * Hosts a licence view model in a window owned by the application's context window and exposes it
 * through IView, with the ribbon always null and the window type fixed to Entity. At construction
 * it reads the executable's configuration. If "Spy Enable" is true and the plugins folder holds
 * RalnoRa.Localize.Custom.dll, right mouse clicks are forwarded to the main window view model's
 * SpyEvent. The window can be dragged with the mouse and closed from its own button.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;

using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using System.Reflection;
using System.Configuration;
using System.Linq;
using System.Windows.Input;
using System.Media;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for LicenseView.xaml
    /// </summary>
    public partial class LicenseView : Window, IView
    {

        private LicenseViewModel _viewModel;

        public LicenseView(LicenseViewModel ViewModel)
        {
            InitializeComponent();

            _viewModel = ViewModel;
            DataContext = _viewModel;
            // Setting Owner keeps this window above the context window and minimizes it along with
            // it.
            Owner = App.ContextWindow();

            VerifySpyPlugin();
        }

        private void VerifySpyPlugin()
        {
            // The configuration opened is the one belonging to the file of the assembly that
            // contains this view.
            Configuration configuration = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location);

            bool SpyEnable = false;
            try
            {
                if (configuration.AppSettings.Settings.AllKeys.Contains("Spy Enable"))
                {
                    // A missing key leaves SpyEnable false, and a value that is not boolean text
                    // makes Convert.ToBoolean throw, which the catch also turns into false.
                    SpyEnable = Convert.ToBoolean(configuration.AppSettings.Settings["Spy Enable"].Value);
                }
            }
            catch
            {
                SpyEnable = false;
            }

            // The plugin path is relative, so it is resolved against the current working
            // directory.
            if (SpyEnable && File.Exists("plugins" + System.IO.Path.DirectorySeparatorChar + "RalnoRa.Localize.Custom.dll"))
            {
                // The cast happens on every click, so it relies on the main window's DataContext
                // being a MainWindowViewModel at that moment, or it throws InvalidCastException.
                MouseRightButtonDown += new MouseButtonEventHandler((sender, e) => ((MainWindowViewModel)Application.Current.MainWindow.DataContext).SpyEvent.MouseDown());
            }
        }


        #region IView Members

        public LicenseViewModel ViewModel
        {
            get { return _viewModel; }
        }

        public event EventHandler<ViewClosedEventArgs> ViewClosed;

        public object Ribbon
        {
            get { return null; }
        }

        public string ViewId
        {
            get { return _viewModel.ViewId; }
        }

        public void Show(object Entity)
        {
        }

        void IView.Show()
        {
            base.Show();
        }

        void IView.Close()
        {
            this.Close();
        }

        private void OnViewClosed()
        {
            if (ViewClosed != null)
            {
                ViewClosedEventArgs e = new ViewClosedEventArgs(_viewModel.ViewId);
                this.ViewClosed(this, e);
            }
        }

        #endregion

        /// <summary>
        /// Returns the same instance as the typed ViewModel property, widened to ViewModelBase for
        /// callers that only know IView.
        /// </summary>
        ViewModelBase IView.ViewModel
        {
            get { return _viewModel; }
        }

        public RalnoRa.Utils.WindowTypes Type
        {
            get { return RalnoRa.Utils.WindowTypes.Entity; }
        }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void MoveWindow(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left mouse button to be down when it is called, otherwise it
            // throws InvalidOperationException.
            this.DragMove();
        }
    }
}
