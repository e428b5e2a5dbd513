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
    /// <summary>
    /// The CRM categories (CRM_Task) screen, as the states and priorities screens: the list on the
    /// left, the category being edited (a copy until saved), new, save and delete.
    /// </summary>
    public class CrmCategoryViewModel : EntityViewModel<CRM_TaskBE>
    {
        private CRM_TaskBE _category;
        private bool _isnew;
        private MenuGroups _menu;
        private readonly CrmCategoryPresenter _presenter = new CrmCategoryPresenter();

        public CrmCategoryViewModel()
        {
            AllowMultipleInstances = true;
            CategoryColumns = new ObservableCollection<Column> { new Column("Name", Language.Translate(30076), false) };
            if (CategoryList.Count == 0)
                NewEntity(new CommandParameter("new"));
        }

        public ObservableCollection<Column> CategoryColumns { get; }

        public CRM_TaskBE Category
        {
            get { return _category; }
            set
            {
                if (value != null)
                {
                    IsBeingEdited = false;
                    CheckModelEdition(value.Id);
                    _isnew = false;
                    _category = JsonConvert.DeserializeObject<CRM_TaskBE>(JsonConvert.SerializeObject(value));
                }
                RaisePropertyChanged("Category");
            }
        }

        public List<CRM_TaskBE> CategoryList
        {
            get { return _presenter.GetEntityList(true); }
        }

        /// <summary>A new category is inserted, a known one updated.</summary>
        public override void SaveEntity(CommandParameter param)
        {
            FunctionResponse response = Validate(param);
            if (response.Success && _presenter.Save(_category, _isnew))
            {
                OnResponseSuccess();
                MessageDispatcher.ViewMessage(Language.Translate(30076), _category.Name);
                _isnew = false;
                RaisePropertyChanged("CategoryList");
            }
            else
            {
                OnResponseUnsuccess(response);
            }
        }

        public override void NewEntity(CommandParameter param)
        {
            _isnew = true;
            _category = new CRM_TaskBE { Id = _presenter.GetNextFreeId() };
            RaisePropertyChanged("Category");
            base.NewExtraFieldsRegistries();
        }

        public override void DeleteEntity(CommandParameter param)
        {
            if (_category != null && !_isnew && _presenter.Delete(_category))
            {
                base.DeleteExtraFieldsRegistries();
                RaisePropertyChanged("CategoryList");
                NewEntity(param);
            }
        }

        public override MenuGroups Menu
        {
            get
            {
                if (_menu == null)
                {
                    _menu = new MenuGroups { Caption = Language.Translate(30076) };
                    MenuGroup generalMenu = new MenuGroup("General", Language.Translate(31066));
                    MenuGroup optionsMenu = new MenuGroup("Options", Language.Translate(31067));
                    optionsMenu.Items.Add(CreateMenuButton("new", Language.Translate(31068), "new", "16x16/application-add.png", "32x32/application-add.png", NewEntity));
                    optionsMenu.Items.Add(CreateMenuButton("save", Language.Translate(31069), "save", "16x16/save.png", "32x32/save.png", SaveEntity));
                    optionsMenu.Items.Add(CreateMenuButton("delete", Language.Translate(31070), "delete", "16x16/delete.png", "32x32/delete.png", DeleteEntity));
                    generalMenu.Items.Add(optionsMenu);
                    MenuGroup closeMenu = new MenuGroup("Close", Language.Translate(31071));
                    closeMenu.Items.Add(CreateMenuButton("close", string.Empty, "close", "16x16/close_window.png", "32x32/close_window.png", a => RaiseViewClosureRequest(false)));
                    generalMenu.LastItem = closeMenu;
                    _menu.Items.Add(generalMenu);
                }
                return _menu;
            }
        }

        public override CRM_TaskBE Model { get { return _category; } }
        public override PresenterBase<CRM_TaskBE> Presenter { get { return _presenter; } }
        public override Type ModelType { get { return typeof(CRM_TaskBE); } }
        public override string Title { get { return Language.Translate(30076); } }
        protected override bool CanExecute(CommandParameter param) { return true; }
        public override PresenterBase BasePresenter { get { return _presenter; } }
        public override object BaseModel { get { return _category; } }

        public override bool EntityIsBeingEdited(object KeyId)
        {
            return _category != null && !_isnew && KeyId is string key && key == _category.Id.ToString();
        }

        public override string[] BindingEntityKeysValues
        {
            get { return new[] { _category == null ? string.Empty : _category.Id.ToString() }; }
        }

        public override bool IsNew
        {
            get { return _isnew; }
            protected set { _isnew = value; }
        }

        public override bool IsCRM { get { return true; } }
    }
}
