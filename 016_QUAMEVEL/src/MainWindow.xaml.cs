/*
 * Builds the main ribbon window. A splash dialog runs on its own STA thread while the theme, view
 * model, message dispatcher and thread culture are set up. The splash is closed on the first
 * activation. On closing, the window saves AlfaSender and asks the user to confirm.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Configuration;
using QUAMEVEL.ViewModel;
using Calendar = System.Windows.Controls.Calendar;
using RalnoRa.Utils;
using QUAMEVEL.Utils;
using QUAMEVEL.Views;
using DevExpress.Xpf.Ribbon;
using System.Globalization;
using Brushes = System.Windows.Media.Brushes;
using Point = System.Windows.Point;
using RalnoRa.Framework;
using RalnoRa.Entities;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.License;
using RalnoRa.Entities.SMS;

namespace QUAMEVEL
{
    public partial class MainWindow : DXRibbonWindow
    {
        Thread newWindowThread;
        SMSSplashView smsSplashView;
        /// <summary>
        /// Written by the splash thread when its dialog returns and null until then.
        /// Nullable.Equals(false) is false for null, so the shutdown check at the end of the
        /// constructor fires only if the splash already ended with false.
        /// </summary>
        private bool? _startupResult;
        private MainWindowViewModel _viewModel;

		public MainWindow()
        {
            this.Activated += MainWindow_Activated;

            SolroMex.DefaultXDProg = XDProg.SMS;

            ThreadStart newWindowStart = new ThreadStart(() =>
            {
                smsSplashView = new SMSSplashView();
                _startupResult = smsSplashView.ShowDialog();
            });
            // WPF windows need an STA thread, and ShowDialog runs the splash's own message loop
            // there. As a background thread, it cannot keep the process alive on its own.
            newWindowThread = new Thread(newWindowStart);
            newWindowThread.SetApartmentState(ApartmentState.STA);
            newWindowThread.IsBackground = true;
            newWindowThread.Start();

            string appTheme = ConfigurationManager.AppSettings.Get("ApplicationThemeName");
            if (string.IsNullOrEmpty(appTheme))
                appTheme = "Office2007Blue";
            DevExpress.Xpf.Core.ThemeManager.ApplicationThemeName = appTheme;
            
            this.Title = "RENRELOR SMS";
            // The view model constructor calls IniFile.Load, loads the language and license, and
            // creates the SMS config. It runs before IniFile.CultureName is read below, and before
            // InitializeComponent so bindings find the DataContext.
            _viewModel = new MainWindowViewModel();
            this.DataContext = _viewModel;
            InitializeComponent();
            quameVelExtended.ParentWindow = this;
            // MessageDispatcher dispatches the messages throw the mainWindow 
            MessageDispatcher.Dispatcher = new MessageDispatcherClient();

            //Culture
            try
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo(IniFile.CultureName());
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(IniFile.CultureName());
            }
            catch (Exception ex)
            {
                // If the culture cannot be created, pt-AO and pt-MZ fall back to pt-PT. Any other
                // name is logged, and the thread keeps its current culture.
                if (IniFile.CultureName() == "pt-AO" || IniFile.CultureName() == "pt-MZ")
                {
                    Thread.CurrentThread.CurrentCulture = new CultureInfo("pt-PT");
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("pt-PT");
                }
                else
                {
                    Log.Write(ex);
                }
            }

            if (_startupResult.Equals(false))
                Application.Current.Shutdown();
        }

        public MainWindowViewModel ViewModel => _viewModel;

        private void MainWindow_Activated(object sender, EventArgs e)
        {
            if (newWindowThread != null)
            {
                // CanClose must be set first, because the splash cancels every close while it is
                // false. Close is invoked on the splash's own dispatcher, and unsubscribing makes
                // this block run only once.
                smsSplashView.CanClose = true;
                smsSplashView.Dispatcher.Invoke(smsSplashView.Close);

                newWindowThread.Abort();
                newWindowThread = null;

                this.Activated -= MainWindow_Activated;
            }
        }

        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            // AlfaSender is saved before any confirmation, so it is kept even when the user then
            // declines to close.
            QUAMEVEL.Properties.Settings.Default.AlfaSender = GlobalVars.GlobalSMSConfig.AlfaSender;
            Properties.Settings.Default.Save();

            if (RalnoRa.Utils.GlobalVars.GlobalHideShutdownConfirmation)
            {
                e.Cancel = false;
                return;
            }

            // Abort app shutdown
            if (RalnoRa.Framework.MessageDispatcher.Show(RalnoRa.Utils.Localization.Language.Translate(32852) + " " + Title + "?", Title, MessageButton.YesNo, MessageImage.Question) != MessageResult.Yes)
            {
                // Any answer other than Yes keeps the window open.
                e.Cancel = true;
            }
        }
    }
}
