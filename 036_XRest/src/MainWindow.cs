/*
 * Defines the application's main GTK top-level window together with the static state shared by
 * timers, printing and the splash screen. The window also holds plugin collections that MEF fills
 * through ImportMany. The constructor registers the instance in AppWindow and parks it undecorated
 * off-screen. Build then lays out a content column beside a 250-pixel controller column, gives the
 * window to windowController, and leaves it hidden. A database retry-limit handler asks the user
 * to either switch to offline mode and restart, or retry the connection. A status handler advances
 * the splash screen.
 */
using System;
using Gtk;
using RalnoRa.Utils;
using System.Collections.Generic;
using RalnoRa.Data;
using RalnoRa.Entities;
using System.Net.NetworkInformation;
using NLog;
using Newtonsoft.Json;
using System.Timers; 
using XRest.InjectedFunctions;
using XRest.ViewModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using Autofac;
using Autofac.Core;
using RalnoRa;
using RalnoRa.Scales;
using MessagingToolkit.QRCode.Codec;
using RalnoRa.Business;
using Utils = RalnoRa.Utils;
using Data = RalnoRa.Data;

namespace XRest
{
	/// <summary>
	/// MainWindow is the main window of the application.
	/// </summary>
	public partial class MainWindow : Window
	{
		/// <summary>The application's main window (the last one created), for the static timer handlers.</summary>
		public static MainWindow AppWindow { get; private set; }

		/// <summary>
		/// Static fields are shared by every MainWindow instance and reachable from timer callbacks
		/// without a window reference.
		/// </summary>
		public static List<PrinterManagerBE> InstalledPrinters;
		public static bool UsingPrintSystem;
		public static bool LPTPrinterTester;
		public static bool LPTPrinterFlushControl;

		public static SalesDocumentExtraInfo GlobalDocumentExtraInfo;
		private NotificationClientViewModel _notificationClientViewModel;

		/// <summary>
		/// MEF fills each ImportMany collection, and AllowRecomposition lets the collection be
		/// replaced when the catalogs change. A Lazy entry creates its part only when its Value is
		/// first read.
		/// </summary>
		[ImportMany(typeof (RalnoRa.Plugins.IXDEntryPoint), AllowRecomposition = true)]
		private IEnumerable<Lazy<RalnoRa.Plugins.IXDEntryPoint>> entryPoints;

		[ImportMany(typeof (XDFunction), AllowRecomposition = true)]
		public IEnumerable<Lazy<XDFunction>> InjectedFunctions;

		[ImportMany(typeof(RalnoRa.Plugins.IXDApiExecutable),AllowRecomposition = true)]
		public IEnumerable<Lazy<RalnoRa.Plugins.IXDApiExecutable>> InjectedAPIFunctions;
		
		[ImportMany(typeof (RalnoRa.Plugins.IOnlineShopClient), AllowRecomposition = true)]
		private IEnumerable<Lazy<RalnoRa.Plugins.IOnlineShopClient>> OnlineShops;

		[ImportMany(typeof (RalnoRa.Business.IDeliveryExtenderUI), AllowRecomposition = true)]
		private IEnumerable<Lazy<RalnoRa.Business.IDeliveryExtenderUI>> DeliveryExtenderUiList;

		/// <summary>
		/// Each scale driver carries its export metadata as a string-keyed dictionary beside the
		/// lazy instance.
		/// </summary>
		[ImportMany(typeof (IScaleDriver), AllowRecomposition = true)]
		private IEnumerable<Lazy<IScaleDriver, Dictionary<string, object>>> ScaleDrivers;

		[ImportMany(typeof (IDiscountObjectTemplate), AllowRecomposition = true)]
		private IEnumerable<Lazy<IDiscountObjectTemplate>> InjectedAdvancedDiscountTemplates;

		[ImportMany(typeof (InjectedFunctions.IUseCustomerFromVatFunction), AllowRecomposition = true)]
		private IEnumerable<Lazy<InjectedFunctions.IUseCustomerFromVatFunction>> CustomerVatFunctions;

		[ImportMany(typeof (RalnoRa.GC.Reports.Extendable.IReportPlugin), AllowRecomposition = true)]
		private IEnumerable<Lazy<RalnoRa.GC.Reports.Extendable.IReportPlugin>> _reportPlugins;

		[ImportMany(typeof(RalnoRa.ICashMachine), AllowRecomposition = true)]
		private IEnumerable<Lazy<RalnoRa.ICashMachine>> _cashMachines;

        [ImportMany(typeof(RalnoRa.Loyalty_Processor.ILoyaltyProcessor), AllowRecomposition = true)]
        private IEnumerable<Lazy<RalnoRa.Loyalty_Processor.ILoyaltyProcessor>> _loyaltyProcessor;

        [ImportMany(typeof(RalnoRa.PosDevices.ITpaMachine), AllowRecomposition = true)]
        private IEnumerable<Lazy<RalnoRa.PosDevices.ITpaMachine>> _tpaMachines;



        public Gtk.Label labelBoardNumber = new Gtk.Label();
		public Gtk.Label labelEmployeeNumber = new Gtk.Label();
		public TableSelectionWT tableSelectionWT;
		public InitialContentWT initialContentWT;
		public BackgroundProcessUI backgroundProcessUI;
		public Gtk.Fixed fixedController;
		public static bool SingleTerminalInstallation;
		public static System.Timers.Timer longPressTimer;
		public static SplashDG splashWindow;
		public RalnoRa.Entities.AirMenu.AirMenuAPI airMenu;
		public CommandReceiver commandReceiver;
		public KeyboardMapper keyboardMapper;

		private RVCControllerBO fWController;
		/// <summary>
		/// Plain pass-through to fWController, with no validation or change notification.
		/// </summary>
		public RVCControllerBO FWController
		{
			get { return fWController; }
			set
			{
				fWController = value;
			}
		}
		public string RedirectMethod;
		public object[] RedirectParameters;

		private Gtk.Dialog dialog;
		private Gtk.HBox hboxMain;
		private Gtk.VBox vboxContent;
		private Gtk.VBox vboxController;

		private DeliveryUI _deliveryUI;
		private OnlineOrderRequestUI _onlineOrderRequestUI;

		public static RalnoRa.Utils.AppTaskManager AppTaskManager;
		/// <summary>
		/// System.Timers.Timer raises Elapsed on thread-pool threads, so any GTK work in the
		/// handlers must be marshalled to the main loop.
		/// </summary>
		public static System.Timers.Timer timerPrintSystem, timerConfigCheck, timerEnvia, timerMessage;

		public Gtk.EventBox eventBoxDeliveryAnimation;
		public Gtk.EventBox eventBoxNotificationIcon;

		private string functionStatus = "";

		/// <summary>
		/// Each construction overwrites AppWindow, so the static handlers always target the most
		/// recently created window.
		/// </summary>
		public MainWindow( SplashDG splash) : base(Gtk.WindowType.Toplevel)
		{
			AppWindow = this;
			splashWindow = splash;

			// Places the window's corner at 3000,3000, outside a 1024x768 screen. Build later
			// switches to CenterAlways positioning.
			this.Move(3000, 3000);
			this.Decorated = false;
		}

		/// <summary>
		/// Setting ShowingOfflineMessage before queuing the dialog means further retry-exceeded
		/// events are ignored until the user answers. Application.Invoke runs the dialog on the GTK
		/// main loop, because the event may arrive from another thread.
		/// </summary>
		void CurrentDatabase_ConnectionRetriesExceeded(object sender, EventArgs args)
		{
            if (Utils.GlobalVars.ShowingOfflineMessage == false)
            {
                FCONTA_FLAG = true;
                Utils.GlobalVars.ShowingOfflineMessage = true;
                Application.Invoke(delegate
                {
                    // Ok persists IsOffline to the ini file before shutting down, so the next
                    // start runs in offline mode.
                    if (MessageDG.ShowQuestionRetryOk(this, "PowerON", Utils.Localization.Language.Translate(38606)) == MessageDG.MessageResponse.Ok)
                    {
                        Utils.IniFile.IsOffline = true;
                        Utils.IniFile.Save();

                        if (Utils.Platform.IsWindows)
                        {
                            // Arguments starts null, and += treats null as empty. For example,
                            // with IniFile "shop.ini" and the default lic file, Arguments becomes
                            // " /IniFile=shop.ini". A non-default ini or lic file is therefore
                            // carried into the new process.
                            var newProcessInfo = new System.Diagnostics.ProcessStartInfo();
                            newProcessInfo.FileName = "xdwin.exe";
                            if (Utils.Constant.IniFile != "xd.ini")
                                newProcessInfo.Arguments += " /IniFile=" + Utils.Constant.IniFile;
                            if (Utils.Constant.LicFile != "xd.lic")
                                newProcessInfo.Arguments += " /LicFile=" + Utils.Constant.LicFile;
                            System.Diagnostics.Process.Start(newProcessInfo);
                        }

                        // The flag is cleared after Shutdown.Now(false); that only has an effect
                        // if Now returns.
                        Utils.Shutdown.Now(false);
                        Utils.GlobalVars.ShowingOfflineMessage = false;
                    }
                    else
                    {
                        // On Retry the flags are cleared before Connect, so a failure during
                        // reconnecting can raise the event again and show the question anew.
                        Utils.GlobalVars.ShowingOfflineMessage = false;

                        FCONTA_FLAG = false;
                        RalnoRa.Data.Db.Connect();
                    }

                }

                );
            }
        }

		/// <summary>
		/// Each status change writes its message and advances the splash progress by one step.
		/// Nothing happens once the splash window is hidden.
		/// </summary>
		void OfflineDatabaseManager_StatusChanged (object sender, OfflineProgressArgs e)
		{
			if (splashWindow.Visible) {
				splashWindow.SetText(OfflineDatabaseManager.GetStatusMessage(e.Status));
				splashWindow.Increment();
			}
		}

		private void Build()
		{
			// The window starts insensitive, so it ignores user input until Sensitive is set to
			// true again.
			this.Sensitive = false;
			this.Name = "XRest.MainWindow";
			// With no current brand, a fixed fallback title is used. Otherwise the brand's product
			// prefix is followed by " Software".
			this.Title = Branding.CurrentBrand == null ? "TalteTor" : Branding.CurrentBrand.ProductPrefix + " Software";
			// Window config
			WindowPosition = Gtk.WindowPosition.CenterAlways;
			this.Decorated = false;
			this.FocusOnMap = false;

			// Container child hboxMain.Gtk.Container+ContainerChild
			this.hboxMain = new Gtk.HBox();
			this.hboxMain.Name = "hboxMain";

			//window content

			// Container child hboxMain.Gtk.Container+ContainerChild
			this.vboxContent = new Gtk.VBox();
			this.vboxContent.Name = "vboxContent";
			// Container child hboxMain.Gtk.Container+ContainerChild
			this.hboxMain.Add(this.vboxContent);
			// BoxChild positions put vboxContent first (left) and vboxController second (right),
			// so the 250-pixel controller column sits on the right edge.
			Gtk.Box.BoxChild w287 = ((Gtk.Box.BoxChild)(this.hboxMain[this.vboxContent]));
			w287.Position = 0;

			// Container child hboxMain.Gtk.Container+ContainerChild
			this.vboxController = new Gtk.VBox();
			this.vboxController.WidthRequest = 250;
			this.vboxController.Name = "vboxController";
			// Container child hboxMain.Gtk.Container+ContainerChild
			this.hboxMain.Add(this.vboxController);
			Gtk.Box.BoxChild w288 = ((Gtk.Box.BoxChild)(this.hboxMain[this.vboxController]));
			w288.Position = 1;
			// Add
			this.Add(this.hboxMain);
			// windowController receives the window only after hboxMain has been added, so the
			// layout exists when it is handed over.
			windowController.SetMainWindow(this);

			// ShowAll marks every child widget visible while the window itself stays hidden, so
			// the whole tree appears at once when the window is shown.
			if ((this.Child != null)) {
				this.Child.ShowAll();
			}

			// The 1024x768 default size applies when the window is first mapped, centred by the
			// CenterAlways setting.
			DefaultWidth = 1024;
			DefaultHeight = 768;
			this.Hide();
		}
	}
}
