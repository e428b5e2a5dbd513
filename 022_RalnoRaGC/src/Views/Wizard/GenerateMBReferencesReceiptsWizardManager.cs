/*
 * Turns paid MB references into payment documents through a five-step wizard, then saves them and
 * offers printing or mailing. A reference produces either a receipt against its pending documents
 * or an invoice-receipt copied from its single original sales document. The constructor adds the
 * bar items and the wizard objects in the same order, so BarItems[i] and ObjectsList[i] pair by
 * index. Leaving the chooser slide queues two background workers: one runs Generate and one runs
 * Save for each chosen reference. Generate fills _documentsToSave, Save commits those documents
 * and appends them to _documentsToPrint, and both write to a shared TasksProcessLog whose summary
 * is written at the end.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using RalnoRa.GC.Core.Utils;
using RalnoRa.GC.Reports.Reports;
using RalnoRa.GC.Views;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using System.Data;
using DevExpress.Xpf.Editors.Settings;
using RalnoRa.Framework;
using RalnoRa.License;
using RalnoRa.Entities;
using RalnoRa.Plugins.Manager;
using RalnoRa.Business;
using RalnoRa.Data;

namespace RalnoRa.GC.Views.Wizard
{
    using Utils = RalnoRa.Utils;
    /// <summary>
    /// Wizard manager whose slide changes are handled by the overrides below. The processing work
    /// itself runs as actions of background workers that call Generate and then Save for each
    /// reference.
    /// </summary>
    public class GenerateMBReferencesReceiptsWizardManager : WizardManager
    {
        /// <summary>
        /// Nested Class SendMailHelper
        /// </summary>
        public class SendMailHelper
        {
            /// <summary>
            /// Holds a mailing engine, a layout option, copy recipients, a file path, a subject and
            /// a body together in one object.
            /// </summary>
            public Utils.HtmlMailingEngine HtmlEngine { get; set; }
            public Utils.Printing.PrintLayoutOpt Settings { get; set; }
            public string[] ccRecipients { get; set; }
            public string FilePath { get; set; }
            public string Subject { get; set; }
            public string Body { get; set; }
        }

        /// <summary>
        /// References handed to the constructor. They are scanned once to decide which settings
        /// sections to show, and they become the chooser slide's values.
        /// </summary>
        private List<MBReferenceData> _origin;
        /// <summary>
        /// Settings slide object. Its chosen series, document types and payment type are read later
        /// by the generate and save methods, after the user has left that slide.
        /// </summary>
        private ReceiptSettingsWizardObject _settings;
        /// <summary>
        /// Chooser object. A non-empty Values list is required before processing can start, and its
        /// count is reported as "Processados" in the log summary.
        /// </summary>
        private ObjectsChooserWizardObject<MBReferenceData> _documents;
        /// <summary>
        /// Shared process log. The summary counts its lines by the Operation and Status strings, so
        /// the literals "Geração", "Gravação", "Sucesso" and "Falhou" used when adding lines must
        /// match the ones used in WriteLogResume.
        /// </summary>
        private TasksProcessLog _log;

        /// <summary>
        /// References whose document was generated successfully. Save checks membership here and
        /// clears the link on any reference that is missing.
        /// </summary>
        private HashSet<MBReferenceData> _documentsToSave;
        /// <summary>
        /// Documents whose transaction was committed. It decides whether the step after the log is
        /// enabled and which print layouts are offered.
        /// </summary>
        private List<RalnoRa.Entities.Document> _documentsToPrint;

        /// <summary>
        /// These providers and managers are created anew each time processing starts. The sales
        /// manager is built on the receipt manager's DbContext, so every save shares one context
        /// and one transaction mechanism.
        /// </summary>
        private Data.ReceiptDocumentProvider _receiptProvider;
        private ReceiptDocumentManager _receiptManager;
        private Data.SalesDocumentProvider _salesProvider;
        private SalesDocumentManager _salesManager;
        private Data.DbUniversal _context;

        /// <summary>
        /// Created lazily by GenerateReceipt. SaveReceipt only runs for references whose document
        /// is a ReceiptDocument, and only GenerateReceipt produces those, so the manager exists by
        /// the time SaveReceipt uses it.
        /// </summary>
        private EntityExtensionManager<RalnoRa.Entities.ReceiptDocument> _extensionManager;

        private Core.Presenter.LayoutPresenter _layoutPresenter;

        private SendMailHelper _smh;
        /// <summary>
        /// Created on the first load of the print slide and reused on every later load.
        /// </summary>
        private Button _printButton;
        private Button _sendCustomMailButton;
        private GroupBox _htmlLayoutsPanel;
        private ComboBoxEdit _htmlLayoutsCombo;
        private Utils.Printing.Layout _selectedHtmlLayout;
        private Utils.Printing.Layout _modifiedHtmlLayout;

        public GenerateMBReferencesReceiptsWizardManager(List<MBReferenceData> values)
        {
            // The log name is "generateReceipts-" followed by the current local date and time,
            // with slashes, colons and spaces replaced by dashes. This keeps characters that are
            // invalid in file names out of the log name.
            _log = new TasksProcessLog(new StringBuilder("generateReceipts-").Append(DateTime.Now.ToString().Replace("/", "-").Replace(":", "-").Replace(" ", "-")).ToString());

            _layoutPresenter = new Core.Presenter.LayoutPresenter();

            _origin = values;

            // Each flag is true when at least one reference asks for that generation type. A false
            // flag hides the matching settings section and leaves its document type list null.
            bool includeReceipts = _origin.FirstOrDefault(x => x.DocumentGenerationType == MBReferenceData.MbDocumentGenerationType.RE_Receipt) != null;
            bool includeTicketRs = _origin.FirstOrDefault(x => x.DocumentGenerationType == MBReferenceData.MbDocumentGenerationType.FacRE_Ticket) != null;

            // The KeyIds given here are the strings matched in the slide navigation overrides. The
            // order of these items must match the order of the ObjectsList.Add calls below,
            // because the two are paired by index i.
            BarItems.Add(new WizardBarItem("receipt_settings", "Definições do recibo", "Configuração das várias definições do recibo a ser gerado."));
            BarItems.Add(new WizardBarItem("receipt_chooser", "Seleção de documentos", "Seleção de documentos para a geração dos documentos de pagamento correspondentes."));
            BarItems.Add(new WizardBarItem("process_viewer", "Processar", "Processo de geração e gravação dos documentos de pagamento."));
            BarItems.Add(new WizardBarItem("log_viewer", "Relatório", "Relatório do processo de geração e gravação de recibos."));
            BarItems.Add(new WizardBarItem("print_options", "Impressão", "Impressão ou envio por mail dos documentos gravados com sucesso."));

            int i = 0;

            // Only active series are offered. Payment types are limited to the MB mechanism and to
            // types not sent to the checking account. Receipt types need InvoiceType "RE" and
            // CheckingAccountFlow 2. FR types need DocumentType 0, InvoiceType "FR" and no
            // advancement flag.
            _settings = new ReceiptSettingsWizardObject(BarItems[i++])
            {
                DocumentSeries = Utils.GlobalVars.GlobalListXConfigDocumentsSeries.Where(x => !x.Inactive).Select(x => x.Clone()).ToList(),
                PaymentTypes = Utils.GlobalVars.GlobalListPaymentType.Where(x => !x.SendToCheckingAccount && x.PaymentMechanism == Utils.PaymentMechanism.MB.ToString()).Select(x => x.Clone()).ToList(),
                ShowReceiptSettings = includeReceipts,
                ReceiptDocuments = includeReceipts ? Utils.GlobalVars.GlobalListXConfigDocumentsTypes.Where(x => x.InvoiceType == "RE" && x.CheckingAccountFlow == 2).Select(x => x.Clone()).ToList() : null,
                ShowFrSettings = includeTicketRs,
                FrDocuments = includeTicketRs ? Utils.GlobalVars.GlobalListXConfigDocumentsTypes.Where(x => x.DocumentType == 0 && x.InvoiceType == "FR" && !x.IsAdvancement).Select(x => x.Clone()).ToList() : null,
            };
            // Added at index 0, which pairs it with the "receipt_settings" bar item.
            ObjectsList.Add(_settings);


            // The chooser lists the references, and a master-detail grid shows each reference's
            // Object.Documents with the document identifier and the due value.
            _documents = new ObjectsChooserWizardObject<MBReferenceData>(BarItems[i++])
            {
                Caption = "Seleção refinada de referências pagas",
                Values = _origin,
                ColumnsToShow = new Dictionary<string, int>
                {
                    { "",0 },
                    {"ReferenceType", 60 },
                    {"EntityKeyId", 50 },
                    {"EntityName" ,200},
                    {"Amount",80 }
                },
                MasterDetailDescriptor = new ObservableCollection<DetailDescriptor>
                {
                    new GridDetailDescriptor("Object.Documents",new ObservableCollection<RalnoRa.Framework.Column>
                    {
                        new RalnoRa.Framework.Column("DocumentIdentifier",Utils.Localization.Language.Translate(35268)) {Width=150 },
                        new RalnoRa.Framework.Column("DueValue",Utils.Localization.Language.Translate(10203),true,new Utils.AmountCellTemplateAttribute()) { Width= 150}
                    })
                    {
                        UseGeneratorStyleWithWidth = true
                    }
                }
            };
            // Added at index 1, which pairs it with "receipt_chooser". The navigation override
            // casts the slide result to List<MBReferenceData>.
            ObjectsList.Add(_documents);

            // Process and log objects, at indexes 2 and 3. The log object receives the same _log
            // that the generate and save actions write to.
            ObjectsList.Add(new TasksProcessWizardObject(BarItems[i++]));
            ObjectsList.Add(new TasksProcessLogWizardObject(BarItems[i++], _log, "Imprimir"));
            // Print options object, at index 4, with layouts resolved from the ReceiptDocument
            // layout path.
            ObjectsList.Add(new PrintingOptionsWizardObject(BarItems[i++])
            {
                Args = new Utils.PrintLayoutOptsRequestEventArgs(RalnoRa.GC.Core.Utils.Extensions.GetLayoutPath(typeof(ReceiptDocument)))
                {
                    // The list starts empty on purpose. Layouts are added when leaving the log
                    // slide only while it is still empty, so moving to the print slide again does
                    // not add them twice.
                    PrintLayoutOpts = new List<Utils.Printing.PrintLayoutOpt>(),
                    Controls = new Utils.PrintLayoutControls
                    {
                        ShowJobHeader = true,
                        EnableAddButton = false,
                        EnableCloseItemButton = false,
                        HideAddButton = true,
                        HideCloseItemButton = true,
                    }
                },
            });

            // Called last, so every bar item and wizard object is already in place when the dialog
            // is shown.
            ShowDialog("Geração automática de Recibos correspondentes a pagamentos", 740, 400, true, true, true);
        }

        #region Overrides

        /// <summary>
        /// Only the chooser and print slides respond to a back request. The settings, process and
        /// log slides ignore it, so the user cannot step back from the processing or log steps.
        /// </summary>
        public override void BarItemRequestPreviousSlide(int index)
        {
            // From the chooser, the base class moves back. From the print options slide,
            // PreviousSlide is called with explicit flags instead.
            switch (Slide.KeyId)
            {
                case "receipt_chooser":
                    base.BarItemRequestPreviousSlide(index);
                    break;
                case "print_options":
                    PreviousSlide(index, false, true);
                    break;
            }
        }

        /// <summary>
        /// The first switch prepares the step being left, based on the current slide. The second
        /// switch lets the base class perform the move only when the target object is the chooser
        /// or the print options. The chooser and process cases move on their own and return before
        /// reaching the second switch.
        /// </summary>
        public override void BarItemRequestNextSlide(int index)
        {
            switch (Slide.KeyId)
            {
                case "receipt_settings":
                    // Nothing to prepare here. The target object at this index is the chooser, so
                    // the second switch passes the move to the base class.
                    break;
                case "receipt_chooser":

                    // Processing starts only when the target is the process object, the current
                    // slide is the chooser and there is at least one reference. A result that is
                    // not a List<MBReferenceData> leaves the wizard where it is.
                    if (ObjectsList != null && ObjectsList.Count >= index && ObjectsList[index] is TasksProcessWizardObject && Slide is ObjectsChooserWizardSlide && _documents.Values.Count > 0)
                    {
                        object result = ((ObjectsChooserWizardSlide)Slide).Result;
                        if (result != null && result is List<MBReferenceData>)
                        {
                            // Both collections are recreated, so each processing run starts with
                            // nothing marked to save or print.
                            _documentsToSave = new HashSet<MBReferenceData>();
                            _documentsToPrint = new List<Entities.Document>();

                            _receiptProvider = new ReceiptDocumentProvider();
                            // SilentMode is set on the receipt manager before its DbContext is
                            // taken as the shared context below.
                            _receiptManager = new ReceiptDocumentManager("RE") { SilentMode = true };
                            _context = _receiptManager.DbContext;
                            _salesProvider = new SalesDocumentProvider();
                            _salesManager = new SalesDocumentManager(_context, EDocumentType.SalesDocument);

                            List<MBReferenceData> list = (List<MBReferenceData>)result;

                            TasksProcessWizardObject obj = (TasksProcessWizardObject)ObjectsList[index];
                            BackgroundActionsWorker generateWorker = new BackgroundActionsWorker();
                            BackgroundActionsWorker saveWorker = new BackgroundActionsWorker();

                            // Each chosen reference gets one generate action and one save action,
                            // labelled by position; the third of ten references is labelled
                            // "Documento 3/10". ProcessFinished is attached to the save worker
                            // only on the last iteration, so an empty list queues no actions and
                            // attaches no finish handler.
                            for (int i = 0; i < list.Count; i++)
                            {
                                generateWorker.AddAction(Generate, list[i], new StringBuilder("Documento ").Append(i + 1).Append("/").Append(list.Count).ToString());
                                saveWorker.AddAction(Save, list[i], new StringBuilder("Documento ").Append(i + 1).Append("/").Append(list.Count).ToString());
                                generateWorker.WorkCanceled += ProcessCanceled;
                                saveWorker.WorkCanceled += ProcessCanceled;
                                if (i == list.Count - 1)
                                {
                                    saveWorker.WorkCompleted += ProcessFinished;
                                }
                            }
                            // The generate worker is listed before the save worker. Save only acts
                            // on references that Generate has already placed in _documentsToSave.
                            obj.Workers.Add(new KeyValuePair<string, BackgroundActionsWorker>("A gerar Documentos", generateWorker));
                            obj.Workers.Add(new KeyValuePair<string, BackgroundActionsWorker>("A gravar Documentos", saveWorker));
                            // Moves straight to the process slide and returns, so the second
                            // switch is never reached for this case.
                            NextSlide(index);
                        }
                    }
                    return;
                case "process_viewer":
                    if (ObjectsList != null && ObjectsList.Count >= index && ObjectsList[index] is TasksProcessLogWizardObject)
                    {
                        // The second argument is true only when at least one document was
                        // committed during processing.
                        NextSlide(index, _documentsToPrint.Count > 0, true);
                    }
                    return;
                case "log_viewer":
                    if (ObjectsList != null && ObjectsList.Count >= index && ObjectsList[index] is PrintingOptionsWizardObject)
                    {
                        PrintingOptionsWizardObject p = (PrintingOptionsWizardObject)ObjectsList[index];
                        // Layout options are built only on the first pass and only when something
                        // was saved. The JobHeader tags "REC" and "FR" are the keys PrintDocuments
                        // uses to find each option again.
                        if (p.Args.PrintLayoutOpts.Count == 0 && _documentsToPrint.Count > 0)
                        {
                            if (_documentsToPrint.FirstOrDefault(x => x is ReceiptDocument) != null)
                            {
                                // A receipt option is added only if a saved receipt exists.
                                p.Args.PrintLayoutOpts.Add(new Utils.Printing.PrintLayoutOpt(1)
                                {
                                    JobHeader = "REC"
                                });
                            }
                            if (_documentsToPrint.FirstOrDefault(x => x is SalesDocument) != null)
                            {
                                // The FR option takes the default layout found under the
                                // SalesDocument layout path, not the receipt path used by the
                                // print object.
                                Utils.Printing.PrintLayoutOpt opt = new Utils.PrintLayoutOptsRequestEventArgs(RalnoRa.GC.Core.Utils.Extensions.GetLayoutPath(typeof(SalesDocument))).GetDefaultPrintLayoutOpt();
                                opt.JobHeader = "FR";
                                p.Args.PrintLayoutOpts.Add(opt);
                            }
                        }
                    }
                    // Falls through to the second switch, where the target object is the print
                    // options, so the base class performs the move.
                    break;
                default:
                    return;
            }

            // Matches the target object's KeyId, not the current slide's.
            switch (ObjectsList[index].KeyId)
            {
                case "receipt_chooser":
                case "print_options":
                    base.BarItemRequestNextSlide(index);
                    break;
            }
        }

        /// <summary>
        /// On each load of the print slide, the print button is added to ExtraPanel. The button and
        /// its Click handler are created only once.
        /// </summary>
        public override void SlideLoaded()
        {
            if (Slide.KeyId == "print_options")
            {
                if (Slide != null && Slide is PrintingOptionsWizardSlide)
                {
                    if (_printButton == null)
                    {
                        _printButton = new Button
                        {
                            Content = "Imprimir",
                            Width = 110,
                        };
                        _printButton.Click += PrintDocuments;
                    }
                    ExtraPanel.Children.Add(_printButton);
                }
            }
        }

        /// <summary>
        /// The switch has only a default branch, so closing is allowed on every slide, whether or
        /// not the cancel button was used.
        /// </summary>
        public override bool OnClose(bool cancelButton = false)
        {
            switch (Slide.KeyId)
            {
                default:
                    return true;
            }
        }

        #endregion

        /// <summary>
        /// Checks that the reference's entity exists in the global entity dictionary, then
        /// dispatches on the generation type. Any other type is logged as a failure. An exception
        /// from one reference is logged here instead of escaping the worker action.
        /// </summary>
        private void Generate(MBReferenceData data)
        {
            try
            {
                if (Utils.GlobalVars.GlobalDictionaryEntities.ContainsKey(data.EntityKeyId))
                {
                    if (data.DocumentGenerationType == MBReferenceData.MbDocumentGenerationType.RE_Receipt)
                    {
                        GenerateReceipt(data);
                    }
                    else if (data.DocumentGenerationType == MBReferenceData.MbDocumentGenerationType.FacRE_Ticket)
                    {
                        GenerateFacReceipt(data);
                    }
                    else
                    {
                        Entity account = Utils.GlobalVars.GlobalDictionaryEntities[data.EntityKeyId];
                        // The identifier column starts from data.Receipt, which may be null for a
                        // reference that has not been generated yet.
                        _log.Add(new TasksProcessLogLine("Documento", "Geração", "Falhou", new StringBuilder(data.Receipt?.DocumentIdentifier).Append(" ").Append(account.KeyId).Append(" - ").Append(account.Name).ToString(), "Não foram encontradas linhas para o recibo"));
                    }
                }
                else
                {
                    _log.Add(new TasksProcessLogLine("Recibos", "Geração", "Falhou", data.EntityKeyId, "Não foi encontrada a entidade"));
                }
            }
            catch (Exception ex)
            {
                // Builds the log key from the MB reference number, entity and amount, joined by
                // dashes. For example, reference 123456789, entity 12345 and amount 10 give
                // "123456789-12345-10".
                string entity = data.MBReference.Reference.ToString() + "-" + data.MBReference.Entity.ToString() + "-" + data.MBReference.Amount.ToString();
                _log.Add(new TasksProcessLogLine("Recibos", "Geração", "Falhou", entity, ex.Message));
            }
        }

        /// <summary>
        /// Builds a receipt header from the chosen series, type and payment type. Details are
        /// filled only when every linked document is still pending.
        /// </summary>
        private void GenerateReceipt(MBReferenceData data)
        {
            if (_extensionManager == null)
            {
                _extensionManager = new EntityExtensionManager<Entities.ReceiptDocument>();
            }
            // The same timestamp is used for both CreateDate and OsDate.
            DateTime date = DateTime.Now;
            Entity account = Utils.GlobalVars.GlobalDictionaryEntities[data.EntityKeyId];
            ReceiptDocument result = new ReceiptDocument()
            {
                Guid = Guid.NewGuid(),
                CreateDate = date,
                OsDate = date,
                SeriesEntity = _settings.ReceiptDocumentSerie,
                Series = _settings.ReceiptDocumentSerie.Id,
                TypeEntity = _settings.ReceiptDocument,
                Type = _settings.ReceiptDocument.Id,
                PaymentType = _settings.ReceiptPaymentType,
                Entity = account,
            };

            // Pending documents are requested by the GUIDs of all documents on the reference.
            List<ReceiptBodyBE> pendingDocs = _receiptProvider.GetPendingDocuments(data.Documents.Select(x => x.Guid).ToArray());
            // The count must match exactly. For example, if 2 of 3 linked documents are still
            // pending, no details are built and the failure line below is logged.
            if (pendingDocs != null && pendingDocs.Count == data.Documents.Count)
            {
                result.Details = _receiptProvider.GetReceiptDetailsForCustomer(account, result, pendingDocs);
                if (result.Details != null && result.Details.Count > 0)
                {
                    // Every returned detail is marked for payment.
                    result.Details.ForEach(x => x.MarkedForPayment = true);

                    // The link to the new receipt is set now. Save resets ReceiptGuid to
                    // Guid.Empty and clears Receipt if saving does not succeed.
                    data.MBReference.ReceiptGuid = result.Guid;
                    data.Receipt = result;
                    _documentsToSave.Add(data);
                    _log.Add(new TasksProcessLogLine("Recibos", "Geração", "Sucesso", new StringBuilder(data.Receipt.DocumentIdentifier).Append(" ").Append(account.KeyId).Append(" - ").Append(account.Name).ToString(), null));
                    return;
                }
            }
            _log.Add(new TasksProcessLogLine("Recibos", "Geração", "Falhou", new StringBuilder(result.DocumentIdentifier).Append(" ").Append(account.KeyId).Append(" - ").Append(account.Name).ToString(), "Não foram encontradas linhas para o recibo"));
        }

        /// <summary>
        /// Builds an invoice-receipt from the FR series and type chosen in settings. It copies the
        /// header data and every line from the reference's single original document and links each
        /// copied line back to its source line. References with zero or several documents are
        /// rejected.
        /// </summary>
        private void GenerateFacReceipt(MBReferenceData data)
        {
            Entity account = Utils.GlobalVars.GlobalDictionaryEntities[data.EntityKeyId];
            if (data.Documents != null && data.Documents.Count == 1)
            {
                DateTime date = DateTime.Now;
                SalesDocument result = new SalesDocument()
                {
                    IsNew = true,
                    Guid = Guid.NewGuid(),
                    CreateDate = date,
                    OsDate = date,
                    LoadPlaceDate = date,
                    SeriesEntity = _settings.FrDocumentSerie,
                    Series = _settings.FrDocumentSerie.Id,
                    TypeEntity = _settings.FrDocument,
                    Type = _settings.FrDocument.Id,
                    PaymentType = _settings.ReceiptPaymentType,
                    PaymentMode = GetPaymentMode(account),
                    Account = (Account)account,
                    SalesManId = account.SalesMan,
                    ATDocCodeId = string.Empty,
                    NumbersCopies = 0,
                    HasTaxIncludedPrices = _settings.FrDocument.IsTaxIncluded,

                    Details = new ObservableCollection<SalesDocumentDetail>(),
                    PaymentDetails = new List<InvoicePaymentDetailsBE>(),
                    DocumentReferences = new List<DocumentReferenceBE>(),
                };

                // A null original, or one with no detail lines, leads to the "no lines" failure
                // below.
                SalesDocument original = _salesProvider.GetUnconvertedDocument<SalesDocument>(data.Documents[0].Guid);
                if (original != null && original.Details != null && original.Details.Count > 0)
                {
                    // The account's salesman set in the initializer is replaced by the original
                    // document's salesman, and the matching employee is looked up in the global
                    // list.
                    result.SalesMan = Utils.GlobalVars.GlobalListEmployee.FirstOrDefault(x => x.Id == original.SalesMan.Id);
                    result.SalesManId = original.SalesMan.Id;
                    result.Currency = original.Currency;
                    result.Address = original.Address;
                    result.TaxRegion = original.TaxRegion;

                    foreach (SalesDocumentDetail row in original.Details)
                    {
                        // Each copy is stamped with the new document's GUID and stock behaviour.
                        // The new type's stock flow is applied only when the item has stock
                        // control.
                        SalesDocumentDetail clone = row.Clone(true, false, true);
                        clone.SystemEntryDate = date;
                        clone.DocumentGuid = result.Guid;
                        clone.StockBehavior = (StockBehaviour)result.TypeEntity.StockBehaviour;
                        if (clone.Item.StockControl)
                            clone.StockFlow = (StockFlow)result.TypeEntity.StockFlow;

                        // There are three cases. If the original type moves no stock, the tax
                        // point date becomes now and the cost is taken from the item's purchase
                        // net price. If the flow or behaviour differs between the two types, the
                        // cost is refreshed and the tax point date is reset only when the original
                        // behaviour is 1. If both match, the line is marked as already
                        // stock-validated.
                        if (original.TypeEntity.StockFlow == (int)StockFlow.none)
                        {
                            clone.TaxPointDate = date;
                            clone.LastCostPrice = clone.Item.PurchaseNetPrice;
                        }
                        else if (result.TypeEntity.StockFlow != original.TypeEntity.StockFlow || result.TypeEntity.StockBehaviour != original.TypeEntity.StockBehaviour)
                        {
                            clone.LastCostPrice = clone.Item.PurchaseNetPrice;
                            if (original.TypeEntity.StockBehaviour == 1)
                                clone.TaxPointDate = date;
                        }
                        else
                        {
                            clone.StockWasValidated = true;
                        }
                        // Recomputes the discount amount in the currency's decimals. For example,
                        // unit price 10, quantity 3, 15% discount and 2 decimals give preTax 30,
                        // partial round(30 - 4.5) = 25.50, and discount 30.00 - 25.50 = 4.50.
                        if (clone.DiscountPercent.TotalPercentage > 0)
                        {
                            clone.IsTaxIncluded = result.HasTaxIncludedPrices;
                            decimal preTaxValue = clone.UnitPrice * clone.Quantity;
                            decimal discountPartialValue = Math.Round(preTaxValue - (preTaxValue * (clone.DiscountPercent.TotalPercentage / 100)),
                                                                      result.Currency.DecimalPlaces,
                                                                      MidpointRounding.AwayFromZero);
                            decimal finalDiscount = Math.Round(preTaxValue, result.Currency.DecimalPlaces, MidpointRounding.AwayFromZero) -
                                                    discountPartialValue;
                            clone.DiscountAmount = finalDiscount;
                        }
                        //Criar Referência
                        DocumentReferenceBE docRef = new DocumentReferenceBE
                        {
                            RelationType = DocumentRelationType.DocumentNextOne,
                            OriginDocumentGuid = original.Guid,
                            OriginBodyGuid = row.Guid,
                            OriginDocIdentifier = original.GetIdentifier(),
                            Quantity = row.Quantity,
                            DestinationDocumentGuid = result.Guid,
                            DestinationBodyGuid = clone.Guid,
                        };
                        // The same reference object is attached to the copied line and to the
                        // document's list. It links the original line to its copy and carries the
                        // original quantity.
                        clone.DetailReferences = new List<DocumentReferenceBE>(1) { docRef };
                        result.Details.Add(clone);
                        result.DocumentReferences.Add(docRef);
                    }
                    data.MBReference.ReceiptGuid = result.Guid;
                    data.Receipt = result;
                    _documentsToSave.Add(data);
                    _log.Add(new TasksProcessLogLine("FaturaRecibos", "Geração", "Sucesso", new StringBuilder(data.Documents[0].DocumentIdentifier).Append(" ").Append(account.KeyId).Append(" - ").Append(account.Name).ToString(), null));
                    return;
                }
                _log.Add(new TasksProcessLogLine("FaturaRecibos", "Geração", "Falhou", new StringBuilder(data.Documents[0].DocumentIdentifier).Append(" ").Append(account.KeyId).Append(" - ").Append(account.Name).ToString(), "Não foram encontradas linhas"));

                return;
            }
            // Reached when the reference has no document list or has more than one document.
            _log.Add(new TasksProcessLogLine("FaturaRecibos", "Geração", "Falhou", data.Receipt?.DocumentIdentifier + " " + account.KeyId + " - " + account.Name, "Não foi encontrado o documento original"));
        }

        /// <summary>
        /// Always returns a payment mode with no added days when one exists. The customer's default
        /// is used only if it is found and has zero IncrementDays; otherwise the first mode with
        /// zero days is used. If none exists, a new empty PaymentModeBE is returned, so the result
        /// is never null.
        /// </summary>
        private static PaymentModeBE GetPaymentMode(Entity customer)
        {
            PaymentModeBE result = Utils.GlobalVars.GlobalListPaymentMode.FirstOrDefault(x => x.Id == customer.DefaultPaymentMode);
            if (result == null || result.IncrementDays > 0)
            {
                result = Utils.GlobalVars.GlobalListPaymentMode.FirstOrDefault(x => x.IncrementDays == 0);
            }
            if (result == null)
            {
                result = new PaymentModeBE();
            }
            return result;
        }

        /// <summary>
        /// Only references that Generate stored are saved, each by the method matching its document
        /// type. A missing reference or a failed save undoes the link set during generation, so the
        /// reference keeps no Receipt and an empty ReceiptGuid.
        /// </summary>
        private void Save(MBReferenceData data)
        {
            if (_documentsToSave.Contains(data))
            {
                bool success = false;
                if (data.Receipt is ReceiptDocument)
                {
                    success = SaveReceipt(data);
                }
                else if (data.Receipt is SalesDocument)
                {
                    success = SaveFacReceipt(data);
                }
                if (success) return;
            }
            data.Receipt = null;
            data.MBReference.ReceiptGuid = Guid.Empty;
        }

        /// <summary>
        /// Loads the generated receipt into the shared manager and recalculates it. The receipt and
        /// the MB reference update are then written in one transaction. Returns true only after
        /// commit, and logs the outcome either way.
        /// </summary>
        private bool SaveReceipt(MBReferenceData data)
        {
            bool success;
            string error = "";
            try
            {
                ReceiptDocument r = (ReceiptDocument)data.Receipt;

                // Taxes and address are reset, and the configured net-amount discount and the
                // current currency are set, before the manager takes the document.
                r.Taxes = new List<TaxValue>();
                r.Address = new Address();
                r.DiscountOnNetAmount = Utils.GlobalVars.GlobalXConfigBE.OtherConfigurations.DiscountOnNetAmount;
                r.Currency = Utils.GlobalVars.GlobalActualCurrency;
                // Init runs before the document is assigned. Calculate runs after the salesman,
                // customer, details and the zeroed other values and header discount are set, and
                // the payment type is applied after calculation.
                _receiptManager.Init();
                _receiptManager.CurrentDocument = r;
                _receiptManager.SetDefaultSalesman();
                _receiptManager.SetCustomer(r.Entity, false, true);
                _receiptManager.SetDocumentDetails(r.Details);
                _receiptManager.SetOtherValues(0);
                _receiptManager.SetHeaderDiscountAmount(0);
                _receiptManager.Calculate();
                _receiptManager.SetPaymentType(_settings.ReceiptPaymentType);

                // The save goes ahead only when both the manager's and the extension's
                // validation pass; the extension is asked about a save, not a delete.
                if (_receiptManager.Validate() && _extensionManager.OnValidating(_receiptManager.CurrentDocument, false).Success)
                {
                    // The transaction covers both the document save and the MB reference update.
                    // Any failed step or exception rolls it back, so nothing is kept unless both
                    // succeed.
                    _context.StartTransaction();
                    try
                    {
                        if (_receiptManager.Save())
                        {
                            _extensionManager.OnSaved(_receiptManager.CurrentDocument, true);
                            // The manager's current document and its GUID are written back to the
                            // reference data before the reference itself is saved.
                            data.Receipt = _receiptManager.CurrentDocument;
                            data.MBReference.ReceiptGuid = _receiptManager.CurrentDocument.Guid;
                            Data.Providers.MBReferenceProvider mbRefCtrl = new Data.Providers.MBReferenceProvider(_context);
                            if (mbRefCtrl.Save(data.MBReference, false))
                            {
                                _context.CommitTransaction();
                                // A receipt joins the print list only after its transaction has
                                // committed.
                                _receiptManager.CurrentDocument.IsNew = false;
                                _documentsToPrint.Add(_receiptManager.CurrentDocument);
                                success = true;
                            }
                            else
                            {
                                _context.RollbackTransaction();
                                success = false;
                                error = "Falhou a atualização do documento na referência";
                            }
                        }
                        else
                        {
                            _context.RollbackTransaction();
                            success = false;
                            error = "Falhou a gravação do documento";
                        }
                    }
                    catch (Exception ex)
                    {
                        _context.RollbackTransaction();
                        success = false;
                        error = ex.Message;
                    }
                }
                else
                {
                    success = false;
                    error = "Falhou a validação do documento";
                }
            }
            catch (Exception ex)
            {
                success = false;
                error = ex.Message;
            }
            if (success)
            {
                _log.Add(new TasksProcessLogLine("Recibos", "Gravação", "Sucesso", data.Receipt.DocumentIdentifier, null));
            }
            else
            {
                // Failure lines carry the error text and an empty document column.
                _log.Add(new TasksProcessLogLine("Recibos", "Gravação", "Falhou", "", error));
            }

            return success;
        }

        /// <summary>
        /// Follows the same sequence as SaveReceipt, but uses the sales manager, which shares the
        /// same context, and has no extension-manager validation or save notification. The document
        /// and the MB reference update commit together or roll back together.
        /// </summary>
        private bool SaveFacReceipt(MBReferenceData data)
        {
            bool success;
            string error = "";
            try
            {
                SalesDocument s = (SalesDocument)data.Receipt;
                _salesManager.Init();
                _salesManager.CurrentDocument = s;
                _salesManager.Calculate();
                // Validation must pass before a transaction is opened. A failed validation is
                // logged as "Falhou a validação do documento".
                if (_salesManager.Validate(false, true, true, false, true, true, true, true, true))
                {
                    _context.StartTransaction();
                    try
                    {
                        if (_salesManager.Save())
                        {
                            data.Receipt = _salesManager.CurrentDocument;
                            data.MBReference.ReceiptGuid = _salesManager.CurrentDocument.Guid;
                            var mbRefCtrl = new Data.Providers.MBReferenceProvider(_context);
                            if (mbRefCtrl.Save(data.MBReference, false))
                            {
                                _context.CommitTransaction();
                                // An invoice-receipt joins the print list only after its
                                // transaction has committed.
                                _salesManager.CurrentDocument.IsNew = false;
                                _documentsToPrint.Add(_salesManager.CurrentDocument);
                                success = true;
                            }
                            else
                            {
                                _context.RollbackTransaction();
                                success = false;
                                error = "Falhou a atualização do documento na referência";
                            }
                        }
                        else
                        {
                            _context.RollbackTransaction();
                            success = false;
                            error = "Falhou a gravação do documento";
                        }
                    }
                    catch (Exception ex)
                    {
                        _context.RollbackTransaction();
                        success = false;
                        error = ex.Message;
                    }
                }
                else
                {
                    success = false;
                    error = "Falhou a validação do documento";
                }
            }
            catch (Exception ex)
            {
                success = false;
                error = ex.Message;
            }
            if (success)
            {
                _log.Add(new TasksProcessLogLine("FaturaRecibos", "Gravação", "Sucesso", data.Receipt.DocumentIdentifier, null));
            }
            else
            {
                _log.Add(new TasksProcessLogLine("FaturaRecibos", "Gravação", "Falhou", "", error));
            }

            return success;
        }

        /// <summary>
        /// Writes the summary when the save worker's last queued action completes.
        /// </summary>
        private void ProcessFinished(object sender, EventArgs e)
        {
            WriteLogResume("\nProcesso terminado");
        }

        /// <summary>
        /// Writes the same summary when a worker is canceled, ending with a canceled line instead
        /// of the finished line.
        /// </summary>
        private void ProcessCanceled(object sender, EventArgs e)
        {
            WriteLogResume("\nProcesso interrompido\tcancelado pelo utilizador");
        }

        /// <summary>
        /// Appends a summary to the log and writes it. Generated, not generated, saved and not
        /// saved counts come from detailed lines matched on Operation and Status. The processed
        /// count is the chooser's Values count, not the size of the list chosen on the slide.
        /// </summary>
        private void WriteLogResume(string str)
        {
            _log.LogResume.Add(new StringBuilder("Ficheiro de log").Append("\t").Append(_log.LogFile).ToString());
            _log.LogResume.Add(new StringBuilder("\nGeração automática de Recibos e/ou FaturaRecibos\n\t").ToString());
            _log.LogResume.Add(new StringBuilder("Documentos gerados").Append("\t").Append(_log.LogDetailed.Count(x => x.Operation == "Geração" && x.Status == "Sucesso")).ToString());
            _log.LogResume.Add(new StringBuilder("Documentos não gerados").Append("\t").Append(_log.LogDetailed.Count(x => x.Operation == "Geração" && x.Status == "Falhou")).ToString());
            _log.LogResume.Add(new StringBuilder("Documentos guardados").Append("\t").Append(_log.LogDetailed.Count(x => x.Operation == "Gravação" && x.Status == "Sucesso")).ToString());
            _log.LogResume.Add(new StringBuilder("Documentos não guardados").Append("\t").Append(_log.LogDetailed.Count(x => x.Operation == "Gravação" && x.Status == "Falhou")).ToString());
            _log.LogResume.Add(new StringBuilder("\n").Append("Processados").Append(" ").Append(_documents.Values.Count).ToString());
            _log.LogResume.Add(new StringBuilder(str).ToString());
            _log.WriteResume();
        }

        /// <summary>
        /// Reads the layout options chosen on the print slide. It asks once which contact emails to
        /// use when mailing applies, builds print or mail settings for each saved document, and
        /// hands all of them to one background print-email-export process.
        /// </summary>
        private void PrintDocuments(object sender, EventArgs e)
        {
            if (Slide != null && Slide is PrintingOptionsWizardSlide)
            {
                object res = ((PrintingOptionsWizardSlide)Slide).Result;
                if (res != null && res is ObservableCollection<Utils.Printing.PrintLayoutOpt>)
                {
                    ObservableCollection<Utils.Printing.PrintLayoutOpt> list = (ObservableCollection<Utils.Printing.PrintLayoutOpt>)res;

                    if (list != null && list.Count > 0)
                    {
                        Utils.PrintEmailExport.BackgroundSettings<Entities.Document> bgSettings = new Utils.PrintEmailExport.BackgroundSettings<Document>(null, "Recibos das referências multibanco", "");

                        // Each option is found again by the JobHeader tag given to it when the log
                        // slide was left.
                        Utils.Printing.PrintLayoutOpt optRe = list.FirstOrDefault(x => "REC".Equals(x.JobHeader));
                        Utils.Printing.PrintingSetting reSetting = optRe.ToSettings(false, true, true);
                        Utils.Printing.PrintLayoutOpt optFrRe = list.FirstOrDefault(x => "FR".Equals(x.JobHeader));
                        Utils.Printing.PrintingSetting frReSetting = optFrRe.ToSettings(false, true, true);

                        // The recipient prompt appears only when an option set to mail has at
                        // least one matching saved document. The FR option is checked only if the
                        // receipt option did not already require the prompt.
                        bool mailOpts = false;
                        if (optRe != null && optRe.SendToMail)
                        {
                            mailOpts = _documentsToPrint.Exists(x => x is ReceiptDocument);
                        }
                        if (!mailOpts && optFrRe != null && optFrRe.SendToMail)
                        {
                            mailOpts = _documentsToPrint.Exists(x => x is SalesDocument);
                        }
                        List<Framework.MessageMultipleOption> response = null;
                        if (mailOpts)
                        {
                            List<Framework.MessageMultipleOption> options = new List<Framework.MessageMultipleOption>();
                            options.Add(new Framework.MessageMultipleOption(1, true, Utils.Localization.Language.Translate(39413)));
                            options.Add(new Framework.MessageMultipleOption(2, false, Utils.Localization.Language.Translate(39414)));
                            options.Add(new Framework.MessageMultipleOption(3, false, Utils.Localization.Language.Translate(39415)));

                            // The chosen options are returned in response, and their ids 1, 2 and
                            // 3 select Email1, ContactEmail and Email2 in the loops below.
                            response = Framework.MessageDispatcher.ShowMultipleOptionsMessage(false, Utils.Localization.Language.Translate(39416), Utils.Localization.Language.Translate(39417), options);
                        }

                        foreach (Document doc in _documentsToPrint)
                        {
                            if (doc is ReceiptDocument)
                            {
                                if (optRe != null)
                                {
                                    ReceiptDocument doc2 = (ReceiptDocument)doc;
                                    List<string> emails = new List<string>();
                                    if (optRe.SendToMail && response != null && response.Count > 0)
                                    {
                                        foreach (Framework.MessageMultipleOption option in response)
                                        {
                                            if (option.Id == 1 && !string.IsNullOrEmpty(doc2.Entity.Email1))
                                            {
                                                // Splitting drops empty pieces, so a value holding
                                                // two addresses separated by ";;" yields two
                                                // entries.
                                                emails.AddRange(doc2.Entity.Email1.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
                                            }
                                            if (option.Id == 2 && !string.IsNullOrEmpty(doc2.Entity.ContactEmail))
                                            {
                                                emails.AddRange(doc2.Entity.ContactEmail.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
                                            }
                                            if (option.Id == 3 && !string.IsNullOrEmpty(doc2.Entity.Email2))
                                            {
                                                emails.AddRange(doc2.Entity.Email2.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
                                            }
                                        }
                                    }
                                    // Receipts are queued only when a "REC" option exists, with
                                    // recipients gathered only if that option mails.
                                    Utils.PrintEmailExport.Settings settings = Utils.PrintEmailExport.GetSettings(doc, optRe, reSetting,null, emails,null,true);

                                    bgSettings.List.Add(new Tuple<Entities.Document, Utils.PrintEmailExport.Settings>(doc, settings));
                                }
                            }
                            else if (doc is SalesDocument && optFrRe != null)
                            {
                                SalesDocument doc2 = (SalesDocument)doc;
                                List<string> emails = new List<string>();
                                if (optFrRe.SendToMail && response != null && response.Count > 0)
                                {
                                    foreach (Framework.MessageMultipleOption option in response)
                                    {
                                        if (option.Id == 1 && !string.IsNullOrEmpty(doc2.Entity.Email1))
                                        {
                                            emails.AddRange(doc2.Entity.Email1.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
                                        }
                                        if (option.Id == 2 && !string.IsNullOrEmpty(doc2.Entity.ContactEmail))
                                        {
                                            emails.AddRange(doc2.Entity.ContactEmail.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
                                        }
                                        if (option.Id == 3 && !string.IsNullOrEmpty(doc2.Entity.Email2))
                                        {
                                            emails.AddRange(doc2.Entity.Email2.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
                                        }
                                    }
                                }
                                Utils.PrintEmailExport.Settings settings = Utils.PrintEmailExport.GetSettings(doc, optFrRe, frReSetting, null, emails, null,true);

                                bgSettings.List.Add(new Tuple<Entities.Document, Utils.PrintEmailExport.Settings>(doc, settings));
                            }
                        }
                        // All queued documents go to a single background process, together with
                        // the job caption given in bgSettings.
                        Utils.PrintEmailExport.PrintEmailExportInBackgroundProcess(bgSettings);
                    }
                }
            }
        }

    }
}
