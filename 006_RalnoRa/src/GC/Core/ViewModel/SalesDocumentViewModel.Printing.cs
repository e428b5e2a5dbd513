/*
 * Builds the print-preview and layout-design split menus for a sales document view, and runs
 * preview, layout design and the full print flow for a document. Each layout menu item is created
 * with the layout's Guid string, and PreviewLayout and DesignLayout parse param.Action as a Guid
 * to load that layout. HandlePrintingOptions first routes a document to electronic-invoice upload
 * or public-platform submission. Otherwise it picks layouts from the terminal's per-document print
 * configuration or from a layout options dialog, prints any vouchers and records the copy count.
 * Preview, design and the printing branch of HandlePrintingOptions each check first that the
 * POSMaster_Exp module is active.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.Utils;
using RalnoRa.GC.HtmlEngine;
using RalnoRa.GC.Printing;
using RalnoRa.License;
using RalnoRa.Utils;
using static RalnoRa.Utils.IniFile;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils.Printing;


namespace RalnoRa.GC.Core.ViewModel
{
    public partial class SalesDocumentViewModel : ViewModelBase<ItemTransactionDocument>, IDataErrorInfo, ISubscriber, ICachedViewModel
    {
        #region Methods

        /// <summary>
        /// Builds the preview split button. Its main button and the generic "PreviewLayout" command
        /// both run PreviewDefaultLayout, and each active non-SMS layout adds a sub-item that runs
        /// PreviewLayout for that layout.
        /// </summary>
        private SplitMenuButton CreatePreviewLayoutMenu(string key, string caption, bool preview)
        {
            SplitMenuButton splitPrintButton = new SplitMenuButton(key, caption + Utils.Utils.GetCommandShortcutCaption(WindowTypes.Sale, key));
            splitPrintButton.HaveMainButton = true;
            splitPrintButton.CommandID = key;
            splitPrintButton.SmallIcon = RalnoRa.Resources.ResourceManager.GetImage("16x16/print_preview.png");
            splitPrintButton.Icon = RalnoRa.Resources.ResourceManager.GetImage("32x32/print_preview.png");
            splitPrintButton.CommandParameter = new CommandParameter(key, "PrintGroup");

            // Both commands are enabled only while layouts are loaded, through CanExecuteOption.
            CommandBroker.RegisterViewCommand(ViewId, new DelegateCommand<CommandParameter>(key, PreviewDefaultLayout, CanExecuteOption));
            CommandBroker.RegisterViewCommand(ViewId, new DelegateCommand<CommandParameter>("PreviewLayout", PreviewDefaultLayout, CanExecuteOption));

            //add layouts
            int cmdId = 0;
            foreach (Layout item in _layouts)
            {
                if (item.LayoutType != LayoutTypes.SMS
                    && !item.Inactive)
                {
                    splitPrintButton.Items.Add(CreateMenuButton("PreviewLayout" + cmdId, item.Name, item.Guid.ToString(), "", "", PreviewLayout));
                    cmdId++;
                }
            }
            return splitPrintButton;
        }

        /// <summary>
        /// Builds the design split button with no main button. Its own command does nothing, so
        /// only the sub-items act, each opening DesignLayout for one layout.
        /// </summary>
        private SplitMenuButton CreateDesignLayoutMenu(string key, string caption)
        {
            SplitMenuButton splitPrintButton = new SplitMenuButton(key, caption + Utils.Utils.GetCommandShortcutCaption(WindowTypes.Sale, key));
            splitPrintButton.HaveMainButton = false;
            splitPrintButton.CommandID = key;
            splitPrintButton.SmallIcon = RalnoRa.Resources.ResourceManager.GetImage("16x16/print-edit.png");
            splitPrintButton.Icon = RalnoRa.Resources.ResourceManager.GetImage("32x32/print-edit.png");
            splitPrintButton.CommandParameter = new CommandParameter(key, "PrintGroup");

            CommandBroker.RegisterViewCommand(ViewId, new DelegateCommand<CommandParameter>(key, delegate (CommandParameter commandArg) { }, CanExecuteOption));

            //add layouts
            int cmdId = 0;
            foreach (Layout item in _layouts)
            {
                if (item.LayoutType != LayoutTypes.SMS
                    && !item.Inactive)
                {
                    // Internal layouts are listed only while a debugger is attached. cmdId still
                    // advances for them, so design ids line up with preview ids: with active
                    // layouts A, internal C and D, preview gets PreviewLayout0 to PreviewLayout2
                    // while design gets DesignLayout0 and DesignLayout2.
                    if (!item.Internal || Debugger.IsAttached)
                    {
                        splitPrintButton.Items.Add(CreateMenuButton("DesignLayout" + cmdId, item.Name, item.Guid.ToString(), "", "", DesignLayout));
                    }
                    cmdId++;
                }
            }
            return splitPrintButton;
        }

        /// <summary>
        /// Shared can-execute check for the preview and design commands; it is false while _layouts
        /// is null or empty.
        /// </summary>
        private bool CanExecuteOption(CommandParameter arg)
        {
            return _layouts != null && _layouts.Count > 0;
        }

        /// <summary>
        /// Previews one layout chosen from the menu. param.Action must hold a Guid string,
        /// otherwise the Guid constructor throws before the try block is reached.
        /// </summary>
        private void PreviewLayout(CommandParameter param)
        {
            if (!SolroMex.IsModuleActive(LicenseModules.POSMaster_Exp))
            {
                MessageDispatcher.Show(Language.Translate(38335), "");
                return;
            }

            // The permission key is the model type name plus ".layoutPrint", the same key checked
            // by the default preview and by design.
            if (SystemSettings.CurrentUser.CheckActionPermission(this.ModelType.Name + ".layoutPrint"))
            {
                Layout layout = new LayoutProvider().Select(new Guid(param.Action));

                // A layout without an entity type is bound to this view's model type before it is
                // rendered.
                if (layout.EntityType == null)
                {
                    layout.EntityType = this.ModelType;
                }


                // A saved document is previewed from SalesManager.OriginalDocument rather than
                // from the edited CurrentDocument; a new document has no original, so the current
                // one is used.
                ItemTransactionDocument doc = _presenter.CurrentDocument;

                if (!doc.IsNew)
                {
                    doc = _presenter.SalesManager.OriginalDocument;
                }

                try
                {
                    // Extra fields are validated and copied onto the document before printing. A
                    // validation exception lands in the catch and is shown as an error message
                    // instead of a preview.
                    ValidateHeaderExtraFields();
                    UpdateExtraTablesValues();
                    SetDocumentExtraFieldReference();

                    // Printing from the preview window is allowed only for saved documents whose
                    // series source billing is not FgmProForma; otherwise the preview is
                    // view-only. The copy count comes from the document type's Instances.
                    var allowPrint = !_presenter.CurrentDocument.IsNew && _presenter.CurrentDocument.SeriesEntity.SourceBilling != (int)SourceBilling.FgmProForma;
                    PrintEngine.Print<ItemTransactionDocument>(doc, layout, new PrintingSetting { PrintMode = PrintingMode.Preview, CopyNumber = _presenter.CurrentDocument.TypeEntity.Instances, AllowPrint = allowPrint });
                }
                catch (Exception ex)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(30393), ex.Message);
                }
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(33103), Language.Translate(33113));
            }
        }

        /// <summary>
        /// Previews without a menu choice. The layout comes first from the terminal print
        /// configuration for this document type, and then from the layouts' default for the
        /// document type.
        /// </summary>
        private void PreviewDefaultLayout(CommandParameter param)
        {
            if (!SolroMex.IsModuleActive(LicenseModules.POSMaster_Exp))
            {
                MessageDispatcher.Show(Language.Translate(38335), "");
                return;
            }

            if (SystemSettings.CurrentUser.CheckActionPermission(this.ModelType.Name + ".layoutPrint"))
            {
                Layout layout = null;

                // FindAll returns an empty list when no config matches, so the null check is only
                // a guard.
                List<DocPrintConfig> ListDocPrintConfigs = TerminalConfiguration.ListDocPrintConfig.ListPrintConfig.FindAll(x => x.DocId == _presenter.CurrentDocument.Type);

                if (ListDocPrintConfigs != null && ListDocPrintConfigs.Count > 0)
                {
                    LayoutPresenter repo = new LayoutPresenter();

                    foreach (DocPrintConfig item in ListDocPrintConfigs)
                    {
                        // Only configs flagged PrintToPrinter are considered, and the loop stops
                        // at the first one whose layout exists and is active.
                        if (item.PrintToPrinter)
                        {
                            layout = repo.GetLayout(item.LayoutId);
                            if (layout != null && !layout.Inactive)
                            {
                                break;
                            }
                        }
                    }

                }

                // caso não tenha layout de pré-visualização, obtém o default do esquema de documentos
                if (layout == null && _layouts != null && _layouts.Count > 0)
                {
                    layout = _layouts.GetDefaultLayout(_presenter.CurrentDocument.TypeEntity);
                }

                // With no layout from either source, an error message is shown and nothing is
                // previewed.
                if (layout != null)
                {
                    if (layout.EntityType == null)
                    {
                        layout.EntityType = this.ModelType;
                    }

                    // A layout fetched without its content is filled by LayoutProvider before
                    // printing; FillContent takes the layout by ref.
                    if (layout.Content == null)
                    {
                        var provider = new LayoutProvider();
                        provider.FillContent(ref layout);
                    }

                    try
                    {
                        ValidateHeaderExtraFields();
                        UpdateExtraTablesValues();
                        SetDocumentExtraFieldReference();

                        var allowPrint = !_presenter.CurrentDocument.IsNew && _presenter.CurrentDocument.SeriesEntity.SourceBilling != (int)SourceBilling.FgmProForma;
                        // The document is chosen as in PreviewLayout, but here the choice is made
                        // inside the try block.
                        ItemTransactionDocument doc = _presenter.CurrentDocument;

                        if (!doc.IsNew)
                        {
                            doc = _presenter.SalesManager.OriginalDocument;
                        }

                        PrintEngine.Print<ItemTransactionDocument>(doc, layout, new PrintingSetting { PrintMode = PrintingMode.Preview, CopyNumber = _presenter.CurrentDocument.TypeEntity.Instances, AllowPrint = allowPrint });
                    }
                    catch (Exception ex)
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(30393), ex.Message);
                    }
                }
                else
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(33114), Language.Translate(33115));
                }
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(33103), Language.Translate(33113));
            }
        }

        /// <summary>
        /// Opens the chosen layout in a designer with the current document as data, and saves the
        /// layout when the designer returns true.
        /// </summary>
        private void DesignLayout(CommandParameter param)
        {
            if (!SolroMex.IsModuleActive(LicenseModules.POSMaster_Exp))
            {
                MessageDispatcher.Show(Language.Translate(38335), "");
                return;
            }

            if (SystemSettings.CurrentUser.CheckActionPermission(this.ModelType.Name + ".layoutPrint"))
            {
                Layout layout = new LayoutProvider().Select(new Guid(param.Action));

                if (layout.EntityType == null)
                {
                    layout.EntityType = this.ModelType;
                }

                ItemTransactionDocument doc = _presenter.CurrentDocument;

                if (!doc.IsNew)
                {
                    doc = _presenter.SalesManager.OriginalDocument;
                }

                try
                {
                    // Unlike preview, header extra fields are not validated here; they are only
                    // copied onto the document.
                    UpdateExtraTablesValues();
                    SetDocumentExtraFieldReference();
                    bool done = false;

                    // Document-type layouts open in Engine.Design, and every other content type
                    // opens in PrintEngine.Design. The boolean result decides whether the layout
                    // is saved.
                    if (layout.ContentType == LayoutProjectType.Document)
                    {
                        done = Engine.Design(layout, doc);
                    }
                    else
                    {
                        done = PrintEngine.Design(layout, doc);
                    }

                    if (done)
                    {
                        LayoutPresenter _layoutPresenter = new LayoutPresenter();
                        // LastChange is stamped with local time before saving.
                        layout.LastChange = DateTime.Now;
                        _layoutPresenter.Save(layout, false);
                    }
                }
                catch (Exception ex)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(30393), ex.Message);
                }
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(33103), Language.Translate(33113));
            }
        }

        /// <summary>
        /// Decides what happens to a document on a print request, where autoPrint distinguishes an
        /// automatic request from a manual one. The checks run in order: electronic invoice upload,
        /// then public platform submission when autoPrint is set, then the license module. Each
        /// check that applies ends the method.
        /// </summary>
        protected void HandlePrintingOptions(ItemTransactionDocument docToPrint, bool autoPrint)
        {
            if (EInvoicingUtils.ProcessAsElectronicInvoice(docToPrint))
            {
                UploadElectronicInvoice(docToPrint);
                return;
            }

            if (autoPrint && MustSubmitInvoiceToPublicPlatform)
            {
                SubmitInvoice(new CommandParameter(string.Empty));
                return;
            }

            if (!SolroMex.IsModuleActive(LicenseModules.POSMaster_Exp))
            {
                MessageDispatcher.Show(Language.Translate(38335), "");
                return;
            }

            // A new document is replaced by another one to print. In POS mode the user picks a
            // document through RequestDocument. Otherwise the previous document is used when the
            // current one has no details. In POS mode with no RequestDocument subscriber,
            // docToPrint stays the new document.
            if (docToPrint.IsNew)
            {
                if (_POSModeActive)
                {
                    if (this.RequestDocument != null)
                    {
                        ItemTransactionDocument originalDoc = null;

                        if (_previousDocument != null)
                        {
                            originalDoc = _previousDocument;
                        }
                        else
                        {
                            // Without a previous document, the picker is seeded with a placeholder
                            // of the same series and type and the preceding number; for example,
                            // number 42 seeds 41.
                            originalDoc = new SalesDocument()
                            {
                                Series = docToPrint.Series,
                                SeriesEntity = docToPrint.SeriesEntity,
                                Type = docToPrint.Type,
                                TypeEntity = docToPrint.TypeEntity,
                                Number = docToPrint.Number - 1,
                            };
                        }

                        RequestDocumentEventArgs e = new RequestDocumentEventArgs(originalDoc, Language.Translate(38707), true);
                        e.AllowExternalConsultationSeries = false;
                        this.RequestDocument(this, e);
                        // Cancelling or picking nothing ends the method. A picked receipt is
                        // printed through the receipt flow, which also ends it.
                        if (e.Cancel || e.SelectedDocument == null)
                            return;
                        else if (e.SelectedDocument is ReceiptDocument)
                        {
                            PrintReceiptDocument(e.SelectedDocument as ReceiptDocument);
                            return;
                        }
                        else
                        {
                            docToPrint = e.SelectedDocument as ItemTransactionDocument;

                        }
                    }
                }
                else if (!docToPrint.HasDetails(_forCovenantEdition) && _previousDocument != null)
                {
                    docToPrint = _previousDocument;
                }
            }

            PrintLayoutOptsRequestEventArgs e2 = null;

            // Serializing and deserializing through Json.NET makes a deep copy of the matching
            // terminal configs, so later changes do not reach the terminal configuration.
            List<DocPrintConfig> ListDocPrintConfigs = Newtonsoft.Json.JsonConvert.DeserializeObject<List<DocPrintConfig>>(Newtonsoft.Json.JsonConvert.SerializeObject(TerminalConfiguration.ListDocPrintConfig.ListPrintConfig.FindAll(x => x.DocId == docToPrint.Type)));

            bool somethingPrinted = false;

            // SetDemoEntity swaps the document's entity for printing. Both the normal path and the
            // catch put originalEntity back.
            Entity originalEntity = docToPrint.Entity;

            docToPrint.SetDemoEntity();

            bool printDocument = true;

            try
            {
                // With no terminal config for the document type, printing happens only when the
                // type has copies configured or the request is manual. An automatic print also
                // asks the user first.
                if (ListDocPrintConfigs.Count == 0)
                {
                    if (docToPrint.TypeEntity.Instances > 0 || !autoPrint)
                    {
                        if (autoPrint)
                        {
                            printDocument = MessageDispatcher.Show(print_message, print_message_caption, MessageButton.YesNo, MessageImage.Question, MessageResult.Yes) == MessageResult.Yes;
                        }

                        PrintLayoutControls printControls = null;

                        if (printDocument)
                        {
                            // For sales documents with the GiftManagementAT_GF module active, the
                            // options dialog gets an extra flag built by AddCiusPtPrintOption.
                            if (docToPrint is SalesDocument && SolroMex.IsModuleActive(LicenseModules.GiftManagementAT_GF))
                            {
                                printControls = new PrintLayoutControls()
                                {
                                    AdicionalFlags =
                                    [
                                        AddCiusPtPrintOption(docToPrint)
                                    ],
                                };
                            }

                            e2 = MainWindowViewModel.OnPrintLayoutOptsRequest(ModelType, docToPrint, this, 0, printControls);

                            if (e2.Handled)
                            {
                                // When more than one chosen option sends mail or exports PDF,
                                // every option gets a layout name suffix numbered by its position:
                                // three options give "_1", "_2" and "_3".
                                bool bothPrintOptions = e2.PrintLayoutOpts.Count(x => x.SendToMail || x.PrintToPdf) > 1;

                                foreach (PrintLayoutOpt item in e2.PrintLayoutOpts)
                                {
                                    if (bothPrintOptions)
                                    {
                                        item.LayoutNameSuffix = "_" + (e2.PrintLayoutOpts.IndexOf(item) + 1).ToString();
                                    }


                                    PrintDocument(item, docToPrint, out var printedDoc);
                                    // somethingPrinted becomes true as soon as any PrintDocument
                                    // call reports printing, and then stays true.
                                    somethingPrinted |= printedDoc;
                                }
                            }
                        }
                    }
                }
                else
                {
                    e2 = null;
                    LayoutPresenter _layoutPresenter = new LayoutPresenter();
                    List<DocPrintConfig> TempListDocPrintConfigs = new List<DocPrintConfig>();
                    PrintLayoutControls printControls = null;

                    if (docToPrint is SalesDocument && SolroMex.IsModuleActive(LicenseModules.GiftManagementAT_GF))
                    {
                        printControls = new PrintLayoutControls()
                        {
                            AdicionalFlags =
                            [
                                AddCiusPtPrintOption(docToPrint)
                            ],
                        };
                    }

                    foreach (DocPrintConfig item in ListDocPrintConfigs)
                    {
                        // Each config is cloned, so the printer override below changes only the
                        // copy.
                        DocPrintConfig itemCopy = item.Clone();
                        printDocument = true;

                        // Confirmation is asked per config, and only for automatic prints; a
                        // manual request goes through without prompts.
                        if (itemCopy.AsksConfirmation && autoPrint)
                        {
                            printDocument = MessageDispatcher.Show(string.Format(print_message_layout, docToPrint.DocumentIdentifier), print_message_caption, MessageButton.YesNo, MessageImage.Question, MessageResult.Yes) == MessageResult.Yes;
                        }
                        if (printDocument)
                        {
                            Layout layout = _layoutPresenter.GetLayout(itemCopy.LayoutId);

                            if (layout != null)
                            {
                                // A Document-type layout whose config printer is "0" is sent to
                                // the terminal's DokTotalPrinter when that value is above zero.
                                if (layout.ContentType == LayoutProjectType.Document && itemCopy.Printer == "0" && TerminalConfiguration.TerminalMisc.DokTotalPrinter > 0)
                                {
                                    itemCopy.Printer = TerminalConfiguration.TerminalMisc.DokTotalPrinter.ToString();
                                }

                                // Configs marked ShowScreen, every config on a manual request, and
                                // configs whose layout is not found are collected for one options
                                // dialog. The rest print directly without a dialog.
                                if (itemCopy.ShowScreen || !autoPrint)
                                {
                                    TempListDocPrintConfigs.Add(itemCopy);
                                }
                                else
                                {
                                    var layoutOpt = new PrintLayoutOpt(itemCopy, layout, _layoutPresenter.GetLayout(itemCopy.LayoutHTMLId));
                                    if (docToPrint is SalesDocument && SolroMex.IsModuleActive(LicenseModules.GiftManagementAT_GF))
                                    {
                                        layoutOpt.AdicionalFlags =
                                        [
                                            AddCiusPtPrintOption(docToPrint)
                                        ];
                                    }

                                    PrintDocument(layoutOpt, docToPrint, out var printedDoc);
                                    somethingPrinted |= printedDoc;
                                }
                            }
                            else
                            {
                                TempListDocPrintConfigs.Add(itemCopy);
                            }
                        }
                    }

                    if (TempListDocPrintConfigs.Count > 0)
                    {
                        // The dialog is raised once for all collected configs, with the same extra
                        // flag controls as above.
                        e2 = MainWindowViewModel.OnPrintLayoutOptsRequest(ModelType, this, TempListDocPrintConfigs, printControls);

                        if (e2.Handled)
                        {
                            foreach (PrintLayoutOpt item in e2.PrintLayoutOpts)
                            {
                                PrintDocument(item, docToPrint, out var printedDoc);
                                somethingPrinted |= printedDoc;
                            }
                        }
                    }
                }

                // A voucher must be printed when the document has an issued voucher, or when any
                // OT payment has a voucher whose remaining value is above zero.
                bool hasIssuedVoucher = docToPrint.HasIssuedVoucher;

                if (!hasIssuedVoucher)
                {
                    foreach (InvoicePaymentDetailsBE item in docToPrint.PaymentDetails)
                    {
                        if (item.PaymentMechanism.Equals(PaymentMechanism.OT.ToString()) && item.VoucherPaymentDetail != null && item.VoucherPaymentDetail.Voucher != null && item.VoucherPaymentDetail.Voucher.RemainingValue > 0)
                        {
                            hasIssuedVoucher = true;
                            break;
                        }
                    }
                }

                //CHEQUE OFERTA
                if (hasIssuedVoucher)
                {
                    e2 = PrintDocumentVoucher(docToPrint);
                }

                docToPrint.Entity = originalEntity;

                // The stored copy count is updated only when at least one layout actually printed.
                if (somethingPrinted)
                {
                    _presenter.UpdateNumberCopies(docToPrint);
                }

                // AfterPrint fires after every completed flow, printed or not, but not when an
                // exception reaches the catch.
                this.AfterPrint?.Invoke(this, new EventArgs());
            }
            catch (Exception ex)
            {
                docToPrint.Entity = originalEntity;
                string caption = RalnoRa.Utils.Localization.Language.Translate(30393);
                MessageDispatcher.Show(caption + ": " + ex.Message, caption, MessageButton.OK, MessageImage.Error, MessageResult.OK);
            }
        }

        /// <summary>
        /// Builds flag option 1 for the print dialog. Its value is true only when the document
        /// entity's HoldingTaxType equals 3.
        /// </summary>
        private static PrintLayoutOptFlag AddCiusPtPrintOption(ItemTransactionDocument docToPrint)
        {
            return new PrintLayoutOptFlag()
            {
                OptionId = 1,
                Description = "Incluir ficheiro CIUS-PT em caso de envio por email",
                Value = docToPrint.Entity.HoldingTaxType == 3,
            };
        }

        /// <summary>
        /// Imprimir o voucher caso o documento de venda tenha em RalnoRa.Entities.InvoicePaymentDetailsBE , 
        /// o PaymentMechanism do tipo OT e o valor seja superior a 0.00
        /// </summary>
        /// <param name="docToPrint"></param>
        private PrintLayoutOptsRequestEventArgs PrintDocumentVoucher(ItemTransactionDocument docToPrint)
        {
            PrintLayoutOptsRequestEventArgs e2;
            // The options request is prepared with the Voucher layout path. In POS mode, a
            // configured and installed closure printer becomes its default printer.
            PrintLayoutOptsRequestEventArgs eVoucher = new PrintLayoutOptsRequestEventArgs(RalnoRa.GC.Core.Utils.Extensions.GetLayoutPath(typeof(Voucher)));

            if (_POSModeActive && !string.IsNullOrWhiteSpace(TerminalConfiguration.TerminalMisc.ClosurePrinterName) && Utils.Utils.PrinterIsInstalled(TerminalConfiguration.TerminalMisc.ClosurePrinterName))
            {
                eVoucher.DefaultPrinter = TerminalConfiguration.TerminalMisc.ClosurePrinterName;
            }

            e2 = MainWindowViewModel.OnPrintLayoutOptsRequest(typeof(Voucher), this, 0, null, eVoucher);
            // Every chosen layout option is printed once per qualifying OT payment voucher, and
            // once more for the document's issued voucher. For example, two such vouchers and two
            // options give four print calls.
            if (e2.Handled)
            {
                foreach (InvoicePaymentDetailsBE item in docToPrint.PaymentDetails)
                {
                    if (item.PaymentMechanism.Equals(PaymentMechanism.OT.ToString()) && item.VoucherPaymentDetail != null && item.VoucherPaymentDetail.Voucher != null && item.VoucherPaymentDetail.Voucher.RemainingValue > 0)
                    {
                        foreach (PrintLayoutOpt printItem in e2.PrintLayoutOpts)
                        {
                            PrintDocumentVoucher(printItem, item.VoucherPaymentDetail.Voucher, docToPrint);
                        }
                    }
                }
                if (docToPrint.HasIssuedVoucher)
                {
                    foreach (PrintLayoutOpt printItem in e2.PrintLayoutOpts)
                    {
                        PrintDocumentVoucher(printItem, docToPrint.IssuedVoucher, docToPrint);
                    }

                }
            }

            // The returned args are those of the voucher dialog, whether handled or not.
            return e2;
        }

        /// <summary>
        /// Envia a fatura eletronica para a plataforma.
        /// </summary>
        /// <param name="docToPrint"></param>
        private void UploadElectronicInvoice(ItemTransactionDocument docToPrint)
        {
            EInvoicingUtils utils = new EInvoicingUtils();
            bool printAfterUpload = false;
            bool uploadSuccessfully = true;
            // A new document is uploaded as it is; a saved one is taken from
            // SalesManager.OriginalDocument.
            var modelToPrint = docToPrint.IsNew ? docToPrint : _presenter.SalesManager.OriginalDocument;
            // When the document already has printed copies, answering No skips the upload and
            // prints instead. uploadSuccessfully is set false, so no success message follows.
            if (modelToPrint.NumbersCopies > 0)
            {
                if (MessageDispatcher.Show(Language.Translate(40174), Language.Translate(40104), MessageButton.YesNo, MessageImage.Question) == MessageResult.No)
                {
                    printAfterUpload = true;
                    uploadSuccessfully = false;
                }
            }

            var upload = MessageDispatcher.ShowWaitingDialog(Language.Translate(40172) + "...", true);
            try
            {
                Layout layoutToPrint;

                // The upload needs a print layout found for the document type. Without one, an
                // error is shown and the upload counts as failed.
                if (uploadSuccessfully && utils.FindAndLoadPrintLayout(_layouts, modelToPrint.TypeEntity, out layoutToPrint))
                {
                    UpdateExtraTablesValues();
                    SetDocumentExtraFieldReference();
                    utils.UploadElectronicInvoice(modelToPrint, layoutToPrint);
                }
                else if (uploadSuccessfully)
                {
                    uploadSuccessfully = false;
                    // The waiting dialog is cancelled only if it is not already cancelled, so the
                    // repeated checks along every path stop it once, before any message or print
                    // dialog appears.
                    if (upload != null && !upload.IsCancellationRequested)
                    {
                        upload.Cancel();
                    }
                    MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(33114), Language.Translate(33115));
                }

                if (upload != null && !upload.IsCancellationRequested)
                {
                    upload.Cancel();
                }

                if (printAfterUpload)
                {
                    var e2 = MainWindowViewModel.OnPrintLayoutOptsRequest(ModelType, modelToPrint, this, 0, null);

                    if (e2.Handled)
                    {
                        foreach (PrintLayoutOpt item in e2.PrintLayoutOpts)
                        {
                            PrintDocument(item, modelToPrint, out var _);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
                if (upload != null && !upload.IsCancellationRequested)
                {
                    upload.Cancel();
                }
                uploadSuccessfully = false;
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(32275), ex.Message);
            }
            finally
            {
                // The copy count is refreshed in finally, so it runs after an upload, a print or a
                // failure.
                _presenter.UpdateNumberCopies(modelToPrint);

                if (upload != null && !upload.IsCancellationRequested)
                {
                    upload.Cancel();
                }

                upload.Dispose();
            }

            AfterPrint?.Invoke(this, new EventArgs());

            // A success message appears only when the user did not decline the upload, a print
            // layout was found and no exception occurred.
            if (uploadSuccessfully)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Information, Language.Translate(40104), Language.Translate(36149));
            }
        }

        /// <summary>
        /// Prints a receipt picked in POS mode. It follows the same config-or-dialog pattern as
        /// sales documents, but without confirmation prompts.
        /// </summary>
        private void PrintReceiptDocument(ReceiptDocument receiptDocument)
        {
            PrintLayoutOptsRequestEventArgs e2 = null;

            var ListDocPrintConfigs = TerminalConfiguration.ListDocPrintConfig.ListPrintConfig.FindAll(x => x.DocId == receiptDocument.Type);
            bool somethingPrinted = false;

            receiptDocument.SetDemoEntity();

            try
            {
                if (ListDocPrintConfigs.Count == 0)
                {
                    // Without a terminal config, receipts print only when the receipt type has
                    // copies configured; the Instances value is passed to the options request.
                    if (receiptDocument.TypeEntity.Instances > 0)
                    {
                        e2 = MainWindowViewModel.OnPrintLayoutOptsRequest(typeof(ReceiptDocument), receiptDocument, this, receiptDocument.TypeEntity.Instances, null);

                        if (e2.Handled)
                        {
                            foreach (PrintLayoutOpt item in e2.PrintLayoutOpts)
                            {
                                PrintReceiptDocument(receiptDocument, item, out var printedDoc);
                                somethingPrinted |= printedDoc;
                            }
                        }
                    }
                }
                else
                {
                    LayoutPresenter _layoutPresenter = new LayoutPresenter();
                    List<DocPrintConfig> TempListDocPrintConfigs = new List<DocPrintConfig>();

                    foreach (DocPrintConfig item in ListDocPrintConfigs)
                    {
                        // repeat starts at 1, so the loop body runs once per config.
                        int repeat = 1;
                        e2 = null;

                        while (repeat > 0)
                        {
                            // ShowScreen configs are gathered for one options dialog. The others
                            // print directly with their layout and no HTML layout.
                            if (item.ShowScreen)
                            {
                                TempListDocPrintConfigs.Add(item);
                            }
                            else
                            {
                                Layout layout = _layoutPresenter.GetLayout(item.LayoutId);
                                var layoutOpt = new PrintLayoutOpt(item, layout, null);
                                PrintReceiptDocument(receiptDocument, layoutOpt, out var printedDoc);
                                somethingPrinted |= printedDoc;
                            }
                            repeat--;
                        }
                    }

                    if (TempListDocPrintConfigs.Count > 0)
                    {
                        e2 = MainWindowViewModel.OnPrintLayoutOptsRequest(typeof(ReceiptDocument), this, TempListDocPrintConfigs, null);

                        if (e2.Handled)
                        {
                            foreach (PrintLayoutOpt item in e2.PrintLayoutOpts)
                            {
                                PrintReceiptDocument(receiptDocument, item, out var printedDoc);
                                somethingPrinted |= printedDoc;
                            }
                        }
                    }
                }

                if (somethingPrinted)
                {
                    ReceiptDocumentProvider provider = new ReceiptDocumentProvider();
                    // The count is incremented in memory before it is saved, so NumbersCopies 2
                    // becomes 3 both on the object and in storage.
                    provider.SetNumbersCopies(receiptDocument.Type, receiptDocument.Series, receiptDocument.Number, ++receiptDocument.NumbersCopies);
                }
            }
            catch (Exception ex)
            {
                string caption = Language.Translate(30393);
                MessageDispatcher.Show(caption + ": " + ex.Message, caption, MessageButton.OK, MessageImage.Error, MessageResult.OK);
            }
        }


        #endregion
    }
}
