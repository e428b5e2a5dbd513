/*
 * Runs the Brazilian fiscal step of invoicing: it sends the current invoice to whichever fiscal
 * service the document type and the active services select (NFe, NFSe, SAT or NFCe), or to none.
 * Setup must run first, because Execute reads only the engine properties that Setup caches.
 * Execute always publishes a fresh NfeProperties with a null Document before branching, and fills
 * it only when an NFe or NFSe send returns a document. The SAT and NFCe paths instead change the
 * shared invoice header in place. Problems are reported by throwing; every path that returns gives
 * the default success response.
 */
using System;
using System.Drawing.Imaging;
using System.Linq;
using RalnoRa.Business;
using RalnoRa.Business.Brazil;
using RalnoRa.Business.Brazil.SAT;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil;
using RalnoRa.Entities.Brazil.NFCe.Elements;
using RalnoRa.Entities.Brazil.NFe.Messages;
using RalnoRa.Entities.Brazil.NFSe.Messages;
using RalnoRa.Entities.Brazil.NFSe.SchemaClasses.SP;
using RalnoRa.Utils;
using XRest.LR_Business.InvoiceGeneration;
using XRest.LR_Entity.InvoiceGeneration;
using XRest.UI_Forms.Brazil;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    public class ProcessBrazilianFiscalDevices : IInvoiceStep
    {
        /// <summary>
        /// All four fields are assigned only in Setup, and Execute uses them without null checks.
        /// </summary>
        private InvoiceCounterProperties _counterProperties;
        private BoardInvoiceDetails _invoiceDetails;
        private XRestInvoiceProperties _properties;
        private IInvoicingEngine _context;

        public string Identifier => nameof(ProcessBrazilianFiscalDevices);

        public void Setup(IInvoicingEngine context)
        {
            _context = context;
            _properties = context.GetProperties<XRestInvoiceProperties>();
            _invoiceDetails = context.GetProperties<BoardInvoiceDetails>();
            _counterProperties = context.GetProperties<InvoiceCounterProperties>();
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            var response = InvoicingEngineResponses.DefaultSuccess();
            var nfeProperties = new NfeProperties { Document = null };
            _context.SetProperties(nfeProperties);
            // In demo mode nothing is sent, and the NfeProperties published above keeps a null
            // Document.
            if (SolroMex.IsBRDemo)
            {
                return response;
            }
            if (_properties.DocumentType.KeyId == "NFE" || _properties.DocumentType.KeyId == "NC")
            {
                if (NFeBO.IsActive)
                {
                    if (!_properties.FromExternalDevice)
                    {
                        ItemsSelectionWT.GetInstance().SetTotalValue("Comunicando NFe...", 12, _properties.DbContext);
                        // Drains pending GTK events so the status text set above is painted before
                        // the send call runs on this thread.
                        while (Gtk.Application.EventsPending())
                            Gtk.Application.RunIteration();
                    }
                    // The global CFOP is handed to the sender and then cleared to 0 after the
                    // send, even when the send returns null; an exception from Send skips the
                    // reset.
                    NFeBO.NextCFOP = GlobalVars.CFOP;
                    NFeDelivery4 deliveryDelivery = NFeBO.Send(_properties.DbContext,
                        _invoiceDetails.InvoiceHeader, _invoiceDetails.InvoiceDetails);
                    // Only the first returned document is kept; a null or empty delivery leaves
                    // Document null.
                    if (deliveryDelivery != null && deliveryDelivery.Documents != null && deliveryDelivery.Documents.Count > 0)
                    {
                        nfeProperties.Document = deliveryDelivery.Documents[0];
                    }
                    GlobalVars.CFOP = 0;
                }
                else
                {
                    // With NFe inactive, an active fiscal printer lets the step pass without
                    // sending anything here.
                    if (!FiscalPrinterBO.IsActive)
                    {
                        throw new Exception($"Foi selecionado um tipo de documento NFE, mas o serviço de NFE está desativado. Por favor verifique.");
                    }
                }
            }
            else if (NFeBO.IsActive && _properties.Customer.DocumentType == 0 && _properties.DocumentType.KeyId != "NFE")
            {
                throw new Exception($"Não foi selecionado o tipo de documento apropriado para este cliente. Deve ser usado o tipo NFE.");
            }

            else if (_properties.DocumentType.KeyId == "NFS")
            {
                if (NFSeBO.IsActive)
                {
                    string discriminacaoServico = null;
                    // Only UF code 35 is accepted; every other state throws before anything is
                    // sent.
                    if (GlobalVars.GlobalBrazilFiscalConfig.UFCode != 35)
                    {
                        throw new Exception($"Foi selecionado o tipo de documento NFSe, mas o serviço de NFSe não está disponível neste estado ainda.");
                    }
                    NFSeDelivery deliveryNFSe;
                    if (!_properties.FromExternalDevice)
                    {
                        ItemsSelectionWT.GetInstance().SetTotalValue("Comunicando NFSe...", 12, _properties.DbContext);
                        while (Gtk.Application.EventsPending())
                            Gtk.Application.RunIteration();
                        // The one-line, service-only checks and the description prompt run only
                        // for interactive sales; invoices from an external device skip them and
                        // send with a null discrimination.
                        if (_invoiceDetails.InvoiceDetails.Count != 1)
                        {
                            throw new Exception($"Infelizmente, a NFSe só suporta o lançamento de um serviço, em uma quantidade. Sugerimos que crie um serviço específico com o valor pretendido ou com o valor variável.");
                        }
                        // Single throws if the item key matches no item in the global list, or
                        // more than one.
                        var detailItem = GlobalVars.GlobalListItemBE.Single(o => o.KeyId == _invoiceDetails.InvoiceDetails[0].ItemKeyId);
                        // A non-empty ExtraDescription is preferred over the plain Description.
                        var descriptionItem = string.IsNullOrEmpty(detailItem.ExtraDescription) ? detailItem.Description : detailItem.ExtraDescription;
                        if (detailItem.ItemType != (int)ItemType.Service)
                        {
                            throw new Exception($"A NFSe só suporta produtos do tipo \"serviço\".");
                        }
                        // Answering No keeps the discrimination null. Answering Yes requires an
                        // accepted dialog with non-empty text, otherwise emission is cancelled by
                        // throwing.
                        if (MessageDG.ShowQuestionYesNo(WidgetUtil.GetActiveWindow(), "Discriminação de serviço",
                            $"A atual discriminação de serviço é a seguinte:\n{descriptionItem}\n\nPretende personalizá-la para esta nota?") == MessageDG.MessageResponse.Yes)
                        {
                            var customDescription = new ServiceExtraDescriptionUI("Discriminação de serviço", descriptionItem, WidgetUtil.GetActiveWindow());
                            customDescription.ExtraDescriptionText = descriptionItem;
                            if (customDescription.Run() == (int)Gtk.ResponseType.Accept && !string.IsNullOrEmpty(customDescription.ExtraDescriptionText))
                            {
                                discriminacaoServico = customDescription.ExtraDescriptionText;
                            }
                            else
                            {
                                throw new Exception($"NFSe - Emissão cancelada, a seu pedido.");
                            }
                        }
                    }

                    deliveryNFSe = NFSeBO.Send(_properties.DbContext,
                    _invoiceDetails.InvoiceHeader, _invoiceDetails.InvoiceDetails, discriminacaoServico);
                    // Only a delivery with a Document is converted through ToBasic and published
                    // to later steps.
                    if (deliveryNFSe != null && deliveryNFSe.Document != null)
                    {
                        nfeProperties.Document = deliveryNFSe.ToBasic();
                    }
                }
                else
                {
                    if (!FiscalPrinterBO.IsActive)
                    {
                        throw new Exception($"Foi selecionado um tipo de documento NFS, mas o serviço de NFSe está desativado. Por favor verifique.");
                    }
                }
            }
            else // Not NFe, otherwise SAT
            if (!FiscalPrinterBO.IsActive)
            {
                // This runs only when no fiscal printer is active. SAT wins over NFCe when both
                // are active and the document counts as a fiscal sale.
                if (SatFiscalBO.IsActive && _properties.DocumentType.IsFiscalSaleDocument(true))
                {
                    string qrcode = "";
                    string cfe = "";
                    string sat_nCFE = "";
                    using (var satService = new SatFiscalBO(_properties.DbContext))
                    {
                        // On success the outputs carry the QR code, the CFe key and the CFe
                        // number, and the SAT configuration is then loaded into noHelpGenBarcode.
                        if (satService.SellingOnSat(_invoiceDetails.InvoiceHeader,
                                _invoiceDetails.InvoiceDetails, out qrcode, out cfe, out sat_nCFE))
                        {
                            var noHelpGenBarcode = new SatConfigBE();
                            new ConfigProvider(_properties.DbContext).Get(noHelpGenBarcode);
                            // DisableImages skips both the barcode PNG and the QR code file, but
                            // the header fields below are still filled.
                            if (noHelpGenBarcode.DisableImages)
                            {
                                Log.Write("[ItemSelectionWT] O CodBarras não será gerado (DisableImages)");
                            }
                            else
                            {
                                GenerateBarCode128(cfe);
                                satService.SaveQrCodeFile($"CFe{cfe}", noHelpGenBarcode);
                            }
                            // Writes the SAT results onto the shared header; the serial number
                            // comes from the loaded SAT configuration.
                            _invoiceDetails.InvoiceHeader.SatAccessKeyHolder = Function.FormatSatAccessKey(cfe);
                            _invoiceDetails.InvoiceHeader.SatQrcodeHolder = qrcode;
                            _invoiceDetails.InvoiceHeader.SatNumberHolder = noHelpGenBarcode.NumSerie;
                            _invoiceDetails.InvoiceHeader.SatNCFeHolder = sat_nCFE;
                        }
                        else if (!_properties.FromExternalDevice)
                        {
                            MessageDG.ShowInfo(WidgetUtil.GetActiveWindow(), "Sat sem comunicação",
                                "A Venda foi registrada no sistema mas não enviada ao SAT.\n" +
                                "Verifique a comunicação com o aparelho.");
                        }
                    }
                }
                else if (NFCeBO.IsActive)
                {
                    if (!_properties.FromExternalDevice)
                    {
                        ItemsSelectionWT.GetInstance().SetTotalValue("Comunicando NFCe...", 12, _properties.DbContext);
                        while (Gtk.Application.EventsPending())
                            Gtk.Application.RunIteration();
                    }
                    NFCeBO.Send(_properties.DbContext, _invoiceDetails.InvoiceHeader, _invoiceDetails.InvoiceDetails);
                    // Reads back the NFCe records stored for this invoice by its Guid.
                    var saleNFCeList = new SalesNFCeBO(_properties.DbContext).Get(_invoiceDetails.InvoiceHeader.Guid);
                    // With more than one record, the counter and the header number each move up by
                    // one. Every payment detail, and any voucher it holds, is stamped with the new
                    // number, series and type; for example, header 100 becomes 101 everywhere.
                    if (saleNFCeList.Count > 1)
                    {
                        _counterProperties.Counter.Counter++;
                        _invoiceDetails.InvoiceHeader.Number++;
                        // Select changes the existing payment objects in place and returns them,
                        // so ToList rebuilds the list from the same instances.
                        _invoiceDetails.InvoiceHeader.InvoicePaymentDetailsList =
                            _invoiceDetails.InvoiceHeader.InvoicePaymentDetailsList.Select(o =>
                            {
                                o.InvoiceNumber = _invoiceDetails.InvoiceHeader.Number;
                                o.SerieId = _invoiceDetails.InvoiceHeader.SerieId;
                                o.DocumentTypeId = _invoiceDetails.InvoiceHeader.DocumentTypeId;
                                if (o.VoucherPaymentDetail != null)
                                {
                                    o.VoucherPaymentDetail.DocSerieId = _invoiceDetails.InvoiceHeader.SerieId;
                                    o.VoucherPaymentDetail.DocNumber = _invoiceDetails.InvoiceHeader.Number;
                                    o.VoucherPaymentDetail.DocTypeId = _invoiceDetails.InvoiceHeader.DocumentTypeId;
                                }
                                return o;
                            }).ToList();
                    }
                }
            }
            return response;
        }

        /// <summary>
        /// Renders text as a Code 128 barcode PNG, for SAT the CFe key. Each call overwrites
        /// SatBarCode.png under Constant.PathImage.
        /// </summary>
        private void GenerateBarCode128(string text)
        {
            try
            {
                var barCode128 = new iTextSharp.text.pdf.Barcode128
                {
                    CodeType = iTextSharp.text.pdf.Barcode.CODE128,
                    ChecksumText = true,
                    GenerateChecksum = true,
                    StartStopText = true,
                    Code = text
                };

                // The bitmap is halved with integer division, so 301×80 becomes 150×40, then
                // encoded as PNG and written through a handle from File.Create, which truncates
                // any existing file.
                using (SkiaSharp.SKBitmap bm = barCode128.CreateDrawingImage(System.Drawing.Color.Black, System.Drawing.Color.White))
                using (SkiaSharp.SKBitmap bm_scaled = bm.Resize(new SkiaSharp.SKImageInfo(bm.Width / 2, bm.Height / 2), new SkiaSharp.SKSamplingOptions(SkiaSharp.SKFilterMode.Linear)))
                using (SkiaSharp.SKImage image = SkiaSharp.SKImage.FromBitmap(bm_scaled))
                using (SkiaSharp.SKData png = image.Encode(SkiaSharp.SKEncodedImageFormat.Png, 100))
                using (var file = System.IO.File.Create(Constant.PathImage + "SatBarCode.png"))
                {
                    png.SaveTo(file);
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged, so a missing barcode image never aborts the SAT sale.
                Log.Write("[BrasilSAT](GenerateBarcode128) - Error saving satbarcode.png");
                Log.Write(ex);
            }
        }
    }
}
