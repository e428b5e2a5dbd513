using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using Newtonsoft.Json;
using System.Linq;


namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// Grid editor working on a local list loaded once at construction. Saves and deletes update
    /// that list directly instead of reloading it.
    /// </summary>
    public class EntityTypesWViewModel : BindableBase
    {
        private EntityTypes _entityType;
        private EntityTypes _selectedRowEntityType;
        private List<EntityTypes> _entityTypeList;
        private ObservableCollection<Column> _tableEntityTypeColumns;
        private DelegateCommand<CommandParameter> _saveEntityType;


        private EntityTypesPresenter _presenter = new EntityTypesPresenter();
        private bool _isnew = true;

        public EntityTypesWViewModel()
        {
            // The list must be loaded before New(), because setting Id searches it.
            _tableEntityTypeColumns = FillColumnEntityTypeList();
            _entityTypeList = _presenter.GetEntityList(true);
            this.New();
            _saveEntityType  = new DelegateCommand<CommandParameter>("Save", this.Save);
        }

        public int Id
        {
            get 
            {
                if (_entityType != null)
                {
                    return _entityType.Id;
                }
                else
                {
                    // With no record loaded this reports the next free id.
                    return _presenter.GetNextFreeEntityTypeId();
                }
            }
            set {
                // The lookup uses only the local list, not the presenter.
                EntityTypes et = getEntityTypeInList(value);
                if (et == null)
                {
                    et = new EntityTypes();
                    et.Id = value;
                    _isnew = true;
                }
                else
                {
                    _isnew = false;
                }
                this.EntityType = et;
            }
        }

        public EntityTypes SelectedRowEntityType
        {
            get { return _selectedRowEntityType; }
            set { _selectedRowEntityType = value; }
        }

        private EntityTypes getEntityTypeInList(int id)
        {
            return _entityTypeList.FirstOrDefault(x => x.Id == id);
        }

        public DelegateCommand<CommandParameter> SaveEntityType
        {
            get { return _saveEntityType; }
            set { _saveEntityType = value; }
        }

        public EntityTypes EntityType
        {
            get
            {
                return _entityType;
            }
            set
            {
                if (value != null)
                {
                    // The JSON round trip gives a separate copy, so grid rows change only after a
                    // save.
                    _entityType = JsonConvert.DeserializeObject<EntityTypes>(JsonConvert.SerializeObject(value));
                }
                else
                {
                    _entityType = null;
                }
                RaisePropertyChanged("EntityType");
                RaisePropertyChanged("Id");
            }
        }

        public List<EntityTypes> EntityTypeList
        {
            get { return _entityTypeList; }
        }

        public ObservableCollection<Column> EntityTypeColumns
        {
            get { return _tableEntityTypeColumns; }
        }

        ObservableCollection<Column> FillColumnEntityTypeList()
        {
            ObservableCollection<Column> columns = new ObservableCollection<Column>()
            {
                new Column("Id", Language.Translate(36036), true, null, 70, true, false),
                new Column("Description", Language.Translate(36037), true, null, 250, true, true)
            };
            return columns;
        }

        public void New()
        {
            this.Id = _presenter.GetNextFreeEntityTypeId();
        }

        public void Save(CommandParameter param)
        {
            try
            {
                // The built-in Common and Unknow types cannot be saved from here.
                if (_entityType.Id == (int)EntityTypesDefault.Common || _entityType.Id == (int)EntityTypesDefault.Unknow)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning,Language.Translate(36038), Language.Translate(36039));
                }
                else
                {
                    if (_presenter.Save(_entityType, this._isnew))
                    {
                        // A new record is appended; an existing one is replaced at its position,
                        // matched by Id.
                        if (_isnew == true)
                        {
                            _entityTypeList.Add(_entityType);
                        }
                        else
                        {
                            int index = _entityTypeList.FindIndex(x => x.Id == _entityType.Id);
                            _entityTypeList[index] = _entityType;
                        }
                        RaisePropertyChanged("EntityTypeList");
                        // After a save the form resets to a fresh record with the next free id.
                        New();
                    }
                    else
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Warning,Language.Translate(36040), Language.Translate(36041));
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }
        /// <summary>
        /// Acts on the selected grid row, not on the record in the form. Built-in types are
        /// refused.
        /// </summary>
        public void Delete()
        {
            if (_selectedRowEntityType != null)
            {
                if (_selectedRowEntityType.Id == (int)EntityTypesDefault.Common || _selectedRowEntityType.Id == (int)EntityTypesDefault.Unknow)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning,Language.Translate(36038), Language.Translate(36042));
                }
                else
                {
                    if (_presenter.Delete(_selectedRowEntityType))
                    {
                        _entityTypeList.Remove(_selectedRowEntityType);
                        RaisePropertyChanged("EntityTypeList");
                        New();
                    }
                }
            }
        }
    }
}
