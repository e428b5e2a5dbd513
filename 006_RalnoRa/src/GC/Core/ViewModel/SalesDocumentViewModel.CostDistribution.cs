/*
 * The partial SalesDocumentViewModel handles commands on the current sales document: importing an
 * NFCe purchase file in the background, distributing document and shipment costs through a wizard,
 * reversing that distribution and rebuilding cost prices, showing a stock deviation report,
 * exporting a CIUS-PT UBL XML with an optional PDF attachment, and requesting the Swift import
 * view. Most commands read _presenter.CurrentDocument and reload it through the presenter after a
 * change, then raise ShowWarningText and WarningText so bound views refresh. The reversal command
 * shares _cancelTokenReverseDistributeCosts with its completion path, which closes the waiting
 * dialog only after the document has been reloaded.
 */
using HtmlAgilityPack;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Data;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.Utils;
using RalnoRa.GC.Printing;
using RalnoRa.GC.Reports;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils.Printing;
using RalnoRa.ViewModel;
using EDocumentType = RalnoRa.Entities.EDocumentType;

using RalnoRa.GC.Core.Model;

namespace RalnoRa.GC.Core.ViewModel
{
    public partial class SalesDocumentViewModel : ViewModelBase<ItemTransactionDocument>, IDataErrorInfo, ISubscriber, ICachedViewModel
    {
        private void ImportNFCePurchaseFile(CommandParameter obj)
        {
            // The import is refused while the active protection has expired, before any file
            // dialog is shown.
            if (SolroMex.IsActiveProtectionExpired)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(32290), SolroMex.GetActiveProtectionRestrictionMessage());
                return;
            }

            FileChooserEventArgs args = new FileChooserEventArgs(FileChooserEventArgs.FileChooserAction.Open);
            args.Title = Language.Translate(38721);

            // Any Action other than "xml" or "csv" leaves Filter unset, so the dialog opens with
            // its default filter.
            if (obj.Action == "xml")
                args.Filter = $"{Language.Translate(38722)} (.xml)|*.xml|{Language.Translate(38724)} (*.*)|*.*";
            else if (obj.Action == "csv")
                args.Filter = $"{Language.Translate(38723)} (.csv)|*.csv|{Language.Translate(38724)} (*.*)|*.*";

            if (MainWindowViewModel.ShowFileChooserDialogWithResult(this, args).DialogResult == RalnoRa.GC.Core.ViewModel.DialogResult.OK)
            {
                // The waiting dialog stays open until its token is cancelled in the completion
                // handler, whatever the outcome.
                System.Threading.CancellationTokenSource tokenSource = MessageDispatcher.ShowWaitingDialog("A carregar o ficheiro XML", true);
                // Assigned on the worker thread and read only in RunWorkerCompleted, which runs
                // after DoWork has finished.
                FunctionResponse response = null;

                BackgroundWorker bw = new BackgroundWorker();

                bw.DoWork += (a, b) =>
                {
                    response = _presenter.SalesManager.ImportNFCePurchaseFile(args.Filename);
                };
                // Inside this handler args is the completion event data, not the file chooser
                // arguments declared above.
                bw.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs args) =>
                {
                    tokenSource.Cancel();
                    // An exception thrown by the import in DoWork reaches this point as args.Error
                    // instead of propagating.
                    if (args.Error != null)
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(37797),
                                            Language.Translate(38725) + args.Error.Message);
                    }
                    else
                    {
                        if (response != null && response.ErrorList.Count > 0)
                            response.ShowErrorMessage(true);
                    }

                    // The detail selection and property refresh run on both the error and success
                    // paths.
                    SelectNewDetail();
                    RaiseProperties();
                };

                bw.RunWorkerAsync();
            }
        }

        private void DistributeCosts(CommandParameter obj)
        {
            // Documents whose cashier flow is None are rejected with a message, because there is
            // no flow to which costs could be applied.
            if (CurrentDocument.CashierFlow == (int)StockFlow.None)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(41776), Language.Translate(45816));
                return;
            }

            // An unsaved document is ignored silently, since the verification below needs its
            // stored identifier and Guid.
            if (IsNew)
                return;

            FunctionResponse res = new SalesDocumentProvider().VerifyDistributeCostsToDocument(
                _presenter.CurrentDocument.DocumentIdentifier, _presenter.CurrentDocument.Guid, true);

            if (!res.Success)
            {
                res.ShowErrorMessage();
                return;
            }

            DistributeCostsEventArgs args = new DistributeCostsEventArgs();
            args.OrginDocumentGuid = _presenter.CurrentDocument.Guid;
            args.Details = new ObservableCollection<SalesDocumentDetail>();
            // TotalDocumentCost is the net total of the whole document, shipment-cost lines
            // included.
            args.TotalDocumentCost = _presenter.CurrentDocument.TotalNetAmount;

            // Lines without an item or key are skipped, shipment-cost lines only add to
            // TotalShipmentCost, and every other line is passed as a clone. Example: item lines of
            // 100 and 50 plus a shipment line of 20 give two details and TotalShipmentCost 20.
            foreach (SalesDocumentDetail det in _presenter.CurrentDocument.Details)
            {
                if (det.Item != null && !string.IsNullOrEmpty(det.ItemKeyId))
                {
                    if (det.Item.ItemType == (int)ItemType.ShipmentCosts)
                    {
                        args.TotalShipmentCost += det.TotalNetAmount;
                        continue;
                    }

                    args.Details.Add(det.Clone());
                }
            }

            // When no wizard manager is registered under this name, the command ends without
            // effect.
            var wizardManager = Services.WizardFactoryService.GetService("DistributeCostsWizardManager");

            if (wizardManager != null)
            {
                // Option choice: Action "ShipmentCosts" forces ShipmentCosts, otherwise a positive
                // shipment total gives Both and zero gives DocumentCosts; with the 20 above and no
                // action, Both is chosen.
                wizardManager.ShowManager(out List<object> controls, new object[] {
                    obj != null && obj.Action == "ShipmentCosts" ? DistributeCostsWizardOption.ShipmentCosts :
                    args.TotalShipmentCost > 0 ? DistributeCostsWizardOption.Both : DistributeCostsWizardOption.DocumentCosts,
                    args });

                // The document is reloaded after the wizard returns so the view shows the costs as
                // the wizard stored them.
                _presenter.LoadSalesDocument(_presenter.CurrentDocument.Type, _presenter.CurrentDocument.Series, _presenter.CurrentDocument.Number);

                RaisePropertyChanged(nameof(ShowWarningText));
                RaisePropertyChanged(nameof(WarningText));
            }
        }

        private void ReverseDistributeCosts(CommandParameter obj)
        {
            // Nothing happens unless the document currently has distributed costs, and the user
            // must confirm with Yes.
            if (_presenter.SalesManager.DocumentHasDistributeCosts)
            {
                MessageResult dlgr = MessageDispatcher.Show(Language.Translate(42362),
                    Language.Translate(42361),
                                                           MessageButton.YesNo, MessageImage.Question, MessageResult.Yes);

                if (dlgr == MessageResult.Yes)
                {
                    // Kept in a field because the dialog may be closed later by the rebuild
                    // completion handler rather than here.
                    _cancelTokenReverseDistributeCosts = MessageDispatcher.ShowWaitingDialog(Language.Translate(42363), true);
                    new SalesDocumentProvider().ReverseDistributeCosts(_presenter.CurrentDocument.Guid);

                    // After reversal, the affected item keys decide the path: with keys, last and
                    // average cost prices are rebuilt asynchronously and the refresh waits for
                    // completion; with none, the refresh runs at once.
                    List<string> ikeyIdList = new SalesDocumentProvider().GetAllItemKeyIdsFromDistributeCosts(_presenter.CurrentDocument.Guid);
                    if (ikeyIdList != null && ikeyIdList.Count > 0)
                    {
                        ItemStockProvider isProvider = new ItemStockProvider();
                        // The handler is attached before the rebuild starts so its completion
                        // cannot be missed.
                        isProvider.RebuildLastAndAverageCostPriceCompleted += isProvider_RebuildLastAndAverageCostPriceCompleted;
                        isProvider.RebuildLastAndAverageCostPrice(ikeyIdList, false);
                    }
                    else
                    {
                        RefreshDocAfterReverseDistributeCosts();
                    }
                }
            }
        }

        /// <summary>
        /// Errors carried in e are not inspected; the document is refreshed whether or not the
        /// rebuild succeeded.
        /// </summary>
        void isProvider_RebuildLastAndAverageCostPriceCompleted(object sender, MultiBackgroundActionsErrorsEventArgs e)
        {
            RefreshDocAfterReverseDistributeCosts();
        }

        /// <summary>
        /// Faz o reload do documento após a reversão da deitribuição de custos
        /// </summary>
        private void RefreshDocAfterReverseDistributeCosts()
        {
            _presenter.LoadSalesDocument(_presenter.CurrentDocument.Type,
                _presenter.CurrentDocument.Series,
                _presenter.CurrentDocument.Number);

            RaisePropertyChanged(nameof(ShowWarningText));
            RaisePropertyChanged(nameof(WarningText));

            // Cancelling the token closes the waiting dialog opened by ReverseDistributeCosts.
            if (_cancelTokenReverseDistributeCosts != null)
            {
                _cancelTokenReverseDistributeCosts.Cancel();
                _cancelTokenReverseDistributeCosts.Dispose();
            }
        }

        private void ShowStockDeviation(CommandParameter obj)
        {
            // The report view is created only when a view factory for ReportViewModel is
            // registered; the current document is cast to StockDocument for the report.
            ViewFactory viewFactory = Services.ViewFactoryService.GetService<ReportViewModel>();
            if (viewFactory != null)
            {
                ReportViewModel viewArt = new ReportViewModel(new StockDeviationReport(_presenter.SalesManager.DetailManager, (StockDocument)_presenter.CurrentDocument));
                viewFactory.CreateOrAppendView(viewArt).Show();
            }
        }


        private void ExportToCiusPT(CommandParameter obj)
        {
            // Only Invoice documents can be exported, and only once saved.
            if (this._presenter.DocumentType != EDocumentType.Invoice)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, "Exportação CIUS-PT", "Não é possível exportar ficheiro XML CIUS-PT para documentos que não sejam de venda.");
                return;
            }

            var doc = ((SalesDocument)this._presenter.CurrentDocument);

            if (doc.IsNew)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, "Exportação CIUS-PT", "Não é possível exportar ficheiro XML CIUS-PT de um documento não gravado.");
                return;
            }

            // User paths are loaded so the save dialog can propose the last CIUS-PT export
            // location.
            ConfigProvider provider = new ConfigProvider();
            UserPaths configs = new UserPaths();
            provider.Fill(configs);

            // Example: type key "FT", series id 2 and number 15 give the name "FT_2_15".
            var fileDocName = string.Format("{0}_{1}_{2}", doc.TypeEntity.KeyId, doc.SeriesEntity.Id, doc.Number);

            var filename = MessageDispatcher.ShowSaveFile(configs.CiusPTDefaultExportPath, fileDocName, "XML|*.xml");

            if (string.IsNullOrWhiteSpace(filename)) return;

            var tokenCancel = MessageDispatcher.ShowWaitingDialog("A exportar CIUS-PT", true);

            // The chosen path becomes the new default only when it differs from the stored one.
            if (configs.CiusPTDefaultExportPath != filename)
            {
                configs.CiusPTDefaultExportPath = filename;

                provider.Save(configs);
            }

            string pdfLayoutName = null;

            // Unless PDF attachment is disabled, the layout comes from the terminal print
            // configuration for this document type, or from the type's default layout when none is
            // configured.
            if (!PublicEntitiesDocumentSubmissionManager.Config.DoNotAttachPdfFile)
            {
                Layout layout = null;
                var docConfigs = IniFile.TerminalConfiguration.ListDocPrintConfig.ListPrintConfig.FindAll(x => x.DocId == doc.Type);
                if (!docConfigs.Any())
                {
                    layout = _layouts.GetDefaultLayout(this._presenter.CurrentDocument.TypeEntity);
                }
                else
                {
                    LayoutPresenter layoutPresenter = new LayoutPresenter();
                    layout = layoutPresenter.GetLayout(docConfigs.First().LayoutId);

                    // For Document layouts whose configured printer is "0", the terminal's
                    // DokTotalPrinter replaces it when positive; this changes the shared
                    // configuration entry.
                    if (layout != null && layout.ContentType == LayoutProjectType.Document && docConfigs.First().Printer == "0" && IniFile.TerminalConfiguration.TerminalMisc.DokTotalPrinter > 0)
                        docConfigs.First().Printer = IniFile.TerminalConfiguration.TerminalMisc.DokTotalPrinter.ToString();
                }

                if (layout != null)
                {
                    // EntityType is filled only when the layout has none, and content is loaded
                    // only when missing.
                    layout.EntityType ??= this.ModelType;
                    if (layout.Content == null)
                    {
                        LayoutProvider layoutProvider = new LayoutProvider();
                        layoutProvider.FillContent(ref layout);
                    }

                    // The PDF is written under the relative tmpInvoices folder, and this path is
                    // later handed to the UBL exporter.
                    pdfLayoutName = Path.Combine("tmpInvoices", fileDocName + ".pdf");
                    PrintEngine.Export(doc, layout, new PrintingSetting()
                    {
                        PrintMode = PrintingMode.Export,
                        LayoutName = pdfLayoutName
                    });
                }
                else
                {
                    // Without a layout, the dialog is closed and the export stops before any XML
                    // is produced.
                    tokenCancel.Cancel();
                    MessageDispatcher.ViewMessage(ViewMessageImage.Error, "Exportação CIUS-PT", "Não foi encontrado nenhum layout de para poder continuar com a exportação");
                    return;
                }
            }

            // pdfLayoutName stays null when PDF attachment is disabled.
            var ublResponse = RalnoRa.Utils.UblExporter.Export((SalesDocument)CurrentDocument, pdfLayoutName);

            tokenCancel?.Cancel();
            if (!ublResponse.Success)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, ("Exportação CIUS - PT"), "Não foi possível exportar o ficheiro: \n" + ublResponse.GetErrorMessage());
                return;
            }

            // The XML is written only after a successful export, replacing any existing file at
            // that path.
            File.WriteAllText(filename, ublResponse.ResponseData);

            MessageDispatcher.ViewMessage("CIUS-PT", Language.Translate(41337));
        }

        #region Swift Import

        private void OpenSwiftImport(CommandParameter obj)
        {
            // The same protection check as the NFCe import; when it passes, only the event is
            // raised, so subscribers must open the import view.
            if (SolroMex.IsActiveProtectionExpired)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(32290), SolroMex.GetActiveProtectionRestrictionMessage());
                return;
            }

            ShowSwiftImportRequest?.Invoke(this, EventArgs.Empty);
        }

        #endregion
    }
}
