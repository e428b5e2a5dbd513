/*
 * Edits one advanced discount at a time. It works on a copy made by Clone() of an entry in
 * AdvancedDiscountManager.Discounts, and the constructor loads that shared list if it has not been
 * loaded yet. Assigning AdvancedDiscount is the central step. It finds the entry's position in the
 * shared list, sets the new flag, copies or creates the model, rebuilds the applied-to choices and
 * passes the model to the base class through SetModel and OnCreate. Navigation, NewEntity and a
 * successful save all go through that setter. The template type, week-day, terminal and filter
 * properties write directly into the copy. SaveEntity checks permissions, runs local validation
 * and may ask for update confirmation before it gives the copy to the presenter.
 */
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.Utils;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalnoRa.GC.Core.ViewModel
{
    public class AdvancedDiscountViewModel : EntityViewModel<AdvancedDiscount>
    {
        #region Atributes
        /// <summary>
        /// Maps each template type in AdvancedDiscountManager.DiscountTemplates to its display
        /// name. It is built once, when the field is initialized, and TemplatesDictionary returns
        /// it unchanged. ToDictionary throws if the template list holds the same type twice.
        /// </summary>
        private Dictionary<Type, string> _templatesDictionary = AdvancedDiscountManager.DiscountTemplates.ToDictionary(x => x, y => y.GetClassDisplayName());
        /// <summary>
        /// Rebuilt by every FillAppliedToDictionary call from the current template's CanBeMatchedOn
        /// value, so its entries always follow the template that was set last.
        /// </summary>
        private Dictionary<AdvancedDiscount.AppliesTo, string> _appliedToDictionary;
        private RalnoRa.Entities.AdvancedDiscount _model;
        private AdvancedDiscountPresenter _presenter = new AdvancedDiscountPresenter();
        private bool _isnew = true;
        /// <summary>
        /// Position of the edited discount in AdvancedDiscountManager.Discounts, or -1 for a new
        /// one. NavigateNext, NavigatePrevious and CanExecute use it to step through the shared
        /// list and to decide which navigation buttons are enabled.
        /// </summary>
        private int _currentIndex = -1;
        /// <summary>
        /// Runtime type of the current template object. The AdvancedDiscount setter compares its
        /// old and new values to decide whether to raise one extra change notification.
        /// </summary>
        private Type _advancedDiscountObjectType;
        /// <summary>
        /// The WeekDaysAvailability flags split into an array for a multi-select binding. It is
        /// null for a freshly created discount.
        /// </summary>
        private WeekDay[] _selectedWeekDays;
        /// <summary>
        /// Columns of AdvancedDiscountTarget. The Filter setter passes them to
        /// FilterCriteriaGroup.Process.
        /// </summary>
        private List<Column> _filterColumns;
        #endregion

        #region Construtores
        /// <summary>
        /// Inicializa uma nova instancia de AdvancedDiscountViewModel class
        /// </summary>
        public AdvancedDiscountViewModel() : this(false)
        {

        }

        /// <summary>
        /// Inicializa uma nova instancia de AdvancedDiscountViewModel class
        /// </summary>
        public AdvancedDiscountViewModel(bool forEntityList)
        {
            this.SupportsNavigation = true;
            this.ForEntityList = forEntityList;
            _filterColumns = new List<Column>(typeof(AdvancedDiscountTarget).GetColumns());
            // _model is still null at this point, so the dictionary starts out empty until a
            // discount is assigned.
            FillAppliedToDictionary();
            RaiseProperties();

            // Discounts must be loaded before any navigation or AdvancedDiscount assignment,
            // because those index into the list without a null check.
            if (AdvancedDiscountManager.Discounts == null)
                AdvancedDiscountManager.LoadDiscounts();

            Initialize(this);
        }

        /// <summary>
        /// Rebuilds the applied-to choices from the template's CanBeMatchedOn. The comparisons use
        /// ==, so only an exact value matches. For example, Line|Document yields both entries, Line
        /// alone yields only Line, and any other combination adds nothing. The AppliedToDictionary
        /// notification is raised in every case.
        /// </summary>
        private void FillAppliedToDictionary()
        {
            _appliedToDictionary = new Dictionary<AdvancedDiscount.AppliesTo, string>();
            // With no model or no template object, the dictionary stays empty.
            if (_model != null && _model.Object != null)
            {
                if (_model.Object.CanBeMatchedOn == (AdvancedDiscountMatchingGroup.Line | AdvancedDiscountMatchingGroup.Document))
                {
                    _appliedToDictionary.Add(AdvancedDiscount.AppliesTo.Line, AdvancedDiscount.AppliesTo.Line.GetEnumDisplayName());
                    _appliedToDictionary.Add(AdvancedDiscount.AppliesTo.Document, AdvancedDiscount.AppliesTo.Document.GetEnumDisplayName());
                }
                else if (_model.Object.CanBeMatchedOn == AdvancedDiscountMatchingGroup.Line)
                {
                    _appliedToDictionary.Add(AdvancedDiscount.AppliesTo.Line, AdvancedDiscount.AppliesTo.Line.GetEnumDisplayName());
                }
                else if (_model.Object.CanBeMatchedOn == AdvancedDiscountMatchingGroup.Document)
                {
                    // A template that matches only on the document forces AppliedTo to Document, even though the
                    // type setter has just reset it to Line.
                    _model.AppliedTo = AdvancedDiscount.AppliesTo.Document;
                    _appliedToDictionary.Add(AdvancedDiscount.AppliesTo.Document, AdvancedDiscount.AppliesTo.Document.GetEnumDisplayName());
                }
            }
            this.RaisePropertyChanged("AppliedToDictionary");
        }
        #endregion

        #region Propriedades
        public Dictionary<Type, string> TemplatesDictionary
        {
            get { return _templatesDictionary; }
        }

        public Dictionary<AdvancedDiscount.AppliesTo, string> AppliedToDictionary
        {
            get { return _appliedToDictionary; }
        }

        public List<Column> FilterColumns { get { return _filterColumns; } }

        public RalnoRa.Entities.AdvancedDiscount AdvancedDiscount
        {
            get
            {
                return _model;
            }

            // Every discount switch goes through this setter. A non-null value is looked up by Id
            // in the shared list and copied. A null value builds a new default discount. Both
            // paths then refresh the dependent state and notify the base class.
            set
            {
                if (value != null)
                {
                    // FindIndex returns -1 when no entry has this Id, which marks the discount as
                    // new below.
                    _currentIndex = AdvancedDiscountManager.Discounts.FindIndex(x => x.Id == value.Id);

                    if (_currentIndex >= 0 && _currentIndex < AdvancedDiscountManager.Discounts.Count)
                        _isnew = false;
                    else
                        _isnew = true;

                    _model = value.Clone();
                    // Expands the flags value into an array of the WeekDay values it contains. For
                    // example, Monday|Friday gives an array holding Monday and Friday.
                    _selectedWeekDays = ((WeekDay[])Enum.GetValues(typeof(WeekDay)))
                                                        .Where(weekDay => _model.WeekDaysAvailability.HasFlag(weekDay))
                                                        .ToArray();
                }
                else
                {
                    _currentIndex = -1;
                    _isnew = true;
                    // A new discount starts with a fresh Id, runs from now until one month later,
                    // has no week days and uses an OffersTemplate. Its Order is one above the
                    // highest existing Order. For example, orders 3, 7 and 5 give 8, and an empty
                    // list gives 1.
                    _model = new RalnoRa.Entities.AdvancedDiscount()
                    {
                        Id = Guid.NewGuid(),
                        StartDate = DateTime.Now,
                        EndDate = DateTime.Now.AddMonths(1),
                        WeekDaysAvailability = WeekDay.None,
                        Object = new OffersTemplate(),
                        PreCompiledObjectType = typeof(OffersTemplate).ToString(),
                        HasPreCompiledObject = true,
                        AppliedTo = AdvancedDiscount.AppliesTo.Line,
                        Order = AdvancedDiscountManager.Discounts.Count > 0 ? AdvancedDiscountManager.Discounts.OrderByDescending(item => item.Order).First().Order + 1 : 1
                    };
                    _selectedWeekDays = null;
                }
                // The extra AdvancedDiscountObject notification is raised only when a previous
                // type exists and equals the new one.
                var oldType = _advancedDiscountObjectType;
                _advancedDiscountObjectType = _model.Object?.GetType();
                FillAppliedToDictionary();
                RaiseProperties();
                if (oldType != null && _advancedDiscountObjectType == oldType)
                    RaisePropertyChanged("AdvancedDiscountObject");
                // SetModel runs before OnCreate, so handlers of OnCreate already see the new model
                // as the current one.
                SetModel(_model);
                OnCreate(_model);
            }
        }

        public Type AdvancedDiscountObjectType
        {
            get
            {
                return _advancedDiscountObjectType;
            }

            // Choosing a type throws away the current template object and creates a new one
            // through its parameterless constructor. Activator.CreateInstance throws for a null
            // type or one without such a constructor. AppliedTo is reset to Line, and
            // FillAppliedToDictionary may then force it to Document.
            set
            {
                _advancedDiscountObjectType = value;
                _model.Object = (IDiscountObjectTemplate)Activator.CreateInstance(_advancedDiscountObjectType);
                // Stores the template's full type name as a string alongside the object.
                _model.PreCompiledObjectType = _model.Object?.GetType().ToString();
                _model.HasPreCompiledObject = _model.PreCompiledObjectType != null;
                _model.AppliedTo = AdvancedDiscount.AppliesTo.Line;
                FillAppliedToDictionary();
                this.RaisePropertyChanged("AdvancedDiscount");
                this.RaisePropertyChanged("AdvancedDiscount.Object");
            }
        }

        public object SelectedWeekDays
        {
            get
            {
                return _selectedWeekDays;
            }
            set
            {
                // Accepts any IList whose first item is a WeekDay and ORs all the items together.
                // For example, Monday and Wednesday give Monday|Wednesday. Every item has to be a
                // WeekDay, or the cast in the foreach throws.
                if (value != null && value is System.Collections.IList && ((System.Collections.IList)value).Count > 0 && ((System.Collections.IList)value)[0] is WeekDay)
                {
                    WeekDay _target = WeekDay.None;
                    foreach (WeekDay weekday in ((System.Collections.IList)value))
                    {
                        _target = _target | weekday;
                    }
                    _model.WeekDaysAvailability = _target;
                    _selectedWeekDays = ((System.Collections.IList)value).Cast<WeekDay>().ToArray();
                }
                else if (value != null && value is System.Collections.IList)
                {
                    _model.WeekDaysAvailability = WeekDay.None;
                    _selectedWeekDays = new WeekDay[0];
                }
                else
                {
                    _model.WeekDaysAvailability = WeekDay.None;
                    _selectedWeekDays = null;
                }
                this.RaisePropertyChanged("SelectedWeekDays");
            }
        }

        public object IncludedTerminals
        {
            get
            {
                // Reading replaces a null terminal list with an empty array, so the getter changes
                // the model.
                if (_model.IncludedTerminals == null)
                    _model.IncludedTerminals = new int[] { };
                return _model.IncludedTerminals;
            }
            set
            {
                // Only a non-empty list whose first item is an int is copied. Anything else stores
                // an empty array, which ValidateModel then rejects.
                if (value != null && value is System.Collections.IList && ((System.Collections.IList)value).Count > 0 && ((System.Collections.IList)value)[0] is int)
                {
                    _model.IncludedTerminals = ((System.Collections.IList)value).Cast<int>().ToArray();
                }
                else
                {
                    _model.IncludedTerminals = new int[] { };
                }
                this.RaisePropertyChanged("IncludedTerminals");
            }
        }

        public FilterCriteriaGroup Filter
        {
            get
            {
                return _model.TargetObject;
            }
            set
            {
                _model.TargetObject = value;
                // Target is always recomputed from TargetObject through the filter columns, and it
                // is cleared when the filter is null.
                if (_model.TargetObject != null)
                {
                    _model.Target = _model.TargetObject.Process(_filterColumns);
                }
                else
                {
                    _model.Target = null;
                }
                this.RaisePropertyChanged("Filter");
            }
        }
        #endregion

        #region Metodos
        /// <summary>
        /// Notifies every bound property at once, including the nested "AdvancedDiscount.Object"
        /// path, after the model has been replaced.
        /// </summary>
        private void RaiseProperties()
        {
            this.RaisePropertyChanged("AdvancedDiscount");
            this.RaisePropertyChanged("AdvancedDiscount.Object");
            this.RaisePropertyChanged("AdvancedDiscountObjectType");
            this.RaisePropertyChanged("Filter");
            this.RaisePropertyChanged("SelectedWeekDays");
            this.RaisePropertyChanged("IncludedTerminals");
            this.RaisePropertyChanged("Title");
        }

        /// <summary>
        /// Checks the ".new" or ".edit" permission, then runs CanSave. It may ask for confirmation,
        /// then runs base validation and the presenter save. After a successful save it reloads the
        /// saved model through the AdvancedDiscount setter and notifies listeners.
        /// </summary>
        public override void SaveEntity(CommandParameter param)
        {
            if (_isnew && !SystemSettings.CurrentUser.CheckActionPermission(typeof(AdvancedDiscountViewModel).Name + ".new"))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32302), Language.Translate(32417));
                return;
            }
            else if (!_isnew && !SystemSettings.CurrentUser.CheckActionPermission(typeof(AdvancedDiscountViewModel).Name + ".edit"))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32302), Language.Translate(32417));
                return;
            }
            this.RaisePropertyChanged("ApplyFilter");
            if (!this.CanSave())
                return;
            MessageResult result = MessageResult.Yes;
            var action = string.Empty;
            try
            {
                // The action text comes from ExtraData. Any exception from ToString is swallowed,
                // which leaves the action empty.
                if (param != null && param.ExtraData != null)
                    action = param.ExtraData.ToString();
            }
            catch { }

            // Confirmation is asked only for an existing discount, only when the user preference
            // is on, and only when the save does not come from closing the view.
            if (!_isnew && SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation && action != "onClose")
            {
                result = MessageDispatcher.Show(Language.Translate(34056), Language.Translate(34057), MessageButton.YesNo, MessageImage.Question);
            }

            // Closing the view always counts as confirmed.
            if (action == "onClose")
            {
                result = MessageResult.Yes;
            }

            // Saves when the discount is new, when the user confirmed, or when the preference does
            // not ask for confirmation.
            if (_isnew || result == MessageResult.Yes || !SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
            {
                RalnoRa.Entities.FunctionResponse response = this.Validate(param);
                if (response.Success)
                {
                    if (_presenter.Save(_model, _isnew))
                    {
                        this.OnResponseSuccess();
                        if (_isnew)
                            MessageDispatcher.ViewMessage(Language.Translate(37419), Language.Translate(33452));
                        else
                        {
                            MessageDispatcher.ViewMessage(Language.Translate(37419), Language.Translate(34694));
                        }
                        // Re-running the setter recomputes the index, the new flag and a fresh
                        // clone from the saved model. OnSaved gets the new flag from before the save.
                        bool wasNew = _isnew;
                        this.AdvancedDiscount = _model;
                        RaiseRefreshData();
                        this.OnEntitySaved(_model);
                        this.OnSaved(_model, wasNew);
                    }
                    else
                    {
                        this.OnResponseUnsuccess(response);
                    }
                }
                else
                {
                    this.OnResponseUnsuccess(response);
                }
            }
        }

        /// <summary>
        /// Saving is blocked only if CanCloseRecord refuses. Assigning null makes the setter build
        /// a new default OffersTemplate discount.
        /// </summary>
        public override void NewEntity(CommandParameter param = null)
        {
            if (this.CanCloseRecord())
            {
                this.AdvancedDiscount = null;
            }
        }

        /// <summary>
        /// Deletes only existing discounts. After the presenter reports success, the base class is
        /// notified, the model is cleared, the data is refreshed and the view is closed.
        /// </summary>
        public override void DeleteEntity(CommandParameter param = null)
        {
            try
            {
                if (this.CanDelete())
                {
                    if (_presenter.Delete(_model))
                    {
                        OnDelete(_model);
                        SetModel(null);
                        RaiseRefreshData();
                        CloseView(null);
                    }
                }
            }
            catch (Exception cEx)
            {
                throw cEx;
            }
        }

        /// <summary>
        /// Collects every validation message and shows them in a single dialog when showMessage is
        /// true. If IsBeingEdited is true, a single message is added and model validation is
        /// skipped.
        /// </summary>
        private bool CanSave(bool showMessage = true)
        {
            var message = new List<string>();
            if (this.IsBeingEdited)
            {
                message.Add(Language.Translate(32342));
            }
            else if (_model != null)
            {
                ValidateModel(message);
            }
            if (message.Count > 0)
            {
                if (showMessage)
                {
                    MessageValidation.ShowMessage(Language.Translate(32290), Language.Translate(32349), Language.Translate(32350), message, ViewMessageImage.Warning);
                }
                return false;
            }
            return true;
        }

        private void ValidateModel(List<string> message)
        {
            if (string.IsNullOrEmpty(_model.Description))
                message.Add(Language.Translate(41743));

            if (_model.StartDate > _model.EndDate)
                message.Add(Language.Translate(41744));

            // AppliedTo is checked only for being negative.
            if (_model.AppliedTo < 0)
                message.Add(Language.Translate(41745));

            if (_model.WeekDaysAvailability == WeekDay.None)
                message.Add(Language.Translate(41746));

            // A null or empty terminal array both count as no terminals selected.
            if (_model.IncludedTerminals == null || (_model.IncludedTerminals != null && _model.IncludedTerminals.Length == 0))
                message.Add(Language.Translate(41747));

            this.ValidateObject(message);
        }

        /// <summary>
        /// Only OffersTemplate, DiscountInDocumentTotalTemplate and CampaignTemplate have extra
        /// checks. Any other template passes without further validation.
        /// </summary>
        private void ValidateObject(List<string> message)
        {
            if (_model.Object is OffersTemplate ot)
                ValidateOffersTemplate(ot, message);
            else if (_model.Object is DiscountInDocumentTotalTemplate ddtt)
                ValidateDiscountInDocumentTotalTemplate(ddtt, message);
            else if (_model.Object is CampaignTemplate ct)
                ValidateCampaignTemplate(ct, message);
        }

        private void ValidateOffersTemplate(OffersTemplate ot, List<string> message)
        {
            // For example, a trigger of 3 with an offer of 1 passes these checks. An offer of 4
            // with a trigger of 3 fails the offer-greater-than-trigger check.
            if (ot.TriggerAmount == decimal.Zero)
                message.Add(Language.Translate(41748));

            if (ot.OfferAmount == decimal.Zero)
                message.Add(Language.Translate(41749));

            if (ot.OfferAmount > ot.TriggerAmount)
                message.Add(Language.Translate(41750));

            if (ot.EligibleIdList == null || (ot.EligibleIdList != null && ot.EligibleIdList.Count == 0))
                message.Add(Language.Translate(41751));
        }

        private void ValidateDiscountInDocumentTotalTemplate(DiscountInDocumentTotalTemplate ddtt, List<string> message)
        {
            // Both values must be above zero. If either fails, one shared message is added.
            if (ddtt.Amount <= decimal.Zero || ddtt.Discount <= decimal.Zero)
                message.Add(Language.Translate(41752));
        }

        private void ValidateCampaignTemplate(CampaignTemplate ct, List<string> message)
        {
            // Adds one identical message for each campaign item with a blank Id. For example,
            // three blank items add three copies of the message.
            message.AddRange(ct.CampaignItems
                .Where(item => string.IsNullOrWhiteSpace(item.Id))
                .Select(item => Language.Translate(46974)));
        }

        /// <summary>
        /// Only a new, unsaved discount is refused.
        /// </summary>
        private bool CanDelete(bool showMessage = true)
        {
            if (_isnew)
            {
                if (showMessage)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32305), Language.Translate(41753));
                }
                return false;
            }
            return true;
        }
        #endregion

        #region IEntityViewModel
        public override bool IsNew
        {
            get { return _isnew; }
            protected set { _isnew = value; }
        }

        public override string[] BindingEntityKeysValues
        {
            get { return null; }
        }

        protected override bool AllowExtraFieldsConfig
        {
            get { return false; }
        }

        public override RalnoRa.Entities.AdvancedDiscount Model
        {
            get { return this._model; }
        }

        public override PresenterBase<AdvancedDiscount> Presenter
        {
            get { return this._presenter; }
        }

        public override Type ModelType
        {
            get { return typeof(AdvancedDiscount); }
        }

        /// <summary>
        /// Builds the title from the new flag and the description. It returns an empty string when
        /// there is no model.
        /// </summary>
        public override string Title
        {
            get
            {
                if (this._model != null)
                {
                    return Utils.Utils.SetTitle(this._isnew, Language.Translate(39836), Language.Translate(39835) + ": " + this._model.Description);
                }
                return string.Empty;
            }
        }

        protected override bool CanExecute(CommandParameter param)
        {
            if (param != null)
            {
                // lastIndex is Count - 1, or 0 when the shared list is not loaded. An empty loaded
                // list gives -1.
                var lastIndex = AdvancedDiscountManager.Discounts != null ? AdvancedDiscountManager.Discounts.Count - 1 : 0;
                switch (param.Action)
                {
                    case "save":
                        return true;
                    case "delete":
                        return CanDelete(false);
                    // At the end of the list, "next" is enabled only for a new discount. For
                    // example, with Count 3, index 2 returns false for a saved entry. A new
                    // discount has index -1, so "next" stays enabled whenever the list has
                    // entries.
                    case "next":
                        if (_currentIndex >= lastIndex || lastIndex < 0)
                            return _isnew;
                        return true;
                    case "previous":
                        if (_currentIndex <= 0 || lastIndex < 0)
                            return _isnew;
                        return true;
                    case "first":
                        if (_currentIndex <= 0 || lastIndex < 0)
                            return _isnew;
                        return true;
                    // "last" is enabled while the current entry is before the end, or whenever the
                    // discount is new.
                    case "last":
                        if ((_currentIndex < lastIndex && lastIndex >= 0) || _isnew)
                            return true;
                        return false;
                    default:
                        return true;
                }
            }
            return true;
        }
        public override PresenterBase BasePresenter
        {
            get { return _presenter; }
        }

        public override object BaseModel
        {
            get { return _model; }
        }
        #endregion

        #region Navigation
        /// <summary>
        /// NavigateFirst and NavigateLast do nothing on an empty list.
        /// </summary>
        protected override void NavigateFirst()
        {
            if (AdvancedDiscountManager.Discounts.Count > 0)
                this.AdvancedDiscount = AdvancedDiscountManager.Discounts[0];
        }

        protected override void NavigateLast()
        {
            if (AdvancedDiscountManager.Discounts.Count > 0)
                this.AdvancedDiscount = AdvancedDiscountManager.Discounts[AdvancedDiscountManager.Discounts.Count - 1];
        }

        /// <summary>
        /// Wraps around to the first entry at the end. A new discount has index -1 and moves to
        /// index 0.
        /// </summary>
        protected override void NavigateNext()
        {
            if (_currentIndex < AdvancedDiscountManager.Discounts.Count - 1)
            {
                this.AdvancedDiscount = AdvancedDiscountManager.Discounts[_currentIndex + 1];
            }
            else
            {
                NavigateFirst();
            }
        }

        /// <summary>
        /// From index 0, or from a new discount at -1, wraps around to the last entry.
        /// </summary>
        protected override void NavigatePrevious()
        {
            if (_currentIndex > 0 && _currentIndex < AdvancedDiscountManager.Discounts.Count)
            {
                this.AdvancedDiscount = AdvancedDiscountManager.Discounts[_currentIndex - 1];
            }
            else
            {
                NavigateLast();
            }
        }
        #endregion
    }
}
