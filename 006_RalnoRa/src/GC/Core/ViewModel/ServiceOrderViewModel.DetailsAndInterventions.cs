using System;
using System.Collections.ObjectModel;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.Utils;
using RalnoRa.GC.Printing;
using RalnoRa.Utils;
using RalnoRa.Utils.Printing;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The service order screen's grids: its lines (edited as the intervention screen edits its
    /// own: item, quantity, price, tax, the blank line to type the next one in), its interventions
    /// and RMAs (their dialogs change the order's lists, written with the order), the documents
    /// issued from it, and its links to the customer, contract and equipment screens.
    /// </summary>
    public partial class ServiceOrderViewModel
    {
        private InterventionViewModel _linesEditor;

        /// <summary>
        /// The lines are edited through an intervention screen's model over the order's lines: the
        /// order then keeps that model's copy of them, so both edit the same lines.
        /// </summary>
        private InterventionViewModel LinesEditor
        {
            get
            {
                if (_linesEditor == null || _linesEditor.DetailsList != _serviceOrder.Details)
                {
                    _linesEditor = new InterventionViewModel(true, true);
                    _linesEditor.SetIntervention(new Intervention { Guid = _serviceOrder.Guid, Customer = _serviceOrder.Entity, Details = _serviceOrder.Details });
                    _serviceOrder.Details = _linesEditor.DetailsList;
                    _linesEditor.PropertyChanged += (sender, e) =>
                    {
                        if (e.PropertyName.StartsWith("CurrentDetail") || e.PropertyName == "TotalComponentsPrice")
                            RaisePropertyChanged(e.PropertyName);
                    };
                }
                return _linesEditor;
            }
        }

        public ServiceOrderDetail CurrentDetail
        {
            get { return LinesEditor.CurrentDetail; }
            set { LinesEditor.CurrentDetail = value; }
        }

        public ObservableCollection<ServiceOrderDetail> DetailsList
        {
            get { return LinesEditor.DetailsList; }
        }

        public ObservableCollection<Column> TableViewColumns
        {
            get { return LinesEditor.TableViewColumns; }
        }

        public bool HasTaxIncludedPrices
        {
            get { return LinesEditor.HasTaxIncludedPrices; }
        }

        public string TotalComponentsPrice
        {
            get { return LinesEditor.TotalComponentsPrice; }
        }

        /// <summary>A blank line at the end of the order's lines to type the next item in.</summary>
        public void SelectNewDetail()
        {
            LinesEditor.SelectNewDetail();
            RaisePropertyChanged("DetailsList");
            RaisePropertyChanged("CurrentDetail");
        }

        public bool ValidateDetail() => LinesEditor.ValidateDetail();

        public void RemoveDetail(ServiceOrderDetail detail) => LinesEditor.RemoveDetail(detail);

        public bool FindItem(out ItemBE item, string baseFilter = "") => LinesEditor.FindItem(out item, baseFilter);

        public bool SetItem(ItemBE item) => LinesEditor.SetItem(item);

        public bool SetItem(string keyId) => LinesEditor.SetItem(keyId);

        public bool SetQuantity(decimal quantity) => LinesEditor.SetQuantity(quantity);

        public bool SetPrice(decimal price) => LinesEditor.SetPrice(price);

        public bool SetItemDescription(string description) => LinesEditor.SetItemDescription(description);

        public bool SetTaxId(int taxId) => LinesEditor.SetTaxId(taxId);

        public Column GetNextEditableColumn(string fieldName)
        {
            // The editor looks through its columns, which it builds when they are first read.
            _ = LinesEditor.TableViewColumns;
            return LinesEditor.GetNextEditableColumn(fieldName);
        }

        public void CalculatePriceTotalComponents() => LinesEditor.CalculatePriceTotalComponents();

        /// <summary>The screen's bindings read the whole order again (after its grids are built).</summary>
        public void UpdateModel()
        {
            RaiseProperties();
        }

        /// <summary>Shows this stored order on the screen.</summary>
        public void SetServiceOrder(ServiceOrder serviceOrder)
        {
            ServiceOrder = serviceOrder;
            _isnew = false;
            _canEditEquipment = serviceOrder.Equipment == null || serviceOrder.Equipment.Id == 0;
            SetModel(_serviceOrder);
            LoadIssuedDocuments();
            LoadAccessories(true);
            SelectNewDetail();
            GenerateNewBarcode();
            RaiseProperties();
            UpdateLockGroupServiceOrder();
        }

        /// <summary>The customer's address as found for its postal code.</summary>
        public void SetEntityAddress(EntityAddress address)
        {
            if (address == null || _serviceOrder.Entity == null)
                return;
            _serviceOrder.Entity.Address = address.Address;
            _serviceOrder.Entity.PostalCode = address.PostalCode;
            _serviceOrder.Entity.City = address.City;
            _serviceOrder.Entity.State = address.State;
            if (!string.IsNullOrEmpty(address.Country))
                _serviceOrder.Entity.Country = address.Country;
            RaisePropertyChanged("ServiceOrder");
            RaisePropertyChanged("CustomerCountryCode");
        }

        #region RMAs and interventions

        public ObservableCollection<RMA> RmaData
        {
            get { return _serviceOrder.RmaList; }
        }

        public RMA SelectedRma
        {
            get { return _selectedRma; }
            set
            {
                _selectedRma = value;
                RaisePropertyChanged("SelectedRma");
            }
        }

        public ObservableCollection<Column> RmaColumns
        {
            get { return _rmaColumns; }
        }

        /// <summary>The selected RMA leaves the order (and the database when it was stored), once confirmed.</summary>
        public void DeleteSelectedRma()
        {
            if (_selectedRma == null || MessageDispatcher.Show(Language.Translate("Eliminar o RMA?"), Title, MessageButton.YesNo, MessageImage.Question) != MessageResult.Yes)
                return;
            if (!_selectedRma.IsNew)
                new RMAPresenter().Delete(_selectedRma);
            _serviceOrder.RmaList.Remove(_selectedRma);
            SelectedRma = _serviceOrder.RmaList.LastOrDefault();
            RaisePropertyChanged("RmaData");
        }

        public ObservableCollection<Intervention> InterventionData
        {
            get { return _serviceOrder.Interventions; }
        }

        public Intervention SelectedIntervention
        {
            get { return _selectedIntervention; }
            set
            {
                _selectedIntervention = value;
                RaisePropertyChanged("SelectedIntervention");
            }
        }

        /// <summary>After its dialog, the selected intervention is the order's (changed) entry with its Guid.</summary>
        public void RefreshSelectedIntervention()
        {
            if (_selectedIntervention != null)
                SelectedIntervention = _serviceOrder.Interventions.FirstOrDefault(x => x.Guid == _selectedIntervention.Guid);
            RaisePropertyChanged("InterventionData");
        }

        /// <summary>The selected intervention leaves the order (and the database when it was stored), once confirmed.</summary>
        public void DeleteSelectedIntervention()
        {
            if (_selectedIntervention == null || MessageDispatcher.Show(Language.Translate("Eliminar a intervenção?"), Title, MessageButton.YesNo, MessageImage.Question) != MessageResult.Yes)
                return;
            var provider = new InterventionProvider();
            if (provider.Exists(_selectedIntervention.Guid))
                provider.Delete(_selectedIntervention);
            _serviceOrder.Interventions.Remove(_selectedIntervention);
            SelectedIntervention = _serviceOrder.Interventions.LastOrDefault();
            RaisePropertyChanged("InterventionData");
        }

        /// <summary>Prints the selected intervention on the configured intervention layout.</summary>
        public void PrintSelectedIntervention()
        {
            if (_selectedIntervention == null)
                return;
            Layout layout = new LayoutProvider().GetAll(typeof(Intervention), true, false, false).FirstOrDefault(x => x.Guid == ServiceOrderConfig.InterventionLayout)
                ?? new LayoutPresenter().GetDefaultLayout(Utils.Extensions.GetLayoutPath(typeof(Intervention)));
            if (layout != null)
                PrintEngine.Print(_selectedIntervention, layout, new PrintingSetting { PrintMode = PrintingMode.Print });
        }

        /// <summary>
        /// A new intervention for the order's customer, equipment and contract, describing its
        /// breakdown, added to the order and opened in its dialog.
        /// </summary>
        public void GenerateIntervention()
        {
            var intervention = new Intervention
            {
                Guid = Guid.NewGuid(),
                IsNew = true,
                ServiceOrderGuid = _serviceOrder.Guid,
                ServiceOrderSerie = _serviceOrder.SerieId,
                ServiceOrderNumber = _serviceOrder.Number,
                Customer = _serviceOrder.Entity,
                EntityKeyId = _serviceOrder.EntityKeyId,
                Equipment = _serviceOrder.Equipment,
                EquipmentId = _serviceOrder.Equipment?.Id ?? 0,
                User = _serviceOrder.UserResponsible,
                UserId = _serviceOrder.UserResponsible?.Id ?? 0,
                EntityContractId = _serviceOrder.EntityContractId,
                Problem = _serviceOrder.BreakdownDescription ?? string.Empty,
                OpeningTime = DateTime.Now,
                EstimatedConclusion = _serviceOrder.DeliveryForecast
            };
            _serviceOrder.Interventions.Add(intervention);
            SelectedIntervention = intervention;
            RaisePropertyChanged("InterventionData");
            InterventionEditRequest?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The scheduler asks to edit an intervention: its service order is shown, the intervention selected and the
        /// screen's edit dialog asked for (InterventionEditRequest). The same arguments answer with the intervention
        /// edited, and HasChanges tells whether the values an appointment takes from it changed.
        /// </summary>
        public RalnoRa.ViewModel.InterventionEditEventArgs InterventionEdit(RalnoRa.ViewModel.InterventionEditEventArgs e)
        {
            if (e?.Intervention == null)
                return e;
            if (e.Intervention.ServiceOrderGuid != Guid.Empty && _presenter.Get(e.Intervention.ServiceOrderGuid) is ServiceOrder order)
                SetServiceOrder(order);
            SelectedIntervention = InterventionData?.FirstOrDefault(x => x.Guid == e.Intervention.Guid) ?? e.Intervention;
            Func<Intervention, string> shown = x => string.Join("|", x.Id, x.Type, x.Description, x.Problem, x.OpeningTime, x.EstimatedConclusion);
            string before = shown(SelectedIntervention);
            InterventionEditRequest?.Invoke(this, EventArgs.Empty);
            e.Intervention = SelectedIntervention ?? e.Intervention;
            e.HasChanges = shown(e.Intervention) != before;
            return e;
        }

        /// <summary>The customer's interventions that belong to no service order join this one, once confirmed.</summary>
        public void AssociateUnboundInterventions()
        {
            if (string.IsNullOrEmpty(EntityId))
                return;
            var unbound = new InterventionProvider().GetAll().Where(x => x.EntityKeyId == EntityId && x.ServiceOrderGuid == Guid.Empty).ToList();
            if (unbound.Count == 0 || MessageDispatcher.Show(string.Format(Language.Translate("Associar {0} intervenções sem O.A.T. a esta O.A.T.?"), unbound.Count), Title, MessageButton.YesNo, MessageImage.Question) != MessageResult.Yes)
                return;
            foreach (Intervention intervention in unbound)
                _serviceOrder.Interventions.Add(intervention);
            RaisePropertyChanged("InterventionData");
        }

        #endregion

        #region Issued documents and links

        public ObservableCollection<SalesDocument> IssuedDocuments
        {
            get { return _issuedDocuments; }
        }

        public ObservableCollection<Column> IssuedDocumentsColumns
        {
            get { return _issuedDocumentsColumns; }
        }

        public SalesDocument SelectedDocument
        {
            get { return _selectedDocument; }
            set
            {
                _selectedDocument = value;
                RaisePropertyChanged("SelectedDocument");
            }
        }

        /// <summary>Prints the selected issued document on the default layout of sales documents.</summary>
        public void PrintSelectedDocument()
        {
            if (_selectedDocument == null)
                return;
            ItemTransactionDocument document = new SalesDocumentPresenter(Db.CurrentDatabase, EDocumentType.Sales, null).GetEntity<Guid>(_selectedDocument.Guid);
            Layout layout = new LayoutPresenter().GetDefaultLayout(Utils.Extensions.GetLayoutPath(typeof(SalesDocument)));
            if (document != null && layout != null)
                PrintEngine.Print(document, layout, new PrintingSetting { PrintMode = PrintingMode.Print });
        }

        public void ShowCustomerView()
        {
            if (IsEntitySelected)
                new ViewHelper().ShowView(typeof(Entity), EntityId);
        }

        public void ShowEntityContractView()
        {
            if (_serviceOrder.EntityContractId != 0)
                new ViewHelper().ShowView(typeof(EntityContract), _serviceOrder.EntityContractId);
        }

        public void ShowEquipmentView()
        {
            if (_serviceOrder.Equipment != null && _serviceOrder.Equipment.Id != 0)
                new ViewHelper().ShowView(typeof(Equipment), _serviceOrder.Equipment.Id);
        }

        /// <summary>The equipment types, brands and models screens; the lists are read again afterwards.</summary>
        public void NewEquipmentType()
        {
            Views.ShowEntityView(new EquipmentTypeViewModel(), null);
            LoadLists();
            RaiseProperties();
        }

        public void NewEquipmentBrand()
        {
            Views.ShowEntityView(new EquipmentBrandViewModel(), null);
            LoadLists();
            RaiseProperties();
        }

        public void NewEquipmentModel()
        {
            Views.ShowEntityView(new EquipmentModelViewModel(), null);
            LoadLists();
            RaiseProperties();
        }

        #endregion
    }
}
