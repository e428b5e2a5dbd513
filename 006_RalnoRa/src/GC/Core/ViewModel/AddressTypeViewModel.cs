using System.Collections.ObjectModel;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The address types screen (opened from an entity's addresses): the address types, by
    /// description, and the deletion of the one selected.
    /// </summary>
    public class AddressTypeViewModel : BindableBase
    {
        private readonly AddressTypePresenter _presenter = new AddressTypePresenter();
        private AddressType _selectedAddressType;

        public AddressTypeViewModel()
        {
            AddressTypes = new ObservableCollection<AddressType>(_presenter.GetEntityList());
        }

        public ObservableCollection<AddressType> AddressTypes { get; }

        public AddressType SelectedAddressType
        {
            get { return _selectedAddressType; }
            set { SetProperty(ref _selectedAddressType, value, "SelectedAddressType"); }
        }

        /// <summary>Deletes the selected type; it leaves the list only when the database deleted it.</summary>
        public void Delete()
        {
            if (_selectedAddressType != null && _presenter.Delete(_selectedAddressType))
            {
                AddressTypes.Remove(_selectedAddressType);
                SelectedAddressType = null;
            }
        }
    }
}
