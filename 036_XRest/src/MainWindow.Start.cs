using Gtk;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using XRest.ViewModel;

namespace XRest
{
	public partial class MainWindow : Gtk.Window
	{
		/// <summary>Lays out the home controller panel once both panes of the window exist.</summary>
		private readonly WindowController windowController = new WindowController();

		private class WindowController
		{
			public void SetMainWindow(MainWindow window)
			{
				window.ShowHome();
			}
		}

		/// <summary>
		/// The start sequence after the splash: the panes, the database and configuration, the
		/// licence, the devices, the print system, the tasks and timers, then the sale panel.
		/// Without a valid licence it stops at the licence screen, and closing that ends the program.
		/// </summary>
		public void Start()
		{
			// The core's messages and questions are shown by the POS's own dispatcher.
			RalnoRa.Framework.MessageDispatcher.Dispatcher = new XDMessageDispatcherClient();
			// The print queue's files (SQLite) are kept beside the database unless a server's folder is set: first time.
			if (Constant.PathServerDatabase.Trim() == string.Empty)
				Constant.PathServerDatabase = Constant.PathDatabase;
			Build();
			LoadStyles();
			LoadInitialConfigurations();
			// The session's date, which the sale panel's header and the due dates are checked against, as the closes set it.
			GlobalVars.SessionDate = GlobalVars.GlobalXConfigBE.SessionDate;

			if (!SolroMex.ValidLicense)
			{
				splashWindow.Destroy();
				var licenseUI = new LicenseUI(this, IniFile.TerminalConfiguration);
				licenseUI.Destroyed += (o, e) => Application.Quit();
				licenseUI.ShowAll();
				return;
			}
			StartLicensed();
		}

		/// <summary>The start sequence behind a valid licence, up to the sale panel shown on the terminal's initial page.</summary>
		private void StartLicensed()
		{
			LoadTranslateLangConfig();
			LoadGlobalDicEmailVars();
			LoadGlobalDicReports();
			LoadGlobalBarcodeMasksList();
			LoadGlobalListReasonsCancellation();
			SetLicenseBrazil();
			LoadServiceTaxValue();
			LoadDeliveryData();
			LoadFunctions();
			LoadEntityObsTemplates();
			InitializePrintSystem();
			InitializeDisplay();
			InitializeSecondScreen();
			InicializeRadioBase();
			InitializeNetworkConfigCheck();
			ListenForMobileOrdersAuthenticationRequests();
			LoadAppTasks();
			LoadTorveVo();
			setUpCommands();
			InitializeDeliveryExtender();
			// The main window's own notifications client, as the delivery screen has its own: a notification received shows the icon.
			_notificationClientViewModel = new NotificationClientViewModel();
			_notificationClientViewModel.OnShowNotificationAction = () => WidgetUtil.Invoke(this, ShowNotificationIcon);
			NotificationManager.RegisterClient(_notificationClientViewModel);

			// The auto-send countdown ticks each second once ResetAutoSendTimer arms it.
			timerEnvia = new System.Timers.Timer(1000);
			timerEnvia.Elapsed += OnTimerEnviaElapsed;

			// The terminal's inbox is polled when the inbox is active, as the card terminal polls it.
			var inboxConfig = new InboxConfigBE(false);
			if (!new ConfigProvider().Get(inboxConfig))
				inboxConfig = new InboxConfigBE(false);
			timerMessage = new System.Timers.Timer(IniFile.DbType == DbTypes.MYSQL ? 3000 : 7000);
			timerMessage.Elapsed += OnTimerMessageElapsed;
			timerMessage.Enabled = inboxConfig.ActivateInbox;

			if (SolroMex.ClientCountryCode == 55)
			{
				VerifyBrazilianConfigsCertificate();
				DeleteQRCodeImages();
			}

			// The button pages (dbconf/) and the table map, which the order screen and TablesDG read.
			LoadPages();
			LoadBoards();
			// The sale panel on the initial page: the controller's buttons, the table map and the logins act on it.
			ShowItemsSelectionWT(GlobalVars.GlobalInitialPageNumber);
			splashWindow.Destroy();
			this.Sensitive = true;
			this.ShowAll();
		}
	}
}
