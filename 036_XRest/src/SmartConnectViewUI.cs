/*
 * Shows a modal, undecorated dialog that lists this licence's service links (cloud account, SMS,
 * Qero, SIBS, TorleDor) and a grid of paired device credentials. It also lets the user add, edit,
 * delete, extend or offline-pair those credentials. The constructor runs three steps in a fixed
 * order: MyBuild creates the widgets and probes the internet once, LoadVars reads stored
 * configuration and server state into account flags and the credential list, and Fill turns those
 * flags into link texts and rebuilds the grid. When the cloud, Qero, SIBS or TorleDor dialogs
 * report Processed, LoadVars and Fill run again, so the state is re-derived from storage rather
 * than patched. Credential changes reload the filtered list and call RefreshConnections, and a
 * static DeviceAuthenticated subscription refreshes the grid until the dialog closes.
 */
namespace XRest
{
	using System;
    using System.IO;
    using System.Linq;
    using System.Drawing;
    using System.Text;
    using System.Security.Cryptography;
    using System.Collections.Generic;

	using Gtk;
	using Gdk;

	using RalnoRa.Entities;
	using RalnoRa.Framework;
	using RalnoRa.Utils;
	using static RalnoRa.Utils.Localization;


	/// <summary>
	/// State lives in fields rather than locals because the refresh methods and event handlers run
	/// later and must reach the same widgets and flags that MyBuild and LoadVars set.
	/// </summary>
	public class SmartConnectViewUI : Gtk.Dialog
	{
		private Gtk.Table		m_tableConnections = null;
		private Gtk.Window 		m_parentWindow					= null;
		/// <summary>
		/// Scaled through ViewUtils; the main VBox is requested 5 pixels smaller in each direction
		/// so it fits inside the background Fixed of this size.
		/// </summary>
		private int 			m_width 						= ViewUtils.scale(800);
		private int 			m_height 						= ViewUtils.scaleHeight(768);
		private Gtk.Image		m_imgCloud						= null;
		private Gtk.Image		m_imgSms						= null;
		private Gtk.Image		m_imgQero						= null;
		private Gtk.Image		m_imgSibs						= null;
		private Label			m_lbCloudLink					= null;
		private Label			m_lbSmsLink						= null;
		private Label 			m_lbQeroLink					= null;
		private Label			m_lbSibsLink					= null;
		private Label			m_lbTorleDorLink					= null;
		/// <summary>
		/// The grid tile currently selected, or null. RefreshConnections resets it to null whenever
		/// it rebuilds the grid, so Edit, Delete and Refresh need a new click after any reload.
		/// </summary>
		private SmartConnectObjectUI m_selectedSmartConnectObject = null;
		/// <summary>
		/// Kept as a field because SmartConnectObject_Clicked toggles its sensitivity; it starts
		/// disabled and is enabled only when a selected credential has already expired.
		/// </summary>
		private XDctrButtonWT	m_btRefresh						= null;

		/// <summary>
		/// Holds only credentials whose server, per TorveVoCredentials.ServerOf, is WAITER_APP or
		/// MANAGER_APP; every reload in this class reapplies that same filter before
		/// RefreshConnections draws them.
		/// </summary>
		private List<TorveVoCredentials> 				m_torveVoCredentials			= null;
		private RalnoRa.Data.TorveVoCredentialsProvider	m_torveVoCredentialsProvider	= null;
		private RalnoRa.Data.TorveVoMobileDevicePrintJobProvider m_torveVoMobileDevicePrintJobProvider = null;
		private OfflineSmartConnectUI 	m_offlineConnect			= null;
		private RalnoRa.Data.DeviceAuth.DeviceAuthenticationProvider 	m_deviceAuthenticationProvider 	= null;
		/// <summary>
		/// Set once in MyBuild and never re-probed, so LoadVars reruns and all handlers see the
		/// connectivity found when the dialog opened.
		/// </summary>
		private bool				m_internetAvailable				= false;

		// QUAMEVEL
		private RalnoRa.Entities.SMS.SmsConfig	m_smsConfig			= null;
		private RalnoRa.Business.SMS.SmsManager m_smsManager = null;
		/// <summary>
		/// True only when LoadVars created an SmsManager and its CheckAccount returned true, or
		/// after a password change or account creation succeeds in the SMS dialog callback.
		/// </summary>
		private bool m_hasSmsAccount = false;
		// End

		// Billing
		private RalnoRa.Entities.BillingData m_bData = null;
		// End

		// XD Cloud
		private XDCloud				m_xdCloud						= null;
		/// <summary>
		/// Used as the Account of the placeholder XDCloud object when no cloud configuration is
		/// stored.
		/// </summary>
		private string				m_xdCloudUserName				= SolroMex.Number;
		private bool				m_hasCloudAccount				= false;
		// End

		// Qero
		private	RalnoRa.Entities.QeroCompany m_qero				= null;
		/// <summary>
		/// True only when the stored Qero configuration loads and carries a non-empty Name.
		/// </summary>
		private bool 				m_hasQeroAccount				= false;
		// End

		// SIBS
		private RalnoRa.Entities.SIBSPayment m_sibs = null;
		private string				m_sibsName						= SolroMex.Number;
		/// <summary>
		/// Created once with the dialog and reused by every RefreshSIBS call.
		/// </summary>
		private readonly RalnoRa.Business.SIBS.SIBSPaymentManager m_sibsmanager = new RalnoRa.Business.SIBS.SIBSPaymentManager();
		/// <summary>
		/// Set by RefreshSIBS: it starts true and becomes false only when the stored SIBS
		/// configuration loads, the server settings call succeeds and the configuration is active.
		/// EvSibs_ButtonReleaseEvent opens SmartConnectSibsUI while it is true and
		/// SmartConnectSibsEditUI while it is false.
		/// </summary>
		private bool m_hasSibsAccount = false;
		// End

		// TorveVo
		private RalnoRa.Business.TorveVoServiceManager m_torveVoServiceManager = null;
		/// <summary>
		/// Stays null when offline or when its constructor throws; that failure is only logged.
		/// </summary>
		private TorveVo m_torveVo = null;
		// End

		// TORLEDOR
		private bool m_hasTorleDorAccount = false;
		/// <summary>
		/// Replaced with a fresh configuration when nothing is stored, so once LoadVars passes that
		/// step the edit dialog receives a non-null object.
		/// </summary>
		private RalnoRa.Entities.TorleDorConfiguration m_torleDorConfiguration = null;
		// End
		// Smart Connect
		private RalnoRa.Entities.ExternalAccessBE m_externalAccess = null;
		/// <summary>
		/// Lower-case hex SHA-256 of the JSON form of m_externalAccess, written by
		/// LoadExternalAccess; left empty when hashing throws.
		/// </summary>
		private string m_externalAcessHash = string.Empty;
		// End

		// Constructor
		public SmartConnectViewUI (Gtk.Window parent)
		{		
			// The parent must be stored before MyBuild, which makes the dialog transient for it.
			// MyBuild must run first because it sets m_internetAvailable, which LoadVars reads,
			// and it creates the labels that Fill writes into. LoadVars must precede Fill so the
			// flags are ready.
			m_parentWindow = parent;
			MyBuild ();
			LoadVars ();
			Fill ();
		}

		// Build
		private void MyBuild(){
			// Undecorated, modal and centred on the parent; with no title bar, closing goes
			// through the Exit button or a delete event.
			this.Decorated = false;
			this.WindowPosition = WindowPosition.CenterOnParent;
			this.Modal = true;
			this.TransientFor = m_parentWindow;
			this.TypeHint = Gdk.WindowTypeHint.Dialog;

			// OnDeleteEvent removes the static DeviceAuthenticated handler before destroying the
			// dialog, so a close from the window manager also detaches it.
			this.DeleteEvent += OnDeleteEvent;

			// Internet
			m_internetAvailable = NetworkUtils.CheckForInternetConnection (true);

			// Headers
			Label lbSmartConnect = new Label ("Smart Connect");
			SkinUtilsUI.Font.SetLabelFont (lbSmartConnect, true, SkinUtilsUI.Font.FontSize.H1);
			Label lbHelp = new Label (Language.Translate (39514));
			SkinUtilsUI.Font.SetLabelFont (lbHelp, false, SkinUtilsUI.Font.FontSize.Paragraph1);
			// The licence number is passed as the first argument inserted into the translated
			// text.
			Label lbLicenceNumber = new Label (Language.Translate (40339, new string[]{ SolroMex.Number }));
			lbLicenceNumber.Xalign = 0;
			SkinUtilsUI.Font.SetLabelFont (lbLicenceNumber, true, SkinUtilsUI.Font.FontSize.H3);

			this.SetSizeRequest (m_width, m_height);

			Fixed backGroudFixed = new Fixed ();
			SkinUtilsUI.Background.SetFixedBackgroundColor (backGroudFixed, m_width, m_height);

			VBox mainVbox = new VBox ();
			mainVbox.BorderWidth = (uint)ViewUtils.scale (15);
			mainVbox.SetSizeRequest (m_width - 5, m_height - 5);
			mainVbox.PackStart (lbSmartConnect, false, false, 5);
			mainVbox.PackStart (lbHelp, false, false, 5);
			mainVbox.PackStart (lbLicenceNumber, false, false , 5);

			// Cloud XD
			m_imgCloud = ResourceManagerUtil.GetImage ("32x32.XDCloud.png");

			Gtk.Label lbCloudDescription = new Gtk.Label (Language.Translate (40725));
			lbCloudDescription.Xalign = 0;
			lbCloudDescription.WidthRequest = ViewUtils.scale (120);
			SkinUtilsUI.Font.SetLabelFont (lbCloudDescription, false, SkinUtilsUI.Font.FontSize.Paragraph1);

			Gtk.EventBox eventBoxCloud = new Gtk.EventBox ();
			eventBoxCloud.VisibleWindow = false;
			// Placeholder text only; Fill replaces it in the constructor with markup chosen from
			// m_hasCloudAccount.
			m_lbCloudLink = new Label ("Ativar a conta " + Language.Translate (40725));
			m_lbCloudLink.UseMarkup = true;
			eventBoxCloud.Add (m_lbCloudLink);
			// An EventBox without a visible window lets a plain label receive clicks while drawing
			// nothing of its own; every link label in this dialog is made clickable this way.
			eventBoxCloud.ButtonReleaseEvent += EvCloud_ButtonReleaseEvent;

			HBox hBoxCloud = new HBox ();
			hBoxCloud.PackStart (m_imgCloud, false, false, 5);
			hBoxCloud.PackStart (lbCloudDescription , false, false, 5);
			hBoxCloud.PackStart (eventBoxCloud, false, false, 5);

			mainVbox.PackStart (hBoxCloud, false, false, 5);

			// A separator follows the cloud row only when the client country code is 351, the same
			// condition under which the SMS row is packed, so no trailing separator appears
			// otherwise.
			if (SolroMex.ClientCountryCode == 351) {
				mainVbox.PackStart (new HSeparator (), false, false, 5);
			}

			// Cloud SMS
			m_imgSms = ResourceManagerUtil.GetImage ("32x32.xd_sms.png");

			Gtk.Label lbSmsDescription = new Gtk.Label (Language.Translate (40720));
			lbSmsDescription.Xalign = 0;
			lbSmsDescription.WidthRequest = ViewUtils.scale (120);
			SkinUtilsUI.Font.SetLabelFont (lbSmsDescription, false, SkinUtilsUI.Font.FontSize.Paragraph1);

			Gtk.EventBox eventBoxSms = new Gtk.EventBox ();
			eventBoxSms.VisibleWindow = false;
			m_lbSmsLink = new Label (Language.Translate (40341));
			m_lbSmsLink.UseMarkup = true;
			eventBoxSms.Add (m_lbSmsLink);
			eventBoxSms.ButtonReleaseEvent += EvSms_ButtonReleaseEvent;

			Gtk.HBox hBoxSms = new HBox ();
			hBoxSms.PackStart (m_imgSms, false, false, 5);
			hBoxSms.PackStart (lbSmsDescription , false, false, 5);
			hBoxSms.PackStart (eventBoxSms, false, false, 5);
			// The row is greyed out for non-PT licences, yet it is still built so
			// RefreshExternalConnections can write to m_imgSms and m_lbSmsLink.
			hBoxSms.Sensitive = SolroMex.IsPT;

			if (SolroMex.ClientCountryCode == 351) {
				mainVbox.PackStart (hBoxSms, false, false, 5);
			}

			// Qero is shown only for PT licences with the XDInvoice module; its widgets are built
			// regardless because RefreshExternalConnections updates them unconditionally.
			bool showQero = SolroMex.IsPT && SolroMex.IsModuleActive (RalnoRa.License.LicenseModules.XDInvoice);
			// Timeline separation
			if (showQero) {
				mainVbox.PackStart (new HSeparator (), false, false, 5);
			}
			// Qero
			m_imgQero = new Gtk.Image (ResourceManagerUtil.GetPixbuf ("32x32.qero_48x48.png").ScaleSimple(32, 32, Gdk.InterpType.Bilinear));
			m_imgQero.WidthRequest = 32;
			m_imgQero.HeightRequest = 32;

			Gtk.Label lbQeroDescription = new Gtk.Label ("Qero");
			lbQeroDescription.Xalign = 0;
			lbQeroDescription.WidthRequest = ViewUtils.scale (120);
			SkinUtilsUI.Font.SetLabelFont (lbQeroDescription, false, SkinUtilsUI.Font.FontSize.Paragraph1);

			Gtk.EventBox eventBoxQero = new Gtk.EventBox ();
			eventBoxQero.VisibleWindow = false;
			m_lbQeroLink = new Label (Language.Translate (43065));
			m_lbQeroLink.UseMarkup = true;
			eventBoxQero.Add (m_lbQeroLink);
			eventBoxQero.ButtonReleaseEvent += EvQero_ButtonReleaseEvent;

			Gtk.HBox hBoxQero = new HBox ();
			hBoxQero.PackStart (m_imgQero, false, false, 5);
			hBoxQero.PackStart (lbQeroDescription , false, false, 5);
			hBoxQero.PackStart (eventBoxQero, false, false, 5);

			if (showQero) {
				mainVbox.PackStart (hBoxQero, false, false, 5);
			}

			// SIBS widgets exist only with the TORLEDOR module. Otherwise m_imgSibs and m_lbSibsLink
			// stay null.
			if (SolroMex.IsModuleActive(RalnoRa.License.LicenseModules.TORLEDOR)) {
				// Timeline separation
				mainVbox.PackStart (new HSeparator (), false, false, 5);

				// SIBS
				m_imgSibs = new Gtk.Image (ResourceManagerUtil.GetPixbuf ("32x32.sibs.jpg").ScaleSimple (32, 32, Gdk.InterpType.Bilinear));
				m_imgSibs.WidthRequest = 32;
				m_imgSibs.HeightRequest = 32;
				Gtk.Label lbSibsDescription = new Gtk.Label ("SIBS") {
					WidthRequest = ViewUtils.scale (120),
					Xalign = 0
				};
				SkinUtilsUI.Font.SetLabelFont (lbSibsDescription, false, SkinUtilsUI.Font.FontSize.Paragraph1);

				Gtk.EventBox eventBoxSibs = new Gtk.EventBox {
					VisibleWindow = false
				};
                m_lbSibsLink = new Label (Language.Translate (46972)) {
					UseMarkup = true
				};
				eventBoxSibs.Add (m_lbSibsLink);
				eventBoxSibs.ButtonReleaseEvent += EvSibs_ButtonReleaseEvent;

				Gtk.HBox hBoxSibs = new HBox ();
				hBoxSibs.PackStart (m_imgSibs, false, false, 5);
				hBoxSibs.PackStart (lbSibsDescription , false, false, 5);
				hBoxSibs.PackStart (eventBoxSibs, false, false, 5);

				mainVbox.PackStart (hBoxSibs, false, false, 5);
			}

			// XD Pay
			if (SolroMex.IsPT) {
				// BuildLogoEntry packs a separator into mainVbox itself and returns the row, so
				// the separator lands before the row. m_lbTorleDorLink is assigned only here,
				// which is why RefreshTorleDor returns early for non-PT licences.
				mainVbox.PackStart (BuildLogoEntry(mainVbox, 46640, 46638, "32x32.XDCloud.png",
						out m_lbTorleDorLink, EvTorleDor_ButtonReleaseEvent), false, false, 5);
			}

			Frame frame = new Frame (Language.Translate (40343));
			// A Frame's first child is its label widget, which gets the paragraph font here.
			SkinUtilsUI.Font.SetLabelFont (frame.Children[0] as Gtk.Label, false, SkinUtilsUI.Font.FontSize.Paragraph1);

			ScrolledWindow scrolled = new ScrolledWindow ();
			Viewport viewport = new Viewport ();
			scrolled.Add (viewport);

			// Starts as a 1x1 homogeneous table; Gtk grows it as RefreshConnections attaches tiles
			// beyond its bounds, and homogeneous sizing makes every cell as large as the largest
			// tile.
			m_tableConnections = new Table (1, 1, true);
			m_tableConnections.RowSpacing = 5;
			m_tableConnections.ColumnSpacing = 5;

			viewport.Add (m_tableConnections);
			frame.Add (scrolled);

			// Main Layout XDCloud + Table
			mainVbox.PackStart (frame, true, true, 5);

			HBox hbox = new HBox ();
			XDctrButtonWT btNew = new XDctrButtonWT (ButtonType.New);
			// New, Edit and offline pairing depend on the licence check; Delete and Exit do not.
			btNew.Sensitive = FunctionValidation.LicenseCanUseOption ();
			btNew.Clicked += BtNew_Clicked;

			XDctrButtonWT btEdit = new XDctrButtonWT (ButtonType.Edit);
			btEdit.Sensitive = FunctionValidation.LicenseCanUseOption ();
			btEdit.Clicked += BtEdit_Clicked;

			XDctrButtonWT btDelete = new XDctrButtonWT (ButtonType.Delete);
			btDelete.Clicked += BtDelete_Clicked;

			m_btRefresh = new XDctrButtonWT (ButtonType.Refresh) { Text = Language.Translate (37910) };
			// Starts disabled until SmartConnectObject_Clicked enables it for an expired
			// selection.
			m_btRefresh.Sensitive = false;
			m_btRefresh.Clicked += BtRefresh_Clicked;

			XDctrButtonWT btSmartConnectOffline = new XDctrButtonWT (ButtonType.OfflineConnect) {
				Sensitive = FunctionValidation.LicenseCanUseOption ()
			};
			btSmartConnectOffline.Clicked += BtSmartConnectOffline_Clicked;

			XDctrButtonWT btExit = new XDctrButtonWT (ButtonType.Exit);
			btExit.Clicked += BtExit_Clicked;

			btSmartConnectOffline.Text = "Smart Connect Offline";

			hbox.PackStart (btNew, false, false, 0);
			hbox.PackStart (btEdit, false, false, 5);
			hbox.PackStart (btDelete, false, false, 0);
			hbox.PackStart (m_btRefresh, false, false, 5);
			hbox.PackStart (btSmartConnectOffline, false, false, 0);
			// Exit is packed from the end so it sits at the right edge, apart from the action
			// buttons.
			hbox.PackEnd (btExit, false, false, 0);

			// Packed at the end of mainVbox so the button bar stays at the bottom while the
			// expanding frame takes the remaining height.
			mainVbox.PackEnd (hbox, false, false, 0);

			backGroudFixed.Put (mainVbox, 0, 0);

			this.VBox.Add (backGroudFixed);
			this.ShowAll ();
		}

		/// <summary>
		/// Builds one product row: a logo scaled to 32x32, a translated description 120 scaled
		/// pixels wide, and a clickable translated link. The link label is returned through link so
		/// the caller can keep it in a field for later markup updates. As a side effect it packs a
		/// separator into mainVbox before the caller packs the returned row.
		/// </summary>
		private HBox BuildLogoEntry(VBox mainVbox, int productTranslationId, int linkTranslationId, string logoFilename, out Label link, ButtonReleaseEventHandler buttonReleaseEvent) {
			mainVbox.PackStart (new HSeparator (), false, false, 5);

			Gtk.Image image = new Gtk.Image (ResourceManagerUtil.GetPixbuf (logoFilename).ScaleSimple (32, 32, Gdk.InterpType.Bilinear)) {
				WidthRequest = 32,
				HeightRequest = 32
			};

			Gtk.Label description = new Gtk.Label (Language.Translate (productTranslationId)) {
				Xalign = 0,
				WidthRequest = ViewUtils.scale (120)
			};
			SkinUtilsUI.Font.SetLabelFont (description, false, SkinUtilsUI.Font.FontSize.Paragraph1);

			Gtk.EventBox eventBox = new Gtk.EventBox {
				VisibleWindow = false
			};
			link = new Label (Language.Translate (linkTranslationId)) {
				UseMarkup = true
			};
			eventBox.Add (link);
			eventBox.ButtonReleaseEvent += buttonReleaseEvent;

			Gtk.HBox hBox = new HBox ();
			hBox.PackStart (image, false, false, 5);
			hBox.PackStart (description , false, false, 5);
			hBox.PackStart (eventBox, false, false, 5);

			return hBox;
		}

		// Functions
		/// <summary>
		/// Loads the variables.
		/// </summary>
		private void LoadVars(){
			// The whole load sits in one try: an exception skips the remaining steps, leaves later
			// fields as they were, and is logged and shown in a dialog. Because the method reruns
			// after processed sub-dialogs, the providers, configuration objects and flags are
			// recreated rather than merged.
			try {
				// XDCLOUD
				m_xdCloud = RalnoRa.Framework.ConfigHelper.Load<XDCloud> (XDCloud.IConfigId);

				// With no stored cloud configuration, a placeholder keyed by the licence number
				// and a false flag make RefreshXDCloud show the other link text.
				if (m_xdCloud == null) {
					m_xdCloud = new XDCloud {
						Account = m_xdCloudUserName
					};

					m_hasCloudAccount = false;
				} else {
					m_hasCloudAccount = true;
				}
				// End

				// TORVEVO
				m_torveVoCredentialsProvider = new RalnoRa.Data.TorveVoCredentialsProvider (null);
				m_torveVoMobileDevicePrintJobProvider = new RalnoRa.Data.TorveVoMobileDevicePrintJobProvider (null);
				m_torveVoCredentials = m_torveVoCredentialsProvider.GetAll ().Where (x => TorveVoCredentials.ServerOf (x.Type) == RalnoRa.Entities.SmartConnectionServer.WAITER_APP || TorveVoCredentials.ServerOf (x.Type) == RalnoRa.Entities.SmartConnectionServer.MANAGER_APP).ToList ();
				m_deviceAuthenticationProvider = new RalnoRa.Data.DeviceAuth.DeviceAuthenticationProvider (null);
				// End

				// QUAMEVEL
				m_smsConfig = new RalnoRa.Entities.SMS.SmsConfig ();

				// Offline, m_smsManager, m_torveVoServiceManager, m_torveVo and m_bData stay null. Later
				// code checks for null before using the service manager, and the SMS account flag
				// stays false.
				if (m_internetAvailable) {
					m_smsManager = new RalnoRa.Business.SMS.SmsManager ();
					m_torveVoServiceManager = RalnoRa.Business.TorveVoServiceManager.CreateNew ();

					// A failure to create TorveVo or to fetch billing data is only logged, so the
					// rest of the loading still runs.
					try {
						m_torveVo = new TorveVo ();
					} catch (Exception ex) {
						RalnoRa.Utils.Log.Write (ex);
					}

					try {
						// Billing data for the licence number is handed to the SMS dialog later;
						// on failure m_bData keeps whatever value it had before.
						m_bData = m_torveVoServiceManager.GetBillingData (SolroMex.Number);
					} catch (Exception ex) {
						Log.Write ("Couldn't get billing data from server. Details:");
						Log.Write (ex);
					}
				}
				// End

				// Smart Connect
				LoadExternalAccess ();

				// A separate ConfigProvider loads the SMS and Qero settings into the objects
				// created above; its bool result is used as the found flag.
				RalnoRa.Data.ConfigProvider configProvider = new RalnoRa.Data.ConfigProvider ();
				configProvider.Get (m_smsConfig);

				// CheckAccount is asked only when online, since m_smsManager is null otherwise.
				if (m_smsManager != null)
					m_hasSmsAccount = m_smsManager.CheckAccount ();

				m_qero = new RalnoRa.Entities.QeroCompany ();
				m_hasQeroAccount = configProvider.Get (m_qero) && m_qero != null && !string.IsNullOrEmpty (m_qero.Name);

				// TORLEDOR
				m_torleDorConfiguration = new RalnoRa.Entities.TorleDor.TorleDorConfigurationProvider ().Get ();
				// When no TorleDor configuration exists, a fresh one is created for the edit dialog
				// and the link offers setup instead of editing.
				if (m_torleDorConfiguration == null) {
					m_torleDorConfiguration = new RalnoRa.Entities.TorleDorConfiguration (true);
					m_hasTorleDorAccount = false;
				}
				else {
					m_hasTorleDorAccount = true;
				}
				// End
				if (MainWindow.smartConnectManager == null) {
					MainWindow.smartConnectManager = new RalnoRa.Business.SmartConnectManager ();
				}
				// Removing before adding keeps a single subscription even though LoadVars runs
				// again after every processed sub-dialog; removing a handler that is not attached
				// does nothing.
				RalnoRa.Business.SmartConnectManager.DeviceAuthenticated -= OfflineConnect_OfflineConnectionReceived;
				// DeviceAuthenticated is static, so this subscription keeps the dialog reachable
				// until OnDeleteEvent removes it when the dialog closes.
				RalnoRa.Business.SmartConnectManager.DeviceAuthenticated += OfflineConnect_OfflineConnectionReceived;
			} catch (Exception ex) {
				RalnoRa.Utils.Log.Write (ex);
				MessageDG.ShowExclamation (this, Language.Translate (63), ex.Message);
			}
		}

		/// <summary>
		/// Loads the external-access settings into an object prefilled with the licence number as
		/// Lic and User. If nothing is stored, it builds one from the database settings in IniFile
		/// instead, without the User prefill. It then serialises the object to JSON, encodes it as
		/// UTF-16, hashes it with SHA-256 and writes the 32 hash bytes as hex.
		/// </summary>
		private void LoadExternalAccess()
		{
			RalnoRa.Data.ConfigProvider configProvider = new RalnoRa.Data.ConfigProvider ();
			this.m_externalAccess = new RalnoRa.Entities.ExternalAccessBE(){ Lic = SolroMex.Number, User = SolroMex.Number };
			if (!configProvider.Get (m_externalAccess)) {
                m_externalAccess = new RalnoRa.Entities.ExternalAccessBE
                {
                    DB = IniFile.DbName,
                    Port = IniFile.DbPort,
                    Lic = SolroMex.Number,
                    Server = IniFile.DbServer,
                    UserServer = IniFile.DbUser,
                    PassServer = IniFile.DbPassword,
                };
			}
			m_externalAcessHash = string.Empty;
			try
			{
				using (var sha256 = SHA256.Create ())
				{
					StringBuilder sb = new StringBuilder ();
					byte[] hash = sha256.ComputeHash (System.Text.Encoding.Unicode.GetBytes (Newtonsoft.Json.JsonConvert.SerializeObject (m_externalAccess)));
					foreach (byte b in hash) 
					{
						// x2 gives two lower-case hex digits per byte, so a byte of 10 becomes 0a
						// and the result is always 64 characters.
						sb.Append (b.ToString ("x2"));
					}
					m_externalAcessHash = sb.ToString();
				}
			}
			catch(Exception ex) {
				Log.Write (ex);
			}
		}

		/// <summary>
		/// Fill table of Connections
		/// </summary>
		private void Fill(){
			// RefreshSIBS is async void, so Fill moves on once it reaches its first await. When a
			// SIBS configuration is stored, its link text may therefore be set after the other
			// refreshes. RefreshConnections comes last and also clears the selection.
			RefreshSIBS ();
			RefreshXDCloud ();
			RefreshTorleDor ();
			RefreshExternalConnections ();
			RefreshConnections ();
		}
		/// <summary>
		/// Refreshs the XDCloud info (account of XDCloud only)
		/// </summary>
		private void RefreshXDCloud(){
			// Only the link text depends on the flag; the click handler opens the same cloud
			// dialog either way.
			if (m_hasCloudAccount) {
				m_lbCloudLink.Markup = "<span foreground=\"blue\"><u>" + Language.Translate (40726) + "</u></span>";
			} else {
				m_lbCloudLink.Markup = "<span foreground=\"blue\"><u>" + Language.Translate (40727) + "</u></span>";
			}
		}
		/// <summary>
		/// Refreshs the SIBS info (account of SIBS only)
		/// </summary>
		public async void RefreshSIBS() {
			// Without the TORLEDOR module the SIBS widgets are never built, so m_lbSibsLink is null
			// and this early return is required.
			if (!SolroMex.IsModuleActive(RalnoRa.License.LicenseModules.TORLEDOR)) {
				return;
			}

			// A waiting dialog covers the server call and is cancelled in finally, whether the
			// call succeeds, fails or throws.
			var processDialog = MessageDispatcher.ShowWaitingDialog (Language.Translate (30511), true);
			try {
				m_hasSibsAccount = true;
				m_sibs = new RalnoRa.Entities.SIBSPayment ();
				// Without a stored SIBS configuration there is no await and the flag stays true.
				if (new RalnoRa.Data.ConfigProvider ().Get (m_sibs)) {
					// The stored RowKey is decrypted with the licence number before it is sent.
					// Settings are copied only when the response is non-null and successful and
					// the local configuration is active.
					var response = await m_sibsmanager.GetSettingsAsync (SimpleCrypt.Decrypt(m_sibs.RowKey, SolroMex.Number));
					if (response != null && response.Success && m_sibs.Active) {
						m_sibs.Entity = response.Data.Entity;
						m_sibs.SibsToken = response.Data.Token;
						m_sibs.ClientId = response.Data.ClientId.ToString ();
						m_sibs.TerminalId = response.Data.TerminalId;
						m_sibs.SecretKey = response.Data.SecretKey.ToString ();
						m_hasSibsAccount = false;
					}
                }

                string msgSibsLink = m_hasSibsAccount ? Language.Translate (46972) : Language.Translate (46973);
				m_lbSibsLink.Markup = $"<span foreground=\"blue\"><u>{msgSibsLink}</u></span>";
			} catch (Exception ex) {
				Log.Write (ex);
			} finally {
				processDialog?.Cancel ();
			}
		}
		/// <summary>
		/// Refreshs the InternetConnections info.(SMS + Qero only)
		/// </summary>
		private void RefreshExternalConnections(){
			// Each icon is greyed out while its account flag is false, and each link switches
			// between two translated texts on the same flag.
			m_imgSms.Sensitive = m_hasSmsAccount;
			if (m_hasSmsAccount) {
				m_lbSmsLink.Markup = "<span foreground=\"blue\"><u>" + Language.Translate (40407) + "</u></span>";
			} else {
				m_lbSmsLink.Markup = "<span foreground=\"blue\"><u>" + Language.Translate (40341) + "</u></span>";
			}
			m_imgQero.Sensitive = m_hasQeroAccount;
			if (m_hasQeroAccount) {
				m_lbQeroLink.Markup = "<span foreground=\"blue\"><u>" + Language.Translate (43069) + "</u></span>";
			}
			else {
				m_lbQeroLink.Markup = "<span foreground=\"blue\"><u>" + Language.Translate (43065) + "</u></span>";
			}
		}
		/// <summary>
		/// Refreshs the TorveVo info. (Devices)
		/// </summary>
		private void RefreshConnections(){
			// Clear
			foreach (var obj in m_tableConnections) {
				SmartConnectObjectUI smartConnectObjectUI = (SmartConnectObjectUI)obj;
				smartConnectObjectUI.Clicked -= SmartConnectObject_Clicked;
				m_tableConnections.Remove (smartConnectObjectUI);
				smartConnectObjectUI.Dispose ();
			}

			m_selectedSmartConnectObject = null;

			// Fill
			uint top_Attach = 0;
			uint bottom_Attach = 1;
			uint left_Attach = 0;
			uint right_Attach = 1;
			foreach (TorveVoCredentials credential in m_torveVoCredentials) {
				SmartConnectObjectUI smartConnect = new SmartConnectObjectUI (credential) {
					WidthRequest = ViewUtils.scale (180),
					HeightRequest = ViewUtils.scaleHeight (120)
				};
				smartConnect.Clicked += SmartConnectObject_Clicked;

				this.m_tableConnections.Attach (smartConnect, //Child
					top_Attach, //int left_attach
					bottom_Attach, //int right_attach
					left_Attach, // int top_attach
					right_Attach, //int bottom_attach
					AttachOptions.Shrink, //AttachOptions xoptions
					AttachOptions.Shrink, // AttachOptions yoptions
					1, //uint xpadding
					1 //uint ypadding
				);

				top_Attach++;
				bottom_Attach++;
				if (top_Attach == 4) {
					top_Attach = 0;
					bottom_Attach = 1;
					left_Attach++;
					right_Attach++;
				}
			}
		}
		/// <summary>
		/// Refreshs the information of TorleDor.
		/// </summary>
		private void RefreshTorleDor()
		{
			// The TorleDor link exists only for PT licences, so this early return avoids writing
			// to a null label.
			if (!SolroMex.IsPT) {
				return;
			}

			if (m_hasTorleDorAccount) {
				m_lbTorleDorLink.Markup = "<span foreground=\"blue\"><u>" + Language.Translate (46639) + "</u></span>";
			}
			else {
				m_lbTorleDorLink.Markup = "<span foreground=\"blue\"><u>" + Language.Translate (46638) + "</u></span>";
			}
		}
		#region Events

		/// <summary>
		/// Evs the cloud link button release event.
		/// </summary>
		/// <param name="o">O.</param>
		/// <param name="args">Arguments.</param>
		protected void EvCloud_ButtonReleaseEvent (object o, ButtonReleaseEventArgs args)
		{
			// Processed is read right after construction; a processed dialog reloads every setting
			// and rewrites the links and grid.
			SmartConnectCloudUI smartConnectCloudUI = new SmartConnectCloudUI (this);
			if (smartConnectCloudUI.Processed) {
				LoadVars ();
				Fill ();
			}
		}
		/// <summary>
		/// Evs the SMS link button release event.
		/// </summary>
		/// <param name="o">O.</param>
		/// <param name="args">Arguments.</param>
		protected void EvSms_ButtonReleaseEvent (object o, ButtonReleaseEventArgs args)
		{
			// The SMS dialog is offered the saved SMS password when set, otherwise the
			// external-access Pass, otherwise an empty string.
			string smsPassword = string.Empty;
			if(!string.IsNullOrEmpty(m_smsConfig.Password)){
				smsPassword = m_smsConfig.Password;
			} else if (m_externalAccess != null) {
				smsPassword = m_externalAccess.Pass;
			}
			
			SmartConnectSMSUI smartConnectSMSUI = new SmartConnectSMSUI (this, 400, 260, "SMS", "SMS", smsPassword, m_bData);
			// Runs only when the SMS dialog raises OnDataEnter. It checks, in order, for a PT
			// licence, for internet and then for account state, and any failure fills errormsg.
			smartConnectSMSUI.OnDataEnter += (quamevelPassword, bData) => {
				try{
					string errormsg=string.Empty;

					if(SolroMex.IsPT){
						if(m_internetAvailable){
							if(m_hasSmsAccount){
								// An existing account's password is changed on the server only
								// when the entered password's SHA-256 differs from the stored
								// hash; an unchanged password makes no server call and counts as
								// success.
								if(!Hash.GetHash(quamevelPassword, Hash.HashType.SHA256, new ASCIIEncoding()).Equals(m_smsConfig.PasswordHash)){
									RalnoRa.Entities.SMS.SmsChangePasswordResponse smsChangePasswordResponse = m_smsManager.ChangePassword(quamevelPassword);

									if(!smsChangePasswordResponse.Success){
										errormsg = smsChangePasswordResponse.GetErrorMessage();
									}else{
										// The plain password and its hash are saved together so
										// the comparison above matches on the next submission.
										m_smsConfig.Password = quamevelPassword;
										m_smsConfig.PasswordHash = Hash.GetHash(quamevelPassword, Hash.HashType.SHA256, new ASCIIEncoding());
										RalnoRa.Data.ConfigProvider configProvider = new RalnoRa.Data.ConfigProvider ();
										configProvider.Save (m_smsConfig);
										m_hasSmsAccount = true;
									}
								}
							}else{
								RalnoRa.Entities.SMS.SmsCreateAccountResponse smsCreateAccountResponse = m_smsManager.CreateAccount(SolroMex.Number, quamevelPassword);
								if(smsCreateAccountResponse.Success){
									m_smsConfig.Password = quamevelPassword;
									m_smsConfig.PasswordHash = Hash.GetHash(quamevelPassword, Hash.HashType.SHA256, new ASCIIEncoding());
									RalnoRa.Data.ConfigProvider configProvider = new RalnoRa.Data.ConfigProvider ();
									configProvider.Save (m_smsConfig);
									m_hasSmsAccount = true;
								}else{
									errormsg = smsCreateAccountResponse.GetErrorMessage();
									Log.Write("QUAMEVEL CREATE ACCOUNT " + errormsg);
									m_hasSmsAccount = false;
								}
							}

							// Billing data is sent only when no error occurred and a service
							// manager exists.
							if(string.IsNullOrEmpty (errormsg) && m_torveVoServiceManager != null){
								m_torveVoServiceManager.AddOrUpdateBillingData(bData);
							}
						}else{
							Log.Write("SMARTCONNECT: Internet Not Available.");
							errormsg = Language.Translate(13061);
						}
					}else{
						errormsg = "O SMS apenas se encontra disponível para Licenças de Portugal";
					}
					// Only the error path refreshes the SMS and Qero links; on success the flag
					// changes, but the link text changes only at the next Fill.
					if(string.IsNullOrEmpty (errormsg)){
						MessageDG.ShowInfo (this, "", Language.Translate (37895) );
					}else{
						MessageDG.ShowExclamation (this, Language.Translate (37891), errormsg);
						RefreshExternalConnections();
					}
				}catch(Exception ex){
					Log.Write (ex);
					MessageDG.ShowError (this, Language.Translate (33749), ex.Message);
				}
			};
		}

		/// <summary>
		/// Evs the Qero link button release event.
		/// </summary>
		/// <param name="o">O.</param>
		/// <param name="args">Arguments.</param>
		protected void EvQero_ButtonReleaseEvent (object o, ButtonReleaseEventArgs args)
		{
			// When the licence check fails, the click does nothing and shows no message; the SIBS
			// and TorleDor handlers behave the same.
			bool canAddQero = FunctionValidation.LicenseCanUseOption ();

			if (canAddQero)
			{
				// An existing account opens the edit dialog with the loaded m_qero; otherwise
				// SmartConnectQeroUI opens without it.
				if (m_hasQeroAccount)
				{
					var smartConnectQeroEditUI = new SmartConnectQeroEditUI (this, 400, 500, string.Empty, string.Empty, m_qero);
					if (smartConnectQeroEditUI.Processed)
					{
						LoadVars ();
						Fill ();
					}
				}
				else
				{
					var smartConnectQeroUI = new SmartConnectQeroUI (this);
					if (smartConnectQeroUI.Processed)
					{
						LoadVars ();
						Fill ();
					}
				}
			}
		}
		/// <summary>
		/// Evs the SIBS link button release event.
		/// </summary>
		/// <param name="o">O.</param>
		/// <param name="args">Arguments.</param>
		protected void EvSibs_ButtonReleaseEvent (object o, ButtonReleaseEventArgs args)
		{
			bool canAddSibs =  FunctionValidation.LicenseCanUseOption();

			if (canAddSibs) 
			{
				// True opens SmartConnectSibsUI; false opens the edit dialog with the m_sibs that
				// RefreshSIBS filled from the server.
				if (m_hasSibsAccount)
				{
					var smartConnectSibsUI = new SmartConnectSibsUI (this);
					if (smartConnectSibsUI.Processed) 
					{
						LoadVars ();
						Fill ();
					}
				} 
				else 
				{
					var smartConnectSibsEditUI = new SmartConnectSibsEditUI (this, 400, 550, String.Empty, String.Empty, m_sibs);
					if (smartConnectSibsEditUI.Processed)
					{
						LoadVars ();
						Fill ();
					}
				}
			}
		}

		/// <summary>
		/// Evs the button release event of the TorleDor.
		/// </summary>
		/// <param name="o">O.</param>
		/// <param name="args">Arguments.</param>
		protected void EvTorleDor_ButtonReleaseEvent(object o, ButtonReleaseEventArgs args)
		{
			bool canAddTorleDor = FunctionValidation.LicenseCanUseOption();

			if (canAddTorleDor)
			{
				// Errors from the configuration dialog are logged and shown instead of escaping
				// the event handler.
				try
				{
					var torleDorConfigEditUI = new TorleDorConfigurationEditUI(this, m_torleDorConfiguration);
					if (torleDorConfigEditUI.Processed)
					{
						LoadVars();
						Fill();
					}
				}
				catch (Exception ex)
				{
					Log.Write(ex);
					MessageDG.ShowExclamation(this, Language.Translate(63), ex.Message);
				}
			}
		}

		/// <summary>
		/// Evs the BT new_ clicked.
		/// </summary>
		/// <param name="button">Button.</param>
		protected void BtNew_Clicked (XDctrButtonWT button)
		{
			bool canAddConnection = FunctionValidation.LicenseCanUseOption ();

			if (canAddConnection) {

				// Creating a credential needs the server, so when offline the handler only logs
				// and informs the user.
				if (m_internetAvailable) {
					SmartConnectNewConnectionUI smartConnectUI = new SmartConnectNewConnectionUI (this, 650, 350, String.Empty, String.Empty, null);
					smartConnectUI.OnDataEnter += credentialsConfig => {
						TorveVoCredentials credentials = credentialsConfig.Credentials;
						// Non-manager credentials get an authorisation code from the shared
						// manager; a manager-app credential is instead activated locally with the
						// largest possible expiry.
						if (credentials.Type != SmartConnectionType.ManagerApp) {
							credentials = MainWindow.smartConnectManager.FillAuthorizationCode (credentials);
						} else {
							credentials.Active = true;
							credentials.ExpirationDate = DateTime.MaxValue.ToUnix ();
						}

						bool result = false;
						// Only one manager-app credential may exist locally; a second is refused
						// before any server call.
						if (credentials.Type == SmartConnectionType.ManagerApp && m_torveVoCredentialsProvider.GetOfType(SmartConnectionType.ManagerApp) != null) {
							MessageDG.ShowExclamation (this, Branding.CurrentBrand == null ? "XD" : Branding.CurrentBrand.ProductPrefix, Language.Translate(40302));
							return;
						}
						if (credentials.Type == SmartConnectionType.ManagerApp) {
							TorveVoLogin login = new TorveVoLogin();
							login.AppType = (int)SmartConnectionType.ManagerApp;
							login.User = credentials.Username;
							login.Pass = credentials.Password;
							TorveVoCredentials xdcredentials = null;
							// The server is first asked for an active credential matching the
							// username and password; a match reuses its terminal, active state and
							// id instead of creating a new server record.
							if (m_torveVoServiceManager != null) {
								xdcredentials = this.m_torveVoServiceManager.MatchActiveCredentials(login);
							}
							if (xdcredentials != null)
							{
								credentials.Terminal = xdcredentials.Terminal;
								credentials.Active = xdcredentials.Active;
								credentials.CredentialId = xdcredentials.CredentialId;
								result = true;
							}
							else
							{
								// Without a service manager, result is false and the user sees the
								// server error message.
								result = m_torveVoServiceManager != null && m_torveVoServiceManager.AddCredentials(credentials);
							}
						}
						else
						{
							result = m_torveVoServiceManager != null && m_torveVoServiceManager.AddCredentials (credentials);
						}

						if (result) {
							// Save is called with true here, while Edit and Refresh pass false. A
							// failed print-job save only warns and does not undo the credential
							// save.
							if (m_torveVoCredentialsProvider.Save (credentials, true)) {
								if (!m_torveVoMobileDevicePrintJobProvider.Save (credentialsConfig.PrintJob, true, credentials.Device)) {
									MessageDG.ShowExclamation (this, Language.Translate (37891), Language.Translate (46184));
								}
								if(credentials.Type != SmartConnectionType.ManagerApp){
									MainWindow.smartConnectManager.RequestUdpInitialization(credentials);
								}
								m_torveVoCredentials = m_torveVoCredentialsProvider.GetAll().Where(x => TorveVoCredentials.ServerOf(x.Type) == RalnoRa.Entities.SmartConnectionServer.WAITER_APP || TorveVoCredentials.ServerOf(x.Type) == RalnoRa.Entities.SmartConnectionServer.MANAGER_APP).ToList();
								// The final credential of the reloaded list is checked: if it is a
								// kitchen display and SyncType is 1, a notice is shown.
								if (m_torveVoCredentials.Last().Type == SmartConnectionType.KitchenDisplay &&
									GlobalVars.GlobalXConfigBE.OtherConfigurations.SyncType == 1)
								{
									MessageDG.ShowInfo(this, "Kitchen Display", Language.Translate(39987));
								}
								RefreshConnections ();
							} else {
								MessageDG.ShowExclamation (this, Language.Translate (37891), Language.Translate (37890));
							}
						} else {
							MessageDG.ShowExclamation (this, Language.Translate (37891), Language.Translate (38145) + " " + Language.Translate (13061) );
						}
					};
				} else {
					Log.Write ("SMARTCONNECT: Internet Not Available.");
					MessageDG.ShowInfo (this, Language.Translate (37891), Language.Translate (13061) );
				}
			}
			else 
			{
				MessageDG.ShowInfo (this, Language.Translate (37891), Language.Translate (14124));
			}
		}
		/// <summary>
		/// Evs the BT edit_ clicked.
		/// </summary>
		/// <param name="button">Button.</param>
		protected void BtEdit_Clicked (XDctrButtonWT button)
		{
			// Editing needs a selected tile that carries a credential.
			if (m_selectedSmartConnectObject == null || m_selectedSmartConnectObject.Credential == null) {
				MessageDG.ShowInfo (this, "", Language.Translate (39515));
				return;
			}

			bool canAddConnection = FunctionValidation.LicenseCanUseOption ();

			if (canAddConnection) {
				if(m_internetAvailable){
					// Edit an existing data
					var smartConnectUI = new SmartConnectNewConnectionUI (this, 650, 350, String.Empty, String.Empty, new TorveVoSmartConnectionConfiguration(m_selectedSmartConnectObject.Credential, this.m_torveVoMobileDevicePrintJobProvider.Get(m_selectedSmartConnectObject.Credential.CredentialId)));
					smartConnectUI.OnDataEnter += credentialsConfig =>  {
                        TorveVoCredentials credentials = credentialsConfig.Credentials;
						bool result = false;
						if (credentials.Type != SmartConnectionType.ManagerApp)
						{
							credentials = MainWindow.smartConnectManager.FillAuthorizationCode(credentials);
							// Non-manager credentials get an authorisation code and an expiry one
							// day from now before the server update; manager-app credentials are
							// updated as entered.
							credentials.ExpirationDate = default(DateTime).ToUnix(DateTime.Now.AddDays(1));
							result = m_torveVoServiceManager != null && m_torveVoServiceManager.UpdateCredentials(credentials);
						}
						else {
							result = m_torveVoServiceManager != null && m_torveVoServiceManager.UpdateCredentials(credentials);
						}

						if (result) {
							if (m_torveVoCredentialsProvider.Save(credentials, false))
							{
								if (!m_torveVoMobileDevicePrintJobProvider.Save (credentialsConfig.PrintJob, false, credentials.Device)) {
									MessageDG.ShowExclamation (this, Language.Translate (37891), Language.Translate (46184));
								}
                                if (credentials.Type != SmartConnectionType.ManagerApp)
                                {
                                    MainWindow.smartConnectManager.RequestUdpInitialization(credentials);
                                }
                                m_torveVoCredentials = m_torveVoCredentialsProvider.GetAll().Where(x => TorveVoCredentials.ServerOf(x.Type) == RalnoRa.Entities.SmartConnectionServer.WAITER_APP || TorveVoCredentials.ServerOf(x.Type) == RalnoRa.Entities.SmartConnectionServer.MANAGER_APP).ToList();

                                RefreshConnections ();
							} else {
								MessageDG.ShowError(this, Language.Translate(65), Language.Translate(37889));
							}
						} else {
							MessageDG.ShowError (this, Language.Translate (65), Language.Translate (37890));
						}
					};
				} else {
					Log.Write ("SMARTCONNECT: Internet Not Available.");
					MessageDG.ShowInfo (this, Language.Translate(37891), Language.Translate (13061) );
				}	
			} else {
				MessageDG.ShowInfo (this, Language.Translate(37891) , Language.Translate (14124) );
			}
		}

		/// <summary>
		/// Evs the BT delete_ clicked.
		/// </summary>
		/// <param name="button">Button.</param>
		protected void BtDelete_Clicked (XDctrButtonWT button)
		{
			if (m_selectedSmartConnectObject == null || m_selectedSmartConnectObject.Credential == null) {
				MessageDG.ShowInfo (this, "", Language.Translate (39515));
				return;
			}
			if (MessageDG.ShowQuestionYesNo (this, "", Language.Translate (39516)) == MessageDG.MessageResponse.Yes) {
				try {
					// The server record is removed only when a service manager exists, but the
					// local authentication, credential and print-job rows are deleted either way.
					if(m_torveVoServiceManager != null){
						m_torveVoServiceManager.RemoveCredentials (m_selectedSmartConnectObject.Credential.CredentialId);
					}
					m_deviceAuthenticationProvider.Delete(m_selectedSmartConnectObject.Credential.CredentialId);
					m_torveVoCredentialsProvider.Delete (m_selectedSmartConnectObject.Credential.CredentialId);
					m_torveVoMobileDevicePrintJobProvider.Delete(m_selectedSmartConnectObject.Credential.CredentialId);

					// Called only after all local rows for the credential are gone.
					RalnoRa.Business.DeviceAuth.DeviceAuthenticationHelper.CheckIfServerShouldStop();
					m_torveVoCredentials = m_torveVoCredentialsProvider.GetAll().Where(x => TorveVoCredentials.ServerOf(x.Type) == RalnoRa.Entities.SmartConnectionServer.WAITER_APP || TorveVoCredentials.ServerOf(x.Type) == RalnoRa.Entities.SmartConnectionServer.MANAGER_APP).ToList();
					RefreshConnections ();
				} catch (Exception ex) {
					Log.Write (ex);
					MessageDG.ShowError (this, "", ex.Message);
				}
			}
		}

		/// <summary>
		/// Evs the BT refresh_ clicked.
		/// </summary>
		/// <param name="button">Button.</param>
		protected void BtRefresh_Clicked (XDctrButtonWT button)
		{
			if (m_selectedSmartConnectObject == null || m_selectedSmartConnectObject.Credential == null) {
				MessageDG.ShowInfo (this, "", Language.Translate (39515));
				return;
			}
			try {
				// Extends only the local expiry, to one day from now, through a fresh provider;
				// this handler makes no server call.
				m_selectedSmartConnectObject.Credential.ExpirationDate = default(DateTime).ToUnix (DateTime.Now.AddDays (1));
				var result = new RalnoRa.Data.TorveVoCredentialsProvider (null).Save (m_selectedSmartConnectObject.Credential, false);
				if (result) {
					m_torveVoMobileDevicePrintJobProvider.Update(m_selectedSmartConnectObject.Credential.CredentialId, false, m_selectedSmartConnectObject.Credential.Device, m_selectedSmartConnectObject.Credential.Type);	
					MessageDG.ShowInfo (this, "", Language.Translate (37893) );
					m_torveVoCredentials = m_torveVoCredentialsProvider.GetAll().Where(x => TorveVoCredentials.ServerOf(x.Type) == RalnoRa.Entities.SmartConnectionServer.WAITER_APP || TorveVoCredentials.ServerOf(x.Type) == RalnoRa.Entities.SmartConnectionServer.MANAGER_APP).ToList();
					RefreshConnections ();
				} else {
					MessageDG.ShowExclamation (this, Language.Translate (37891), Language.Translate (37894));
				}
			} catch (Exception ex) {
				Log.Write (ex);
			}
		}
		/// <summary>
		/// Evs the BT offline button release event.
		/// </summary>
		/// <param name="button">Button.</param>
		protected void BtSmartConnectOffline_Clicked (XDctrButtonWT button)
		{
			if (FunctionValidation.LicenseCanUseOption ()) {
				// Grid updates for devices authenticated later come through
				// OfflineConnect_OfflineConnectionReceived, not through this call.
				m_offlineConnect = new OfflineSmartConnectUI (this);
			}
		}

		/// <summary>
		/// Handles the static DeviceAuthenticated event. The credential list is reloaded on
		/// whichever thread raised it, while the notice and grid rebuild are queued to the GTK main
		/// loop with Application.Invoke.
		/// </summary>
		private void OfflineConnect_OfflineConnectionReceived()
		{
			m_torveVoCredentialsProvider = new RalnoRa.Data.TorveVoCredentialsProvider(null);
			this.m_torveVoCredentials = m_torveVoCredentialsProvider.GetAll().Where(x => TorveVoCredentials.ServerOf(x.Type) == RalnoRa.Entities.SmartConnectionServer.WAITER_APP || TorveVoCredentials.ServerOf(x.Type) == RalnoRa.Entities.SmartConnectionServer.MANAGER_APP).ToList();
			// The kitchen-display check runs before queuing, so the delegate only needs the
			// captured bool.
			var kdConfigured = m_torveVoCredentials.Last().Type == SmartConnectionType.KitchenDisplay;
			Gtk.Application.Invoke(delegate {
				if (kdConfigured && GlobalVars.GlobalXConfigBE.OtherConfigurations.SyncType == 1)
				{
					MessageDG.ShowInfo(this, "Kitchen Display", Language.Translate(39987));
				}
				RefreshConnections();
			});
		}
		/// <summary>
		/// Ons the dialog delete event.
		/// </summary>
		/// <param name="o">O.</param>
		/// <param name="args">Arguments.</param>
		protected void OnDeleteEvent (object o, DeleteEventArgs args)
		{
			// Unsubscribing here detaches the dialog from the static event on every close path,
			// since Exit also ends up in this method.
			RalnoRa.Business.SmartConnectManager.DeviceAuthenticated -= OfflineConnect_OfflineConnectionReceived;
			this.Destroy ();
		}
		/// <summary>
		/// Evs the BT exit_ clicked.
		/// </summary>
		/// <param name="button">Button.</param>
		protected void BtExit_Clicked (XDctrButtonWT button)
		{
			// Removing twice is harmless: OnDeleteEvent removes the handler again and destroys the
			// dialog, and it does not use its null arguments.
			RalnoRa.Business.SmartConnectManager.DeviceAuthenticated -= OfflineConnect_OfflineConnectionReceived;
			OnDeleteEvent (null, null);
		}
		/// <summary>
		/// Ons the SmartConnection object_ clicked.
		/// </summary>
		/// <param name="smartConnectObjectUI">Smart connect object UI.</param>
		protected void SmartConnectObject_Clicked (SmartConnectObjectUI smartConnectObjectUI)
		{
			// Selecting a tile stores it and enables Refresh if its expiry, converted from Unix
			// time, is before now; a credential that expired yesterday enables it, and one
			// expiring tomorrow leaves Refresh as it was. Deselecting clears both the selection
			// and Refresh.
			if (smartConnectObjectUI.IsSelected) {
				m_selectedSmartConnectObject = smartConnectObjectUI;
				if (default(DateTime).FromUnix (m_selectedSmartConnectObject.Credential.ExpirationDate) < DateTime.Now) {
					m_btRefresh.Sensitive = true;
				}
			} else {
				m_selectedSmartConnectObject = null;
				m_btRefresh.Sensitive = false;
			}
		}
		#endregion
	}
}
