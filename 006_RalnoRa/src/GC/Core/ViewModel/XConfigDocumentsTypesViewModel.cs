/*
 * Drives the editor for a single document type configuration. It keeps a working copy of one
 * XConfigDocumentsTypesBE and exposes its fields as bindable properties. Whenever the chosen
 * document type or nature changes, it rebuilds the dependent choices: layouts, natures, stock flow
 * lists and entity types. Records arrive through KeyId, DocType, navigation, SearchDocument,
 * UpdateModel or duplication, and most of these end in the DocType setter. That setter deep-copies
 * the record, resolves the stored layout GUIDs, selects the type and nature, and hands the copy to
 * the base class. Save and delete check the user's action permissions, collect blocking messages
 * from CanSave or CanDelete, and then call the presenter, while the IDataErrorInfo members repeat
 * part of those rules for field-level display.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Utils;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.Utils;
using RalnoRa.Utils.Printing;
using System.ComponentModel.Composition;
using Newtonsoft.Json;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
	/// <summary>
	/// The base EntityViewModel reads Model, Presenter, ModelType and the Navigate overrides below,
	/// and IDataErrorInfo is served by Error and the string indexer at the end of the class.
	/// </summary>
	public class XConfigDocumentsTypesViewModel : EntityViewModel<XConfigDocumentsTypesBE>, IDataErrorInfo
	{
		#region Attributes

		/// <summary>
		/// Raised only by ShowDocumentFieldsConfiguration; a handler is expected to fill
		/// VisibleFields and set Handled, and only then are the fields saved through the presenter.
		/// </summary>
		public event EventHandler<RequestDocumentFieldsEventArgs> RequestDocumentFields;

		/// <summary>
		/// A public delegate field rather than an event, invoked after a successful save or delete
		/// when the user preference ShowDocumentsByNature is on.
		/// </summary>
		public EventHandler RefreshDocumentsRequest;

		/// <summary>
		/// Starts as an empty instance, so getters that dereference it without a null check work
		/// before any record is loaded.
		/// </summary>
		private XConfigDocumentsTypesBE _docType = new XConfigDocumentsTypesBE();
		/// <summary>
		/// Baseline clone taken in the DocType setter and cleared by NewEntity; CanDelete and
		/// CanSave read its InvoiceType so a record stored as "CAS" stays blocked even after the
		/// working copy is changed.
		/// </summary>
		private XConfigDocumentsTypesBE _docTypeOriginal;

		private XConfigDocumentsTypesPresenter _presenter = new XConfigDocumentsTypesPresenter();
		/// <summary>
		/// True while the working copy has not been persisted. It selects the ".new" or ".edit"
		/// permission, skips the update confirmation, forces the first nature when a type is
		/// chosen, and enables every navigation command.
		/// </summary>
		private bool _isnew;

		/// <summary>
		/// Starts as the shared global list; the DocType setter finds the record's type here by its
		/// numeric id.
		/// </summary>
		private List<DocumentType> _documentTypes = GlobalVars.GlobalListDocumentTypes2;

		/// <summary>
		/// Rebuilt from scratch on every read of ReplacementDocumentTypes.
		/// </summary>
		private List<XConfigDocumentsTypesBE> _replacementDocumentTypes;

		private DocumentType _selectedDocType;
		private List<DocumentNature> _documentNatures;
		private DocumentNature _selectedDocNature;

		/// <summary>
		/// SelectedDocType fills _layouts with ListAndLabel layouts and _htmlLayouts with Html
		/// ones; SelectedDocNature replaces _layouts for the CC, DCP and RE natures.
		/// </summary>
		private LayoutProvider _layoutProvider = new LayoutProvider();
		private List<Layout> _layouts;
		private List<Layout> _htmlLayouts;
		/// <summary>
		/// Guid.Empty stands for the default entries below, whose Guid is Empty, and is what the
		/// DocType setter stores for an empty or "Default" layout value.
		/// </summary>
		private Guid _selectedLayoutGuid;
		private Guid _selectedHtmlLayoutGuid;

		/// <summary>
		/// Prepended to each layout list so that Guid.Empty always has an entry to bind to.
		/// </summary>
		private Layout _defaultLayout;
		private Layout _defaultHtmlLayout;

		/// <summary>
		/// Each lookup below maps the integer code stored on the record to a translated caption for
		/// a combo box.
		/// </summary>
		private Dictionary<int, string> _printingSystem;
		private Dictionary<int, string> _printingType;
		private Dictionary<int, string> _stockFlowType;
		private Dictionary<int, string> _stockFlowTypeForAll; // Usado pelo método "StockFlowType"
		/// <summary>
		/// Offered for Stock document types instead of the general list; it has no code 0 and adds
		/// codes 3 to 5.
		/// </summary>
		private Dictionary<int, string> _stockFlowTypeForStockType;
		private Dictionary<int, string> _stockFlowBehaviour;
		private bool _stockBehaviourIsEnable = false;
		private Dictionary<int, string> _checkingAccountType;
		private Dictionary<int, string> _cashierFlowType;

		private bool _checkingAccountFlowIsVisible = true;

		private bool _cashierFlowIsVisible = true;

		private bool _priceWithTaxIncludedIsVisible = true;

		private int _voucherExpirationDays = 0;
		private int _voucherDeductibleAfter = 0;

		/// <summary>
		/// Created lazily by ShowExtraFieldsConfig and reused for the lifetime of this view model.
		/// </summary>
		private SalesDocumentExtraFieldsData _headerSalesExtraFields;
		private SalesDocumentExtraFieldsData _headerPurchasesExtraFields;
		private SalesDocumentExtraFieldsData _headerStocksExtraFields;
		private ManualCheckingAccountViewModel _manualCCExtraFields;
		private SalesDocumentDetailExtraFieldsData _detailExtraFields;

		/// <summary>
		/// Position of the current record in the presenter's list; navigation and CanExecute
		/// compare it with LastDocTypeIndex.
		/// </summary>
		private int _currentIndex;

		private bool _manageStock = true;
		private bool _canChangeMoveSetting = true;
		/// <summary>
		/// Holds the result of _presenter.HasDocuments for stored records and true for new or
		/// duplicated ones; CanDelete refuses deletion while it is false.
		/// </summary>
		private bool _whithoutDocuments = true;

		/// <summary>
		/// Built once on first read of EntityListExtraMenu.
		/// </summary>
		private MenuGroups _entityListExtraMenu;

		/// <summary>
		/// General entity type list with id 1 removed; _entityTypesDataCC keeps ids 0 and 1 plus an
		/// extra entry with id -1, and EntityTypesData chooses between them by nature.
		/// </summary>
		private List<EntityTypes> _entityTypesData;
		private List<EntityTypes> _entityTypesDataCC;
		private EntityTypesPresenter _typesPresenter;
		/// <summary>
		/// Set by DuplicateItem and cleared after a successful save or by NewEntity; while set, the
		/// KeyId setter only assigns the key to the copy instead of loading a record.
		/// </summary>
		private bool _isDuplicate = false;
		private bool _includedInBunker = false;
		#endregion
		/// <summary>
		/// Order matters here: the lookup dictionaries must exist before StockFlowType is bound,
		/// and the entity type lists are copied before one of them is pruned.
		/// </summary>
		public XConfigDocumentsTypesViewModel()
		{
			_defaultLayout = new Layout()
			{
				Name = Language.Translate(35618),
				Guid = Guid.Empty
			};

			_defaultHtmlLayout = new Layout()
			{
				Name = Language.Translate(43613),
				Guid = Guid.Empty
			};

			LoadPrintingSystem();
			LoadStockFlowType();
			// The general list is the starting choice; SelectedDocType swaps in the stock-specific
			// list when a Stock type is chosen.
			StockFlowType = _stockFlowTypeForAll;
			LoadStockFlowBehaviour();
			LoadPrintingTypes();
			LoadCheckingAccountType();
			LoadCashierFlowType();

			SupportsNavigation = true;

			// View id is derived from the model type name, so it reads
			// "XConfigDocumentsTypesBE.EntityView".
			this.ViewId = this.ModelType.Name + ".EntityView";

			// Reuses an existing "Configurations" group if the base menu already has one;
			// otherwise a new group is created and attached under the first top-level item once
			// the button is in it.
			var menu = this.Menu.FindGroup("Configurations");
			bool isNew = false;
			if (menu == null)
			{
				menu = new MenuGroup("Configurations", Language.Translate(35565));
				isNew = true;
			}
			// The button's enablement comes from the "configDocFields" case in CanExecute.
			menu.Items.Add(this.CreateMenuButton("configDocFields", Language.Translate(35566), new CommandParameter("configDocFields"), "16x16/table-design.png", "32x32/table-design.png", ShowDocumentFieldsConfiguration));

			if (isNew)
			{
				this.Menu.Items[0].Items.Add(menu);
			}

			(this.Menu.Items[0].Items[0] as MenuGroup).Items.Add(this.CreateMenuButton("duplicateItem", Language.Translate(39432), "duplicate", "16x16/clip_copy.png", "32x32/clip_copy.png", DuplicateItem));

			this._typesPresenter = new EntityTypesPresenter();
			this._entityTypesData = this._typesPresenter.GetEntityList(false);
			// The copy is taken before RemoveAll below, so the CC list still holds id 1 while the
			// general list loses it.
			this._entityTypesDataCC = new List<EntityTypes>(this._entityTypesData.Where(x => x.Id == 0 | x.Id == 1));
			// Synthetic entry with id -1 that exists only in the CC list.
			this._entityTypesDataCC.Add(new EntityTypes
			{
				Id = -1,
				Description = Language.Translate(44208)
			});
			// Removes id 1 from the general list only; the CC list built above is a separate List
			// instance.
			this._entityTypesData.RemoveAll(x => x.Id == 1);
		}

		~XConfigDocumentsTypesViewModel()
		{
			this.RequestDocumentFields = null;
			this.RefreshDocumentsRequest = null;
		}

		#region Properties

		public override string ColumnGenerator => "columnGeneratorStyleWithWidth";

		/// <summary>
		/// Releases base resources and drops both notification handlers so subscribers are no
		/// longer referenced.
		/// </summary>
		public void Dispose()
		{
			base.Dispose();
			this.RequestDocumentFields = null;
			this.RefreshDocumentsRequest = null;
		}

		/// <summary>
		/// Reading returns "0" when no record is held. Writing loads the record with that key or
		/// starts a new one, except in duplicate mode, where it only sets or rejects the key of the
		/// copy.
		/// </summary>
		public string KeyId
		{
			get
			{
				if (_docType != null)
				{
					return _docType.KeyId;
				}

				return "0";
			}
			set
			{
				// Presenter lookup by key; null means no stored record uses this key.
				XConfigDocumentsTypesBE docType = _presenter.GetDocumentType(value);

				// Duplicate mode with a free key keeps every copied setting and just takes the new
				// key.
				if (docType == null && _isDuplicate)
				{
					_docType.KeyId = value;
					base.RaisePropertyChanged(nameof(KeyId));
					return;
				}

				// Duplicate mode with a key already in use clears the key and warns, so the copy
				// cannot be saved under an existing key.
				if (docType != null && _isDuplicate)
				{
					_docType.KeyId = string.Empty;
					MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(39314), Language.Translate(39431));
					base.RaisePropertyChanged(nameof(KeyId));
					return;
				}

				// Unknown key outside duplicate mode starts a fresh record. It gets one printed
				// copy, is valued, and its three limits are set to 9999999.
				if (docType == null)
				{
					docType = new XConfigDocumentsTypesBE();
					docType.KeyId = value;
					docType.Instances = 1;
					docType.IsValued = true;
					docType.LimitValue = 9999999;
					docType.NifLimit = 9999999;
					docType.FullInfoLimit = 9999999;
					WhithoutDocuments = true;
					// Clearing nature and type here means the later DocType assignment, which
					// skips type lookup for records without an Id, does not carry over the
					// previous record's selection.
					this.SelectedDocNature = null;
					this.SelectedDocType = null;

					// Defaults the report layout to the first entry of whatever layout list the
					// last chosen type produced.
					if (_layouts.Count > 0)
					{
						docType.ReportLayout = _layouts.ElementAt(0).Guid.ToString();
					}
					_isnew = true;
				}
				else
				{
					_isnew = false;
				}
				// The DocType setter deep-copies docType, so later edits go to the copy rather
				// than this local instance.
				DocType = docType;
				IsBeingEdited = false;
				if (Permission.Any)
				{
					CheckModelEdition(docType.KeyId);
				}
				RaiseProperties();
			}
		}

		public List<Layout> Layouts
		{
			get
			{
				return _layouts;
			}
			set
			{
				_layouts = value;
				RaisePropertyChanged(nameof(Layouts));
			}
		}

		/// <summary>
		/// Reads the repository configuration on every get and reports whether this record's Id is
		/// in IncludedDocumentTypeIdList; the setter adds or removes the Id, saves the
		/// configuration and publishes it to GlobalVars.
		/// </summary>
		public bool IncludedInBunker
		{
			get
			{
				ConfigProvider configProvider = new ConfigProvider();
				FTPRepositoryConfig config = new FTPRepositoryConfig();
				configProvider.Get(config);
				this._includedInBunker = config.IncludedDocumentTypeIdList.Contains(this._docType.Id);

				return this._includedInBunker;
			}
			set
			{
				ConfigProvider configProvider = new ConfigProvider();
				FTPRepositoryConfig config = new FTPRepositoryConfig();
				configProvider.Get(config);
				// The membership checks keep the Id from being added twice or removed when absent,
				// yet the configuration is saved on every set.
				if (config.IncludedDocumentTypeIdList.Contains(this._docType.Id))
				{
					if (!value)
					{
						config.IncludedDocumentTypeIdList.Remove(this._docType.Id);
					}
				}
				else
				{
					if (value)
					{
						config.IncludedDocumentTypeIdList.Add(this._docType.Id);
					}
				}
				this._includedInBunker = value;
				configProvider.Save(config);
				GlobalVars.GlobalFTPRepositoryConfig = config;
				RaisePropertyChanged(nameof(IncludedInBunker));
			}
		}

		public bool GDPR2ModuleActive
		{
			get
			{
				return RalnoRa.Utils.SolroMex.IsModuleActive(License.LicenseModules.ComputacaoTrust);
			}
		}

		public List<Layout> HtmlLayouts
		{
			get
			{
				return _htmlLayouts;
			}
			set
			{
				_htmlLayouts = value;
				RaisePropertyChanged(nameof(HtmlLayouts));
			}
		}

		/// <summary>
		/// The entity type combo shows only for the DI, NR and CC natures.
		/// </summary>
		public bool ShowEntityTypeCombo
		{
			get
			{
				return (this.SelectedDocNature != null && (this.SelectedDocNature.KeyId == "DI" || this.SelectedDocNature.KeyId == "NR" || this.SelectedDocNature.KeyId == "CC"));
			}
		}

		/// <summary>
		/// Evaluated in order, and any nature is required first. FR or FT qualifies under the IsPT
		/// flag or country codes 244 or 34. Country code 258 alone qualifies whatever the nature.
		/// CC also qualifies for document type 2 with default entity type 0 under code 244. For
		/// example, nature RE with code 258 returns true.
		/// </summary>
		public bool ShowIsAdvancementOption
		{
			get
			{
				if (this.SelectedDocNature != null)
				{
					if ((this.SelectedDocNature.KeyId == "FR" || this.SelectedDocNature.KeyId == "FT") &&
						(SolroMex.IsPT || SolroMex.ClientCountryCode == 244 || SolroMex.ClientCountryCode == 34))
					{
						return true;
					}
					else if (SolroMex.ClientCountryCode == 258)
					{
						return true;
					}
					else if (this.SelectedDocNature.KeyId == "CC" && this._docType.DocumentType == 2 && this._docType.DefaultEntityType == 0 && SolroMex.ClientCountryCode == 244)
					{
						return true;
					}
				}

				return false;
			}
		}

		public bool ShowInDocNatureDI
		{
			get
			{
				if (SelectedDocNature != null && SelectedDocNature.KeyId == "DI")
				{
					return true;
				}

				return false;
			}
		}

		/// <summary>
		/// Resolution order: the cached GUID if it is still in the list, then the layout whose GUID
		/// string equals ReportLayout, then the first layout. An empty or null list yields
		/// Guid.Empty. The getter writes the chosen GUID back into the cache.
		/// </summary>
		public Guid SelectedLayoutGuid
		{
			get
			{
				if (_layouts != null && _layouts.Count > 0)
				{
					if (this._selectedLayoutGuid != null)
					{
						int index = -1;

						foreach (Layout layout in _layouts)
						{
							if (layout.Guid == this._selectedLayoutGuid)
							{
								index = _layouts.IndexOf(layout);
								break;
							}
						}

						if (index >= 0)
						{
							return _layouts[index].Guid;
						}
					}

					// ReportLayout is compared with the first layout's Name before searching; a
					// match skips straight to the first-layout fallback.
					if (_docType.ReportLayout != null && _docType.ReportLayout != _layouts[0].Name)
					{
						int index = -1;

						foreach (Layout layout in _layouts)
						{
							Guid id = layout.Guid;
							if (id.ToString() == _docType.ReportLayout)
							{
								index = _layouts.IndexOf(layout);
								break;
							}
						}

						// Example: the cache holds a GUID missing from this list, and ReportLayout
						// is the string of the third layout's GUID; that GUID is returned and
						// cached.
						if (index >= 0)
						{
							Guid id = _layouts[index].Guid;
							_selectedLayoutGuid = id;
							return id;
						}
					}

					Guid id2 = _layouts[0].Guid;
					_selectedLayoutGuid = id2;
					return id2;
				}
				else
				{
					return _selectedLayoutGuid = Guid.Empty;
				}
			}
			// Writes the GUID as text to ReportLayout; SaveEntity writes the cached value there
			// again just before saving.
			set
			{
				_docType.ReportLayout = value.ToString();
				_selectedLayoutGuid = value;
				RaisePropertyChanged(nameof(SelectedLayoutGuid));
			}
		}

		/// <summary>
		/// Unlike SelectedLayoutGuid, no lookup in the list is done; the stored value is returned
		/// as is.
		/// </summary>
		public Guid SelectedHtmlLayoutGuid
		{
			get
			{
				return _selectedHtmlLayoutGuid;
			}
			set
			{
				_docType.HtmlLayout = value.ToString();
				_selectedHtmlLayoutGuid = value;
				RaisePropertyChanged(nameof(SelectedHtmlLayoutGuid));
			}
		}

		/// <summary>
		/// AllowSerialNumbers and AllowBatches are raised as well because both read ManageStock.
		/// </summary>
		public bool ManageStock
		{
			get
			{
				return _manageStock;
			}
			set
			{
				_manageStock = value;
				RaisePropertyChanged(nameof(ManageStock));
				RaisePropertyChanged(nameof(AllowSerialNumbers));
				RaisePropertyChanged(nameof(AllowBatches));
			}
		}

		public bool CanChangeMoveSettings
		{
			get
			{
				return _canChangeMoveSetting;
			}
			set
			{
				_canChangeMoveSetting = value;
				RaisePropertyChanged(nameof(CanChangeMoveSettings));
			}
		}

		/// <summary>
		/// Has a side effect: for a record with a nature that is not a shipment document, reading
		/// this forces IsValued to true. So in CanSave the "not valued" message can only appear
		/// while InvoiceType is empty.
		/// </summary>
		public bool IsMovementOfGoods
		{
			get
			{
				if (this.DocType != null && !string.IsNullOrEmpty(this.DocType.InvoiceType))
				{
					if (this.DocType.IsShipmentDocument())
					{
						return true;
					}

					_docType.IsValued = true;
				}

				return false;
			}
		}

		public bool WhithoutDocuments
		{
			get
			{
				return _whithoutDocuments;
			}
			set
			{
				_whithoutDocuments = value;
				RaisePropertyChanged(nameof(WhithoutDocuments));
			}
		}

		/// <summary>
		/// Rebuilds everything that depends on the type: the natures list, the layout lists,
		/// price-with-tax visibility, the selected nature, the stock flags and the stock flow list.
		/// It is called by the user and again from the DocType setter. A null value only clears the
		/// field and raises notifications.
		/// </summary>
		public DocumentType SelectedDocType
		{
			get
			{
				return _selectedDocType;
			}
			set
			{
				_selectedDocType = value;

				if (_selectedDocType != null)
				{
					// The enum id is stored on the record as a plain int; CanExecute and
					// ShowIsAdvancementOption compare against those ints.
					_docType.DocumentType = (int)_selectedDocType.Id;

					_documentNatures = _selectedDocType.DocumentNatures;
					RaisePropertyChanged(nameof(DocumentNatures));

					List<Layout> layouts = new List<Layout>();

					// Each branch puts the default layout first and then the provider's layouts
					// for that document class's layout path. Types with no branch end up with no
					// standard layouts and only the default HTML entry.
					if (_selectedDocType.Id == EDocumentType.SalesDocument)
					{
						layouts.Add(this._defaultLayout);
						layouts.AddRange(_layoutProvider.GetLayoutsForPath(typeof(SalesDocument).GetLayoutPath(), false, true, true, true, true));

						this.PriceWithTaxIncludedIsVisible = true;
					}
					else if (_selectedDocType.Id == EDocumentType.Purchase)
					{
						layouts.Add(this._defaultLayout);
						layouts.AddRange(_layoutProvider.GetLayoutsForPath(typeof(PurchaseDocument).GetLayoutPath(), false, true, true, true, true));

						this.PriceWithTaxIncludedIsVisible = true;
						// Choosing a purchase type also forces the record's default entity type to
						// 1.
						_docType.DefaultEntityType = 1;
					}
					else if (_selectedDocType.Id == EDocumentType.CheckingAccount)
					{
						// At this point _selectedDocNature still holds the previous selection,
						// because the nature for the new type is only resolved further down.
						if (this._selectedDocNature != null)
						{
							if (this._selectedDocNature.KeyId.Equals("DCP"))
							{
								layouts.Add(this._defaultLayout);
								layouts.AddRange(_layoutProvider.GetLayoutsForPath(typeof(PointsDiscountDocument).GetLayoutPath(), false, true, true, true, true));
							}
							else if (this._selectedDocNature.KeyId.Equals("CC"))
							{
								layouts.Add(this._defaultLayout);
								layouts.AddRange(_layoutProvider.GetLayoutsForPath(typeof(ManualCheckingAccount).GetLayoutPath(), false, true, true, true, true));
								this.PriceWithTaxIncludedIsVisible = false;
							}
							else
							{
								layouts.Add(this._defaultLayout);
								layouts.AddRange(_layoutProvider.GetLayoutsForPath(typeof(ReceiptDocument).GetLayoutPath(), false, true, true, true, true));
								this.PriceWithTaxIncludedIsVisible = true;
							}
						}
						else
						{
							layouts.Add(this._defaultLayout);
							layouts.AddRange(_layoutProvider.GetLayoutsForPath(typeof(ReceiptDocument).GetLayoutPath(), false, true, true, true, true));
							this.PriceWithTaxIncludedIsVisible = true;
						}
					}
					else if (_selectedDocType.Id == EDocumentType.Stock)
					{
						layouts.Add(this._defaultLayout);
						layouts.AddRange(_layoutProvider.GetLayoutsForPath(typeof(StockDocument).GetLayoutPath(), false, true, true, true, true));
						this.PriceWithTaxIncludedIsVisible = false;
					}
					else if (_selectedDocType.Id == EDocumentType.BankRemittance)
					{
						layouts.Add(this._defaultLayout);
						layouts.AddRange(_layoutProvider.GetLayoutsForPath(typeof(BankRemittance).GetLayoutPath(), false, true, true, true, true));
						this.PriceWithTaxIncludedIsVisible = false;
					}

					// Standard Layouts
					Layouts = layouts.Where(x => x.LayoutType == LayoutTypes.ListAndLabel).ToList();

					// HTML Layouts
					List<Layout> htmlLayouts = layouts.Where(x => x.LayoutType == LayoutTypes.Html).ToList();
					// Inserted after the LayoutType filter so the default HTML entry is present
					// whatever its own LayoutType.
					htmlLayouts.Insert(0, _defaultHtmlLayout);
					HtmlLayouts = htmlLayouts;

					if (this._selectedDocType != null && this._selectedDocType.DocumentNatures != null)
					{
						// Keeps the stored nature if this type offers it; otherwise the result is
						// null.
						_selectedDocNature = this._selectedDocType.DocumentNatures.FirstOrDefault(x => x.KeyId.Equals(_docType.InvoiceType));
					}

					// New records, or records whose nature is not offered by this type, fall back
					// to the type's first nature, and its key is written to InvoiceType. For
					// example, moving an existing record to a Stock type whose natures lack its
					// InvoiceType selects the first stock nature.
					if (_isnew || _selectedDocNature == null)
					{
						if (this._selectedDocType.DocumentNatures != null && this._selectedDocType.DocumentNatures.Count > 0)
						{
							_selectedDocNature = this._selectedDocType.DocumentNatures.ElementAt(0);
							_docType.InvoiceType = this._selectedDocNature.KeyId;
						}
					}

					// Stock management applies to sales, purchase and stock types, and to checking
					// account types only with the DCP nature.
					this.ManageStock = _selectedDocType.Id == EDocumentType.SalesDocument
						|| _selectedDocType.Id == EDocumentType.Purchase
						|| _selectedDocType.Id == EDocumentType.Stock
						|| (_selectedDocType.Id == EDocumentType.CheckingAccount && this._selectedDocNature.KeyId.Equals("DCP")); // DCP = "Desconto por Pontos"

					this.CanChangeMoveSettings = _selectedDocType.Id == EDocumentType.SalesDocument || _selectedDocType.Id == EDocumentType.Purchase;

					// Stock types get the stock-specific flow list. Other types get the general
					// list, reassigned only when it is not already current, to avoid a redundant
					// notification.
					if (_selectedDocType.Id == EDocumentType.Stock)
					{
						StockFlowType = _stockFlowTypeForStockType;
					}
					else if (_stockFlowType != _stockFlowTypeForAll)
					{
						StockFlowType = _stockFlowTypeForAll;
					}
				}

				// These names are raised even when value is null, so every dependent binding
				// re-reads after any change of type.
				RaisePropertyChanged(nameof(StockBehaviourIsEnable));
				RaisePropertyChanged(nameof(SelectedDocType));
				RaisePropertyChanged(nameof(SelectedLayoutGuid));
				RaisePropertyChanged(nameof(SelectedHtmlLayoutGuid));
				RaisePropertyChanged(nameof(SelectedDocNature));
				RaisePropertyChanged(nameof(ShowIsAdvancementOption));
				RaisePropertyChanged(nameof(StockFlow));
				RaisePropertyChanged(nameof(StockBehaviour));
				RaisePropertyChanged(nameof(ShowForceExtraDocReference));
				RaisePropertyChanged(nameof(ShowInDocNatureDI));
				RaisePropertyChanged(nameof(AllowSerialNumbers));
				RaisePropertyChanged(nameof(AllowBatches));
				RaisePropertyChanged(nameof(IsPurchase));
			}
		}

		public bool IsPurchase
		{
			get
			{
				return _selectedDocType != null && _selectedDocType.Id == EDocumentType.Purchase;
			}
		}

		public string DocTypeDescription
		{
			get
			{
				return _docType.Description;
			}
			set
			{
				_docType.Description = value;
				RaisePropertyChanged(nameof(DocTypeDescription));
			}
		}

		/// <summary>
		/// Common entry point for loading a record. The order is fixed: permission check, deep
		/// copy, baseline clone, layout GUID parsing, type and nature lookup, flow visibility, type
		/// refresh, and only then SetModel.
		/// </summary>
		public XConfigDocumentsTypesBE DocType
		{
			get
			{
				return _docType;
			}
			set
			{
				IsBeingEdited = false;
				if (Permission.Any)
				{
					CheckModelEdition(value.KeyId);
				}

				// The JSON round trip gives an independent copy, so edits never touch the instance
				// passed in, such as an entry of the presenter's list; the clone then becomes the
				// baseline for CAS checks.
				_docType = JsonConvert.DeserializeObject<XConfigDocumentsTypesBE>(JsonConvert.SerializeObject(value));
				_docTypeOriginal = _docType.Clone();

				// An empty or "Default" value (any case) maps to Guid.Empty; any other text must
				// be a GUID string, or the Guid constructor throws.
				if (string.IsNullOrEmpty(_docType.ReportLayout) || _docType.ReportLayout.Equals("Default", StringComparison.CurrentCultureIgnoreCase))
				{
					_selectedLayoutGuid = Guid.Empty;
				}
				else
				{
					_selectedLayoutGuid = new Guid(_docType.ReportLayout);
				}

				if (string.IsNullOrEmpty(_docType.HtmlLayout) || _docType.HtmlLayout.Equals("Default", StringComparison.CurrentCultureIgnoreCase))
				{
					_selectedHtmlLayoutGuid = Guid.Empty;
				}
				else
				{
					_selectedHtmlLayoutGuid = new Guid(_docType.HtmlLayout);
				}

				// Only records with a nonzero Id go through lookup; new or duplicated records keep
				// whatever _selectedDocType was already set.
				if (_docType.Id != 0 && _documentTypes.Count > 0)
				{
					WhithoutDocuments = _presenter.HasDocuments(_docType.Id);

					_selectedDocType = _documentTypes.Find(x => (int)x.Id == _docType.DocumentType);

					_documentNatures = _selectedDocType.DocumentNatures;
					RaisePropertyChanged(nameof(DocumentNatures));

					if (this._selectedDocType != null && this._selectedDocType.DocumentNatures != null)
					{
						this._selectedDocNature = this._selectedDocType.DocumentNatures.FirstOrDefault(x => x.KeyId.Equals(this._docType.InvoiceType));
					}

					// A record flagged new at this point is given the first nature of its type.
					if (_isnew && _selectedDocType.DocumentNatures != null)
					{
						_selectedDocNature = _selectedDocType.DocumentNatures.ElementAt(0);
					}
				}

				// Recomputed here; the navigation methods then overwrite it with the index they
				// moved to.
				_currentIndex = this._presenter.GetDocTypeIndex(_docType);

				// Stock types cannot move checking account or cashier values, so both flows are
				// reset to 0 and their controls are hidden.
				if (this._selectedDocType != null && this._selectedDocType.Id == EDocumentType.Stock)
				{
					this._docType.CheckingAccountFlow = 0;
					this._docType.CashierFlow = 0;

					this.CheckingAccountFlowIsVisible = false;
					this.CashierFlowIsVisible = false;
				}
				else
				{
					this.CheckingAccountFlowIsVisible = true;
					this.CashierFlowIsVisible = true;
				}

				// Re-running the SelectedDocType setter rebuilds layouts, natures and flow lists
				// for the resolved type; for new records it may also rewrite InvoiceType.
				this.SelectedDocType = this._selectedDocType;

				RaiseProperties();
				SetModel(_docType);
			}
		}

		public int DocTypeCheckingAccountFlow
		{
			get
			{
				if (this._docType != null)
				{
					return this._docType.CheckingAccountFlow;
				}

				return 0;
			}
			set
			{
				if (this._docType != null)
				{
					this._docType.CheckingAccountFlow = value;
					RaisePropertyChanged(nameof(DocTypeCheckingAccountFlow));
				}
			}
		}

		public List<DocumentType> DocumentTypes
		{
			get
			{
				return _documentTypes;
			}
			set
			{
				_documentTypes = value;
			}
		}

		/// <summary>
		/// Returns a fresh list each time: an entry with Id 0 for no replacement, followed by every
		/// global configuration whose nature is FT or FR.
		/// </summary>
		public List<XConfigDocumentsTypesBE> ReplacementDocumentTypes
		{
			get
			{
				_replacementDocumentTypes = new List<XConfigDocumentsTypesBE>();

				_replacementDocumentTypes.Add(new XConfigDocumentsTypesBE
				{
					Id = 0,
					Description = "Sem Configuração"
				});

				foreach (XConfigDocumentsTypesBE item in GlobalVars.GlobalListXConfigDocumentsTypes)
				{
					if (item.InvoiceType == "FT" || item.InvoiceType == "FR")
					{
						_replacementDocumentTypes.Add(item);
					}
				}

				return _replacementDocumentTypes;
			}
		}

		/// <summary>
		/// Only records with the FS nature may choose a replacement type.
		/// </summary>
		public bool CanChangeReplacementDocumentType
		{
			get
			{
				if (this._docType != null && !string.IsNullOrEmpty(this._docType.InvoiceType) && this._docType.InvoiceType == "FS")
				{
					return true;
				}

				return false;
			}
		}

		/// <summary>
		/// Writes the nature key to the record. For CC, DCP and RE it replaces Layouts with that
		/// nature's full provider list, not split by LayoutType; other natures keep the list built
		/// by SelectedDocType.
		/// </summary>
		public DocumentNature SelectedDocNature
		{
			get
			{
				return _selectedDocNature;
			}
			set
			{
				_selectedDocNature = value;

				if (_selectedDocNature != null)
				{
					_docType.InvoiceType = _selectedDocNature.KeyId;

					if (_selectedDocNature.KeyId.Equals("CC"))
					{
						List<Layout> layouts = new List<Layout>();
						layouts.Add(this._defaultLayout);
						layouts.AddRange(_layoutProvider.GetLayoutsForPath(typeof(ManualCheckingAccount).GetLayoutPath(), false, true, true, true, true));

						Layouts = layouts;
						// CC alone hides the price-with-tax option here; DCP and RE leave it as it
						// was.
						this.PriceWithTaxIncludedIsVisible = false;
					}
					else if (_selectedDocNature.KeyId.Equals("DCP"))
					{
						List<Layout> layouts = new List<Layout>();
						layouts.Add(this._defaultLayout);
						layouts.AddRange(_layoutProvider.GetLayoutsForPath(typeof(PointsDiscountDocument).GetLayoutPath(), false, true, true, true, true));

						Layouts = layouts;
					}
					else if (_selectedDocNature.KeyId.Equals("RE"))
					{
						List<Layout> layouts = new List<Layout>();
						layouts.Add(this._defaultLayout);
						layouts.AddRange(_layoutProvider.GetLayoutsForPath(typeof(ReceiptDocument).GetLayoutPath(), false, true, true, true, true));

						Layouts = layouts;
					}
				}

				RaisePropertyChanged(nameof(SelectedDocNature));
				// Raised with a dotted property path so bindings to SelectedDocNature.KeyId also
				// refresh.
				RaisePropertyChanged($"{nameof(SelectedDocNature)}.{nameof(KeyId)}");
				RaisePropertyChanged(nameof(IsMovementOfGoods));
				RaisePropertyChanged(nameof(ShowEntityTypeCombo));
				RaisePropertyChanged(nameof(ShowIsAdvancementOption));
				RaisePropertyChanged(nameof(EntityTypesData));
				RaisePropertyChanged(nameof(ShowInDocNatureDI));
				RaisePropertyChanged(nameof(CanChangeReplacementDocumentType));
			}
		}

		public List<DocumentNature> DocumentNatures
		{
			get
			{
				return _documentNatures;
			}
			set
			{
				_documentNatures = value;
				RaisePropertyChanged(nameof(DocumentNatures));
			}
		}

		public bool IsAdvancement
		{
			get
			{
				return _docType.IsAdvancement;
			}
			set
			{
				_docType.IsAdvancement = value;
				RaisePropertyChanged(nameof(IsAdvancement));
			}
		}

		public Dictionary<int, string> PrintingSystem
		{
			get
			{
				return _printingSystem;
			}
			set
			{
				_printingSystem = value;
			}
		}

		public Dictionary<int, string> PrintingType
		{
			get
			{
				return _printingType;
			}
			set
			{
				_printingType = value;
			}
		}

		public Dictionary<int, string> StockFlowType
		{
			get
			{
				return _stockFlowType;
			}
			set
			{
				_stockFlowType = value;
				RaisePropertyChanged(nameof(StockFlowType));
			}
		}

		/// <summary>
		/// StockBehaviourIsEnable, AllowSerialNumbers and AllowBatches all read StockFlow, so they
		/// are raised too.
		/// </summary>
		public int StockFlow
		{
			get
			{
				return _docType.StockFlow;
			}
			set
			{
				_docType.StockFlow = value;
				RaisePropertyChanged(nameof(StockFlow));
				RaisePropertyChanged(nameof(StockBehaviourIsEnable));
				RaisePropertyChanged(nameof(AllowSerialNumbers));
				RaisePropertyChanged(nameof(AllowBatches));
			}
		}

		public int StockBehaviour
		{
			get
			{
				return _docType.StockBehaviour;
			}
			set
			{
				_docType.StockBehaviour = value;
				RaisePropertyChanged(nameof(StockBehaviour));
				RaisePropertyChanged(nameof(AllowSerialNumbers));
				RaisePropertyChanged(nameof(AllowBatches));
			}
		}

		public Dictionary<int, string> StockFlowBehaviour
		{
			get
			{
				return _stockFlowBehaviour;
			}
			set
			{
				_stockFlowBehaviour = value;
			}
		}

		/// <summary>
		/// Behaviour is editable only when there is a stock flow, a type is chosen and that type is
		/// not Stock.
		/// </summary>
		public bool StockBehaviourIsEnable
		{
			get
			{
				if (_docType.StockFlow == (int)RalnoRa.Entities.StockFlow.none || _selectedDocType == null || _selectedDocType.Id == EDocumentType.Stock)
				{
					return false;
				}
				else
				{
					return true;
				}
			}
		}

		public Dictionary<int, string> CheckingAccountType
		{
			get
			{
				return _checkingAccountType;
			}
			set
			{
				_checkingAccountType = value;
			}
		}

		public bool CheckingAccountFlowIsVisible
		{
			get
			{
				return _checkingAccountFlowIsVisible;
			}
			set
			{
				_checkingAccountFlowIsVisible = value;
				RaisePropertyChanged(nameof(CheckingAccountFlowIsVisible));
			}
		}

		public Dictionary<int, string> CashierFlowType
		{
			get
			{
				return _cashierFlowType;
			}
			set
			{
				_cashierFlowType = value;
			}
		}

		/// <summary>
		/// CanConfigBusinessAccount is raised because it is derived from CashierFlow being nonzero.
		/// </summary>
		public int CashierFlowTypeId
		{
			get
			{
				return _docType.CashierFlow;
			}
			set
			{
				_docType.CashierFlow = value;
				RaisePropertyChanged(nameof(CashierFlowTypeId));
				RaisePropertyChanged(nameof(CanConfigBusinessAccount));
			}
		}

		public bool CashierFlowIsVisible
		{
			get
			{
				return _cashierFlowIsVisible;
			}
			set
			{
				_cashierFlowIsVisible = value;
				RaisePropertyChanged(nameof(CashierFlowIsVisible));
			}
		}

		public bool PriceWithTaxIncludedIsVisible
		{
			get
			{
				return _priceWithTaxIncludedIsVisible;
			}
			set
			{
				_priceWithTaxIncludedIsVisible = value;
				RaisePropertyChanged(nameof(PriceWithTaxIncludedIsVisible));
			}
		}

		/// <summary>
		/// No change notification is raised; the 0 to 9 rule is enforced through Error and the
		/// indexer.
		/// </summary>
		public int Instances
		{
			get
			{
				return _docType.Instances;
			}
			set
			{
				_docType.Instances = value;
			}
		}

		public int VoucherExpirationDays
		{
			get
			{
				if (this._docType != null)
				{
					return this._docType.VoucherExpirationDays;
				}

				return 0;
			}
			// VoucherDeductibleAfter is raised as well because its rule compares against this
			// value; for example, 30 and 30 fail, since the deductible value must be strictly
			// lower.
			set
			{
				if (this._docType != null)
				{
					this._docType.VoucherExpirationDays = value;
				}

				RaisePropertyChanged(nameof(VoucherExpirationDays));
				RaisePropertyChanged(nameof(VoucherDeductibleAfter));
			}
		}

		public int VoucherDeductibleAfter
		{
			get
			{
				if (this._docType != null)
				{
					return this._docType.VoucherDeductibleAfter;
				}

				return 0;
			}
			set
			{
				if (this._docType != null)
				{
					this._docType.VoucherDeductibleAfter = value;
				}

				RaisePropertyChanged(nameof(VoucherDeductibleAfter));
			}
		}

		public List<BusinessAccount> BusinessAccounts
		{
			get
			{
				// Built anew on each read, with an Id 0 entry first and then every online business
				// account of the Bank type.
				List<BusinessAccount> list = new List<BusinessAccount>(new BusinessAccount[] { new BusinessAccount() {
					Id = 0,
					Name = Language.Translate(10493)
				} });

				list.AddRange(GlobalVars.GlobalListBusinessAccount.Where(b => b != null && !b.Offline && b.Type == (int)(BusinessAccountType.Bank))); //apenas apresenta as contas do tipo "Constas Empresa"
				return list;
			}
		}

		/// <summary>
		/// With no cashier flow there is nothing to attach an account to; SaveEntity also resets
		/// DefaultAccountId to 0 in that case.
		/// </summary>
		public bool CanConfigBusinessAccount
		{
			get
			{
				return !(_docType.CashierFlow == 0);
			}
		}
		#endregion

		/// <summary>
		/// Only stored records can be duplicated. The JSON copy has Id and KeyId cleared so it
		/// saves as a new record. _isnew is set after the DocType assignment, so the setter keeps
		/// the copied nature instead of forcing the type's first one.
		/// </summary>
		private void DuplicateItem(CommandParameter obj)
		{
			if (_docType != null && !_isnew)
			{
				this._isDuplicate = true;
				XConfigDocumentsTypesBE docType = JsonConvert.DeserializeObject<XConfigDocumentsTypesBE>(JsonConvert.SerializeObject(this._docType));
				docType.Id = 0;
				docType.KeyId = string.Empty;
				this.DocType = docType;
				this.WhithoutDocuments = true;
				this._isnew = true;
			}
		}

		/// <summary>
		/// Flow: action permission, CanSave(true) messages, optional confirmation, final field
		/// adjustments, base Validate, presenter save, then notifications. Any blocking message or
		/// denied permission shows a warning and nothing is saved.
		/// </summary>
		public override void SaveEntity(CommandParameter param)
		{
			bool answer = true;

			if (_isnew)
			{
				answer = SystemSettings.CurrentUser.CheckActionPermission(typeof(XConfigDocumentsTypesViewModel).Name + ".new");
			}
			else
			{
				answer = SystemSettings.CurrentUser.CheckActionPermission(typeof(XConfigDocumentsTypesViewModel).Name + ".edit");
			}

			if (answer)
			{
				string message = CanSave(true);

				if (String.IsNullOrEmpty(message))
				{
					try
					{
						MessageResult messageResult = MessageResult.None;

						string fromwhere = string.Empty;
						try
						{
							if (param != null && param.ExtraData != null)
							{
								fromwhere = param.ExtraData.ToString();
							}
						}
						catch { }

						// Confirmation is asked only when editing an existing record with the
						// preference on and not when saving on close; answering No, for example,
						// leaves messageResult at No and nothing is saved or reported.
						if (!_isnew && SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation && fromwhere != "onClose")
						{
							messageResult = MessageDispatcher.Show(Language.Translate(35567), Language.Translate(35568), MessageButton.YesNo, MessageImage.Question);
						}

						// Saving on close counts as confirmed without asking.
						if (fromwhere == "onClose")
						{
							messageResult = MessageResult.Yes;
						}

						if (_isnew || messageResult == MessageResult.Yes || !SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
						{
							// Syncs ReportLayout with the cached layout GUID and drops the
							// business account when there is no cashier flow.
							_docType.ReportLayout = _selectedLayoutGuid.ToString();
							_docType.DefaultAccountId = _docType.CashierFlow == 0 ? 0 : _docType.DefaultAccountId;

							var response = this.Validate(param);
							// The base validation runs first and the presenter save runs only if
							// it succeeds; a failed validation or save goes to
							// OnResponseUnsuccess.
							if (response.Success && _presenter.Save(_docType, _isnew))
							{
								OnResponseSuccess();

								if (_isnew)
								{
									MessageDispatcher.ViewMessage(Language.Translate(35569), Language.Translate(35570, _docType.Description));
									// After a new record is saved, the index moves to the
									// presenter's last position.
									_currentIndex = _presenter.LastDocTypeIndex;
								}
								else
								{
									MessageDispatcher.ViewMessage(Language.Translate(35569), Language.Translate(35571, _docType.Description));
								}

								// Both flags are cleared so later saves are edits and KeyId edits
								// load records again.
								_isnew = false;
								_isDuplicate = false;

								SetModel(_docType);
								RaisePropertyChanged(nameof(DocType));
								RaisePropertyChanged(nameof(DocTypeCheckingAccountFlow));
								RaiseRefreshData();
								OnEntitySaved(_docType);

								if (SystemSettings.CurrentUser.Preferences.ShowDocumentsByNature && RefreshDocumentsRequest != null)
								{
									RefreshDocumentsRequest(this, EventArgs.Empty);
								}
							}
							else
							{
								this.OnResponseUnsuccess(response);
							}
						}
					}
					catch (Exception ex)
					{
						throw ex;
					}
				}
				else
				{
					MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(35572), message);
				}
			}
			else
			{
				if (_isnew)
				{
					MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(35573), Language.Translate(35574));
				}
				else
				{
					MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(35573), Language.Translate(35575));
				}
			}
		}

		/// <summary>
		/// Blocked unless the ConvertePaginas license module is active. It builds a fresh record
		/// and selects the sales type, which refreshes layouts. Any exception is shown to the user
		/// rather than rethrown.
		/// </summary>
		public override void NewEntity(CommandParameter param)
		{
			try
			{
				if (!CanChangeDocumentType)
				{
					MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32275), Language.Translate(41716));
					return;
				}

				_docTypeOriginal = null;
				_docType = new XConfigDocumentsTypesBE();
				_docType.KeyId = string.Empty;
				_docType.Instances = 1;
				_docType.LimitValue = 9999999;
				_docType.NifLimit = 9999999;
				_docType.FullInfoLimit = 9999999;

				// Selected before the report layout is set so that _layouts already holds the
				// sales layouts.
				this.SelectedDocType = this.DocumentTypes.Find(x => x.Id == EDocumentType.SalesDocument);

				if (_layouts != null && _layouts.Count > 0)
				{
					_docType.ReportLayout = _layouts.ElementAt(0).Guid.ToString();
				}

				// The nature set by the type refresh is cleared, so a new record has none until
				// the user picks one and CanSave reports it as missing.
				this.SelectedDocNature = null;

				WhithoutDocuments = true;
				_isnew = true;
				_isDuplicate = false;
				// Places the new record one past the last stored index.
				_currentIndex = _presenter.LastDocTypeIndex + 1;

				RaiseProperties();
				SetModel(_docType);

				this.NewExtraFieldsRegistries();
			}
			catch (Exception ex)
			{
				MessageValidation.ShowMessage(Language.Translate(35576), Language.Translate(35577), Language.Translate(35578), new List<string>() { ex.ToString() }, ViewMessageImage.Warning, true);
			}
		}

		/// <summary>
		/// Blocked by the same license module as NewEntity. It then needs the ".delete" permission
		/// and an empty CanDelete result. After a successful presenter delete, extra field
		/// registries are removed, data is refreshed, the model cleared and the view closed; if
		/// Delete returns false nothing further happens.
		/// </summary>
		public override void DeleteEntity(CommandParameter param)
		{
			if (!CanChangeDocumentType)
			{
				MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32275), Language.Translate(41716));
				return;
			}

			if (SystemSettings.CurrentUser.CheckActionPermission(typeof(XConfigDocumentsTypesViewModel).Name + ".delete"))
			{
				string message = CanDelete();
				if (String.IsNullOrEmpty(message))
				{
					try
					{
						if (_presenter.Delete(_docType))
						{
							this.DeleteExtraFieldsRegistries();

							RaiseRefreshData();
							SetModel(null);
							CloseView(null);

							if (SystemSettings.CurrentUser.Preferences.ShowDocumentsByNature && RefreshDocumentsRequest != null)
							{
								RefreshDocumentsRequest(this, EventArgs.Empty);
							}
						}

					}
					catch (Exception ex)
					{
						throw ex;
					}
				}
				else
				{
					MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(35572), message);
				}
			}
			else
			{
				MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(35573), Language.Translate(35579));
			}
		}

		#region Inherited

		public override XConfigDocumentsTypesBE Model { get { return _docType; } }

		public override PresenterBase<XConfigDocumentsTypesBE> Presenter { get { return _presenter; } }

		public override Type ModelType { get { return typeof(XConfigDocumentsTypesBE); } }

		public override string Title
		{
			get
			{
				if (_docType != null)
				{
					return Utils.Utils.SetTitle(_isnew, Language.Translate(35580), Language.Translate(30977) + ": " + _docType.Description);
				}

				return string.Empty;
			}
		}

		/// <summary>
		/// A null parameter or an unknown action is always allowed. While the record is new, every
		/// navigation action is enabled whatever the index.
		/// </summary>
		protected override bool CanExecute(CommandParameter param)
		{
			if (param != null)
			{
				switch (param.Action)
				{
					case "save":
						return String.IsNullOrEmpty(CanSave(false));

					case "delete":
						return String.IsNullOrEmpty(CanDelete());

					case "duplicate":
						return !_isnew;

					case "next":
						return (_currentIndex < _presenter.LastDocTypeIndex && _presenter.LastDocTypeIndex >= 0) || _isnew;

					case "previous":
						return (_currentIndex > 0 && _presenter.LastDocTypeIndex >= 0) || _isnew;

					case "first":
						return (_currentIndex > 0 && _presenter.LastDocTypeIndex >= 0) || _isnew;

					case "last":
						return (_currentIndex < _presenter.LastDocTypeIndex && _presenter.LastDocTypeIndex >= 0) || _isnew;

					// Field configuration is allowed for document types 0, 1 and 3, and for type 2
					// only with the RE or PF natures; type 2 with CC, for example, returns false.
					case "configDocFields":
						if (this._docType.DocumentType == 0 || this._docType.DocumentType == 1 || (this._docType.DocumentType == 2 && (this._docType.InvoiceType == "RE" || this._docType.InvoiceType == "PF")) || this._docType.DocumentType == 3)
						{
							return true;
						}
						else
						{
							return false;
						}

					default:
						return true;
				}
			}
			else
			{
				return true;
			}
		}

		public override PresenterBase BasePresenter { get { return _presenter; } }
		public override object BaseModel { get { return _docType; } }
		/// <summary>
		/// Any key that is not a string makes the cast throw, and the method then answers false.
		/// </summary>
		public override bool EntityIsBeingEdited(object KeyId)
		{
			try
			{
				string key = (string)KeyId;
				return _docType != null && !_isnew && _docType.KeyId == key && Permission.Any;
			}
			catch (Exception)
			{
				return false;
			}
		}
		#endregion

		#region Private Methods

		/// <summary>
		/// Collects every blocking reason into one string; empty means deletion is allowed. The CAS
		/// check reads the baseline so it reflects the stored nature.
		/// </summary>
		private string CanDelete()
		{
			string message = string.Empty;

			if (!_whithoutDocuments)
			{
				message += Language.Translate(35581); // "Não é possível eliminar este tipo de documento. Existem documentos associados."
			}
			if (_isnew)
			{
				message += Language.Translate(35582); // "Não é possível remover, este tipo de documento ainda não se encontra criado."
			}
			if (GlobalVars.IsOffline)
			{
				message += Language.Translate(38543);
			}

			if (_docTypeOriginal?.InvoiceType?.Equals("CAS") ?? false)
			{
				message += Language.Translate(46967);
			}

			return message;
		}

		/// <summary>
		/// Appends one message per failing rule, so several problems show together. forSave is
		/// passed to the presenter's validation and limits the CAS rule to real saves, which lets
		/// CanExecute enable the button while the CAS message still appears when saving.
		/// </summary>
		private string CanSave(bool forSave)
		{
			string message = string.Empty;

			if (string.IsNullOrEmpty(KeyId))
			{
				message += Language.Translate(35583); // "Escolha um identificador para o tipo de documento. "
			}

			if (string.IsNullOrEmpty(_docType.Description))
			{
				message += Language.Translate(35584); // "Escolha uma descrição para o tipo de documento. "
			}

			if (_selectedDocType == null)
			{
				message += Language.Translate(35585); // "Selecione o tipo de documento. "
			}

			if (_selectedDocNature == null)
			{
				message += Language.Translate(35586); // "Selecione a natureza do documento. "
			}

			// IsMovementOfGoods must be read first because its getter may set IsValued before the
			// second check.
			if (!this.IsMovementOfGoods && !_docType.IsValued)
			{
				message += Language.Translate(35587); // "Documento sem impacto no stock, apenas documentos de movimentação de stock podem ter impacto no stock. "
			}

			// Voucher rules apply only to sales documents with the VCH nature and checking account
			// documents with the DCP nature. For example, expiration 10 and deductible 10 add only
			// the third message.
			if (this._selectedDocType != null && this._selectedDocType.Id == EDocumentType.SalesDocument)
			{
				if (this._selectedDocNature != null && this._selectedDocNature.KeyId.Equals("VCH"))
				{
					if (this._docType.VoucherExpirationDays <= 0)
					{
						message += Language.Translate(36965) + "\n"; // "A perda de validade do vale tem de ser maior que 0. "
					}

					if (this._docType.VoucherDeductibleAfter < 0)
					{
						message += Language.Translate(36966) + "\n"; // "O número de documentos mínimo para a validade do vale tem de ser igual ou maior que 0. "
					}

					if (this._docType.VoucherDeductibleAfter >= this._docType.VoucherExpirationDays)
					{
						message += Language.Translate(36967) + "\n"; // "O número de documentos mínimo para a validade do vale tem de ser menor que a perda de validade do vale. "
					}
				}
			}
			else if (this._selectedDocType != null && this._selectedDocType.Id == EDocumentType.CheckingAccount)
			{
				if (this._selectedDocNature != null && this._selectedDocNature.KeyId.Equals("DCP"))
				{
					if (this._docType.VoucherExpirationDays <= 0)
					{
						message += Language.Translate(36965) + "\n"; // "A perda de validade do vale tem de ser maior que 0. "
					}

					if (this._docType.VoucherDeductibleAfter < 0)
					{
						message += Language.Translate(36966) + "\n"; // "O número de documentos mínimo para a validade do vale tem de ser igual ou maior que 0. "
					}

					if (this._docType.VoucherDeductibleAfter >= this._docType.VoucherExpirationDays)
					{
						message += Language.Translate(36967) + "\n"; // "O número de documentos mínimo para a validade do vale tem de ser menor que a perda de validade do vale. "
					}
				}
			}

			// A CC record must choose a checking account action, code 0 meaning none.
			if (this._docType != null && this._docType.InvoiceType != null && _docType.InvoiceType.Equals("CC") && this._docType.CheckingAccountFlow == 0)
			{
				message += "Necessário selecionar uma ação";
			}

			FunctionResponse response = _presenter.ValidateDocType(_docType, _isnew, forSave);
			if (!response.Success)
			{
				message += "\n" + response.GetErrorMessage();
			}

			if (GlobalVars.IsOffline)
			{
				message += Language.Translate(38543);
			}

			// Ao editar um tipo de documento, alterar para CAS do tipo estava a causar um problema.
			if (forSave && ((_docType?.InvoiceType?.Equals("CAS") ?? false) || (_docTypeOriginal?.InvoiceType?.Equals("CAS") ?? false)))
			{
				message += Language.Translate(46967);
			}

			return message;
		}

		private void CloseView(CommandParameter param)
		{
			RaiseViewClosureRequest(false);
		}

		/// <summary>
		/// The stored codes are the dictionary keys, and combo selections bind to them.
		/// </summary>
		private void LoadPrintingSystem()
		{
			_printingSystem = new Dictionary<int, string>();
			_printingSystem.Add(0, Language.Translate(13030));
			_printingSystem.Add(1, Language.Translate(13031));
		}

		private void LoadPrintingTypes()
		{
			_printingType = new Dictionary<int, string>();
			_printingType.Add(0, Language.Translate(5006));
			_printingType.Add(1, Language.Translate(12277));
			_printingType.Add(2, Language.Translate(12278));
			_printingType.Add(3, Language.Translate(5005));
		}

		private void LoadStockFlowType()
		{
			_stockFlowTypeForAll = new Dictionary<int, string>();
			_stockFlowTypeForAll.Add(0, Language.Translate(13036));
			_stockFlowTypeForAll.Add(1, Language.Translate(13037));
			_stockFlowTypeForAll.Add(2, Language.Translate(13038));

			_stockFlowTypeForStockType = new Dictionary<int, string>();
			_stockFlowTypeForStockType.Add(1, Language.Translate(13037));
			_stockFlowTypeForStockType.Add(2, Language.Translate(13038));
			_stockFlowTypeForStockType.Add(3, Language.Translate(32139));
			_stockFlowTypeForStockType.Add(4, Language.Translate(32140));
			_stockFlowTypeForStockType.Add(5, Language.Translate(32141));
		}

		private void LoadStockFlowBehaviour()
		{
			_stockFlowBehaviour = new Dictionary<int, string>();
			_stockFlowBehaviour.Add(0, Language.Translate(31988));
			_stockFlowBehaviour.Add(1, Language.Translate(31989));
			_stockFlowBehaviour.Add(2, Language.Translate(31990));
		}

		/// <summary>
		/// Same codes and first caption as LoadCashierFlowType; the two lists are filled
		/// separately.
		/// </summary>
		private void LoadCheckingAccountType()
		{
			_checkingAccountType = new Dictionary<int, string>();
			_checkingAccountType.Add(0, Language.Translate(13036));
			_checkingAccountType.Add(1, Language.Translate(13039));
			_checkingAccountType.Add(2, Language.Translate(13040));
		}

		private void LoadCashierFlowType()
		{
			_cashierFlowType = new Dictionary<int, string>();
			_cashierFlowType.Add(0, Language.Translate(13036));
			_cashierFlowType.Add(1, Language.Translate(13039));
			_cashierFlowType.Add(2, Language.Translate(13040));
		}

		/// <summary>
		/// Does nothing if no record is held or the key is already loaded. An unknown key yields an
		/// empty record marked new, without the defaults the KeyId setter applies.
		/// </summary>
		public void SearchDocument(string keyId)
		{
			if (_docType != null && keyId != _docType.KeyId)
			{
				XConfigDocumentsTypesBE docType = _presenter.GetDocumentType(keyId);
				if (docType == null)
				{
					docType = new XConfigDocumentsTypesBE();
					_isnew = true;
				}
				else
				{
					_isnew = false;
				}
				DocType = docType;
			}
		}

		protected override bool AllowExtraFieldsConfig => false;

		/// <summary>
		/// LastDocTypeIndex of 0 or more means the list has at least one record; _isnew is cleared
		/// before DocType so the setter treats the record as stored.
		/// </summary>
		protected override void NavigateFirst()
		{
			if (_presenter.LastDocTypeIndex >= 0)
			{
				_isnew = false;
				DocType = _presenter.GetDocTypeFromGlobalVars(0);
				_currentIndex = 0;
				RaiseProperties();
			}
		}

		protected override void NavigateLast()
		{
			if (_presenter.LastDocTypeIndex >= 0)
			{
				_isnew = false;
				DocType = _presenter.GetDocTypeFromGlobalVars(_presenter.LastDocTypeIndex);
				_currentIndex = _presenter.LastDocTypeIndex;
				RaiseProperties();
			}
		}

		/// <summary>
		/// Past the end it wraps to the first record; for example, with LastDocTypeIndex 4 and the
		/// current index at 4, Next loads index 0.
		/// </summary>
		protected override void NavigateNext()
		{
			if (_presenter.LastDocTypeIndex >= 0 && _currentIndex < _presenter.LastDocTypeIndex)
			{
				_isnew = false;
				_currentIndex = _currentIndex + 1;
				DocType = _presenter.GetDocTypeFromGlobalVars(_currentIndex);
				RaiseProperties();
			}
			else
			{
				NavigateFirst();
			}
		}

		/// <summary>
		/// Before the start it wraps to the last record.
		/// </summary>
		protected override void NavigatePrevious()
		{
			if (_presenter.LastDocTypeIndex >= 0 && _currentIndex > 0)
			{
				_isnew = false;
				_currentIndex = _currentIndex - 1;
				DocType = _presenter.GetDocTypeFromGlobalVars(_currentIndex);
				RaiseProperties();
			}
			else
			{
				NavigateLast();
			}
		}

		/// <summary>
		/// Refreshes every binding that depends on the whole record, used after any record swap.
		/// </summary>
		private void RaiseProperties()
		{
			RaisePropertyChanged(nameof(Title));
			RaisePropertyChanged(nameof(KeyId));
			RaisePropertyChanged(nameof(Model));
			RaisePropertyChanged(nameof(DocType));
			RaisePropertyChanged(nameof(DocTypeCheckingAccountFlow));
			RaisePropertyChanged(nameof(Instances));
			RaisePropertyChanged(nameof(DocTypeDescription));
			RaisePropertyChanged(nameof(IsMovementOfGoods));
			RaisePropertyChanged(nameof(SelectedDocNature));
			RaisePropertyChanged($"{nameof(SelectedDocNature)}.{nameof(KeyId)}");
			RaisePropertyChanged($"{nameof(SelectedEntityTypeId)}");
			RaisePropertyChanged($"{nameof(VoucherExpirationDays)}");
			RaisePropertyChanged($"{nameof(VoucherDeductibleAfter)}");
			RaisePropertyChanged(nameof(ShowEntityTypeCombo));
			RaisePropertyChanged(nameof(ShowIsAdvancementOption));
			RaisePropertyChanged(nameof(IsAdvancement));
			RaisePropertyChanged(nameof(EntityTypesData));
			RaisePropertyChanged(nameof(CanChangeDocument));
			RaisePropertyChanged(nameof(AllowSerialNumbers));
			RaisePropertyChanged(nameof(AllowBatches));
			RaisePropertyChanged(nameof(CanChangeReplacementDocumentType));
			RaisePropertyChanged(nameof(IncludedInBunker));
		}

		#endregion

		/// <summary>
		/// Returns only the first failing rule, in order. Unlike CanSave, the voucher rules here
		/// are checked for every nature, so a record with VoucherExpirationDays 0 returns the
		/// expiration message whatever its type.
		/// </summary>
		public string Error
		{
			get
			{
				string message = string.Empty;

				if (string.IsNullOrEmpty(KeyId))
				{
					message = Language.Translate(36839); // "Escolha um identificador para o tipo de documento."
				}
				else if (string.IsNullOrEmpty(_docType.Description))
				{
					message = Language.Translate(36840); // "Escolha uma descrição para o tipo de documento."
				}
				else if (_selectedDocType == null)
				{
					message = Language.Translate(36841); // "Selecione o tipo de documento."
				}
				else if (_selectedDocNature == null)
				{
					message = Language.Translate(36842); // "Selecione a natureza do documento."
				}
				else if (_docType.Instances < 0 || _docType.Instances > 9)
				{
					message = Language.Translate(36844); // "O número de cópias para impressão do documento tem de ser entre 0 e 9."
				}
				else if (this._docType.VoucherExpirationDays <= 0)
				{
					message = Language.Translate(36968); // "A perda de validade do vale tem de ser maior que 0."
				}
				else if (this._docType.VoucherDeductibleAfter < 0)
				{
					message = Language.Translate(36969); // "O número de documentos mínimo para a validade do vale tem de ser igual ou maior que 0."
				}
				else if (this._docType.VoucherDeductibleAfter >= this._docType.VoucherExpirationDays)
				{
					message = Language.Translate(36970); // "O número de documentos mínimo para a validade do vale tem de ser menor que a perda de validade do vale."
				}
				else if (this._docType != null && _docType.InvoiceType.Equals("CC") && this._docType.CheckingAccountFlow == 0)
				{
					message = Language.Translate(45101); // "Necessário selecionar uma ação";
				}
				
				return message;
			}
		}

		/// <summary>
		/// Per-property messages for field-level validation; SelectedLayoutGuid and names not
		/// listed return an empty string.
		/// </summary>
		public string this[string columnName]
		{
			get
			{
				string message = string.Empty;

				switch (columnName)
				{
					case nameof(KeyId):
						if (string.IsNullOrEmpty(KeyId))
						{
							message = Language.Translate(36839); // "Escolha um identificador para o tipo de documento."
						}
						break;
					case nameof(DocTypeDescription):
						if (string.IsNullOrEmpty(_docType.Description))
						{
							message = Language.Translate(36840); // "Escolha uma descrição para o tipo de documento."
						}
						break;
					case nameof(SelectedDocType):
						if (_selectedDocType == null)
						{
							message = Language.Translate(36841); // "Selecione o tipo de documento."
						}
						break;
					case nameof(SelectedDocNature):
						if (_selectedDocNature == null)
						{
							message = Language.Translate(36842); // "Selecione a natureza do documento."
						}
						break;
					case nameof(SelectedLayoutGuid):
						break;
					case nameof(Instances):
						if (_docType.Instances < 0 || _docType.Instances > 9)
						{
							message = Language.Translate(36844); // "O número de cópias para impressão do documento tem de ser entre 0 e 9."
						}
						break;
					case nameof(VoucherExpirationDays):
						if (this._docType.VoucherExpirationDays <= 0)
						{
							message = Language.Translate(36968); // "A perda de validade do vale tem de ser maior que 0."
						}
						break;
					case nameof(VoucherDeductibleAfter):
						if (this._docType.VoucherDeductibleAfter < 0)
						{
							message = Language.Translate(36969); // "O número de documentos mínimo para a validade do vale tem de ser igual ou maior que 0."
						}
						else if (this._docType.VoucherDeductibleAfter >= this._docType.VoucherExpirationDays)
						{
							message = Language.Translate(36970); // "O número de documentos mínimo para a validade do vale tem de ser menor que a perda de validade do vale."
						}
						break;
					case nameof(DocTypeCheckingAccountFlow):
						if (this._docType != null && this._docType.InvoiceType != null && _docType.InvoiceType.Equals("CC") && this._docType.CheckingAccountFlow == 0)
						{
							message = Language.Translate(45101); // "Necessário selecionar uma ação";
						}
						break;
				}

				return message;
			}
		}

		/// <summary>
		/// Without a subscriber nothing happens. The chooser is preloaded with the presenter's
		/// visible fields, and the chosen fields are saved only when the handler sets Handled.
		/// </summary>
		private void ShowDocumentFieldsConfiguration(CommandParameter param)
		{
			if (RequestDocumentFields != null)
			{
				RequestDocumentFieldsEventArgs args = new RequestDocumentFieldsEventArgs();
				args.Handled = false;

				var viewModel = new ColumnChooserViewModel(true);
				viewModel.Columns = _presenter.GetDocumentVisibleFields(_docType).ToList();
				args.ViewModel = viewModel;

				RequestDocumentFields(this, args);

				if(args.Handled)
				{
					this._presenter.SaveDocumentVisibleFields(this._docType, args.VisibleFields);
				}
			}
		}

		/// <summary>
		/// Dispatches on the menu action, whose ExtraData carries the EDocumentType set in
		/// EntityListExtraMenu. Each extra field object is created and loaded once and then reused.
		/// An unrecognised action does nothing.
		/// </summary>
		public void ShowExtraFieldsConfig(CommandParameter parameter)
		{
			if (parameter.Action.Equals("ConfigHeaderExtraFieldsSales"))
			{
				if (_headerSalesExtraFields == null)
				{
					_headerSalesExtraFields = new SalesDocumentExtraFieldsData((EDocumentType)parameter.ExtraData);
					// The sales header object, like the detail one, is passed to
					// SubscriberManager.Detach before loading; the purchase and stock header
					// objects are not.
					SubscriberManager.Detach(_headerSalesExtraFields);
					EntityExtraFieldHelper.Load(_headerSalesExtraFields);
				}

				MainWindowViewModel.ShowExtraFieldsConfiguration(this, _headerSalesExtraFields);
			}
			else if (parameter.Action.Equals("ConfigHeaderExtraFieldsPurchase"))
			{
				if (_headerPurchasesExtraFields == null)
				{
					_headerPurchasesExtraFields = new SalesDocumentExtraFieldsData((EDocumentType)parameter.ExtraData);
					EntityExtraFieldHelper.Load(_headerPurchasesExtraFields);
				}

				MainWindowViewModel.ShowExtraFieldsConfiguration(this, _headerPurchasesExtraFields);
			}
			else if (parameter.Action.Equals("ConfigHeaderExtraFieldsStock"))
			{
				if (_headerStocksExtraFields == null)
				{
					_headerStocksExtraFields = new SalesDocumentExtraFieldsData((EDocumentType)parameter.ExtraData);
					EntityExtraFieldHelper.Load(_headerStocksExtraFields);
				}

				MainWindowViewModel.ShowExtraFieldsConfiguration(this, _headerStocksExtraFields);
			}
			else if (parameter.Action == "ConfigDetailExtraFields")
			{
				if (_detailExtraFields == null)
				{
					// The detail object ignores ExtraData and is always built with the enum value
					// -1.
					_detailExtraFields = new SalesDocumentDetailExtraFieldsData((EDocumentType)(-1));
					SubscriberManager.Detach(_detailExtraFields);
					EntityExtraFieldHelper.Load(_detailExtraFields);
				}

				MainWindowViewModel.ShowExtraFieldsConfiguration(this, _detailExtraFields);
			}
			else if (parameter.Action == "ConfigManualCCExtraFields")
			{
				if (_manualCCExtraFields == null)
				{
					_manualCCExtraFields = new ManualCheckingAccountViewModel();
					EntityExtraFieldHelper.Load(_manualCCExtraFields);
				}

				MainWindowViewModel.ShowExtraFieldsConfiguration(this, _manualCCExtraFields);
			}
		}

		#region Binding Events
		/// <summary>
		/// Returns the record Id as text, or a single empty string when there is no model.
		/// </summary>
		public override string[] BindingEntityKeysValues
		{
			get
			{
				if (Model != null)
				{
					return new string[] { Model.Id.ToString() };
				}

				return new string[] { "" };
			}
		}

		public override Type ModelKeyType
		{
			get
			{
				return Model.KeyId.GetType();
			}
		}

		public override string ModelKeyString
		{
			get
			{
				return Model.KeyId;
			}
		}
		#endregion

		#region Advanced Settings
		public event EventHandler<RequestEventArgsViewModel> RequestAdvancedSettings;

		/// <summary>
		/// The flags are snapshotted before the handler runs. If the handler sets Handled and the
		/// save fails, only DocumentsFlags is restored in memory; other fields the handler changed
		/// stay as they are.
		/// </summary>
		public void OnRequestAdvancedSettings()
		{
			if (RequestAdvancedSettings != null)
			{
				var savedFlags = _docType.DocumentsFlags;

				var args = new RequestEventArgsViewModel(this);
				RequestAdvancedSettings(this, args);

				if (args.Handled)
				{
					if (!_presenter.Save(_docType, false))
					{
						_docType.DocumentsFlags = savedFlags;
					}
				}
			}
		}
		#endregion

		public string MaskCurrency
		{
			get
			{
				return GlobalVars.GlobalCurrency.MaskCurrency(false, true);
			}
		}

		public int SelectedEntityTypeId
		{
			get
			{
				if (_docType != null)
				{
					return _docType.DefaultEntityType;
				}

				return 0;
			}
			// A full RaiseProperties is used because ShowIsAdvancementOption and other displayed
			// values depend on DefaultEntityType.
			set
			{
				if (this._docType != null)
				{
					this._docType.DefaultEntityType = value;
				}

				this.RaiseProperties();
			}
		}

		/// <summary>
		/// With the CC nature the CC list, which keeps id 1 and adds -1, is returned; the setter
		/// replaces only the general list.
		/// </summary>
		public List<EntityTypes> EntityTypesData
		{
			get
			{
				if (this._selectedDocNature != null && !string.IsNullOrEmpty(_selectedDocNature.KeyId) && this._selectedDocNature.KeyId.Equals("CC"))
				{
					return this._entityTypesDataCC;
				}

				return this._entityTypesData;
			}
			set
			{
				this._entityTypesData = value;
				RaisePropertyChanged(nameof(EntityTypesData));
			}
		}

		/// <summary>
		/// Builds two groups once: an ordering option, and the extra field and document status
		/// options whose buttons route to ShowExtraFieldsConfig with their document type in
		/// ExtraData.
		/// </summary>
		public override MenuGroups EntityListExtraMenu
		{
			get
			{
				if (_entityListExtraMenu == null)
				{
					_entityListExtraMenu = new MenuGroups();

					MenuGroup groupOtherOptions = new MenuGroup("OtherOptions", Language.Translate(44208));
					groupOtherOptions.Items.Add(this.CreateMenuButton("DocumentsOrderConfig", Language.Translate(45102), new CommandParameter("DocumentsOrderConfig"), "16x16/sort.png", "32x32/sort.png", ShowDocumentsOrderConfig));

					_entityListExtraMenu.Items.Add(groupOtherOptions);

					var splitMenuExtraFields = CreateSplitMenuButton("ConfigHeaderExtraFields", Language.Translate(35591), "16x16/form-gear.png", "32x32/form-gear.png", new List<MenuButton>());
					splitMenuExtraFields.Items.Add(this.CreateMenuButton("ConfigHeaderExtraFieldsSales", Language.Translate(35592), new CommandParameter("ConfigHeaderExtraFieldsSales") { ExtraData = EDocumentType.SalesDocument }, "16x16/form-gear.png", "32x32/form-gear.png", ShowExtraFieldsConfig));
					splitMenuExtraFields.Items.Add(this.CreateMenuButton("ConfigHeaderExtraFieldsPurchase", Language.Translate(35593), new CommandParameter("ConfigHeaderExtraFieldsPurchase") { ExtraData = EDocumentType.Purchase }, "16x16/form-gear.png", "32x32/form-gear.png", ShowExtraFieldsConfig));
					splitMenuExtraFields.Items.Add(this.CreateMenuButton("ConfigHeaderExtraFieldsStock", Language.Translate(35594), new CommandParameter("ConfigHeaderExtraFieldsStock") { ExtraData = EDocumentType.Stock }, "16x16/form-gear.png", "32x32/form-gear.png", ShowExtraFieldsConfig));
					splitMenuExtraFields.Items.Add(this.CreateMenuButton("ConfigManualCCExtraFields", Language.Translate(44201), new CommandParameter("ConfigManualCCExtraFields") { ExtraData = EDocumentType.ManualCheckingAccount }, "16x16/form-gear.png", "32x32/form-gear.png", ShowExtraFieldsConfig));

					MenuGroup extraTablesConfigGroup = new MenuGroup("ExtraTablesConfig", Language.Translate(35595));
					extraTablesConfigGroup.Items.Add(splitMenuExtraFields);
					extraTablesConfigGroup.Items.Add(this.CreateMenuButton("ConfigDetailExtraFields", Language.Translate(35596), new CommandParameter("ConfigDetailExtraFields") { ExtraData = EDocumentType.SalesDocument }, "16x16/form-gear.png", "32x32/form-gear.png", ShowExtraFieldsConfig));
					extraTablesConfigGroup.Items.Add(this.CreateMenuButton("ConfDocStatus", Language.Translate(37390), new CommandParameter("ConfDocStatus"), "16x16/status.png", "32x32/status.png", ConfDocStatus));

					_entityListExtraMenu.Items.Add(extraTablesConfigGroup);

				}
				return _entityListExtraMenu;
			}
		}

		private void ShowDocumentsOrderConfig(CommandParameter obj)
		{
			MainWindowViewModel.ShowDocumentsOrderConfig(this, new EventArgs());
		}

		/// <summary>
		/// Invoked only when the main window has assigned ShowConfigDocStatusView.
		/// </summary>
		private void ConfDocStatus(CommandParameter obj)
		{
			if (MainWindowViewModel.ShowConfigDocStatusView != null)
			{
				MainWindowViewModel.ShowConfigDocStatusView(this, EventArgs.Empty);
			}
		}

		public override bool IsNew
		{
			get
			{
				return _isnew;
			}

			protected set
			{
				_isnew = value;
			}
		}

		/// <summary>
		/// Models of any other type are ignored.
		/// </summary>
		public override void UpdateModel(object model, bool isEntityModel)
		{
			if (model is XConfigDocumentsTypesBE)
			{
				this.DocType = (XConfigDocumentsTypesBE)model;
			}
		}

		public bool CanChangeDocumentType
		{
			get
			{
				return SolroMex.IsModuleActive(License.LicenseModules.ConvertePaginas);
			}
		}

		/// <summary>
		/// Always true for new records; for stored ones the counter provider is queried on each
		/// read.
		/// </summary>
		public bool CanChangeDocument
		{
			get
			{
				if (_isnew)
				{
					return true;
				}

				//Para permitir a edição do número de documentos é preciso que o Tipo de documento não tenha exercícios.
				return !new DocumentCounterProvider().DocumentHasCounters(this._docType.Id);
			}
		}

		public bool ShowForceExtraDocReference
		{
			get
			{
				if (this._selectedDocType != null && (this._selectedDocType.Id == EDocumentType.Purchase || this._selectedDocType.Id == EDocumentType.SalesDocument))
				{
					return true;
				}

				return false;
			}
		}

		/// <summary>
		/// Serial numbers need the NS module, stock management, a nonzero stock flow and behaviour
		/// 0 or 2; with behaviour 1, for example, this is false.
		/// </summary>
		public bool AllowSerialNumbers
		{
			get
			{
				return SolroMex.IsModuleActive(License.LicenseModules.NS) && this.ManageStock && this.DocType.StockFlow != 0 &&
					(this.DocType.StockBehaviour == 0 || this.DocType.StockBehaviour == 2);
			}
		}

		/// <summary>
		/// Same conditions as AllowSerialNumbers, except that the Bancada module is required.
		/// </summary>
		public bool AllowBatches
		{
			get
			{
				return SolroMex.IsModuleActive(License.LicenseModules.Bancada) && this.ManageStock && this.DocType.StockFlow != 0 &&
					(this.DocType.StockBehaviour == 0 || this.DocType.StockBehaviour == 2);
			}
		}
	}
}
