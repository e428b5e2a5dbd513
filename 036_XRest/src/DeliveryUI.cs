/*
 * Builds and runs the delivery dialog: a notebook whose pages cover client, order, payment, order
 * list and finalization, with two notification icons near the top-right corner. The constructor
 * clones the current database once and gives that clone to every provider field. It then loads the
 * delivery, shortcut and extra configuration, builds the widgets through MyBuild and
 * AddComponents, corrects the delivery date and opens the starting tab. After that it subscribes
 * to delivery extender, data refresh and key events; ClearManagerEvents removes those
 * subscriptions, while the DestroyEvent handler unhooks the clock and clears the global delivery
 * flag. Grid reloads and icon changes caused by these events go through WidgetUtil.Invoke.
 */
using Gdk;
using Gtk;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RalnoRa;
using RalnoRa.Business;
using RalnoRa.BusinessAccountFlow.Utils;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.PosDevices;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using XRest.LR_Business;
using XRest.UI_Forms;
using XRest.ViewModel;

namespace XRest
{
	public partial class DeliveryUI : Gtk.Dialog, IIcBoxListener
	{
		/// <summary>
		/// The pages of tabMain: page 0 is an empty page kept before the client tab.
		/// </summary>
		private enum DeliveryUITabs
		{
			/// <summary>
			/// Page indices of tabMain; tabMain.CurrentTab and the SwitchPage page number are
			/// compared against these values, so for example reaching Orderlist (4) reloads the
			/// status grid.
			/// </summary>
			Hidden = 0,
			Client = 1,
			Order = 2,
			Payment = 3,
			Orderlist = 4,
			Finalization = 5
		}

		/// <summary>
		/// The tabs as ChangeTab counts them (from the client tab).
		/// </summary>
		private static class Tabs
		{
			/// <summary>
			/// Each constant is one less than its DeliveryUITabs page, so LIST 3 matches Orderlist
			/// 4; LoadData passes 3 for users who are delivery men only.
			/// </summary>
			public const int CLIENT = 0;
			public const int ORDER = 1;
			public const int PAYMENT = 2;
			public const int LIST = 3;
			public const int FINALIZATION = 4;
		}

		#region DeliveryNotifications

		/// <summary>
		/// Holds the animated new-order icon from the delivery extender; it stays empty and
		/// insensitive until AddNewOrderAnimation fills it, and a click opens the order request UI.
		/// </summary>
		private Gtk.EventBox _eventBoxNotificationAnimation;
		/// <summary>
		/// Holds the icon raised through the notification client view model; a click clears the
		/// icon and opens the notification panel.
		/// </summary>
		private Gtk.EventBox _eventBoxNotificationDelivery;

		#endregion

		#region Variables

		private Gtk.Fixed fixedBack;
		private Gtk.VBox vboxMain;
		private NotebookXD tabMain;
		private Gtk.Window parent;
		private int ParameterTab;
		private UserBE currentUser;
		/// <summary>
		/// Created empty in LoadData, after the widgets are built.
		/// </summary>
		private Dictionary<int, bool> KitchenPrinter;
		private DateTime _dateTimeDelivery;
		/// <summary>
		/// Database clone taken once in the constructor; every provider field is built on it.
		/// </summary>
		private readonly DbUniversal _currentDb;
		/// <summary>
		/// Choices for the destination cashier combo: entry 0 has Id 0 and a translated name,
		/// followed by each account for which IsOnlineCashier is true, so combo indices equal list
		/// indices.
		/// </summary>
		private List<BusinessAccount> _onlineCashierAccounts;
		/// <summary>
		/// Loaded only when the terminal runs offline, so it is null otherwise.
		/// </summary>
		private BusinessAccount _offlineDefaultAccount;
		/// <summary>
		/// Its selection and sensitivity are set by ManageCashierComboBox from the default business
		/// account.
		/// </summary>
		private Gtk.ComboBox _destinationCashierComboBox;

		/// <summary>
		/// Combines the stored day with the current clock time. A value stored at 00:00:00 and read
		/// at 14:30:05 returns that same day at 14:30:05, so the setter's time of day is never
		/// returned.
		/// </summary>
		public DateTime DateTimeDelivery
		{
			get
			{
				return new DateTime(_dateTimeDelivery.Year, _dateTimeDelivery.Month, _dateTimeDelivery.Day, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
			}
			set
			{
				_dateTimeDelivery = value;
			}
		}
		private DeliveryConfigBE _deliveryConfiguration;
		private FavoritesVisibility favoritesVisibility = new FavoritesVisibility();
		private DeliveryExtraConfig deliveryExtraConfig;
		private decimal _globalQuantity = decimal.One;
		private NotificationClientViewModel _notificationClientViewModel;
		#endregion

		#region PIZZA
		private PizzaConfigBE PizzaConfig;
		private List<PizzaConfigItemBE> ListPizzaConfigItem;
		bool ResetMessager;
		private readonly CampaignManager _campaignManager;
		#endregion

		#region Tab client

		private uscDeliveryTabClient uscClient;

		#endregion

		#region Tab order

		private bool showPriceProduct;
		private int lastProductGroup;
		private string lastProductFilter = "";
		private int itemsFractionated;
		private bool makeFractionated;
		private bool newFractionated = true;
		private int fractionatedGroupId;
		private int menuComboLevel;
		private int lastMenuComboGroup;
		private bool newMenuCombo = true;
		private string menuComboKeyId = "0";
		private int countItensMenuCombo = 1;
		private string menuComboFamiId = "";
		private int pizzaGroup;
		private string pizzaKeyId = "0";
		private string pizzaFlavor = "";
		private string pizzaType = "";
		private int pizzaCountFlavors = 1;
		private NotebookXD tabOrder;
		private Gtk.Table tableT2Products;
		private Gtk.Table tableT2Observations;
		private Gtk.Label labelT2TitleProducts;
		private Gtk.Entry entryT2ProductName;
		private Gtk.Entry entryT2Observation;
		private Gtk.Label labelT2Subtotal;
		private Gtk.Label labelT2DeliveryTax;
		private Gtk.Label labelT2Total;
		private XDctrButtonWT btnT2Increase;
		private XDctrButtonWT btnT2Decrease;
		private XDctrButtonWT btnT2Delete;
		private XDctrButtonWT btnT2Quantity;
		private XDctrButtonWT btnT2MeiaPizza;
		private XDctrButtonWT btnT2TercoPizza;
		private XDctrButtonWT btnT2QuartoPizza;
		private XDctrButtonWT btnT2CancelOrder;
		private XDctrButtonWT btnT2AddToNewOrder;
		private XDctrButtonWT btnT2AddToNewOrderRequest;
		private XDctrButtonWT btnT2ClearProducts;
		private object currentFocusedObject;
		private ItemBE lastItemAdded;
		public DataGridList<DeliveryItemBE> gridT2Products;
		public List<DeliveryItemBE> listT2Products;
		private List<DeliveryItemBE> listT2LastOrder;
		private DataGridList<DeliveryItemBE> gridT2LastOrder;
		private List<DeliveryItemBE> listT2RequestMore;
		private DataGridList<DeliveryItemBE> gridT2RequestMore;

		#endregion

		#region Tab payment

		private uscDeliveryTabPayment uscPayment;

		#endregion

		#region Tab control

		private DeliveryUI.DeliveryOrdersGridSettings uscOrdersSettings;
		private DeliveryOrderStatus currentGridStatus;
		private bool uscOrdersMultiSelection;
		private XDctrGridView<DeliveryStatusBE> uscOrders;
		private List<DeliveryStatusBE> listDeliveryStatusToday;
		private List<DeliveryStatusBE> listDeliveryStatusPending;
		private List<DeliveryStatusBE> listDeliveryStatusMM;
		private UscDeliveryIncomingCall uscIncomingCall;
		private bool dontShowQuestionNewOrder;
		private Gtk.VBox vboxStatus;
		private Gtk.Entry entryT4OrderOrPhone;
		private XDctrButtonWT btnT4OnProduction;
		private XDctrButtonWT btnT4ReadyToDelivery;
		private XDctrButtonWT btnT4OnDelivery;
		private XDctrButtonWT btnT4Canceled;
		private XDctrButtonWT btnT4Closed;
		private XDctrButtonWT btnT4Send;
		private XDctrButtonWT btnT4Finish;
		private XDctrButtonWT btnT4FinishAll;
		private XDctrButtonWT btnT4Edit;
		private XDctrButtonWT btnT4Cancel;
		private XDctrButtonWT btnT4Print;
		private XDctrButtonWT btnT4TakeAway;
		private XDctrButtonWT btnT4ReadyToClose;
		private XDctrButtonWT btnT4MarkAsReady;
		private XDctrButtonWT btnT4MarkAsDelivered;
		private Gtk.Label labelT4CurrentDate;
		private Gtk.Label labelT4CurrentTime;
		private Gtk.EventBox uscOrdersGridSearchButton;
		private Gtk.EventBox uscOrdersGridConfigButton;
		private XDctrButtonWT btnT4ViewOrder;
		private Gtk.Label lblT4TitleGrid;

		#endregion

		#region Tab finalization

		private Gtk.Label labelT5OrderNumber;
		private Gtk.Label labelT5ClientName;
		private Gtk.Label labelT5ClientAddress;
		private Gtk.Label labelT5DeliveryManName;
		private Gtk.Label labelT5DeliveryManPhone;
		private Gtk.Label labelT5DeliveryManTime;
		private Gtk.Label labelT5DeliveryTax;
		private Gtk.Label labelT5TotalValue;
		private Gtk.Label labelT5TotalDiferences;
		private Gtk.TextView textviewT5Occurrence;
		private Gtk.Entry entryT5Exchange;
		private Gtk.Label labelT5Repique;
		private Gtk.Table tableT5Payment;
		private List<DeliveryPaymentTypeBE> listT5Payment;

		#endregion
		/// <summary>
		/// Key bindings for the tab buttons, loaded in the constructor, with GetDefault used when
		/// the stored configuration cannot be read.
		/// </summary>
		public DeliveryShortcutConfig DeliveryShortcutConfig;
		private readonly DeliveryProvider _deliveryProvider;
		private readonly DeliveryItemProvider _deliveryItemProvider;
		private readonly PizzaConfigProvider _pizzaConfigProvider;
		private readonly DocumentHeaderProvider _documentHeaderProvider;
		private readonly TerminalProvider _terminalProvider;
		#region Constructor
		public DeliveryUI(
			Gtk.Window parent,
			int parameterTab,
			DateTime dateTimeDelivery,
			params object[] button_data) : base(string.Empty, parent, DialogFlags.DestroyWithParent, button_data)
		{
			// All providers below share this one clone rather than using Db.CurrentDatabase
			// directly.
			_currentDb = Db.CurrentDatabase.Clone();
			var configProvider = new ConfigProvider(_currentDb);
			configProvider.Get(favoritesVisibility);
			_deliveryProvider = new DeliveryProvider(_currentDb);
			_deliveryItemProvider = new DeliveryItemProvider(_currentDb);
			_pizzaConfigProvider = new PizzaConfigProvider(_currentDb);
			_documentHeaderProvider = new DocumentHeaderProvider(_currentDb);
			_terminalProvider = new TerminalProvider(_currentDb);
			// Stays true while the dialog exists; the DestroyEvent handler sets it back to false.
			GlobalVars.GlobalIsDelivery = true;
			_dateTimeDelivery = dateTimeDelivery;
			DeliveryHelper.Get().NumberEmployeeUser = GlobalVars.GlobalEmployeeNumber;
			// A matching employee must exist, because LoadData calls a method on currentUser.
			currentUser = GlobalVars.GlobalListEmployee.Find(l => l.Id == GlobalVars.GlobalEmployeeNumber);

			_deliveryConfiguration = _deliveryProvider.DeliveryConfigSelect(1);  // returns a empty objects or objects with values from db
			uscOrdersMultiSelection = _deliveryConfiguration.AllowMultiSelection;
			showPriceProduct = _deliveryConfiguration.IsShowPrice;
			_campaignManager = new CampaignManager(_currentDb, DocumentControllerBO.GetInstance());
			try
			{
				DeliveryShortcutConfig = new DeliveryShortcutConfig();
				// When Get returns false the default bindings are used; any exception here is only
				// logged and construction continues.
				if (!configProvider.Get(DeliveryShortcutConfig))
				{
					DeliveryShortcutConfig.BindingKeys = DeliveryShortcutConfig.GetDefault();
				}
			}
			catch (Exception ex)
			{
				RalnoRa.Utils.Log.Write(ex);
			}


			var businessAccountProvider = new BusinessAccountProvider(_currentDb);

			// Index 0 of this list lines up with combo index 0, which ManageCashierComboBox
			// selects when the default account is offline.
			_onlineCashierAccounts = new List<BusinessAccount>
			{
				new BusinessAccount{ Id = 0, Name = Language.Translate(10493) }
			};
			_onlineCashierAccounts.AddRange(businessAccountProvider.GetAll()
													 .FindAll(b => b.IsOnlineCashier()));

			if (GlobalVars.IsOffline)
			{
				// A terminal with no OfflineDefaultAccountId falls back to account id 0.
				var offlineDefaultAccountId = _terminalProvider.Get(IniFile.Terminal).OfflineDefaultAccountId ?? 0;
				_offlineDefaultAccount = businessAccountProvider.Get(offlineDefaultAccountId);
			}
			deliveryExtraConfig = new DeliveryExtraConfig();
			// returns an empty object or object with values from db
			configProvider.Get(deliveryExtraConfig);

			Parent = parent;
			ParameterTab = parameterTab;
			this.parent = parent;
			// MyBuild must run first, because CheckDateDiff and LoadData use widgets such as
			// labelT4CurrentDate and uscClient.entryT1Phone that must already exist.
			MyBuild();
			CheckDateDiff();
			LoadData();

			ShowAll();

			DeleteEvent += DeliveryUI_DeleteEvent;
			// The clock handler and the global delivery flag are released only here, not in
			// ClearManagerEvents.
			DestroyEvent += (o, args) =>
			{
				Clock.ClockChanged -= UpdateClock;
				GlobalVars.GlobalIsDelivery = false;
			};

			DataOperationsManager.RefreshEntityList += DataOperationsManager_RefreshEntityList;
			InitIcBoxManager();

			// Shortcut keys are attached to each tab's content once the widgets exist. The list
			// becomes a dictionary keyed by name, so binding names must be unique or ToDictionary
			// throws.
			if (DeliveryShortcutConfig.IsActive)
			{
				foreach (var tab in tabMain.Tabs)
				{
					WidgetUtil.SetElementBindingKeys(tab.TabContent, DeliveryShortcutConfig.BindingKeys.ToDictionary(x => x.Name, x => x));
				}
			}
			KeyReleaseEvent += DeliveryUI_KeyReleaseEvent;

			//delivery extender
			DeliveryExtenderManager.HasDeliveryWindow = true;

			// ClearManagerEvents removes these four handlers and sets HasDeliveryWindow back to
			// false.
			DeliveryExtenderManager.ShowNotification += DeliveryExtenderShowNotification;
			DeliveryExtenderManager.OrderConfirmed += DeliveryExtenderOrderConfirmed;
			DeliveryExtenderManager.OrderAcceptedCanceled += DeliveryExtenderOrderCanceled;
			DeliveryExtenderManager.VerifyStock += DeliveryExtenderVerifyStock;
			// Orders that arrived before the dialog opened still show the new-order icon straight
			// away.
			if (DeliveryExtenderManager.HasNewOrders())
			{
				DeliveryExtenderManager.OnShowNotification(true);
			}
		}

		/// <summary>
		/// Locks the cashier combo to the account DefaultBusinessAccountGetter picks for the
		/// current user and terminal. An offline default selects index 0, the Id 0 entry. An online
		/// default selects its position in _onlineCashierAccounts, which is -1, meaning no
		/// selection, when it is not in that list. With no default the combo is left untouched.
		/// </summary>
		private void ManageCashierComboBox()
		{
			var businessAccountProvider = new BusinessAccountProvider(_currentDb);
			var terminal = _terminalProvider.Get(IniFile.Terminal);
			var defaultBusinessAccountConfig = new DefaultBusinessAccountConfig(GlobalVars.IsOffline)
			{
				User = currentUser,
				Terminal = terminal
			};
			var defaultBusinessAccountGetter = new DefaultBusinessAccountGetter(businessAccountProvider);
			var defaultCashierAccount = defaultBusinessAccountGetter.GetDefaultBusinessAccount(defaultBusinessAccountConfig);

			if (defaultCashierAccount != null && defaultCashierAccount.Offline)
			{
				_destinationCashierComboBox.Active = 0;
				_destinationCashierComboBox.Sensitive = false;
			}
			else if (defaultCashierAccount != null)
			{
				_destinationCashierComboBox.Active = _onlineCashierAccounts.FindIndex(x => x.Id == defaultCashierAccount.Id);
				_destinationCashierComboBox.Sensitive = false;
			}
		}

		/// <summary>
		/// Reacts only to DeliveryStatusBE changes and only while the order list page is showing.
		/// </summary>
		private void DataOperationsManager_RefreshEntityList(object sender, DataOperationsManager.RefreshDataArgs e)
		{
			if (e.EntityType == typeof(DeliveryStatusBE))
			{
				if (tabMain.CurrentTab == (int)DeliveryUITabs.Orderlist)
				{
					WidgetUtil.Invoke(this, LoadDeliveryGrid);
				}
			}
		}

		/// <summary>
		/// Passes the extender's stock check to ItemsSelectionWT, with the body's own quantity,
		/// false for the flag and this dialog's database clone.
		/// </summary>
		private void DeliveryExtenderVerifyStock(object sender, VerifyStockEventArgs e)
		{
			var item = e.Item;
			var body = e.Body;
			var quantity = body.Quantity;
			ItemsSelectionWT.GetInstance().VerifyStock(item, body, quantity, false, _currentDb);
		}

		/// <summary>
		/// Auto-accepted orders change nothing here. Otherwise the new-order icon is hidden once no
		/// new orders remain, and the dialog switches to the order list and reloads it.
		/// </summary>
		private void DeliveryExtenderOrderConfirmed(object sender, OrderConfirmedEventArgs e)
		{
			if (e.AutoAccept)
				return;

			//verifica se tem mais pedidos novos
			if (!DeliveryExtenderManager.HasNewOrders())
			{
				DeliveryExtenderManager.OnShowNotification(false);
			}

			WidgetUtil.Invoke(this, () =>
			{
				if (tabMain.CurrentTab != (int) DeliveryUITabs.Orderlist)
				{
					tabMain.CurrentTab = (int) DeliveryUITabs.Orderlist;
				}

				LoadDeliveryStatusGrid(null, null);
			});
		}

		/// <summary>
		/// Handles each status row of the extender order that is already Closed or Canceled. The
		/// kitchen order is printed again from the document bodies with the flag set, then the
		/// delivery document is voided, all on a separate clone. A null or empty list returns
		/// before any grid reload.
		/// </summary>
		private void DeliveryExtenderOrderCanceled(object sender, OrderReceivedEventArgs e)
		{
			var db = Db.CurrentDatabase.Clone();
			var deliveryStatusList = new DeliveryProvider().GetAllForDeliveryExtender(e.Order.DeliveryExtenderId, e.Order.Id);
			if (deliveryStatusList == null || deliveryStatusList.Count <= 0)
				return;

			foreach (DeliveryStatusBE deliveryStatusBE in deliveryStatusList)
			{
				if (deliveryStatusBE != null && deliveryStatusBE.DeliveryStatus is (int)DeliveryOrderStatus.Closed or (int)DeliveryOrderStatus.Canceled)
				{
					var items = new SalesDocumentProvider(db).GetAllDocumentBodyOf(
										deliveryStatusBE.DocType,
										deliveryStatusBE.DocSerie,
										deliveryStatusBE.DocNumber,
										"DocumentsBodys");
					XCPrintSystem.PrintKitchenOrder(items, true, db);

					var documentHeaderBE = new DocumentHeaderProvider(db)
					.Get(deliveryStatusBE.HeaderGuid, "DocumentsHeaders");

					new SalesDocumentVoider(db).VoidDeliveryDocument(documentHeaderBE);
				}
			}
			if (tabMain.CurrentTab == (int)DeliveryUITabs.Orderlist)
			{
				WidgetUtil.Invoke(this, LoadDeliveryGrid);
			} 
		}

		/// <summary>
		/// Shows or removes the animated icon as the event asks; errors are only written to the
		/// console.
		/// </summary>
		private void DeliveryExtenderShowNotification(object sender, ShowNotificationEventArgs e)
		{
			WidgetUtil.Invoke(this, () =>
			{
				try
				{
					if (e.ShowNotification)
					{
						AddNewOrderAnimation(e.IconPath);
					}
					else
					{
						RemoveAnimation();
					}
				}
				catch (Exception ex)
				{
					Console.WriteLine(ex);
				}
			});
		}

		/// <summary>
		/// The icon is cleared before the panel opens, so the next notification can add a new one.
		/// Failures appear as a translated error with the exception message.
		/// </summary>
		private void EventBoxShowDeliveryNotification(object sender, ButtonReleaseEventArgs e)
		{
			try
			{
				RemoveNotificationIcon();
				var notificationPanelUI = new NotificationPanelUI(WidgetUtil.GetActiveWindow(), _notificationClientViewModel);
				notificationPanelUI.ShowAll();
			}
			catch (Exception ex)
			{
				MessageDG.ShowError(this, Language.Translate(63),
					Language.Translate(38350) + $"\n{ex.Message}");
			}
		}

		/// <summary>
		/// Fetches the pending extender orders and opens the order request UI.
		/// </summary>
		private void EventBoxNotificationAnimationButtonReleaseEvent(object o, ButtonReleaseEventArgs args)
		{
			try
			{
				DeliveryExtenderManager.GetNewOrders();
				DeliveryExtenderManager.OnShowOrderRequestUI(true);
			}
			catch (Exception ex)
			{
				MessageDG.ShowError(this, Language.Translate(63),
					Language.Translate(38350) + $"\n{ex.Message}");
			}
		}

		/// <summary>
		/// Adds the animation only when the image file exists and the box is empty, so repeated
		/// notifications do not stack images and a missing file changes nothing.
		/// </summary>
		private void AddNewOrderAnimation(string icon)
		{
			var imagePath = System.IO.Path.Combine(Constant.PathImageControls, icon);
			if (File.Exists(imagePath) && _eventBoxNotificationAnimation.Child == null)
			{
				var image = new Gtk.Image();
				image.PixbufAnimation = new PixbufAnimation(imagePath);
				_eventBoxNotificationAnimation.Add(image);
				_eventBoxNotificationAnimation.ShowAll();
				_eventBoxNotificationAnimation.Sensitive = true;
			}
		}

		/// <summary>
		/// Same rule as AddNewOrderAnimation, using a fixed icon file from the common controls
		/// folder.
		/// </summary>
		private void AddNewDeliveryNotification()
		{
			var icon = $"{Constant.PathImageCommonControls}new-message-icon_W.png";
			if (File.Exists(icon) && _eventBoxNotificationDelivery.Child == null)
			{
				var image = new Gtk.Image();
				image.PixbufAnimation = new PixbufAnimation(icon);
				_eventBoxNotificationDelivery.Add(image);
				_eventBoxNotificationDelivery.ShowAll();
				_eventBoxNotificationDelivery.Sensitive = true;
			}
		}

		/// <summary>
		/// Empties and disables the box, so AddNewDeliveryNotification can fill it again later.
		/// </summary>
		private void RemoveNotificationIcon()
		{
			if (_eventBoxNotificationDelivery.Child != null)
			{
				_eventBoxNotificationDelivery.Remove(_eventBoxNotificationDelivery.Child);
			}
			_eventBoxNotificationDelivery.Sensitive = false;
			_eventBoxNotificationDelivery.ShowAll();
		}

		/// <summary>
		/// Also works when the box is already empty; either way the box ends insensitive.
		/// </summary>
		private void RemoveAnimation()
		{
			if (_eventBoxNotificationAnimation.Child != null)
			{
				_eventBoxNotificationAnimation.Remove(_eventBoxNotificationAnimation.Child);
			}
			_eventBoxNotificationAnimation.Sensitive = false;
		}

		/// <summary>
		/// Undoes the constructor's extender, refresh, delete and key subscriptions. It unregisters
		/// from IcBoxManager only when a configuration exists and is active.
		/// </summary>
		void ClearManagerEvents()
		{
			DeliveryExtenderManager.HasDeliveryWindow = false;
			DeliveryExtenderManager.ShowNotification -= DeliveryExtenderShowNotification;
			DeliveryExtenderManager.OrderConfirmed -= DeliveryExtenderOrderConfirmed;
			DeliveryExtenderManager.VerifyStock -= DeliveryExtenderVerifyStock;
			DeliveryExtenderManager.OrderAcceptedCanceled -= DeliveryExtenderOrderCanceled;
			DataOperationsManager.RefreshEntityList -= DataOperationsManager_RefreshEntityList;

			if (IcBoxManager.Config != null && IcBoxManager.Config.Active)
			{
				IcBoxManager.UnRegisterListener(typeof(DeliveryUI));
			}
			DeleteEvent -= DeliveryUI_DeleteEvent;
			KeyReleaseEvent -= DeliveryUI_KeyReleaseEvent;
		}

		/// <summary>
		/// Setting RetVal to true always cancels the default close. Exit runs only when no binding
		/// uses Escape; with an Escape binding the request is ignored here.
		/// </summary>
		void DeliveryUI_DeleteEvent(object o, DeleteEventArgs args)
		{
			args.RetVal = true;
			if (!DeliveryShortcutConfig.BindingKeys.Any(x => x.Key == Gdk.Key.Escape))
			{
				Exit();
			}
		}
		/// <summary>
		/// Ctrl+Tab moves one page forward from pages 0 to 4 and returns to page 0 from any other
		/// page; Shift+Tab moves back one page and stops at 0. The modifier state must equal the
		/// mask exactly, so holding an extra modifier prevents a match.
		/// </summary>
		public void DeliveryUI_KeyReleaseEvent(object o, KeyReleaseEventArgs args)
		{
			if (args.Event.Key == Gdk.Key.Tab && args.Event.State == ModifierType.ControlMask) // tab de navegação
			{
				if (tabMain.CurrentTab >= 0 && tabMain.CurrentTab <= 4)
				{
					tabMain.CurrentTab = tabMain.CurrentTab + 1;
				}
				else
				{
					tabMain.CurrentTab = 0;
				}

				args.RetVal = true;
				return; // não deixa executar mais nada
			}
			else if (args.Event.Key == Gdk.Key.ISO_Left_Tab && args.Event.State == ModifierType.ShiftMask) // tab de navegação
			{
				if (tabMain.CurrentTab > 0)
				{
					tabMain.CurrentTab = tabMain.CurrentTab - 1;
				}
				else
				{
					tabMain.CurrentTab = 0;
				}
				args.RetVal = true;
				return; // não deixa executar mais nada
			}
			// Otherwise the first ButtonContainer on the current page whose key and exact
			// modifiers match takes the key. An insensitive button is not clicked, but the key is
			// still consumed.
			var allButtons = WidgetUtil.GetElementsByType(tabMain.Tabs[tabMain.CurrentTab].TabContent, new[] { typeof(ButtonContainer) });
			foreach (ButtonContainer button in allButtons)
			{
				if (button.BindingKey != null && args.Event.Key == button.BindingKey.Key && args.Event.State == button.BindingKey.KeyModifier)
				{
					if (button.Sensitive)
					{
						button.Click();
					}
					args.RetVal = true;
					return;
				}
			}
		}

		/// <summary>
		/// Sizes the dialog to a scaled 1024x768 and replaces the dialog's built-in VBox with a
		/// Fixed background. That Fixed holds vboxMain at 0,0 and the two 35x35 notification boxes
		/// at scaled x 950 and 980, y 10.
		/// </summary>
		protected void MyBuild()
		{
			WidthRequest = ViewUtils.scale(1024);
			HeightRequest = ViewUtils.scaleHeight(768);

			Name = "DeliveryUI";
			WindowPosition = WindowPosition.CenterAlways;
			Decorated = false;
			TransientFor = parent;

			VBox v = VBox;
			v.Name = "dialog1_VBox";
			v.BorderWidth = 2;
			// The stock dialog VBox is removed so fixedBack can become the window's child.
			Remove(v);

			fixedBack = new Fixed();
			fixedBack.WidthRequest = ViewUtils.scale(1024);
			fixedBack.HeightRequest = ViewUtils.scaleHeight(768);
			fixedBack.Name = "fixedBack";
			fixedBack.HasWindow = false;
			SkinUtilsUI.Background.SetFixedBackgroundColor(fixedBack, ViewUtils.scale(1024), ViewUtils.scaleHeight(768));

			vboxMain = new VBox();
			vboxMain.Spacing = 6;
			vboxMain.BorderWidth = 15;
			vboxMain.SetSizeRequest(ViewUtils.scale(1024), ViewUtils.scaleHeight(768));

			Add(fixedBack);
			fixedBack.Put(vboxMain, 0, 0);

			var screenMode = IniFile.ScreenMode;
			// The ini value matches regardless of case and surrounding spaces.
			if (screenMode.Trim().ToUpper() == "FULLSCREEN")
				Fullscreen();

			_eventBoxNotificationAnimation = new EventBox();
			_eventBoxNotificationAnimation.SetSizeRequest(ViewUtils.scale(35), ViewUtils.scaleHeight(35));
			// Both boxes start with no visible window and insensitive, so they ignore clicks until
			// an icon is added.
			_eventBoxNotificationAnimation.VisibleWindow = false;
			_eventBoxNotificationAnimation.Sensitive = false;
			_eventBoxNotificationAnimation.ButtonReleaseEvent += EventBoxNotificationAnimationButtonReleaseEvent;
			fixedBack.Put(_eventBoxNotificationAnimation, ViewUtils.scale(980), ViewUtils.scaleHeight(10));

			_eventBoxNotificationDelivery = new EventBox();
			_eventBoxNotificationDelivery.SetSizeRequest(ViewUtils.scale(35), ViewUtils.scaleHeight(35));
			_eventBoxNotificationDelivery.VisibleWindow = false;
			_eventBoxNotificationDelivery.Sensitive = false;
			_eventBoxNotificationDelivery.ButtonReleaseEvent += EventBoxShowDeliveryNotification;
			fixedBack.Put(_eventBoxNotificationDelivery, ViewUtils.scale(950), ViewUtils.scaleHeight(10));

			AddComponents();

			Child?.ShowAll();
			Add(vboxMain);
			DefaultWidth = ViewUtils.scale(1024);
			DefaultHeight = ViewUtils.scaleHeight(768);

			ShowAll();
		}

		/// <summary>
		/// Creates tabMain and its page-switch rules, builds the five tab pages in order and
		/// registers the notification client. The incoming-call panel is added only when IcBox is
		/// active.
		/// </summary>
		private void AddComponents()
		{
			tabMain = new NotebookXD();
			tabMain.SwitchPage += (o, page) =>
			{
				// Entering page 2, the order page, with no customer selected in DeliveryHelper
				// calls ResetTabForUnselectedCustomer.
				if (page == 2 && DeliveryHelper.Get().CurrentCustomer == null)
				{
					ResetTabForUnselectedCustomer();
				}
				if (page == (int)DeliveryUITabs.Orderlist)
				{
					LoadDeliveryStatusGrid(null, null);
				}
			};

			TabClient();
			TabOrdered();
			TabPayment();
			TabExpedition();
			TabFinalization();

			_notificationClientViewModel = new NotificationClientViewModel();
			// The callback only adds the icon; it is removed when the user opens the notification
			// panel.
			_notificationClientViewModel.OnShowNotificationAction = () =>
			{
				WidgetUtil.Invoke(this, () =>
				{
					AddNewDeliveryNotification();
				});
			};
			NotificationManager.RegisterClient(_notificationClientViewModel);

			vboxMain.PackStart(tabMain, true, true, 3);

			if (IcBoxManager.Config.Active)
			{
				uscIncomingCall = new UscDeliveryIncomingCall(this, this);
				vboxMain.PackStart(uscIncomingCall, false, false, 3);
			}
		}

		/// <summary>
		/// Users who are delivery men only go straight to the order list, and currentUser is passed
		/// to the grid load. Everyone else opens ParameterTab with focus on the phone entry and
		/// loads the grid without a user.
		/// </summary>
		private void LoadData()
		{
			if (currentUser.IsDeliveryManOnly())
			{
				ChangeTab(3);
				LoadDeliveryStatusGrid(currentUser, null);
			}
			else
			{
				ChangeTab(ParameterTab);
				uscClient.entryT1Phone.GrabFocus();
				LoadDeliveryStatusGrid(null, null);
			}
			KitchenPrinter = new Dictionary<int, bool>();
		}

		/// <summary>
		/// Compares only year, month and day. When the delivery date differs from the session date,
		/// the session date-time replaces it and labelT4CurrentDate shows it as dd/MM/yyyy.
		/// </summary>
		void CheckDateDiff()
		{
			var d1 = DateTimeDelivery;
			var d2 = Function.GetSessionDateTime();
			if (d1.Year != d2.Year || d1.Month != d2.Month || d1.Day != d2.Day)
			{
				DateTimeDelivery = Function.GetSessionDateTime();
				labelT4CurrentDate.Markup = $"<b>{DateTimeDelivery:dd/MM/yyyy}</b>";
			}
		}

		/// <summary>
		/// Closes the dialog before opening the table panel through ItemsSelectionWT with an empty
		/// argument.
		/// </summary>
		public void OnButtonBoardCustumerClicked()
		{
			Exit();
			ItemsSelectionWT.GetInstance().MESA_PNL("");
		}
		#endregion
	}
}
