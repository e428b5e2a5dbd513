/*
 * Edits CRM priority records. The list comes from the presenter on every read, and the form works
 * on a JSON copy of the chosen priority. The _isnew flag is set by NewEntity and cleared by the
 * Priority setter and by a successful save. It decides which flag the presenter's Save receives
 * and which confirmation message appears. When no priorities exist, the constructor opens a new
 * one at once. Save and delete refresh the list by announcing PriorityList, and extra-field
 * registries are created or deleted alongside the record.
 */
using Newtonsoft.Json;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Printing;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace RalnoRa.GC.Core.ViewModel
{
    public class CrmPriorityViewModel : EntityViewModel<CrmPriority>
    {
        private CrmPriorityPresenter _presenter = new CrmPriorityPresenter();

        private CrmPriority _priority;
        private bool _isnew;
        private MenuGroups _menu;
        
        private ObservableCollection<Framework.Column> _tablePriorityColumns;

        public CrmPriorityViewModel()
        {
            AllowMultipleInstances = true;
            
            _tablePriorityColumns = FillColumnPriorityList();
            // Starting with a new entity gives the form something to bind to when the list is
            // empty.
            if (PriorityList.Count == 0)
            {
                NewEntity(new CommandParameter("new"));
            }
        }
        public ObservableCollection<Framework.Column> PriorityColumns
        {
            get
            {
                return _tablePriorityColumns;
            }
        }
        public CrmPriority Priority
        {
            get { return _priority; }
            set
            {
                // Null is ignored but still announced. The stored priority is a JSON copy, so
                // editing the form does not touch the list item until it is saved. This setter
                // clears _isnew.
                if (value != null)
                {
                    IsBeingEdited = false;
                    CheckModelEdition(value.Id);
                    _priority = JsonConvert.DeserializeObject<CrmPriority>(JsonConvert.SerializeObject(value));
                    _isnew = false;
                }
                RaisePropertyChanged("Priority");
            }
        }
        public List<CrmPriority> PriorityList
        {
            // The list is not cached: each read calls the presenter, so
            // RaisePropertyChanged("PriorityList") makes bindings fetch a fresh list.
            get { return _presenter.GetEntityList(true); }
        }
        private ObservableCollection<Framework.Column> FillColumnPriorityList()
        {
            return new ObservableCollection<Framework.Column>
            {
                new Framework.Column("Priority", Language.Translate(34631), false, null, width: 0, isEditable: true)
            };
        }
        public override void SaveEntity(CommandParameter param)
        {
            bool result = false;

            try
            {
                // Validate runs before Save, and Save runs only when it passes.
                FunctionResponse fr = Validate(param);

                if (fr.Success)
                {
                    // The second argument of Save is true for a record made by NewEntity and false
                    // for one picked from the list.
                    if (_isnew)
                    {
                        result = _presenter.Save(_priority, true);
                    }
                    else
                    {
                        result = _presenter.Save(_priority, false);
                    }
                }

                // A failed validation and a save that returns false both reach OnResponseUnsuccess
                // with the validation response.
                if (fr.Success && result)
                {
                    OnResponseSuccess();

                    if (_isnew)
                    {
                        // Messages 34633 and 34634 tell a created priority from an updated one,
                        // and both include the priority text.
                        MessageDispatcher.ViewMessage(Language.Translate(34632), Language.Translate(34633, _priority.Priority));
                    }
                    else
                    {
                        MessageDispatcher.ViewMessage(Language.Translate(34632), Language.Translate(34634, _priority.Priority));
                    }
                    // Cleared after a successful save, so saving the same record again passes
                    // false to Save.
                    _isnew = false;
                    RaisePropertyChanged("PriorityList");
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
                // Set before and after Priority is assigned, because the setter clears it. The id
                // comes from the presenter's next free id.
                _isnew = true;
                var entity = new CrmPriority
                             {
                                 Id = _presenter.GetNextFreeId()
                             };
                
                Priority = entity;
                _isnew = true;
                RaisePropertyChanged("Priority");
                // Extra-field registries are started once the new priority with its id is in
                // place.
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
                // delete succeeded; the deleted record stays in _priority.
                if (_presenter.Delete(_priority))
                {
                    DeleteExtraFieldsRegistries();
                    RaisePropertyChanged("PriorityList");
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
        private void CreateMenu()
        {
            _menu = new MenuGroups();
            _menu.Caption = Language.Translate(31076);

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
        public override CrmPriority Model
        {
            // Returns the edited copy, not the list item.
            get { return _priority; }
        }
        public override PresenterBase<CrmPriority> Presenter
        {
            get { return _presenter; }
        }
        public override Type ModelType
        {
            get { return typeof(CrmPriority); }
        }
        public override string Title
        {
            get { return Language.Translate(31075); }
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
        public override bool EntityIsBeingEdited(object KeyId)
        {
            try
            {
                // True only for a saved record whose id text equals KeyId, so a new record is
                // never reported as being edited; any exception, such as a KeyId that is not a
                // string or no loaded priority, yields false.
                string sKeyId = (string)KeyId;
                string sId = _priority.Id.ToString();

                return _priority != null && _isnew == false && sId == sKeyId;
            }
            catch (Exception)
            {
                return false;
            }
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
            // Backed by the same _isnew flag that the commands use.
            get { return _isnew; }
            protected set { _isnew = value; }
        }
        public override bool IsCRM { get { return true; } }
    }
}
