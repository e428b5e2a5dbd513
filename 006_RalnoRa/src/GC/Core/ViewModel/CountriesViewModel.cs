/*
 * Edits one country record for a data-bound view. It exposes the record's fields as bindable
 * properties, validates them, and saves, creates, deletes and steps through countries through a
 * CountriesPresenter. Any assignment to Country, whether direct or through Id, navigation or
 * UpdateModel, stores a JSON round-trip copy of the entity, recomputes the list position, raises
 * change notifications and passes the copy to SetModel. The _isnew flag is set when Id finds no
 * stored country or when NewEntity starts a blank one. It decides between the ".new" and ".edit"
 * permission checks, whether saving asks for confirmation, which success message is shown and
 * whether delete is allowed. _currentIndex holds the list position that the navigation methods
 * move and that CanExecute uses to enable their commands.
 */
using System;
using System.ComponentModel;
using Newtonsoft.Json;
using RalnoRa;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    public class CountriesViewModel : EntityViewModel<XConfigCountryBE>, IDataErrorInfo
    {
        /// <summary>
        /// One presenter per view model; it supplies lookups by id, list positions, navigation
        /// records, save and delete.
        /// </summary>
        private CountriesPresenter _presenter = new CountriesPresenter();
        /// <summary>
        /// Working copy of the record being edited; the string property setters write into this
        /// object, not into the instance that was assigned to Country.
        /// </summary>
        private XConfigCountryBE _country;
        /// <summary>
        /// True while the record has not been stored yet; it is cleared after a successful save and
        /// by every navigation step.
        /// </summary>
        private bool _isnew;

        public CountriesViewModel()
        {
            AllowMultipleInstances = true;
            SupportsNavigation = true;
        }

        protected override bool AllowExtraFieldsConfig
        {
            get
            {
                return false;
            }
        }


        public XConfigCountryBE Country
        {
            get
            {
                return _country;
            }
            // IsBeingEdited is cleared before CheckModelEdition runs, and that check only runs
            // when the user has some permission.
            set
            {
                IsBeingEdited = false;
                if (Permission.Any)
                {
                    CheckModelEdition(value.Id);
                }
                // Serializing and deserializing creates a separate instance, so edits stay off the
                // caller's object until Save is called.
                _country = JsonConvert.DeserializeObject<XConfigCountryBE>(JsonConvert.SerializeObject(value));

                // The position is recomputed here so that next and previous continue from
                // whichever record was just loaded.
                _currentIndex = _presenter.GetCountryIndex(_country);

                // Bound controls re-read every field and the title, because all of them come from
                // the object that was just replaced.
                RaisePropertyChanged("Id");
                RaisePropertyChanged("CountryKeyId");
                RaisePropertyChanged("CountryShortDesc");
                RaisePropertyChanged("CountryDescription");
                RaisePropertyChanged("Country");
                RaisePropertyChanged("Title");

                SetModel(_country);
            }
        }

		/// <summary>
		/// With no country loaded, the getter reports 1 rather than 0.
		/// </summary>
		public int Id
        {
            get
            {
                if (_country != null)
                {
                    return _country.Id;
                }

                return 1;
            }
            // Looks up the id; an unknown id produces a blank entity carrying that id. Example:
            // setting 42 when the presenter has no country 42 gives a new entity with Id 42 and
            // _isnew true, so the next save checks the ".new" permission and shows the creation
            // message.
            set
            {
                XConfigCountryBE existent = _presenter.GetCountry(value);

                if (existent == null)
                {
                    existent = new XConfigCountryBE();
                    existent.Id = value;
                    _isnew = true;
                } else
                {
                    _isnew = false;
                }

                Country = existent;
                IsBeingEdited = false;

                if (Permission.Any)
                {
                    CheckModelEdition(existent.Id);
                }

                RaisePropertyChanged("Country");
            }
        }

        public string CountryKeyId
        {
            get
            {
                if (_country != null)
                {
                    return _country.KeyId;
                }

                return string.Empty;
            }
            // The value is dropped when no country is loaded, but the change notification is still
            // raised. The two description properties below follow the same pattern.
            set
            {
                if (_country != null)
                {
                    _country.KeyId = value;
                }

                RaisePropertyChanged("CountryKeyId");
            }
        }

        public string CountryShortDesc
        {
            get
            {
                if (_country != null)
                {
                    return _country.ShortDescription;
                }

                return string.Empty;
            }
            set
            {
                if (_country != null)
                {
                    _country.ShortDescription = value;
                }

                RaisePropertyChanged("CountryShortDesc");
            }
        }

        public string CountryDescription
        {
            get
            {
                if (_country != null)
                {
                    return _country.Description;
                }

                return string.Empty;
            }
            set
            {
                if (_country != null)
                {
                    _country.Description = value;
                }

                RaisePropertyChanged("CountryDescription");
            }
        }

        /// <summary>
        /// Steps run in a fixed order: action permission, required fields, optional confirmation,
        /// Validate, then presenter Save. Each of these can end the save without storing anything.
        /// </summary>
        public override void SaveEntity(CommandParameter param)
        {
            try
            {
                //DEFAULT PERMISSIONS CHECK
                //NEW:
                if (_isnew)
                {
                    // The permission key is the class name plus a suffix, for example
                    // "CountriesViewModel.new". It is checked before any field validation.
                    if (!SystemSettings.CurrentUser.CheckActionPermission(typeof(CountriesViewModel).Name + ".new"))
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(36641),
                            Language.Translate(36642));
                        return;
                    }
                }
                //EDIT:
                else
                {
                    if (!SystemSettings.CurrentUser.CheckActionPermission(typeof(CountriesViewModel).Name + ".edit"))
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(36641),
                            Language.Translate(36642));
                        return;
                    }
                }
                //DEFAULT PERMISSIONS CHECK

                if (!CanSaveCountry())
                {
                    return;
                }

                MessageResult result = MessageResult.No;
                string extraData = string.Empty;

                // Any exception while reading ExtraData is swallowed, which leaves extraData empty
                // and treats the save as an ordinary request.
                try
                {
                    if (param != null && param.ExtraData != null)
                    {
                        extraData = param.ExtraData.ToString();
                    }
                }
                catch
                {

                }
                

                // Confirmation is only asked for existing records, only when the user preference
                // is on, and never when the save comes from closing the view.
                if (!_isnew && SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation && extraData != "onClose")
                {
                    result = MessageDispatcher.Show(Language.Translate(36643),
                        Language.Translate(36644), MessageButton.YesNo, MessageImage.Question);
                }

                // A save triggered on close counts as confirmed without asking.
                if (extraData == "onClose")
                {
                    result = MessageResult.Yes;
                }

                // Example: for an existing record with the preference on, a No answer leaves
                // result as No, so this branch is skipped and nothing is saved or reported.
                if (_isnew || result == MessageResult.Yes || !SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
                {
                    FunctionResponse response = Validate(param);

                    // Because of the short-circuit, the presenter only saves when Validate
                    // succeeded.
                    if (response.Success && _presenter.Save(_country, _isnew))
                    {
                        OnResponseSuccess();

                        if (_isnew)
                        {
                        	MessageDispatcher.ViewMessage(Language.Translate(36645), Language.Translate(36646) + " \"" + _country.Description + "\" " + Language.Translate(36647));
                        	// A newly stored country now has a list position, so navigation starts
                        	// from it.
                        	_currentIndex = _presenter.GetCountryIndex(_country);
                        } else
                        {
                            MessageDispatcher.ViewMessage(Language.Translate(36645), Language.Translate(36646) + " \"" + _country.Description + "\" " + Language.Translate(36648));
                        }

                        // After the first save the record counts as existing, so a later save uses
                        // the ".edit" permission and may ask for confirmation.
                        _isnew = false;
                        SetModel(_country);

                        RaiseRefreshData();
                        OnEntitySaved(_country);
                    }
                    else
                    {
                        OnResponseUnsuccess(response);
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Collects one translated text for each missing field, so several problems appear in a
        /// single warning; an Id of 0 counts as missing. With no country it returns false without a
        /// message. CanExecute passes false to enable or disable Save silently.
        /// </summary>
        private bool CanSaveCountry(bool showMessage = true)
        {
            string message = "";
            if (Country != null)
            {
                if (Country.Id == 0)
                {
                    message += Language.Translate(36649);
                }

                if (string.IsNullOrEmpty(Country.KeyId))
                {
                    message += Language.Translate(36650);
                }

                if (string.IsNullOrEmpty(Country.ShortDescription))
                {
                    message += Language.Translate(36651);
                }

                if (string.IsNullOrEmpty(Country.Description))
                {
                    message += Language.Translate(36652);
                }

            }
            else
            {
                return false;
            }

            if (message != "")
            {
                if (showMessage)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(36653), message);
                }

                return false;
            }
            return true;
        }
			
		/// <summary>
		/// Runs only when CanCloseRecord allows the current record to be left.
		/// </summary>
		public override void NewEntity(CommandParameter param)
        {
            if (CanCloseRecord())
            {
                try
                {
                    //Instancia o Model
                    _isnew = true;
                    XConfigCountryBE country = new XConfigCountryBE();

                    Country = country;

                    RaisePropertyChanged("Country");
                    RaisePropertyChanged("Title");
                    RaisePropertyChanged("Id");

					RaisePropertyChanged("CountryKeyId");
					RaisePropertyChanged("CountryShortDesc");
					RaisePropertyChanged("CountryDescription");


                    SetModel(_country);
                    NewExtraFieldsRegistries();
                }
                catch (Exception e)
                {
                    throw e;
                }
            }
        }

        /// <summary>
        /// New records are refused by CanDeleteCountry. If the presenter reports failure, the view
        /// and its model stay unchanged.
        /// </summary>
        public override void DeleteEntity(CommandParameter param)
        {
            try
            {
                if (!CanDeleteCountry())
                {
                    return;
                }

                if (_presenter.Delete(_country))
                {
                    // After a successful delete, the extra-field rows are removed, lists are
                    // refreshed, the model is cleared and the view asks to be closed, in that
                    // order.
                    DeleteExtraFieldsRegistries();
                    RaiseRefreshData();
                    SetModel(null);
                    CloseView(null);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Only records not yet stored are refused, because there is nothing to delete. showMessage
        /// false lets CanExecute test this without a warning.
        /// </summary>
        private bool CanDeleteCountry(bool showMessage = true)
        {
            if (_isnew)
            {
                if (showMessage)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(36654), Language.Translate(36655));
                }
                return false;
            }

            return true;
        }

        public override XConfigCountryBE Model
        {
            get { return _country; }
        }

        public override PresenterBase<XConfigCountryBE> Presenter
        {
            get { return _presenter; }
        }

        public override Type ModelType
        {
            get { return typeof(XConfigCountryBE); }
        }

        /// <summary>
        /// SetTitle receives _isnew to choose between the two texts; the existing-record text
        /// includes KeyId.
        /// </summary>
        public override string Title
        {
            get
            {
                if (_country != null)
                {
                    return Utils.Utils.SetTitle(_isnew, Language.Translate(36656), Language.Translate(31242) + ": " + _country.KeyId);
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// A null parameter or an unknown action is always enabled. "next" and "last" need a
        /// position before LastCountryIndex, and "previous" and "first" need one after 0. Otherwise
        /// they are enabled only for a new record. Example: with LastCountryIndex 4 and
        /// _currentIndex 4, "next" is false unless _isnew.
        /// </summary>
        protected override bool CanExecute(CommandParameter param)
        {
            if (param == null)
            {
                return true;
            }

            switch (param.Action)
            {
                case "save":
                    return CanSaveCountry(false);
                case "delete":
                    return CanDeleteCountry(false);
                case "next":
                    if (_currentIndex < _presenter.LastCountryIndex && _presenter.LastCountryIndex >= 0)
                    {
                        return true;
                    }
                    else
                    {
                        return _isnew;
                    }
                case "previous":
                    if (_currentIndex > 0 && _presenter.LastCountryIndex >= 0)
                    {
                        return true;
                    }
                    else
                    {
                        return _isnew;
                    }
                case "first":
                    if (_currentIndex > 0 && _presenter.LastCountryIndex >= 0)
                    {
                        return true;
                    }
                    else
                    {
                        return _isnew;
                    }
                case "last":
                    if (_currentIndex < _presenter.LastCountryIndex && _presenter.LastCountryIndex >= 0)
                    {
                        return true;
                    }
                    else
                    {
                        return _isnew;
                    }
                default:
                    return true;
            }
        }

        public override PresenterBase BasePresenter
        {
            get { return _presenter; }
        }

        public override object BaseModel
        {
            get { return Model; }
        }

        /// <summary>
        /// The key is compared with the string form of Id, not KeyId. Example: "7" matches a
        /// loaded, stored country with Id 7 when the user has some permission. A key that is not a
        /// string fails the cast and yields false.
        /// </summary>
        public override bool EntityIsBeingEdited(object KeyId)
        {

            try
            {
				string entityKeyId = (string)KeyId;
				string countryKeyId = _country.Id.ToString();
                             
                return (_country != null && !_isnew && countryKeyId == entityKeyId && Permission.Any);
            }
            catch (Exception)
            {

                return false;
            }
            

        }

        /// <summary>
        /// The parameter is ignored; closure is requested with false.
        /// </summary>
        private void CloseView(CommandParameter param)
        {
            RaiseViewClosureRequest(false);
        }

        /// <summary>
        /// Always returns one element: the Id as text, or an empty string when no model is loaded.
        /// </summary>
        public override string[] BindingEntityKeysValues
        {
            get
            {
                if (Model != null)
                {
                    return new string[]
                    {
                        Model.Id.ToString()
                    };
                }

                return new string[]
                {
                    ""
                };
            }
        }

		/// <summary>
		/// Unlike BindingEntityKeysValues, which uses Id, this key information comes from KeyId.
		/// </summary>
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

        /// <summary>
        /// Position of the loaded country in the presenter's list, from 0 to LastCountryIndex. It
        /// is written by the Country setter, by the navigation methods and after saving a new
        /// record.
        /// </summary>
        private int _currentIndex;

        /// <summary>
        /// Does nothing when LastCountryIndex is negative. _currentIndex is set after Country so
        /// the requested position overrides the one the setter computed.
        /// </summary>
        protected override void NavigateFirst()
        {

            if (_presenter.LastCountryIndex >= 0)
            {
                Country = _presenter.GetCountryFromGlobalVars(0);
                _currentIndex = 0;
                _isnew = false;
				RaisePropertyChanged("Title");
                RaisePropertyChanged("Id");
                RaisePropertyChanged("CountryKeyId");
                RaisePropertyChanged("CountryShortDesc");
                RaisePropertyChanged("CountryDescription");
            }
        }

        /// <summary>
        /// Same steps as NavigateFirst, using the last position.
        /// </summary>
        protected override void NavigateLast()
        {
            if (_presenter.LastCountryIndex >= 0)
            {
                Country = _presenter.GetCountryFromGlobalVars(_presenter.LastCountryIndex);
                _currentIndex = _presenter.LastCountryIndex;
                _isnew = false;
				RaisePropertyChanged("Title");
                RaisePropertyChanged("Id");
                RaisePropertyChanged("CountryKeyId");
                RaisePropertyChanged("CountryShortDesc");
                RaisePropertyChanged("CountryDescription");
            }
        }

        /// <summary>
        /// Wraps around: at the last position it moves to the first. Example: with LastCountryIndex
        /// 2 and _currentIndex 2, the index becomes 0. CanExecute allows this at the end only for a
        /// new record.
        /// </summary>
        protected override void NavigateNext()
        {
            if (_presenter.LastCountryIndex >= 0)
            {
                if (_currentIndex < _presenter.LastCountryIndex)
                {
                    _currentIndex++;
                    Country = _presenter.GetCountryFromGlobalVars(_currentIndex);
                    _isnew = false;
                    RaisePropertyChanged("Title");
                    RaisePropertyChanged("Id");
                    RaisePropertyChanged("CountryKeyId");
                    RaisePropertyChanged("CountryShortDesc");
                    RaisePropertyChanged("CountryDescription");
                }
                else
                {
                    NavigateFirst();
                }
            }
        }

        /// <summary>
        /// Wraps the other way: at position 0 it moves to the last record.
        /// </summary>
        protected override void NavigatePrevious()
        {
            if (_presenter.LastCountryIndex >= 0)
            {
                if (_currentIndex > 0)
                {
                    _currentIndex--;
                    Country = _presenter.GetCountryFromGlobalVars(_currentIndex);
                    _isnew = false;
                    RaisePropertyChanged("Title");
                    RaisePropertyChanged("Id");
                    RaisePropertyChanged("CountryKeyId");
                    RaisePropertyChanged("CountryShortDesc");
                    RaisePropertyChanged("CountryDescription");
                }
                else
                {
                    NavigateLast();
                }
            }
        }

	    /// <summary>
	    /// Reports only the first failing field, in the order Id, KeyId, ShortDescription,
	    /// Description. It returns an empty string when all are filled or no country is loaded.
	    /// </summary>
	    public string Error
	    {
	        get
	        {
	            string errorMessage = string.Empty;
	            if (_country != null)
	            {
	            	if (_country.Id == 0)
	            	{
	                	errorMessage = Language.Translate(36657);
	            	}
	            	else if (string.IsNullOrEmpty(_country.KeyId))
	            	{
	                	errorMessage = Language.Translate(36658);
	            	}
	            	else if (string.IsNullOrEmpty(_country.ShortDescription))
	            	{
	                	errorMessage += Language.Translate(36659);
	            	}
	            	else if (string.IsNullOrEmpty(_country.Description))
	            	{
	                	errorMessage += Language.Translate(36660);
	            	}
	            }
	            return errorMessage;
	        }
	    }

	    /// <summary>
	    /// Keys are the bound property names, mapped to their entity fields; any other name, or a
	    /// missing country, yields an empty string.
	    /// </summary>
	    public string this[string columnName]
	    {
	        get
	        {
	            string errorMessage = string.Empty;
	            if (_country != null)
	            {
	                switch (columnName)
	                {
	                    case "Id":
	                        if (_country.Id == 0)
	                        {
	                            errorMessage = Language.Translate(36657);
	                        }
	                        break;
	                    case "CountryKeyId":
	                        if (string.IsNullOrEmpty(_country.KeyId))
	                        {
	                            errorMessage = Language.Translate(36658);
	                        }
	                        break;
	                    case "CountryShortDesc":
	                        if (string.IsNullOrEmpty(_country.ShortDescription))
	                        {
	                            errorMessage = Language.Translate(36659);
	                        }
	                        break;
	                    case "CountryDescription":
	                        if (string.IsNullOrEmpty(_country.Description))
	                        {
	                            errorMessage = Language.Translate(36660);
	                        }
	                        break;
	                }
	            }
	            return errorMessage;
	        }
	    }

	    public override string ColumnGenerator
        {
            get
            {
                return "columnGeneratorStyleWithWidth";
            }
        }

		/// <summary>
		/// The protected setter lets the base class change the same flag that this class reads.
		/// </summary>
		public override bool IsNew {
			get {
				return _isnew;
			}
			protected set {
				_isnew = value;
			}
		}
		
		/// <summary>
		/// Only country entities are applied, and they go through the Country setter so the copy,
		/// the index and the notifications all happen; other objects are ignored.
		/// </summary>
		public override void UpdateModel(object model, bool isEntityModel)
		{
			if(model is XConfigCountryBE)
			{
				this.Country=(XConfigCountryBE)model;
			}
		}
    }
}
