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

namespace RalnoRa.GC.Core.ViewModel
{
    public partial class SalesDocumentViewModel : ViewModelBase<ItemTransactionDocument>, IDataErrorInfo, ISubscriber, ICachedViewModel
    {
        public event System.EventHandler<DocumentImportPreviewEventArgs> ShowDocumentImportPreviewView;

        partial void AddDocumentImportMenu(MenuGroup group)
        {
            group.Items.Add(CreateMenuButton("ImportInvoiceFromPDFOrImage", Language.Translate(46927), "ImportInvoiceFromPDFOrImage", "16x16/import.png", "32x32/import.png", ImportInvoiceFromPDFOrImage));
            group.Items.Add(CreateMenuButton("ImportInvoiceFromQRCode", Language.Translate(46929), "ImportInvoiceFromQRCode", "16x16/qrcode.png", "32x32/qrcode.png", ImportInvoiceFromQRCode));
        }

        #region Supplier documents import

        /// <summary>
        /// Importa uma fatura de compra através do nosso parser PDF ou IMAGE
        /// </summary>
        private void ImportInvoiceFromPDFOrImage(CommandParameter obj)
        {
            IADocumentImportCancellationToken cts = null;
            try
            {
                if (!ValidateIAImporterPreConditions())
                    return;

                // A null Action gives a null type, which falls to the default branch and does
                // nothing.
                string type = obj.Action?.ToLower().Trim();
                Func<string[], IADocumentImportCancellationToken, Task> importerFunction;
                string[] filenames;

                switch (type)
                {
                    case "pdf":
                        importerFunction = ImportInvoiceFromPDFAsync;
                        filenames = ShowFileChooser(type);
                        break;
                    case "image":
                        importerFunction = ImportInvoiceFromImagesAsync;
                        filenames = ShowFileChooser(type);
                        break;
                    case "importviascanner":

                        importerFunction = ImportInvoiceFromImagesAsync;

                        var importScannerArgs = new ShowScannerRequestEventArgs();
                        ShowScannerRequest?.Invoke(this, importScannerArgs);

                        // An empty file name means the scan produced no file, so the import stops.
                        if (string.IsNullOrWhiteSpace(importScannerArgs.Filename))
                            return;

                        filenames = new string[] { importScannerArgs.Filename };
                        break;
                    default:
                        return;
                }

                cts = _documentImporterManager.CancellationTokenManager.Create(null, null);
                // The cancel button on the waiting dialog cancels the import token.
                cts.SetCancellationTokenSource(MessageDispatcher.ShowWaitingDialogWithCancelOp(() =>
                {
                    cts.Cancel();
                }, Language.Translate(46928), true));

                // The returned task is not awaited. Each importer catches and logs its own errors
                // and releases the token in its finally block, so the catch below only sees
                // failures raised before the importer is called.
                importerFunction(filenames, cts);
            }
            catch (Exception ex)
            {
                Log.Write(ex);

                // On failure the token is cancelled and removed so the manager does not keep a
                // dead operation.
                if (cts != null)
                {
                    cts.Cancel();
                    _documentImporterManager.CancellationTokenManager.Remove(cts.OperationId);
                }

                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33749), ex.Message);
            }
        }

        /// <summary>
        /// Importa um PDF de fatura de compra através do nosso parser PDF
        /// </summary>
        private async Task ImportInvoiceFromPDFAsync(string[] fileNames, IADocumentImportCancellationToken waitingDialogCancellationToken)
        {
            try
            {
                // Only the first file is used; the PDF file chooser disallows multiselect.
                var invoicePdfFileResponse = await _documentImporterManager.ImportInvoicePDFFileAsync(fileNames[0], waitingDialogCancellationToken);

                // With a null token the comparison yields null rather than false, so the preview
                // is skipped both when the token is missing and when the user cancelled.
                if (waitingDialogCancellationToken?.IsCancellationRequested == false)
                    RequestIaDocumentImport(invoicePdfFileResponse, waitingDialogCancellationToken);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
            finally
            {
                // Runs on success, failure and cancellation alike. It closes the waiting dialog
                // and drops the token from the manager.
                if (waitingDialogCancellationToken != null)
                {
                    waitingDialogCancellationToken.Cancel();
                    _documentImporterManager.CancellationTokenManager.Remove(waitingDialogCancellationToken.OperationId);
                }
            }
        }

        /// <summary>
        /// Importa uma fatura de compra através do nosso parser de imagens
        /// </summary>
        private async Task ImportInvoiceFromImagesAsync(string[] filenames, IADocumentImportCancellationToken waitingDialogCancellationToken)
        {
            try
            {
                var invoicePdfFileResponse = await _documentImporterManager.ImportInvoiceImagesFileAsync(filenames, waitingDialogCancellationToken);

                if (waitingDialogCancellationToken?.IsCancellationRequested == false)
                    RequestIaDocumentImport(invoicePdfFileResponse, waitingDialogCancellationToken);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
            finally
            {
                if (waitingDialogCancellationToken != null)
                {
                    waitingDialogCancellationToken.Cancel();
                    _documentImporterManager.CancellationTokenManager.Remove(waitingDialogCancellationToken.OperationId);
                }
            }
        }

        private string[] ShowFileChooser(string type)
        {
            var args = new FileChooserEventArgs(FileChooserEventArgs.FileChooserAction.Open)
            {
                Title = Language.Translate(46801),
                AllowMultiselect = true,
                FileNames = Array.Empty<string>()
            };

            switch (type)
            {
                case "pdf":
                    args.Filter = $"{Language.Translate(46802)} (.pdf)|*.pdf";
                    args.AllowMultiselect = false;
                    break;
                case "image":
                    args.Filter = $"{Language.Translate(46802)} (.jpg, .jpeg, .png)|*.jpg;*.jpeg;*.png";
                    break;
                default:
                    // An unknown type or a cancelled dialog yields an empty array, never null.
                    return Array.Empty<string>();
            }

            if (MainWindowViewModel.ShowFileChooserDialogWithResult(this, args).DialogResult != RalnoRa.GC.Core.ViewModel.DialogResult.OK)
                return Array.Empty<string>();

            // With multiselect the selection comes from FileNames, otherwise from the single
            // Filename.
            return args.AllowMultiselect ? args.FileNames : new[] { args.Filename };
        }

        /// <summary>
        /// Valida se o utilizador está autenticado no motor IA e se o documento atual pode ser preenchido
        /// </summary>
        private bool ValidateIAImporterPreConditions()
        {
            if (GlobalVars.GlobalImporterSettings == null || string.IsNullOrEmpty(GlobalVars.GlobalImporterSettings.Token))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(37797), Language.Translate(46871));
                return false;
            }

            if (!GlobalVars.GlobalXConfigBE.OtherConfigurations.ItemAutoCreationSettings.Active)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(37797), Language.Translate(46931));
                return false;
            }

            // A saved document with any paid amount cannot be filled. A new document passes even
            // if PaidAmount is above zero.
            if (_presenter.SalesManager.CurrentDocument.PaidAmount > 0 && !_presenter.SalesManager.CurrentDocument.IsNew)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(37797), Language.Translate(38348));
                return false;
            }

            // The document must hold exactly one detail line with no item, which is the blank
            // starting line. Any real line blocks the import here.
            if (_presenter.SalesManager.CurrentDocument.Details.Count != 1 || !string.IsNullOrWhiteSpace(_presenter.SalesManager.CurrentDocument.Details[0].ItemKeyId))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(37797), Language.Translate(47038));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Importa uma fatura de compra através do QR Code da fatura
        /// Abre uma janela para o utilizador inserir o PIN de acesso e ligar ao nosso serviço remoto que extrai os dados do QR Code
        /// </summary>
        private void ImportInvoiceFromQRCode(CommandParameter obj)
        {
            IADocumentImportCancellationToken cts;
            try
            {
                if (!ValidateIAImporterPreConditions())
                    return;

                using (var qrCodeDataModel = new DocumentImporterIAViewModel(_documentImporterManager))
                {
                    var factory = Services.ViewFactoryService.GetService(qrCodeDataModel.ModelType);

                    if (factory == null)
                        return;

                    if (!factory.IsDialog)
                        return;

                    // The method returns right after connecting and does not wait for the invoice.
                    // The waiting dialog stays open until the operation ends or the user cancels.
                    factory.ShowDialog(qrCodeDataModel);

                    // If the user closed the dialog without connecting, nothing else happens.
                    if (!qrCodeDataModel.ConnectedToChannel)
                        return;

                    // The token carries the channel id. Its cancel action ends the remote
                    // operation instead of only cancelling the token.
                    cts = _documentImporterManager.CancellationTokenManager.Create(null, qrCodeDataModel.ChannelId);
                    cts.SetCancellationTokenSource(MessageDispatcher.ShowWaitingDialogWithCancelOp(() =>
                    {
                        _documentImporterManager.EndOperation(cts.OperationId);
                    }, Language.Translate(46928), true));
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33749), ex.Message);
            }
        }

        private void SalesManager_ImportAuditFileProgress(object sender, ProgressBarEventArgs e)
        {
            ProgressBarImportRequest?.Invoke(this, e);
        }

        /// <summary>
        /// Faz a limpeza de subscriçoes e pedidos de fecho do channel connection
        /// </summary>
        public void CleanupImportProcess()
        {
            ProgressBarImportCloseRequest?.Invoke(this, EventArgs.Empty);

            // Removing a handler that is not subscribed has no effect, so this cleanup can run
            // more than once.
            _presenter.SalesManager.ImportAuditFileProgress -= SalesManager_ImportAuditFileProgress;

            _documentImporterManager.RequestCloseChannelConnection?.Invoke(this, EventArgs.Empty);
        }

        public void RequestIaDocumentImport(RalnoRa.Entities.IAInvoiceImporter.Response<ItemRequestEventArgs> response, IADocumentImportCancellationToken waitingDialogCancellationToken)
        {
            if (!response.Success)
            {
                // The waiting dialog is closed before the error message is shown.
                waitingDialogCancellationToken?.Cancel();
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(41776), response.Message);
                return;
            }

            RequestIaDocumentImport(response.Data, waitingDialogCancellationToken);

            waitingDialogCancellationToken?.Cancel();
        }

        /// <summary>
        /// Processa os eventos que emitem quando um novo documento é recebido por um módulo remoto que extrai uma fatura de compra (IA)
        /// </summary>
        private void RequestIaDocumentImport(ItemRequestEventArgs eventArgs, IADocumentImportCancellationToken waitingDialogCancellationToken)
        {
            // The import's progress goes to the progress bar until CleanupImportProcess.
            _presenter.SalesManager.ImportAuditFileProgress += SalesManager_ImportAuditFileProgress;
            try
            {
                // An invoice with no detail lines is ignored, and the finally block still cleans
                // up.
                if (eventArgs.InvoiceFile.Details.Count == 0)
                    return;

                if (!ShowDocumentImportPreview(eventArgs, out ItemTransactionDocument document, waitingDialogCancellationToken))
                    return;

                SwiftImportDocument swiftInvoice = eventArgs.InvoiceFile;

                // The same blank-document test as in ValidateIAImporterPreConditions is repeated
                // here because the invoice arrives after that check. If the document now has
                // lines, the import may still append to it, but only when the supplier VAT
                // matches, the tax-included mode matches and the imported header discount is zero.
                if (_presenter.SalesManager.CurrentDocument.Details.Count != 1 || !string.IsNullOrWhiteSpace(_presenter.SalesManager.CurrentDocument.Details[0].ItemKeyId))
                {
                    // Both VAT numbers are trimmed and compared case-insensitively; a mismatch
                    // stops the import without touching the document.
                    if (!_presenter.SalesManager.CurrentDocument.Entity.Vat.Trim().Equals(swiftInvoice.DocumentIssuer.Vat.Trim(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(41776), Language.Translate(46835));
                        return;
                    }

                    FunctionResponse response = new FunctionResponse(true);
                    // Success starts true, so this general message is shown only together with at
                    // least one of the specific errors added below.
                    response.AppendError(Language.Translate(39725) + Language.Translate(47038));

                    if (HasTaxIncludedPrices != document.HasTaxIncludedPrices)
                    {
                        response.Success = false;
                        response.AppendError(Language.Translate(47037, Language.Translate(33775)));
                    }

                    if (document.HeaderDiscountAmount > 0)
                    {
                        response.Success = false;
                        response.AppendError(Language.Translate(47039));
                    }

                    if (!response.Success)
                    {
                        response.ShowErrorMessage(true);
                        return;
                    }
                }

                _presenter.SalesManager.SetEntity(document.Entity, true);

                HasTaxIncludedPrices = document.HasTaxIncludedPrices;
                CreateDate = swiftInvoice.Date;

                if (document.PaymentMode != null)
                {
                    // PaymentModeId is a position in PaymentModeList, not the mode's Id. FindIndex
                    // yields -1 when the imported mode is not in the list.
                    PaymentModeId = PaymentModeList.FindIndex(payMode =>
                        payMode.Id == document.PaymentMode.Id);
                }
                else if (document.DueDate != default(DateTime))
                {
                    DueDate = document.DueDate;
                }

                _presenter.CurrentDocument.ExtraDocReference = swiftInvoice.DocReference;
                _presenter.SalesManager.AppendDetailLines(document.Details, false, true);

                HeaderDiscountAmount = document.HeaderDiscountAmount;

                RaisePropertyChanged(nameof(Details));
                RaisePropertyChanged(nameof(AllowMasterDetail));
                RaisePropertyChanged(nameof(CanChangeTaxCalculationType));
                RaisePropertyChanged(nameof(ExtraDocReference));
            }
            catch (Exception ex)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(41776), ex.Message);
            }
            finally
            {
                // Runs even on the early returns, such as no detail lines or a rejected preview,
                // so the remote operation is always ended and the progress bar closed.
                if (waitingDialogCancellationToken != null)
                    _documentImporterManager.EndOperation(waitingDialogCancellationToken.OperationId);

                CleanupImportProcess();
            }
        }

        private bool ShowDocumentImportPreview(ItemRequestEventArgs eventArgs, out ItemTransactionDocument finalDocument, IADocumentImportCancellationToken waitingDialogCancellationToken)
        {
            // The preview works on its own SalesDocumentViewModel of the same document type with
            // StockFlow.None. The current document is only changed after the user confirms.
            using var documentPreview = new DocumentImportPreviewViewModel(new SalesDocumentViewModel((EDocumentType)_presenter.CurrentDocument.TypeEntity.DocumentType, string.Empty, StockFlow.None, false, null, false));

            var documentSetExtraParameters = new DocumentImportPreviewViewModelSetDocumentExtraParameters()
            {
                DocType = (EDocumentType)_presenter.CurrentDocument.TypeEntity.DocumentType,
                CurrentDocumentSerie = _presenter.CurrentDocument.Series,
                CurrentDocumentType = _presenter.CurrentDocument.TypeEntity.Id,
                WarehouseId = _presenter.SalesManager.DefaultWarehouseId,
            };

            documentPreview.SetDocument(eventArgs, documentSetExtraParameters);

            var args = new DocumentImportPreviewEventArgs(documentPreview);

            // The waiting dialog is closed before the preview opens so it does not sit over it.
            waitingDialogCancellationToken?.Cancel();

            ShowDocumentImportPreviewView?.Invoke(this, args);

            // The out value is assigned whatever the preview result, because the out parameter
            // must be set on every path.
            finalDocument = documentPreview.SalesDocViewModel.PresenterRetail.CurrentDocument;

            if (args.Result)
            {
                // Settings are written only when at least one of the five preview options differs
                // from the global values.
                if (documentPreview.AttachDigitalArchiveFiles != GlobalVars.GlobalImporterSettings.AttachImportedFilesToDigititalArchive ||
                    documentPreview.UseIncomingDescription != GlobalVars.GlobalImporterSettings.UseIncomingDescription ||
                    documentPreview.ChangePriceWhenChangingProduct != GlobalVars.GlobalImporterSettings.ChangePriceWhenChangingProduct ||
                    documentPreview.ChangeTaxRateWhenChangingProduct != GlobalVars.GlobalImporterSettings.ChangeTaxRateWhenChangingProduct ||
                    documentPreview.SearchDocumentForTheSupplierSKU != GlobalVars.GlobalImporterSettings.SearchDocumentForTheSupplierSKU)
                {
                    // The stored configuration is loaded first so that fields not shown in the
                    // preview keep their saved values. The global copy is then replaced so later
                    // imports see the change.
                    var importerSettings = new IADocumentImporter();
                    var configProvider = new ConfigProvider();
                    configProvider.Get(importerSettings);

                    importerSettings.AttachImportedFilesToDigititalArchive = documentPreview.AttachDigitalArchiveFiles;
                    importerSettings.UseIncomingDescription = documentPreview.UseIncomingDescription;
                    importerSettings.ChangePriceWhenChangingProduct = documentPreview.ChangePriceWhenChangingProduct;
                    importerSettings.ChangeTaxRateWhenChangingProduct = documentPreview.ChangeTaxRateWhenChangingProduct;
                    importerSettings.SearchDocumentForTheSupplierSKU = documentPreview.SearchDocumentForTheSupplierSKU;

                    configProvider.Save(importerSettings);
                    GlobalVars.SetGlobalIAImporterSettings(importerSettings);
                }

                // Source files are attached only when the user confirmed the preview and kept the
                // attach option on.
                if (documentPreview.AttachDigitalArchiveFiles)
                {
                    foreach (var fileName in eventArgs.FilePaths)
                        _presenter.SalesManager.AttachDigitalArchiveFile(fileName, Language.Translate(47059), "XD.IA");
                }
            }

            return args.Result;
        }

        private void RequestOnInvoiceReceived(RalnoRa.Entities.IAInvoiceImporter.Response<ItemRequestEventArgs> response, IADocumentImportCancellationToken cts)
        {
            // The waiting dialog is closed before the response is handed to subscribers.
            cts?.Cancel();
            OnRequestIaDocumentImport?.Invoke(this, response);
        }
        #endregion
    }
}
