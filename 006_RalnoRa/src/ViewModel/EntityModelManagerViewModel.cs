using System;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Model;
using RalnoRa.Presenter;

namespace RalnoRa.ViewModel
{
    /// <summary>
    /// The entity templates screen: the entity on screen saved as a new template of its type (New),
    /// or written over one of the stored templates of that type (Update); the templates of the type
    /// are listed, and one can be deleted. A template keeps the entity as JSON, which
    /// EntityModelProvider.ApplyEntityModel writes back over a new entity.
    /// </summary>
    public class EntityModelManagerViewModel : BindableBase
    {
        private readonly EntityModelPresenter _presenter = new EntityModelPresenter();
        private readonly object _entity;
        private readonly EntityModelAction _action;
        private ObservableCollection<EntityModel> _entityModelData;
        private EntityModel _selectedEntityModel;
        private string _name;
        private string _description;
        private bool _isDefault;

        public EventHandler EntityModelDataChanged;

        public EntityModelManagerViewModel(object entity, EntityModelAction action)
        {
            _entity = entity;
            _action = action;
            LoadModels();
        }

        public ObservableCollection<EntityModel> EntityModelData
        {
            get { return _entityModelData; }
        }

        public EntityModel SelectedEntityModel
        {
            get { return _selectedEntityModel; }
            set { SetProperty(ref _selectedEntityModel, value, "SelectedEntityModel"); }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; RaisePropertyChanged("Name"); }
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; RaisePropertyChanged("Description"); }
        }

        public bool IsDefault
        {
            get { return _isDefault; }
            set { _isDefault = value; RaisePropertyChanged("IsDefault"); }
        }

        /// <summary>
        /// New needs a name; Update needs a template picked. The entity's data is stored in the
        /// template either way.
        /// </summary>
        public bool SaveModel()
        {
            EntityModel model;
            bool isNew = _action == EntityModelAction.New;
            if (isNew)
            {
                if (string.IsNullOrWhiteSpace(_name))
                    return false;
                model = new EntityModel() { Name = _name, Description = _description, IsDefault = _isDefault, EntityType = _entity.GetType() };
            }
            else
            {
                if (_selectedEntityModel == null)
                    return false;
                model = _selectedEntityModel;
            }
            model.EntityData = JsonConvert.SerializeObject(_entity, new JsonSerializerSettings() { ReferenceLoopHandling = ReferenceLoopHandling.Ignore });
            if (!_presenter.Save(model, isNew))
                return false;
            LoadModels();
            return true;
        }

        public void CancelNewModel()
        {
            Name = null;
            Description = null;
            IsDefault = false;
        }

        public void DeleteSelectedModel()
        {
            if (_selectedEntityModel != null && _presenter.Delete(_selectedEntityModel))
                LoadModels();
        }

        private void LoadModels()
        {
            _entityModelData = new ObservableCollection<EntityModel>(_presenter.GetAllFromType(_entity.GetType()));
            RaisePropertyChanged("EntityModelData");
            SelectedEntityModel = null;
            EntityModelDataChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
