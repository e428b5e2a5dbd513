/*
 * Edits delivery regions shown in a list. The constructor builds the grid columns, loads the list
 * from the presenter and calls New, which goes through the Id setter to open a blank region under
 * the next free id. Editing works on a JSON copy of the chosen region. Save either appends that
 * copy to the list or swaps it in for the list entry, and Delete removes the selected row. Both
 * then raise DeliveryRegionList and call New to reset the form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Framework;
using RalnoRa.Entities;
using RalnoRa.GC.Core.Presenter;
using static RalnoRa.Utils.Localization;
using System.Collections.ObjectModel;
using Newtonsoft.Json;

namespace RalnoRa.GC.Core.ViewModel {
    public class DeliveryRegionViewModel : BindableBase {
        private DeliveryRegionPresenter _presenter = new DeliveryRegionPresenter();

        private DeliveryRegionBE _deliveryRegion;
        private DeliveryRegionBE _selectedRowDeliveryRegion;
        private ObservableCollection<Column> _tableContactsColumns;
        private List<DeliveryRegionBE> _deliveryRegionList;
        private DelegateCommand<CommandParameter> _saveDeliveryRegion;
        /// <summary>
        /// Set by the Id setter. Save passes it to the presenter and uses it to choose between
        /// appending and replacing.
        /// </summary>
        private bool _isnew = true;

        public DeliveryRegionViewModel() {
            _tableContactsColumns = FillColumnDeliveryRegionList();
            _deliveryRegionList = _presenter.GetEntityList(true);
            // Must run after the list is loaded, because the Id setter searches
            // _deliveryRegionList.
            New();
            _saveDeliveryRegion = new DelegateCommand<CommandParameter>("Save", Save);
        }

        public int Id {
            get {
                // When no region is loaded, the getter falls back to the presenter's next free id.
                if (_deliveryRegion != null) {
                    return _deliveryRegion.Id;
                } else {
                    return _presenter.GetNextFreeDeliveryRegionId();
                }
            }
            // An id found in the list loads a copy of that region and marks it existing; any other
            // id creates an empty region with that id and marks it new. For example, with ids 1
            // and 2 in the list, setting 3 starts a new region 3.
            set {
                DeliveryRegionBE dr = getDeliveryRegionInList(value);
                if (dr == null) {
                    dr = new DeliveryRegionBE();
                    dr.Id = value;
                    _isnew = true;
                } else {
                    _isnew = false;
                }
                DeliveryRegion = dr;
            }
        }

        public DeliveryRegionBE SelectedRowDeliveryRegion {
            get { return _selectedRowDeliveryRegion; }
            set { _selectedRowDeliveryRegion = value; }
        }

        private DeliveryRegionBE getDeliveryRegionInList(int id) {
            return _deliveryRegionList.FirstOrDefault(x => x.Id == id);
        }

        public DelegateCommand<CommandParameter> SaveDeliveryRegion {
            get { return _saveDeliveryRegion; }
            set { _saveDeliveryRegion = value; }
        }

        public DeliveryRegionBE DeliveryRegion {
            get { return _deliveryRegion; }
            set {
                if (value != null) {
                    // The serialize/deserialize round trip makes a separate copy, so form edits do
                    // not change the row object in DeliveryRegionList until Save. Only members
                    // that Json.NET serializes are carried over.
                    _deliveryRegion = JsonConvert.DeserializeObject<DeliveryRegionBE>(JsonConvert.SerializeObject(value));
                } else {
                    _deliveryRegion = null;
                }
                RaisePropertyChanged("DeliveryRegion");
                // Raised for Id as well, because the Id getter reads from the region object.
                RaisePropertyChanged("Id");
            }
        }

        public List<DeliveryRegionBE> DeliveryRegionList {
            get { return _deliveryRegionList; }
        }

        public List<DeliveryType> ListDeliveryType {
            get {
                // A new list is built on each read. A region's Type holds one of these ids, 0 or
                // 1.
                return new List<DeliveryType>() {
                    new DeliveryType(){Id = 0, Description = "Valor"},
                    new DeliveryType(){Id = 1, Description = "Porcentagem"}
                };
            }
        }

        public int SelectedDeliveryTypeId {
            // DeliveryRegion must not be null here. The constructor's call to New makes sure a
            // region is loaded.
            get { return DeliveryRegion.Type; }
            set { DeliveryRegion.Type = value; }
        }

        public ObservableCollection<Column> ContactColumns {
            get { return _tableContactsColumns; }
        }

        private ObservableCollection<Column> FillColumnDeliveryRegionList() {
            return new ObservableCollection<Column>() {
                new Column("Description", Language.Translate(33748), false, null, 450d, true, true),
                new Column("TypeDescription", Language.Translate(14263), false, null, 150d, true, true),
                new Column("Value", Language.Translate(10153), false, null, 0d, true, true){Width=100, VisibleIndex=5}
                };
        }

        public void New() {
            // Routed through the Id setter. If the presenter returned an id already in the list,
            // that region is loaded instead of a blank one.
            Id = _presenter.GetNextFreeDeliveryRegionId();
        }

        public void Save(CommandParameter param) {
            try {
                // On success the list is changed in place and the form is reset. Any exception
                // shows the same warning as a reported failure.
                if (_presenter.Save(_deliveryRegion, _isnew)) {
                    if (_isnew) {
                        // The list now holds the same object as _deliveryRegion. New then loads a
                        // different copy, so later edits do not reach this entry.
                        _deliveryRegionList.Add(_deliveryRegion);
                    } else {
                        // FindIndex returns -1 if the id is no longer in the list. The indexer
                        // then throws, and the catch shows the warning.
                        int index = _deliveryRegionList.FindIndex(x => x.Id == _deliveryRegion.Id);
                        _deliveryRegionList[index] = _deliveryRegion;
                    }
                    RaisePropertyChanged("DeliveryRegionList");
                    New();
                } else {
                    // Shown when the presenter reports failure; the catch below shows it when an
                    // exception is thrown.
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33749), Language.Translate(46055));
                }
            } catch (Exception) {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33749), Language.Translate(46055));
            }
        }
        /// <summary>
        /// Works on the selected grid row, not the region in the form. Nothing happens when no row
        /// is selected, and the list changes only when the presenter reports success.
        /// </summary>
        public void Delete() {
            if (_selectedRowDeliveryRegion != null) {
                if (_presenter.Delete(_selectedRowDeliveryRegion)) {
                    _deliveryRegionList.Remove(_selectedRowDeliveryRegion);
                    RaisePropertyChanged("DeliveryRegionList");
                    New();
                }
            }
        }
        /// <summary>
        /// Id and description pairs for the delivery type selector.
        /// </summary>
        public class DeliveryType {
            public int Id { get; set; }
            public string Description { get; set; }
        }
    }
}
