using System.Collections.ObjectModel;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The address types screen (opened from an entity's addresses): the address types, by
    /// description, the addition of the one typed in the description box and the deletion of the
    /// one selected.
    /// </summary>
    public class AddressTypeViewModel : BindableBase
    {
        private readonly AddressTypePresenter _presenter = new AddressTypePresenter();
        private AddressType _selectedAddressType;
        private string _description;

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

        public string Description
        {
            get { return _description; }
            set { SetProperty(ref _description, value, "Description"); }
        }

        /// <summary>
        /// Adds a type with the description typed, under the next free id; it joins the list and the
        /// box is emptied only when the database saved it. An empty description is refused.
        /// </summary>
        public bool Add()
        {
            if (string.IsNullOrWhiteSpace(_description))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(65), Language.Translate(37424));
                return false;
            }
            var addressType = new AddressType { Id = _presenter.GetEntityList().Select(x => x.Id).DefaultIfEmpty().Max() + 1, Description = _description.Trim() };
            if (!_presenter.Save(addressType, true))
                return false;
            AddressTypes.Add(addressType);
            Description = string.Empty;
            return true;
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
