/*
 * Edits CRM state records, one at a time, with a list of all states and new, save, delete and
 * close commands. Setting State stores a JSON copy of the chosen record, so edits do not touch the
 * instance held in the list until it is saved. _isnew records whether the record being edited is
 * unsaved, which decides between insert and update on save and which message is shown. NewEntity
 * gives a fresh record the presenter's next free id. The constructor opens a new record when no
 * states exist yet. StateList queries the presenter on every read, so Save and Delete raise its
 * change notification to refresh the view.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    public class CrmStateViewModel : EntityViewModel<CrmState>
    {
        #region Private Members
        /// <summary>
        /// Holds a copy of the selected state, not the instance from StateList.
        /// </summary>
        private RalnoRa.Entities.CrmState _state;
        /// <summary>
        /// True from NewEntity until a successful save, and again false after State is assigned.
        /// </summary>
        private bool _isnew;
        private MenuGroups _menu;
        private ObservableCollection<Column> _tableStateColumns;

        private CrmStatePresenter _presenter = new CrmStatePresenter();
        #endregion

        #region Constructors
        public CrmStateViewModel()
        {
            AllowMultipleInstances = true;
            _tableStateColumns = FillColumnStateList();
            // StateList queries the presenter here. When the list is empty, the constructor starts
            // a new record so the editor has something to show.
            if (StateList.Count == 0)
                NewEntity(new CommandParameter("new"));
        }
        #endregion

        #region Properties
        public ObservableCollection<Column> StateColumns
        {
            get
            {
                return _tableStateColumns;
            }
        }

        public RalnoRa.Entities.CrmState State
        {
            get { return _state; }
            set
            {
                if (value != null)
                {
                    // IsBeingEdited is reset and CheckModelEdition receives the incoming Id before
                    // the stored model is replaced.
                    IsBeingEdited = false;
                    CheckModelEdition(value.Id);
                    // A serialize and deserialize round trip makes a separate object, so edits do
                    // not change the instance in StateList; only members that JSON serialization
                    // carries are kept. A null value leaves the current state in place but still
                    // raises the change notification.
                    _state = JsonConvert.DeserializeObject<RalnoRa.Entities.CrmState>(JsonConvert.SerializeObject(value));
                    _isnew = false;
                }
                RaisePropertyChanged("State");
            }
        }

        public List<RalnoRa.Entities.CrmState> StateList
        {
            get
            {
                // GetEntityList(true) runs on every read, so each binding refresh queries the
                // presenter again.
                return _presenter.GetEntityList(true);
            }
        }
        #endregion

        #region Table Columns
        private ObservableCollection<Column> FillColumnStateList()
        {
            ObservableCollection<Column> Columns = new ObservableCollection<Column>
            {
                new Column("State", Language.Translate(31072), false)
            };

            return Columns;
        }
        #endregion

        #region Save/New/Delete

        /// <summary>
        /// Validate runs first; only when it succeeds does the presenter save, inserting when the
        /// record is new and updating otherwise. The success message and the end of new mode
        /// happen only when both the save and Validate succeed.
        /// </summary>
        public override void SaveEntity(CommandParameter param)
        {
            bool result = false;
            try
            {
                FunctionResponse functionresponse = Validate(param);
                // If validation fails, no save is attempted, result stays false, and the
                // validation response goes to OnResponseUnsuccess.
                if (functionresponse.Success && _isnew)
                {
                    result = _presenter.Save(_state, true);
                }
                else if (functionresponse.Success)
                {
                    result = _presenter.Save(_state, false);
                }

                if (functionresponse.Success && result)
                {
                    OnResponseSuccess();
                    if (_isnew)
                    {
                        // The message key is chosen from _isnew before it is reset: 41892 after an
                        // insert, 41893 after an update, each formatted with the state's text.
                        MessageDispatcher.ViewMessage(Language.Translate(41891), Language.Translate(41892, _state.State));
                    }
                    else
                    {
                        MessageDispatcher.ViewMessage(Language.Translate(41891), Language.Translate(41893, _state.State));
                    }
                    // Leaves new mode, then refreshes the list so the saved record appears.
                    _isnew = false;
                    RaisePropertyChanged("StateList");
                }
                else
                {
                    OnResponseUnsuccess(functionresponse);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Cria nova entidade
        /// </summary>
        /// <param name="param"></param>
        public override void NewEntity(CommandParameter param)
        {
            try
            {
                RalnoRa.Entities.CrmState newPlan = new CrmState();
                newPlan.Id = _presenter.GetNextFreeId();
                // Assigning through State copies the record and sets _isnew to false, so _isnew
                // must be set to true after this assignment.
                State = newPlan;
                _isnew = true;
                RaisePropertyChanged("State");
                base.NewExtraFieldsRegistries();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Apaga uma entidade
        /// </summary>
        /// <param name="param"></param>
        public override void DeleteEntity(CommandParameter param)
        {
            try
            {
                // Extra fields are removed and the list refreshed only when the delete succeeds.
                // _state still holds the deleted record afterwards.
                if (_presenter.Delete(_state))
                {
                    base.DeleteExtraFieldsRegistries();
                    RaisePropertyChanged("StateList");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region Menu
        public override MenuGroups Menu
        {
            get
            {
                if (_menu == null)
                {
                    this.CreateMenu();
                }
                return _menu;
            }
        }

        /// <summary>
        /// The close button sits in a separate group set as LastItem of the general group.
        /// </summary>
        private void CreateMenu()
        {
            _menu = new MenuGroups();
            _menu.Caption = Language.Translate(31080);//Caption do Menu

            MenuGroup generalMenu = new MenuGroup("General", Language.Translate(31066));

            MenuGroup optionsMenu = new MenuGroup("Options", Language.Translate(31067));
            optionsMenu.Items.Add(CreateMenuButton("new", Language.Translate(31068), "new", "16x16/application-add.png", "32x32/application-add.png", NewEntity));
            optionsMenu.Items.Add(CreateMenuButton("save", Language.Translate(31069), "save", "16x16/save.png", "32x32/save.png", SaveEntity));
            optionsMenu.Items.Add(CreateMenuButton("delete", Language.Translate(31070), "delete", "16x16/delete.png", "32x32/delete.png", DeleteEntity));
            generalMenu.Items.Add(optionsMenu);

            MenuGroup closeMenu = new MenuGroup("Close", Language.Translate(31071));
            closeMenu.Items.Add(CreateMenuButton("close", string.Empty, "close", "16x16/close_window.png", "32x32/close_window.png", CloseView));
            generalMenu.LastItem = closeMenu;

            _menu.Items.Add(generalMenu);
        }
        #endregion

        #region ViewModel Overrides
        /// <summary>
        /// Entidade em edição
        /// </summary>
        public override CrmState Model
        {
            get { return _state; }
        }

        /// <summary>
        /// Presenter da entidade em edição
        /// </summary>
        public override PresenterBase<CrmState> Presenter
        {
            get { return _presenter; }
        }

        /// <summary>
        /// Tipo do modelo na viewmodel
        /// </summary>
        public override Type ModelType
        {
            get { return typeof(CrmState); }
        }

        public override string Title
        {
            get
            {
                return Language.Translate(31079);
            }
        }

        /// <summary>
        /// Every command is enabled at all times.
        /// </summary>
        protected override bool CanExecute(CommandParameter param)
        {
            return true;
        }

        public override PresenterBase BasePresenter
        {
            get
            {
                return this._presenter;
            }
        }
        public override object BaseModel
        {
            get
            {
                return this.Model;
            }
        }

        #endregion

        /// <summary>
        /// Valida a edição no listview do lado esquerdo
        /// </summary>
        /// <param name="KeyId"></param>
        /// <returns></returns>
        public override bool EntityIsBeingEdited(object KeyId)
        {
            try
            {
                // A KeyId that is not a string throws on the cast, which is caught and gives
                // false. Only a saved record whose Id text equals the key counts as being edited;
                // for example, Id 7 and key "7" give true.
                string tempKey = (string)KeyId;
                string currentKey = _state.Id.ToString();

                if (_state != null)
                {
                    if (_isnew == false)
                    {
                        if (currentKey == tempKey)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #region EventHandler
        private void CloseView(CommandParameter param)
        {
            RaiseViewClosureRequest(false);
        }
        #endregion

        #region View Management

        /// <summary>
        /// Chaves do Modelo
        /// </summary>
        public override string[] BindingEntityKeysValues
        {
            // Returns the model's Id as text, or a single empty string when there is no model.
            get
            {
                if (this.Model != null)
                {
                    return new string[] { this.Model.Id.ToString() };
                }
                return new string[] { string.Empty };
            }
        }

        /// <summary>
        /// Valor inicial do IsNew
        /// </summary>
        public override bool IsNew
        {
            // Backed by the same _isnew flag that SaveEntity and NewEntity use.
            get { return _isnew; }
            protected set { _isnew = value; }
        }

        /// <summary>
        /// Indica se é a vista de CRM ou não
        /// </summary>
        public override bool IsCRM
        {
            get { return true; }
        }
        #endregion
    }
}
