/*
 * A view model that edits one payment mode record at a time. It loads the record by id, by
 * navigating the presenter's indexed list, or from an outside model, and saves or deletes it after
 * permission, confirmation and validation checks. Every load goes through the PaymentMode setter.
 * That setter keeps a deep copy as the working model and recomputes the shared flags (documents
 * attached, zero-increment count, list index) that CanExecute, SaveEntity and CanDeletePaymentMode
 * read later. Callers must set _isnew before assigning PaymentMode, because the setter and Title
 * both read it.
 */
using System;
using System.ComponentModel;
using System.Linq;
using RalnoRa.Framework;
using static RalnoRa.Utils.Localization;
using RalnoRa.GC.Core.Utils;
using RalnoRa.Entities;
using RalnoRa.GC.Core.Presenter;
using Newtonsoft.Json;
using RalnoRa.Utils;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The base view model reaches the working entity and its key through Model, BaseModel and the
    /// key properties overridden near the end.
    /// </summary>
    public class PaymentModeViewModel : EntityViewModel<PaymentModeBE>
    {
        /// <summary>
        /// Delegates with forEntityList false.
        /// </summary>
        public PaymentModeViewModel() : this(false) { }

        #region Variables
        /// <summary>
        /// One presenter per instance, returned by both Presenter and BasePresenter, so the base
        /// class and this class query the same source.
        /// </summary>
        private PaymentModePresenter _presenter = new PaymentModePresenter();
        /// <summary>
        /// Working copy of the record; null until the first assignment, and PaymentModeType,
        /// ModelKeyType and ModelKeyString dereference it.
        /// </summary>
        private PaymentModeBE _paymentMode;
        /// <summary>
        /// True while the record has not been saved. It picks the ".new" or ".edit" permission and
        /// blocks deletion; a successful first save or any navigation clears it.
        /// </summary>
        private bool _isnew = false;

        /// <summary>
        /// Position of the loaded record in the presenter's list, expected within
        /// 0..LastPaymentModeIndex.
        /// </summary>
        private int _currentIndex = 0;
        /// <summary>
        /// Result of MoreThanOneZeroIncrementDays for an existing zero-increment record, otherwise
        /// true. When false, deletion is refused and saving is allowed only while IncrementDays
        /// stays 0.
        /// </summary>
        private bool _moreThanOneZeroDaysIncrement = true;
        /// <summary>
        /// True when the presenter reports no documents tied to the record id; when false, deletion
        /// is refused.
        /// </summary>
        private bool _whithoutDocuments = true;
        /// <summary>
        /// Set by UpdateModel when the record came from an entity model; cleared by the next
        /// PaymentMode assignment.
        /// </summary>
        private bool _isModel = false;
        #endregion

        #region constructor
        public PaymentModeViewModel(bool forEntityList)
        {

            // Multiple instances and record navigation are enabled for this editor.
            AllowMultipleInstances = true;
            SupportsNavigation = true;
            ForEntityList = forEntityList;

        }
        #endregion

        #region Public Properties
        public override string ColumnGenerator
        {
            get
            {
                return "columnGeneratorStyleWithWidth";
            }
        }

        public int KeyId
        {
            get
            {
                // Falls back to 1 when no record is loaded.
                return _paymentMode?.Id ?? 1;
            }

            set
            {
                // An id the presenter does not know yields a blank record carrying that id, marked
                // new, with both delete-related flags reset to true.
                PaymentModeBE pm = _presenter.GetPaymentMode(value);
                if (pm == null)
                {
                    pm = new PaymentModeBE();
                    pm.Id = value;
                    _whithoutDocuments = true;
                    _moreThanOneZeroDaysIncrement = true;
                    _isnew = true;
                }
                else
                {
                    _isnew = false;
                }

                // For an entity model with an unknown id, only the id of the current edits is
                // replaced; the setter is skipped, so the flags and index keep their old values.
                if (_isModel && _isnew)
                {
                    _paymentMode.Id = value;
                }
                else
                {
                    PaymentMode = pm;
                }

                IsBeingEdited = false;

                // CheckModelEdition runs only when Permission.Any is set; in the model branch
                // pm.Id equals the requested value.
                if (Permission.Any)
                {
                    CheckModelEdition(pm.Id);
                }

                RaisePropertyChanged("KeyId");
                RaisePropertyChanged("PaymentMode");
                RaisePropertyChanged("PaymentModeType");
            }
        }

        public PaymentModeBE PaymentMode
        {
            get { return _paymentMode; }
            set
            {
                IsBeingEdited = false;

                if (Permission.Any)
                {
                    CheckModelEdition(value.Id);
                }

                // A JSON round trip yields a separate object, so view edits do not reach the
                // instance that was passed in until Save.
                _paymentMode = JsonConvert.DeserializeObject<PaymentModeBE>(JsonConvert.SerializeObject(value));
                _whithoutDocuments = !_presenter.HasDocumentsAssociated(_paymentMode.Id);

                // Only an existing record with zero increment days queries the presenter; new
                // records and nonzero increments get true.
                if (_paymentMode.IncrementDays == 0 && !_isnew)
                {
                    _moreThanOneZeroDaysIncrement = _presenter.MoreThanOneZeroIncrementDays();
                }
                else
                {
                    _moreThanOneZeroDaysIncrement = true;
                }

                // The index is re-read on every assignment, so navigation continues from whatever
                // record was loaded.
                _currentIndex = _presenter.GetPaymentModeIndex(_paymentMode);

                RaisePropertyChanged("KeyId");
                RaisePropertyChanged("PaymentMode");
                RaisePropertyChanged("PaymentModeType");
                RaisePropertyChanged("MoreThanOneZeroDaysIncrement");
                RaisePropertyChanged("Title");

                // UpdateModel sets _isModel after this setter returns, so the flag lasts only
                // until the next assignment.
                if (_isModel)
                {
                    _isModel = false;
                }

                SetModel(_paymentMode);
            }
        }

        /// <summary>
        /// Steps run in order: new/edit permission, required fields, optional confirmation,
        /// PaymentDay normalisation, then Validate and presenter Save.
        /// </summary>
        public override void SaveEntity(CommandParameter param)
        {
            try
            {
                if (_isnew)
                {
                    if (!SystemSettings.CurrentUser.CheckActionPermission(typeof(PaymentModeViewModel).Name + ".new"))
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate("USU129"), Language.Translate("USU21"));
                        return;
                    }
                }
                else
                {
                    if (!SystemSettings.CurrentUser.CheckActionPermission(typeof(PaymentModeViewModel).Name + ".edit"))
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate("USU129"), Language.Translate("USU21"));
                        return;
                    }
                }

                if (!CanSavePaymentMode(true))
                {
                    return;
                }

                MessageResult result = MessageResult.No;
                // "onClose" in ExtraData marks a save triggered by closing the view; if ToString
                // throws, ExtraData stays empty.
                string ExtraData = string.Empty;
                try
                {
                    if (param != null && param.ExtraData != null)
                        ExtraData = param.ExtraData.ToString();
                }
                catch { }

                // Only existing records are confirmed, and only when the user preference asks and
                // the view is not closing.
                if (!_isnew && SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation && ExtraData != "onClose")
                {
                    result = MessageDispatcher.Show(Language.Translate("WINPAYMENTMODE145"),
                       Language.Translate("WINPAYMENTMODE146"),
                       MessageButton.YesNo,
                       MessageImage.Question);
                }

                if (ExtraData == "onClose")
                    result = MessageResult.Yes;


                // Example: existing record, preference on, user answers No; nothing is saved and
                // the model is neither reset nor refreshed.
                if (_isnew || result == MessageResult.Yes || !SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
                {

                    // PaymentDay only applies to DayOfTheMonthAfter; every other type is stored
                    // with 0.
                    if (_paymentMode.PaymentModeType != RalnoRa.Utils.PaymentModeType.DayOfTheMonthAfter)
                    {
                        _paymentMode.PaymentDay = 0;
                    }

                    if (_isnew)
                    {

                        FunctionResponse response = Validate(param);

                        // Because of &&, Save runs only after Validate succeeds.
                        if (response.Success && _presenter.Save(_paymentMode, _isnew))
                        {
                            OnResponseSuccess();
                            MessageDispatcher.ViewMessage(Language.Translate("WINPAYMENTMODE276"),
                                Language.Translate("WINPAYMENTMODE142") + " \"" + _paymentMode.Description + "\" " + Language.Translate("WINPAYMENTMODE245"));
                            // After the first save the record counts as existing, and its index is
                            // read so navigation works from it.
                            _isnew = false;
                            _currentIndex = _presenter.GetPaymentModeIndex(_paymentMode);
                            OnEntitySaved(_paymentMode);
                        }
                        else
                        {
                            OnResponseUnsuccess(response);
                        }
                    }
                    else
                    {
                        // Existing records go through the zero-increment rule below.
                        if (_moreThanOneZeroDaysIncrement)
                        {
                            FunctionResponse response = Validate(param);

                            if (response.Success && _presenter.Save(_paymentMode, _isnew))
                            {
                                OnResponseSuccess();
                                MessageDispatcher.ViewMessage(Language.Translate("WINPAYMENTMODE276"), Language.Translate("WINPAYMENTMODE142") + " \"" +
                                    _paymentMode.Description + "\" " + Language.Translate("WINPAYMENTMODE520"));

                                OnEntitySaved(_paymentMode);
                            }
                            else
                            {
                                OnResponseUnsuccess(response);
                            }
                        }
                        else
                        {
                            // When the presenter reported no more than one zero-increment record,
                            // a record whose IncrementDays was changed away from 0 is not saved
                            // and a warning is shown instead.
                            if (_paymentMode.IncrementDays == 0)
                            {
                                FunctionResponse response = Validate(param);

                                if (response.Success && _presenter.Save(_paymentMode, _isnew))
                                {
                                    OnResponseSuccess();
                                    MessageDispatcher.ViewMessage(Language.Translate("WINPAYMENTMODE276"), Language.Translate("WINPAYMENTMODE142") + " \"" +
                                        _paymentMode.Description + "\" " + Language.Translate("WINPAYMENTMODE520"));
                                }
                                else
                                {
                                    OnResponseUnsuccess(response);
                                }
                            }
                            else
                            {
                                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate("WINPAYMENTMODE524"),
                                Language.Translate("WINPAYMENTMODE525"));
                            }
                        }
                    }

                    // Runs after every branch, including refused or failed saves, so the base
                    // model and list reflect the current copy.
                    SetModel(_paymentMode);

                    RaiseRefreshData();

                }

            }
            catch (Exception ex)

            {
                throw ex;
            }
        }

        public override void NewEntity(CommandParameter param)
        {
            // Nothing happens unless CanCloseRecord lets the current record be left.
            if (CanCloseRecord())
            {
                try
                {
                    // Set before the assignment so the setter skips the zero-increment query and
                    // Title shows the new-record text.
                    _isnew = true;
                    PaymentMode = new PaymentModeBE
                    {
                        Id = _presenter.GetNextFreePaymentModeId()
                    };

                    // Reset again after the setter, which may have changed it.
                    _moreThanOneZeroDaysIncrement = true;

                    RaisePropertyChanged("KeyId");
                    RaisePropertyChanged("PaymentMode");
                    RaisePropertyChanged("PaymentModeType");

                    // New records also get fresh extra-field entries.
                    NewExtraFieldsRegistries();
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        public override void DeleteEntity(CommandParameter param)
        {
            try
            {
                // Passing true makes refusal reasons visible; on refusal nothing is deleted.
                if (!CanDeletePaymentMode(true))
                {
                    return;
                }

                // Only after a successful delete are extra fields removed, the list refreshed, the
                // model cleared and the view closed.
                if (_presenter.Delete(_paymentMode))
                {
                    DeleteExtraFieldsRegistries();

                    RaiseRefreshData();
                    SetModel(null);

                    CloseView(null);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }


        }

        public override PaymentModeBE Model
        {
            get { return _paymentMode; }
        }

        public override PresenterBase<PaymentModeBE> Presenter
        {
            get { return _presenter; }
        }

        public override Type ModelType
        {
            get { return typeof(PaymentModeBE); }
        }

        public override string Title
        {
            get
            {
                if (_paymentMode != null)
                {
                    // Title combines the new/edit state and the description; it is empty when no
                    // record is loaded.
                    return RalnoRa.GC.Core.Utils.Utils.SetTitle(_isnew, Language.Translate("WINPAYMENTMODE07"), Language.Translate("WINPAYMENTMODE206") + " " + _paymentMode.Description);
                }
                else
                    return string.Empty;
            }
        }
        #endregion

        #region protected methods
        /// <summary>
        /// A null parameter leaves the command enabled, as do actions not listed here.
        /// </summary>
        protected override bool CanExecute(CommandParameter param)
        {
            if (param == null)
                return true;

            switch (param.Action)
            {
                case "save":
                    return CanSavePaymentMode(false);
                case "delete":
                    return CanDeletePaymentMode(false);
                // At the list end or with an empty list (LastPaymentModeIndex < 0) the button
                // stays enabled only for an unsaved new record. Example: five records, last index
                // 4, current 4 → disabled unless _isnew.
                case "next":
                    {
                        if (_currentIndex >= _presenter.LastPaymentModeIndex || _presenter.LastPaymentModeIndex < 0)
                            return _isnew;
                        else
                            return true;
                    }
                case "previous":
                    {
                        if (_currentIndex <= 0 || _presenter.LastPaymentModeIndex < 0)
                            return _isnew;
                        else
                            return true;
                    }
                case "first":
                    {
                        if (_currentIndex <= 0 || _presenter.LastPaymentModeIndex < 0)
                            return _isnew;
                        else
                            return true;
                    }
                case "last":
                    {
                        // Mirrors "next": enabled while before the last index, or for a new
                        // record.
                        return ((_currentIndex < _presenter.LastPaymentModeIndex && _presenter.LastPaymentModeIndex >= 0) || _isnew);
                    }

            }


            return true;
        }
        #endregion

        #region private methods
        /// <summary>
        /// CanExecute passes false so button state checks never open dialogs; SaveEntity passes
        /// true.
        /// </summary>
        private bool CanSavePaymentMode(bool showMessage = true)
        {
            string validationMessages = "";

            // A loaded record needs a description; working offline also blocks saving.
            if (PaymentMode != null && String.IsNullOrEmpty(PaymentMode.Description))
            {
                validationMessages += Language.Translate("WINPAYMENTMODE14") + "\n";
            }

            if (GlobalVars.IsOffline) { validationMessages += Language.Translate("ABSTORE106"); };

            if (validationMessages != "")
            {
                if (showMessage)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate("WINPAYMENTMODE199"), validationMessages);
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reasons accumulate so the user sees every blocking reason in one message.
        /// </summary>
        private bool CanDeletePaymentMode(bool showMessage = true)
        {
            string validationMessages = "";

            if (_isnew)
            {
                validationMessages += Language.Translate("WINPAYMENTMODE201") + '\n';
            }

            if (!MoreThanOneZeroDaysIncrement)
            {
                validationMessages += Language.Translate("WINPAYMENTMODE266") + '\n';
            }
            if (!_whithoutDocuments)
            {
                validationMessages += Language.Translate("WINPAYMENTMODE271") + '\n';
            }

            if (GlobalVars.IsOffline) { validationMessages += Language.Translate("ABSTORE106"); };

            if (validationMessages != "")
            {
                if (showMessage)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate("WINPAYMENTMODE235"), validationMessages);
                }

                return false;
            }

            return true;
        }

        #endregion

        public override PresenterBase BasePresenter => _presenter;

        public override object BaseModel => Model;

        public override bool IsNew { get => _isnew; protected set => _isnew = value; }

        public override bool AllowEntityModel => true;

        /// <summary>
        /// The assignment must run before _isModel is set, because the setter clears that flag.
        /// </summary>
        public override void UpdateModel(object model, bool isEntityModel)
        {
            if (model is PaymentModeBE)
            {
                PaymentMode = (PaymentModeBE)model;
                _isModel = isEntityModel;
            }
        }

        public bool MoreThanOneZeroDaysIncrement
        {
            get { return _moreThanOneZeroDaysIncrement; }
            set { _moreThanOneZeroDaysIncrement = value; }
        }

        /// <summary>
        /// Exposes the enum as an int for binding; a record must be loaded.
        /// </summary>
        public int PaymentModeType
        {
            get { return (int)_paymentMode.PaymentModeType; }
            set { _paymentMode.PaymentModeType = (RalnoRa.Utils.PaymentModeType)value; }
        }

        private void CloseView(CommandParameter param)
        {
            RaiseViewClosureRequest(false);
        }

        /// <summary>
        /// True only for a saved, loaded record whose id text equals the given key while
        /// Permission.Any is set; a failed cast or other exception gives false.
        /// </summary>
        public override bool EntityIsBeingEdited(object KeyId)
        {
            try
            {
                string keyId = (string)KeyId;
                string paymentModeKeyId = _paymentMode.Id.ToString();

                return (_paymentMode != null && !_isnew && paymentModeKeyId == keyId && Permission.Any);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Without a model, an empty key string is returned.
        /// </summary>
        public override string[] BindingEntityKeysValues => Model != null ? new string[] { Model.Id.ToString() } : new string[] { "" };

        /// <summary>
        /// Both key members require a loaded model.
        /// </summary>
        public override Type ModelKeyType => Model.Id.GetType();

        public override string ModelKeyString => Model.Id.ToString();


        /// <summary>
        /// Does nothing when the list is empty; _isnew is cleared before assignment so the setter
        /// treats the record as existing.
        /// </summary>
        protected override void NavigateFirst()
        {
            if (_presenter.LastPaymentModeIndex >= 0)
            {
                _isnew = false;
                PaymentMode = _presenter.GetPaymentModeFromGlobalVars(0);
                _currentIndex = 0;
                RaisePropertyChanged("Title");
                RaisePropertyChanged("KeyId");
            }
        }

        protected override void NavigateLast()
        {
            if (_presenter.LastPaymentModeIndex >= 0)
            {
                _isnew = false;
                PaymentMode = _presenter.GetPaymentModeFromGlobalVars(_presenter.LastPaymentModeIndex);
                _currentIndex = _presenter.LastPaymentModeIndex;
                RaisePropertyChanged("Title");
                RaisePropertyChanged("KeyId");
            }
        }

        /// <summary>
        /// Wraps around. Example: last index 4, current 4 → NavigateFirst loads index 0.
        /// </summary>
        protected override void NavigateNext()
        {
            if (_presenter.LastPaymentModeIndex >= 0 && _currentIndex < _presenter.LastPaymentModeIndex)
            {
                _currentIndex++;
                _isnew = false;
                PaymentMode = _presenter.GetPaymentModeFromGlobalVars(_currentIndex);
                RaisePropertyChanged("Title");
                RaisePropertyChanged("KeyId");
            }
            else
            {
                NavigateFirst();
            }
        }

        /// <summary>
        /// Wraps around to the last record when already at index 0.
        /// </summary>
        protected override void NavigatePrevious()
        {
            if (_presenter.LastPaymentModeIndex >= 0 && _currentIndex > 0)
            {
                _currentIndex--;
                _isnew = false;
                PaymentMode = _presenter.GetPaymentModeFromGlobalVars(_currentIndex);
                RaisePropertyChanged("Title");
                RaisePropertyChanged("KeyId");
            }
            else
            {
                NavigateLast();
            }
        }

        /// <summary>
        /// Lets outside code raise change notifications for any property name.
        /// </summary>
        public void RaiseProperty(string property)
        {
            RaisePropertyChanged(property);
        }
    }
}
