/*
 * Edits one covenant agreement at a time: a header with document type, series, payment mode,
 * periodicity and price type, plus a list of item lines with quantity, unit price and percentage
 * discount. Loading goes through the CovenantsAgreement setter, which stores a JSON deep copy,
 * unpacks PeriodicityValue into the weekday list or the weekly, monthly and yearly fields, and
 * resets the draft line; KeyId and the navigation methods reach it by looking an agreement up by
 * name in the presenter's list. Item lines are staged in a draft CovenantAgreementItem, priced by
 * UpdatePrices or by tax rates in manual mode, and appended by the add command. SaveEntity checks
 * permissions and required fields, writes the periodicity fields back through SetPeriodicityType,
 * and hands the copy to the presenter; the _isnew flag, the current list index and the global item
 * and configuration lists are shared by most members.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.Utils;
using RalnoRa.License;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;


namespace RalnoRa.GC.Core.ViewModel
{
  /// <summary>
  /// View model over a single CovenantsAgreement that binds the header, the item grid and a draft
  /// line to the view and routes save, delete, new and record navigation through the presenter.
  /// </summary>
  public class CovenantsAgreementGenericViewModel : EntityViewModel<CovenantsAgreement>
  {
    /// <summary>
    /// Holds the list of agreements that KeyId and navigation search by name and that supplies the
    /// position used by _currentIndex.
    /// </summary>
    private CovenantsAgreementPresenter _presenter = new CovenantsAgreementPresenter();
    /// <summary>
    /// Working copy of the agreement being edited. The CovenantsAgreement setter always stores a
    /// deserialized copy, so edits do not touch the presenter's list entry until SaveEntity passes
    /// it back.
    /// </summary>
    private CovenantsAgreement _covenantsAgreement;
    /// <summary>
    /// Draft line the user fills in before the add command appends it to the agreement's ItemList.
    /// It is replaced by a blank line carrying the agreement's Id after each add, load or key
    /// change.
    /// </summary>
    private CovenantAgreementItem _covenantAgreementItem;
    private ItemPresenter _presenterItem = new ItemPresenter();
    private string _covenantAgreementItemKeyId;
    private CovenantAgreementItem _selectedRowCovenantAgreementItem;
    /// <summary>
    /// True while the agreement has not been saved yet. It decides the permission suffix in
    /// SaveEntity, blocks deletion and keeps navigation commands enabled.
    /// </summary>
    private bool _isnew;
    private MenuGroups _menu;
    /// <summary>
    /// Weekday values picked for a daily agreement. Their sum, kept in _dailyValue, is what gets
    /// stored in PeriodicityValue.
    /// </summary>
    private List<int> _weekdaysSelected = new List<int>();
    private ObservableCollection<Column> _tableItemsCAColumns;
    private int _covenantAgreementPriceSelected;
    private bool _notGeneric;
    private bool _isManualPrice;
    private int _priceType;
    private decimal _totalCovenantAgreement;
    /// <summary>
    /// Position of the loaded agreement in the presenter's list, used by CanExecute and the
    /// Navigate methods.
    /// </summary>
    private int _currentIndex;
    private int _dailyValue;
    /// <summary>
    /// The weekly, monthly and yearly values start at 1 and are reset to 1 on every load, so only
    /// the field matching the loaded PeriodicityType carries the stored value.
    /// </summary>
    private int _weeklyValue = 1;
    private int _monthlyValue = 1;
    private int _yearlyValue = 1;
    /// <summary>
    /// Document types offered as conversion targets for the selected document type, rebuilt by the
    /// DocumentTypeSelected setter.
    /// </summary>
    private List<XConfigDocumentsTypesBE> _docTypesAllowedToConvert;
    /// <summary>
    /// Becomes false when the user refuses to leave manual pricing in the PriceType setter; the
    /// view can read and reset it through ChangePriceType.
    /// </summary>
    private bool _changePriceType = true;
    private DelegateCommand<CommandParameter> _addCovenantAgreementItemCommand;
    private bool _enable = true;
    public EventHandler AssignCovenantToCustomersRequest;
        public EventHandler<SelectItemAttributeEventArgs> SelectItemAttributeRequest;
    /// <summary>
    /// Guards EntityListExtraMenu so the extra-fields group is appended only once per instance.
    /// </summary>
    private bool _entityListExtraMenuSet;
    private MenuGroups _baseentityListExtraMenu;

    /// <summary>
    /// Name the agreement had before editing. SaveEntity compares it with the current Name, so it
    /// must be set for an existing agreement before saving.
    /// </summary>
    public string PrevCustomerKeyId { get; set; }

    public CovenantsAgreementGenericViewModel()
      : this(false)
    {
    }

    private List<XConfigDocumentsSeriesBE> _documentsSeriesList;
    private List<XConfigDocumentsTypesBE> _documentsTypesList;
    private List<PaymentModeBE> _paymentModes;
    /// <summary>
    /// Builds the three lookup lists first because later bindings search them. Each gets a
    /// placeholder with Id 0 at index 0, which matches agreement fields that are still 0, so the
    /// combos show the placeholder for an unset value.
    /// </summary>
    public CovenantsAgreementGenericViewModel(bool forEntityList)
    {
      // Series are limited to those neither offline nor inactive; DocumentSerieSelected adds a
      // missing series back on demand.
      this._documentsSeriesList = ((IEnumerable<XConfigDocumentsSeriesBE>) GlobalVars.GlobalListXConfigDocumentsSeries).Where<XConfigDocumentsSeriesBE>((Func<XConfigDocumentsSeriesBE, bool>) (x => !x.Offline && !x.Inactive)).ToList<XConfigDocumentsSeriesBE>();
      this._documentsSeriesList.Insert(0, new XConfigDocumentsSeriesBE()
      {
        Id = 0,
        Description = Language.Translate(32540)
      });
      // Only document types whose DocumentType is 0 are offered, the same filter used when
      // building the conversion list.
      this._documentsTypesList = ((IEnumerable<XConfigDocumentsTypesBE>) GlobalVars.GlobalListXConfigDocumentsTypes).Where<XConfigDocumentsTypesBE>((Func<XConfigDocumentsTypesBE, bool>) (doc => doc.DocumentType == 0)).ToList<XConfigDocumentsTypesBE>();
      this._documentsTypesList.Insert(0, new XConfigDocumentsTypesBE()
      {
        Id = 0,
        Description = Language.Translate(32541)
      });
      // Payment modes are copied into a new list so inserting the placeholder does not change the
      // global list.
      this._paymentModes = new List<PaymentModeBE>((IEnumerable<PaymentModeBE>) GlobalVars.GlobalListPaymentMode);
      this._paymentModes.Insert(0, new PaymentModeBE()
      {
        Id = 0,
        Description = Language.Translate(32541)
      });
      this.AllowMultipleInstances = true;
      this.SupportsNavigation = true;
      this.ForEntityList = forEntityList;
      // The agreement list is loaded before Initialize so that navigation indexes and KeyId
      // lookups have data to work on.
      this._presenter.LoadCovenantsAgreementList();
      this._tableItemsCAColumns = this.FillColumnItemCAList();
      this._addCovenantAgreementItemCommand = new DelegateCommand<CommandParameter>("addCovenantAgreementItem", new Action<CommandParameter>(this.AddCovenantAgreementItem));
      this.Initialize((EntityViewModel<CovenantsAgreement>) this);
    }

    ~CovenantsAgreementGenericViewModel()
    {
      this._addCovenantAgreementItemCommand = (DelegateCommand<CommandParameter>) null;
      this.AssignCovenantToCustomersRequest = (EventHandler) null;
    }

    public string KeyId
    {
      // With no agreement loaded the getter yields the fixed string "1"; otherwise the agreement's
      // Name.
      get
      {
        return this._covenantsAgreement != null ? this._covenantsAgreement.Name : "1";
      }
      // Looks the name up case-insensitively in the presenter's list. A miss creates a new
      // agreement with that name, daily periodicity, today's dates, global scope and prices with
      // tax; a hit loads a copy of the existing one.
      set
      {
        CovenantsAgreement covenantsAgreement = ((IEnumerable<CovenantsAgreement>) this._presenter.GetEntityList(false)).FirstOrDefault<CovenantsAgreement>((Func<CovenantsAgreement, bool>) (x => string.Compare(x.Name, value, true) == 0));
        if (covenantsAgreement == null)
        {
          covenantsAgreement = new CovenantsAgreement();
          covenantsAgreement.Id = Guid.NewGuid();
          covenantsAgreement.Name = value;
          covenantsAgreement.PeriodicityType = 1;
          covenantsAgreement.InitialDate = DateTime.Today;
          covenantsAgreement.FinalDate = DateTime.Today;
          covenantsAgreement.IsGlobal = true;
          covenantsAgreement.WithTax = true;
                    // The setter resets _isnew to false, so _isnew must be set after this
                    // assignment, not before.
                    this.CovenantsAgreement = covenantsAgreement;
          this.NewExtraFieldsRegistries();
          this._isnew = true;
          // The new agreement gets an empty ItemList so the add command and
          // CanSaveCovenantsAgreement have a list to work with.
          this._covenantsAgreement.ItemList = new List<CovenantAgreementItem>();
          this.RaiseProperties();
        }
        else
        {
          this.CovenantsAgreement = covenantsAgreement;
          this._isnew = false;
        }
      }
    }

    /// <summary>
    /// Notifies every header binding after a load. WeekdaysSelected is only raised for daily
    /// periodicity, the only type that fills that list.
    /// </summary>
    private void RaiseProperties()
    {
      this.RaisePropertyChanged("CovenantsAgreement");
      this.RaisePropertyChanged("CovenantAgreementItem");
      this.RaisePropertyChanged("AddressDescription");
      this.RaisePropertyChanged("DocumentTypeSelected");
      this.RaisePropertyChanged("DocumentSerieSelected");
      this.RaisePropertyChanged("PaymentModeSelected");
      this.RaisePropertyChanged("CovenantAgreementItemList");
      this.RaisePropertyChanged("WeeklyValue");
      this.RaisePropertyChanged("MonthlyValue");
      this.RaisePropertyChanged("YearlyValue");
      this.RaisePropertyChanged("KeyId");
      if (this._covenantsAgreement.PeriodicityType == 1)
        this.RaisePropertyChanged("WeekdaysSelected");
      this.RaisePropertyChanged("SelectedDocTypeIdAllowedToConvert");
    }

    /// <summary>
    /// The setter stores without notifying; CalculateTotalCovenantAgreement is the path that
    /// recomputes and raises the change.
    /// </summary>
    public decimal TotalCovenantAgreement
    {
      get
      {
        return this._totalCovenantAgreement;
      }
      set
      {
        this._totalCovenantAgreement = value;
      }
    }

    /// <summary>
    /// Sums quantity times unit price times one minus the discount as a percentage; the Decimal
    /// constructor with scale 2 yields 0.01. For example, quantity 2, unit price 10 and discount 15
    /// give 2 × 10 × (1 − 0.15) = 17. An empty or missing list gives 0.
    /// </summary>
    public void CalculateTotalCovenantAgreement()
    {
      if (this.CovenantAgreementItemList != null && this.CovenantAgreementItemList.Count > 0)
      {
        this._totalCovenantAgreement = 0M;
        foreach (CovenantAgreementItem covenantAgreementItem in this.CovenantAgreementItemList)
          this._totalCovenantAgreement += covenantAgreementItem.Quantity * covenantAgreementItem.UnitPrice * (Decimal.One - covenantAgreementItem.Discount * new Decimal(1, 0, 0, false, (byte) 2));
      }
      else
        this._totalCovenantAgreement = 0M;
      this.RaisePropertyChanged("TotalCovenantAgreement");
    }

    public override string ColumnGenerator
    {
      get
      {
        return "columnGeneratorStyleWithWidth";
      }
    }

    public int DailyValue
    {
      get
      {
        return this._dailyValue;
      }
      set
      {
        this._dailyValue = value;
      }
    }

    public int WeeklyValue
    {
      get
      {
        return this._weeklyValue;
      }
      set
      {
        this._weeklyValue = value;
      }
    }

    public int MonthlyValue
    {
      get
      {
        return this._monthlyValue;
      }
      set
      {
        this._monthlyValue = value;
      }
    }

    public int YearlyValue
    {
      get
      {
        return this._yearlyValue;
      }
      set
      {
        this._yearlyValue = value;
      }
    }

    /// <summary>
    /// Copies the input field that matches the current PeriodicityType into PeriodicityValue: the
    /// weekday sum for 1, the weekly value for 2, monthly for 3 and yearly for 4. For example, type
    /// 3 with MonthlyValue 2 stores 2. Any other type leaves PeriodicityValue unchanged.
    /// </summary>
    public void SetPeriodicityType()
    {
      if (this._covenantsAgreement.PeriodicityType == 1)
      {
        // The weekday sum is recomputed first so PeriodicityValue matches the current selection
        // even if _dailyValue is stale.
        this.CalculateValue();
        this._covenantsAgreement.PeriodicityValue = this._dailyValue;
      }
      else if (this._covenantsAgreement.PeriodicityType == 2)
        this._covenantsAgreement.PeriodicityValue = this._weeklyValue;
      else if (this._covenantsAgreement.PeriodicityType == 3)
        this._covenantsAgreement.PeriodicityValue = this._monthlyValue;
      else
      {
        if (this._covenantsAgreement.PeriodicityType != 4)
          return;
        this._covenantsAgreement.PeriodicityValue = this._yearlyValue;
      }
    }

    public bool Enable
    {
      get
      {
        return this._enable;
      }
    }

    /// <summary>
    /// Reads the base menu on every call and creates an empty one when the base returns null. The
    /// extra-fields configuration group is appended only when that license module is active, and
    /// only on the first call.
    /// </summary>
    public override MenuGroups EntityListExtraMenu
    {
      get
      {
        this._baseentityListExtraMenu = base.EntityListExtraMenu;
        if (this._baseentityListExtraMenu == null)
          this._baseentityListExtraMenu = new MenuGroups();
        if (!this._entityListExtraMenuSet)
        {
          if (SolroMex.IsModuleActive(LicenseModules.ExtraFields))
          {
            MenuGroup menuGroup = new MenuGroup(Utils.Utils.ConfigurationsGroupKey, Language.Translate(30102));
            menuGroup.Items.Add((MenuItem) this.CreateMenuButton("ExtraFieldsConfigCovenant", Language.Translate(31833), "ExtraFieldsConfigCovenant", "16x16/form-gear.png", "32x32/form-gear.png", new Action<CommandParameter>(this.ShowExtraFieldsCovenantConfiguration)));
            this._baseentityListExtraMenu.Items.Add(menuGroup);
          }
          this._entityListExtraMenuSet = true;
        }
        return this._baseentityListExtraMenu;
      }
    }

    /// <summary>
    /// Builds a CovenantsAgreementViewModel for the first entry of the global entity list, loads
    /// its extra-field data and opens the extra-fields configuration with it.
    /// </summary>
    private void ShowExtraFieldsCovenantConfiguration(CommandParameter obj)
    {
      CovenantsAgreementViewModel covenantsAgreementViewModel = new CovenantsAgreementViewModel(GlobalVars.GlobalListEntity[0]);
      EntityExtraFieldHelper.Load((IEntityExtraFieldData) covenantsAgreementViewModel);
      MainWindowViewModel.ShowExtraFieldsConfiguration((object) this, (object) covenantsAgreementViewModel);
    }

    /// <summary>
    /// Checks the new or edit permission, then the required fields, then asks for confirmation when
    /// needed. Only after those steps does it write periodicity, handle a rename, validate and save
    /// through the presenter.
    /// </summary>
    public override void SaveEntity(CommandParameter param)
    {
      if (this._isnew)
      {
        // The action key is this class's name followed by ".new" or ".edit", so the permission
        // depends on whether the agreement is new.
        if (!SystemSettings.CurrentUser.CheckActionPermission(typeof (CovenantsAgreementGenericViewModel).Name + ".new"))
        {
          MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32302), Language.Translate(32417));
          return;
        }
      }
      else if (!SystemSettings.CurrentUser.CheckActionPermission(typeof (CovenantsAgreementGenericViewModel).Name + ".edit"))
      {
        MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32302), Language.Translate(32417));
        return;
      }
      if (!this.CanSaveCovenantsAgreement())
        return;
      MessageResult messageResult = MessageResult.None;
      string str = string.Empty;
      try
      {
        // ExtraData equal to "onClose" marks a save triggered by closing the view. Any failure
        // while reading it leaves the marker empty.
        if (param != null && param.ExtraData != null)
          str = param.ExtraData.ToString();
      }
      catch
      {
      }
      // Trace for an existing agreement with the confirmation preference on: outside "onClose" the
      // dialog decides, and only Yes reaches the save below. With "onClose" the result is forced
      // to Yes, and new agreements or a preference that is off skip the dialog entirely.
      if (!this._isnew && SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation && str != "onClose")
        messageResult = MessageDispatcher.Show(Language.Translate(32518), Language.Translate(32519), MessageButton.YesNo, MessageImage.Question);
      if (str == "onClose")
        messageResult = MessageResult.Yes;
      if (this._isnew || messageResult == MessageResult.Yes || !SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
      {
        // Periodicity is written before validation so the check sees the value the user entered in
        // the weekday or weekly, monthly and yearly fields.
        this.SetPeriodicityType();
        // When the name changed and the user answers Yes, the earlier name is put back, but only
        // if no other agreement with a different Id already uses it (case-insensitive). Otherwise
        // a warning is shown and the save stops. Answering No keeps the new name.
        if (!this._isnew && !this.PrevCustomerKeyId.Equals(this._covenantsAgreement.Name) && MessageDispatcher.Show(Language.Translate(39357), Language.Translate(39358), MessageButton.YesNo, MessageImage.Question, MessageResult.No) == MessageResult.Yes)
        {
          if (((IEnumerable<CovenantsAgreement>) this._presenter.GetEntityList(false)).FirstOrDefault<CovenantsAgreement>((Func<CovenantsAgreement, bool>) (x =>
          {
            if (string.Compare(x.Name, this.PrevCustomerKeyId, true) == 0)
              return x.Id != this._covenantsAgreement.Id;
            return false;
          })) == null)
          {
            this._covenantsAgreement.Name = this.PrevCustomerKeyId;
          }
          else
          {
            MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(39314), Language.Translate(39359));
            return;
          }
        }
        FunctionResponse functionResponse = this.Validate(param);
        if (functionResponse.Success)
        {
          // After a successful save, OnSaved still receives the old _isnew value, so the flag is
          // cleared only afterwards. The index is recomputed because a new or renamed agreement
          // may sit at a different position in the list.
          if (this._presenter.Save(this._covenantsAgreement, this._isnew))
          {
            this.RaiseRefreshData();
            if (this._isnew)
              MessageDispatcher.ViewMessage(Language.Translate(32296), Language.Translate(32520) + " \"" + this._covenantsAgreement.Name + "\" " + Language.Translate(32521));
            else
              MessageDispatcher.ViewMessage(Language.Translate(32296), Language.Translate(32520) + " \"" + this._covenantsAgreement.Name + "\" " + Language.Translate(32522));
            this._currentIndex = this._presenter.GetCovenantsAgreementPlaceIndex(this._covenantsAgreement);
            this.OnSaved(this._covenantsAgreement, this._isnew);
            this._isnew = false;
            this.OnEntitySaved(this._covenantsAgreement);
            this.SetModel(this._covenantsAgreement);
          }
          else
            MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32290), Language.Translate(32523));
        }
        else
          functionResponse.ShowErrorMessage(true, false);
      }
    }

    /// <summary>
    /// Builds a fresh unsaved agreement with the same defaults as an unknown KeyId, an empty item
    /// list and a blank draft line. It then raises all header bindings and resets the total to 0.
    /// </summary>
    public override void NewEntity(CommandParameter param)
    {
      try
      {
        // Assigning an empty key first runs the KeyId setter's lookup and load. The agreement
        // built below then replaces whatever that produced.
        this.KeyId = "";
        CovenantsAgreement covenantsAgreement = new CovenantsAgreement();
        covenantsAgreement.Id = Guid.NewGuid();
        covenantsAgreement.PeriodicityType = 1;
        covenantsAgreement.InitialDate = DateTime.Today;
        covenantsAgreement.FinalDate = DateTime.Today;
        covenantsAgreement.IsGlobal = true;
        covenantsAgreement.WithTax = true;
                this.CovenantsAgreement = covenantsAgreement;
        this.NewExtraFieldsRegistries();
        // Set after the CovenantsAgreement assignment because that setter resets the flag to
        // false.
        this._isnew = true;
        this._covenantsAgreement.ItemList = new List<CovenantAgreementItem>();
        this.CovenantAgreementItem = new CovenantAgreementItem()
        {
          Id = this._covenantsAgreement.Id
        };
        this._covenantAgreementItemKeyId = "";
        this.RaisePropertyChanged("CovenantAgreementItem");
        this.RaisePropertyChanged("CovenantAgreementItemKeyId");
        this.RaisePropertyChanged("CovenantsAgreement");
        this.RaisePropertyChanged("AddressDescription");
        this.RaisePropertyChanged("DocumentTypeSelected");
        this.RaisePropertyChanged("DocumentSerieSelected");
        this.RaisePropertyChanged("PaymentModeSelected");
        this.RaisePropertyChanged("CovenantAgreementItemList");
        this.RaisePropertyChanged("WeeklyValue");
        this.RaisePropertyChanged("MonthlyValue");
        this.RaisePropertyChanged("YearlyValue");
        this.RaisePropertyChanged("KeyId");
        this.CalculateTotalCovenantAgreement();
        this.OnCreate(this._covenantsAgreement);
      }
      catch (Exception ex)
      {
        throw ex;
      }
    }

    /// <summary>
    /// Deletion is refused for unsaved agreements. A successful presenter delete notifies
    /// listeners, refreshes data and closes the view.
    /// </summary>
    public override void DeleteEntity(CommandParameter param)
    {
      if (!this.CanDeleteCovenantsAgreement())
        return;
      if (this._presenter.Delete(this._covenantsAgreement))
      {
        this.OnDelete(this._covenantsAgreement);
        this.RaiseRefreshData();
        this.CloseView(null);
      }
    }

    public override string[] BindingEntityKeysValues
    {
      get
      {
        return this.Model != null ? new string[] { this.Model.Id.ToString() } : new string[] { "" };
      }
    }

    public override CovenantsAgreement Model
    {
      get
      {
        return this._covenantsAgreement;
      }
    }

    public override PresenterBase<CovenantsAgreement> Presenter
    {
      get
      {
        return (PresenterBase<CovenantsAgreement>) this._presenter;
      }
    }

    public override Type ModelType
    {
      get
      {
                return typeof (CovenantsAgreement);
      }
    }

    public override string Title
    {
      get
      {
        return Language.Translate(32524);
      }
    }

    /// <summary>
    /// Without a parameter every command is allowed. Navigation is enabled when there is a record
    /// in that direction, or always while the agreement is new, so the user can leave an unsaved
    /// record.
    /// </summary>
    protected override bool CanExecute(CommandParameter param)
    {
      if (param == null)
        return true;
      string action = param.Action;
      switch (action)
      {
        case "save":
          // Passes false so the enabled state is computed without popping up the validation
          // messages.
          return this.CanSaveCovenantsAgreement(false);
        case "delete":
          return this.CanDeleteCovenantsAgreement(false);
        case "next":
          if (this._currentIndex < this._presenter.LastCovenantsAgreementIndex && this._presenter.LastCovenantsAgreementIndex >= 0)
            return true;
          return this._isnew;
        case "previous":
          if (this._currentIndex > 0 && this._presenter.LastCovenantsAgreementIndex >= 0)
            return true;
          return this._isnew;
        case "first":
          if (this._currentIndex > 0 && this._presenter.LastCovenantsAgreementIndex >= 0)
            return true;
          return this._isnew;
        case "last":
          if (this._currentIndex < this._presenter.LastCovenantsAgreementIndex && this._presenter.LastCovenantsAgreementIndex >= 0)
            return true;
          return this._isnew;
        default:
          return true;
      }
    }

    /// <summary>
    /// Collects one message per missing field: name, description, document type, periodicity type,
    /// periodicity value and, when the list exists but is empty, items. Up to three messages are
    /// shown as a plain warning; four or more use the list-style message. With no agreement loaded
    /// nothing is checked and it returns true.
    /// </summary>
    private bool CanSaveCovenantsAgreement(bool showMessage = true)
    {
      string str = "";
      int num = 0;
      if (this._covenantsAgreement != null)
      {
        if (string.IsNullOrEmpty(this._covenantsAgreement.Name))
        {
          str = str + Language.Translate(32525) + "\n";
          ++num;
        }
        if (string.IsNullOrEmpty(this._covenantsAgreement.Description))
        {
          str = str + Language.Translate(32526) + "\n";
          ++num;
        }
        if (this._covenantsAgreement.DocumentType == 0)
        {
          str = str + Language.Translate(32527) + "\n";
          ++num;
        }
        if (this._covenantsAgreement.PeriodicityType == 0)
        {
          str = str + Language.Translate(32528) + "\n";
          ++num;
        }
        if (this._covenantsAgreement.PeriodicityValue == 0)
        {
          str = str + Language.Translate(32529) + "\n";
          ++num;
        }
        // A null ItemList is not counted here; only an existing empty list adds the message.
        if (this._covenantsAgreement.ItemList != null && this._covenantsAgreement.ItemList.Count <= 0)
        {
          str = str + Language.Translate(32530) + "\n";
          ++num;
        }
      }
      if (!(str != ""))
        return true;
      if (showMessage)
      {
        if (num <= 3)
          MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32301), str);
        else
          MessageDispatcher.ViewMessage(Language.Translate(32290), Language.Translate(32531), Language.Translate(32532), MessageValidation.Message(str), ViewMessageImage.Warning);
      }
      return false;
    }

    /// <summary>
    /// Only a saved agreement can be deleted; showMessage controls whether the refusal is shown.
    /// </summary>
    private bool CanDeleteCovenantsAgreement(bool showMessage = true)
    {
      if (!this._isnew)
        return true;
      if (showMessage)
        MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32305), Language.Translate(32533));
      return false;
    }

    public override PresenterBase BasePresenter
    {
      get
      {
        return (PresenterBase) this._presenter;
      }
    }

    public override object BaseModel
    {
      get
      {
        return (object) this.Model;
      }
    }

    /// <summary>
    /// Fills the draft line from the item whose KeyId matches exactly (case-sensitive, unlike
    /// FindItem), with quantity 1 and prices from UpdatePrices. On a miss the draft is replaced by
    /// a blank line holding only the key, and a warning is shown.
    /// </summary>
    public bool SetCovenantAgreementItem(string keyId)
    {
      ItemBE itemBe = ((IEnumerable<ItemBE>) GlobalVars.GlobalListItemBE).FirstOrDefault<ItemBE>((Func<ItemBE, bool>) (x => x.KeyId == keyId));
      if (itemBe != null)
      {
        this._covenantAgreementItem.ItemKeyId = itemBe.KeyId;
        this._covenantAgreementItem.Description = itemBe.Description;
        this._covenantAgreementItem.Quantity = Decimal.One;
        if (itemBe != null)
          this.UpdatePrices(this._covenantAgreementItem, itemBe);
        this.RaisePropertyChanged("CovenantAgreementItem");
        return true;
      }
      this._covenantAgreementItem = new CovenantAgreementItem();
      this._covenantAgreementItem.ItemKeyId = keyId;
      this.RaisePropertyChanged("CovenantAgreementItem");
      MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32534), Language.Translate(32535));
      return false;
    }

    /// <summary>
    /// Returns false with the first message for a null or empty id and with the second when
    /// FindItem finds nothing. errorMessage stays empty on success.
    /// </summary>
    public bool ValidateItem(string ItemId, out string errorMessage)
    {
      errorMessage = "";
      if (ItemId == null || ItemId == "")
      {
        errorMessage = Language.Translate(32536);
        return false;
      }
      if (this.FindItem(ItemId))
        return true;
      errorMessage = Language.Translate(32537);
      return false;
    }

    /// <summary>
    /// Case-insensitive match on KeyId against the global item list.
    /// </summary>
    public bool FindItem(string keyId)
    {
      return ((IEnumerable<ItemBE>) GlobalVars.GlobalListItemBE).FirstOrDefault<ItemBE>((Func<ItemBE, bool>) (x => x.KeyId.Equals(keyId, StringComparison.InvariantCultureIgnoreCase))) != null;
    }

    /// <summary>
    /// The draft is added only when it has an item key, a description and a quantity above zero.
    /// The draft object itself goes into ItemList, so a new blank draft is created right after, and
    /// the total is recalculated.
    /// </summary>
    private void AddCovenantAgreementItem(CommandParameter param)
    {
      if (this._covenantAgreementItem != null && !string.IsNullOrEmpty(this._covenantAgreementItem.ItemKeyId) && (!string.IsNullOrEmpty(this._covenantAgreementItem.Description) && this._covenantAgreementItem.Quantity > Decimal.Zero))
      {
        // In manual mode the typed UnitPrice is taken as given and the other price is derived from
        // the item's primary plus secondary tax rate. The item comes from the global dictionary,
        // or from the presenter when it is not cached.
        if (this._covenantsAgreement.PriceType == CovenantAgreementPrices.Manual)
        {
          ItemBE itemBe;
          GlobalVars.GlobalDictionaryItems.TryGetValue(this._covenantAgreementItem.ItemKeyId, out itemBe);
          if (itemBe == null)
            itemBe = new ItemPresenter().GetItem(this._covenantAgreementItem.ItemKeyId);
          TaxCodeProvider taxCodeProvider = new TaxCodeProvider();
          decimal num = taxCodeProvider.GetPrimaryTaxValue(itemBe.Tax1, GlobalVars.GlobalXConfigBE.RegionId) + taxCodeProvider.GetSecondaryTaxValue(itemBe.Tax1, GlobalVars.GlobalXConfigBE.RegionId);
          if (this._covenantsAgreement.WithTax)
          {
            this._covenantAgreementItem.TaxIncludedPrice = this._covenantAgreementItem.UnitPrice;
            // Prices with tax: UnitPrice is the gross price and the net is gross divided by one
            // plus the rate. For example, 123 with a 23 rate gives 123 / 1.23 = 100.00, rounded to
            // two places, midpoint away from zero.
            this._covenantAgreementItem.NetPrice = Math.Round(this._covenantAgreementItem.UnitPrice / (Decimal.One + num / new Decimal(100)), 2, MidpointRounding.AwayFromZero);
          }
          else
          {
            this._covenantAgreementItem.NetPrice = this._covenantAgreementItem.UnitPrice;
            // Prices without tax: UnitPrice is the net price and the tax amount is added on top.
            // For example, 100 with a 23 rate gives tax 23.00 and a tax-included price of 123.00.
            decimal d = Math.Round(this._covenantAgreementItem.UnitPrice * (num / new Decimal(100)), 2, MidpointRounding.AwayFromZero);
            this._covenantAgreementItem.TaxIncludedPrice = this._covenantAgreementItem.UnitPrice + d;
          }
        }
        this._covenantsAgreement.ItemList.Add(this._covenantAgreementItem);
        // The setter raises no notification, so the list, draft and key changes are announced
        // explicitly below.
        this.CovenantAgreementItem = (CovenantAgreementItem) null;
        this.CovenantAgreementItem = new CovenantAgreementItem()
        {
          Id = this._covenantsAgreement.Id
        };
        this._covenantAgreementItemKeyId = "";
        this.RaisePropertyChanged("CovenantAgreementItemList");
        this.RaisePropertyChanged("CovenantAgreementItem");
        this.RaisePropertyChanged("CovenantAgreementItemKeyId");
        this.CalculateTotalCovenantAgreement();
      }
      else
      {
        MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32284), Language.Translate(32538));
      }
    }

    protected override bool AllowExtraFieldsConfig
    {
      get
      {
        return false;
      }
    }

    protected override bool AllowViewConfig
    {
      get
      {
        return false;
      }
    }

    /// <summary>
    /// Reading this property has side effects: it refreshes _isManualPrice and reprices the draft
    /// from its item. Unless the type is manual it also reprices every line from the item's price
    /// levels, recalculates the total and raises notifications. It returns 0 when no agreement is
    /// loaded.
    /// </summary>
    public int PriceType
    {
      get
      {
        if (this._covenantsAgreement != null)
        {
          this._priceType = (int) this._covenantsAgreement.PriceType;
          if (this._covenantsAgreement.PriceType == CovenantAgreementPrices.Manual)
              this._isManualPrice = true;
          else
              this._isManualPrice = false;
          if (this._covenantAgreementItem != null && !string.IsNullOrEmpty(this._covenantAgreementItem.ItemKeyId))
          {
            ItemBE itemBe = ((IEnumerable<ItemBE>) GlobalVars.GlobalListItemBE).FirstOrDefault<ItemBE>((Func<ItemBE, bool>) (x => x.KeyId == this._covenantAgreementItem.ItemKeyId));
            if (itemBe != null)
              this.UpdatePrices(this._covenantAgreementItem, itemBe);
          }
          if (this.CovenantAgreementItemList != null && this.CovenantAgreementItemList.Count > 0 && this._covenantsAgreement.PriceType != CovenantAgreementPrices.Manual)
          {
            foreach (CovenantAgreementItem covenantAgreementItem in this.CovenantAgreementItemList)
            {
              ItemBE itemBe = ((IEnumerable<ItemBE>) GlobalVars.GlobalListItemBE).FirstOrDefault<ItemBE>((Func<ItemBE, bool>) (x => x.KeyId == covenantAgreementItem.ItemKeyId));
              if (itemBe != null)
                this.UpdatePrices(covenantAgreementItem, itemBe);
            }
          }
          this.RaisePropertyChanged("CovenantAgreementItemList");
          this.CalculateTotalCovenantAgreement();
          this.RaisePropertyChanged("IsManualPrice");
          this.RaisePropertyChanged("CovenantAgreementItem");
          return this._priceType;
        }
        return 0;
      }
      set
      {
        // Once the type leaves manual, the next read of the getter overwrites every line's prices
        // from the items, so leaving manual asks first. A No keeps the manual type and sets
        // _changePriceType to false.
        if (this._covenantsAgreement.PriceType == CovenantAgreementPrices.Manual)
        {
          if (MessageDispatcher.Show(Language.Translate(32539), Language.Translate(32290), MessageButton.YesNo, MessageImage.Question) == MessageResult.Yes)
          {
            this._priceType = value;
            this._covenantsAgreement.PriceType = (CovenantAgreementPrices) this._priceType;
          }
          else
            this._changePriceType = false;
        }
        else
        {
          this._priceType = value;
          this._covenantsAgreement.PriceType = (CovenantAgreementPrices) this._priceType;
        }
      }
    }

    public bool ChangePriceType
    {
      get
      {
        return this._changePriceType;
      }
      set
      {
        this._changePriceType = value;
      }
    }

    /// <summary>
    /// Prices are read from the item's price level chosen by PriceType. UnitPrice takes the retail
    /// price when the agreement includes tax and the net price otherwise, while NetPrice and
    /// TaxIncludedPrice are always both filled, so RefreshWithTax can switch later without a
    /// lookup.
    /// </summary>
    private CovenantAgreementItem UpdatePrices(CovenantAgreementItem covenantAgreementItem, ItemBE item)
    {
            // Manual, Indifferent and PLine1 all use price level 1. PLine2 to PLine5 use
            // levels 2 to 5. Any other value leaves the entry unchanged.
            switch (this._covenantsAgreement.PriceType)
            {
                case CovenantAgreementPrices.Manual:
                case CovenantAgreementPrices.Indifferent:
                case CovenantAgreementPrices.PLine1:
                    if (this._covenantsAgreement.WithTax)
                    {
                        covenantAgreementItem.UnitPrice = item.RetailPrice1;
                        covenantAgreementItem.TaxIncludedPrice = item.RetailPrice1;
                        covenantAgreementItem.NetPrice = item.NetPrice1;
                        break;
                    }
                    covenantAgreementItem.UnitPrice = item.NetPrice1;
                    covenantAgreementItem.NetPrice = item.NetPrice1;
                    covenantAgreementItem.TaxIncludedPrice = item.RetailPrice1;
                    break;
                case CovenantAgreementPrices.PLine2:
                    if (this._covenantsAgreement.WithTax)
                    {
                        covenantAgreementItem.UnitPrice = item.RetailPrice2;
                        covenantAgreementItem.TaxIncludedPrice = item.RetailPrice2;
                        covenantAgreementItem.NetPrice = item.NetPrice2;
                        break;
                    }
                    covenantAgreementItem.UnitPrice = item.NetPrice2;
                    covenantAgreementItem.NetPrice = item.NetPrice2;
                    covenantAgreementItem.TaxIncludedPrice = item.RetailPrice2;
                    break;
                case CovenantAgreementPrices.PLine3:
                    if (this._covenantsAgreement.WithTax)
                    {
                        covenantAgreementItem.UnitPrice = item.RetailPrice3;
                        covenantAgreementItem.TaxIncludedPrice = item.RetailPrice3;
                        covenantAgreementItem.NetPrice = item.NetPrice3;
                        break;
                    }
                    covenantAgreementItem.UnitPrice = item.NetPrice3;
                    covenantAgreementItem.NetPrice = item.NetPrice3;
                    covenantAgreementItem.TaxIncludedPrice = item.RetailPrice3;
                    break;
                case CovenantAgreementPrices.PLine4:
                    if (this._covenantsAgreement.WithTax)
                    {
                        covenantAgreementItem.UnitPrice = item.RetailPrice4;
                        covenantAgreementItem.TaxIncludedPrice = item.RetailPrice4;
                        covenantAgreementItem.NetPrice = item.NetPrice4;
                        break;
                    }
                    covenantAgreementItem.UnitPrice = item.NetPrice4;
                    covenantAgreementItem.NetPrice = item.NetPrice4;
                    covenantAgreementItem.TaxIncludedPrice = item.RetailPrice4;
                    break;
                case CovenantAgreementPrices.PLine5:
                    if (this._covenantsAgreement.WithTax)
                    {
                        covenantAgreementItem.UnitPrice = item.RetailPrice5;
                        covenantAgreementItem.TaxIncludedPrice = item.RetailPrice5;
                        covenantAgreementItem.NetPrice = item.NetPrice5;
                        break;
                    }
                    covenantAgreementItem.UnitPrice = item.NetPrice5;
                    covenantAgreementItem.NetPrice = item.NetPrice5;
                    covenantAgreementItem.TaxIncludedPrice = item.RetailPrice5;
                    break;
            }

      return covenantAgreementItem;
    }

    /// <summary>
    /// Switches UnitPrice between the stored tax-included and net prices on the draft and on every
    /// line after WithTax changes, then recalculates the total. It relies on both prices having
    /// been filled by UpdatePrices or the manual calculation.
    /// </summary>
    public void RefreshWithTax()
    {
      if (this._covenantAgreementItem != null && !string.IsNullOrEmpty(this._covenantAgreementItem.ItemKeyId))
      {
        if (this._covenantsAgreement.WithTax)
          this._covenantAgreementItem.UnitPrice = this._covenantAgreementItem.TaxIncludedPrice;
        else
          this._covenantAgreementItem.UnitPrice = this._covenantAgreementItem.NetPrice;
        this.RaisePropertyChanged("CovenantAgreementItem");
      }
      if (this.CovenantAgreementItemList != null)
      {
        foreach (CovenantAgreementItem covenantAgreementItem in this.CovenantAgreementItemList)
        {
          if (this._covenantsAgreement.WithTax)
            covenantAgreementItem.UnitPrice = covenantAgreementItem.TaxIncludedPrice;
          else
            covenantAgreementItem.UnitPrice = covenantAgreementItem.NetPrice;
        }
        this.RaisePropertyChanged("CovenantAgreementItemList");
        this.CalculateTotalCovenantAgreement();
      }
    }

    public bool IsManualPrice
    {
      get
      {
        return this._isManualPrice;
      }
    }

    public bool NotGeneric
    {
      get
      {
        return this._notGeneric;
      }
    }

    public DelegateCommand<CommandParameter> AddCovenantAgreementItemCommand
    {
      get
      {
        return this._addCovenantAgreementItemCommand;
      }
      set
      {
        this._addCovenantAgreementItemCommand = value;
      }
    }

    /// <summary>
    /// Returns the agreement's own ItemList, so changes to it change the agreement. With no
    /// agreement loaded a new empty list is returned on each call, and anything added to it is not
    /// kept.
    /// </summary>
    public List<CovenantAgreementItem> CovenantAgreementItemList
    {
      get
      {
        if (this._covenantsAgreement != null)
          return this._covenantsAgreement.ItemList;
        return new List<CovenantAgreementItem>();
      }
    }

    public List<int> WeekdaysSelected
    {
      get
      {
        return this._weekdaysSelected;
      }
      set
      {
        this._weekdaysSelected = value;
      }
    }

    public int CovenantAgreementPriceSelected
    {
      get
      {
        return this._covenantAgreementPriceSelected;
      }
      set
      {
        this._covenantAgreementPriceSelected = value;
      }
    }

    public CovenantsAgreement CovenantsAgreement
    {
      get
      {
        if (this._covenantsAgreement != null)
          return this._covenantsAgreement;
        return (CovenantsAgreement) null;
      }
      // Stores a copy made by a JSON round trip, then resets the periodicity input fields and
      // unpacks PeriodicityValue into the one matching the type.
      set
      {
        this._weekdaysSelected.Clear();
                this._covenantsAgreement = JsonConvert.DeserializeObject<CovenantsAgreement>(JsonConvert.SerializeObject((object) value));
        this._dailyValue = 0;
        this._weeklyValue = 1;
        this._monthlyValue = 1;
        this._yearlyValue = 1;
        if (this._covenantsAgreement.PeriodicityType == 1)
        {
          this._dailyValue = this._covenantsAgreement.PeriodicityValue;
          // For daily agreements the stored value is split back into the weekday list; the list
          // was cleared at the start of this setter so old weekdays do not remain.
          this.PeriodicityValueToCollection();
        }
        else if (this._covenantsAgreement.PeriodicityType == 2)
          this._weeklyValue = this._covenantsAgreement.PeriodicityValue;
        else if (this._covenantsAgreement.PeriodicityType == 3)
          this._monthlyValue = this._covenantsAgreement.PeriodicityValue;
        else if (this._covenantsAgreement.PeriodicityType == 4)
          this._yearlyValue = this._covenantsAgreement.PeriodicityValue;
        // A fresh draft line tied to the loaded agreement's Id replaces any line the user was
        // editing.
        this.CovenantAgreementItem = (CovenantAgreementItem) null;
        this.CovenantAgreementItem = new CovenantAgreementItem()
        {
          Id = this._covenantsAgreement.Id
        };
        this._currentIndex = this._presenter.GetCovenantsAgreementPlaceIndex(this._covenantsAgreement);
        this._isnew = false;
        // Assigning the matching document type goes through its setter, which also rebuilds the
        // conversion target list for this agreement.
        this.DocumentTypeSelected = ((IEnumerable<XConfigDocumentsTypesBE>) this.ListDocumentTypes).FirstOrDefault<XConfigDocumentsTypesBE>((Func<XConfigDocumentsTypesBE, bool>) (x => x.Id == this._covenantsAgreement.DocumentType));
        this.RaiseProperties();
        this.RaisePropertyChanged("PriceType");
        this.SetModel((CovenantsAgreement) this._covenantsAgreement);
      }
    }

    public void SetModelCA()
    {
      this.SetModel((CovenantsAgreement) this._covenantsAgreement);
    }

    /// <summary>
    /// Ignores a weekday already in the list, so each value is counted once in the sum. The sum is
    /// written to PeriodicityValue right away, which needs an agreement to be loaded.
    /// </summary>
    public void AddWeekdaysSelected(int newSelected)
    {
      foreach (int num in this._weekdaysSelected)
      {
        if (num == newSelected)
          return;
      }
      this._weekdaysSelected.Add(newSelected);
      this.CalculateValue();
      this._covenantsAgreement.PeriodicityValue = this._dailyValue;
    }

    /// <summary>
    /// Removing a value that is not in the list changes nothing, but PeriodicityValue is still
    /// rewritten from the sum.
    /// </summary>
    public void RemoveWeekdaysSelected(int selected)
    {
      this._weekdaysSelected.Remove(selected);
      this.CalculateValue();
      this._covenantsAgreement.PeriodicityValue = this._dailyValue;
    }

    public CovenantAgreementItem SelectedRowCovenantAgreementItem
    {
      get
      {
        return this._selectedRowCovenantAgreementItem;
      }
      // The total is recalculated on each selection change, so edits made in the grid row are
      // reflected in the total.
      set
      {
        this._selectedRowCovenantAgreementItem = value;
        this.CalculateTotalCovenantAgreement();
      }
    }

    /// <summary>
    /// Does nothing when no row is selected, when the user does not answer Yes (Yes is the default
    /// button), or when the row is not found in ItemList.
    /// </summary>
    public void DeleteSelectedRowCovenantAgreementItem()
    {
      if (this._selectedRowCovenantAgreementItem == null || MessageDispatcher.Show(Language.Translate(41888), Language.Translate(41887), MessageButton.YesNo, MessageImage.Question, MessageResult.Yes) != MessageResult.Yes || !this._covenantsAgreement.ItemList.Remove(this._selectedRowCovenantAgreementItem))
        return;
      this.RaisePropertyChanged("CovenantAgreementItemList");
      this.CalculateTotalCovenantAgreement();
    }

    public ItemPresenter ItemPresenter
    {
      get
      {
        return this._presenterItem;
      }
    }

    public string CovenantAgreementItemKeyId
    {
      get
      {
        return this._covenantAgreementItemKeyId;
      }
      // Resets the draft, then fills it from the item matching the key case-insensitively, with
      // quantity 1 and level prices. When no item matches, the blank draft and the typed key are
      // stored but no change notification is raised.
      set
      {
        this.CovenantAgreementItem = (CovenantAgreementItem) null;
        this.CovenantAgreementItem = new CovenantAgreementItem()
        {
          Id = this._covenantsAgreement.Id
        };
        this._covenantAgreementItemKeyId = value;
        ItemBE itemBe = ((IEnumerable<ItemBE>) GlobalVars.GlobalListItemBE).FirstOrDefault<ItemBE>((Func<ItemBE, bool>) (x => x.KeyId.Equals(this._covenantAgreementItemKeyId, StringComparison.InvariantCultureIgnoreCase)));
        if (itemBe != null)
        {
          this._covenantAgreementItem.ItemKeyId = itemBe.KeyId;
          this._covenantAgreementItem.Description = itemBe.Description;
          this._covenantAgreementItem.Quantity = Decimal.One;
          this.UpdatePrices(this._covenantAgreementItem, itemBe);

          // With the attribute module active and the cached item having attributes, clones of its
          // attributes are offered through SelectItemAttributeRequest. With no subscriber the
          // draft keeps its values and no attributes key is set.
          if (this.AttributesVisible)
          {
            var itemAttributes = new List<ItemAttribute>();
            if (this._covenantAgreementItem != null && GlobalVars.GlobalDictionaryItems.ContainsKey(this._covenantAgreementItem.ItemKeyId) && GlobalVars.GlobalDictionaryItems[this._covenantAgreementItem.ItemKeyId].AttributeInfo.HasAttributes)
            {
              foreach (var attribute in GlobalVars.GlobalDictionaryItems[this._covenantAgreementItem.ItemKeyId].AttributeInfo.Attributes)
              {
                ItemAttribute newAttibute = attribute.Clone();
                itemAttributes.Add(newAttibute);
              }

              var item = new SelectItemAttributeEventArgs(itemAttributes, false, false);
              if (this.SelectItemAttributeRequest != null)
              {
                this.SelectItemAttributeRequest(this, item);
                // A handled request stores the chosen attributes code on the draft; an unhandled
                // one discards the draft and clears the key.
                if (item.Handle)
                {
                  this._covenantAgreementItem.AttributesKey = item.ItemAttributesCode;
                }
                else
                {
                  this.CovenantAgreementItem = new CovenantAgreementItem()
                  {
                    Id = this._covenantsAgreement.Id
                  };
                  this._covenantAgreementItemKeyId = "";
                  this.RaisePropertyChanged("CovenantAgreementItem");
                  this.RaisePropertyChanged("CovenantAgreementItemKeyId");
                }
              }
            }
          }

          this.RaisePropertyChanged("CovenantAgreementItemKeyId");
          this.RaisePropertyChanged("CovenantAgreementItem");
          this.RaisePropertyChanged("CovenantAgreement");
        }
      }
    }

    public CovenantAgreementItem CovenantAgreementItem
    {
      get
      {
        return this._covenantAgreementItem;
      }
      set
      {
        this._covenantAgreementItem = value;
      }
    }

    public List<XConfigDocumentsSeriesBE> ListDocumentSeries
    {
      get
      {
        return this._documentsSeriesList;
      }
    }

    /// <summary>
    /// Looks the agreement's series up in the filtered list. When it is missing there, for example
    /// because the series is inactive, it is searched in the global list excluding only offline
    /// series and appended so the combo can display it. The list therefore grows over time.
    /// </summary>
    public XConfigDocumentsSeriesBE DocumentSerieSelected
    {
      get
      {
        XConfigDocumentsSeriesBE seriesToFind = (XConfigDocumentsSeriesBE) null;
        if (this._covenantsAgreement != null)
        {
          seriesToFind = this.ListDocumentSeries.FirstOrDefault<XConfigDocumentsSeriesBE>((Func<XConfigDocumentsSeriesBE, bool>) (x => x.Id == this.CovenantsAgreement.DocumentSerie));
          if (seriesToFind == null)
          {
            seriesToFind = ((IEnumerable<XConfigDocumentsSeriesBE>) GlobalVars.GlobalListXConfigDocumentsSeries).FirstOrDefault<XConfigDocumentsSeriesBE>((Func<XConfigDocumentsSeriesBE, bool>) (x => x.Id == this.CovenantsAgreement.DocumentSerie && !x.Offline));
            if (seriesToFind != null)
            {
              this.ListDocumentSeries.Add(seriesToFind);
              this.RaisePropertyChanged("ListDocumentSeries");
            }
          }
        }
        return seriesToFind;
      }
      // The value must not be null because its Id is read directly.
      set
      {
        this.CovenantsAgreement.DocumentSerie = value.Id;
        this.RaisePropertyChanged("DocumentSerieSelected");
      }
    }

    public List<XConfigDocumentsTypesBE> ListDocumentTypes
    {
      get
      {
        return this._documentsTypesList;
      }
    }

    public XConfigDocumentsTypesBE DocumentTypeSelected
    {
      get
      {
        if (this._covenantsAgreement != null)
          return this.ListDocumentTypes.FirstOrDefault<XConfigDocumentsTypesBE>((Func<XConfigDocumentsTypesBE, bool>) (x => x.Id == this._covenantsAgreement.DocumentType));
        return (XConfigDocumentsTypesBE) null;
      }
      // Null clears the document type to 0, which CanSaveCovenantsAgreement reports as missing.
      // Otherwise it stores the Id and rebuilds the conversion targets, with a placeholder of Id 0
      // first.
      set
      {
        if (value == null)
        {
          this._covenantsAgreement.DocumentType = 0;
        }
        else
        {
          this._covenantsAgreement.DocumentType = value.Id;
          // A candidate is kept when IsInvoiceTypeAllowedToConvert, with the candidate's invoice
          // type as origin and the selected type's as destination, returns the candidate's own
          // type. For example, with the selected type "FT", candidates "GT", "FP" and "DI" qualify
          // while "NC" does not.
          List<XConfigDocumentsTypesBE> list = GlobalVars.GlobalListXConfigDocumentsTypes.FindAll((Predicate<XConfigDocumentsTypesBE>) (x =>
          {
            if (x.DocumentType == 0)
              return x.InvoiceType == this.IsInvoiceTypeAllowedToConvert(x.InvoiceType, value.InvoiceType);
            return false;
          }));
          list.Insert(0, new XConfigDocumentsTypesBE()
          {
            Id = 0,
            Description = Language.Translate(32258)
          });
          // The list is replaced and announced only when its contents differ, which avoids
          // needless rebinding of the conversion combo.
          if (!this.AreListsEquals<XConfigDocumentsTypesBE, XConfigDocumentsTypesBE>(list, this._docTypesAllowedToConvert))
          {
            this._docTypesAllowedToConvert = list;
            this.RaisePropertyChanged("DocTypesAllowedToConvert");
          }
        }
        this.RaisePropertyChanged("DocumentTypeSelected");
      }
    }

    public List<XConfigDocumentsTypesBE> DocTypesAllowedToConvert
    {
      get
      {
        return this._docTypesAllowedToConvert;
      }
    }

    public int SelectedDocTypeIdAllowedToConvert
    {
      get
      {
        if (this._covenantsAgreement == null)
          return 0;
        return this._covenantsAgreement.DocumentTypeToConvert;
      }
      set
      {
        this._covenantsAgreement.DocumentTypeToConvert = value;
        this.RaisePropertyChanged("SelectedDocTypeIdAllowedToConvert");
      }
    }

    public List<PaymentModeBE> ListPaymentModes
    {
      get
      {
        return this._paymentModes;
      }
    }

    public PaymentModeBE PaymentModeSelected
    {
      get
      {
        PaymentModeBE paymentModeBe = (PaymentModeBE) null;
        if (this._covenantsAgreement != null)
          paymentModeBe = this._paymentModes.FirstOrDefault<PaymentModeBE>((Func<PaymentModeBE, bool>) (x => x.Id == this.CovenantsAgreement.PaymentMode));
        return paymentModeBe;
      }
      // The value must not be null because its Id is read directly.
      set
      {
        this.CovenantsAgreement.PaymentMode = value.Id;
        this.RaisePropertyChanged("PaymentModeSelected");
      }
    }

    /// <summary>
    /// Built once: the base menu is cached, and when it has at least one group an "Operations"
    /// group with the assign-to-customers button is added to the first group.
    /// </summary>
    public override MenuGroups Menu
    {
      get
      {
        if (this._menu == null)
        {
          this._menu = base.Menu;
          if (this._menu != null && this._menu.Items != null && this._menu.Items.Count > 0)
          {
            MenuGroup menuGroup = new MenuGroup("Operations", Language.Translate(32497));
            menuGroup.Items.Add((MenuItem) this.CreateMenuButton("AssignEntities", Language.Translate(41889), "", "16x16/invoice-to_customers.png", "32x32/invoice-to_customers.png", new Action<CommandParameter>(this.AssignCovenantToCustomers)));
            this._menu.Items[0].Items.Add((MenuItem) menuGroup);
          }
        }
        return this._menu;
      }
    }

    /// <summary>
    /// Unsaved agreements cannot be assigned, so a warning is shown instead. Otherwise the request
    /// event is raised only if something subscribes to it.
    /// </summary>
    private void AssignCovenantToCustomers(CommandParameter obj)
    {
      if (this.IsNew)
      {
        MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(31581), Language.Translate(41890));
      }
      else
      {
        if (this.AssignCovenantToCustomersRequest == null)
          return;
        this.AssignCovenantToCustomersRequest((object) this, (EventArgs) null);
      }
    }

    public ObservableCollection<Column> ItemCAColumns
    {
      get
      {
        return this._tableItemsCAColumns;
      }
    }

    /// <summary>
    /// Defines the grid columns for item lines; GetNextEditableColumn walks them in this order
    /// using each column's ReadOnly flag.
    /// </summary>
    private ObservableCollection<Column> FillColumnItemCAList()
    {
      return new ObservableCollection<Column>()
      {
        new Column("ItemKeyId", Language.Translate(32543), true, (CellTemplateAttribute) null, 96.0, true, false),
        new Column("DescriptionHolder", Language.Translate(32544), true, (CellTemplateAttribute) null, 202.0, true, false),
        new Column("Quantity", Language.Translate(32545), false, (CellTemplateAttribute) new QuantityCellTemplateAttribute(), 104.0, true, true),
        new Column("UnitPrice", Language.Translate(32546), false, (CellTemplateAttribute) new AmountCellTemplateAttribute(true), 104.0, true, true),
        new Column("Discount", Language.Translate(32547), false, (CellTemplateAttribute) null, 95.0, true, true)
      };
    }

    /// <summary>
    /// Adds up the selected weekday values. For example, selected values 1 and 4 give 5, and no
    /// selection gives 0.
    /// </summary>
    private void CalculateValue()
    {
      int num = 0;
      if (this._weekdaysSelected.Count > 0)
      {
        foreach (int weekdays in this._weekdaysSelected)
          num += weekdays;
      }
      this._dailyValue = num;
    }

    /// <summary>
    /// Reverses CalculateValue by adding each DailyType member whose bits are all contained in
    /// _dailyValue. For example, 5 brings back the members with values 1 and 4.
    /// </summary>
    private void PeriodicityValueToCollection()
    {
      foreach (DailyType dailyType in (DailyType[]) Enum.GetValues(typeof (DailyType)))
      {
        if (((int) this._dailyValue & (int) dailyType) == (int) dailyType)
          this._weekdaysSelected.Add((int) dailyType);
      }
    }

    public string MaskCurrency
    {
      get
      {
        return GlobalVars.GlobalCurrency.MaskCurrency(false, true);
      }
    }

    /// <summary>
    /// LastCovenantsAgreementIndex below 0 means an empty list, so nothing happens. The KeyId
    /// assignment loads the record and the index is then set explicitly.
    /// </summary>
    protected override void NavigateFirst()
    {
      if (this._presenter.LastCovenantsAgreementIndex < 0)
        return;
      this.KeyId = this._presenter.GetCovenantsAgreementFromList(0).Name;
      this._currentIndex = 0;
    }

    protected override void NavigateLast()
    {
      if (this._presenter.LastCovenantsAgreementIndex < 0)
        return;
      this.KeyId = this._presenter.GetCovenantsAgreementFromList(this._presenter.LastCovenantsAgreementIndex).Name;
      this._currentIndex = this._presenter.LastCovenantsAgreementIndex;
    }

    /// <summary>
    /// Moves one position forward and wraps to the first record after the last one.
    /// NavigatePrevious mirrors this and wraps to the last record.
    /// </summary>
    protected override void NavigateNext()
    {
      if (this._presenter.LastCovenantsAgreementIndex >= 0 && this._currentIndex < this._presenter.LastCovenantsAgreementIndex)
      {
        ++this._currentIndex;
        this.KeyId = this._presenter.GetCovenantsAgreementFromList(this._currentIndex).Name;
      }
      else
        this.NavigateFirst();
    }

    protected override void NavigatePrevious()
    {
      if (this._presenter.LastCovenantsAgreementIndex >= 0 && this._currentIndex > 0)
      {
        --this._currentIndex;
        this.KeyId = this._presenter.GetCovenantsAgreementFromList(this._currentIndex).Name;
      }
      else
        this.NavigateLast();
    }

    /// <summary>
    /// An empty field name returns the first editable column. Otherwise it returns the first
    /// editable column after the named one, matched case-insensitively. Null means there is none
    /// after it or the name was not found.
    /// </summary>
    public Column GetNextEditableColumn(string FieldName)
    {
      if (FieldName == "")
      {
        foreach (Column tableItemsCaColumn in this._tableItemsCAColumns)
        {
          if (!tableItemsCaColumn.ReadOnly)
            return tableItemsCaColumn;
        }
        return (Column) null;
      }
      bool flag = false;
      foreach (Column tableItemsCaColumn in this._tableItemsCAColumns)
      {
        if (tableItemsCaColumn.FieldName.Equals(FieldName, StringComparison.InvariantCultureIgnoreCase))
          flag = true;
        else if (flag && !tableItemsCaColumn.ReadOnly)
          return tableItemsCaColumn;
      }
      return (Column) null;
    }

    /// <summary>
    /// Runs only when the cached _priceType is -1, and needs a selected row. It applies the same
    /// tax math as the add command: with tax, 123 at a 23 rate gives net 100.00; without tax, 100
    /// gives a tax-included price of 123.00.
    /// </summary>
    public void SetPriceManual(decimal newValue)
    {
      if (this._priceType != -1)
        return;
      if (this._covenantsAgreement.WithTax)
      {
        ItemBE itemBe;
        GlobalVars.GlobalDictionaryItems.TryGetValue(this._selectedRowCovenantAgreementItem.ItemKeyId, out itemBe);
        if (itemBe == null)
          itemBe = new ItemPresenter().GetItem(this._selectedRowCovenantAgreementItem.ItemKeyId);
        TaxCodeProvider taxCodeProvider = new TaxCodeProvider();
        decimal num = taxCodeProvider.GetPrimaryTaxValue(itemBe.Tax1, GlobalVars.GlobalXConfigBE.RegionId) + taxCodeProvider.GetSecondaryTaxValue(itemBe.Tax1, GlobalVars.GlobalXConfigBE.RegionId);
        this._selectedRowCovenantAgreementItem.UnitPrice = newValue;
        this._selectedRowCovenantAgreementItem.TaxIncludedPrice = this._selectedRowCovenantAgreementItem.UnitPrice;
        this._selectedRowCovenantAgreementItem.NetPrice = Math.Round(this._selectedRowCovenantAgreementItem.UnitPrice / (Decimal.One + num / new Decimal(100)), 2, MidpointRounding.AwayFromZero);
      }
      else
      {
        ItemBE itemBe;
        GlobalVars.GlobalDictionaryItems.TryGetValue(this._selectedRowCovenantAgreementItem.ItemKeyId, out itemBe);
        if (itemBe == null)
          itemBe = new ItemPresenter().GetItem(this._selectedRowCovenantAgreementItem.ItemKeyId);
        TaxCodeProvider taxCodeProvider = new TaxCodeProvider();
        decimal num1 = taxCodeProvider.GetPrimaryTaxValue(itemBe.Tax1, GlobalVars.GlobalXConfigBE.RegionId) + taxCodeProvider.GetSecondaryTaxValue(itemBe.Tax1, GlobalVars.GlobalXConfigBE.RegionId);
        this._selectedRowCovenantAgreementItem.UnitPrice = newValue;
        this._selectedRowCovenantAgreementItem.NetPrice = this._selectedRowCovenantAgreementItem.UnitPrice;
        decimal num2 = Math.Round(this._selectedRowCovenantAgreementItem.UnitPrice * (num1 / new Decimal(100)), 2, MidpointRounding.AwayFromZero);
        this._selectedRowCovenantAgreementItem.TaxIncludedPrice = this._selectedRowCovenantAgreementItem.UnitPrice + num2;
      }
    }

    /// <summary>
    /// Works on a clone with the description replaced, so the loaded agreement's own Description is
    /// not modified. It uses the agreement's LastProcessDate together with the given dates. Null or
    /// empty input is returned unchanged.
    /// </summary>
    public string ParseFunctionsInDescription(string description, DateTime creationDate, DateTime processDate)
    {
      if (!string.IsNullOrEmpty(description))
      {
        CovenantsAgreement covenantsAgreement = this._covenantsAgreement.Clone();
        covenantsAgreement.Description = description;
        description = covenantsAgreement.ParseFunctionsInDescription(creationDate, processDate, covenantsAgreement.LastProcessDate);
      }
      return description;
    }

    /// <summary>
    /// Returns the origin type when converting it into the destination is allowed, and null
    /// otherwise, so callers can compare the result with the origin. "DI" is allowed for any
    /// destination; an empty destination or an origin not listed always gives null.
    /// </summary>
    private string IsInvoiceTypeAllowedToConvert(string invoiceTypeOrigin, string invoiceTypeDestination)
    {
      if (!string.IsNullOrEmpty(invoiceTypeDestination))
      {
        switch (invoiceTypeOrigin)
        {
          case "DI":
            return invoiceTypeOrigin;
          case "GA":
          case "GC":
          case "GD":
          case "GR":
          case "GT":
            if (invoiceTypeDestination == "FT" || invoiceTypeDestination == "FS" || invoiceTypeDestination == "FR")
              return invoiceTypeOrigin;
            break;
          case "FP":
          case "NE":
          case "NR":
          case "ORC":
            if (invoiceTypeDestination == "FT" || invoiceTypeDestination == "FS" || invoiceTypeDestination == "FR" || invoiceTypeDestination == "GT" || invoiceTypeDestination == "GR")
              return invoiceTypeOrigin;
            break;
          case "FR":
          case "FS":
          case "FT":
            if (invoiceTypeDestination == "ND" || invoiceTypeDestination == "NC")
              return invoiceTypeOrigin;
            break;
          case "NC":
            if (invoiceTypeDestination == "ND")
              return invoiceTypeOrigin;
            break;
          case "ND":
            if (invoiceTypeDestination == "NC")
              return invoiceTypeOrigin;
            break;
        }
      }
      return (string) null;
    }

    /// <summary>
    /// Two lists are equal when they have the same count and every element pair has the same
    /// ToString(); a null and an empty list count as equal. For example, an empty list against one
    /// with a single entry is unequal.
    /// </summary>
    private bool AreListsEquals<T, K>(List<T> a, List<K> b)
    {
      bool flag = false;
      if (a != null && a.Count > 0 && (b != null && b.Count > 0) && a.Count == b.Count)
      {
        flag = true;
        for (int index = 0; index < b.Count; ++index)
        {
          if (a[index].ToString() != b[index].ToString())
          {
            flag = false;
            break;
          }
        }
      }
      else if ((a == null || a.Count == 0) && (b == null || b.Count == 0))
        flag = true;
      else
        flag = false;
      return flag;
    }

    public override bool IsNew
    {
      get
      {
        return this._isnew;
      }
      protected set
      {
        this._isnew = value;
      }
    }

    /// <summary>
    /// Re-evaluated on every read, so a change in the license state takes effect at the next item
    /// key change.
    /// </summary>
    public bool AttributesVisible
    {
      get
      {
        return SolroMex.IsModuleActive(LicenseModules.ItemAttribute);
      }
    }
  }
}
