/*
 * Shows one customer's sales documents in a CRM view: the document list, the lines of the selected
 * document, its observation text, a rounded total, and print and preview commands. Setting
 * Customer starts a background load through CrmSalesPresenter. When the load completes, the code
 * replaces DocumentList, which selects the first document and raises notifications so bound views
 * re-read CurrentDocument, SalesAmount and Observation. It then raises DocumentDetailList, whose
 * getter fetches the lines of the current document. A version counter drops the results of any
 * load that a later customer change has replaced. Printing looks up the document's configured
 * type, reloads the full document, and either gets layout options from the main window or builds a
 * single preview layout here.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.Utils;
using RalnoRa.GC.Printing;
using RalnoRa.GC.Reports;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils.Printing;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// ViewModel de Vendas do CRM
    /// </summary>
	[ClassTranslation(37207)]
    public class CrmSalesViewModel : ViewModelBase, ICRMView
    {
        #region Private Members
        /// <summary>
        /// Built only on the first read of Menu, by CreateMenu.
        /// </summary>
        private MenuGroups _menu;
        private List<SalesDocument> _documentList;
        private ObservableCollection<SalesDocumentDetail> _documentDetailList;
        private ObservableCollection<Column> _tableDocumentColumns;
        private ObservableCollection<Column> _tableDetailColumns;
        private Entity _customer;
        private ItemTransactionDocument _salesDocument;
        private decimal _total = 0;
        private string _obs;
        private bool _isLoading;
        private bool _isLoadingDetails;
        /// <summary>
        /// Incremented each time a customer load starts. A finished load whose captured number no
        /// longer matches this value is ignored, so only the latest customer's documents reach
        /// DocumentList.
        /// </summary>
        private int _loadVersion;
        private CrmSalesPresenter _presenter = new CrmSalesPresenter();
        #endregion

        #region Constructors
        /// <summary>
        /// Construtor por defeito
        /// </summary>
        public CrmSalesViewModel(Entity customer)
        {
            // Only one instance of this view is allowed, unlike the summary and state views.
            AllowMultipleInstances = false;
            _customer = customer;
            _tableDocumentColumns = FillColumnDocumentList();
            _tableDetailColumns = FillColumnDocumentDetailList();
        }
        #endregion

        #region Table Columns

        /// <summary>
        /// Columns for the document grid. The first column is a link cell built from Type, the
        /// DocTypeField id, Series and Number. The last three columns read header discount and
        /// total fields of each document.
        /// </summary>
        private ObservableCollection<Column> FillColumnDocumentList()
        {
            ObservableCollection<Column> Columns = new ObservableCollection<Column>
            {
                new Column("DocumentIdentifier", Language.Translate(34664), true, new EntityLinkCellTemplateAttribute("Type", DocTypeField.Id, "Series", "Number"), 50),
                new Column("CreateDate", Language.Translate(34665), true, new DateCellTemplateAttribute(false), 50),
                new Column("SalesManId", Language.Translate(34666), true, new SalesmansCellTemplateAttribute(), 100),
                /*Colunas da parent*/
                new Column("HeaderDiscountPercentage.TotalPercentage", Language.Translate(34667), true, new PercentageCellTemplateAttribute(), 50),
                new Column("HeaderDiscountAmount", Language.Translate(34668), true, new AmountCellTemplateAttribute(), 150),
                new Column("TotalAmount", Language.Translate(34669), true, new AmountCellTemplateAttribute(), 150)
            };

            return Columns;
        }

        /// <summary>
        /// Columns for the lines grid. Names such as "Item.Description" and
        /// "Price.TaxIncludedPrice" are dotted property paths into each SalesDocumentDetail.
        /// </summary>
        private ObservableCollection<Column> FillColumnDocumentDetailList()
        {
            ObservableCollection<Column> Columns = new ObservableCollection<Column>
            {
                new Column("ItemKeyId", Language.Translate(34670), true, null, 75),
                new Column("Item.Description", Language.Translate(34671), true, null, 200),
                new Column("Price.TaxIncludedPrice", Language.Translate(34672), true, new AmountCellTemplateAttribute(), 150),
                new Column("Quantity", Language.Translate(34673), true,  new QuantityCellTemplateAttribute(), 50),
                new Column("DiscountPercent.TotalPercentage", Language.Translate(34674), true,  new PercentageCellTemplateAttribute(), 50),
                new Column("TotalAmount", Language.Translate(34675), true, new AmountCellTemplateAttribute(), 150)
            };

            return Columns;
        }
        #endregion

        #region Menu
        /// <summary>
        /// Both buttons call PrintDocument, which tells them apart by the action string, "print" or
        /// "preview".
        /// </summary>
        private void CreateMenu()
        {
            _menu = new MenuGroups();
            _menu.Caption = Language.Translate(31081);//Caption do Menu

            MenuGroup generalMenu = new MenuGroup("IssuedSalesGeneralOptions", Language.Translate(30400));

            MenuGroup printMenu = new MenuGroup("PrintOptions", Language.Translate(30407));
            printMenu.Items.Add(CreateMenuButton("print", Language.Translate(30408), "print", "16x16/print.png", "32x32/print.png", PrintDocument));
            printMenu.Items.Add(CreateMenuButton("preview", Language.Translate(30409), "preview", "16x16/print_preview.png", "32x32/print_preview.png", PrintDocument));
            generalMenu.Items.Add(printMenu);

            _menu.Items.Add(generalMenu);
        }
        #endregion

        #region Properties
        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                RaisePropertyChanged("IsLoading");
            }
        }

        public bool IsLoadingDetails
        {
            get { return _isLoadingDetails; }
            set
            {
                _isLoadingDetails = value;
                RaisePropertyChanged("IsLoadingDetails");
            }
        }

        /// <summary>
        /// The setter does nothing while IsLoading is true, so a selection made during a customer
        /// load cannot replace the document. Raising DocumentDetailList makes the view read that
        /// getter again, which fetches the lines of the newly selected document.
        /// </summary>
        public ItemTransactionDocument CurrentDocument
        {
            get { return _salesDocument; }
            set
            {
                if (!IsLoading)
                {
                    _salesDocument = value;
                    RaisePropertyChanged("CurrentDocument");
                    RaisePropertyChanged("DocumentDetailList");
                    RaisePropertyChanged("Observation");
                }
            }
        }

        /// <summary>
        /// Lista de Documentos do Cliente
        /// </summary>
        public List<SalesDocument> DocumentList
        {
            get { return _documentList; }
            set
            {
                _documentList = value;
                // The first document is selected through the field, not the CurrentDocument
                // setter, so its IsLoading guard is bypassed. This matters because the finished
                // load assigns this property while IsLoading is still true. An empty list leaves
                // no document selected.
                if (_documentList.Count > 0)
                {
                    _salesDocument = _documentList[0];
                }
                else
                {
                    _salesDocument = null;
                }
                RaisePropertyChanged("DocumentList");
                RaisePropertyChanged("CurrentDocument");
                RaisePropertyChanged("SalesAmount");
                RaisePropertyChanged("Observation");
            }
        }

        /// <summary>
        /// Lista de Linhas do Documento
        /// </summary>
        public ObservableCollection<SalesDocumentDetail> DocumentDetailList
        {
            // Each read calls the presenter again for the current document's Type, Series and
            // Number; nothing is cached. IsLoadingDetails is true only for the length of this
            // synchronous call. With no current document, the getter returns a new empty
            // collection.
            get
            {
                if (CurrentDocument != null)
                {
                    _documentDetailList = new ObservableCollection<SalesDocumentDetail>();
                    ObservableCollection<SalesDocumentDetail> tempDocumentDetailList = new ObservableCollection<SalesDocumentDetail>();

                    IsLoadingDetails = true;
                    tempDocumentDetailList = _presenter.GetSimpleDetailsForDoc(CurrentDocument.Type, CurrentDocument.Series, CurrentDocument.Number);
                    _documentDetailList = tempDocumentDetailList;
                    IsLoadingDetails = false;
                }
                else
                {
                    _documentDetailList = new ObservableCollection<SalesDocumentDetail>();
                }
                return _documentDetailList;
            }
            set
            {
                _documentDetailList = value;
            }
        }

        /// <summary>
        /// Observações do Documento
        /// </summary>
        public string Observation
        {
            // The text always comes from the current document, or is an empty string when there is
            // none. A value stored by the setter lasts only until the next read.
            get
            {
                if (_salesDocument != null)
                {
                    _obs = _salesDocument.Observation;
                }
                else
                {
                    _obs = "";
                }
                return _obs;
            }
            set
            {
                _obs = value;
                RaisePropertyChanged("Observation");
            }
        }
        #endregion

        #region Calculo do Total dos Documentos
        public decimal SalesAmount
        {
            get
            {
                if (DocumentList != null)
                {
                    // Sums TotalAmount over all documents and rounds to 2 decimals with midpoints
                    // away from zero. Example: 10.125 + 5.00 = 15.125 becomes 15.13; banker's
                    // rounding would give 15.12.
                    _total = Math.Round(DocumentList.Sum(x => x.TotalAmount), 2, MidpointRounding.AwayFromZero);
                }
                else
                {
                    _total = 0;
                }
                return _total;
            }
            // The getter recomputes the total from DocumentList, so a value stored here is
            // replaced on the next read.
            set
            {
                _total = value;
                this.RaisePropertyChanged("SalesAmount");
            }
        }
        #endregion

        #region Customers

        /// <summary>
        /// Encontra o cliente no presenter
        /// </summary>
        public Entity Customer
        {
            get { return _customer; }
            set
            {
                // Setting the same customer or null is ignored. For a new customer, the list is
                // first cleared to an empty list so the view does not show the previous customer's
                // documents during the load.
                if (_customer != value)
                {
                    if (value != null)
                    {
                        _customer = value;
                        RaisePropertyChanged("Customer");
                        DocumentList = new List<SalesDocument>();

                        List<SalesDocument> tempList = new List<SalesDocument>();
                        BackgroundWorker worker = new BackgroundWorker();

                        IsLoading = true;
                        // Captures this load's number for the completion check below.
                        int version = ++_loadVersion;
                        worker.DoWork += (a, b) =>
                        {
                            // Runs on a thread-pool thread and reads _customer when it runs. The
                            // result is written to the captured tempList. If the call throws,
                            // tempList keeps the empty list created above.
                            tempList = _presenter.GetSalesForCustomer(_customer);
                        };

                        // Order matters: DocumentList is assigned while IsLoading is still true,
                        // which selects the first document; then IsLoading is cleared; then the
                        // line list is announced so the lines of the selected document are
                        // fetched.
                        worker.RunWorkerCompleted += (a, b) =>
                        {
                            // A superseded load returns here and leaves IsLoading true for the
                            // newer load to clear.
                            if (version != _loadVersion)
                                return;
                            DocumentList = tempList;
                            IsLoading = false;
                            RaisePropertyChanged("DocumentDetailList");
                        };

                        worker.RunWorkerAsync();
                    }
                }
            }
        }
        #endregion

        #region ViewModelBase Overrides
        public ObservableCollection<Column> DocumentColumns
        {
            get
            {
                return _tableDocumentColumns;
            }
        }

        public ObservableCollection<Column> DetailColumns
        {
            get
            {
                return _tableDetailColumns;
            }
        }

        public override Type ModelType
        {
            get
            {
                return typeof(SalesDocument);
            }
        }

        public override string Title
        {
            get
            {
                return Language.Translate(34676);//caption da window
            }
        }

        /// <summary>
        /// The menu is created once, on first access.
        /// </summary>
        public override MenuGroups Menu
        {
            get
            {
                if (_menu == null)
                {
                    this.CreateMenu();
                }
                return _menu;
            }
        }

        /// <summary>
        /// Print and preview are disabled when no document is selected. Every other action, and a
        /// null parameter, is allowed.
        /// </summary>
        protected override bool CanExecute(CommandParameter param)
        {
            if (param != null)
            {
                if (param.Action == "print" || param.Action == "preview")
                {
                    if (CurrentDocument == null)
                        return false;
                }
            }
            return true;
        }

		/// <summary>
		/// There is no presenter for this view, and BaseModel exposes the customer.
		/// </summary>
		public override PresenterBase BasePresenter
		{
			get
			{
				return null;
			}
		}

		public override object BaseModel
		{
			get
			{
				return _customer;
			}
		}

        #endregion

		#region Menu Events

        /// <summary>
        /// Loads the selected document again in full before printing or previewing it, using the
        /// same Type, Series and Number that identify it in the list.
        /// </summary>
        private void PrintDocument(CommandParameter param)
        {
			#region Variables

			PrintLayoutOptsRequestEventArgs printLayoutOpts = null;
			LayoutPresenter layoutPresenter = new LayoutPresenter();

			#endregion
			ItemTransactionDocument doc = null;
			var provider = new SalesDocumentProvider();

			// Finds the configuration entry whose Id equals the document's Type. An unknown type
			// ends the command without any message.
			var docConfigType = GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(x => x.Id == CurrentDocument.Type);
			if (docConfigType == null)
				return;

			// The configured kind decides which class the provider loads, SalesDocument or
			// PurchaseDocument. Any other kind leaves doc null and returns at the next check.
			if (docConfigType.DocumentType == (int)EDocumentType.Sales)
				doc = provider.Get<SalesDocument>(CurrentDocument.Type, CurrentDocument.Series, CurrentDocument.Number);
			else if (docConfigType.DocumentType == (int)EDocumentType.Purchase)
				doc = provider.Get<PurchaseDocument>(CurrentDocument.Type, CurrentDocument.Series, CurrentDocument.Number);

			if (doc == null)
				return;

			var ent = doc.Entity;

			doc.SetDemoEntity();

            // For "print", the main window supplies the layout options. For "preview", a single
            // option is built here and marked Handled.
            if (param.Action == "print")
                printLayoutOpts = MainWindowViewModel.OnPrintLayoutOptsRequest(doc.GetType(), doc, this);
			else
			{
				printLayoutOpts = new PrintLayoutOptsRequestEventArgs(doc.GetType().GetLayoutPath());
				printLayoutOpts.Handled = true;
				printLayoutOpts.PrintLayoutOpts = new List<PrintLayoutOpt>();

				Guid layoutGuid;
				var opt = new PrintLayoutOpt(docConfigType.Instances);
				bool layoutAssigned = false;

				// A ReportLayout that parses as a GUID other than Guid.Empty selects that stored
				// layout. Text that does not parse, or an empty GUID, falls back to the default
				// layout for the document class.
				if (Guid.TryParse(docConfigType.ReportLayout, out  layoutGuid))
				{
					if (layoutGuid != Guid.Empty)
					{
						opt.Layout = layoutPresenter.GetLayout(layoutGuid);
						layoutAssigned = true;
					}
				}

				if (!layoutAssigned)
				{
					if (docConfigType.DocumentType == (int)EDocumentType.Sales)
						opt.Layout = layoutPresenter.GetLayout(typeof(SalesDocument));
					else if (docConfigType.DocumentType == (int)EDocumentType.Purchase)
						opt.Layout = layoutPresenter.GetLayout(typeof(PurchaseDocument));
				}

				printLayoutOpts.PrintLayoutOpts.Add(opt);
			}

            // When the options are not marked Handled, nothing is printed or previewed.
            if (printLayoutOpts.Handled)
            {
				try
				{
					bool printed = false;

					for (int i = 0; i < printLayoutOpts.PrintLayoutOpts.Count; i++)
					{
						var layout = printLayoutOpts.PrintLayoutOpts[i].Layout;
						var settings = printLayoutOpts.PrintLayoutOpts[i].ToSettings(false, true, false);

                        if (param.Action == "print")
						{

							// If the layout content is missing, it is loaded through FillContent,
							// which takes the layout by ref, and the result is stored back into
							// the option.
							if (printLayoutOpts.PrintLayoutOpts[i].Layout.Content == null)
							{
								var lay = printLayoutOpts.PrintLayoutOpts[i].Layout; 
								layoutPresenter.FillContent(ref lay);
								printLayoutOpts.PrintLayoutOpts[i].Layout = lay;
							}

							// Each option can send the document to the printer and also email it
							// or export it to PDF; more than one of these can happen for the same
							// option.
							if (printLayoutOpts.PrintLayoutOpts[i].PrintToPrinter)
							{
								settings.PrintMode = PrintingMode.Print;
								printed = PrintEngine.Print(doc, layout, settings);
							}
							if (printLayoutOpts.PrintLayoutOpts[i].SendToMail || printLayoutOpts.PrintLayoutOpts[i].PrintToPdf)
								doc.EmailOrExportDocument(printLayoutOpts.PrintLayoutOpts[i], this);
						}
						else
						{
							// Preview goes through the same PrintEngine.Print call with the mode
							// set to Preview.
							settings.PrintMode = PrintingMode.Preview;
							PrintEngine.Print(doc, layout, settings);
						}
					}
				}
				catch (Exception ex)
				{
					// An exception stops the remaining options and is shown with the translated
					// caption, for example "Caption: message".
					var printerMonitorCaption = Language.Translate(30393);
					MessageDispatcher.Show(printerMonitorCaption + ": " + ex.Message, printerMonitorCaption);
				}
            }
        }

		#endregion
        #region ICRMView Implementation
        /// <summary>
        /// Lets the CRM host set the entity through Customer, so setting it starts the background
        /// document load.
        /// </summary>
        Entity ICRMView.CurrentEntity
        {
            get
            {
                return Customer;
            }
            set
            {
                Customer = value;
            }
        }

        bool ICRMView.CreateReportsMenu
        {
            get
            {
                return true;
            }
        }

        bool ICRMView.IsDefaultView
        {
            get
            {
                return true;
            }
        }

        bool ICRMView.Hide { get { return false; } }

        #endregion
    }
}
