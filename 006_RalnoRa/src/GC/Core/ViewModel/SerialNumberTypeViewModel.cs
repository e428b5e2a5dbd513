/*
 * Loads, edits, saves, deletes and steps through serial number type records for one edit view,
 * with a presenter doing the storage work. A record comes in by id, by direct assignment or as a
 * blank one carrying the next free id, and is always held as a JSON round-trip copy. Saving checks
 * the user's new or edit permission, then the required fields, then an optional confirmation,
 * before the presenter stores it. Navigation walks an index from 0 to the presenter's
 * LastSerialNumberTypeIndex and wraps at either end. An extra list menu opens the configuration of
 * serial number extra fields.
 */
using System;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Presenter;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Utils;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using Newtonsoft.Json;

namespace RalnoRa.GC.Core.ViewModel
{
	public class SerialNumberTypeViewModel : EntityViewModel<SerialNumberType>
	{
		/// <summary>
		/// True for a record not yet stored. It is set by an unknown id or NewEntity and cleared by
		/// navigation and a successful save. It chooses the ".new" or ".edit" permission, blocks
		/// deletion and picks the title text.
		/// </summary>
		bool _isNew;
		/// <summary>
		/// Position in the presenter's indexed list, from 0 to LastSerialNumberTypeIndex; only the
		/// Navigate methods change it.
		/// </summary>
		int _currentIndex;
		SerialNumberType _serialNumberType;
		SerialNumberTypePresenter _presenter;

		MenuGroups _entityListExtraMenu;

		public SerialNumberTypeViewModel()
		{
			SupportsNavigation = true;
			_presenter = new SerialNumberTypePresenter();

			// The menu holds one group with one button, which calls ShowExtraFieldsConfig.
			_entityListExtraMenu = new MenuGroups();
			_entityListExtraMenu.Caption = ModelType.GetClassDisplayName(false);
			var menu = new MenuGroup("ExtraTablesConfig", Language.Translate(39662));
			menu.Items.Add(CreateMenuButton("ConfigSerialNumberExtraFields", Language.Translate(39663), "", "16x16/form-gear.png"
			, "32x32/form-gear.png", ShowExtraFieldsConfig));
			_entityListExtraMenu.Items.Add(menu);
		}

		public int SerialNumberTypeId {
			get {
				return _serialNumberType.Id;
			}
			set {
				// An id the presenter does not find gives a blank record with the next free id,
				// not the requested one, so after setting 7 with no record 7 the getter returns
				// the free id instead.
				var serialNumberType = _presenter.Get(value);

				if (serialNumberType == null) {
					serialNumberType = new SerialNumberType();
					serialNumberType.Id = _presenter.GetNextFreeId();
					_isNew = true;
				} else {
					_isNew = false;
				}

				SerialNumberType = serialNumberType;
				base.IsBeingEdited = false;
				if (this.Permission.Any) {
					base.CheckModelEdition(serialNumberType.Id);
				}
			}
		}

		public SerialNumberType SerialNumberType {
			get {
				return _serialNumberType;
			}
			set {
				// A null value is ignored and the current record stays.
				if (value != null) {
					base.IsBeingEdited = false;
					if (this.Permission.Any) {
						base.CheckModelEdition(value.Id);
					}
					// The serialize and deserialize pair yields a separate copy, so edits in the
					// view do not touch the caller's object; properties Json.NET skips are lost in
					// the copy.
					_serialNumberType = JsonConvert.DeserializeObject<SerialNumberType>(JsonConvert.SerializeObject(value));
					RaiseProperties();
					base.SetModel(_serialNumberType);
				}
			}
		}

		public void SetSerialNumberType(SerialNumberType serialNumberType)
		{
			SerialNumberType = JsonConvert.DeserializeObject<SerialNumberType>(JsonConvert.SerializeObject(serialNumberType));
		}

		public void ShowExtraFieldsConfig(CommandParameter parameter)
		{
			// The empty arguments only give a SerialNumberViewModel whose extra fields are loaded
			// and then configured.
			var viewModel = new SerialNumberViewModel((StockFlow)0, (XConfigDocumentsTypesBE)null, (DocumentDetail)null, System.Guid.Empty);
			EntityExtraFieldHelper.Load(viewModel);
			MainWindowViewModel.ShowExtraFieldsConfiguration(this, viewModel);
		}

		/// <summary>
		/// The checks run in turn and each failure overwrites error, so only the last failing
		/// message comes back. With a blank Description and a blank Identifier1 the Identifier1
		/// message is returned. Identifier2 and Identifier3 are required only when their Use flag
		/// is set.
		/// </summary>
		public bool CanSave(out string error)
		{
			error = String.Empty;

			if (_serialNumberType != null) {
				if (String.IsNullOrEmpty(_serialNumberType.Description)) {
					error = Language.Translate(39565);
				}

				if (String.IsNullOrEmpty(_serialNumberType.Identifier1)) {
					error = Language.Translate(39566);
				}

				if (_serialNumberType.UseIdentifier2 && String.IsNullOrEmpty(_serialNumberType.Identifier2)) {
					error = Language.Translate(39567);
				}

				if (_serialNumberType.UseIdentifier3 && String.IsNullOrEmpty(_serialNumberType.Identifier3)) {
					error = Language.Translate(39568);
				}
			} else {
				error = Language.Translate(39569);
			}

			return String.IsNullOrEmpty(error);
		}

		/// <summary>
		/// Only unsaved records are refused.
		/// </summary>
		public bool CanDelete(out string error)
		{
			error = String.Empty;

			if (_isNew) {
				error = Language.Translate(39570);
			}

			return String.IsNullOrEmpty(error);
		}

		void RaiseProperties()
		{
			RaisePropertyChanged("SerialNumberTypeId");
			RaisePropertyChanged("SerialNumberType");
			RaisePropertyChanged("Title");
		}

		#region Propiedades

		public override bool IsNew {
			get {
				return _isNew;
			}
			protected set {
				_isNew = value;
			}
		}

		public override string[] BindingEntityKeysValues {
			get {
				return null;
			}
		}

		public override SerialNumberType Model {
			get {
				return _serialNumberType;
			}
		}

		public override PresenterBase<SerialNumberType> Presenter {
			get {
				return _presenter;
			}
		}

		public override Type ModelType {
			get {
				return typeof(SerialNumberType);
			}
		}

		public override string Title {
			get {
				// There is no title without a record; otherwise both the new-record text and the
				// edit text with the description go to Utils.SetTitle along with _isNew.
				return _serialNumberType == null ? String.Empty : Utils.Utils.SetTitle(_isNew, 
					Language.Translate(39571), Language.Translate(39572) + " " + _serialNumberType.Description);
			}
		}

		public override PresenterBase BasePresenter {
			get {
				return _presenter;
			}
		}

		public override object BaseModel {
			get {
				return _serialNumberType;
			}
		}
		public override MenuGroups EntityListExtraMenu {
			get {
				return _entityListExtraMenu;
			}
		}

		#endregion

		#region Comandos

		public override void DeleteEntity(CommandParameter param)
		{
			string response = "";

			if (this.CanDelete(out response)) {
				// Extra fields are deleted, the list refreshed and the view closed only after the
				// presenter reports success.
				if (_presenter.Delete(_serialNumberType)) {
					DeleteExtraFieldsRegistries();
					RaiseRefreshData();

					SetModel(null);
					CloseView(null);
				}
			} else {
				MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(39573), response);
			}
		}

		public override void NewEntity(CommandParameter param)
		{
			if (this.CanCloseRecord()) {
				_isNew = true;
				// The field is set directly, so unlike the SerialNumberType setter this skips the
				// JSON copy, SetModel and CheckModelEdition, and _currentIndex is left unchanged.
				_serialNumberType = new SerialNumberType();
				_serialNumberType.Id = _presenter.GetNextFreeId();
				NewExtraFieldsRegistries();

				RaiseProperties();
			}
		}

		public override void SaveEntity(CommandParameter param)
		{
			TorveVoModuleLogger.Write(TorveVoModuleLogger.Module.ItemSerialNumbers);

			bool canSave = true;
			if (_isNew) {
				// The permission key is the class name plus a suffix, for example
				// "SerialNumberTypeViewModel.edit".
				canSave = SystemSettings.CurrentUser.CheckActionPermission(typeof(SerialNumberTypeViewModel).Name + ".new");
			} else {
				canSave = SystemSettings.CurrentUser.CheckActionPermission(typeof(SerialNumberTypeViewModel).Name + ".edit");
			}

			if (canSave) {
				string response = "";
				if (this.CanSave(out response)) {
					MessageResult choice = MessageResult.None;
					string strParam = string.Empty;
					try {
						if (param != null && param.ExtraData != null) {
							strParam = param.ExtraData.ToString();
						}
					} catch { }

					// The confirmation is asked only for existing records when the preference is
					// on and the call does not come from closing; "onClose" counts as Yes.
					if (!_isNew && SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation && strParam != "onClose") {
						choice = MessageDispatcher.Show(Language.Translate(39574), Language.Translate(39575), MessageButton.YesNo, MessageImage.Question);
					}

					if (strParam == "onClose") {
						choice = MessageResult.Yes;
					}

					// New records skip confirmation. If the user answers No, nothing is saved and
					// no message is shown.
					if (_isNew || choice == MessageResult.Yes || !SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation) {
            var validation = this.Validate(param);

						// Validate runs first, and Save is not called when validation fails; the
						// else branch covers both a failed validation and a false result from
						// Save.
						if (validation.Success && _presenter.Save(_serialNumberType, _isNew)) {
							OnResponseSuccess();

							if (_isNew) {
								MessageDispatcher.ViewMessage(Language.Translate(39576), string.Format(Language.Translate(39577), _serialNumberType.Description));
							} else {
								MessageDispatcher.ViewMessage(Language.Translate(39576), string.Format(Language.Translate(39578), _serialNumberType.Description));
							}

							// _isNew is cleared only after the message, which used it to choose
							// the created or the updated text.
							_isNew = false;
							SetModel(_serialNumberType);
							RaiseRefreshData();
							OnEntitySaved(_serialNumberType);
							RaisePropertyChanged("Title");
						}
            else
            {
              OnResponseUnsuccess(validation);
            }
					}
				} else {
					MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(42653), response);
				}
			} else {
				if (_isNew) {
					MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(39579), Language.Translate(39534));
				} else {
					MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(39579), Language.Translate(39535));
				}
			}
		}

		protected override bool CanExecute(CommandParameter param)
		{
			if (param == null) {
				return true;
			}

			switch (param.Action) {
				case "save":
					return CanSave(out string errorSave);
				case "delete":
					return CanDelete(out string errorDel);
				case "next":
					// On a new record all four moves are enabled. Otherwise next and last need the
					// index below the last one; with last index 4 and current 4, next is disabled.
					return _currentIndex < _presenter.LastSerialNumberTypeIndex && _presenter.LastSerialNumberTypeIndex >= 0 || _isNew;
				case "previous":
					return _currentIndex > 0 && _presenter.LastSerialNumberTypeIndex >= 0 || _isNew;
				case "first":
					return _currentIndex > 0 && _presenter.LastSerialNumberTypeIndex >= 0 || _isNew;
				case "last":
					return _currentIndex < _presenter.LastSerialNumberTypeIndex && _presenter.LastSerialNumberTypeIndex >= 0 || _isNew;
			}

			return true;
		}

		protected override void NavigateFirst()
		{
			// A negative last index means there are no records, so nothing moves.
			if (_presenter.LastSerialNumberTypeIndex >= 0) {
				_isNew = false;
				_currentIndex = 0;
				SerialNumberType = _presenter.GetFromIndex(_currentIndex);
			}
		}

		protected override void NavigateLast()
		{
			if (_presenter.LastSerialNumberTypeIndex >= 0) {
				_isNew = false;
				_currentIndex = _presenter.LastSerialNumberTypeIndex;
				SerialNumberType = _presenter.GetFromIndex(_currentIndex);
			}
		}

		protected override void NavigateNext()
		{
			if (_presenter.LastSerialNumberTypeIndex >= 0 && _currentIndex < _presenter.LastSerialNumberTypeIndex) {
				_isNew = false;
				_currentIndex++;
				SerialNumberType = _presenter.GetFromIndex(_currentIndex);
			} else {
				// Past the last record, next wraps to the first.
				NavigateFirst();
			}
		}

		protected override void NavigatePrevious()
		{
			if (_presenter.LastSerialNumberTypeIndex >= 0 && _currentIndex > 0) {
				_isNew = false;
				_currentIndex--;
				SerialNumberType = _presenter.GetFromIndex(_currentIndex);
			} else {
				// Before the first record, previous wraps to the last.
				NavigateLast();
			}
		}
		#endregion
	}
}
