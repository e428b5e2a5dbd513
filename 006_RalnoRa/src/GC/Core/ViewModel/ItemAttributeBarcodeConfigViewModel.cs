using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The variant barcode masks (GlobalVars.ItemAttributeMaskManager, stored as one config): a mask
    /// reads a barcode as prefix, item code and the value id of each of its attributes, in order.
    /// The list is edited in place (new, edit, delete, order); SaveBarcodeMask stores the mask with
    /// its attributes' ids, and CancelBarcodeMask reads the stored masks again.
    /// </summary>
    public class ItemAttributeBarcodeConfigViewModel : BindableBase
    {
        private ItemAttributeBarcodeMask _selectedItemAttributeBarcodeMask;
        private bool _isNew;

        public ItemAttributeBarcodeConfigViewModel()
        {
            Load();
        }

        public ObservableCollection<ItemAttributeBarcodeMask> ListBarcodeMasks
        {
            get { return GlobalVars.ItemAttributeMaskManager.ListBarcodeMasks; }
        }

        /// <summary>The attributes a mask can read.</summary>
        public List<ItemAttribute> AvailableAttributes
        {
            get { return GlobalVars.GlobalDicItemAttribute.Values.ToList(); }
        }

        public ItemAttributeBarcodeMask SelectedItemAttributeBarcodeMask
        {
            get { return _selectedItemAttributeBarcodeMask; }
            set
            {
                _selectedItemAttributeBarcodeMask = value;
                RaisePropertyChanged("SelectedItemAttributeBarcodeMask");
                RaisePropertyChanged("ListAttributes");
            }
        }

        /// <summary>The attributes of the mask being edited, in the order they are read.</summary>
        public List<ItemAttribute> ListAttributes
        {
            get { return _selectedItemAttributeBarcodeMask?.Attributes; }
        }

        public void NewBarcodeMask()
        {
            int id = ListBarcodeMasks.Count == 0 ? 1 : ListBarcodeMasks.Max(x => x.Id) + 1;
            SelectedItemAttributeBarcodeMask = new ItemAttributeBarcodeMask() { Id = id };
            _isNew = true;
        }

        public void EditBarcodeMask()
        {
            _isNew = false;
        }

        public void CancelBarcodeMask()
        {
            Load();
        }

        public void SaveBarcodeMask()
        {
            if (_selectedItemAttributeBarcodeMask == null)
                return;
            _selectedItemAttributeBarcodeMask.IdAttributes = _selectedItemAttributeBarcodeMask.Attributes.Select(x => x.Id).ToList();
            if (_isNew)
                ListBarcodeMasks.Add(_selectedItemAttributeBarcodeMask);
            _isNew = false;
            Save();
        }

        public void DeleteBarcodeMask()
        {
            ListBarcodeMasks.Remove(_selectedItemAttributeBarcodeMask);
            Save();
            SelectedItemAttributeBarcodeMask = null;
        }

        public void ListAttributeItemMoveUp(ItemAttribute attribute)
        {
            Move(ListAttributes, attribute, -1);
        }

        public void ListAttributeItemMoveDown(ItemAttribute attribute)
        {
            Move(ListAttributes, attribute, 1);
        }

        /// <summary>Masks are tried in their order when a barcode is read.</summary>
        public void SwitchBarcodeMaskUp()
        {
            SwitchBarcodeMask(-1);
        }

        public void SwitchBarcodeMaskDown()
        {
            SwitchBarcodeMask(1);
        }

        private void SwitchBarcodeMask(int step)
        {
            int index = ListBarcodeMasks.IndexOf(_selectedItemAttributeBarcodeMask);
            if (index < 0 || index + step < 0 || index + step >= ListBarcodeMasks.Count)
                return;
            ListBarcodeMasks.Move(index, index + step);
            Save();
        }

        private static void Move(List<ItemAttribute> list, ItemAttribute attribute, int step)
        {
            int index = list == null ? -1 : list.IndexOf(attribute);
            if (index < 0 || index + step < 0 || index + step >= list.Count)
                return;
            list.RemoveAt(index);
            list.Insert(index + step, attribute);
        }

        private void Save()
        {
            new ConfigProvider().Save(GlobalVars.ItemAttributeMaskManager);
        }

        private void Load()
        {
            var masks = new ItemAttributeBarcodeMasks();
            new ConfigProvider().Get(masks);
            foreach (ItemAttributeBarcodeMask mask in masks.ListBarcodeMasks)
                mask.FillListAttributes();
            GlobalVars.ItemAttributeMaskManager = masks;
            _isNew = false;
            RaisePropertyChanged("ListBarcodeMasks");
            SelectedItemAttributeBarcodeMask = null;
        }
    }
}
