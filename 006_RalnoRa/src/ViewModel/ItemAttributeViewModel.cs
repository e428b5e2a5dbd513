using System;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Presenter;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.ViewModel
{
    /// <summary>
    /// The item attributes table (ribbon "ItemAttribude", 022 ItemAttributeView): one attribute
    /// (size, colour...) and its values, edited on a copy and saved through ItemAttributePresenter
    /// with its values in their order; the attributes cache (GlobalDicItemAttribute) is read again
    /// after a save or delete. A value that items already use can't be changed or removed.
    /// </summary>
    public class ItemAttributeViewModel : EntityViewModel<ItemAttribute>
    {
        private readonly ItemAttributePresenter _presenter = new ItemAttributePresenter();
        private ItemAttribute _itemAttribute;
        private ItemAttributeValue _selectedItemAttributeValue;
        private bool _isNew;

        public ItemAttributeViewModel()
        {
            NewEntity(null);
        }

        public ItemAttribute ItemAttribute
        {
            get { return _itemAttribute; }
        }

        public ItemAttributeValue SelectedItemAttributeValue
        {
            get { return _selectedItemAttributeValue; }
            set
            {
                _selectedItemAttributeValue = value;
                RaisePropertyChanged("SelectedItemAttributeValue");
            }
        }

        /// <summary>The screen edits a copy: the cache keeps the stored attribute until it is saved.</summary>
        public void SetItemAttribute(ItemAttribute itemAttribute)
        {
            _isNew = false;
            _itemAttribute = itemAttribute.Clone();
            SetModel(_itemAttribute);
            RaiseProperties();
        }

        public override void UpdateModel(object model, bool isEntityModel)
        {
            if (model is ItemAttribute itemAttribute)
                SetItemAttribute(itemAttribute);
        }

        public override void NewEntity(CommandParameter param = null)
        {
            _isNew = true;
            _itemAttribute = new ItemAttribute() { Id = _presenter.GetNextFreeId() };
            SetModel(_itemAttribute);
            RaiseProperties();
        }

        public override void SaveEntity(CommandParameter param)
        {
            if (string.IsNullOrWhiteSpace(_itemAttribute.Name))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Title, Language.Translate(39468));
                return;
            }
            // The values are stored under this attribute, in the order the grid shows them.
            for (int i = 0; i < _itemAttribute.Values.Count; i++)
            {
                _itemAttribute.Values[i].ItemAttributeId = _itemAttribute.Id;
                _itemAttribute.Values[i].Order = i;
            }
            if (_presenter.Save(_itemAttribute, _isNew))
            {
                _isNew = false;
                GlobalVars.LoadItemAttributes();
                OnResponseSuccess();
                RaiseRefreshData();
                OnEntitySaved(_itemAttribute);
                RaiseProperties();
            }
        }

        public override void DeleteEntity(CommandParameter param)
        {
            if (_isNew || !_presenter.Delete(_itemAttribute))
                return;
            GlobalVars.LoadItemAttributes();
            RaiseRefreshData();
            SetModel(null);
            CloseView(null);
        }

        /// <summary>The grid's new row gets the next value id of this attribute.</summary>
        public void NewItemAttributeValue()
        {
            var value = _selectedItemAttributeValue;
            if (value == null || value.Id != 0)
                return;
            value.Id = _itemAttribute.Values.Select(x => x.Id).DefaultIfEmpty(0).Max() + 1;
            value.ItemAttributeId = _itemAttribute.Id;
        }

        /// <summary>False when items already use the selected value (of an attribute already stored).</summary>
        public bool CanEditDeleteAttributeValue()
        {
            return _isNew || _selectedItemAttributeValue == null || _presenter.CanEditDelete(_itemAttribute.Id, _selectedItemAttributeValue.Id);
        }

        public void RemoveAttributeValue()
        {
            _itemAttribute.Values.Remove(_selectedItemAttributeValue);
        }

        public void ItemAttributeOrderUp()
        {
            MoveSelectedValue(-1);
        }

        public void ItemAttributeOrderDown()
        {
            MoveSelectedValue(1);
        }

        private void MoveSelectedValue(int step)
        {
            int index = _itemAttribute.Values.IndexOf(_selectedItemAttributeValue);
            if (index < 0 || index + step < 0 || index + step >= _itemAttribute.Values.Count)
                return;
            _itemAttribute.Values.Move(index, index + step);
        }

        protected override void RaiseProperties()
        {
            RaisePropertyChanged("ItemAttribute");
            RaisePropertyChanged("Title");
        }

        protected override bool CanExecute(CommandParameter param)
        {
            return param == null || param.Action != "delete" || !_isNew;
        }

        public override bool IsNew
        {
            get { return _isNew; }
            protected set { _isNew = value; }
        }

        public override string[] BindingEntityKeysValues
        {
            get { return _itemAttribute == null ? null : new[] { _itemAttribute.Id.ToString() }; }
        }

        public override ItemAttribute Model
        {
            get { return _itemAttribute; }
        }

        public override PresenterBase<ItemAttribute> Presenter
        {
            get { return _presenter; }
        }

        public override PresenterBase BasePresenter
        {
            get { return _presenter; }
        }

        public override object BaseModel
        {
            get { return _itemAttribute; }
        }

        public override Type ModelType
        {
            get { return typeof(ItemAttribute); }
        }

        public override string Title
        {
            get { return Language.Translate(39651) + (_isNew || _itemAttribute == null ? string.Empty : ": " + _itemAttribute.Name); }
        }
    }
}
