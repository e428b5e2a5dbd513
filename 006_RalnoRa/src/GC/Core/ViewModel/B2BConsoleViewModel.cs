/*
 * Lists pending incoming documents grouped by issuing business and lets the user check them and
 * then ignore or integrate them through _manager. Verifying asks the manager for pending documents
 * not already held and merges them into _businessesDocuments by issuer KeyId. After each operation
 * RefreshEntityList drops processed documents and rebuilds EntityList as checkable wrappers, and
 * GetSelectedDocuments reads the checked documents back out of that list. Ignoring runs on a
 * single BackgroundWorker guarded by IsProcessing, while integrating queues one action per
 * document in a registered BackgroundProcess. View-level requests such as grid expansion go out
 * through RequestExecuteCommandParameter.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Entities.B2B;
using RalnoRa.Framework;
using static RalnoRa.Framework.Services;
using RalnoRa.GC.Core.Utils;
using RalnoRa.GC.Reports.Model;
using RalnoRa.GC.Reports.Utils;
using RalnoRa.Utils;
using RalnoRa.Utils.BackgroundProcess;
using static RalnoRa.Utils.Localization;
using static RalnoRa.Utils.Extensions;
using System.Collections.Generic;
using System.ComponentModel;
using RalnoRa.Business;
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Business.B2B;

namespace RalnoRa.GC.Core.ViewModel
{
	/// <summary>
	/// _businessesDocuments holds the documents across verify runs, and EntityList is always
	/// rebuilt from it rather than edited in place.
	/// </summary>
	public class B2BConsoleViewModel : EntityListViewModel
	{
		/// <summary>
		/// Entity columns are bound through the row wrapper's Value to the group's Business, so a
		/// property such as Name becomes "Value.Business.Name".
		/// </summary>
		private const string _entityColumnPrefix = "Value.Business.";
		/// <summary>
		/// Document columns are bound through the document's Value, the same object passed to the
		/// manager and read for DocumentIdentifier.
		/// </summary>
		private const string _documentColumnPrefix = "Value.";
		#region Private Members
		/// <summary>
		/// Validation starts hidden and is made visible by RefreshEntityList once any operation has
		/// completed.
		/// </summary>
		private Column _validation;
		/// <summary>
		/// Created anew by each RunWork call, and only one may be busy at a time.
		/// </summary>
		private BackgroundWorker _worker;
		private MenuGroups _menu;
		private string _waitingText;
		private bool _isProcessing;
		private bool? _gridHeaderIsChecked;
		private ObservableCollection<Column> _entityColumns;
		private ObservableCollection<Column> _documentColumns;
		private ObservableCollection<Column> _detailColumns;
		/// <summary>
		/// Is reassigned by RemoveProcessedDocs, so code must not keep a reference to the old list.
		/// </summary>
		private List<B2BBusinessDocuments> _businessesDocuments = new List<B2BBusinessDocuments>();
		private readonly ZENSALIAManager _manager = new ZENSALIAManager();
		private Type _modelType = typeof(B2BBusinessDocuments);
		#endregion
		#region Public Members
		/// <summary>
		/// Raised with the CommandParameter as sender, not this view model, so handlers read the
		/// request from the sender argument.
		/// </summary>
		public EventHandler<EventArgs> RequestExecuteCommandParameter;
		public string WaitingText
		{
			get => _waitingText;
			private set
			{
				_waitingText = value;
				RaisePropertyChanged(nameof(WaitingText));
			}
		}
		public bool IsProcessing
		{
			get => _isProcessing;
			private set
			{
				_isProcessing = value;
				RaisePropertyChanged(nameof(IsProcessing));
			}
		}
		/// <summary>
		/// Nullable so the grid header checkbox can show a third, mixed state.
		/// </summary>
		public bool? GridHeaderIsChecked
		{
			get => _gridHeaderIsChecked;
			set
			{
				_gridHeaderIsChecked = value;
				RaisePropertyChanged(nameof(GridHeaderIsChecked));
			}
		}
		public ObservableCollection<Column> EntityColumns => _entityColumns;
		public ObservableCollection<Column> DocumentsColumns => _documentColumns;
		public ObservableCollection<Column> DetailsColumns => _detailColumns;
		#endregion
		public B2BConsoleViewModel()
		{
			ViewId = "B2BConsole";
			BaseViewModel = this;
			Init();
			FillColumns();
		}
		private void FillColumns()
		{
			// The columns come from the viewable properties of Entity. The IsChecked column is
			// inserted after SetDefaultColumnsSettings, so it gets no prefix and binds to the
			// wrapper's own IsChecked, and it stays first after the sort.
			_entityColumns = typeof(Entity).GetColumns(BrowsableFlagTypes.CanView);
			SetDefaultColumnsSettings(ref _entityColumns, _entityDefaultColumns, _entityColumnPrefix);
			_entityColumns.Insert(0, new Column("IsChecked", string.Empty, false, null, 200, true, true));
			ModelColumns = _entityColumns;
			// IsChecked is again added unprefixed, so it binds to the document's IsChecked, which
			// GetSelectedDocuments filters on.
			_documentColumns = typeof(ItemTransactionDocument).GetColumns(BrowsableFlagTypes.CanView);
			SetDefaultColumnsSettings(ref _documentColumns, _documentDefaultColumns, _documentColumnPrefix);
			_documentColumns.Insert(0, new Column("IsChecked", string.Empty, false, null, 0, true, true));
			// Added after sorting, so it is always last. It is bound unprefixed to the Validation
			// text that IgnoreDocuments and IntegrateDocument write.
			_validation = new Column("Validation", Language.Translate(33461), true, null, 600, false, true) { VisibleIndex = -1 };
			_documentColumns.Add(_validation);
			// Detail columns take no prefix and no default settings, so their names bind directly
			// to the detail rows.
			_detailColumns = new ObservableCollection<Column>()
			{
				new Column("ItemKeyId", Language.Translate(33902), true, null, 0, true, false) { Width = 120 },
				new Column("Description", Language.Translate(33903), true, null, 0, true, false) { Width = 250 },
				new Column("Quantity", Language.Translate(33904), true, new QuantityCellTemplateAttribute(), 0, true, true) { Width = 100 },
				new Column("UnitPrice", Language.Translate(33905), true, new AmountCellTemplateAttribute(true), 0, true, true) { Width = 120 },
				new Column("DiscountAmount", Language.Translate(33910), true, new AmountCellTemplateAttribute(true), 0, true, true) { Width = 120 },
				new Column("TotalAmount", Language.Translate(33917), true, new AmountCellTemplateAttribute(true), 0, true, true) { Width = 180 }
			};
		}
		/// <summary>
		/// Makes every column read-only. A column with a default setting takes that setting's
		/// visibility, index, width and field name, so PaymentType on the document grid becomes
		/// "Value.PaymentType.Description" at index 4. Any other column is hidden but keeps its own
		/// name under the prefix. The list is passed by ref because it is replaced by a copy sorted
		/// on VisibleIndex.
		/// </summary>
		private void SetDefaultColumnsSettings(ref ObservableCollection<Column> columns, Dictionary<string, ColumnSetting> settings, string prefix)
		{
			foreach (Column column in columns)
			{
				column.Editable = false;
				if (settings.ContainsKey(column.FieldName))
				{
					column.Visible = settings[column.FieldName].Visible;
					column.VisibleIndex = settings[column.FieldName].VisibleIndex;
					column.Width = settings[column.FieldName].Width;
					// The settings lookup on the right-hand side still uses the unprefixed name,
					// so this assignment must stay after the reads above it.
					column.FieldName = prefix + settings[column.FieldName].FieldName;
				}
				else
				{ 
					column.Visible = false;
					column.FieldName = prefix + column.FieldName;  
				}
			}
			columns = new ObservableCollection<Column>(columns.OrderBy(x => x.VisibleIndex));
		}
		private void VerifyDocuments(CommandParameter obj)
		{
			// The command parameter is ignored, and the real work runs on the background worker.
			RunWork(Language.Translate(46520), _ => VerifyDocuments());
		}
		/// <summary>
		/// Runs on the worker thread and only changes _businessesDocuments, because the grid is
		/// rebuilt in RunWork's completion handler. Processed documents are removed first, so their
		/// Guids no longer exclude anything. For example, if issuer C1 already holds 2 documents
		/// and the manager returns 3 for C1 and 1 for C2, C1 ends with 5 and a new C2 group holds
		/// 1.
		/// </summary>
		private void VerifyDocuments()
		{
			RemoveProcessedDocs();
			var existingDocIds = _businessesDocuments.SelectMany(x => x.Documents, (_, d) => d.Guid.ToString()).ToHashSet();
			foreach (var issuerDocs in _manager.GetPendingDocumentsGroupedByIssuer(true, existingDocIds))
			{
				var issuer = issuerDocs.Key;
				var docInfos = issuerDocs.Value;
				var existingBusDocs = _businessesDocuments.FirstOrDefault(x => x.Business.KeyId == issuer.KeyId);
				if (existingBusDocs != null)
				{
					existingBusDocs.Documents.AddRange(docInfos.Select(x => x.Document));
				}
				else
				{
					_businessesDocuments.Add(new B2BBusinessDocuments
					{
						Business = issuer,
						Documents = docInfos.Select(x => x.Document).ToList()
					});
				}
			}
		}
		/// <summary>
		/// Each group drops its processed documents first. Then any group that is null, has a null
		/// Documents list or has an empty one is removed, because the null-conditional Count
		/// comparison is false for null.
		/// </summary>
		private void RemoveProcessedDocs()
		{
			_businessesDocuments.ForEach(x => x.RemoveProcessedDocs());
			_businessesDocuments = _businessesDocuments.Where(x => x is not null && x.Documents?.Count > 0).ToList();
		}
		/// <summary>
		/// A confirmation is asked only when the user's preference requests it. The callback runs
		/// before RunWork calls RefreshEntityList, so it still sees the documents it just handled
		/// and can report whether any of them got a validation message.
		/// </summary>
		private void IgnoreDocuments(CommandParameter obj)
		{
			if (SystemSettings.CurrentUser.Preferences.AskDeleteConfirmation)
			{
				if (MessageDispatcher.Show(Language.Translate(46521), Language.Translate(46522), MessageButton.YesNo, MessageImage.Question) != MessageResult.Yes)
					return;
			}
			Action callback = () =>
			{
				if (GetSelectedDocuments().Exists(x => !string.IsNullOrEmpty(x.Document.Validation)))
				{
					MessageDispatcher.Show(Language.Translate(46523), Language.Translate(46522), MessageButton.Ok, MessageImage.Warning);
				}
				else
				{
					MessageDispatcher.ViewMessage(Language.Translate(46522), Language.Translate(46524));
				}
			};
			RunWork(Language.Translate(46525), IgnoreDocuments, callback);
		}
		/// <summary>
		/// Each document clears its old message first. A false result or an exception sets the
		/// failure text and leaves Processed false, so that document stays listed. Exceptions are
		/// caught per document, so one failure does not stop the rest and never reaches RunWork's
		/// error branch. Cancellation is checked before each document, so documents already handled
		/// keep their state.
		/// </summary>
		private void IgnoreDocuments(BackgroundWorker bw)
		{
			foreach (var (business, document) in GetSelectedDocuments())
			{
				try
				{
					if (bw.CancellationPending)
					{
						return;
					}
					document.Validation = string.Empty;
					if (!_manager.IgnoreDocument(business, document.Value))
					{
						document.Validation = Language.Translate(46526);
					}
					else
					{
						document.Processed = true;
					}
				}
				catch (Exception ex)
				{
					document.Validation = Language.Translate(46526);
					Log.Write(ex);
				}
			}
		}
		/// <summary>
		/// Queues one action per checked document, each labelled with its identifier and business
		/// name. The completion callback checks validation messages before calling
		/// RefreshEntityList itself, because this path does not go through RunWork.
		/// </summary>
		private void IntegrateDocuments(CommandParameter obj)
		{
			BackgroundProcess.ProcessCompletedDelegate callback = (_, _) =>
			{
				if (GetSelectedDocuments().Exists(x => !string.IsNullOrEmpty(x.Document.Validation)))
				{
					MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(46528), Language.Translate(46527));
				}
				else
				{
					MessageDispatcher.ViewMessage(Language.Translate(46528), Language.Translate(46529));
				}
				RefreshEntityList();
			};
			var worker = new BackgroundActionsWorker(true);
			foreach (var (business, document) in GetSelectedDocuments())
			{
				worker.AddAction(IntegrateDocument, (business, document), Language.Translate(46631, document.Value?.DocumentIdentifier, business.Name));
			}
			RunInBackgroundProcess(worker, Language.Translate(46528), Language.Translate(46528), callback);
		}
		/// <summary>
		/// An empty Value or an unsuccessful response is turned into B2BOperationException so its
		/// message reaches Validation, while other exceptions get a generic text. Both handlers
		/// rethrow, so the background worker also sees the failure. The specific catch must stay
		/// above the general one.
		/// </summary>
		private void IntegrateDocument((Entity Business, B2BDocument Document) businessDocument)
		{
			var doc = businessDocument.Document;
			try
			{
				doc.Validation = string.Empty;
				if (doc.Value == null)
				{
					throw new B2BOperationException(Language.Translate(46531));
				}
				var response = _manager.IntegrateDocument(businessDocument.Business, doc.Value);
				if (!response.Success)
				{
					throw new B2BOperationException(response.GetErrorMessage());
                }
				doc.Processed = true;
			}
			catch (B2BOperationException ex)
			{
				doc.Validation = ex.Message;
				Log.Write(ex);
				throw;
			}
			catch (System.Exception ex)
			{
				doc.Validation = Language.Translate(46532);
				Log.Write(ex);
				throw;
			}
		}
		/// <summary>
		/// Expects EntityList to hold the wrapper list built by RefreshEntityList. Each group's
		/// CheckableDocuments are paired with that group's Business, and only checked documents are
		/// kept.
		/// </summary>
		private List<(Entity Business, B2BDocument Document)> GetSelectedDocuments()
		{
			return (EntityList as List<CheckableNullable<B2BBusinessDocuments>>)!
				.SelectMany(b => b.Value.CheckableDocuments, (b, doc) => (b.Value.Business, doc))
				.Where(x => x.doc.IsChecked)
				.ToList();
		}
		/// <summary>
		/// Processed documents are removed before the wrappers are rebuilt, so handled rows
		/// disappear. The view is then asked to recompute the header checkbox from the new rows.
		/// </summary>
		private void RefreshEntityList()
		{
			_validation.Visible = true;
			RemoveProcessedDocs();
			EntityList = _businessesDocuments.Select(x => new CheckableNullable<B2BBusinessDocuments>(x, true)).ToList();
			RaisePropertyChanged(nameof(EntityList));
			ExecuteCommandParameter(new CommandParameter("VerifyMainGridHeader"));
		}
		/// <summary>
		/// Ignores the request while another run is active. The waiting text and IsProcessing are
		/// set before the worker starts, so CanExecute and CanBeClosed block during the work. The
		/// worker is passed to the work so it can poll cancellation.
		/// </summary>
		private void RunWork(string waitingText, Action<BackgroundWorker> work, Action afterWork = null)
		{
			if (IsProcessing || _worker?.IsBusy == true)
				return;

			WaitingText = waitingText;
			IsProcessing = true;
			_worker = new BackgroundWorker();
			_worker.DoWork += (_, _) => work(_worker);
			// BackgroundWorker raises this on the context that started it. A failure is logged and
			// shown and afterWork is skipped, but the list is refreshed and the processing state
			// is cleared in every case.
			_worker.RunWorkerCompleted += (_, e) =>
			{
				if (e.Error != null)
				{
					Log.Write(e.Error);
					MessageDispatcher.Show(e.Error.Message);
				}
				else
				{
					afterWork?.Invoke();
				}
				RefreshEntityList();
				WaitingText = null;
				IsProcessing = false;
			};
			_worker.RunWorkerAsync();
		}
		/// <summary>
		/// MaxProgress is the number of queued actions, so progress advances once per document.
		/// Unlike RunWork, this path does not set IsProcessing.
		/// </summary>
		private void RunInBackgroundProcess(BackgroundActionsWorker worker, string name, string description, BackgroundProcess.ProcessCompletedDelegate runWorkerCompleted)
		{
			var backgroundProcess = new BackgroundProcess
			{
				Name = name,
				Description = description,
				MaxProgress = worker.ActionCount,
				AllowCancelation = true,
				AllowLog = true
			};
			backgroundProcess.DoWork += (s, e) => worker.Run(s as BackgroundProcess, e);
			backgroundProcess.RunWorkerCompleted += runWorkerCompleted;
			BackgroundProcessManager.Register(backgroundProcess);
			backgroundProcess.Start(worker, true);
		}
		private void OpenAddSubscriptionsWizard(CommandParameter obj)
		{
			// Does nothing when no wizard service is registered under that name, and the wizard's
			// output list is discarded.
			WizardFactoryService.GetService("B2bNewSubscriptionWizardManager")?.ShowManager(out List<object> _, null);
		}
		private void ShowReportView(CommandParameter param)
		{
			// Parameter1 is handed unchanged to ReportViewModel, so without it no report can be
			// built.
			if (param.Parameter1 == null)
			{
				MessageDispatcher.Show(Language.Translate(34127));
				return;
			}
			var viewFactory = ViewFactoryService.GetService<ReportViewModel>();
			if (viewFactory != null)
			{
				var reportViewModel = new ReportViewModel(param.Parameter1);
				var report = (ReportBase)reportViewModel.BaseModel;
				var parameterFactory = new ReportParameterFactory(report, this);
				// A report with declared parameters gets them created, and any other report gets
				// dynamic ones instead.
				if (report.HasParameters())
				{
					parameterFactory.CreateParameters();
				}
				else
				{
					parameterFactory.CreateDynamicParameters();
				}
				viewFactory.CreateOrAppendView(reportViewModel).Show();
			}
		}
		private void ExecuteCommandParameter(CommandParameter obj)
		{
			RequestExecuteCommandParameter?.Invoke(obj, EventArgs.Empty);
		}
		public override bool CanBeClosed => !IsProcessing;
		/// <summary>
		/// Built on first access, because CreateMenu needs base.Menu to take its LastItem.
		/// </summary>
		public override MenuGroups Menu
		{
			get
			{
				if (_menu == null)
				{
					CreateMenu(base.Menu);
				}
				return _menu;
			}
		}
		protected override bool CanExecute(CommandParameter param)
		{
			// A null parameter is always allowed. Otherwise the base check and the processing flag
			// come first. Ignore and integrate also need at least one row whose IsChecked is true
			// or null.
			if (param == null)
			{
				return true;
			}
			if (!base.CanExecute(param))
				return false;
			if (IsProcessing)
				return false;
			return param.Action switch
			{
				"ZENSALIAListingDocumentsIgnore" or "ZENSALIAListingDocumentsIntegrate" => EntityList is List<CheckableNullable<B2BBusinessDocuments>> e && e.Count > 0 && e.Exists(x => x.IsChecked != false),
				_ => true,
			};
		}
		/// <summary>
		/// The B2B configuration is read each time the menu is built, and it decides whether the
		/// shareable code button appears. Listing buttons call this class's handlers, while most
		/// console buttons forward their action string to the view.
		/// </summary>
		private void CreateMenu(MenuGroups menu)
		{
			var b2bConfig = new B2BConfig();
			new ConfigProvider().Get(b2bConfig);
			#region Listing
			var listingGroup = new MenuGroup("ZENSALIAListingGroup", Language.Translate(46533));
			var listingDocumentsGroup = new MenuGroup("ZENSALIAListingDocumentsGroup", Language.Translate(46534));
			listingDocumentsGroup.Items.Add(CreateMenuButton("ZENSALIAListingDocumentsVerify", Language.Translate(46535), "ZENSALIAListingDocumentsVerify", "16x16/execute.png", "32x32/execute.png", VerifyDocuments));
			listingDocumentsGroup.Items.Add(CreateMenuButton("ZENSALIAListingDocumentsIgnore", Language.Translate(46536), "ZENSALIAListingDocumentsIgnore", "16x16/delete.png", "32x32/delete.png", IgnoreDocuments));
			listingDocumentsGroup.Items.Add(CreateMenuButton("ZENSALIAListingDocumentsIntegrate", Language.Translate(46537), "ZENSALIAListingDocumentsIntegrate", "16x16/save.png", "32x32/save.png", IntegrateDocuments));
			listingGroup.Items.Add(listingDocumentsGroup);
			var listingViewGroup = new MenuGroup("ZENSALIAListingViewGroup", Language.Translate(46538));
			// These three buttons ask the view to expand the grid to level 0, 1 or 2, matching the
			// entity, document and detail column sets.
			listingViewGroup.Items.Add(CreateMenuButton("ZENSALIAListingViewBusiness", Language.Translate(46539), new CommandParameter("ExpandMasterDetailLevel", "0"), "16x16/business_table.png", "32x32/business_table.png", ExecuteCommandParameter));
			listingViewGroup.Items.Add(CreateMenuButton("ZENSALIAListingViewDocuments", Language.Translate(46540), new CommandParameter("ExpandMasterDetailLevel", "1"), "16x16/documents_table.png", "32x32/documents_table.png", ExecuteCommandParameter));
			listingViewGroup.Items.Add(CreateMenuButton("ZENSALIAListingViewDetails", Language.Translate(46541), new CommandParameter("ExpandMasterDetailLevel", "2"), "16x16/details_table.png", "32x32/details_table.png", ExecuteCommandParameter));
			listingGroup.Items.Add(listingViewGroup);
			// The filters and views groups are appended only when the base provides them.
			if (FiltersGroup != null)
				listingGroup.Items.Add(FiltersGroup);
			if (ViewsGroup != null)
				listingGroup.Items.Add(ViewsGroup);
			#endregion
			#region Console
			var consoleGroup = new MenuGroup("ZENSALIAConsoleGroup", Language.Translate(46542));
			#region Console - Operations
			var consoleOperationsGroup = new MenuGroup("ZENSALIAConsoleOperationsGroup", Language.Translate(46543));
			// The shareable authorization code button exists only for shared-code business access.
			if (b2bConfig is { BusinessAccess: B2BBusinessAccessType.SharedCode })
			{
				consoleOperationsGroup.Items.Add(CreateMenuButton("ZENSALIAConsoleOperationsShowShareableAuthCode", Language.Translate(46544), "ZENSALIAConsoleOperationsShowShareableAuthCode", "16x16/business_link.png", "32x32/business_link.png", ExecuteCommandParameter));
			}
			consoleOperationsGroup.Items.Add(CreateMenuButton("ZENSALIAConsoleOperationsAddSubscriptions", Language.Translate(46545), "ZENSALIAConsoleOperationsAddSubscriptions", "16x16/tree_wizard.png", "32x32/tree_wizard.png", OpenAddSubscriptionsWizard));
			consoleOperationsGroup.Items.Add(CreateMenuButton("ZENSALIAConsoleOperationsSubscriptionsManager", Language.Translate(46546), "ZENSALIAConsoleOperationsSubscriptionsManager", "16x16/tree.png", "32x32/tree.png", ExecuteCommandParameter));
			consoleOperationsGroup.Items.Add(CreateMenuButton("ZENSALIAConsoleOperationsAuthorizationsManager", Language.Translate(46566), "ZENSALIAConsoleOperationsAuthorizationsManager", "16x16/mail-arrow_right.png", "32x32/mail-arrow_right.png", ExecuteCommandParameter));
			consoleGroup.Items.Add(consoleOperationsGroup);
			#endregion
			#region Console - Configurations
			var consoleConfigurationsGroup = new MenuGroup("ZENSALIAConsoleConfigurationsGroup", Language.Translate(46549));
			consoleConfigurationsGroup.Items.Add(CreateMenuButton("ZENSALIAConsoleConfigurationsGeneral", Language.Translate(46550), "ZENSALIAConsoleConfigurationsGeneral", "16x16/form-gear.png", "32x32/form-gear.png", ExecuteCommandParameter));
			// Both mapping buttons go into one split button, which shares its caption with the
			// first of them.
			var menuButtons = new List<MenuButton>(2)
			{
				CreateMenuButton("ZENSALIAConsoleConfigurationsDocuments", Language.Translate(46551), "ZENSALIAConsoleConfigurationsDocuments", "16x16/invoice-gear.png", "32x32/invoice-gear.png", ExecuteCommandParameter),
				CreateMenuButton("ZENSALIAConsoleConfigurationsEntityDocuments", Language.Translate(47322), "ZENSALIAConsoleConfigurationsEntityDocuments", "16x16/invoice-gear.png", "32x32/invoice-gear.png", ExecuteCommandParameter),
			};
			var splitMenu = CreateSplitMenuButton("ZENSALIAConsoleConfigurationsDocumentMappingConfigs", Language.Translate(46551), "16x16/gear.png", "32x32/gear.png", menuButtons);
			consoleConfigurationsGroup.Items.Add(splitMenu);
			consoleGroup.Items.Add(consoleConfigurationsGroup);
			#endregion
			#region Console - Reports
			var consoleReportsGroup = new MenuGroup("ZENSALIAConsoleReportsGroup", Language.Translate(47314));
			consoleReportsGroup.Items.Add(CreateMenuButton("ZENSALIAConsoleReportsDocumentOperations", Language.Translate(47298), new CommandParameter(typeof(B2BDocumentOperationsReport)), "16x16/report.png", "32x32/report.png", ShowReportView));
			consoleGroup.Items.Add(consoleReportsGroup);
			#endregion
			#endregion
			// Both top groups copy LastItem from the first group of the base menu.
			listingGroup.LastItem = consoleGroup.LastItem = menu.Items[0].LastItem;
			_menu = new MenuGroups();
			_menu.Caption = Title;
			_menu.Items.Add(listingGroup);
			_menu.Items.Add(consoleGroup);
        }
		#region IView Members
		/// <summary>
		/// Reports B2BBusinessDocuments as the model type, and the view model serves as its own
		/// model with no presenter.
		/// </summary>
		public override Type ModelType => _modelType;
		public override string Title => "B2B";
		public override PresenterBase BasePresenter => null;
		public override object BaseModel => this;
		#endregion

		public string ColumnGenerator => "columnGeneratorStyleForDocuments";

		//Dictionaries
		private static Dictionary<string, ColumnSetting> _entityDefaultColumns = new()
		{
			{ "KeyId", new ColumnSetting { FieldName = "KeyId", Visible = true, VisibleIndex = 1, Width = 120 }},
			{ "Vat", new ColumnSetting { FieldName = "Vat", Visible = true, VisibleIndex = 2, Width = 150 }},
			{ "Name", new ColumnSetting { FieldName = "Name", Visible = true, VisibleIndex = 3, Width = 250 }},
			{ "BusinessName", new ColumnSetting { FieldName = "BusinessName", Visible = true, VisibleIndex = 4, Width = 250 }},
			{ "TypeHolder", new ColumnSetting { FieldName = "TypeHolder", Visible = true, VisibleIndex = 5, Width = 180 }},
			{ "Address", new ColumnSetting { FieldName = "Address", Visible = true, VisibleIndex = 6, Width = 300 }},
			{ "City", new ColumnSetting { FieldName = "City", Visible = true, VisibleIndex = 7, Width = 150 }},
			{ "PostalCode", new ColumnSetting { FieldName = "PostalCode", Visible = true, VisibleIndex = 8, Width = 100 }},
		};
		/// <summary>
		/// Keys are property names as produced by GetColumns, and FieldName is the binding path.
		/// PaymentType and PaymentMode therefore bind to their Description instead of the objects
		/// themselves.
		/// </summary>
		private static Dictionary<string, ColumnSetting> _documentDefaultColumns = new()
		{
			{ "DocumentIdentifier", new ColumnSetting { FieldName = "DocumentIdentifier", Visible = true, VisibleIndex = 1, Width = 120 }},
			{ "CreateDate", new ColumnSetting { FieldName = "CreateDate", Visible = true, VisibleIndex = 2, Width = 120 }},
			{ "DueDate", new ColumnSetting { FieldName = "DueDate", Visible = true, VisibleIndex = 3, Width = 150 }},
			{ "PaymentType", new ColumnSetting { FieldName = "PaymentType.Description", Visible = true, VisibleIndex = 4, Width = 180 }},
			{ "PaymentMode", new ColumnSetting { FieldName = "PaymentMode.Description", Visible = true, VisibleIndex = 5, Width = 280 }},
			{ "TotalAmount", new ColumnSetting { FieldName = "TotalAmount", Visible = true, VisibleIndex = 6, Width = 120 }},
		};
	}
}
