/*
 * Turns the rows of an Excel sheet into commercial documents of one document type, in user-driven
 * stages: open and import, process, save, then print. Import reads the first sheet into a
 * DataTable and asks the view to map its headers. A background process then groups the rows into
 * BulkDocumentGenerationSettings, keyed by entity, optional group key and addresses, and wraps
 * each one in a helper for the grid. Process and save each queue one action per checked helper on
 * a BackgroundActionsWorker and rebuild the list when the worker finishes. The flags _canProcess,
 * _canSave, _canPrint, _isProcessing and _isSaved, read by CanExecute and the handlers, enforce
 * that order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Threading;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using static RalnoRa.Framework.Services;
using RalnoRa.GC.Core.Model;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.Utils;
using RalnoRa.GC.Printing;
using RalnoRa.GC.Reports;
using RalnoRa.License;
using RalnoRa.Resources;
using RalnoRa.Utils;
using RalnoRa.Utils.BackgroundProcess;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils.Printing;
using static RalnoRa.Utils.BackgroundProcess.BackgroundProcess;

namespace RalnoRa.GC.Core.ViewModel
{
	/// <summary>
	/// Serves at once as the grid's view model, as the filter data source (IFilterData), as the
	/// import definition used by the mapping dialog (ISwiftImport) and as a persisted configuration
	/// (IConfig).
	/// </summary>
	public class ExcelDocumentGenerationViewModel : ViewModelBase, IFilterData, ISwiftImport, IConfig
	{
		
		#region Private Fields

		/// <summary>
		/// Grid row under the cursor; EditSaleDocument opens its document.
		/// </summary>
		BulkDocumentGenerationSettingsHelper _selectedDocument;
		/// <summary>
		/// Helpers taken into the current process, save or print run, in the order their actions
		/// were queued. ProcessCompleted indexes it by action number, and the completion handlers
		/// make it the new ImportedDocumentsList.
		/// </summary>
		List<BulkDocumentGenerationSettingsHelper> checkedDocumentGenerationSettingsHelper;
		/// <summary>
		/// Lazy cache of supplier item codes per supplier key, shared by IsFromItemSupplier and
		/// GetItem. It is created on first use and never cleared, so later imports in the same view
		/// reuse the first lookup for each supplier.
		/// </summary>
		Dictionary<string, List<ItemSupplier>> _supplierItemsDictionary = null;
		/// <summary>
		/// Cache for GetEInvoicePrintingLayouts, loaded on first electronic-invoice upload.
		/// </summary>
		List<Layout> _layouts;
		/// <summary>
		/// Worker of the latest process or save run; CancelWorkerSaveExcelDocuments cancels it.
		/// </summary>
		private BackgroundActionsWorker _workerExcelDocuments;
		private TransportationDocumentManager tManager = new TransportationDocumentManager();
		/// <summary>
		/// Created only when the module is active; otherwise it stays null and the send after save
		/// is skipped through the null-conditional call.
		/// </summary>
		private readonly ZENSALIAManager _zensaLiaManager;

		/// <summary>
		/// The selection checkbox column is kept as a single instance so UpdateColumns can put it
		/// back at index 0. The column chooser and saved column settings both leave it out.
		/// </summary>
		private readonly Column _importDocumentCheckColumn = new Column("ImportDocument", "ImportDocument", false, null, 0, true, true)
		{
			Width = 25,
			VisibleIndex = 0
		};

		#endregion Private Fields

		#region Protected Methods

		protected override bool CanExecute(CommandParameter param)
		{
			// Every command is disabled while a background import, process or save runs.
			if (_isProcessing) return false;

			if (param != null)
			{
				if (param.Action == "process")
				{
					// Process, save and print each need their stage flag and at least one checked
					// row.
					return _canProcess && HasExcelDocumentChecked;
				}
				else if (param.Action == "save")
				{
					return _canSave && HasExcelDocumentChecked;
				}
				else if (param.Action == "print")
				{
					return _canPrint && HasExcelDocumentChecked;
				}
				else if (param.Action == "ManageFilters")
				{
					// A null list makes the comparison false, so filters cannot be managed before
					// an import.
					return _importedDocumentsList?.Count > 0;
				}
				else if (param.Action == "quickfilter" || param.Action == "ApplyFilter")
				{
					return CanApplyFilter(param);
				}
			}

			// Commands with no rule of their own, such as open and close, stay enabled.
			return true;
		}

		#endregion Protected Methods

		#region Public Properties

		public ObservableCollection<ItemTransactionDocument> Documents
		{
			get { return _documents; }
		}

		public BulkDocumentGenerationSettingsHelper SelectedDocument
		{
			get { return _selectedDocument; }
			set
			{
				_selectedDocument = value;

				RaisePropertyChanged("SelectedDocument");
			}
		}

		public DateTime DocDate
		{
			get { return _docDate; }
			set
			{
				_docDate = value;
				RaisePropertyChanged("DocDate");
			}
		}

		public DateTime ShipmentDate
		{
			get { return _shipmentDate; }
			set
			{
				_shipmentDate = value;
				RaisePropertyChanged("ShipmentDate");
			}
		}

		/// <summary>
		/// No change notification is raised; the value is read when settings are built during
		/// import and process.
		/// </summary>
		public bool IgnoreEntityDiscount
		{
			get
			{
				return _ignoreEntityDiscount;
			}
			set
			{
				_ignoreEntityDiscount = value;
			}
		}

		public ObservableCollection<Column> Columns
		{
			get
			{
				return _columns;
			}
		}

		public bool IsProcessing
		{
			get
			{
				return _isProcessing;
			}

			set
			{
				_isProcessing = value;
				RaisePropertyChanged("IsProcessing");
			}
		}

		public bool IsSaved
		{
			get
			{
				return _isSaved;
			}
			set
			{
				_isSaved = value;
				RaisePropertyChanged("IsSaved");
			}
		}

		public string GridFilter
		{
			get
			{
				return _gridFilter;
			}
			set
			{
				_gridFilter = value;
				RaisePropertyChanged("GridFilter");
			}
		}

		/// <summary>
		/// Propertt for selecting/unselecting all documents in the excel file
		/// </summary>
		public bool? GridHeaderIsChecked
		{
			get
			{
				return _gridHeaderIsChecked;
			}

			set
			{
				_gridHeaderIsChecked = value;
				RaisePropertyChanged("GridHeaderIsChecked");
			}
		}

		/// <summary>
		/// Set visibility for columns related with proccess (i.e. Document - PreviewDocument in RowCell)
		/// </summary>
		public bool ColumnProcessVisible
		{
			get
			{
				return _columnProcessVisible;
			}
			set
			{
				_columnProcessVisible = value;
				RaisePropertyChanged("ColumnProcessVisible");
			}
		}

		/// <summary>
		/// Indicates when the value of the Header checkbox and
		/// the grid checkboxes is changed by code. This will indicate when to recount
		/// the selected documents.
		/// </summary>
		public bool CheckBoxValueIsChangedByCode
		{
			get
			{
				return _checkBoxValueIsChangedByCode;
			}
			set
			{
				_checkBoxValueIsChangedByCode = value;
				// The notification name differs from the property name, so bindings to
				// CheckBoxValueIsChangedByCode itself are not told of changes.
				RaisePropertyChanged("GridHeaderIsChangedByCode");
			}
		}

		public bool IsReadOnlyColumn { get; set; }

		public bool AllowEditColumn
		{
			get
			{
				return _allowEditColumn;
			}
			set
			{
				_allowEditColumn = value;
				// IsReadOnlyColumn is kept as the inverse, and both notifications are raised so
				// each binding refreshes.
				IsReadOnlyColumn = !_allowEditColumn;
				RaisePropertyChanged("AllowEditColumn");
				RaisePropertyChanged("IsReadOnlyColumn");
			}
		}

		public bool HasExcelDocumentChecked
		{
			get
			{
				// The header checkbox is tri-state: true is all checked, null is some checked, and
				// false is none. Only false counts as nothing checked, so process, save and print
				// stay enabled while any row is checked.
				return _gridHeaderIsChecked != false;
			}
		}

		#endregion Public Properties

		#region Constructor

		public ExcelDocumentGenerationViewModel(EDocumentType documentType)
		{
			_documentType = documentType;

			// Loads the saved configuration into this instance before the lists and defaults below
			// are set up.
			new ConfigProvider().Fill(this);

			// Without this license module the view cannot be built; the constructor throws with a
			// translated message.
			if (!SolroMex.IsModuleActive(LicenseModules.XDStockSecureCloud))
			{
				throw new Exception(Language.Translate(38335));
			}

			// Uses its own clone of the current database; SaveItemTransactionDocument validates
			// and saves every document through this manager.
			_documentManager = new SalesDocumentManager(Db.CurrentDatabase.Clone(), _documentType);

			ViewId = "ExcelDocumentGenerationView";
			AllowMultipleInstances = false;

			FillColumns();

			DocumentSerieList = GlobalVars.GlobalListXConfigDocumentsSeries.Where(x => !x.Inactive).ToList();

			// Only active types of the view's document kind are offered, and the type with key
			// "NC" is always left out.
			DocumentTypeList = GlobalVars.GlobalListXConfigDocumentsTypes.Where(x => !x.Inactive && x.DocumentType == (int)_documentType && x.KeyId != "NC").ToList();

			// Keys are read in ImportExcelDoWork: 2 groups rows by the mapped GroupKeyId column, 1
			// gives each row a fresh GUID so every row becomes its own document, and 0 adds no
			// group key, so rows are grouped only by entity and addresses.
			GroupingTypeList = new Dictionary<int, string>
			{
				{ 0, Language.Translate(30007) },
				{ 1, Language.Translate(40736) },
				{ 2, Language.Translate(32094) }
			};

			if (_documentType == EDocumentType.Sale)
			{
				// For sales the terminal's default type is chosen; if it is not in the filtered
				// list the property stays null. Other kinds take the first listed type, if any.
				DocumentType = DocumentTypeList.FirstOrDefault(x => x.Id == IniFile.TerminalConfiguration.DefaultDocumentTypeId);
			}
			else
			{
				if (DocumentTypeList.Count > 0)
				{
					DocumentType = DocumentTypeList[0];
				}
			}

			DocumentSerie = GlobalVars.GlobalListXConfigDocumentsSeries.FirstOrDefault(x => x.Id == IniFile.TerminalConfiguration.DefaultSerieId);

			// Default grouping is 0, so rows of one entity and one address pair share a document.
			GroupingType = 0;

			if (ZENSALIAManager.IsActiveModule)
			{
				_zensaLiaManager = new ZENSALIAManager(Db.CurrentDatabase.Clone());
			}
		}

		/// <summary>
		/// Drops the view's handlers from the public delegate fields.
		/// </summary>
		~ExcelDocumentGenerationViewModel()
		{
			ProgressBar = null;
			PrintLayoutOptsRequest = null;
			GetVisibleRowsRequest = null;
		}

		#endregion Constructor

		#region Columns

		/// <summary>
		/// Builds the fixed grid columns, then appends every list-browsable Entity property as a
		/// hidden column.
		/// </summary>
		private void FillColumns()
		{
			_columns = new ObservableCollection<Column>
			{
				_importDocumentCheckColumn,
				new Column("Entity.KeyId", Language.Translate(31845), false, null, 0, true, true)
				{
					Width = 80,
					VisibleIndex = 5
				},
				new Column("Entity.Name", Language.Translate(31846), false, null, 0, true, true)
				{
					Width = 150,
					VisibleIndex = 6
				},
				new Column("PaymentMode", Language.Translate(31841), true, new CustomCellTemplateAttribute("cell_paymentModes", false, null), 0, false, true)
				{
					Width = 130,
					VisibleIndex = 13
				},
				new Column("Document", Language.Translate(34014), true, new CustomCellTemplateAttribute("cell_document_tag", true, null), 0, true, true){
					Width = 100,
					VisibleIndex = 17,
					IsMandatoryInGrid = true
				},
				new Column("Validate", Language.Translate(33461), false, null, 0, true, true){
					Width = 200,
					VisibleIndex = 18,
					IsMandatoryInGrid = true
				},
				new Column("Document.TotalAmount", Language.Translate(34015), true, new AmountCellTemplateAttribute(), 0, true, true){
					Width = 100,
					VisibleIndex = 19,
					IsMandatoryInGrid = true
				}
			};

			ObservableCollection<Column> entityColumns = typeof(Entity).GetColumns(BrowsableFlagTypes.List);
			int visibleIndex = _columns.Count;
			foreach (Column column in entityColumns)
			{
				// The prefix makes the column bind through the helper's Entity, and the caption is
				// prefixed to match.
				column.FieldName = "Entity." + column.FieldName;
				column.VisibleDefault = false;
				column.Visible = false;
				column.FieldCaption = Language.Translate(42084) + "." + column.FieldCaption;
				// Indexes continue after the fixed columns: with 7 fixed columns the first entity
				// column gets 7, the next 8, and so on.
				column.VisibleIndex = visibleIndex++;

				_columns.Add(column);
			}
		}
		public override Type ModelType
		{
			get { return typeof(ItemTransactionDocument); }
		}

		public override string Title
		{
			get
			{
				// Each document kind has its own title; any other kind falls back to a generic
				// one.
				switch (_documentType)
				{
					case EDocumentType.Sale:
						{
							return Language.Translate(40733);
						}
					case EDocumentType.Purchase:
						{
							return Language.Translate(40745);
						}
					case EDocumentType.GoodsDeliveryNote:
						{
							return Language.Translate(42085);
						}
					case EDocumentType.ReturnShipping:
						{
							return Language.Translate(42086);
						}
					case EDocumentType.Invoice:
						{
							return Language.Translate(42087);
						}
					case EDocumentType.SimpleInvoice:
						{
							return Language.Translate(42088);
						}
					default:
						return Language.Translate(42089);
				}
			}
		}

		public override PresenterBase BasePresenter
		{
			get
			{
				return null;
			}
		}

		public override object BaseModel
		{
			get
			{
				return null;
			}
		}

		public override MenuGroups Menu
		{
			get
			{
				// The menu is built on first request and reused afterwards.
				if (_menu == null) CreateMenu();
				return _menu;
			}
		}

		private void CreateMenu(){
			_menu = new MenuGroups();
			_menu.Caption = this.Title;
			var mgGeneral = new MenuGroup("General", Title);

			MenuGroup mgOperations = new MenuGroup("Operations", Language.Translate(34017));
			mgOperations.Items.Add(this.CreateMenuButton("open", Language.Translate(35), "open", "16x16/open.png", "32x32/open.png", OpenExcelFile));
			mgOperations.Items.Add(this.CreateMenuButton("process", Language.Translate(34019), "process", "16x16/invoice-ok.png", "32x32/invoice-ok.png", ProcessExcelFile));
			mgOperations.Items.Add(this.CreateMenuButton("save", Language.Translate(34020), "save", "16x16/invoice-ok.png", "32x32/invoice-save.png", SaveProcessedExcelDocument));

			MenuGroup mgPrint = new MenuGroup("Print", Language.Translate(34022));
			mgPrint.Items.Add(this.CreateMenuButton("print", Language.Translate(34023), "print", "16x16/print.png", "32x32/invoice-print.png", PrintProcessedDocumens));

			// Assigned before CreateFiltersMenuGroup, which clears and refills this group.
			filters = new MenuGroup("FilterGroup", Language.Translate(30336));
			CreateFiltersMenuGroup();

			var mgClose = new MenuGroup("Close", Language.Translate(31071));
			mgClose.Items.Add(this.CreateMenuButton("close", "", "close", "16x16/close_window.png", "32x32/close_window.png", CloseView));

			mgGeneral.Items.Add(mgOperations);
			mgGeneral.Items.Add(mgPrint);
			mgGeneral.Items.Add(filters);

			mgGeneral.LastItem = mgClose;
			_menu.Items.Add(mgGeneral);
		}
		private void CreateFiltersMenuGroup()
		{
			// Captions include the keyboard shortcut registered for the main window command.
			string quickFilterCaption = Language.Translate(31542) + Utils.Utils.GetCommandShortcutCaption(WindowTypes.MainWindow, "quickfilter");
			string clearFiltersCaption = Language.Translate(30351) + Utils.Utils.GetCommandShortcutCaption(WindowTypes.MainWindow, "CleanFilter");

			// Clean old items
			filters.Items.Clear();

			// Add new items
			filters.Items.Add(this.CreateMenuButton("quickfilter", quickFilterCaption, new CommandParameter("quickfilter"), Resources.ResourceManager.GetImage("16x16/zoom.png"), Resources.ResourceManager.GetImage("32x32/zoom.png"), OnQuickFilterRequest, CanApplyFilter));
			// The split button opens filter management; its single item saves the current grid
			// filter. Both go through ManageFilters, told apart by the action name.
			filters.Items.Add(CreateSplitMenuButton("ManageFilters", Language.Translate(30375), new CommandParameter("ManageFilters"), "16x16/filter.png", "32x32/filter.png", ManageFilters, new List<MenuButton>
			{
				CreateMenuButton("SaveActualFilter", Language.Translate(30349), "SaveActualFilter", "16x16/filter-add.png", "32x32/filter-add.png", ManageFilters)
			}));
			filters.Items.Add(CreateFiltersMenu("ApplyFilter", Language.Translate(30376)));
			filters.Items.Add(this.CreateMenuButton("CleanFilter", clearFiltersCaption, new CommandParameter("cleanFilter"), Resources.ResourceManager.GetImage("16x16/filter-delete2.png"), Resources.ResourceManager.GetImage("32x32/filter-delete2.png"), CleanFilter, CanApplyFilter));
		}

		private void CloseView(CommandParameter param)
		{
			// The view cannot be closed while a background run is active.
			if (_isProcessing) return;

			this.RaiseViewClosureRequest(false);
		}

		public override bool CanCloseRecord()
		{
			if (_isProcessing) return false;
			return true;
		}

		private void OpenExcelFile(CommandParameter param)
		{
			var args = new FileChooserEventArgs(FileChooserEventArgs.FileChooserAction.Open)
			{
				Filter = "Excel|*.xlsx;*.xlsm;*.xltx;*.xltm"
			};

			FileChooserDialogResult result = MainWindowViewModel.ShowFileChooserDialogWithResult(this, args);
			// Any dialog result other than OK cancels the open.
			if (result.DialogResult != RalnoRa.GC.Core.ViewModel.DialogResult.OK) return;

			string fileName = result.FileName;

			// A file that cannot be accessed, for instance because it is locked, is reported and
			// not read.
			if (!RalnoRa.Utils.Utils.CheckFileAccess(fileName))
			{
				MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(40737), Language.Translate(40738));
				return;
			}

			try
			{
				// After an earlier process run, the Document, Validate and amount columns are
				// hidden again and the filter columns rebuilt without them.
				if (_columnProcessVisible)
				{
					ColumnProcessVisible = false;
					FillFilterColumns();
				}

				var excelDs = new ExcelWrapper(fileName);

				// Read excel file into a DataTable
				DataTable tempDs = excelDs.GetDataSet().Tables[0];

				// Setup the Source properties with the excel file data
				this.Source = new SwiftImportDataSource();
				// The mapping dialog reads this source to offer the sheet's headers.
				this.Source.Parse(tempDs);

				var apply = new ExcelDocumentImportRequestEventArgs();
				ShowSwiftImportRequest?.Invoke(this, apply);

				// Both a true dialog result and HasValue are needed; otherwise nothing is imported
				// and no state changes.
				if (apply.DialogResult != true || !apply.HasValue)
				{
					// User closed the import dialog
					return;
				}

				Console.WriteLine(Config.Fields.ToJson());
				// The token returned here is cancelled and disposed in ImportExcelWorkerCompleted.
				cancelationToken = MessageDispatcher.ShowWaitingDialog(Language.Translate(40739), true);
				
				var backgroundProcess = new BackgroundProcess
				{
					Name = Title,
					Description = Title,
					AllowLog = true
				};
				backgroundProcess.DoWork += ImportExcelDoWork;
				backgroundProcess.RunWorkerCompleted += ImportExcelWorkerCompleted;

				// Registered with the process manager before it starts, so the run and its log can
				// be tracked.
				BackgroundProcessManager.Register(backgroundProcess);

				// Processing is disabled and the grid filter cleared until the new rows arrive.
				_canProcess = false;
				GridFilter = null;

				AllowEditColumn = false;
				IsProcessing = true;

				// Start AsyncProcess & pass tempDs DataTable as argument
				backgroundProcess.Start(new object[] { tempDs, Config.Fields, cancelationToken }, false);
			}
			catch (Exception ex)
			{
				// Errors while reading the file or preparing the run are shown as a warning and
				// leave the current list as it was.
				MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(41838), ex.Message);
				return;
			}
		}

		/// <summary>
		/// Async Process calls this method.
		/// </summary>
		private void ImportExcelDoWork(object sender, ProcessEventArgs e)
		{
			try
			{
				// Get DataTable tempDs data & List of ImportDataField as args
				DataTable tableData = (e.Argument as object[])?[0] as DataTable;

				// Without a table the result stays null, and the completion handler then returns
				// at once.
				if (tableData == null) return;

				var importFields = (e.Argument as object[])?[1] as List<ImportDataField>;

				// Maps each import field name to the sheet header chosen for it. A duplicate field
				// name makes ToDictionary throw, which ends in the catch with an empty result.
				Dictionary<string, string> mappedFields = importFields?.ToDictionary(x => x.FieldName, y => y.DataHeader);

				BackgroundProcess bcgP = sender as BackgroundProcess;

				Dictionary<string, BulkDocumentGenerationSettings> BGSettingsList = new();

				if (mappedFields == null)
				{
					Log.Write("MappedFields Dictionary was null on ImportExcelDoWork method!");
					return;
				}

				var itemDetailImportPresenter = new ItemDetailImportPresenter
				{
					Config = Config
				};

				// Each row becomes one item line; rows that fail the checks below are logged and
				// skipped, while others are kept with a logged warning.
				for (int i = 0; i < tableData.Rows.Count; i++)
				{
					DataRow dRow = tableData.Rows[i];

					ItemBE item = null;

					#region Check row data
					// Headers are looked up upper-cased. A row without an entity key or item key
					// is skipped, and the log shows its 1-based number in two digits, e.g. index 0
					// is logged as row "01".
					if (dRow.IsNullOrNotExists(mappedFields["EntityKeyId"].ToUpper()))
					{
						bcgP.AddLog(Language.Translate(42090, mappedFields["EntityKeyId"], (i + 1).ToString("00")));
						continue;
					}
					if (dRow.IsNullOrNotExists(mappedFields["KeyId"].ToUpper()))
					{
						bcgP.AddLog(Language.Translate(42091, mappedFields["KeyId"], (i + 1).ToString("00")));
						continue;
					}

					// An item key of "=" passes without a lookup. Any other key not in the global
					// item dictionary skips the row unless, for purchases, item auto-creation is
					// active or the supplier lists that code.
					if (dRow[mappedFields["KeyId"].ToUpper()].ToString() != "=" && !GlobalVars.GlobalDictionaryItems.ContainsKey(dRow[mappedFields["KeyId"].ToUpper()].ToString()))
					{
						if (_documentType == EDocumentType.Purchase)
						{
							if (!GlobalVars.GlobalXConfigBE.OtherConfigurations.ItemAutoCreationSettings.Active && !IsFromItemSupplier(dRow[mappedFields["KeyId"].ToUpper()].ToString(), dRow[mappedFields["EntityKeyId"].ToUpper()].ToString()))
							{
								bcgP.AddLog(Language.Translate(42092, (i + 1).ToString("00")));
								continue;
							}
						}
						else
						{
							bcgP.AddLog(Language.Translate(42092, (i + 1).ToString("00")));
							continue;
						}
					}

					decimal unitprice = 0;
					// A mapped unit price that is missing or not a decimal skips the whole row.
					if (!string.IsNullOrWhiteSpace(mappedFields["UnitPrice"]))
					{
						if (dRow.IsNullOrNotExists(mappedFields["UnitPrice"].ToUpper()) || !decimal.TryParse(dRow[mappedFields["UnitPrice"].ToUpper()].ToString(), out unitprice))
						{
							bcgP.AddLog(Language.Translate(42093, (i + 1).ToString("00")));
							continue;
						}
					}

					int addressId = 0;
					// A mapped address id or unload address id that is missing or not an integer
					// also skips the row; these messages carry no row number.
					if (!string.IsNullOrWhiteSpace(mappedFields["AddressId"]))
					{
						if (dRow.IsNullOrNotExists(mappedFields["AddressId"].ToUpper()) || !int.TryParse(dRow[mappedFields["AddressId"].ToUpper()].ToString(), out addressId))
						{
							bcgP.AddLog(Language.Translate(45602));
							continue;
						}
					}

					int unloadAddressId = 0;
					if (!string.IsNullOrWhiteSpace(mappedFields["UnloadAddressId"]))
					{
						if (dRow.IsNullOrNotExists(mappedFields["UnloadAddressId"].ToUpper()) || !int.TryParse(dRow[mappedFields["UnloadAddressId"].ToUpper()].ToString(), out unloadAddressId))
						{
							bcgP.AddLog(Language.Translate(45603));
							continue;
						}
					}

					// Quantity defaults to 1 and keeps it when the cell is missing. A cell that
					// does not parse is logged and the row is kept, but TryParse has already set
					// quantity to 0.
					decimal quantity = 1;
					if (!string.IsNullOrWhiteSpace(mappedFields["Quantity"]))
					{
						if (dRow.IsNullOrNotExists(mappedFields["Quantity"].ToUpper()) || !decimal.TryParse(dRow[mappedFields["Quantity"].ToUpper()].ToString(), out quantity))
						{
							bcgP.AddLog(Language.Translate(42094, (i + 1).ToString("00")));
						}
					}

					decimal discount1 = 0;
					if (!string.IsNullOrWhiteSpace(mappedFields["Discount1"]))
					{
						// Discount problems only add a log entry; the row is kept, and a failed
						// parse leaves the discount at 0.
						if (dRow.IsNullOrNotExists(mappedFields["Discount1"].ToUpper()) || !decimal.TryParse(dRow[mappedFields["Discount1"].ToUpper()].ToString(), out discount1))
						{
							bcgP.AddLog(Language.Translate(42095, (i + 1).ToString("00")));
						}
					}

					decimal discount2 = 0;
					if (!string.IsNullOrWhiteSpace(mappedFields["Discount2"]))
					{
						if (dRow.IsNullOrNotExists(mappedFields["Discount2"].ToUpper()) || !decimal.TryParse(dRow[mappedFields["Discount2"].ToUpper()].ToString(), out discount2))
						{
							bcgP.AddLog(Language.Translate(42096, (i + 1).ToString("00")));
						}
					}

					decimal discount3 = 0;
					if (!string.IsNullOrWhiteSpace(mappedFields["Discount3"]))
					{
						if (dRow.IsNullOrNotExists(mappedFields["Discount3"].ToUpper()) || !decimal.TryParse(dRow[mappedFields["Discount3"].ToUpper()].ToString(), out discount3))
						{
							bcgP.AddLog(Language.Translate(42097, (i + 1).ToString("00")));
						}
					}

					if (!string.IsNullOrWhiteSpace(mappedFields["Warehouse"]))
					{
						int warehousekeyskey = 0;
						// An empty warehouse cell is accepted; only a value that is present but
						// not an integer is logged.
						if (!dRow.IsNullOrNotExists(mappedFields["Warehouse"].ToUpper()) && !int.TryParse(dRow[mappedFields["Warehouse"].ToUpper()].ToString(), out warehousekeyskey))
						{
							bcgP.AddLog(Language.Translate(42098, (i + 1).ToString("00")));
						}
					}

					string extraReference = "";
					// A mapped but missing extra reference is logged and left empty; the row is
					// still imported.
					if (!string.IsNullOrWhiteSpace(mappedFields["ExtraDocReference"]))
					{
						if (dRow.IsNullOrNotExists(mappedFields["ExtraDocReference"].ToUpper()))
						{
							bcgP.AddLog(Language.Translate(42099, (i + 1).ToString("00")));
						}
						else
						{
							extraReference = dRow[mappedFields["ExtraDocReference"].ToUpper()].ToString();
						}
					}

					string groupKeyId = null;
					// Only grouping type 2 reads the group key column; a missing cell is logged
					// and the row then groups with the entity's ungrouped rows.
					if (GroupingType == 2 && !string.IsNullOrWhiteSpace(mappedFields["GroupKeyId"]))
					{
						if (dRow.IsNullOrNotExists(mappedFields["GroupKeyId"].ToUpper()))
						{
							bcgP.AddLog(Language.Translate(42100, (i + 1).ToString("00")));
						}
						else
						{
							groupKeyId = dRow[mappedFields["GroupKeyId"].ToUpper()].ToString();
						}
					}
					else if (GroupingType == 1)
					{
						groupKeyId = Guid.NewGuid().ToString();
					}
					#endregion Check row data

					string entityKeyId = dRow[mappedFields["EntityKeyId"].ToUpper()].ToString();
					// The document key joins the entity key, the optional group key and both
					// address ids. Example: entity "C001", group "A", address 3, no unload address
					// gives "C001_A.3.0"; with grouping 0 it is "C001.3.0".
					string docRef = $"{entityKeyId}{(string.IsNullOrWhiteSpace(groupKeyId) ? "" : $"_{groupKeyId}")}";
					docRef = $"{docRef}.{addressId.ToString()}.{unloadAddressId.ToString()}";

					// The first row for a key creates the document settings, so that row's extra
					// reference becomes the document's; later rows only add their own line.
					if (!BGSettingsList.ContainsKey(docRef))
					{
						// get & insert commercial documents
						BGSettingsList.Add(docRef, new BulkDocumentGenerationSettings
						{
							DocumentTypeId = DocumentType.Id,
							SerieId = DocumentSerie.Id,
							IgnoreEntityDiscount = IgnoreEntityDiscount,
							CreationDate = DateTime.Now,
							EntityKeyId = entityKeyId,
							ExtraReference = extraReference,
							AddressId = addressId,
							UnloadAddressId = unloadAddressId,
							ItemDetails = new List<ItemDetailImport>()
						});
					}
					if (!dRow[mappedFields["KeyId"].ToUpper()].ToString().Equals("="))//it's zeroed doc
					{
						// Resolves the item only to take its description when the sheet gives
						// none.
						item = GetItem(dRow[mappedFields["KeyId"].ToUpper()].ToString(), entityKeyId);
					}

					// Line fields are filled by the import presenter from the same mapping
					// configuration.
					var itemDetail = (ItemDetailImport)itemDetailImportPresenter.Parse(dRow, out _);
					itemDetail.ExtraReference = extraReference;
					if (string.IsNullOrWhiteSpace(itemDetail.Description))
					{
						itemDetail.Description = item?.Description;
					}
					// Net and retail prices both start from the unit price read from the sheet.
					itemDetail.NetPrice = itemDetail.UnitPrice;
					itemDetail.RetailPrice = itemDetail.UnitPrice;

					BGSettingsList[docRef].ItemDetails.Add(itemDetail);
				}

				// Keys are kept so the completion handler can take the helpers in dictionary
				// order.
				e.Result = BGSettingsList.ToDictionary(x => x.Key, y => new BulkDocumentGenerationSettingsHelper(y.Value));
			}
			catch (Exception ex)
			{
				RalnoRa.Utils.Log.Write(ex);
				// Any failure is logged; if no result was produced yet, an empty dictionary is
				// returned so the completion handler still runs its checks.
				if (e.Result == null) e.Result = new Dictionary<string, BulkDocumentGenerationSettingsHelper>();
			}
		}

		/// <summary>
		/// Async Process calls this method.
		/// </summary>
		private void ImportExcelWorkerCompleted(object sender, ProcessCompletedEventArgs e)
		{
			// Ends the token that belongs to the waiting dialog opened in OpenExcelFile.
			cancelationToken?.Cancel();
			cancelationToken?.Dispose();

			if (e.Result == null) return;

			
			BackgroundProcess bcgP = sender as BackgroundProcess;

			// The user reviews the import log; anything but OK discards the imported rows and
			// leaves the previous list in place.
			if (MessageDispatcher.ShowMessageList(Language.Translate(4115), "", bcgP.DetailLogList.ConvertAll(x => x.Message),
					null, MessageButton.OKCancel, ViewMessageImage.Information, true) != MessageResult.OK)
			{
				_isProcessing = false;
				return;
			}

			AllowEditColumn = true;
			// The new rows replace any earlier list and all start checked.
			ImportedDocumentsList = ((Dictionary<string, BulkDocumentGenerationSettingsHelper>)e.Result).Select(x => x.Value).ToList();
			ImportedDocumentsList.ForEach(x => x.ImportDocument = true);
			// Processing is enabled only when at least one document was built; an empty result
			// gives a warning.
			if (ImportedDocumentsList.Count > 0)
			{
				IsSaved = false;
				AllowEditColumn = true;
				_canProcess = true;
			}
			else
			{
				MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(39314), Language.Translate(45517));
			}

			GridHeaderIsChecked = true;
			// Save and print stay disabled until the new documents have been processed and then
			// saved.
			_canSave = false;
			_canPrint = false;

			IsProcessing = false;

			UpdateGridRequest?.Invoke(this, new EventArgs());
		}

		/// <summary>
		/// Tells whether the supplier lists the code as one of its item codes; it is always false
		/// for other document kinds. The supplier's list is loaded once and cached.
		/// </summary>
		private bool IsFromItemSupplier(string itemKeyId, string supplierKeyId)
		{
			bool exists = false;

			if (_documentType == EDocumentType.Purchase)
			{
				if (_supplierItemsDictionary == null) _supplierItemsDictionary = new Dictionary<string, List<ItemSupplier>>();

				if (!_supplierItemsDictionary.ContainsKey(supplierKeyId))
				{
					var itemSupplierModel = new ItemSupplierProvider();
					_supplierItemsDictionary.Add(supplierKeyId, itemSupplierModel.GetAllFromSupplier(supplierKeyId));
				}

				exists = _supplierItemsDictionary[supplierKeyId].Any(x => x.SupplierItemId == itemKeyId);
			}

			return exists;
		}

		/// <summary>
		/// Looks the key up upper-cased in the global item dictionary first. For purchases it then
		/// maps a supplier item code to the internal item id, and if that still finds nothing and
		/// auto-creation is active, returns a new default item. Other document kinds return null
		/// for unknown keys.
		/// </summary>
		private ItemBE GetItem(string itemKeyId, string supplierKeyId)
		{
			ItemBE item = null;

			string itemId = null;

			if (GlobalVars.GlobalDictionaryItems.ContainsKey(itemKeyId.ToUpper())) //If item is in GlobalVars.GlobalDictionaryItems
			{
				item = GlobalVars.GlobalDictionaryItems[itemKeyId.ToUpper()];
			}
			else if (_documentType == EDocumentType.Purchase)
			{
				if (_supplierItemsDictionary == null) _supplierItemsDictionary = new Dictionary<string, List<ItemSupplier>>();

				if (!_supplierItemsDictionary.ContainsKey(supplierKeyId))
				{
					var itemSupplierPrv = new ItemSupplierProvider();
					_supplierItemsDictionary.Add(supplierKeyId, itemSupplierPrv.GetAllFromSupplier(supplierKeyId));
				}

				if (_supplierItemsDictionary[supplierKeyId].Any(x => x.SupplierItemId == itemKeyId))
				{
					itemId = _supplierItemsDictionary[supplierKeyId].FirstOrDefault(x => x.SupplierItemId == itemKeyId)?.ItemId;

					if (itemId != null && GlobalVars.GlobalDictionaryItems.ContainsKey(itemId))
					{
						item = GlobalVars.GlobalDictionaryItems[itemId.ToUpper()];
					}
				}

				if (item == null && GlobalVars.GlobalXConfigBE.OtherConfigurations.ItemAutoCreationSettings.Active)
				{
					item = _documentManager.NewDefaultItem();
				}

			}
			return item;
		}

		private void ProcessExcelFile(CommandParameter param)
		{
			if (_isProcessing) return;

			// Rejects a document date after the shipment date and, except for purchases, a
			// shipment date already past. Example: shipment defaults to construction time plus 30
			// minutes, so a sale processed 40 minutes after the view opened fails until the date
			// is changed.
			if (_docDate.CompareTo(_shipmentDate) > 0 || (_documentType != EDocumentType.Purchase

					&& _shipmentDate.CompareTo(DateTime.Now) < 0)
			
				) 
			{
				MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(37797), Language.Translate(37816));
				return;
			}
			// A document date other than today needs the user's confirmation.
			if (_docDate.Date != DateTime.Now.Date)
			{
				MessageResult result = MessageDispatcher.Show(Language.Translate(37302), Language.Translate(32672), MessageButton.YesNo);

				if (result == MessageResult.No) return;
			}

			var configProvider = new ConfigProvider();
			// Persists the chosen type, series and discount flag through Serialize.
			configProvider.Save(this);

			_workerExcelDocuments = new BackgroundActionsWorker();

			_workerAction = "process";

			string msgDoing = Language.Translate(42101);

			checkedDocumentGenerationSettingsHelper = new List<BulkDocumentGenerationSettingsHelper>();

			// Unchecked rows are skipped; each checked row gets the screen's dates, type, series
			// and discount flag copied into its settings before it is queued.
			foreach (BulkDocumentGenerationSettingsHelper helper in _importedDocumentsList)
			{
				// If document is not checked it not compute
				if (!helper.ImportDocument) continue;

				try
				{
					helper.Settings.ShipmentDate = _shipmentDate;
					helper.Settings.CreationDate = _docDate;
					helper.Settings.TaxPointDate = _docDate;
					helper.Settings.DocumentTypeId = this.DocumentType.Id;
					helper.Settings.SerieId = this.DocumentSerie.Id;
					helper.Settings.IgnoreEntityDiscount = _ignoreEntityDiscount;

					_workerExcelDocuments.AddAction(GenerateSaleDocument, helper, string.Format(msgDoing, helper.Entity.Name));

					checkedDocumentGenerationSettingsHelper.Add(helper);
				}
				catch (Exception e)
				{
					Log.Write(e);
				}
			}

			if (_workerExcelDocuments.ActionCount > 0)
			{
				// Handlers are attached only when there is work; the progress bar receives the
				// worker itself first.
				_workerExcelDocuments.WorkCompleted += AllProcessCompleted;
				_workerExcelDocuments.BackgroundActionStarted += ProcessStarted;
				_workerExcelDocuments.BackgroundActionCompleted += ProcessCompleted;

				ProgressBar.Invoke(_workerExcelDocuments, null);

				IsProcessing = true;
				IsSaved = false;
				// Save is enabled as soon as processing starts; the cancel path also relies on it.
				_canProcess = true;
				_canSave = true;
				_canPrint = false;

				_workerExcelDocuments.RunWithCancellationSupport();
			}
			else
			{
				// With no checked rows nothing runs and a warning is shown.
				MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(34024), Language.Translate(45830, new string[] { Language.Translate(34019) }));
			}
		}

		/// <summary>
		/// Runs once per queued helper on the worker.
		/// </summary>
		private void GenerateSaleDocument(BulkDocumentGenerationSettingsHelper helper)
		{
			try
			{
				// Each document is built by a fresh manager on its own database clone.
				var prov = new SalesDocumentManager(Db.CurrentDatabase.Clone(), _documentType);

				FunctionResponse response = prov.GenerateBulkDocument(helper.Settings);

				// A failed generation or validation is recorded on the helper as an error with its
				// message rather than thrown to the worker.
				if (!response.Success)
				{
					throw new Exception(response.GetErrorMessage());
				}

				if (!((DocumentManager)prov).Validate())
				{
					throw new Exception(Language.Translate(45742));
				}

				// The Tag shows the type key and series with "?????" for the number, which is only
				// known after saving.
				helper.Validate = Language.Translate(38437);
				helper.Document = prov.CurrentDocument;
				helper.Document.Tag = $"{helper.Document.TypeEntity.KeyId} {helper.Document.Series}/?????";
			}
			catch (Exception ex)
			{
				helper.Status = BulkDocumentGenerationSettingsStatus.ErrorComputingDocument;
				helper.Validate = ex.Message;
			}
		}

		private void ProcessStarted(object sender, BackgroundActionStartedArgs e)
		{
			ProgressBar.Invoke("ActionStarted", e);
		}

		private void ProcessCompleted(object sender, BackgroundActionCompletedArgs e)
		{
			// Assumes the action index is 1-based and follows the queue order of
			// checkedDocumentGenerationSettingsHelper. The processed row is unchecked.
			_importedDocumentsList.Find(x => x == checkedDocumentGenerationSettingsHelper[e.CurrentActionIndex - 1]).ImportDocument = false;
			ProgressBar.Invoke("ActionCompleted", e);
		}

		private void AllProcessCompleted(object sender, EventArgs e)
		{
			// Only rows taken into the run remain; the header is set false and then true, so both
			// changes are raised even if it was already true.
			GridHeaderIsChecked = false;
			ImportedDocumentsList = checkedDocumentGenerationSettingsHelper;

			ProgressBar.Invoke("WorkCompleted", null);

			IsProcessing = false;
			// From now on the Document, Validate and amount columns are shown and can be filtered.
			ColumnProcessVisible = true;
			GridHeaderIsChecked = true;

			AllowEditColumn = true;

			bool exists = false;
			List<string> list = new List<string>();
			// Walks backwards so RemoveAt does not shift rows not yet visited. Rows with no
			// message never ran, as after a cancel, and are dropped; rows with a message that are
			// not valid are collected.
			for (int i = ImportedDocumentsList.Count - 1; i >= 0; i--)
			{
				if (string.IsNullOrEmpty(ImportedDocumentsList[i].Validate))
				{
					ImportedDocumentsList.RemoveAt(i);
				}
				else if (!ImportedDocumentsList[i].IsValid)
				{
					exists = true;
					list.Add(Language.Translate(42102, ImportedDocumentsList[i].Entity.Name));
				}
			}

			if (exists)
			{
				Log.Write("\n" + Language.Translate(42103) + "\n" + string.Join("\n", list.ToArray()));
				// When some documents failed, the list is logged and the user may filter the grid
				// to them.
				if (MessageDispatcher.Show(Language.Translate(42104), Language.Translate(41881),
					MessageButton.YesNo, MessageImage.Question, MessageResult.Yes) == MessageResult.Yes)
                {
                    SetFilterNoValideToGridRequest?.Invoke(this, new EventArgs());
                }
			}
			// Rebuilds the columns and filter columns now that process columns are visible.
			UpdateColumns(_columns.ToList());
			UpdateGridRequest?.Invoke(this, new EventArgs());
		}

		private void SaveProcessedExcelDocument(CommandParameter obj)
		{
			if (_isProcessing) return;

			// Saving needs a prior process run, which sets _canSave.
			if (!_canSave)
			{
				MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(34024), Language.Translate(34025, new string[] { Language.Translate(34020), Language.Translate(34019) }));

				return;
			}

			if (_importedDocumentsList.Count > 0)
			{
				checkedDocumentGenerationSettingsHelper = new List<BulkDocumentGenerationSettingsHelper>();

				_workerExcelDocuments = new BackgroundActionsWorker();

				_workerAction = "save";

				// Only checked rows are taken; their order is kept in
				// checkedDocumentGenerationSettingsHelper.
				foreach (BulkDocumentGenerationSettingsHelper el in _importedDocumentsList)
				{
					// Here we only save documents fulfilled
					if (el.ImportDocument)
					{
						// A row without a generated document keeps its message and is not saved.
						if (el.Document == null)
						{
							checkedDocumentGenerationSettingsHelper.Add(el);
							continue;
						}

						// Cleared so that a row whose save never runs, as after a cancel, is
						// dropped by AllSaveCompleted's empty-message check.
						el.Validate = "";
						checkedDocumentGenerationSettingsHelper.Add(el);

						_workerExcelDocuments.AddAction(SaveItemTransactionDocument, el, Language.Translate(42105) + el.Document.EntityName);
					}
				}

				if (_workerExcelDocuments.ActionCount > 0)
				{
					// Close the sales document view, if open
					CloseSalesView();

					_workerExcelDocuments.WorkCompleted += AllSaveCompleted;
					_workerExcelDocuments.BackgroundActionStarted += SaveStarted;
					_workerExcelDocuments.BackgroundActionCompleted += SaveCompleted;
					ProgressBar.Invoke(_workerExcelDocuments, null);

					IsProcessing = true;
					IsSaved = true;
					// After saving, processing and saving are disabled and only printing is
					// enabled.
					_canProcess = false;
					_canSave = false;
					_canPrint = true;

					_workerExcelDocuments.RunWithCancellationSupport();
				}
				else
				{
					// With nothing to save a warning names the save command.
					MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(34024), Language.Translate(45830, new string[] { Language.Translate(34020) }));
				}
			}
		}

		/// <summary>
		/// Runs once per queued helper; every save goes through the shared _documentManager, whose
		/// CurrentDocument is replaced for each one.
		/// </summary>
		private void SaveItemTransactionDocument(BulkDocumentGenerationSettingsHelper Helper)
		{
			try
			{
				ItemTransactionDocument e = Helper.Document;

				_documentManager.CurrentDocument = e;

				// Stock is validated unless the advanced flag turns it off.
				bool validateStock = !FlagSettingsManager.HasFlag(AdvancedFlags.NotValidateStockWhenSaving);
				if (!_documentManager.Validate(false, true, validateStock, false, false, false, false, true, true))
				{
					// A document that fails validation is kept as a clone with an error status and
					// message, and is not saved.
					Helper.Document = _documentManager.CurrentDocument.Clone(false, false, true);
					Helper.Status = BulkDocumentGenerationSettingsStatus.ErrorComputingDocument;
					Helper.Validate = Language.Translate(42106);
					return;
				}

				if (_documentManager.Save(true, true))
				{
					// The saved document's identifier replaces the "?????" placeholder in Tag.
					_documentManager.CurrentDocument.Tag = _documentManager.CurrentDocument.DocumentIdentifier;
					try
					{
						// A failure to obtain the transport code is stored in ATDocCodeId as its
						// message and does not fail the save.
						tManager.ObtainWebserviceATCodeID(_documentManager.CurrentDocument, true);
					}
					catch (Exception atEx)
					{
						_documentManager.CurrentDocument.ATDocCodeId = atEx.Message;
					}

					_documentManager.CurrentDocument.IsNew = false;
					// The helper keeps a clone, so the next save cannot change this row's document
					// through the shared manager.
					Helper.Document = _documentManager.CurrentDocument.Clone(false, false, true);
					Helper.Status = BulkDocumentGenerationSettingsStatus.DocumentProcessed;
					Helper.Validate = Language.Translate(33452);

					string bunkerQrCode = string.Empty;
					string smsQrCode = string.Empty;

					try
					{
						// Repository upload and electronic invoice upload run after the save;
						// their errors are only logged and the document stays marked as processed.
						if (GlobalVars.GlobalFTPRepositoryConfig.Active)
						{
							var manager = new FTPDocumentManager();

							manager.UploadDocumentSync(_documentManager.CurrentDocument, new BunkerDocumentPrinter());
						}

						if (EInvoicingUtils.ProcessAsElectronicInvoice(_documentManager.CurrentDocument))
						{
							var helper = new EInvoicingUtils();
							// The electronic invoice is uploaded only when a print layout is found
							// for the document type; the copies count is then updated.
							if (helper.FindAndLoadPrintLayout(GetEInvoicePrintingLayouts(), _documentManager.CurrentDocument.TypeEntity, out Layout layout))
							{
								helper.UploadElectronicInvoice(_documentManager.CurrentDocument, layout);
								_documentManager.UpdateNumberCopies(_documentManager.CurrentDocument);
							}
						}
					}
					catch (Exception exception)
					{
						Log.Write("BUNKER and SMS ERROR!");
						Log.Write(exception);
						Log.Write($"Document: {_documentManager.CurrentDocument.DocumentKeyId} {_documentManager.CurrentDocument.Series}/{_documentManager.CurrentDocument.Number}");
						Log.Write($"LLink: {smsQrCode}");
						Log.Write($"SLink: {bunkerQrCode}");
					}

					// Sent only when the module manager was created in the constructor.
					_zensaLiaManager?.SendDocument(_documentManager.CurrentDocument, false);
				}
				else
				{
					Helper.Document = _documentManager.CurrentDocument.Clone(false, false, true);
					Helper.Status = BulkDocumentGenerationSettingsStatus.ErrorComputingDocument;
					Helper.Validate = Language.Translate(42107);
				}
			}
			catch (Exception ex)
			{
				// Any exception marks the row as failed with the exception message, keeping a
				// clone of the manager's current document.
				Helper.Document = _documentManager.CurrentDocument.Clone(false, false, true);
				Helper.Status = BulkDocumentGenerationSettingsStatus.ErrorComputingDocument;
				Helper.Validate = ex.Message;
			}
		}

		/// <summary>
		/// Layouts for sales documents are loaded once per view and reused for every save.
		/// </summary>
		private List<Layout> GetEInvoicePrintingLayouts()
		{
			if (_layouts == null)
			{
				var layoutButtler = new LayoutProvider();
				_layouts = layoutButtler.GetLayoutsForPath(Utils.Extensions.GetLayoutPath(typeof(SalesDocument)), false, true, true, true, true);
			}

			return _layouts;
		}

		/// <summary>
		/// Cancels the running worker, then calls the matching completion handler directly with
		/// null arguments. After a cancelled process the processed rows can still be saved; after a
		/// cancelled save only printing is enabled.
		/// </summary>
		public void CancelWorkerSaveExcelDocuments()
		{
			if (_workerExcelDocuments != null)
			{
				_workerExcelDocuments.CancelWorker();

				if (!string.IsNullOrEmpty(_workerAction) && _workerAction == "process")
				{
					//We're killing the process so we show only docs waiting for save
					IsProcessing = true;
					IsSaved = false;

					_canSave = true;
					_canPrint = false;

					// This handler sets IsProcessing back to false.
					AllProcessCompleted(null, null);
				}
				else if (!string.IsNullOrEmpty(_workerAction) && _workerAction == "save")
				{
					//We're killing the process so we show only docs waiting for print
					IsProcessing = true;
					IsSaved = true;

					AllSaveCompleted(null, null);
				}
			}
		}

		private void SaveStarted(object sender, BackgroundActionStartedArgs e)
		{
			ProgressBar.Invoke("ActionStarted", e);
		}

		private void SaveCompleted(object sender, BackgroundActionCompletedArgs e)
		{
			ProgressBar.Invoke("ActionCompleted", e);
		}

		private void AllSaveCompleted(object sender, EventArgs e)
		{
			// Mirrors AllProcessCompleted for saves; failed rows are listed with the entity key
			// and the error message.
			GridHeaderIsChecked = false;
			ImportedDocumentsList = checkedDocumentGenerationSettingsHelper;

			ProgressBar.Invoke("WorkCompleted", null);

			IsProcessing = false;
			GridHeaderIsChecked = true;
			AllowEditColumn = true;

			bool exists = false;
			List<string> list = new List<string>();
			// Backwards walk: rows with an empty message were not saved in this run and are
			// dropped.
			for (int i = ImportedDocumentsList.Count - 1; i >= 0; i--)
			{
				if (string.IsNullOrEmpty(ImportedDocumentsList[i].Validate))
				{
					ImportedDocumentsList.RemoveAt(i);
				}
				else if (!ImportedDocumentsList[i].IsValid)
				{
					exists = true;
					list.Add(Language.Translate(42109, ImportedDocumentsList[i].Entity.KeyId, ImportedDocumentsList[i].Validate));
				}
			}

			if (exists)
			{
				Log.Write("\n" + Language.Translate(42108) + "\n" + string.Join("\n", list.ToArray()));
				if (MessageDispatcher.Show(Language.Translate(42110), Language.Translate(41881),
					MessageButton.YesNo, MessageImage.Question, MessageResult.Yes) == MessageResult.Yes)
				{
					SetFilterNoValideToGridRequest?.Invoke(this, new EventArgs());
				}
			}
		}

		private void PrintProcessedDocumens(CommandParameter param)
		{
			if (_isProcessing) return;

			// Printing needs saved documents.
			if (!_isSaved)
			{
				MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(34024), Language.Translate(34025, new string[] { Language.Translate(34023), Language.Translate(34020) }));

				return;
			}

			if (_importedDocumentsList != null && _importedDocumentsList.Count > 0)
			{
				checkedDocumentGenerationSettingsHelper = new List<BulkDocumentGenerationSettingsHelper>();

				HashSet<int> hsTypes = new HashSet<int>();

				List<PrintLayoutOpt> lplo_toprint = new List<PrintLayoutOpt>();
				List<PrintLayoutOpt> lplo_toxscreen = new List<PrintLayoutOpt>();
				PrintLayoutOpt plo;
				List<DocPrintConfig> listDPC = null;
				var layoutPresenter = new LayoutPresenter();

				foreach (BulkDocumentGenerationSettingsHelper el in _importedDocumentsList)
				{
					Layout layout = null;
					Layout htmllayout = null;
					// Only checked rows with a document are printed.
					if (!el.ImportDocument || el.Document == null) continue;

					checkedDocumentGenerationSettingsHelper.Add(el);
					// Layout options are worked out once per document type; later documents of the
					// same type reuse them.
					if (!hsTypes.Contains(el.Document.Type))
					{
						hsTypes.Add(el.Document.Type);
						// get all the layouts for this type of document
						listDPC = IniFile.TerminalConfiguration.ListDocPrintConfig.ListPrintConfig.FindAll(delegate (DocPrintConfig x)
						{
							return x.DocId == el.Document.TypeEntity.Id;
						});
						// With no print configuration on the terminal, the type's report layout is
						// used when its GUID is valid and non-empty, else the generic sales
						// layout; that option is always shown on screen.
						if (listDPC.Count == 0)
						{
							// use default layout
							if (Guid.TryParse(el.Document.TypeEntity.ReportLayout, out Guid layId) && layId != Guid.Empty)
							{
								layout = layoutPresenter.GetLayout(layId);
							}
							else
							{
								layout = layoutPresenter.GetLayout(typeof(SalesDocument));
							}
							if (Guid.TryParse(el.Document.TypeEntity.HtmlLayout, out Guid htmlLayId) && htmlLayId != Guid.Empty)
							{
								htmllayout = layoutPresenter.GetLayout(htmlLayId);
							}
							plo = new PrintLayoutOpt(1, layout, null, true, el.Document.TypeEntity.SendEmail, el.Document.TypeEntity.KeepPDF, htmllayout)
							{
								JobHeader = el.Document.TypeEntity.Description,
								JobData = el.Document.TypeEntity,
								Instances = el.Document.TypeEntity.Instances
							};
							lplo_toxscreen.Add(plo);
						}
						else
						{
							// we have some layouts
							foreach (DocPrintConfig dpc in listDPC)
							{
								// Layouts that ask for confirmation are dropped when the user
								// answers No.
								bool proceed = true;
								if (dpc.AsksConfirmation)
								{
									proceed = MessageDispatcher.Show(
										string.Format(_print_message_layout, dpc.LayoutName),
										_print_message_caption,
										MessageButton.YesNo,
										MessageImage.Question,
										MessageResult.Yes
									) == MessageResult.Yes;
								}
								if (proceed)
								{
									// Shown layouts go to the screen list; the others are printed
									// directly without being shown.
									if (dpc.ShowScreen)
									{
										lplo_toxscreen.Add(new PrintLayoutOpt(dpc, layoutPresenter.GetLayout(dpc.LayoutId), layoutPresenter.GetLayout(dpc.LayoutHTMLId))
										{
											JobHeader = el.Document.TypeEntity.Description,
											JobData = el.Document.TypeEntity
										});
									}
									else
									{
										lplo_toprint.Add(new PrintLayoutOpt(dpc, layoutPresenter.GetLayout(dpc.LayoutId), layoutPresenter.GetLayout(dpc.LayoutHTMLId))
										{
											JobData = el.Document.TypeEntity
										});
									}
								}
							}
						}
					}
				}

				// listDPC is set once any document type was handled.
				if (listDPC != null && checkedDocumentGenerationSettingsHelper.Count > 0)
				{
					PrintLayoutOptsRequestEventArgs ea = null;
					if (lplo_toxscreen.Count > 0)
					{
						// The user edits the on-screen options; the direct ones are appended
						// afterwards.
						ea = OnPrintLayoutOptsRequest(lplo_toxscreen);
					}
					if (ea != null)
					{ // shown layouts
						ea.PrintLayoutOpts.AddRange(lplo_toprint); // the not shown ones
					}
					else
					{
						// When nothing is shown, the direct options are used as handled.
						ea = new PrintLayoutOptsRequestEventArgs(string.Empty)
						{
							PrintLayoutOpts = lplo_toprint,
							Handled = true
						};
					}
					if (ea.Handled)
					{
						string exportPath = string.Empty;

						// A folder is asked for only if some option exports to PDF; cancelling
						// leaves the export path empty.
						PrintLayoutOpt pl = ea.PrintLayoutOpts.FirstOrDefault(x => x.PrintToPdf.Equals(true));
						// Check if there is any layout to export to pdf
						if (pl != null)
						{
							var args = new FolderBrowserEventArgs
							{
								ShowNewFolderButton = true,
								Description = Language.Translate(34029)
							};

							// Show Dialog Box to choose export paths
							FolderBrowserDialogResult result = MainWindowViewModel.ShowFolderBrowserDialog(this, args);

							if (result.DialogResult == RalnoRa.GC.Core.ViewModel.DialogResult.OK)
							{
								if (!string.IsNullOrEmpty(result.SelectedPath))
								{
									exportPath = result.SelectedPath;
								}
							}
						}

						string msgDoing = Language.Translate(42111);

						var worker = new BackgroundActionsWorker(true);

						// Each document gets only the options whose job data type id equals its
						// document type.
						foreach (BulkDocumentGenerationSettingsHelper helper in checkedDocumentGenerationSettingsHelper)
						{
							PrintObject po = new PrintObject
							{
								Doc = helper.Document,
								Opts = ea.PrintLayoutOpts.Where(x => (x.JobData as XConfigDocumentsTypesBE).Id == helper.Document.Type).ToList(),
								ExportPath = exportPath
							};

							worker.AddAction(PrintDocument, po, string.Format(msgDoing, helper.Document.DocumentIdentifier, helper.Entity.Name));
						}

						if (worker.ActionCount > 0)
						{
							worker.WorkCompleted += AllPrintCompleted;
							worker.BackgroundActionStarted += PrintStarted;
							worker.BackgroundActionCompleted += PrintCompleted;

							ProgressBar.Invoke(worker, null);

							worker.Run();
						}
					}
				}
				else
				{
					MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(34024), Language.Translate(45830, new string[] { Language.Translate(34023) }));
				}
			}
		}

		/// <summary>
		/// Runs once per document on the print worker.
		/// </summary>
		private void PrintDocument(PrintObject po)
		{
			foreach (PrintLayoutOpt plo in po.Opts)
			{
				PrintingSetting settings = plo.ToSettings(false, true, true);

				Layout layout = plo.Layout;
				// Layouts without content have it loaded before printing.
				if (layout.Content == null)
				{
					LayoutProvider layoutProv = new LayoutProvider();
					layoutProv.FillContent(ref layout);
				}

				if (plo.PrintToPrinter)
				{
					settings.PrintMode = PrintingMode.Silent;
					try
					{
						PrintEngine.Print(po.Doc, plo.Layout, settings);
					}
					catch (Exception ex)
					{
						MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(30393), ex.Message);
					}
				}

				if (plo.SendToMail || plo.PrintToPdf)
				{
					// Addresses come from the document account's contact email, Email1 and Email2,
					// each split on ';' with empty parts removed; "a;;b" gives two entries.
					Entity entity = GlobalVars.GlobalListEntity.FirstOrDefault(x => x.KeyId == po.Doc.Account.KeyId);

					List<string> emails = new List<string>();
					if (entity != null)
					{
						if (!string.IsNullOrEmpty(entity.ContactEmail))
						{
							emails.AddRange(entity.ContactEmail.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
						}
						if (!string.IsNullOrEmpty(entity.Email1))
						{
							emails.AddRange(entity.Email1.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
						}
						if (!string.IsNullOrEmpty(entity.Email2))
						{
							emails.AddRange(entity.Email2.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
						}
					}

					if (plo.SendToMail)
					{
						// Mail jobs are logged to a separate file with the layout and addresses.
						Log.WriteToFile(po.Doc.DocumentIdentifier + " - Layout=" + settings.LayoutName + " emails=" + string.Join(";", emails), Constant.PathLog + "ExcelDocumentGenerationMailing.log");
					}

					po.Doc.EmailOrExportDocument(plo, this, po.ExportPath, emails, null, true, false, false, null);
				}
			}
		}

		private void PrintStarted(object sender, BackgroundActionStartedArgs e)
		{
			ProgressBar.Invoke("ActionStarted", e);
		}

		private void PrintCompleted(object sender, BackgroundActionCompletedArgs e)
		{
			ProgressBar.Invoke("ActionCompleted", e);
		}

		private void AllPrintCompleted(object sender, EventArgs e)
		{
			ProgressBar.Invoke("WorkCompleted", null);
		}

		/// <summary>
		/// Bundles one document with its layout options and export folder for PrintDocument.
		/// </summary>
		private class PrintObject
		{
			public Document Doc { get; set; }
			public List<PrintLayoutOpt> Opts { get; set; }
			public string ExportPath { get; set; }
		}

		private PrintLayoutOptsRequestEventArgs OnPrintLayoutOptsRequest(List<PrintLayoutOpt> lstPrintLayoutOpt)
		{
			// The dialog shows job headers but hides and disables its add and close buttons; the
			// returned args carry the user's choices and Handled.
			var args = new PrintLayoutOptsRequestEventArgs(Utils.Extensions.GetLayoutPath(typeof(SalesDocument)))
			{
				PrintLayoutOpts = lstPrintLayoutOpt,
				Controls = new PrintLayoutControls
				{
					ShowJobHeader = true,
					EnableAddButton = false,
					EnableCloseItemButton = false,
					HideAddButton = true,
					HideCloseItemButton = true
				}
			};

			PrintLayoutOptsRequest?.Invoke(this, args);

			return args;
		}


		/// <summary>
		/// Sets the sales view to null if closed (after last documents saved)
		/// </summary>
		private void SalesViewClosed(object sender, ViewClosureRequestEventArgs e)
		{
			// Removes the link to the editor and forgets it, then refreshes the grid so the edited
			// row shows its changes.
			if (_salesViewModel != null)
			{
				ClearLinks();

				_salesViewModel = null;

				//To refresh grid line where document was opened
				RaisePropertyChanged("ImportedDocumentsList");

				UpdateGridRequest?.Invoke(this, new EventArgs());
			}
		}
		private void CloseSalesView()
		{
			_salesViewModel?.RaiseViewClosureRequest(false);
		}
		private SplitMenuButton CreateFiltersMenu(string key, string caption)
		{
			SplitMenuButton mb = new SplitMenuButton(key, caption);
			mb.CommandID = key;
			mb.SmallIcon = Resources.ResourceManager.GetImage("16x16/filter-ok.png");
			mb.Icon = Resources.ResourceManager.GetImage("32x32/filter-ok.png");

			// Registers the split button's command; clicking the button itself only warns when
			// there are no saved filters.
			CommandBroker.RegisterViewCommand(this.ViewId, new DelegateCommand<CommandParameter>(key, FilterDummy, (cp) => { return CanApplyFilter(cp); }));


			int i = 0;
			foreach (Filter filter in _filters)
			{
				// Each saved filter becomes a button whose action is the filter string;
				// FilterSelected applies it.
				mb.Items.Add(this.CreateMenuButton("Filter" + i, filter.Description, filter.FilterString, "16x16/filter-execute.png", "32x32/filter-execute.png", FilterSelected));
				i++;
			}

			_applyFilterMenu = mb;

			return mb;
		}
		private void OnQuickFilterRequest(CommandParameter param)
		{
			if (_isProcessing) return;
			if (QuickFilterRequest != null)
			{
				var args = new EventArgsWithHandle();
				QuickFilterRequest(this, args);
				// When the view applied a quick filter, the header is checked again.
				if (args.Handle)
				{
					GridHeaderIsChecked = true;
				}
			}
		}
		private void FilterDummy(CommandParameter param)
		{
			if (_filters.Count == 0)
			{
				MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33120), Language.Translate(33121));
			}
		}
		private bool CanApplyFilter(CommandParameter arg)
		{
			// Filtering needs imported rows and at least one saved filter.
			return _importedDocumentsList != null && _importedDocumentsList.Count > 0 && _filters.Count > 0;
		}
		private void FilterSelected(CommandParameter param)
		{
			if (param != null)
			{
				GridFilter = param.Action;
			}
		}
		private void CleanFilter(CommandParameter param)
		{
			if (_isProcessing) return;
			GridFilter = null;
		}
		private void ManageFilters(CommandParameter param)
		{
			if (_isProcessing) return;
			EventArgs args = new EventArgs();

			// Guardar filtro
			if (param.Action == "SaveActualFilter")
			{
				if (SaveActualFilterRequest != null)
				{
					// An empty grid filter cannot be saved.
					if (string.IsNullOrEmpty(_gridFilter))
					{
						MessageDispatcher.Show(Language.Translate(30350), Language.Translate(33285), MessageButton.OK, MessageImage.Warning);
						return;
					}

					SaveActualFilterRequest(this, args);
				}
			}
			else // Gestionar filtros
			{
				if (ManageFiltersRequest != null)
				{
					var a = new EventArgsWithHandle();
					ManageFiltersRequest(this, a);
					if (a.Handle)
					{
						this.GridHeaderIsChecked = true;
					}
				}
			}
		}
		private void ShowFieldsConfiguration(CommandParameter obj)
		{
			List<Column> tempColumns = _columns.ToList();
			// The checkbox column is left out of the chooser so it cannot be hidden.
			Column removeCol = tempColumns.FirstOrDefault(x => x.FieldName == "ImportDocument");

			if (removeCol != null) tempColumns.Remove(removeCol);

			ColumnChooserViewRequest?.Invoke(this, new ColumnChooserViewModelArgs
			{
				ViewModel = new ColumnChooserViewModel
				{
					Columns = tempColumns
				}
			});
		}
		public void EditSaleDocument()
		{
			// Before saving, the document opens in an editable sales view linked to the selected
			// row; after saving it opens through ViewHelper.
			if (_selectedDocument != null && !IsSaved)
			{
				// One editor is created and reused for later selections until it is closed.
				if (_salesViewModel == null)
				{
					_salesViewModel = new SalesDocumentViewModel(_documentType, true, "ExcelImportDocumentEdit");

					LinkTo(_salesViewModel, "SelectedDocument.Document", "CurrentDocument", false);

					_salesViewModel.ViewClosureRequest += SalesViewClosed;
				}

				_salesViewModel.CurrentDocument = _selectedDocument.Document;

				var viewFactory = ViewFactoryService.GetService(typeof(SalesDocumentViewModel));
				// An existing view is brought forward; otherwise it is created and shown.
				if (viewFactory.ViewManager.ViewExists(_salesViewModel.ViewId))
				{
					viewFactory.ViewManager.ShowView(_salesViewModel.ViewId, null);
				}
				else
				{
					viewFactory.CreateOrAppendView(_salesViewModel).Show();
				}
			}
			else if (_selectedDocument != null && IsSaved)
			{
				var helper = new ViewHelper();
				helper.ShowView<ItemTransactionDocument>(_selectedDocument.Document, null);
			}
		}
		public void UpdateColumns(List<Column> columns)
		{
			// Changes the caller's list: any checkbox column in it is removed and the shared one
			// is put back at index 0.
			columns.RemoveAll(x => x.FieldName == "ImportDocument");

			_columns = new ObservableCollection<Column>(columns);
			_columns.Insert(0, _importDocumentCheckColumn);
			RaisePropertyChanged("Columns");

			UpdateColumnsRequest?.Invoke(this, new EventArgs());

			FillFilterColumns();
		}
		public void SaveColumnsSettings(List<ColumnSetting> columnSettings)
		{
			// The checkbox column is not persisted; settings are saved per module under the view
			// id.
			columnSettings.RemoveAll(x => x.FieldName == "ImportDocument");
			ConfigHelper.Save(this.ViewId + "ColumnSettings", columnSettings, SecondaryIdMode.XmlPerModule);
		}

		public void OnRefreshData()
		{
			RaiseRefreshData();
		}

		#endregion Columns

		#region Filters

		public ObservableCollection<Filter> Filters
		{
			get
			{
				return _filters;
			}
			set
			{
				// Rebuilds the apply-filter menu and tells the main window; the menu must already
				// be built, since the filters group comes from CreateMenu.
				_filters = value;
				RaisePropertyChanged("Filters");
				UpdateFilterMenu();
				MainWindowViewModel.OnMenuChanged(this, filters.Key, filters, this.ViewId);
			}
		}
		private void LoadFilters()
		{
			_filters = GetAllFilters();
		}
		private ObservableCollection<Filter> GetAllFilters()
		{
			// Filters are stored per model type, here ItemTransactionDocument.
			if (_filterAndViewsPresenter == null)
			{
				_filterAndViewsPresenter = new FilterAndViewSettingsPresenter();
			}

			List<FilterAndViewSettings> allFilters = _filterAndViewsPresenter.GetAll(this.ModelType.Name, AssetsType.Filter);
			ObservableCollection<Filter> aux = new ObservableCollection<Filter>();
			foreach (FilterAndViewSettings f in allFilters)
			{
				Filter filter = new Filter();
				filter.FilterID = f.Guid;
				filter.PermissionType = f.PermissionType;
				filter.FilterString = f.FilterAndViewData;
				filter.Description = f.Description;
				filter.UserCreation = f.UserId;
				aux.Add(filter);
			}
			return aux;
		}
		/// <summary>
		/// Builds the columns offered in the filter editor from the current grid columns.
		/// </summary>
		private void FillFilterColumns()
		{
			_columnsToFilter = new ObservableCollection<Column>(_columns);
			// Walks backwards while removing hidden columns, the checkbox column and, until
			// processing has run, the Document, amount and Validate columns.
			for (int i = _columnsToFilter.Count -1; i >= 0; i--)
			{
				//We dont show ImportDocument, Document nor Validate columns as a filter entry
				if (!_columnsToFilter[i].Visible || _columnsToFilter[i].FieldName == "ImportDocument" || !_columnProcessVisible && _columnsToFilter[i].FieldName == "Document" || !_columnProcessVisible && _columnsToFilter[i].FieldName == "Document.TotalAmount" || !_columnProcessVisible && _columnsToFilter[i].FieldName == "Validate")
				{
					_columnsToFilter.RemoveAt(i);
				}
			}
		}
		private void UpdateFilterMenu()
		{
			if (_applyFilterMenu != null)
			{
				_applyFilterMenu.Items.Clear();
				int i = 0;
				foreach (Filter filter in _filters)
				{
					// Same items as CreateFiltersMenu, without icons.
					_applyFilterMenu.Items.Add(this.CreateMenuButton("Filter" + i, filter.Description, filter.FilterString, "", "", FilterSelected));
					i++;
				}
			}
		}
		public string AppliedFilter
		{
			get { return _appliedFilter; }
			set
			{
				_appliedFilter = value;
				// An id with no matching filter leaves the grid filter unchanged; null clears it.
				if (_appliedFilter != null)
				{
					Filter f = _filters.SingleOrDefault(x => x.FilterID.Equals(_appliedFilter));
					if (f != null)
					{
						GridFilter = f.FilterString;
					}
				}
				else
				{
					GridFilter = null;
				}
			}
		}
		public ObservableCollection<Column> GetColumnsToFilter()
		{
			return _columnsToFilter;
		}
		public Type GetColumnsModelType()
		{
			return this.ModelType;
		}

		public string SaveId { get => null; }

		#endregion Filters

		#region Private Fields

		private CancellationTokenSource cancelationToken;

		/// <summary>
		/// Either "process" or "save", set when a run starts; CancelWorkerSaveExcelDocuments
		/// chooses its completion handler by it.
		/// </summary>
		private string _workerAction = "";

		MenuGroups _menu;
		MenuGroup filters;
		private ObservableCollection<Column> _columns;
		private List<BulkDocumentGenerationSettingsHelper> _importedDocumentsList;
		private ObservableCollection<ItemTransactionDocument> _documents = new ObservableCollection<ItemTransactionDocument>();
		private SalesDocumentViewModel _salesViewModel;
		private ObservableCollection<Filter> _filters = new ObservableCollection<Filter>();
		private DateTime _docDate = DateTime.Now;
		/// <summary>
		/// Shipment defaults to 30 minutes after the view was created.
		/// </summary>
		private DateTime _shipmentDate = DateTime.Now + new TimeSpan(0, 30, 0);

		private bool _ignoreEntityDiscount = true;

		/// <summary>
		/// Starts false, so process, save and print are disabled until an import checks the rows.
		/// </summary>
		private bool? _gridHeaderIsChecked = false;
		private bool _checkBoxValueIsChangedByCode = false;
		private bool _allowEditColumn = false;

		private EDocumentType _documentType;
		private bool _canSave;
		private bool _canPrint;
		private bool _isProcessing;
		private bool _isSaved;
		private bool _canProcess;
		private SalesDocumentManager _documentManager;
		private FilterAndViewSettingsPresenter _filterAndViewsPresenter;
		private ObservableCollection<Column> _columnsToFilter;
		private SplitMenuButton _applyFilterMenu;
		private string _gridFilter;
		private string _appliedFilter;
		private bool _columnProcessVisible;

		private string _print_message_caption = Language.Translate(30389);
		private string _print_message_layout = Language.Translate(38133);

		#endregion Private Fields

		#region Public Events

		public event EventHandler<ExcelDocumentImportRequestEventArgs> ShowSwiftImportRequest;
		public EventHandler<EventArgs> UpdateColumnsRequest;
		public EventHandler<EventArgs> UpdateGridRequest;
		public EventHandler<ColumnChooserViewModelArgs> ColumnChooserViewRequest;
		public EventHandler<EventArgsWithHandle> QuickFilterRequest;
		public EventHandler<EventArgs> SaveActualFilterRequest;
		public EventHandler<EventArgsWithHandle> ManageFiltersRequest;
		public EventHandler ProgressBar;
		public EventHandler<PrintLayoutOptsRequestEventArgs> PrintLayoutOptsRequest;
		public EventHandler<GetVisibleRows> GetVisibleRowsRequest;
		public EventHandler<EventArgs> SetFilterNoValideToGridRequest;

		#endregion Public Events

		/// <summary>
		/// The view sets Handle when it applied a filter.
		/// </summary>
		public class EventArgsWithHandle : EventArgs
		{
			public bool Handle { get; set; }
		}

		/// <summary>
		/// The view fills the rows it currently shows.
		/// </summary>
		public class GetVisibleRows : EventArgs
		{
			public List<BulkDocumentGenerationSettingsHelper> VisibleImportedDocumentsList { get; set; }
		}

		/// <summary>
		/// OpenExcelFile imports only when DialogResult is true and HasValue is set.
		/// </summary>
		public class ExcelDocumentImportRequestEventArgs : EventArgs
		{
			public bool? DialogResult { get; set; }
			public bool HasValue { get; set; }
		}

		public List<BulkDocumentGenerationSettingsHelper> ImportedDocumentsList
		{
			get { return _importedDocumentsList; }
			set
			{
				_importedDocumentsList = value;
				RaisePropertyChanged("ImportedDocumentsList");
			}
		}

		/// <summary>
		/// Asks the view for its visible rows; with no handler attached it returns null.
		/// </summary>
		public List<BulkDocumentGenerationSettingsHelper> VisibleImportedDocumentsList
		{
			get
			{
				var args = new GetVisibleRows();
				if (GetVisibleRowsRequest != null)
					GetVisibleRowsRequest(this, args); 

				return args.VisibleImportedDocumentsList; 
			}
		}

		public XConfigDocumentsTypesBE DocumentType { get; set; }
		public XConfigDocumentsSeriesBE DocumentSerie { get; set; }
		public int GroupingType { get; set; }
		public List<XConfigDocumentsTypesBE> DocumentTypeList { get; private set; }
		public List<XConfigDocumentsSeriesBE> DocumentSerieList { get; private set; }
		public Dictionary<int, string> GroupingTypeList { get; private set; }

        public PresenterBase Presenter { get; }

        public SwiftImportConfig Config { get; set; }
        public SwiftImportDataSource Source { get; set; }

        /// <summary>
        /// The import dialog maps sheet headers to the fields of DocumentExcelImportItem.
        /// </summary>
        Type ISwiftImport.ModelType
        {
            get
            {
                return typeof(DocumentExcelImportItem);
            }
        }
        /// <summary>
        /// Accepts every item; row checks happen in ImportExcelDoWork.
        /// </summary>
        public FunctionResponse Validate(object entity)
        {
            DocumentExcelImportItem item = (DocumentExcelImportItem)entity;

            return new FunctionResponse() { Success = true };
        }
        private List<ImportDataField> _importDataFieldList = null;
        public List<ImportDataField> GetFields()
        {
            // Field definitions are built once and cached.
            if (_importDataFieldList == null)
            {
                _importDataFieldList = new List<ImportDataField>(RalnoRa.Utils.Extensions.GetSwiftImportFields(typeof(DocumentExcelImportItem), true, true));
            }
            return _importDataFieldList;
        }
        public ObservableCollection<Column> GetColumns()
        {
            return SwiftImportApplyViewModel.GetColumns<DocumentExcelImportItem>(Config.Fields);
        }
        /// <summary>
        /// Returns an empty item marked new for the import dialog; the rows are parsed in
        /// ImportExcelDoWork.
        /// </summary>
        public object Parse(DataRow tableRow, out bool isNew)
        {
            isNew = true;
            return new DocumentExcelImportItem();
        }
        public string Serialize()
        {

            // Only the document type id, series id and discount flag are stored.
            return Newtonsoft.Json.JsonConvert.SerializeObject(new BulkDocumentGenerationSettings
            {
                DocumentTypeId = DocumentType.Id,
                SerieId = DocumentSerie.Id,
                IgnoreEntityDiscount = IgnoreEntityDiscount

            });
        }

        public bool Deserialize(string objectString)
        {
            try
            {
                BulkDocumentGenerationSettings settings = Newtonsoft.Json.JsonConvert.DeserializeObject<BulkDocumentGenerationSettings>(objectString);
                // Ids no longer present leave DocumentType or DocumentSerie null; malformed text
                // returns false.
                DocumentType = GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(x => x.Id == settings.DocumentTypeId);
                DocumentSerie = GlobalVars.GlobalListXConfigDocumentsSeries.FirstOrDefault(x => x.Id == settings.SerieId);
                IgnoreEntityDiscount = settings.IgnoreEntityDiscount;
                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool ShowMessages { get { return true; } }

        public string Id
        {
            get
            {
                return "ExcelDocumentGeneration";
            }
        }

        public string SecondaryId
        {
            get
            {
                // Saved settings are kept apart per document kind, e.g. "Sale" and "Purchase".
                return _documentType.ToString();
            }
        }
    }
}
