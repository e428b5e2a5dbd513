using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.Utils;
using RalnoRa.GC.Printing;
using RalnoRa.Utils.Printing;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// Bulk printing of documents (sales, purchases or stock, as the ribbon button says): the
    /// documents of one type and series between two numbers are read and printed one after the
    /// other with the default layout of their type, reporting progress as they go.
    /// </summary>
    public class BulkPrintViewModel : ViewModelBase
    {
        private readonly EDocumentType _documentKind;
        private XConfigDocumentsTypesBE _documentType;

        /// <summary>The number of documents printed so far, after each one.</summary>
        public event EventHandler<ProgressChangedArgs> ProgressChanged;

        public BulkPrintViewModel(EDocumentType documentKind)
        {
            _documentKind = documentKind;
            ViewId = GetType().Name + documentKind;
            BackgroundPrint = true;
            DocumentTypes = (GlobalVars.GlobalListXConfigDocumentsTypes ?? new List<XConfigDocumentsTypesBE>())
                .Where(x => x.DocumentType == (int)documentKind).ToList();
            DocumentType = DocumentTypes.FirstOrDefault();
        }

        /// <summary>The document types of the kind printed.</summary>
        public List<XConfigDocumentsTypesBE> DocumentTypes { get; private set; }

        public XConfigDocumentsTypesBE DocumentType
        {
            get { return _documentType; }
            set
            {
                _documentType = value;
                Series = (GlobalVars.GlobalListXConfigDocumentsSeries ?? new List<XConfigDocumentsSeriesBE>()).ToList();
                SeriesId = Series.Select(x => x.Id).FirstOrDefault();
                RaisePropertyChanged(nameof(DocumentType));
                RaisePropertyChanged(nameof(Series));
            }
        }

        public List<XConfigDocumentsSeriesBE> Series { get; private set; }

        public int SeriesId { get; set; }

        public int FromNumber { get; set; } = 1;

        public int ToNumber { get; set; } = 1;

        /// <summary>True: the window closes once the documents are printed.</summary>
        public bool? BackgroundPrint { get; set; }

        public override string Title
        {
            get { return Language.Translate(31166); }
        }

        public override Type ModelType
        {
            get
            {
                switch (_documentKind)
                {
                    case EDocumentType.Purchase:
                        return typeof(PurchaseDocument);
                    case EDocumentType.Stock:
                        return typeof(StockDocument);
                    default:
                        return typeof(SalesDocument);
                }
            }
        }

        public override MenuGroups Menu
        {
            get { return null; }
        }

        public override PresenterBase BasePresenter
        {
            get { return null; }
        }

        public override object BaseModel
        {
            get { return _documentType; }
        }

        protected override bool CanExecute(CommandParameter param)
        {
            return true;
        }

        /// <summary>
        /// Prints the documents of the chosen type and series numbered FromNumber to ToNumber with the
        /// type's default layout (the numbers with no document are skipped); false when nothing was
        /// chosen, there is no layout or nothing was printed.
        /// </summary>
        public bool PrintDocuments()
        {
            if (_documentType == null || FromNumber <= 0 || ToNumber < FromNumber)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Title, Language.Translate(37424));
                return false;
            }
            var layoutPresenter = new LayoutPresenter();
            Layout layout = layoutPresenter.GetAll(ModelType.GetLayoutPath()).GetDefaultLayout(_documentType);
            if (layout == null)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Title, Language.Translate(33115));
                return false;
            }
            if (layout.Content == null)
            {
                layoutPresenter.FillContent(ref layout);
            }
            layout.EntityType = layout.EntityType ?? ModelType;
            var provider = new SalesDocumentProvider();
            int printed = 0;
            try
            {
                for (int number = FromNumber; number <= ToNumber; number++)
                {
                    if (provider.GetDocumentGuid(_documentType.Id, SeriesId, number) == Guid.Empty)
                    {
                        continue;
                    }
                    ItemTransactionDocument doc = _documentKind == EDocumentType.Purchase ? provider.Get<PurchaseDocument>(_documentType.Id, SeriesId, number)
                        : _documentKind == EDocumentType.Stock ? provider.Get<StockDocument>(_documentType.Id, SeriesId, number)
                        : (ItemTransactionDocument)provider.Get<SalesDocument>(_documentType.Id, SeriesId, number);
                    if (doc != null && PrintEngine.Print(doc, layout, new PrintingSetting { PrintMode = PrintingMode.Print }))
                    {
                        printed++;
                        ProgressChanged?.Invoke(this, new ProgressChangedArgs(printed));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Title, ex.Message);
                return false;
            }
            return printed > 0;
        }
    }
}
