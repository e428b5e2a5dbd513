/*
 * Backs an editor for batch types: it loads a record by id, by index or from a given entity, edits
 * a JSON deep copy, validates it, and saves or deletes it through BatchTypePresenter. Two copies
 * are kept: _batchType is the working copy bound to the view, and _originalBatchType is the last
 * loaded or saved snapshot, used to detect a changed movement type before saving. Navigation moves
 * _currentIndex between 0 and the presenter's LastBatchTypeIndex and wraps at both ends. Saving
 * runs in order: the movement check, then the permission check, then validation, then
 * confirmation, then the presenter save and a snapshot refresh.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Utils;
using RalnoRa.Presenter;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
	/// <summary>
	/// WPF-style validation comes from IDataErrorInfo: Error covers the whole record and the
	/// indexer covers single columns, both flagging a negative MinimumExpirationDays.
	/// </summary>
	public class BatchTypeViewModel : EntityViewModel<BatchType>, IDataErrorInfo
	{
		bool _isNew;
		bool _lastSaveSucceeded;
		int _currentIndex;
		BatchType _batchType;
		BatchType _originalBatchType;
		BatchTypePresenter _presenter;
		MenuGroups _entityListExtraMenu;

		/// <summary>
		/// Builds the extra list menu once: a single group holding one button that opens
		/// ShowExtraFieldsConfig.
		/// </summary>
		public BatchTypeViewModel()
		{
			this.SupportsNavigation = true;

			_presenter = new BatchTypePresenter();
			_entityListExtraMenu = new MenuGroups();

			_entityListExtraMenu.Caption = this.ModelType.GetClassDisplayName();
			MenuGroup menuB3Config = new MenuGroup("ExtraTablesConfig", Language.Translate(39662));
			menuB3Config.Items.Add((MenuItem)CreateMenuButton("ConfigBatchExtraFields", Language.Translate(39665), "", "16x16/form-gear.png", "32x32/form-gear.png", ShowExtraFieldsConfig));
			_entityListExtraMenu.Items.Add(menuB3Config);
		}

		public int BatchTypeId
		{
			get { return _batchType.Id; }
			set
			{
				// An unknown id does not fail; it yields a fresh record with the next free id and
				// marks the view model as new.
				BatchType batchType = _presenter.Get(value);
				if (batchType == null)
				{
					batchType = new BatchType
					{
						Id = _presenter.GetNextFreeId()
					};
					this._isNew = true;
				}
				else
					this._isNew = false;

				// Goes through the BatchType setter, so the record is deep-copied and property
				// notifications are raised.
				this.BatchType = batchType;

				this.IsBeingEdited = false;
				if (this.Permission.Any)
					this.CheckModelEdition(batchType.Id);
			}
		}

		public BatchType BatchType
		{
			get { return _batchType; }
			set
			{
				// A null value is ignored, so the previous record stays loaded.
				if (value != null)
				{
					this.IsBeingEdited = false;
					if (this.Permission.Any)
						this.CheckModelEdition(value.Id);

					// Two separate JSON round trips give two independent objects, so edits to
					// _batchType never reach the snapshot or the caller's instance.
					this._originalBatchType = JsonConvert.DeserializeObject<BatchType>(JsonConvert.SerializeObject(value));
					this._batchType = JsonConvert.DeserializeObject<BatchType>(JsonConvert.SerializeObject(value));
					this.RaiseProperties();
					SetModel(this._batchType);
				}
			}
		}

		public int MinimumExpirationDays
		{
			get { return _batchType.MinimumExpirationDays; }
			set
			{
				_batchType.MinimumExpirationDays = value;
			}
		}

		public BatchMovementSuggestion MovementSugestion
		{
			get { return (BatchMovementSuggestion)_batchType.MovementSuggestion; }
			set
			{
				_batchType.MovementSuggestion = (BatchMovementSuggestion)value;

				// Choosing FEFO or LEFO turns on HasExpirationDate, because CanSave rejects those
				// suggestions without an expiration date. Switching away does not turn it off
				// again. "BatchType" is raised so bindings on the flag refresh.
				if ((BatchMovementSuggestion)_batchType.MovementSuggestion == BatchMovementSuggestion.FEFO || (BatchMovementSuggestion)_batchType.MovementSuggestion == BatchMovementSuggestion.LEFO)
				{
					_batchType.HasExpirationDate = true;
					RaisePropertyChanged("BatchType");
				}
			}
		}

		public bool ShowUseAutoFill
		{
			get
			{
				// True only when the movement type is Output_Sale; false while no record is
				// loaded.
				if (_batchType != null && (ItemMovementType)_batchType.MovementType == ItemMovementType.Output_Sale)
					return true;
				else
					return false;
			}
		}

		public void SetBatchType(Entities.BatchType batchType)
		{
			this.BatchType = JsonConvert.DeserializeObject<BatchType>(JsonConvert.SerializeObject(batchType));
			// The index is looked up from the caller's instance, since this.BatchType already
			// holds a copy.
			_currentIndex = _presenter.GetIndex(batchType);
		}

		#region IDataErrorInfo Members

		public string Error
		{
			get
			{
				if (this._batchType.MinimumExpirationDays < 0)
					return Language.Translate(39642);
				else
					return string.Empty;
			}
		}

		/// <summary>
		/// Only the MinimumExpirationDays column is validated; every other column name returns an
		/// empty string.
		/// </summary>
		public string this[string columnName]
		{
			get
			{
				string result = string.Empty;
				if (columnName == "MinimumExpirationDays")
					if (this._batchType.MinimumExpirationDays < 0)
						result = Language.Translate(39641);
				return result;
			}
		}

		#endregion

		public bool CanSave(out string error)
		{
			error = string.Empty;
			if (this._batchType != null)
			{
				// Checks run in order and only the first failure is reported: a missing
				// description comes before the FEFO/LEFO expiration rule. A null record gets its
				// own message.
				if (string.IsNullOrEmpty(this._batchType.Description))
					error = Language.Translate(39526);
				else if ((this._batchType.MovementSuggestion == BatchMovementSuggestion.FEFO || this._batchType.MovementSuggestion == BatchMovementSuggestion.LEFO) && !this._batchType.HasExpirationDate)
					error = Language.Translate(39666);
			}
			else
				error = Language.Translate(39527);
			return string.IsNullOrEmpty(error);
		}

		public bool CanDelete(out string error)
		{
			error = string.Empty;
			// A record that has never been saved cannot be deleted.
			if (this._isNew)
				error = Language.Translate(39528);
			return string.IsNullOrEmpty(error);
		}

		/// <summary>
		/// The names are raised as literal strings and must match the property names exactly,
		/// including "MovementSugestion".
		/// </summary>
		private void RaiseProperties()
		{
			RaisePropertyChanged("BatchTypeId");
			RaisePropertyChanged("MinimumExpirationDays");
			RaisePropertyChanged("MovementSugestion");
			RaisePropertyChanged("ShowUseAutoFill");
			RaisePropertyChanged("BatchType");
			RaisePropertyChanged("Title");
		}

		protected override void NavigateFirst()
		{
			// LastBatchTypeIndex >= 0 means at least one record exists; with none, the call leaves
			// the current record untouched.
			if (this._presenter.LastBatchTypeIndex >= 0)
			{
				this._isNew = false;
				_currentIndex = 0;
				this.BatchType = _presenter.GetFromIndex(_currentIndex);
			}
		}

		protected override void NavigateLast()
		{
			if (this._presenter.LastBatchTypeIndex >= 0)
			{
				this._isNew = false;
				_currentIndex = this._presenter.LastBatchTypeIndex;
				this.BatchType = _presenter.GetFromIndex(_currentIndex);
			}
		}

		protected override void NavigateNext()
		{
			// Wraps around: at the last index, Next goes to the first. For example, with
			// LastBatchTypeIndex 2 and _currentIndex 2, the call falls through to NavigateFirst
			// and index 0 is loaded.
			if (this._presenter.LastBatchTypeIndex >= 0 && _currentIndex < this._presenter.LastBatchTypeIndex)
			{
				this._isNew = false;
				_currentIndex++;
				this.BatchType = _presenter.GetFromIndex(_currentIndex);
			}
			else
				NavigateFirst();
		}

		protected override void NavigatePrevious()
		{
			// Wraps the other way: at index 0, Previous loads the record at LastBatchTypeIndex.
			if (this._presenter.LastBatchTypeIndex >= 0 && _currentIndex > 0)
			{
				this._isNew = false;
				_currentIndex--;
				this.BatchType = _presenter.GetFromIndex(_currentIndex);
			}
			else
				NavigateLast();
		}

		#region override members

		public override bool IsNew
		{
			get
			{
				return _isNew;
			}
			protected set
			{
				_isNew = value;
			}
		}

		public override string Title
		{
			get
			{
				if (_batchType != null)
					return RalnoRa.GC.Core.Utils.Utils.SetTitle(this._isNew, Language.Translate(39667), Language.Translate(39529) + ": " + _batchType.Description);
				else
					return string.Empty;
			}
		}

		public override Type ModelType
		{
			get { return typeof(RalnoRa.Entities.BatchType); }
		}

		public override object BaseModel
		{
			get
			{
				return _batchType;
			}
		}

		public override BatchType Model
		{
			get
			{
				return this._batchType;
			}
		}

		public override PresenterBase BasePresenter
		{
			get
			{
				return _presenter;
			}
		}

		protected override bool AllowExtraFieldsConfig { get { return false; } }

		public override string[] BindingEntityKeysValues
		{
			get
			{
				return new string[] { };
			}
		}

		public override PresenterBase<BatchType> Presenter
		{
			get
			{
				return _presenter;
			}
		}

		public override bool CanCloseRecord()
		{
			// Prompts only when the user preference asks for it and the record is dirty. Yes saves
			// and returns whether that save worked. No discards and returns true. Cancel keeps the
			// record open.
			if (SystemSettings.CurrentUser.Preferences.AskConfirmationWhenIsDirty && this.IsDirty())
			{
				MessageResult result = MessageDispatcher.Show(Language.Translate(32880), Language.Translate(32881), MessageButton.YesNoCancel, MessageImage.Warning);

				if (result == MessageResult.Yes)
				{
					try
					{
						// ExtraData "onClose" makes SaveEntity skip its own update prompt, so the
						// user is not asked twice.
						CommandParameter cp = new CommandParameter("save") { CommandId = "save", ExtraData = "onClose" };
						if (CanExecute(cp))
						{
							SaveEntity(cp);
							return _lastSaveSucceeded;
						}
						else
						{
							MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32882), Language.Translate(32883));
							return false;
						}
					}
					catch (Exception e)
					{
						MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32884), Language.Translate(32885) + e.Message);
						return false;
					}
				}
				else if (result == MessageResult.Cancel)
				{
					return false;
				}
			}
			return true;
		}

		public override MenuGroups EntityListExtraMenu { get { return _entityListExtraMenu; } }

		public override void NewEntity(CommandParameter param)
		{
			// A dirty record may block this call through the close prompt. Setting
			// _originalBatchType to null makes BatchTypeHaveMovimentation skip its check for the
			// new record.
			if (this.CanCloseRecord())
			{
				this._isNew = true;
				this._batchType = new RalnoRa.Entities.BatchType();
				this._batchType.Id = _presenter.GetNextFreeId();
				this._originalBatchType = null;
				NewExtraFieldsRegistries();
				RaiseProperties();
			}
		}

		public override void SaveEntity(CommandParameter param)
		{
			_lastSaveSucceeded = false;
			TorveVoModuleLogger.Write(TorveVoModuleLogger.Module.ItemBatches);
			// Runs before the permission and validation checks, so a movement-type change on a
			// batch type that already has movements is refused at once.
			if (BatchTypeHaveMovimentation())
			{
				MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(35576), Language.Translate(45761));
				return;
			}

			bool hasPermission = true;

			if (this._isNew)
				hasPermission = SystemSettings.CurrentUser.CheckActionPermission(typeof(BatchTypeViewModel).Name + ".new");
			else
				hasPermission = SystemSettings.CurrentUser.CheckActionPermission(typeof(BatchTypeViewModel).Name + ".edit");

			if (hasPermission)
			{
				string error = "";
				if (CanSave(out error))
				{
					MessageResult result = MessageResult.None;
					string onClose = string.Empty;
					try
					{
						if (param != null && param.ExtraData != null)
							onClose = param.ExtraData.ToString();
					}
					catch { }

					// The update confirmation is asked only when editing an existing record, the
					// preference is on, and the save is not coming from a close.
					if (!this._isNew && SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation && onClose != "onClose")
					{
						result = MessageDispatcher.Show(Language.Translate(39530), Language.Translate(39531), MessageButton.YesNo, MessageImage.Question);
					}

					if (onClose == "onClose")
						result = MessageResult.Yes;

					// Saves when the record is new, the user answered Yes, or no confirmation is
					// wanted. If the user answers No, nothing happens and no message is shown.
					if (this._isNew || result == MessageResult.Yes || !SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
					{
						FunctionResponse fr = Validate(param);
						// Save is attempted only after Validate succeeds; a failure from either
						// step is reported through OnResponseUnsuccess.
						if (fr.Success && _presenter.Save(this._batchType, this._isNew))
						{
							OnResponseSuccess();
							if (this._isNew)
								MessageDispatcher.ViewMessage(Language.Translate(35569), string.Format(Language.Translate(39532), _batchType.Description));
							else
								MessageDispatcher.ViewMessage(Language.Translate(35569), string.Format(Language.Translate(39533), _batchType.Description));

							_isNew = false;
							_lastSaveSucceeded = true;
							this.SetModel(this._batchType);
							// The snapshot is refreshed from the saved record, so later
							// movement-type comparisons use the stored values.
							_originalBatchType = JsonConvert.DeserializeObject<BatchType>(JsonConvert.SerializeObject(this._batchType));
							this.RaiseRefreshData();
							OnEntitySaved(_batchType);
							this.RaisePropertyChanged("Title");
						}
						else
						{
							OnResponseUnsuccess(fr);
						}
					}
				}
				else
				{
					MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(39478), error);
				}
			}
			else
			{
				if (this._isNew)
					MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(35573), Language.Translate(39534));
				else
					MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(35573), Language.Translate(39535));
			}
		}

		bool BatchTypeHaveMovimentation()
		{
			bool haveMove = false;
			// The presenter is queried only when the movement type differs from the snapshot, and
			// it is checked with the snapshot's id.
			if (this._batchType != null && _originalBatchType != null && _batchType.MovementType != _originalBatchType.MovementType)
				haveMove = _presenter.HaveMovimentation(this._originalBatchType.Id);
			return haveMove;
		}

		public override void DeleteEntity(CommandParameter param)
		{
			if (SystemSettings.CurrentUser.CheckActionPermission(typeof(BatchTypeViewModel).Name + ".delete"))
			{
				string error = "";
				if (CanDelete(out error))
				{
					// If the presenter refuses the delete, no message is shown here and the view
					// stays open.
					if (_presenter.Delete(this._batchType))
					{
						DeleteExtraFieldsRegistries();
						this.RaiseRefreshData();
						_originalBatchType = null;
						this.SetModel(null);
						CloseView(null);
					}
				}
				else
					MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(35572), error);
			}
			else
				MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(35573), Language.Translate(39536));
		}

		protected override bool CanExecute(CommandParameter param)
		{
			// A null parameter enables the command. Save and delete reuse the same validation as
			// their handlers.
			if (param == null)
				return true;

			switch (param.Action)
			{
				case "save":
					string error;
					return CanSave(out error);
				case "delete":
					string error2;
					return CanDelete(out error2);
				case "next":
					// Navigation commands are enabled when a step is possible from _currentIndex,
					// or always while the record is new.
					if (this._currentIndex < this._presenter.LastBatchTypeIndex && this._presenter.LastBatchTypeIndex >= 0)
						return true;
					else
						return this._isNew;
				case "previous":
					if (this._currentIndex > 0 && this._presenter.LastBatchTypeIndex >= 0)
						return true;
					else
						return this._isNew;
				case "first":
					if (this._currentIndex > 0 && this._presenter.LastBatchTypeIndex >= 0)
						return true;
					else
						return this._isNew;
				case "last":
					if (this._currentIndex < this._presenter.LastBatchTypeIndex && this._presenter.LastBatchTypeIndex >= 0)
						return true;
					else
						return this._isNew;
				default:
					return true;
			}
		}

		public void ShowExtraFieldsConfig(CommandParameter parameter)
		{
			// A throwaway ItemBatchViewModel carries the extra-field definitions that the
			// configuration window edits for this view model.
			ItemBatchViewModel temp = new ItemBatchViewModel(StockFlow.In, null, Entities.EDocumentType.None, 999999999, false, null);
			EntityExtraFieldHelper.Load(temp);
			MainWindowViewModel.ShowExtraFieldsConfiguration(this, temp);
		}


		#endregion

	}
}
