/*
 * A view model for creating, editing, deleting, printing and listing manual checking-account
 * documents for customers, suppliers or other entities. Header properties read from and write to
 * the current document held by the presenter's manager, and then raise property notifications so
 * the bound form re-reads them. Saving chains several steps: CanSave, presenter validation, then
 * the extra-table checks, which first copy the selected extra-table registry into the document's
 * CustomValues. Three fields hold the optional extra header table state: the selected table, the
 * selected registry and the registry id. The setters keep these three in step, and
 * LoadDocumentExtraFieldReference and SetDocumentExtraFieldReference convert between them and the
 * stored document reference.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Data;
using System.Linq;
using Newtonsoft.Json;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.Utils;
using RalnoRa.GC.Printing;
using RalnoRa.GC.Reports.Model;
using RalnoRa.GC.Reports.Utils;
using RalnoRa.Presenter;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils.Printing;

namespace RalnoRa.GC.Core.ViewModel
{
  /// <summary>
  /// Exported through MEF under the IDocumentView contract. The class also serves IDataErrorInfo
  /// through Error and the string indexer near the end.
  /// </summary>
  [Export(typeof(IDocumentView))]
  public class ManualCheckingAccountViewModel : EntityViewModel<ManualCheckingAccount>, IDataErrorInfo, IEntityExtraFieldData
  {
    #region Member Variables
    public event EventHandler OnDocumentChanged;
    /// <summary>
    /// Raised by CheckLinkedDock after the linked document had to be appended to ManualCAData, so
    /// listeners can rebuild the list they show.
    /// </summary>
    public event EventHandler ManualCADataChanged;
    /// <summary>
    /// Raised by NewEntity after the manager is reinitialised. DeleteEntity resets the document
    /// through InitializeNewDocument directly, so a delete does not raise it.
    /// </summary>
    public event EventHandler OnDocumentInitialized;

    /// <summary>
    /// Backing store for the IsNew override; it changes only through that property's protected
    /// setter.
    /// </summary>
    private bool _isNew;

    /// <summary>
    /// Built lazily by the Menu getter on its first read and then reused.
    /// </summary>
    private MenuGroups _menu = null;
    /// <summary>
    /// Upper bound of the date range that RefreshData passes to the presenter. LoadVars sets it to
    /// the current time.
    /// </summary>
    private DateTime _finalDate;
    /// <summary>
    /// Lower bound of the RefreshData date range. LoadVars sets it to one month before the current
    /// time.
    /// </summary>
    private DateTime _initialDate;

    /// <summary>
    /// Set by SetLinkedDocument only after the user's edit permission passes; CheckLinkedDock later
    /// adds it to the list and selects it.
    /// </summary>
    private ManualCheckingAccount _linkedDoc;
    /// <summary>
    /// Grid columns for ManualCheckingAccount. LoadVars sets their order and hides the amount and
    /// key columns.
    /// </summary>
    private ObservableCollection<Column> _columns;

    /// <summary>
    /// Its action name "save" makes CanExecute route the enabled state through CanSave.
    /// </summary>
    DelegateCommand<CommandParameter> _save;

    /// <summary>
    /// Owns the manager whose CurrentDocument is the document being edited; almost every header
    /// property goes through it.
    /// </summary>
    private ManualCheckingAccountPresenter _presenter = null;

    private List<ManualCheckingAccount> _manualCAData = null;
    /// <summary>
    /// Maps the numeric CheckingAccountFlow values Debit and Credit to translated labels for
    /// DocTypeCheckingAccountFlow.
    /// </summary>
    private Dictionary<int, string> _checkingAccountType;

    private List<XConfigDocumentsTypesBE> _documentsTypesList = null;
    private List<XConfigDocumentsSeriesBE> _documentSeriesList = null;

    private EntityPresenter _entityPresenter = null;

    /// <summary>
    /// Entity type given to the constructors, with -1 from the parameterless one. The Supplier
    /// value turns on the duplicate external-reference checks in AccountId and ExtraDocReference.
    /// </summary>
    private int _defaultEntityType = -1;
    /// <summary>
    /// A public delegate field rather than an event. ImportData invokes it and then refreshes the
    /// list.
    /// </summary>
    public EventHandler<EventArgs> ShowSwiftImportRequest;
    /// <summary>
    /// Invoked at most once per PrintDocument call, when the first layout option asks for mail; the
    /// handler fills ListMailSelection and sets Handled.
    /// </summary>
    public EventHandler<RequestMailSelectionEventArgs> RequestMailSelection;

    #region Extra
    /// <summary>
    /// Stays false until HeaderExtraFieldsRegistryPresenter is first read; that read returns null
    /// and sets it. From then on, Error and the indexer run the extra-table validation.
    /// </summary>
    private bool _headerPresenter = false;
    /// <summary>
    /// Registry id picked in the header extra table, where 0 means none. The setter copies it into
    /// the selected registry's Id.
    /// </summary>
    private int _selectedHeaderRegistryId = 0;
    private ExtraFieldsRegistry _selectedHeaderRelatedRegistry;
    private ExtraTablesAndFieldsSettings _selectedHeaderRelatedExtraTable;
    /// <summary>
    /// Choices for the header extra table. Index 0 is always a placeholder with Guid "-1", followed
    /// by free tables and then entity extra tables.
    /// </summary>
    private ObservableCollection<ExtraTablesAndFieldsSettings> _extraHeaderTablesSettings;
    #endregion

    #endregion
    #region Constructors
    /// <summary>
    /// Uses -1 as the entity type, which the presenters receive unchanged.
    /// </summary>
    public ManualCheckingAccountViewModel()
      : this(-1)
    {

    }

    public ManualCheckingAccountViewModel(int entityType)
    {
      this._defaultEntityType = entityType;
      // The presenter must exist before the handler is attached and before LoadVars, which reads
      // series, types and data through it.
      this._presenter = new ManualCheckingAccountPresenter(this._defaultEntityType);
      // Relays manager notifications to the view, renaming CurrentDocument to Model.
      this._presenter.Manager.PropertyChanged += Manager_PropertyChanged;
      this._save = new DelegateCommand<CommandParameter>("save", this.SaveEntity);

      #region Extra
      // The placeholder with Guid "-1" must stay first. The table setter falls back to index 0,
      // and ValidateHeaderExtraTableReference treats Count > 1 as meaning at least one real table
      // exists.
      List<ExtraTablesAndFieldsSettings> extraTableSettingsList = new List<ExtraTablesAndFieldsSettings> { new ExtraTablesAndFieldsSettings { Guid = "-1", Description = Language.Translate(35598) } };
      extraTableSettingsList.AddRange(GetExtraFreeTables());
      // Adds only entity extra tables whose definitions allow multiple registries, because
      // onlyInDocuments is true.
      extraTableSettingsList.AddRange(GetEntityExtraTables(typeof(Entity).Name, true));
      this._extraHeaderTablesSettings = new ObservableCollection<ExtraTablesAndFieldsSettings>(extraTableSettingsList);
      #endregion

      this._entityPresenter = new EntityPresenter(entityType);
      // Runs last so the date range, lists and columns are ready before the first RefreshData
      // inside it.
      this.LoadVars();
    }

    /// <summary>
    /// The finalizer drops every event and delegate subscriber list.
    /// </summary>
    ~ManualCheckingAccountViewModel()
    {
      OnDocumentChanged = null;
      ManualCADataChanged = null;
      OnDocumentInitialized = null;
      ShowSwiftImportRequest = null;
      RequestMailSelection = null;
    }
    #endregion


    /// <summary>
    /// Renames by plain substring replacement: "CurrentDocument" is raised as "Model", and
    /// "CurrentDocument.Number" as "Model.Number". SetModel runs only when the manager itself
    /// reports the exact name "Model"; a relayed CurrentDocument notice does not call it.
    /// </summary>
    private void Manager_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      RaisePropertyChanged(e.PropertyName.Replace("CurrentDocument", "Model"));

      if (e.PropertyName.Equals("Model"))
      {
        base.SetModel(this._presenter.Manager.CurrentDocument);
      }
    }

    /// <summary>
    /// Get or Sets Entity
    /// </summary>
    public EntityPresenter EntityPresenter
    {
      get { return this._entityPresenter; }
      set { this._entityPresenter = value; }
    }

    /// <summary>
    /// Gets or sets type property
    /// </summary>
    public int Type
    {
      get
      {
        // The manager's document is cast to Document to reach Type, Series, Number, TotalAmount
        // and CreateDate.
        return ((Document)this._presenter.CurrentDocument).Type;
      }
      set
      {
        ((DocumentManager)this._presenter.Manager).SetType(value);
        // Notifies every header field, not only Type, so whatever SetType changed on the document
        // is re-read.
        RaiseProperties();
      }
    }

    /// <summary>
    /// Gets or sets seris property
    /// </summary>
    public int Series
    {
      get { return ((Document)this._presenter.CurrentDocument).Series; }
      set
      {
        ((DocumentManager)this._presenter.Manager).SetSeries(value);
        RaiseProperties();
      }
    }

    public int Number
    {
      get { return ((Document)this._presenter.CurrentDocument).Number; }
      set
      {
        // SetNumber reports whether the number was accepted. When it is rejected, nothing is
        // notified and the edit state is left as it was.
        if (((DocumentManager)this._presenter.Manager).SetNumber(value))
        {
          this.IsBeingEdited = false;
          // CheckModelEdition receives the new number only after the manager accepted it.
          this.CheckModelEdition(value);
          RaiseProperties();
        }
      }
    }

    public decimal Amount
    {
      get { return ((Document)this._presenter.CurrentDocument).TotalAmount; }
      set
      {
        this._presenter.Manager.SetTotalAmount(value);
        this.RaisePropertyChanged("TotalAmount");
      }
    }

    /// <summary>
    /// Gets or Sets Account Id
    /// </summary>
    public string AccountId
    {
      get { return ((Document)this._presenter.CurrentDocument).Account.KeyId; }
      set
      {
        // An account id the manager rejects produces only a warning, and the document is left
        // untouched.
        if (this._presenter.Manager.CheckAccountId(value))
        {
          // For suppliers with an external reference already typed, a duplicate for the new
          // account and the current type stops the change. The check may also have offered to open
          // the existing document.
          if ((this._defaultEntityType == (int)EntityBaseType.Supplier) && !string.IsNullOrEmpty(this._presenter.CurrentDocument.ExtraDocReference) && this.VerifyExtraDocReferenceExist(value, this._presenter.CurrentDocument.ExtraDocReference, ((Document)this._presenter.CurrentDocument).Type))
          {
            return;
          }

          int documentType = ((Document)this._presenter.CurrentDocument).Type;
          int documentSeries = ((Document)this._presenter.CurrentDocument).Series;
          // Re-applies the current type and series through their setters before the account is
          // set. This calls SetType and SetSeries on the manager and raises all properties each
          // time.
          this.Type = documentType;
          this.Series = documentSeries;

          Account account = new Account();
          account.KeyId = value;
          // The Account carries only KeyId; the manager resolves the rest. On success,
          // entity-bound extra registries are cleared because they belong to the previous account.
          if (((DocumentManager)this._presenter.Manager).SetAccount(account))
          {
            this.ResetExtraTableRegistries();
          }

          RaiseProperties();
        }
        else
        {
          MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33973), Language.Translate(33974));
        }
      }
    }

    /// <summary>
    /// Gets or Sets Salesman Id
    /// </summary>
    public int SalesmanId
    {
      get { return this._presenter.CurrentDocument.SalesmanId; }
      set
      {
        this._presenter.Manager.SetSalesmanId(value);
      }
    }

    /// <summary>
    /// Gets Salesman name
    /// </summary>
    public string SalesmanName
    {
      get { return this._presenter.Manager.SalesmanName; }
    }

    /// <summary>
    /// Gets or Sets the Due Date
    /// </summary>
    public DateTime DueDate
    {
      get { return this._presenter.CurrentDocument.DueDate; }
      // Unlike most setters here, it raises no notification.
      set { this._presenter.Manager.SetDueDate(value); }
    }

    /// <summary>
    /// Gets Entity Name
    /// </summary>
    public string EntityName
    {
      get { return this._presenter.Manager.GetEntityName(); }
    }

    /// <summary>
    /// Gets or Sets PaymentModeId
    /// </summary>
    public int PaymentModeId
    {
      // Returns a position in PaymentModeList, not a payment mode Id. If the document's mode has
      // Id 5 and sits third in the list, the result is 2. With no mode set, the first entry with
      // zero IncrementDays wins, or else 0.
      get
      {
        if (this._presenter != null)
        {
          if (this._presenter.CurrentDocument.PaymentMode != null)
          {
            return this.PaymentModeList.FindIndex(x => x.Id == this._presenter.CurrentDocument.PaymentMode.Id);
          }
          else if (this.PaymentModeList != null && this.PaymentModeList.Count > 0)
          {
            int index = -1;
            if ((index = this.PaymentModeList.FindIndex(x => x.IncrementDays == 0)) != -1)
            {
              return index;
            }

            return 0;
          }
        }

        return 0;
      }
      set
      {
        // -1 is the combo's "no selection" index and is ignored; any other value indexes
        // PaymentModeList directly.
        if (value == -1)
        {
          return;
        }

        PaymentModeBE paymentMode = this.PaymentModeList[value];

        this._presenter.Manager.SetPaymentMode(paymentMode);
        // DueDate is notified so the form re-reads the due date after the manager applies the
        // mode.
        this.RaisePropertyChanged("DueDate");
        this.RaisePropertyChanged("PaymentModeId");
      }
    }

    /// <summary>
    /// Gets or Sets the Final date for filter of report
    /// </summary>
    public DateTime FinalDate
    {
      get { return this._finalDate; }
      set { this._finalDate = value; }
    }

    /// <summary>
    /// Gets MaskCurrency
    /// </summary>
    public string MaskCurrency
    {
      get { return GlobalVars.GlobalCurrency.MaskCurrency(false, true); }
    }

    /// <summary>
    /// Gets or Sets the Create Date
    /// </summary>
    public DateTime CreateDate
    {
      get
      {
        return ((Document)this._presenter.CurrentDocument).CreateDate;
      }
      set
      {
        this._presenter.Manager.SetCreateDate(value);
        // DueDate is notified as well, so the form re-reads it after the manager applies the new
        // creation date.
        this.RaisePropertyChanged("DueDate");
      }
    }

    /// <summary>
    /// Gets or Sets the Observations
    /// </summary>
    public string Observations
    {
      get { return this._presenter.CurrentDocument.Observation; }
      // Writes straight to the document without going through the manager and without a
      // notification.
      set { this._presenter.CurrentDocument.Observation = value; }
    }

    /// <summary>
    /// Gets or Sets the Initial date for filter of report
    /// </summary>
    public DateTime InitialDate
    {
      get { return this._initialDate; }
      set { this._initialDate = value; }
    }

    /// <summary>
    /// Gets Entity Caption
    /// </summary>
    public string EntityCaption
    {
      get
      {
        // The caption follows the manager's DefaultEntityType: customer, supplier, or a generic
        // label for any other value.
        if (this._presenter.Manager.DefaultEntityType == (int)EntityBaseType.Customer)
        {
          return Language.Translate(37744);
        }
        else if (this._presenter.Manager.DefaultEntityType == (int)EntityBaseType.Supplier)
        {
          return Language.Translate(37745);
        }
        else
        {
          return Language.Translate(42270);
        }
      }
    }

    public string ExtraDocReference
    {
      // The value is read straight from the document, without going through the manager.
      get { return this._presenter.CurrentDocument.ExtraDocReference; }
      set
      {
        bool flag = true;
        // Only suppliers are checked for duplicates. Other entity types always store the value.
        if (this._defaultEntityType == (int)EntityBaseType.Supplier)
        {
          flag = !this.VerifyExtraDocReferenceExist(this._presenter.CurrentDocument.EntityId, value, ((Document)this._presenter.CurrentDocument).Type);
        }

        // A duplicate reference is rejected and not stored, even if the user chose to open the
        // existing document.
        if (flag)
        {
          this._presenter.CurrentDocument.ExtraDocReference = value;
          this.RaisePropertyChanged("ExtraDocReference");
        }
      }
    }

    /// <summary>
    /// Asks the sales provider whether the entity already has a document of this type with the same
    /// external reference. If one exists, the user may load it, which goes through SelectedManualCA
    /// and its permission check. Returns true whenever a duplicate exists, whatever the user
    /// answers.
    /// </summary>
    public bool VerifyExtraDocReferenceExist(string entityKeyid, string extraDocReference, int documentTypeId)
    {
      SalesDocumentProvider slsProvider = new SalesDocumentProvider();
      DocumentIdentifier docId = slsProvider.AlreadyExistExtraDocReference(entityKeyid, extraDocReference, documentTypeId);
      if (docId != null)
      {
        if (MessageDispatcher.Show(Language.Translate(33815), Language.Translate(33805), MessageButton.YesNo, MessageImage.Question) == MessageResult.Yes)
        {
          ManualCheckingAccount oManualCheckingAccount = new ManualCheckingAccountProvider().Get(docId.Type, docId.Series, docId.Number);
          if (oManualCheckingAccount != null)
          {
            this.SelectedManualCA = oManualCheckingAccount;
          }
        }
      }

      return docId != null;
    }

    public string DocTypeCheckingAccountFlow
    {
      get
      {
        // Returns an empty string for any flow value other than the Debit and Credit entries added
        // in LoadVars.
        if (this._checkingAccountType != null && this._checkingAccountType.ContainsKey(this._presenter.Manager.CheckingAccountFlow))
        {
          return this._checkingAccountType[this._presenter.Manager.CheckingAccountFlow];
        }

        return "";
      }
    }

    public ManualCheckingAccount LinkedDoc
    {
      get { return this._linkedDoc; }
    }

    public EntityPresenter AccountPresenter
    {
      get
      {
        // Builds a new EntityPresenter on every read, using the manager's DefaultEntityType.
        return new EntityPresenter((int)this._presenter.Manager.DefaultEntityType);
      }
    }

    public List<PaymentModeBE> PaymentModeList
    {
      get { return GlobalVars.GlobalListPaymentMode; }
    }

    public List<UserBE> ListSellers
    {
      get
      {
        // Excludes users with the plain User profile and inactive users. The cached global
        // employee list is preferred when it is loaded.
        List<UserBE> lVendedores = new List<UserBE>();
        if (GlobalVars.GlobalListEmployee != null)
        {
          lVendedores.AddRange(GlobalVars.GlobalListEmployee.Where(x => x.Profile != UserProfile.User && x.Inactive == false));
          return lVendedores;
        }

        UserProvider provider = new UserProvider();

        try
        {
          // When the list is not cached, the provider is queried. Any exception gives an empty
          // list, so the sellers combo stays empty instead of failing.
          lVendedores.AddRange(provider.GetAll().Where(x => x.Profile != UserProfile.User && x.Inactive == false));
          return lVendedores;
        }
        catch
        {
          return new List<UserBE>();
        }
      }
    }

    public ObservableCollection<Column> Columns
    {
      get { return this._columns; }
    }

    public ManualCheckingAccount SelectedManualCA
    {
      get
      {
        return this._presenter.CurrentDocument;
      }

      set
      {
        // Without edit permission for the document's type, the selection is refused and the
        // current document stays loaded.
        if (!SystemSettings.CurrentUser.CheckActionPermission(value.TypeEntity, DocAction.Edit))
        {
          MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32275), Language.Translate(40880));
          return;
        }

        // The manager receives a clone, so edits made before saving do not alter the instance held
        // in ManualCAData.
        this._presenter.Manager.CurrentDocument = value.Clone();

        // Clears an entity-bound registry left from the previous document, and then loads this
        // document's stored extra-table reference.
        this.ResetExtraTableRegistries();
        this.LoadDocumentExtraFieldReference();

        // LoadVars fills the series list from GetDocumentSeriesListForNew. When the loaded
        // document's series is not in it, the list is replaced by GetDocumentSeriesList so the
        // combo can show the series.
        if (this._documentSeriesList.Where(x => x.Id == ((Document)this._presenter.CurrentDocument).Series).Count() == 0)
        {
          this._documentSeriesList = this._presenter.GetDocumentSeriesList();
          this.RaisePropertyChanged("DocumentSeriesList");
        }

        base.SetModel(this._presenter.Manager.CurrentDocument);

        RaiseProperties();
      }
    }

    /// <summary>
    /// gets or sets Manual CA data
    /// </summary>
    public List<ManualCheckingAccount> ManualCAData
    {
      get { return this._manualCAData; }
      set { this._manualCAData = value; }
    }

    /// <summary>
    /// gets Checking Account tyoes
    /// </summary>
    public Dictionary<int, string> CheckingAccountType
    {
      get
      {
        return this._checkingAccountType;
      }
    }

    /// <summary>
    /// gets command ExecuteSave
    /// </summary>
    public DelegateCommand<CommandParameter> ExecuteSave
    {
      get { return this._save; }
    }

    /// <summary>
    /// gets or sets document types list
    /// </summary>
    public List<XConfigDocumentsTypesBE> DocumentTypesList
    {
      get { return this._documentsTypesList; }
      set
      {
        // A null assignment is ignored, so the list is never cleared through this setter.
        if (value != null)
        {
          SetProperty(ref this._documentsTypesList, value, "DocumentsTypesList");
        }
      }
    }

    /// <summary>
    /// gets or sets DocumentSeriesList
    /// </summary>
    public List<XConfigDocumentsSeriesBE> DocumentSeriesList
    {
      get { return this._documentSeriesList; }
      set
      {
        // A null assignment is ignored, so the list is never cleared through this setter.
        if (value != null)
        {
          SetProperty(ref this._documentSeriesList, value, "DocumentSeriesList");
        }
      }
    }

    /// <summary>
    /// gets globalEntitiesList
    /// </summary>
    public List<Entity> GlobalEntityList
    {
      get
      {
        // The entity type filters the global list: customers, suppliers, or for -1 every entity
        // that is neither. Any other type gets the whole global list itself rather than a copy.
        if (this._presenter.Manager.DefaultEntityType == (int)EntityBaseType.Customer)
        {
          return GlobalVars.GlobalListEntity.Where(x => x.IsCustomer == true).ToList();
        }
        else if (this._presenter.Manager.DefaultEntityType == (int)EntityBaseType.Supplier)
        {
          return GlobalVars.GlobalListEntity.Where(x => x.IsSuplier == true).ToList();
        }
        else if (this._presenter.Manager.DefaultEntityType == -1)
        {
          return GlobalVars.GlobalListEntity.Where(x => (int)x.EntityType != (int)EntityBaseType.Customer && (int)x.EntityType != (int)EntityBaseType.Supplier).ToList();
        }

        return GlobalVars.GlobalListEntity;
      }
    }

    #region Private members
    /// <summary>
    /// Load Vars method
    /// </summary>
    private void LoadVars()
    {
      this._initialDate = DateTime.Now.AddMonths(-1);
      this._finalDate = DateTime.Now;

      this._checkingAccountType = new Dictionary<int, string>();

      // Exactly two flows are labelled, Debit and Credit.
      this._checkingAccountType.Add((int)CheckingAccountFlow.Debit, Language.Translate(13040));
      this._checkingAccountType.Add((int)CheckingAccountFlow.Credit, Language.Translate(13039));

      this._documentSeriesList = this._presenter.GetDocumentSeriesListForNew();

      this._documentsTypesList = this._presenter.GetDocumentsTypesList(this._defaultEntityType);

      // Columns are ordered by switch. Identifier, entity id, entity name, external reference,
      // creation date and due date take positions 0 to 5, and observation takes 7. Amount and key
      // columns are hidden at 8, and every other column is placed at 8 but left visible.
      this._columns = typeof(ManualCheckingAccount).GetColumns();
      foreach (Column col in this._columns)
      {
        switch (col.FieldName)
        {
          case "Type":
          case "Number":
          case "Series":
          case "PaidAmount":
          case "TypeEntity":
          case "TotalAmount":
          case "NumbersCopies":
          case "TotalTaxAmount":
          case "TotalNetAmount":
          case "GrossTotalAmount":
          case "HoldingTaxAmount":
          case "PaidAmountExtended":
          case "TotalAmountExtended":
          case "GrossTotalNetAmount":
          case "HoldingTaxPercentage":
            col.VisibleIndex = 8;
            col.Visible = false;
            break;
          case "DocumentIdentifier":
            col.VisibleIndex = 0;
            break;
          case "EntityId":
            col.VisibleIndex = 1;
            break;
          case "EntityName":
            col.VisibleIndex = 2;
            break;
          case "ExtraDocReference":
            col.VisibleIndex = 3;
            break;
          case "CreateDate":
            col.VisibleIndex = 4;
            break;
          case "DueDate":
            col.VisibleIndex = 5;
            break;
          case "Observation":
            col.VisibleIndex = 7;
            break;
          default:
            col.VisibleIndex = 8;
            break;
        }
      }

      // Loads ManualCAData for the initial one-month range, then the entity extra-field
      // configuration.
      this.RefreshData(null);
      EntityExtraFieldHelper.Load(this);
    }

    /// <summary>
    /// Create a menu for manual checking account
    /// </summary>
    private void CreateMenu()
    {
      // Each button's action string is what CanExecute switches on: "delete" goes to CanDelete,
      // "close" is allowed only when not Linked, and other actions are always enabled. Print and
      // preview both call PrintDocument and differ only by action.
      this._menu = new MenuGroups();
      this._menu.Caption = Language.Translate(37746);

      MenuGroup gpGeneral = new MenuGroup("General", Language.Translate(37747));
      MenuGroup gpAdd = new MenuGroup("Add", Language.Translate(37773));
      gpAdd.Items.Add(this.CreateMenuButton("new", Language.Translate(37774), "new", "16x16/new.png", "32x32/new.png", this.NewEntity));
      gpAdd.Items.Add(this.CreateMenuButton("delete", Language.Translate(37775), "delete", "16x16/delete.png", "32x32/delete.png", this.DeleteEntity));

      MenuGroup gpData = new MenuGroup("data", Language.Translate(37784));
      gpData.Items.Add(this.CreateMenuButton("refresh", Language.Translate(37776), "refresh", "16x16/execute.png", "32x32/execute.png", this.RefreshData));
      gpData.Items.Add(this.CreateMenuButton("import", Language.Translate(41347), "import", "16x16/invoice.png", "32x32/invoice.png", this.ImportData));

      MenuGroup gpPrint = new MenuGroup("Print", Language.Translate(31104));
      gpPrint.Items.Add(this.CreateMenuButton("print", Language.Translate(31105), "print", "16x16/print.png", "32x32/print.png", this.PrintDocument));
      gpPrint.Items.Add(this.CreatePrintPreviewButton(
        this.CreateMenuButton("preview", Language.Translate(31106), "preview", "16x16/print_preview.png", "32x32/print_preview.png", this.PrintDocument)));

      MenuGroup gpReports = new MenuGroup("ManualCCReports", Language.Translate(38011));
      //Report Site
      gpReports.Items.Add(this.CreateMenuButton("CustomerCheckingAccount", Language.Translate(38010), new CommandParameter(typeof(ManualCheckingAccountReport)), "16x16/report_open.png", "32x32/report_open.png", this.ShowReportView));

      MenuGroup gpConfigurations = new MenuGroup("Configurations", Language.Translate(30102));
      // ViewId is passed as ExtraData, which ShowPanelsConfiguration requires to be non-null.
      gpConfigurations.Items.Add(this.CreateMenuButton("PanelConfig", Language.Translate(30413), new CommandParameter("PanelConfig") { ExtraData = this.ViewId }, "16x16/window_gear.png", "32x32/panel_config.png", this.ShowPanelsConfiguration));

      MenuGroup gpClose = new MenuGroup("Close", Language.Translate(31108));
      gpClose.Items.Add(this.CreateMenuButton("close", "", "close", "16x16/close_window.png", "32x32/close_window.png", this.CloseView));

      gpGeneral.Items.Add(gpAdd);
      gpGeneral.Items.Add(gpData);
      gpGeneral.Items.Add(gpPrint);
      gpGeneral.Items.Add(gpReports);
      gpGeneral.Items.Add(gpConfigurations);
      gpGeneral.Items.Add(gpClose);

      this._menu.Items.Add(gpGeneral);
    }

    /// <summary>
    /// Raises the properties.
    /// </summary>
    public void RaiseProperties()
    {
      this.RaisePropertyChanged("Type");
      this.RaisePropertyChanged("Number");
      this.RaisePropertyChanged("Series");
      this.RaisePropertyChanged("Amount");
      this.RaisePropertyChanged("DueDate");
      this.RaisePropertyChanged("AccountId");
      this.RaisePropertyChanged("EntityName");
      this.RaisePropertyChanged("SalesmanId");
      this.RaisePropertyChanged("SalesmanName");
      this.RaisePropertyChanged("CreateDate");
      this.RaisePropertyChanged("TotalAmount");
      this.RaisePropertyChanged("Observations");
      this.RaisePropertyChanged("PaymentModeId");
      this.RaisePropertyChanged("EntityCaption");
      this.RaisePropertyChanged("ExtraDocReference");
      this.RaisePropertyChanged("ItemQuantityDecimalMask");
      this.RaisePropertyChanged("DocTypeCheckingAccountFlow");
      this.RaisePropertyChanged("Model");
    }

    /// <summary>
    /// Does nothing unless SetLinkedDocument stored a document. A linked document missing from the
    /// list by Guid is appended, so the grid can show it before it is selected through
    /// SelectedManualCA.
    /// </summary>
    public void CheckLinkedDock()
    {
      if (this.LinkedDoc != null)
      {
        if (this._manualCAData.FirstOrDefault(x => x.Guid.Equals(this.LinkedDoc.Guid)) == null)
        {
          this._manualCAData.Add(this.LinkedDoc);
          this.RaisePropertyChanged("ManualCAData");

          if (this.ManualCADataChanged != null)
          {
            this.ManualCADataChanged(this, EventArgs.Empty);
          }
        }

        this.SelectedManualCA = this.LinkedDoc;
        this.RaisePropertyChanged("SelectedManualCA");
      }
    }

    public void EditCustomerInfo()
    {
      // Opens the customer view only when the document has both an Entity object and a non-empty
      // EntityId.
      if (this._presenter.Manager.CurrentDocument.Entity != null && !string.IsNullOrEmpty(this._presenter.Manager.CurrentDocument.EntityId))
      {
        CustomerViewModel customerViewModel = new CustomerViewModel();

        // Links this view model's AccountId with the customer view model's KeyId through the base
        // LinkTo before the view is shown.
        base.LinkTo(customerViewModel, "AccountId", "KeyId", false);
        Views.ShowEntityView(customerViewModel, this._presenter.Manager.CurrentDocument.Entity);
      }
    }
    #endregion

    #region Overrides
    /// <summary>
    /// Reinitialises the manager with a new document for the default entity type. A new document
    /// usually holds no extra reference, so the extra-table selection returns to the placeholder.
    /// </summary>
    private void InitializeNewDocument()
    {
      this._presenter.Manager.Init(true, this._defaultEntityType);
      this.LoadDocumentExtraFieldReference();
      this.RaiseProperties();
    }

    /// <summary>
    /// Checks run in order and the first match sets the message. The creation date must fall within
    /// the series' date window, where a FinalDate of MinValue means the window has no end. Then the
    /// due date must not precede the creation date, and the amount must be positive. Consultation
    /// mode, or a new document without create permission, overrides any earlier message.
    /// </summary>
    public bool CanSave(out string error)
    {
      error = string.Empty;

      // Only the date parts are compared. If a series starts on day 10 and the document is dated
      // day 5, the series-start message is returned.
      if (this._presenter.CurrentDocument.CreateDate.Date < this._presenter.CurrentDocument.SeriesEntity.InitialDate.Date)
      {
        error = Language.Translate(45784);
      }
      else if (this._presenter.CurrentDocument.SeriesEntity.FinalDate != DateTime.MinValue && this._presenter.CurrentDocument.CreateDate.Date > this._presenter.CurrentDocument.SeriesEntity.FinalDate.Date)
      {
        error = Language.Translate(45785); 
      }
      else if (this.CreateDate > this.DueDate)
      {
        error = Language.Translate(37748);
      }
      else if (this.DueDate < this.CreateDate)
      {
        error = Language.Translate(37749);
      }
      else if (this.Amount <= 0)
      {
        error = Language.Translate(37750);
      }

      if (GlobalVars.ConsultationMode)
      {
        error = Language.Translate(37298);
      }
      else if (this._presenter.CurrentDocument.IsNew && (!SystemSettings.CurrentUser.CheckActionPermission(this._presenter.CurrentDocument.TypeEntity, DocAction.New)))
      {
        error = Language.Translate(39165);
      }

      return string.IsNullOrEmpty(error);
    }

    /// <summary>
    /// Always succeeds here; the real delete conditions are checked and reported inside
    /// DeleteEntity.
    /// </summary>
    public bool CanDelete(out string error)
    {
      error = string.Empty;

      return string.IsNullOrEmpty(error);
    }
    #endregion

    #region Events

    /// <summary>
    /// Opens or activates a report view whose type comes from Parameter1. The two sales report
    /// types also take an EDocumentType from ExtraData; the menu here passes
    /// ManualCheckingAccountReport, so the single-argument constructor is used.
    /// </summary>
    private void ShowReportView(CommandParameter Param)
    {
      if (Param.Parameter1 == null)
      {
        MessageDispatcher.Show(Language.Translate(32287));
        return;
      }

      ViewFactory view = Services.ViewFactoryService.GetService<ReportViewModel>();

      if (view != null)
      {
        ReportViewModel viewModel = null;
        if ((Param.Parameter1 == typeof(IssuedSalesReport)) || (Param.Parameter1 == typeof(DetailSalesReport)))
        {
          viewModel = new ReportViewModel(Param.Parameter1, (EDocumentType)Param.ExtraData);
        }
        else
        {
          viewModel = new ReportViewModel(Param.Parameter1);
        }
        ReportBase report = (ReportBase)viewModel.BaseModel;

        // Links the report's "Customer" with this view model's "MasterViewData" through the base
        // LinkTo before its parameters are built.
        base.LinkTo(viewModel, "Customer", "MasterViewData", false);

        ReportParameterFactory rpParams = new ReportParameterFactory(report, this);

        //Check if has parameters
        if (report.HasParameters())
        {
          rpParams.CreateParameters();
        }
        else
        {
          rpParams.CreateDynamicParameters();
        }

        // A new view is created when both the report and the user's preferences allow multiple
        // views, or when no view with that id exists. Otherwise the existing view is activated.
        if ((viewModel.AllowMultipleInstances && SystemSettings.CurrentUser.Preferences.AllowMultipleViews)
          || !view.ViewManager.ViewExists(viewModel.ViewId))
        {
          view.CreateOrAppendView(viewModel).Show();
        }
        else
        {
          view.ViewManager.ShowView(viewModel.ViewId);
        }

        // Reports that do not generate on their own are refreshed once here.
        if (!report.AutoGenerate)
        {
          viewModel.Refresh(null);
        }
      }
    }

    /// <summary>
    /// Set Linked Document
    /// </summary>
    /// <param name="document"></param>
    public void SetLinkedDocument(ManualCheckingAccount document)
    {
      // A null document clears the link. A document without edit permission is refused with a
      // warning, and the previous link is kept.
      if (document != null && !SystemSettings.CurrentUser.CheckActionPermission(document.TypeEntity, DocAction.Edit))
      {
        MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32275), Language.Translate(40880));
        return;
      }

      this._linkedDoc = document;
    }

    /// <summary>
    /// Print preview button in the document menu
    /// </summary>
    /// <param name="button">Button</param>
    /// <returns>The button with captions</returns>
    private MenuButton CreatePrintPreviewButton(MenuButton button)
    {
      // Appends the caption of the PreviewLayout shortcut to the button caption.
      button.Caption += RalnoRa.GC.Core.Utils.Utils.GetCommandShortcutCaption(WindowTypes.None, "PreviewLayout");
      return button;
    }

    /// <summary>
    /// Opens the panels configuration
    /// </summary>
    /// <param name="parameter">Command parameter</param>
    public void ShowPanelsConfiguration(CommandParameter parameter)
    {
      // Opens the panel configuration only when ExtraData carries a view id.
      if (parameter != null && parameter.ExtraData != null)
      {
        MainWindowViewModel.ShowPanelConfiguration(this, parameter.ExtraData);
      }
    }
    #endregion

    #region Implements
    /// <summary>
    /// New Entity Method
    /// </summary>
    /// <param name="param">CommandParameter param for Menu</param>
    public override void NewEntity(CommandParameter param)
    {
      // The manager is reset before OnDocumentInitialized is raised, so listeners see the fresh
      // document; the base then starts new extra-field registries.
      this.InitializeNewDocument();
      if (OnDocumentInitialized != null)
      {
        OnDocumentInitialized(this, EventArgs.Empty);
      }

      base.NewExtraFieldsRegistries();
    }

    /// <summary>
    /// Save Entity
    /// </summary>
    /// <param name="param">CommandParameter for Menu</param>
    public override void SaveEntity(CommandParameter param)
    {
      string error = string.Empty;
      // Short-circuit order means a CanSave message is shown as is, and presenter validation runs
      // only after CanSave passes.
      if (this.CanSave(out error) && this._presenter.Validate(out error))
      {
        #region Extra
        FunctionResponse response = this.Validate(param);
        // The free-table registry values are refreshed before SetDocumentExtraFieldReference
        // copies them into CustomValues. Both writes happen before the two extra-table checks, so
        // the document already carries the reference even when those checks fail.
        this.UpdateExtraTablesValues();
        this.SetDocumentExtraFieldReference();

        FunctionResponse extraTableRefResponse = this.ValidateHeaderExtraTableReference();
        FunctionResponse extraTableValueRefResponse = this.ValidateHeaderRelatedExtraTableAndValue(false);
        // Any failing check fails the whole save, and the response is reported through
        // OnResponseUnsuccess.
        response.Success = response.Success && extraTableRefResponse.Success && extraTableValueRefResponse.Success;
        #endregion

        if (response.Success)
        {
          // For the client country code 244 and advancement document types, the paid amount is set
          // to the full total before saving. Declining the payment details dialog aborts the save
          // without any message.
          if (SolroMex.ClientCountryCode == 244 && ((Document)this._presenter.CurrentDocument).TypeEntity.IsAdvancement)
          {
            ((Document)this._presenter.CurrentDocument).PaidAmount = ((Document)this._presenter.CurrentDocument).TotalAmount;
            if (!this._presenter.ShowPaymentDetails())
            {
              return;
            }
          }

          response = this._presenter.Save();
          if (response.Success)
          {
            // The print offer comes before OnEntitySaved, while the saved document is still the
            // current one; printing uses action "print", which needs a saved document.
            if (MessageDispatcher.Show(Language.Translate(34072), Language.Translate(41833), MessageButton.YesNo, MessageImage.Question, MessageResult.Yes) == MessageResult.Yes)
            {
              this.PrintDocument(new CommandParameter("print"));
            }

            this.OnResponseSuccess();

            this.OnEntitySaved(this._presenter.Manager.CurrentDocument);

            this.RefreshData(null);
            // After a successful save, the list is reloaded and a blank document replaces the
            // saved one.
            this.NewEntity(null);
          }
          else
          {
            OnResponseUnsuccess(response);
          }
        }
        else
        {
          OnResponseUnsuccess(response);
        }
      }
      else
      {
        MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(37751), error);
      }
    }

    /// <summary>
    /// Delete Entity
    /// </summary>
    /// <param name="param">CommandParameter param for Menu</param>
    public override void DeleteEntity(CommandParameter param)
    {
      bool answer = true;
      // Checks run in order: unsaved, already deleted, has receipts. The first match shows its
      // warning and cancels the delete.
      if (this._presenter.CurrentDocument.IsNew)
      {
        MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(37751), Language.Translate(37757));
        answer = false;
      }
      else if (this._presenter.CurrentDocument.Deleted)
      {
        MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(37751), Language.Translate(37758));
        answer = false;
      }
      else if (this._presenter.HasReceipts())
      {
        MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(37751), Language.Translate(37754));
        answer = false;
      }

      if (answer && MessageDispatcher.Show(Language.Translate(37755), Language.Translate(37756), MessageButton.YesNo, MessageImage.Question, MessageResult.Yes) == MessageResult.Yes)
      {
        // The reason the presenter collects is stored on the document before Delete, so the delete
        // carries it.
        string reason = this._presenter.OnDocumentStatusReasonRequest();
        this._presenter.Manager.CurrentDocument.StatusReason = reason;

        if (this._presenter.Delete())
        {
          base.DeleteExtraFieldsRegistries();
          this.RefreshData(null);
          // Resets to a new document without raising OnDocumentInitialized, unlike NewEntity.
          this.InitializeNewDocument();
        }
        else
        {
          MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(37751), Language.Translate(37759));
        }
      }
    }

    /// <summary>
    /// Close View
    /// </summary>
    /// <param name="param">CommandParameter param for Menu</param>
    private void CloseView(CommandParameter param)
    {
      base.RaiseViewClosureRequest(false);
    }

    private void ImportData(CommandParameter param)
    {
      if (this.ShowSwiftImportRequest != null)
      {
        this.ShowSwiftImportRequest(this, EventArgs.Empty);
      }

      // Refreshes after the handler returns, whether or not a handler is attached.
      this.RefreshData(null);
    }

    /// <summary>
    /// The "print" action needs a saved document and uses the layout options chosen in the main
    /// window's dialog. Any other action, such as preview, builds one option from the document
    /// type's instance count and layout. A Handled flag of false cancels the call.
    /// </summary>
    public void PrintDocument(CommandParameter param)
    {
      PrintLayoutOptsRequestEventArgs args = null;
      LayoutPresenter layoutTmp = new LayoutPresenter();
      List<string> mailSelectionList = null;
      bool bSendToAll = false;

      if (param.Action == "print")
      {
        if (this._presenter.CurrentDocument.IsNew)
        {
          MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33799), Language.Translate(33800));
          return;
        }

        args = MainWindowViewModel.OnPrintLayoutOptsRequest(this.ModelType, this._presenter.CurrentDocument, this, 0);
      }
      else
      {
        args = new PrintLayoutOptsRequestEventArgs(this.ModelType.GetLayoutPath());
        args.Handled = true;
        args.PrintLayoutOpts = new List<PrintLayoutOpt>();
        Guid result;
        PrintLayoutOpt opt = new PrintLayoutOpt(this._presenter.CurrentDocument.TypeEntity.Instances);
        // The type's ReportLayout is used only when it parses as a non-empty Guid. Otherwise the
        // default layout for ManualCheckingAccount is loaded.
        if (Guid.TryParse(this._presenter.CurrentDocument.TypeEntity.ReportLayout, out result) && result != default(Guid))
        {
          opt.Layout = layoutTmp.GetLayout(result);
        }
        else
        {
          opt.Layout = layoutTmp.GetLayout(typeof(ManualCheckingAccount));
        }

        args.PrintLayoutOpts.Add(opt);
      }

      if (!args.Handled)
      {
        return;
      }

      // Entity is captured before the loop and restored after it, and also in the catch. Whatever
      // the print and export calls leave in Entity is put back to its earlier value.
      Entity entity = this._presenter.CurrentDocument.Entity;
      try
      {
        for (int i = 0; i < args.PrintLayoutOpts.Count; i++)
        {
          Layout layout = args.PrintLayoutOpts[i].Layout;
          PrintingSetting setting = args.PrintLayoutOpts[i].ToSettings();
          if (param.Action == "print")
          {
            // Layouts without content are filled before printing or exporting. The local layout
            // used for PrintEngine was taken before this step.
            if (args.PrintLayoutOpts[i].Layout.Content == null)
            {
              Layout content = args.PrintLayoutOpts[i].Layout;
              layoutTmp.FillContent(ref content);
              args.PrintLayoutOpts[i].Layout = content;
            }

            if (args.PrintLayoutOpts[i].PrintToPrinter)
            {
              setting.PrintMode = RalnoRa.Utils.Printing.PrintingMode.Printing;
              PrintEngine.Print(this._presenter.CurrentDocument, layout, setting);
            }

            if (args.PrintLayoutOpts[i].SendToMail || args.PrintLayoutOpts[i].PrintToPdf)
            {
              // Mail addresses are requested at most once per call through bSendToAll. When no
              // handler is attached, the list stays null; when the handler leaves Handled false,
              // the list is empty.
              if (args.PrintLayoutOpts[i].SendToMail && !bSendToAll)
              {
                //Request email selection
                if (this.RequestMailSelection != null)
                {
                  RequestMailSelectionEventArgs mailArgs = new RequestMailSelectionEventArgs(this._presenter.CurrentDocument.Entity);
                  this.RequestMailSelection(this, mailArgs);
                  if (mailArgs.Handled)
                  {
                    mailSelectionList = mailArgs.ListMailSelection;
                  }
                  else
                  {
                    mailSelectionList = new List<string>();
                  }
                }

                bSendToAll = true;
              }

              this._presenter.CurrentDocument.EmailOrExportDocument(args.PrintLayoutOpts[i], this, null, mailSelectionList);
            }
          }
          else
          {
            // Preview mode sends each layout to the print engine with the Preview mode set.
            setting.PrintMode = RalnoRa.Utils.Printing.PrintingMode.Preview;
            PrintEngine.Print(this._presenter.CurrentDocument, layout, setting);
          }
        }

        bSendToAll = false;
        this._presenter.CurrentDocument.Entity = entity;
      }
      catch (Exception x)
      {
        this._presenter.CurrentDocument.Entity = entity;
        string message = Language.Translate(30393);
        // Any exception from printing or exporting is shown as a translated title followed by the
        // exception message.
        MessageDispatcher.Show(message + ": " + x.Message, message, MessageButton.OK, MessageImage.Error, MessageResult.OK);
      }
    }

    private void RefreshData(CommandParameter param)
    {
      // Reloads by the current InitialDate and FinalDate and the default entity type, replacing
      // the whole list.
      this._manualCAData = this._presenter.GetAll(this.InitialDate, this.FinalDate, this._defaultEntityType);
      this.RaisePropertyChanged("ManualCAData");
    }
    #endregion

    #region Properties
    public override string Title
    {
      get
      {
        return Language.Translate(37760);
      }
    }

    public override Type ModelType
    {
      get { return typeof(ManualCheckingAccount); }
    }

    public override MenuGroups Menu
    {
      // The menu is built on first access only.
      get { if (this._menu == null) this.CreateMenu();
        return this._menu;
      }
    }

    public override object BaseModel
    {
      get { return this.Model; }
    }

    public override PresenterBase BasePresenter
    {
      get { return this._presenter; }
    }

    public override ManualCheckingAccount Model
    {
      get { return this._presenter.Manager.CurrentDocument; }
    }

    public override PresenterBase<ManualCheckingAccount> Presenter
    {
      get { return this._presenter; }
    }

    protected override bool CanExecute(CommandParameter param)
    {
      // A null parameter is always executable.
      if (param != null)
      {
        string error;
        switch (param.Action)
        {
          case "save":
            return this.CanSave(out error);
          case "delete":
            return this.CanDelete(out error);
          case "close":
            return !this.Linked;
          default:
            return true;
        }
      }
      else
      {
        return true;
      }
    }

    /// <summary>
    /// Whole-object check for IDataErrorInfo, using the date and amount rules. Once
    /// _headerPresenter is set, the string from the extra-table validation replaces whatever those
    /// checks produced; it is called with canShowErrorMsg true.
    /// </summary>
    public string Error
    {
      get
      {
        string error = string.Empty;

        if (this.CreateDate > this.DueDate)
        {
          error = Language.Translate(37748);
        }
        else if (this.DueDate < this.DueDate)
        {
          error = Language.Translate(37749);
        }
        else if (this.Amount <= 0)
        {
          error = Language.Translate(37750);
        }

        #region Extra
        if (this._headerPresenter)
        {
          error = this.ValidateHeaderRelatedExtraTableAndValue(true).ShowErrorMessage(false, false);
        }
        #endregion

        return error;
      }
    }

    /// <summary>
    /// Per-field checks for IDataErrorInfo; field names not handled below yield an empty string.
    /// </summary>
    public string this[string columnName]
    {
      get
      {
        string result = string.Empty;

        switch (columnName)
        {
          case "CreateDate":
            if (this.CreateDate > this.DueDate)
            {
              result = Language.Translate(37748);
            }

            break;
          case "DueDate":
            if (this.DueDate < this.CreateDate)
            {
              result = Language.Translate(37749);
            }

            break;
          case "Amount":
            if (this.Amount <= 0)
            {
              result = Language.Translate(37750);
            }

            break;
          #region Extra
          case "SelectedHeaderRegistryId":
            if (_headerPresenter)
            {
              // Passes false so that only the registry combo is marked, as the validator's
              // documentation describes.
              result = this.ValidateHeaderRelatedExtraTableAndValue(false).ShowErrorMessage(false, false);
            }
            break;
          #endregion
        }

        return result;
      }
    }

    public override bool IsNew
    {
      get { return this._isNew; }
      protected set { this._isNew = value; }
    }

    public override string[] BindingEntityKeysValues
    {
      get
      {
        // Keys binding by the document Guid; with no document it yields a single empty string.
        if (this.Model != null)
        {
          return new string[] { this.Model.Guid.ToString() };
        }

        return new string[] { string.Empty };
      }
    }

    /// <summary>
    /// Offers only document types whose InvoiceType is "CC", as a new list on each read.
    /// </summary>
    private IEnumerable<object> GetAllowedValues()
    {
      return new List<object>(GlobalVars.GlobalListXConfigDocumentsTypes.Where(x => x.InvoiceType.Equals("CC")));
    }

    /// <summary>
    /// The property filter lists XConfigDocumentsTypesBE items, shows Description, and matches
    /// their KeyId against the document's TypeEntity.KeyId.
    /// </summary>
    public override Type PropertyType
    {
      get
      {
        return typeof(XConfigDocumentsTypesBE);
      }
    }

    public override string PropertyPath
    {
      get { return "TypeEntity.KeyId"; }
    }

    public override Type PropertyValueType
    {
      get { return typeof(string); }
    }

    public override bool AllowPropertyFilter
    {
      get { return true; }
    }

    public override string PropertyDescription
    {
      get { return Language.Translate(33864); }
    }

    public override string PropertyValueMember
    {
      get { return "KeyId"; }
    }

    public override string PropertyDisplayMember
    {
      get { return "Description"; }
    }

    public override IEnumerable<object> AllowedPropertyValues
    {
      get { return this.GetAllowedValues(); }
    }

    protected override bool AllowExtraFieldsConfig
    {
      get { return true; }
    }

    #region Extra
    public ExtraFieldRegistryType RegistryType
    {
      get { return ExtraFieldRegistryType.MasterEntity; }
    }

    /// <summary>
    /// The id is pushed into the selected registry when it differs: a registry with Id 0 becomes Id
    /// 17 when 17 is picked.
    /// </summary>
    public int SelectedHeaderRegistryId
    {
      get { return _selectedHeaderRegistryId; }

      set
      {
        this._selectedHeaderRegistryId = value;
        if (this._selectedHeaderRelatedRegistry != null && this._selectedHeaderRegistryId != this._selectedHeaderRelatedRegistry.Id)
        {
          this._selectedHeaderRelatedRegistry.Id = this._selectedHeaderRegistryId;
        }

        RaisePropertyChanged("SelectedHeaderRegistryId");
      }
    }

    public ExtraFieldsRegistry SelectedHeaderRelatedRegistry
    {
      get { return _selectedHeaderRelatedRegistry; }

      set
      {
        // Keeps the id in step, using 0 when the registry is null; this also raises the id
        // notification.
        this._selectedHeaderRelatedRegistry = value;

        if (this._selectedHeaderRelatedRegistry != null)
        {
          this.SelectedHeaderRegistryId = this._selectedHeaderRelatedRegistry.Id;
        }
        else
        {
          this.SelectedHeaderRegistryId = 0;
        }

        RaisePropertyChanged("SelectedHeaderRelatedRegistry");
      }
    }

    public ExtraTablesAndFieldsSettings SelectedHeaderRelatedExtraTable
    {
      get { return _selectedHeaderRelatedExtraTable; }

      set
      {
        // The previous table's Guid is kept so that reselecting the same table keeps the current
        // registry.
        string cachedTableGuid = null;
        if (this._selectedHeaderRelatedExtraTable != null)
        {
          cachedTableGuid = this._selectedHeaderRelatedExtraTable.Guid;
        }

        this._selectedHeaderRelatedExtraTable = value;
        if (this._selectedHeaderRelatedExtraTable != null && this._selectedHeaderRelatedExtraTable.Guid != "-1")
        {
          // Switching tables starts a blank registry with Id 0. A Guid starting "XDfree0" marks a
          // free table and becomes its FieldName; from "XDfree01" to "XDfree02" gives a free
          // registry with FieldName "XDfree02".
          if (this._selectedHeaderRelatedExtraTable.Guid != cachedTableGuid)
          {
            this.SelectedHeaderRelatedRegistry = new ExtraFieldsRegistry()
            {
              Id = 0,
              IsXDfree = this._selectedHeaderRelatedExtraTable.Guid.StartsWith("XDfree0"),
              FieldName = this._selectedHeaderRelatedExtraTable.Guid.StartsWith("XDfree0") ? this._selectedHeaderRelatedExtraTable.Guid : null
            };
          }
        }
        else
        {
          // Null or the placeholder clears the registry and writes the placeholder at index 0
          // directly to the field, so the field is null only when the list is empty.
          this.SelectedHeaderRelatedRegistry = null;

          //Select default value if any
          if (this._extraHeaderTablesSettings != null && this._extraHeaderTablesSettings.Count > 0)
          {
            this._selectedHeaderRelatedExtraTable = this._extraHeaderTablesSettings[0];
          }
        }

        RaisePropertyChanged("SelectedHeaderRelatedExtraTable");
      }
    }

    /// <summary>
    /// Builds a new presenter on each read and may show warnings. Free tables map TypeName to an
    /// instance of XDfree01, XDfree02 or XDfree03, and any other name warns and returns null. Other
    /// tables deserialize their JSON Data into an ExtraFieldsTable and are scoped to the current
    /// account as an Entity.
    /// </summary>
    public ExtraFieldsRegistryPresenter HeaderExtraFieldsRegistryPresenter
    {
      get
      {
        if (this._headerPresenter && this._selectedHeaderRelatedExtraTable != null && this._selectedHeaderRelatedExtraTable.Guid != "-1")
        {
          object obj = null;

          if (this._selectedHeaderRelatedExtraTable.TypeName != null && this._selectedHeaderRelatedExtraTable.TypeName.StartsWith("XDfree0"))
          {
            if (this._selectedHeaderRelatedExtraTable.TypeName.Equals("XDfree01", StringComparison.InvariantCultureIgnoreCase))
            {
              obj = new XDfree01();
            }
            else if (this._selectedHeaderRelatedExtraTable.TypeName.Equals("XDfree02", StringComparison.InvariantCultureIgnoreCase))
            {
              obj = new XDfree02();
            }
            else if (this._selectedHeaderRelatedExtraTable.TypeName.Equals("XDfree03", StringComparison.InvariantCultureIgnoreCase))
            {
              obj = new XDfree03();
            }
            else
            {
              MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33860), Language.Translate(33862));
              return null;
            }

            return new ExtraFieldsRegistryPresenter(this._selectedHeaderRelatedExtraTable.TypeName, obj, obj.GetType());
          }
          else
          {
            ExtraFieldsTable extraTable = JsonConvert.DeserializeObject<ExtraFieldsTable>(this._selectedHeaderRelatedExtraTable.Data);
            if (extraTable != null)
            {
              extraTable.TypeName = this._selectedHeaderRelatedExtraTable.TypeName;

              Type entityType = typeof(Entity);
              // obj is still null at this point, so the account id decides. Without an account, a
              // warning is shown and a presenter with only the table name is returned.
              if (obj == null)
              {
                if (!string.IsNullOrEmpty(this.AccountId))
                {
                  obj = new Entity { KeyId = this.AccountId };
                }
                else
                {
                  MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33860), Language.Translate(42271, EntityCaption));
                  return new ExtraFieldsRegistryPresenter(extraTable.Name, null, null);
                }
              }
              else
              {
                entityType = obj.GetType();
                obj = null;
              }

              return new ExtraFieldsRegistryPresenter(extraTable.GetFullTableName(), obj, entityType);
            }
            else
            {
              // JSON that deserializes to null warns, and the getter then returns null.
              MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33860), Language.Translate(33862));
            }
          }
        }
        else
        {
          // Reached on the first read, while _headerPresenter is still false, and whenever no real
          // table is selected.
          this._headerPresenter = true;
        }

        return null;
      }
    }

    public ObservableCollection<ExtraTablesAndFieldsSettings> ExtraHeaderTablesSettings
    {
      get { return this._extraHeaderTablesSettings; }
    }

    private void UpdateExtraTablesValues()
    {
      // Runs only for free-table registries with a real id. It reloads that record and rebuilds
      // Values from the four fixed fields plus the record's custom values; Dictionary.Add throws
      // if a custom value repeats one of those four keys.
      if (this._selectedHeaderRelatedRegistry != null && this._selectedHeaderRelatedRegistry.IsXDfree && this._selectedHeaderRelatedRegistry.Id != 0)
      {
        XDfreeBE xdFreeObj = new XDfreeProvider(this._selectedHeaderRelatedRegistry.FieldName).Select(this._selectedHeaderRelatedRegistry.Id);
        this._selectedHeaderRelatedRegistry.Values = new Dictionary<string, object>()
        {
          { "TableId", xdFreeObj.TableId },
          { "Id", xdFreeObj.Id },
          { "KeyId", xdFreeObj.KeyId },
          { "Name", xdFreeObj.Name }
        };

        foreach (KeyValuePair<string, object> kvp in xdFreeObj.CustomValues)
        {
          this._selectedHeaderRelatedRegistry.Values.Add(kvp.Key, kvp.Value);
        }
      }
    }

    /// <summary>
    /// Clears the registry only for entity extra tables, whose rows depend on the account;
    /// free-table selections survive a change of account or document.
    /// </summary>
    private void ResetExtraTableRegistries()
    {
      if (this._selectedHeaderRelatedExtraTable != null && this._selectedHeaderRelatedExtraTable.Guid != "-1" && this._selectedHeaderRelatedExtraTable.TypeName == typeof(Entity).Name)
      {
        this.SelectedHeaderRelatedRegistry = null;
      }
    }

    /// <summary>
    /// Writes the selection into the document's CustomValues. The reference goes under the
    /// DocumentExtraFieldReference type name, and each registry value goes under
    /// "ExtraTableReferences.{table}.{key}". For a free table the table part is its type name, so
    /// Name becomes "ExtraTableReferences.XDfree01.Name"; for other tables it is the description.
    /// </summary>
    private void SetDocumentExtraFieldReference()
    {
      DocumentExtraFieldReference xDocRef = new DocumentExtraFieldReference()
      {
        DocGuid = this._presenter.CurrentDocument.Guid.ToString(),
        DetailGuid = string.Empty,
        ExtraTableName = string.Empty,
        ExtraFieldRegistryId = 0
      };

      if (this._selectedHeaderRelatedExtraTable != null && this._selectedHeaderRelatedRegistry != null && this._selectedHeaderRelatedRegistry.Id != 0)
      {
        xDocRef.ExtraTableName = this._selectedHeaderRelatedExtraTable.Description;
        xDocRef.ExtraFieldRegistryId = this._selectedHeaderRelatedRegistry.Id;
        xDocRef.BaseTypeName = this._selectedHeaderRelatedExtraTable.TypeName;

        if (this._presenter.CurrentDocument.CustomValues.ContainsKey(typeof(DocumentExtraFieldReference).Name))
        {
          this._presenter.CurrentDocument.CustomValues[typeof(DocumentExtraFieldReference).Name] = xDocRef;
        }
        else
        {
          this._presenter.CurrentDocument.CustomValues.Add(typeof(DocumentExtraFieldReference).Name, xDocRef);
        }

        string extraTableRefKeyName = this._selectedHeaderRelatedRegistry.IsXDfree ? xDocRef.BaseTypeName : xDocRef.ExtraTableName;
        string dicKey;
        foreach (KeyValuePair<string, object> kvp in this._selectedHeaderRelatedRegistry.Values)
        {
          dicKey = string.Format("ExtraTableReferences.{0}.{1}", extraTableRefKeyName, kvp.Key);

          if (this._presenter.CurrentDocument.CustomValues.ContainsKey(dicKey))
          {
            this._presenter.CurrentDocument[dicKey] = kvp.Value;
          }
          else
          {
            this._presenter.CurrentDocument.CustomValues.Add(dicKey, kvp.Value);
          }
        }
      }
      else if (!this._presenter.CurrentDocument.IsNew)
      {
        if (this._presenter.CurrentDocument.CustomValues.ContainsKey(typeof(DocumentExtraFieldReference).Name))
        {
          this._presenter.CurrentDocument.CustomValues[typeof(DocumentExtraFieldReference).Name] = xDocRef;
        }
        else
        {
          this._presenter.CurrentDocument.CustomValues.Add(typeof(DocumentExtraFieldReference).Name, xDocRef);
        }

        //Delete all key
        foreach (string key in this._presenter.CurrentDocument.CustomValues.Where(pair => pair.Key.Contains("ExtraTableReferences")).Select(pair => pair.Key).ToList())
        {
          this._presenter.CurrentDocument.CustomValues.Remove(key);
        }
      }
    }

    /// <summary>
    /// Reverses SetDocumentExtraFieldReference. The table is found by matching Description to
    /// ExtraTableName, and setting it first gives a blank registry that the stored one then
    /// replaces. When no description matches, FirstOrDefault gives null and the setter falls back
    /// to the placeholder.
    /// </summary>
    private void LoadDocumentExtraFieldReference()
    {
      if (this._presenter.CurrentDocument.CustomValues.ContainsKey(typeof(DocumentExtraFieldReference).Name))
      {
        DocumentExtraFieldReference docRef = (DocumentExtraFieldReference)this._presenter.CurrentDocument.CustomValues[typeof(DocumentExtraFieldReference).Name];

        if (docRef != null)
        {
          this.SelectedHeaderRelatedExtraTable = this._extraHeaderTablesSettings.FirstOrDefault(x => x.Description.Equals(docRef.ExtraTableName));

          if (docRef.BaseTypeName != null && docRef.BaseTypeName.StartsWith("XDfree0"))
          {
            // A free-table registry is rebuilt from the stored id and type name, since its values
            // are reloaded at save time.
            this.SelectedHeaderRelatedRegistry = new ExtraFieldsRegistry() { Id = docRef.ExtraFieldRegistryId, IsXDfree = true, FieldName = docRef.BaseTypeName };
          }
          else
          {
            if (this._presenter.CurrentDocument.CustomValues.ContainsKey(typeof(ExtraFieldsRegistry).Name))
            {
              this.SelectedHeaderRelatedRegistry = (ExtraFieldsRegistry)this._presenter.CurrentDocument.CustomValues[typeof(ExtraFieldsRegistry).Name];
            }
          }
        }
        else
        {
          this.SelectedHeaderRelatedExtraTable = null;
          return;
        }
      }
      else
      {
        // With no stored reference, the selection returns to the placeholder.
        this.SelectedHeaderRelatedExtraTable = null;
      }
    }

    /// <summary>
    /// Required only when at least one real table exists (Count &gt; 1 because of the placeholder)
    /// and the document type sets ExtraTableRequired. Then a placeholder or null table, or a
    /// registry id of 0, fails with one message.
    /// </summary>
    private FunctionResponse ValidateHeaderExtraTableReference()
    {
      FunctionResponse response = new FunctionResponse();
      string errorMessage = Language.Translate(42272);
      response.Success = true;

      //If has extratable then this one is required
      if (this._extraHeaderTablesSettings != null && this._extraHeaderTablesSettings.Count > 1 && this._presenter.CurrentDocument.TypeEntity.ExtraTableRequired)
      {
        if (this._selectedHeaderRelatedExtraTable == null || this._selectedHeaderRelatedExtraTable.Guid == "-1")
        {
          response.Success = false;
        }
        else if (this._selectedHeaderRegistryId == 0)
        {
          response.Success = false;
        }
      }

      if (!response.Success)
      {
        response.ErrorList.Add(errorMessage);
      }

      return response;
    }

    /// <summary>
    /// Adds each of the three free tables whose visibility flag is set in the configuration. Guid
    /// and TypeName are both "XDfree0n", which the prefix checks elsewhere rely on.
    /// </summary>
    private List<ExtraTablesAndFieldsSettings> GetExtraFreeTables()
    {
      List<ExtraTablesAndFieldsSettings> extraTableSettingsList = new List<ExtraTablesAndFieldsSettings>();

      if (GlobalVars.GlobalXConfigBE.OtherConfigurations.VisibleTable1)
      {
        extraTableSettingsList.Add(new ExtraTablesAndFieldsSettings
        {
          Guid = "XDfree01",
          TypeName = typeof(XDfree01).Name,
          AssetsType = AssetsType.FreeTables,
          Description = GlobalVars.GlobalXConfigBE.OtherConfigurations.NameTable1
        });
      }

      if (GlobalVars.GlobalXConfigBE.OtherConfigurations.VisibleTable2)
      {
        extraTableSettingsList.Add(new ExtraTablesAndFieldsSettings
        {
          Guid = "XDfree02",
          TypeName = typeof(XDfree02).Name,
          AssetsType = AssetsType.FreeTables,
          Description = GlobalVars.GlobalXConfigBE.OtherConfigurations.NameTable2
        });
      }

      if (GlobalVars.GlobalXConfigBE.OtherConfigurations.VisibleTable3)
      {
        extraTableSettingsList.Add(new ExtraTablesAndFieldsSettings
        {
          Guid = "XDfree03",
          TypeName = typeof(XDfree03).Name,
          AssetsType = AssetsType.FreeTables,
          Description = GlobalVars.GlobalXConfigBE.OtherConfigurations.NameTable3
        });
      }

      return extraTableSettingsList;
    }

    /// <summary>
    /// Validate if header extra table and registry have a valid value
    /// </summary>
    /// <param name="canShowErrorMsg">When is validated by property[], usually observable collection, if registy value is wrong it marks the combobox box howvert when it is validated using this.Error property, if registry value is wrong it marking both comboboxes</param>
    /// <returns></returns>
    private FunctionResponse ValidateHeaderRelatedExtraTableAndValue(bool canShowErrorMsg)
    {
      FunctionResponse response = new FunctionResponse();
      response.Success = true;
      response.CanShowErrorMessage = false;

      PresenterBase tablePresenter = null;
      if (this._selectedHeaderRelatedExtraTable != null)
      {
        // Reading the presenter property can show warnings and sets _headerPresenter on its first
        // read.
        tablePresenter = this.HeaderExtraFieldsRegistryPresenter;
      }

      // A registry id without a table is an error; canShowErrorMsg decides whether the message is
      // flagged for display.
      if (this._selectedHeaderRelatedExtraTable == null && this._selectedHeaderRegistryId != 0)
      {
        response.ErrorList.Add(Language.Translate(33862));
        response.Success = false;
        response.CanShowErrorMessage = canShowErrorMsg;
      }
      else
      if (tablePresenter != null && tablePresenter is ExtraFieldsRegistryPresenter && this._selectedHeaderRegistryId != 0)
      {
        ExtraFieldsRegistryPresenter regPresenter = (ExtraFieldsRegistryPresenter)tablePresenter;
        object entity;
        Type entityType = null;
        if (regPresenter.GetEntity(out entity, out entityType))
        {
          if (entity is XDfreeBE)
          {
            // Free tables are checked by looking the id up directly; an unknown id fails with the
            // table's description.
            if (new XDfreePresenter(entityType.Name).GetXDfreeById(this._selectedHeaderRegistryId) == null)
            {
              response.ErrorList.Add(Language.Translate(42273, _selectedHeaderRelatedExtraTable.Description));
              response.Success = false;
            }
          }
          else
          {
            // Other tables are read with the entity's key names and values. A row whose first
            // column equals the id as text, say "42" for id 42, is parsed into the registry field
            // directly, without a notification.
            string[] keys = entityType.GetKeys(true).ToArray();
            object[] keyValues = null;
            if (entity != null)
            {
              keyValues = entityType.GetKeysValues(entity, true);
            }

            DataTable dt = regPresenter.GetValues(keys, keyValues);

            if (dt != null)
            {
              bool isFound = false;
              foreach (DataRow row in dt.Rows)
              {
                if (row[0].ToString() == this._selectedHeaderRegistryId.ToString())
                {
                  ExtraFieldsRegistry.TryParse(row.Table.Columns.Cast<DataColumn>().Select(dc => dc.ColumnName).ToArray(),
                                              row.ItemArray,
                                              out var oriRegistry);

                  this._selectedHeaderRelatedRegistry = oriRegistry;
                  isFound = true;
                  break;
                }
              }

              // No matching row fails with a message naming the table.
              if (!isFound)
              {
                response.ErrorList.Add(Language.Translate(42273, _selectedHeaderRelatedExtraTable.Description));
                response.Success = false;
              }
            }
          }
        }
      }

      return response;
    }

    /// <summary>
    /// Gets extra tables
    /// </summary>
    /// <param name="onlyInDocuments">Retrieves only extra tables that allow registry in documents or only extra tables that allow registry in entitites</param>
    /// <returns></returns>
    private List<ExtraTablesAndFieldsSettings> GetEntityExtraTables(string typeName, bool onlyInDocuments)
    {
      List<ExtraTablesAndFieldsSettings> extraTableSettingsList = new List<ExtraTablesAndFieldsSettings>();

      if (GlobalVars.GlobalDictionaryExtraTablesByType.ContainsKey(typeName))
      {
        List<ExtraTablesAndFieldsSettings> list = new ExtraTablesAndFieldsSettingsProvider().GetAll(typeName, AssetsType.ExtraTable, SystemSettings.CurrentUser.Id, SystemSettings.CurrentUser.GroupId, onlyInDocuments);
        for (int i = 0; i < list.Count; i++)
        {
          if (GlobalVars.GlobalDictionaryExtraTablesByType[typeName].ContainsKey(list[i].Description) && GlobalVars.GlobalDictionaryExtraTablesByType[typeName][list[i].Description].AllowMultipleRegistries == onlyInDocuments)
          {
            extraTableSettingsList.Add(list[i]);
          }
        }
      }

      return extraTableSettingsList;
    }
    #endregion
    #endregion
  }
}
