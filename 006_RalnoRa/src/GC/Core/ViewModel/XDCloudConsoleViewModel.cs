/*
 * Backs a console screen for the cloud synchronization service: it collects the service's
 * notifications into a list, shows a status line for each entity type, and edits batch sizes,
 * intervals and sync-time windows. The constructor subscribes to the static
 * CloudSyncService.OnServiceNotification event, loads settings from the ini file and the config
 * provider, and starts an asynchronous pass that fills one status string per entity type. Each
 * synchronization notification reruns that pass, and a flag makes a new pass return at once while
 * one is still running. Menu commands start syncs, recalculations and forced resyncs through the
 * service and save the settings. Closing the view unsubscribes from the static event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CYR = RalnoRa.GC.Reports.Reports.XDCloudEventReport;
using RalnoRa.CloudSync;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
	/// <summary>
	/// Most plain string properties here raise no change notification when set. UpdateSyncStatus
	/// and RaiseSyncServiceInfoChanged raise them by name, so a new displayed property must be
	/// added to those calls or the view will not refresh.
	/// </summary>
	public class XDCloudConsoleViewModel : ViewModelBase
	{
		/// <summary>
		/// Built only when Menu is first read, so the translated captions and buttons are created
		/// on demand.
		/// </summary>
		private Lazy<MenuGroups> _menu;
		private ObservableCollection<XDCloudConsoleNotification> _values;
		private ObservableCollection<Column> _columns;
		private readonly CloudSyncService _cloudSyncService;
		/// <summary>
		/// Re-entrancy flag for GetSyncStats: it is set while a pass is awaiting the service and
		/// cleared in the finally block. A call that finds it set returns without doing anything,
		/// so a notification that arrives during a pass does not queue another pass.
		/// </summary>
		private bool _isGettingSyncStats;
		/// <summary>
		/// Settings object filled from the config provider by GetAdvancedSettings.
		/// AccumulatedSyncTime reads and writes it directly, so it must be loaded before that
		/// property is bound.
		/// </summary>
		private XDCloud _xdCloudSettings;
		private readonly ConfigProvider _configProvider;
		/// <summary>
		/// Working copies of the four ini-file values; editing them changes nothing outside this
		/// class until SaveSettingsIniFile writes them back.
		/// </summary>
		private int _cloudAccSyncBatch;
		private int _cloudSyncBatch;
		private int _cloudAccSyncInterval;
		private int _cloudSyncInterval;

		/// <summary>
		/// Editable copies of the advanced settings. GetAdvancedSettings fills them, and only
		/// SaveAdvancedSetting copies them into _xdCloudSettings.
		/// </summary>
		private DateTime _initialSyncTime;
		private DateTime _finalSyncTime;
		private bool _singleEntitySync;

		/// <summary>
		/// Exposed as a non-generic IList for binding. Items are added only in
		/// OnServiceNotification and removed only by ClearNotifications.
		/// </summary>
		public IList Values => _values;

		public IList Columns => _columns;

		public XDCloudConsoleNotification SelectedNotification { get; set; }

		/// <summary>
		/// Computed from the service on each read; the view sees a change only when
		/// RaiseSyncServiceInfoChanged raises it.
		/// </summary>
		public string ServiceStatus
			=> _cloudSyncService.IsSynchronizationActive ? Language.Translate(43941) : Language.Translate(43942);

		/// <summary>
		/// DateTime.MinValue serves as the marker for no synchronization yet; in that case a
		/// translated placeholder is shown instead of a formatted date. The three properties below
		/// use the same rule.
		/// </summary>
		public string LastEntitiesSync
			=> _cloudSyncService.LastEntitiesSynchronization != DateTime.MinValue
				? _cloudSyncService.LastEntitiesSynchronization.ToString()
				: Language.Translate(43943);

		public string NextEntitiesSync
			=> _cloudSyncService.NextEntitiesSynchronization != DateTime.MinValue
				? _cloudSyncService.NextEntitiesSynchronization.ToString()
				: Language.Translate(43943);

		public string LastAccumulatedSync
			=> _cloudSyncService.LastAccumulatedTotalsSynchronization != DateTime.MinValue
				? _cloudSyncService.LastAccumulatedTotalsSynchronization.ToString()
				: Language.Translate(43943);

		public string NextAccumulatedSync
			=> _cloudSyncService.NextAccumulatedTotalsSynchronization != DateTime.MinValue
				? _cloudSyncService.NextAccumulatedTotalsSynchronization.ToString()
				: Language.Translate(43943);

		/// <summary>
		/// Set only through UpdateSyncStatus, which raises the change for this name and for its
		/// Visible partner; a null or empty value hides the row.
		/// </summary>
		public string DocumentsSyncStatus { get; set; }

		public bool DocumentsSyncStatusVisible => !string.IsNullOrEmpty(DocumentsSyncStatus);

		public string PriceTablesSyncStatus { get; set; }

		public bool PriceTablesSyncStatusVisible => !string.IsNullOrEmpty(PriceTablesSyncStatus);

		public string ItemsSyncStatus { get; set; }

		public bool ItemsSyncStatusVisible => !string.IsNullOrEmpty(ItemsSyncStatus);

		public string ItemGroupsSyncStatus { get; set; }

		public bool ItemGroupsSyncStatusVisible => !string.IsNullOrEmpty(ItemGroupsSyncStatus);

		public string UsersSyncStatus { get; set; }

		public bool UsersSyncStatusVisible => !string.IsNullOrEmpty(UsersSyncStatus);

		public string EntitiesSyncStatus { get; set; }

		public bool EntitiesSyncStatusVisible => !string.IsNullOrEmpty(EntitiesSyncStatus);

		public string EmployeesCheckingSyncStatus { get; set; }

		public bool EmployeesCheckingSyncStatusVisible => !string.IsNullOrEmpty(EmployeesCheckingSyncStatus);

		public string TerminalsSyncStatus { get; set; }

		public bool TerminalsSyncStatusVisible => !string.IsNullOrEmpty(TerminalsSyncStatus);

		public string XConfigSyncStatus { get; set; }

		public bool XConfigSyncStatusVisible => !string.IsNullOrEmpty(XConfigSyncStatus);

		public string SeriesSyncStatus { get; set; }

		public bool SeriesSyncStatusVisible => !string.IsNullOrEmpty(SeriesSyncStatus);

		public string DocumentTypesSyncStatus { get; set; }

		public bool DocumentTypesSyncStatusVisible => !string.IsNullOrEmpty(DocumentTypesSyncStatus);

		public string PaymentTypesSyncStatus { get; set; }

		public bool PaymentTypesSyncStatusVisible => !string.IsNullOrEmpty(PaymentTypesSyncStatus);

		public string TaxesSyncStatus { get; set; }

		public bool TaxesSyncStatusVisible => !string.IsNullOrEmpty(TaxesSyncStatus);

		public string TaxTypesSyncStatus { get; set; }

		public bool TaxTypesSyncStatusVisible => !string.IsNullOrEmpty(TaxTypesSyncStatus);

		public string CurrenciesSyncStatus { get; set; }

		public bool CurrenciesSyncStatusVisible => !string.IsNullOrEmpty(CurrenciesSyncStatus);

		public string CheckingAccountCustomersSyncStatus { get; set; }

		public bool CheckingAccountCustomersSyncStatusVisible => !string.IsNullOrEmpty(CheckingAccountCustomersSyncStatus);

		public string ReceiptsSyncStatus { get; set; }

		public bool ReceiptsSyncStatusVisible => !string.IsNullOrEmpty(ReceiptsSyncStatus);

		public string ItemsAccumulatedTotalsSyncStatus { get; set; }

		public bool ItemsAccumulatedTotalsSyncStatusVisible => !string.IsNullOrEmpty(ItemsAccumulatedTotalsSyncStatus);

		public string ItemGroupsAccumulatedTotalsSyncStatus { get; set; }

		public bool ItemGroupsAccumulatedTotalsSyncStatusVisible => !string.IsNullOrEmpty(ItemGroupsAccumulatedTotalsSyncStatus);

		public string TerminalsAccumulatedTotalsSyncStatus { get; set; }

		public bool TerminalsAccumulatedTotalsSyncStatusVisible => !string.IsNullOrEmpty(TerminalsAccumulatedTotalsSyncStatus);

		public string SalesmenAccumulatedTotalsSyncStatus { get; set; }

		public bool SalesmenAccumulatedTotalsSyncStatusVisible => !string.IsNullOrEmpty(SalesmenAccumulatedTotalsSyncStatus);

		public string ItemHourlyAccumulatedTotalsSyncStatus { get; set; }

		public bool ItemHourlyAccumulatedTotalsSyncStatusVisible => !string.IsNullOrEmpty(ItemHourlyAccumulatedTotalsSyncStatus);

		/// <summary>
		/// Each of these four setters raises its own notification. NotifyXDCloudSettingsChanged
		/// raises them again after a bulk load.
		/// </summary>
		public int CloudAccSyncBatch
		{
			get { return _cloudAccSyncBatch; }
			set
			{
				_cloudAccSyncBatch = value;
				RaisePropertyChanged("CloudAccSyncBatch");
			}
		}

		public int CloudSyncBatch
		{
			get { return _cloudSyncBatch; }
			set
			{
				_cloudSyncBatch = value;
				RaisePropertyChanged("CloudSyncBatch");
			}
		}

		public int CloudAccSyncInterval
		{
			get { return _cloudAccSyncInterval; }
			set
			{
				_cloudAccSyncInterval = value;
				RaisePropertyChanged("CloudAccSyncInterval");
			}
		}

		public int CloudSyncInterval
		{
			get { return _cloudSyncInterval; }
			set
			{
				_cloudSyncInterval = value;
				RaisePropertyChanged("CloudSyncInterval");
			}
		}

		/// <summary>
		/// Unlike the other editable values, this one has no field of its own: it lives in
		/// _xdCloudSettings. SaveSettingsAccumulatedSyncHours persists it, and SaveAdvancedSetting
		/// keeps it across a reload.
		/// </summary>
		public DateTime AccumulatedSyncTime
		{
			get { return _xdCloudSettings.AccumulatedSyncTime; }
			set
			{
				_xdCloudSettings.AccumulatedSyncTime = value;
				RaisePropertyChanged("AccumulatedSyncTime");
			}
		}

		public DateTime InitialSyncTime
		{
			get { return _initialSyncTime; }
			set
			{
				_initialSyncTime = value;
				RaisePropertyChanged("InitialSyncTime");
			}
		}
		public DateTime FinalSyncTime
		{
			get { return _finalSyncTime; }
			set
			{
				_finalSyncTime = value;
				RaisePropertyChanged("FinalSyncTime");
			}
		}
		public bool SingleEntitySync
		{
			get { return _singleEntitySync; }
			set
			{
				_singleEntitySync = value;
				RaisePropertyChanged("SingleEntitySync");
			}
		}

		/// <summary>
		/// Raised by OnRequestAdvancedSettings. A handler can set Handled on the arguments to make
		/// that method show a success message.
		/// </summary>
		public event EventHandler<RequestEventArgsViewModel> RequestAdvancedSettings;

		/// <summary>
		/// Order matters: settings must be loaded before bindings read AccumulatedSyncTime from
		/// _xdCloudSettings. GetSyncStats runs last and gives control back here once its first
		/// await suspends.
		/// </summary>
		public XDCloudConsoleViewModel()
		{
			_cloudSyncService = CloudSyncService.Instance;
			_configProvider = new ConfigProvider();
			
			InitializeMenu();
			InitializeColumns();
			InitializeValues();
			InitializeXDCloudSettings();
			GetSyncStats();
		}

		public override Type ModelType => typeof(XDCloudConsoleNotification);
		public override string Title => Language.Translate(43944);
		public override MenuGroups Menu => _menu.Value;
		public override PresenterBase BasePresenter => null;
		/// <summary>
		/// The selected notification acts as the model, so it follows the latest notification
		/// unless the user picks another.
		/// </summary>
		public override object BaseModel => SelectedNotification;

		/// <summary>
		/// Every command is disabled while the cloud feature is inactive. Sync is also disabled
		/// while either entity or accumulated-totals synchronization is running; Recalc,
		/// EntitiesReSync and the other actions are not gated on that.
		/// </summary>
		protected override bool CanExecute(CommandParameter param)
		{
			var status = GlobalVars.IsXDCloudActive;

			if (param.Action == "Sync")
			{
				status &= !_cloudSyncService.IsSynchronizingEntities && !_cloudSyncService.IsSynchronizingAccumulatedTotals;
			}

			return status;
		}

		private void InitializeMenu()
		{
			_menu = new Lazy<MenuGroups>(() =>
			{
				var menu = new MenuGroups { Caption = Language.Translate(43944) };

				var mgGeneral = new MenuGroup("general", Language.Translate(31066));

				// General Group
				var mgSyncSettings = new MenuGroup("SyncSettings", Language.Translate(2019));
				mgSyncSettings.Items.Add(CreateMenuButton("save", Language.Translate(31069), "save", "16x16/save.png", "32x32/save.png", SaveSettings));
				mgGeneral.Items.Add(mgSyncSettings);

				var mgDiagnostics = new MenuGroup("Diagnostics", Language.Translate(46761));
				mgDiagnostics.Items.Add(CreateMenuButton("websocket", "WebSocket", "websocket_diagnostic", "16x16/link.png", "32x32/link.png", WebSocketDiagnostic));
				mgGeneral.Items.Add(mgDiagnostics);

				var mgOperations = new MenuGroup("Operations", Language.Translate(32497));
				mgOperations.Items.Add(CreateMenuButton("Sync", Language.Translate(43945), "Sync", "16x16/XDCloudSync.png", "32x32/XDCloudSync.png", Synchronize));
				mgOperations.Items.Add(CreateMenuButton("Recalc", Language.Translate(45624), "Recalc", "16x16/account_book-update.png", "32x32/account_book-update.png", RecalcAndSync));
				mgOperations.Items.Add(CreateMenuButton("EntitiesReSync", Language.Translate(46227), "EntitiesReSync", "16x16/database-update.png", "32x32/database-update.png", EntitiesForcedReSync));
				mgOperations.Items.Add(CreateMenuButton("Clear", Language.Translate(30), "Clear", "16x16/view-delete.png", "32x32/view-delete.png", ClearNotifications));
				mgGeneral.Items.Add(mgOperations);
				
				var mgReport = new MenuGroup("Report", Language.Translate(12000));
				// The command parameter wraps the event report type; ShowReportView hands its
				// Parameter1 to ReportViewModel.
				mgReport.Items.Add(CreateMenuButton("Events", Language.Translate(14083), new CommandParameter(typeof(CYR)), "16x16/report.png", "32x32/report.png", ShowReportView));
				mgGeneral.Items.Add(mgReport);

				// Closing Group
				var mgClose = new MenuGroup("CloseGroup", Language.Translate(30429));
				mgClose.Items.Add(CreateMenuButton("close", string.Empty, "close", "16x16/close_window.png", "32x32/close_window.png", CloseView));
				mgGeneral.LastItem = mgClose;

				menu.Items.Add(mgGeneral);
				return menu;
			});
		}

		private void InitializeValues()
		{
			_values = new ObservableCollection<XDCloudConsoleNotification>();
			// The event is static, so it holds a reference to this instance until CloseView
			// removes the handler. Without that removal, the view model stays alive and keeps
			// receiving notifications.
			CloudSyncService.OnServiceNotification += OnServiceNotification;
		}

		/// <summary>
		/// Loads the ini values through their notifying setters, then reloads the config-provider
		/// settings. It then raises notifications for all five settings, so AccumulatedSyncTime
		/// refreshes too. InitialSyncTime, FinalSyncTime and SingleEntitySync are written to fields
		/// by GetAdvancedSettings without notification.
		/// </summary>
		public void InitializeXDCloudSettings()
		{
			CloudSyncBatch = IniFile.CloudSyncBatch;
			CloudAccSyncBatch = IniFile.CloudAccSyncBatch;
			CloudAccSyncInterval = IniFile.CloudAccSyncInterval;
			CloudSyncInterval = IniFile.CloudSyncInterval;

			GetAdvancedSettings();

			NotifyXDCloudSettingsChanged();
		}

		/// <summary>
		/// Appends each service event and selects it. SelectedNotification's setter raises nothing,
		/// so RaiseSyncServiceInfoChanged announces the selection along with the service status and
		/// dates.
		/// </summary>
		private void OnServiceNotification(object sender, CloudSyncServiceEventArgs eventArgs)
		{
			var notification = new XDCloudConsoleNotification(eventArgs.NotificationType, eventArgs.Category, eventArgs.Description);
			_values.Add(notification);
			SelectedNotification = notification;
			// Only synchronization notifications refresh the per-type counters. Other kinds are just added
			// to the list.
			if (eventArgs.NotificationType == CloudSyncServiceNotificationKind.Synchronization)
			{
				GetSyncStats();
			}

			RaiseSyncServiceInfoChanged();
		}

		/// <summary>
		/// Queries the service once per entity type in a fixed sequence, awaiting each call,
		/// against a clone of the current database. If a pass is already running, the call returns
		/// at once, so requests made during a pass are dropped rather than queued. UpdateSyncStatus
		/// catches its own errors, so one failing type does not stop the rest; the outer catch logs
		/// anything else, such as a failed clone.
		/// </summary>
		private async void GetSyncStats()
		{
			if (_isGettingSyncStats)
			{
				return;
			}

			try
			{
				// The clone is made before the flag is set; if cloning throws, the finally block
				// still clears the flag.
				var database = Db.CurrentDatabase.Clone();
				_isGettingSyncStats = true;

				//Documents call
				await UpdateSyncStatus(database, typeof(SalesDocument), (status) => DocumentsSyncStatus = status, nameof(DocumentsSyncStatus));

				//PriceTables
				await UpdateSyncStatus(database, typeof(PriceTable), (status) => PriceTablesSyncStatus = status, nameof(PriceTablesSyncStatus));

				//ItemBE
				await UpdateSyncStatus(database, typeof(ItemBE), (status) => ItemsSyncStatus = status, nameof(ItemsSyncStatus));

				//ItemGroupBE
				await UpdateSyncStatus(database, typeof(ItemGroupBE), (status) => ItemGroupsSyncStatus = status, nameof(ItemGroupsSyncStatus));

				//UserBE
				await UpdateSyncStatus(database, typeof(UserBE), (status) => UsersSyncStatus = status, nameof(UsersSyncStatus));

				//Entity
				await UpdateSyncStatus(database, typeof(Entity), (status) => EntitiesSyncStatus = status, nameof(EntitiesSyncStatus));
				
				//EmployeeCheckingBE
				await UpdateSyncStatus(database, typeof(EmployeeCheckingBE), (status) => EmployeesCheckingSyncStatus = status, nameof(EmployeesCheckingSyncStatus));

				//TerminalBE
				await UpdateSyncStatus(database, typeof(TerminalBE), (status) => TerminalsSyncStatus = status, nameof(TerminalsSyncStatus));

				//XConfigBE
				await UpdateSyncStatus(database, typeof(XConfigBE), (status) => XConfigSyncStatus = status, nameof(XConfigSyncStatus));

				//XConfigDocumentsSeriesBE
				await UpdateSyncStatus(database, typeof(XConfigDocumentsSeriesBE), (status) => SeriesSyncStatus = status, nameof(SeriesSyncStatus));

				//XConfigDocumentsTypesBE
				await UpdateSyncStatus(database, typeof(XConfigDocumentsTypesBE), (status) => DocumentTypesSyncStatus = status, nameof(DocumentTypesSyncStatus));

				//PaymentTypeBE
				await UpdateSyncStatus(database, typeof(PaymentTypeBE), (status) => PaymentTypesSyncStatus = status, nameof(PaymentTypesSyncStatus));

				//XConfigTaxesBE
				await UpdateSyncStatus(database, typeof(XConfigTaxesBE), (status) => TaxesSyncStatus = status, nameof(TaxesSyncStatus));

				//XConfigTaxTypeBE
				await UpdateSyncStatus(database, typeof(XConfigTaxTypeBE), (status) => TaxTypesSyncStatus = status, nameof(TaxTypesSyncStatus));

				//DocumentCurrencyBE
				await UpdateSyncStatus(database, typeof(DocumentCurrencyBE), (status) => CurrenciesSyncStatus = status, nameof(CurrenciesSyncStatus));

				//CheckingAccountCustomersBE
				await UpdateSyncStatus(database, typeof(CheckingAccountCustomersBE), (status) => CheckingAccountCustomersSyncStatus = status, nameof(CheckingAccountCustomersSyncStatus));

				//ReceiptHeaderBE
				await UpdateSyncStatus(database, typeof(ReceiptHeaderBE), (status) => ReceiptsSyncStatus = status, nameof(ReceiptsSyncStatus));

				//ItemAccumulatedTotal
				await UpdateSyncStatus(database, typeof(ItemAccumulatedTotal), (status) => ItemsAccumulatedTotalsSyncStatus = status, nameof(ItemsAccumulatedTotalsSyncStatus));

				//ItemGroupAccumulatedTotal
				await UpdateSyncStatus(database, typeof(ItemGroupAccumulatedTotal), (status) => ItemGroupsAccumulatedTotalsSyncStatus = status, nameof(ItemGroupsAccumulatedTotalsSyncStatus));

				//TerminalAccumulatedTotal
				await UpdateSyncStatus(database, typeof(TerminalAccumulatedTotal), (status) => TerminalsAccumulatedTotalsSyncStatus = status, nameof(TerminalsAccumulatedTotalsSyncStatus));

				//SalesmanAccumulatedTotal
				await UpdateSyncStatus(database, typeof(SalesmanAccumulatedTotal), (status) => SalesmenAccumulatedTotalsSyncStatus = status, nameof(SalesmenAccumulatedTotalsSyncStatus));

				//ItemHourlyAccumulatedTotal
				await UpdateSyncStatus(database, typeof(ItemHourlyAccumulatedTotal), (status) => ItemHourlyAccumulatedTotalsSyncStatus = status, nameof(ItemHourlyAccumulatedTotalsSyncStatus));
			}
			catch (Exception e)
			{
				Log.Write(e);
			}
			finally
			{
				_isGettingSyncStats = false;
			}
		}

		/// <summary>
		/// Asks the service for one entity type's update status, builds the text and pushes it
		/// through the setter. It then raises propertyName and propertyName + "Visible", which
		/// relies on each status property having a partner named that way. When the second tuple
		/// value is zero, one fixed translated text is shown. Otherwise the text is formatted with
		/// the first value and the sum; for example, (40, 10) gives the arguments "40" and "50".
		/// Errors are logged and leave the previous text in place.
		/// </summary>
		public async Task UpdateSyncStatus(DbUniversal database, Type entityTypeOf, Action<string> setter, string propertyName)
		{
			try
			{
				var operationStatus = await _cloudSyncService.GetSyncStatus(database, entityTypeOf, DataOperations.Update);
				var status = operationStatus.Item2 == 0
					? Language.Translate(43950)
					: Language.Translate(43954, operationStatus.Item1.ToString(), (operationStatus.Item1 + operationStatus.Item2).ToString());

				setter(status);
				RaisePropertyChanged(propertyName);
				RaisePropertyChanged(propertyName + "Visible");
			}
			catch (Exception ex)
			{
				Log.Write(ex);
			}
		}

		/// <summary>
		/// Covers every property read from the service or from the selection, so the view re-reads
		/// them after each notification.
		/// </summary>
		private void RaiseSyncServiceInfoChanged()
		{
			RaisePropertyChanged("SelectedNotification");
			RaisePropertyChanged("ServiceStatus");
			RaisePropertyChanged("LastEntitiesSync");
			RaisePropertyChanged("NextEntitiesSync");
			RaisePropertyChanged("LastAccumulatedSync");
			RaisePropertyChanged("NextAccumulatedSync");
		}

		private void InitializeColumns()
		{
			// Column definitions are derived from the notification type through GetColumns.
			_columns = typeof(XDCloudConsoleNotification).GetColumns();
		}

		private void CloseView(CommandParameter param)
		{
			// This is the only place the static handler is removed, so it must run before closure
			// is requested.
			CloudSyncService.OnServiceNotification -= OnServiceNotification;
			RaiseViewClosureRequest(false);
		}

		/// <summary>
		/// Runs entity synchronization to completion before accumulated totals, under a cancellable
		/// waiting dialog that is closed afterwards. The null-conditional call covers a dialog
		/// handle that was not returned.
		/// </summary>
		private async void Synchronize(CommandParameter param)
		{
			var cnl = MessageDispatcher.ShowWaitingDialog(Language.Translate(44282), true);
			await _cloudSyncService.SynchronizeEntities();
			await _cloudSyncService.SynchronizeAccumulatedTotals();
			cnl?.Cancel();
		}

		private void ClearNotifications(CommandParameter param)
		{
			// Only the list is emptied; SelectedNotification keeps its last value.
			_values.Clear();
		}
		
		/// <summary>
		/// Offers the current month as the default range, from the first day to the last day given
		/// by Date.DaysInMonth; in a 30-day month that is day 1 to day 30. The recalculation runs
		/// only if the dialog is confirmed and the start is not after the end; a reversed range
		/// shows a warning. GetSyncStats runs in every case, even when the dialog is cancelled.
		/// </summary>
		private async void RecalcAndSync(CommandParameter param)
		{
			var fromDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
			var toDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, Date.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month));

			var fromDateItem = new RequestItem<DateTime>(Language.Translate(31842), fromDate);
			var toDateItem = new RequestItem<DateTime>(Language.Translate(31842), toDate);

			// Message-template item that shows the translated text above the two date pickers
			// instead of taking input.
			var msg = new RequestItem<string>(Language.Translate(34781) + Language.Translate(46400), string.Empty)
			{
				Template = ItemTemplate.Message,
				ItemSize = DataRequestItemHeight.Default
			};

			var main = new RequestItemGroup(string.Empty)
			{
				Content = new List<BaseRequestItem>
				{
					msg,
					fromDateItem,
					toDateItem
				},
				AllowGroupActivation = false,
				Orientation = ItemGroupOrientation.Vertical
			};

			// The pickers' Value is read only after RequestData returns true.
			if (MessageDispatcher.RequestData(Language.Translate(45666), main))
			{
				if (fromDateItem.Value <= toDateItem.Value)
				{
					await _cloudSyncService.RecalcAndSync(fromDateItem.Value, toDateItem.Value);
				}
				else
				{
					MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(43610),
						Language.Translate(45667));
				}
			}
			GetSyncStats();
		}

		/// <summary>
		/// Builds a dialog with a date range and one checkbox per type in SynchronizedTypes, each
		/// checked by default and carrying its Type in Tag. After confirmation, a reversed range or
		/// an empty selection is rejected with the same warning. The service is then asked to
		/// resync the chosen types over the range. A message appears only when the service reports
		/// failure, using the text it returns. Unlike RecalcAndSync, this does not refresh the
		/// counters afterwards.
		/// </summary>
		private async void EntitiesForcedReSync(CommandParameter param)
		{
			var fromDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
			var toDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, Date.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month));

			var fromDateItem = new RequestItem<DateTime>(Language.Translate(31842), fromDate);
			var toDateItem = new RequestItem<DateTime>(Language.Translate(31842), toDate);
			var dateGroup = new RequestItemGroup("Date")
			{
				IsRequired = true,
				AllowGroupActivation = false,
				Content = new List<BaseRequestItem>
					{
					   fromDateItem,
					   toDateItem
					   }
			};
			
			var entitiesGroup = new RequestItemGroup("Entities")
			{
				IsRequired = true,
				AllowGroupActivation = false,
				Content = new List<BaseRequestItem>(), 
				Orientation = ItemGroupOrientation.Vertical
			};

			foreach (var entityType in _cloudSyncService.EntitiesCloudSyncManager.SynchronizedTypes)
			{
				// The Tag links each checkbox back to its type when the selection is collected;
				// the appended tab is part of the label text.
				entitiesGroup.Content.Add(new RequestItem<bool>(entityType.GetClassDisplayName() + "\t", true)
				{
					Tag = entityType
				});
			}

			var main = new RequestItemGroup(string.Empty)
			{
				Content = new List<BaseRequestItem>
				{
					dateGroup,
					entitiesGroup
				},
				AllowGroupActivation = false,
				Orientation = ItemGroupOrientation.Vertical
			};

			if (MessageDispatcher.RequestData(Language.Translate(45666), main))
			{
				if (fromDateItem.Value > toDateItem.Value)
				{
					MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(43610), Language.Translate(45667));
					return;
				}

				var selectedEntities = new List<Type>();
				// OfType filters to the boolean items, so any other item kind placed in the group
				// is skipped.
				foreach (RequestItem<bool> item in entitiesGroup.Content.OfType<RequestItem<bool>>())
				{
					if (item.Value)
					{
						selectedEntities.Add((Type)item.Tag);
					}
				}

				if (!selectedEntities.Any())
				{
					MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(43610), Language.Translate(45667));
					return;
				}
				var (result, msg) = await _cloudSyncService.EntitiesForcedSync(fromDateItem.Value, toDateItem.Value, selectedEntities);

				if (!result)
				{
					MessageDispatcher.ViewMessage(ViewMessageImage.Information, Language.Translate(46227), msg);
				}
			}
		}

		private void NotifyXDCloudSettingsChanged()
		{
			RaisePropertyChanged("CloudSyncBatch");
			RaisePropertyChanged("CloudAccSyncBatch");
			RaisePropertyChanged("CloudAccSyncInterval");
			RaisePropertyChanged("CloudSyncInterval");
			RaisePropertyChanged("AccumulatedSyncTime");
		}

		/// <summary>
		/// Writes the ini values first, whatever happens next, and then the config-provider
		/// settings. The success message appears only when the second save returns true; a false
		/// result shows nothing here.
		/// </summary>
		private void SaveSettings(CommandParameter param)
		{
			SaveSettingsIniFile();
			if (SaveSettingsAccumulatedSyncHours())
			{
				MessageDispatcher.ViewMessage(ViewMessageImage.Success, Language.Translate(34639), Language.Translate(33452));
			}
		}

		public void SaveSettingsIniFile()
		{
			// Copies the working values back and saves the ini file in one call at the end.
			IniFile.CloudSyncBatch = _cloudSyncBatch;
			IniFile.CloudAccSyncBatch = _cloudAccSyncBatch;
			IniFile.CloudAccSyncInterval = _cloudAccSyncInterval;
			IniFile.CloudSyncInterval = _cloudSyncInterval;
			IniFile.Save();
		}

		public bool SaveSettingsAccumulatedSyncHours()
		{
			return _configProvider.Save(_xdCloudSettings);
		}

		/// <summary>
		/// Replaces _xdCloudSettings with a fresh object filled by the config provider. The stored
		/// times are time-of-day spans, so adding them to today's date gives DateTime values the
		/// pickers can show; a span of 06:30 becomes today at 06:30. The fields are set directly,
		/// so no change is raised here.
		/// </summary>
		public void GetAdvancedSettings()
		{
			_xdCloudSettings = new XDCloud();
			_configProvider.Get(_xdCloudSettings);
			_initialSyncTime = DateTime.Today.Add(_xdCloudSettings.InitialSyncTime);
			_finalSyncTime = DateTime.Today.Add(_xdCloudSettings.FinalSyncTime);
			_singleEntitySync = _xdCloudSettings.SingleEntitySync;
		}

		/// <summary>
		/// Opens the report through the view factory returned for ReportViewModel. If none is
		/// returned, nothing happens; any exception is logged and shown with its message.
		/// </summary>
		private void ShowReportView(CommandParameter Param)
		{
			try
			{
				ViewFactory view = Services.ViewFactoryService.GetService<ReportViewModel>();

				if (view != null)
				{
					ReportViewModel vm = new ReportViewModel(Param.Parameter1);
					view.CreateOrAppendView(vm).Show();
				}
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32284),
				Language.Translate(32758) + ":\n" + ex.Message);
			}
		}

		private void WebSocketDiagnostic(CommandParameter parameter)
		{
			// Reports only the connection flag as it is at the moment of the click; it makes no
			// attempt to connect.
			if (_cloudSyncService.EntitiesCloudSyncManager.WebSocketConnected)
			{
				MessageDispatcher.ViewMessage(ViewMessageImage.Success, "XD Cloud WebSocket", Language.Translate(46762));
			}
			else
			{
				MessageDispatcher.ViewMessage(ViewMessageImage.Warning, "XD Cloud WebSocket", Language.Translate(46763));
			}
		}

		/// <summary>
		/// Does nothing when no handler is attached. Handlers run synchronously and may change
		/// InitialSyncTime, FinalSyncTime or SingleEntitySync. Those three are raised afterwards
		/// even when the event is not handled; only the success message depends on Handled.
		/// </summary>
		public void OnRequestAdvancedSettings()
		{
			if (RequestAdvancedSettings != null)
			{
				RequestEventArgsViewModel eventArgs = new RequestEventArgsViewModel(this);
				RequestAdvancedSettings(this, eventArgs);
				RaisePropertyChanged("InitialSyncTime");
				RaisePropertyChanged("FinalSyncTime");
				RaisePropertyChanged("SingleEntitySync");

				if (eventArgs.Handled)
				{
					MessageDispatcher.ViewMessage(ViewMessageImage.Success, "XD Cloud Advanced Settings",
						"Settings successfully updated.");
				}

			}
		}

		/// <summary>
		/// Compares times of day only, ignoring dates, and requires a window of at least 30
		/// minutes. When the start is later than the end, the window wraps past midnight: 23:50 to
		/// 00:10 gives 24:00 - 23:50 + 00:10 = 20 minutes, which fails. Otherwise the plain
		/// difference is used, so equal times give zero and fail, while 08:00 to 08:45 passes.
		/// </summary>
		public (bool, string) ValidateAdvancedSetting()
		{
			if (InitialSyncTime.TimeOfDay > FinalSyncTime.TimeOfDay)
			{
				TimeSpan tsP1 = new TimeSpan(24, 0, 0) - InitialSyncTime.TimeOfDay;
				var difference = tsP1 + FinalSyncTime.TimeOfDay;

				if (difference < new TimeSpan(0, 30, 0))
				{
					return (false, "The time difference between initial sync time and final sync time must be at least 30 minutes.");
				}

				return (true, string.Empty);
			}
			else
			{
				var difference = FinalSyncTime.TimeOfDay - InitialSyncTime.TimeOfDay;

				if (difference < new TimeSpan(0, 30, 0))
				{
					return (false, "The time difference between initial sync time and final sync time must be at least 30 minutes.");
				}

				return (true, string.Empty);
			}
		}

		/// <summary>
		/// Reloads the stored settings into _xdCloudSettings, but first captures
		/// AccumulatedSyncTime and restores it afterwards, so an unsaved in-memory edit to it
		/// survives the reload. Only the three advanced values come from this view model. On a
		/// successful save, the settings object is assigned to the entities manager's CloudConfig;
		/// on failure, nothing is handed over and false is returned.
		/// </summary>
		public bool SaveAdvancedSetting()
		{
			var accumulatedSyncTime = _xdCloudSettings.AccumulatedSyncTime;
			_configProvider.Get(_xdCloudSettings);
			_xdCloudSettings.AccumulatedSyncTime = accumulatedSyncTime;
			_xdCloudSettings.InitialSyncTime = InitialSyncTime.TimeOfDay;
			_xdCloudSettings.FinalSyncTime = FinalSyncTime.TimeOfDay;
			_xdCloudSettings.SingleEntitySync = SingleEntitySync;

			if (_configProvider.Save(_xdCloudSettings))
			{
				CloudSyncService.Instance.EntitiesCloudSyncManager.CloudConfig = _xdCloudSettings;
				return true;
			}

			return false;
		}
	}
}
