using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RalnoRa.Business;
using RalnoRa.Business.Retail;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>Where the previewed document goes: its kind, type, series and warehouse.</summary>
    public class DocumentImportPreviewViewModelSetDocumentExtraParameters
    {
        public EDocumentType DocType { get; set; }

        public int CurrentDocumentType { get; set; }

        public int CurrentDocumentSerie { get; set; }

        public int WarehouseId { get; set; }
    }

    /// <summary>
    /// The preview of a supplier invoice read from PDF or images (the IA import): the document is
    /// built on a document screen of its own from the lines read, beside the source files, so the
    /// user can fix the issuer and lines and choose the importer options before it goes into the
    /// document being edited.
    /// </summary>
    public class DocumentImportPreviewViewModel : BindableBase
    {
        private ItemRequestEventArgs _request;
        private FunctionResponse _lastResponse;
        private int _selectedDocumentIndex;

        /// <summary>The source file shown changed: the view shows it.</summary>
        public event EventHandler SelectedDocumentChanged;

        public DocumentImportPreviewViewModel(SalesDocumentViewModel salesDocViewModel)
        {
            SalesDocViewModel = salesDocViewModel;
            IADocumentImporter settings = GlobalVars.GlobalImporterSettings;
            if (settings != null)
            {
                AttachDigitalArchiveFiles = settings.AttachImportedFilesToDigititalArchive;
                UseIncomingDescription = settings.UseIncomingDescription;
                ChangePriceWhenChangingProduct = settings.ChangePriceWhenChangingProduct;
                ChangeTaxRateWhenChangingProduct = settings.ChangeTaxRateWhenChangingProduct;
                SearchDocumentForTheSupplierSKU = settings.SearchDocumentForTheSupplierSKU;
            }
        }

        /// <summary>The document screen the preview builds the document on.</summary>
        public SalesDocumentViewModel SalesDocViewModel { get; private set; }

        /// <summary>The invoice as read from the files.</summary>
        public SwiftImportDocument Model { get; private set; }

        public DocumentEntityType EntityType { get; private set; }

        public bool AttachDigitalArchiveFiles { get; set; }

        public bool UseIncomingDescription { get; set; }

        public bool ChangePriceWhenChangingProduct { get; set; }

        public bool ChangeTaxRateWhenChangingProduct { get; set; }

        public bool SearchDocumentForTheSupplierSKU { get; set; }

        /// <summary>The item models offered for the lines whose items are created.</summary>
        public List<EntityModel> ItemModels
        {
            get { return new EntityModelProvider().GetAllFromType(typeof(ItemBE)); }
        }

        public EntityModel CurrentDetailModel { get; set; }

        public string SelectedDocumentFileName
        {
            get { return HasFiles ? _request.FilePaths[_selectedDocumentIndex] : null; }
        }

        public byte[] SelectedDocumentContent
        {
            get { return HasFiles && File.Exists(SelectedDocumentFileName) ? File.ReadAllBytes(SelectedDocumentFileName) : null; }
        }

        private bool HasFiles
        {
            get { return _request != null && _request.FilePaths != null && _request.FilePaths.Length > 0; }
        }

        /// <summary>Builds the document of the invoice read: type, series, warehouse, issuer and lines.</summary>
        public void SetDocument(ItemRequestEventArgs request, DocumentImportPreviewViewModelSetDocumentExtraParameters parameters)
        {
            _request = request;
            _selectedDocumentIndex = 0;
            Model = request.InvoiceFile;
            EntityType = parameters.DocType == EDocumentType.Purchase ? DocumentEntityType.Supplier : DocumentEntityType.Customer;
            SalesDocViewModel.Type = parameters.CurrentDocumentType;
            SalesDocViewModel.Series = parameters.CurrentDocumentSerie;
            SalesDocViewModel.DefaultWarehouseId = parameters.WarehouseId;
            if (Model.DocumentIssuer != null && Model.DocumentIssuer.Id > 0)
            {
                SalesDocViewModel.PresenterRetail.SalesManager.SetEntity(Model.DocumentIssuer, true);
            }
            ReloadDocumentDetails();
            RaiseProperties();
        }

        /// <summary>The issuer chosen or created by the user.</summary>
        public void SetEntity(Entity entity)
        {
            if (entity == null)
            {
                return;
            }
            Model.DocumentIssuer = entity;
            SalesDocViewModel.PresenterRetail.SalesManager.SetEntity(entity, true);
            ReloadDocumentDetails();
            RaiseProperties();
        }

        /// <summary>Rebuilds the lines of the document from the lines read (after the issuer or options changed).</summary>
        public void ReloadDocumentDetails()
        {
            if (Model == null)
            {
                return;
            }
            var manager = SalesDocViewModel.PresenterRetail.SalesManager;
            manager.CurrentDocument.Details.Clear();
            _lastResponse = manager.ImportDetails(Model.Details.Select(x => x.Clone()).ToList(), false, _request.ImportDetailsExtraParameters);
            SalesDocViewModel.RaisePropertyChanged("Details");
        }

        /// <summary>Shows what the last building of the lines reported, when it failed.</summary>
        public void DisplayFunctionResponse()
        {
            if (_lastResponse != null && !_lastResponse.Success)
            {
                _lastResponse.ShowErrorMessage(true);
            }
        }

        public void NextPreview()
        {
            SelectPreview(_selectedDocumentIndex + 1);
        }

        public void PreviousPreview()
        {
            SelectPreview(_selectedDocumentIndex - 1);
        }

        private void SelectPreview(int index)
        {
            if (!HasFiles || index < 0 || index >= _request.FilePaths.Length)
            {
                return;
            }
            _selectedDocumentIndex = index;
            RaisePropertyChanged(nameof(SelectedDocumentFileName));
            SelectedDocumentChanged?.Invoke(this, EventArgs.Empty);
        }

        public void RaiseProperties()
        {
            foreach (string name in new[] { nameof(Model), nameof(EntityType), nameof(AttachDigitalArchiveFiles), nameof(UseIncomingDescription),
                nameof(ChangePriceWhenChangingProduct), nameof(ChangeTaxRateWhenChangingProduct), nameof(SearchDocumentForTheSupplierSKU), nameof(SelectedDocumentFileName) })
            {
                RaisePropertyChanged(name);
            }
        }
    }
}
