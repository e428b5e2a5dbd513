/*
 * Edits saved CRM queries, working on a JSON copy of the chosen query so that form edits do not
 * reach the list until saved. The Query setter decides newness from the content: a copy with no
 * query text, no description and UserId 0 counts as new, and a null value leaves no query and
 * marks it new. NewEntity assigns a blank query and then sets the id on the stored copy. A
 * successful save clears _isnew, so later saves of the same record pass false to Save. The
 * constructor starts a new query when the list is empty.
 */
using Newtonsoft.Json;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Printing;
using RalnoRa.Utils;
using System;
using static RalnoRa.Utils.Localization;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace RalnoRa.GC.Core.ViewModel
{
    public class CrmQueryViewModel : EntityViewModel<CrmQuery>
    {
        private CrmQueryPresenter _presenter = new CrmQueryPresenter();

        private CrmQuery _query;
        private bool _isnew;
        private MenuGroups _menu;
        
        private ObservableCollection<Framework.Column> _tableQueryColumns;

        public CrmQueryViewModel()
        {
            AllowMultipleInstances = true;
            
            _tableQueryColumns = FillColumnQueryList();
            // Starting with a new entity gives the form something to bind to when the list is
            // empty.
            if (QueryList.Count == 0)
            {
                NewEntity(new CommandParameter("new"));
            }
        }
        public ObservableCollection<Framework.Column> QueryColumns
        {
            get
            {
                return _tableQueryColumns;
            }
        }
        public CrmQuery Query
        {
            get { return _query; }
            set
            {
                if (value != null)
                {
                    IsBeingEdited = false;
                    CheckModelEdition(value.Id);

                    _query = JsonConvert.DeserializeObject<CrmQuery>(JsonConvert.SerializeObject(value));
                    // A copy whose Query and Description are null and whose UserId is 0 is treated
                    // as new; any query with a description or a user is treated as existing.
                    if(_query.Query == null &&  _query.Description == null && _query.UserId == 0)
                    {
                        _isnew = true;
                    }
                    else
                    {
                        _isnew = false;
                    }
                }
                else
                {
                    // A JSON round trip of null gives null, so _query is cleared and the view
                    // counts as new.
                    _query = JsonConvert.DeserializeObject<CrmQuery>(JsonConvert.SerializeObject(value));
                    _isnew = true;
                }
                RaisePropertyChanged("Query");
            }
        }
        public List<CrmQuery> QueryList
        {
            // Each read queries the presenter, so announcing QueryList makes bindings fetch a
            // fresh list.
            get { return _presenter.GetEntityList(true); }
        }
        public List<CrmQuery.QueryType> TypeList
        {
            // Fixed list of the two query types offered, Private first, then Public.
            get { return new List<CrmQuery.QueryType> { CrmQuery.QueryType.Private, CrmQuery.QueryType.Public }; }
        }
        private ObservableCollection<Framework.Column> FillColumnQueryList()
        {
            return new ObservableCollection<Framework.Column>
            {
                new Framework.Column("Description", Language.Translate(34635), false, null, width: 0, isEditable: true)
            };
        }
        public override void SaveEntity(CommandParameter param)
        {
            bool result = false;

            try
            {
                // _isnew is passed straight to Save. The record is saved only after Validate
                // succeeds, and success needs both.
                FunctionResponse fr = Validate(param);
                if (fr.Success)
                    result = _presenter.Save(_query, _isnew);

                if (fr.Success && result)
                {
                    
                    OnResponseSuccess();

                    if (_isnew)
                    {
                        // Messages 34637 and 34638 tell a created query from an updated one, and
                        // both include the description.
                        MessageDispatcher.ViewMessage(Language.Translate(34636), Language.Translate(34637,  _query.Description));
                    }
                    else
                    {
                        MessageDispatcher.ViewMessage(Language.Translate(34636), Language.Translate(34638,  _query.Description));
                    }
                    // Cleared after a successful save, so saving the same record again passes
                    // false to Save.
                    _isnew = false;
                    RaisePropertyChanged("QueryList");
                }
                else
                    OnResponseUnsuccess(fr);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public override void NewEntity(CommandParameter param)
        {
            try
            {
                _isnew = true;
                CrmQuery entity = new CrmQuery();
               
                // The setter recomputes _isnew from the blank entity's content, so the true set
                // above holds only if that content check agrees.
                Query = entity;
                // Query returns the stored copy, so the id lands on the edited record;
                // CheckModelEdition has already run with the blank entity's id.
                Query.Id = _presenter.GetNextFreeCRMQueryId();
                RaisePropertyChanged("Query");
                NewExtraFieldsRegistries();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public override void DeleteEntity(CommandParameter param)
        {
            try
            {
                // Extra-field registries are removed only when the presenter reports that the
                // delete succeeded; the deleted record stays in _query.
                if (_presenter.Delete(_query))
                {
                    DeleteExtraFieldsRegistries();
                    RaisePropertyChanged("QueryList");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public override MenuGroups Menu
        {
            get
            {
                if (_menu == null)
                {
                    CreateMenu();
                }
                return _menu;
            }
        }
        public override bool EntityIsBeingEdited(object KeyId)
        {
            try
            {
                // True only for a saved query whose id text equals KeyId; any exception, such as a
                // KeyId that is not a string or no loaded query, yields false.
                string sKeyId = (string)KeyId;
                string sId = _query.Id.ToString();

                return _query != null && _isnew == false && sId == sKeyId;
            }
            catch (Exception)
            {
                return false;
            }
        }
        private void CreateMenu()
        {
            _menu = new MenuGroups();
            _menu.Caption = Language.Translate(31078);

            MenuGroup menuGroup1 = new MenuGroup("General", Language.Translate(31066));

            MenuGroup menuOptionsGroup = new MenuGroup("Options", Language.Translate(31067));
            menuOptionsGroup.Items.Add(CreateMenuButton("new", Language.Translate(31068),
                action: "new", smallIcon: "16x16/application-add.png", icon: "32x32/application-add.png",
                command: NewEntity));
            menuOptionsGroup.Items.Add(CreateMenuButton("save", Language.Translate(31069),
                action: "save", smallIcon: "16x16/save.png", icon: "32x32/save.png",
                command: SaveEntity));
            menuOptionsGroup.Items.Add(CreateMenuButton("delete", Language.Translate(31070),
                action: "delete", smallIcon: "16x16/delete.png", icon: "32x32/delete.png",
                command: DeleteEntity));

            MenuGroup menuCloseGroup = new MenuGroup("Close", Language.Translate(31071));
            // Close has an empty caption and is placed as the group's LastItem, apart from the
            // options group.
            menuCloseGroup.Items.Add(CreateMenuButton("close", string.Empty, "close",
                    "16x16/close_window.png", "32x32/close_window.png", CloseView));

            menuGroup1.Items.Add(menuOptionsGroup);

            menuGroup1.LastItem = menuCloseGroup;

            _menu.Items.Add(menuGroup1);
        }
        public override CrmQuery Model
        {
            get { return _query; }
        }
        public override PresenterBase<CrmQuery> Presenter
        {
            get { return _presenter; }
        }
        public override Type ModelType
        {
            get { return typeof(CrmQuery); }
        }
        public override string Title
        {
            get { return Language.Translate(31077); }
        }
        protected override bool CanExecute(CommandParameter param)
        {
            return true;
        }
        public override PresenterBase BasePresenter
        {
            get { return _presenter; }
        }
        public override object BaseModel
        {
            get { return Model; }
        }
        #region commands
        private void CloseView(CommandParameter param)
        {
            RaiseViewClosureRequest();
        }
        #endregion
        public override string[] BindingEntityKeysValues
        {
            get
            {
                // One key, the id as text, or a single empty string when there is no model.
                if (Model != null)
                {
                    return new string[] { Model.Id.ToString() };
                }
                else
                {
                    return new string[] { string.Empty };
                }
            }
        }
        public override bool IsNew
        {
            // Backed by the same _isnew flag that the setter and the commands use.
            get { return _isnew; }
            protected set { _isnew = value; }
        }
        public override bool IsCRM { get { return true; } }
    }
}
