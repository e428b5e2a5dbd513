/*
 * Builds a PDF receipt for a CFe-SAT sale, then saves it and returns its path. Only the CFe and
 * SAT serial numbers come from the fiscal XML. Amounts, items and the payment type come from the
 * stored document header and bodies. The company details come from license placeholders, and the
 * barcode and QR images are files already on disk. Generate sets the per-call fields, calls
 * GetInstances to load the data and create a new PDF builder, and then appends each section in
 * reading order, because every AddString, AddImage and AddDataTable call adds to the end of the
 * page. If the barcode or QR image is missing, Generate returns that response at once and no PDF
 * is written.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using RalnoRa.Business.Brazil;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil;
using RalnoRa.Entities.Brazil.SAT.XMLModels;
using RalnoRa.Framework;
using RalnoRa.Business;
using RalnoRa.Utils;

namespace XRest.Util
{
    /// <summary>
    /// The fields hold state for one Generate call and are overwritten by the next one, so the
    /// private helpers only work after GetInstances has run for the current document.
    /// </summary>
    public class CFePDFGenerator : BaseBRExtractPDFGenerator
    {
        /// <summary>
        /// Created anew in GetInstances for each document, filled in call order, and written to
        /// disk by Save.
        /// </summary>
        private PDFGenerate2 _pdfGenerate;
        private DocumentHeaderProvider _headerProvider;
        private BRExtractBE _selectedDocument;
        private DocumentHeaderBE _documentHeader;
        private List<DocumentBodyBE> _documentBodies;
        /// <summary>
        /// GetInstances adds a trailing backslash to this if it lacks one, and Save uses it as the
        /// root of the PDF folder.
        /// </summary>
        private string _satSaveDirectory;
        /// <summary>
        /// The year/month folder under SAT where the barcode and QR images are looked for, taken
        /// from the header's OsDate.
        /// </summary>
        private string _satOsDateDirectory;

        public CFePDFGenerator()
        {
            // One provider is created per generator and reused for every Generate call on it.
            _headerProvider = new DocumentHeaderProvider();
        }

        public override RalnoRa.Entities.Brazil.BRDocumentType DocumentType => BRDocumentType.CFe;

        /// <summary>
        /// xmlPath must deserialize into a CFe whose infCFe.ide is populated, and
        /// document.AccessKey must not be null, because the access key is used for the printed key,
        /// the image names and the PDF file name.
        /// </summary>
        public override BRExtractXMLPathFinderResponse Generate(BRExtractBE document, string xmlPath, string satSaveDirectory)
        {
            this._selectedDocument = document;
            _satSaveDirectory = satSaveDirectory;
            GetInstances();

            string numeroCFe = string.Empty;
            string numeroSAT = string.Empty;


            // Only nCFe and nserieSAT are read from the XML. Every amount printed below comes from
            // the database header instead.
            CFe deserilaizedDocument = Serialize.DeserializeFromXmlUtf8<CFe>(xmlPath);

            numeroCFe = deserilaizedDocument.infCFe.ide.nCFe;
            numeroSAT = deserilaizedDocument.infCFe.ide.nserieSAT;

            this._pdfGenerate.AddString(SolroMex.ReplaceLicenseInfo("[$LIC_COMPANYNAME]"), ColumnHorizontalContentAlignment.Center, 14, true, 0, 0);
            this._pdfGenerate.AddString(SolroMex.ReplaceLicenseInfo("[$LIC_FISCALNAME]"), ColumnHorizontalContentAlignment.Center, 12, false, 10, 0);
            this._pdfGenerate.AddString(SolroMex.ReplaceLicenseInfo("[$LIC_ADDRESS]"), ColumnHorizontalContentAlignment.Center, 12, false, 0, 0);
            this._pdfGenerate.AddString(SolroMex.ReplaceLicenseInfo("[$LIC_POSTALCODE]") + " " + SolroMex.ReplaceLicenseInfo("[$LIC_CITY]"), ColumnHorizontalContentAlignment.Center, 12, false, 0, 0);
            this._pdfGenerate.AddString("CNPJ / CPF: " + SolroMex.ReplaceLicenseInfo("[$LIC_VAT]"), ColumnHorizontalContentAlignment.Center, 12, false, 0, 10);
            this._pdfGenerate.AddLineSeparator();

            this._pdfGenerate.AddString("Extrato No. " + numeroCFe, ColumnHorizontalContentAlignment.Left, 10, false, 0, 0);
            this._pdfGenerate.AddString("CUPOM FISCAL ELETRÔNICO - SAT", ColumnHorizontalContentAlignment.Left, 10, false, 0, 5);
            this._pdfGenerate.AddLineSeparator();

            // The consumer's CPF/CNPJ comes from the header's EntityVat, and the item table is
            // appended right after it.
            this._pdfGenerate.AddString("CPF/CNPJ do Consumidor: " + _documentHeader.EntityVat, ColumnHorizontalContentAlignment.Left, 10, false, 0, 0);
            GenerateItemTable();

            this._pdfGenerate.AddLineSeparator();

            // Subtotal prints the header Total, while the bold TOTAL line prints PaidAmount. Both
            // use the "0.00" format with the current culture's decimal separator.
            this._pdfGenerate.AddString("Subtotal: " + _documentHeader.ActualCurrencySymbol + " " + _documentHeader.Total.ToString("0.00"), ColumnHorizontalContentAlignment.Right, 12, false, 0, 0);
            this._pdfGenerate.AddString("Descontos: - " + _documentHeader.ActualCurrencySymbol + " " + _documentHeader.TotalDiscounts.ToString("0.00"), ColumnHorizontalContentAlignment.Right, 12, false, 0, 0);
            this._pdfGenerate.AddString("Acréscimos: " + _documentHeader.ActualCurrencySymbol + " " + _documentHeader.TotalServiceTax.ToString("0.00"), ColumnHorizontalContentAlignment.Right, 12, false, 0, 0);
            this._pdfGenerate.AddString("TOTAL: " + _documentHeader.ActualCurrencySymbol + " " + _documentHeader.PaidAmount.ToString("0.00"), ColumnHorizontalContentAlignment.Right, 12, true, 0, 0);

            // The payment entity's Id is cast straight to PaymentTypeGroup, and the line below
            // prints that enum's display name with the whole PaidAmount, not a split per payment.
            var paymentEnum = (RalnoRa.Utils.PaymentTypeGroup)this._documentHeader.PaymentTypeEntity.Id;

            this._pdfGenerate.AddString(paymentEnum.GetEnumDisplayName() + ": " + _documentHeader.ActualCurrencySymbol + " " + _documentHeader.PaidAmount.ToString("0.00"), ColumnHorizontalContentAlignment.Left, 10, false, 0, 0);

            // The amount handed over is rebuilt as paid plus change: for example, 45.50 paid and
            // 4.50 change print as 50.00 delivered.
            var totalDelivered = _documentHeader.PaidAmount + _documentHeader.Change;
            // Each body whose ItemType is Normal counts as 1 whatever its quantity, and any other
            // body adds its Quantity. For example, a Normal body with quantity 3 plus another body
            // with quantity 0.5 gives 1.50.
            var productsQnt = 0.00m;
            this._documentBodies.ForEach((body) =>
            {
                productsQnt += body.ItemType == (int)ItemType.Normal ? 1 : body.Quantity;
            });

            this._pdfGenerate.AddString("Entregue: " + _documentHeader.ActualCurrencySymbol + " " + totalDelivered.ToString("n2", CultureInfo.CurrentCulture) + " Troco: " + _documentHeader.ActualCurrencySymbol + " " + (_documentHeader.Change.ToString("n2", CultureInfo.CurrentCulture) ?? "0.00"), ColumnHorizontalContentAlignment.Left, 10, false, 0, 0);

            this._pdfGenerate.AddString(string.Format("{0}: {1}", GlobalVars.GlobalTranslateConfigLangBE.OriginalPhrase, _documentHeader.SaleZoneAreaObjectId), ColumnHorizontalContentAlignment.Left, 10, false, 0, 0);

            this._pdfGenerate.AddString("Total de produtos: " + productsQnt.ToString("n2", CultureInfo.CurrentCulture), ColumnHorizontalContentAlignment.Left, 10, false, 0, 0);
            // The single-space strings act as blank lines around the Simples Nacional notice.
            this._pdfGenerate.AddString(" ", ColumnHorizontalContentAlignment.Right, 10, false, 0, 0);
            this._pdfGenerate.AddString("\"ICMS a ser recolhido conforme LC 123/2006 - Simples Nacional\"", ColumnHorizontalContentAlignment.Left, 10, false, 0, 0);
            this._pdfGenerate.AddString(" ", ColumnHorizontalContentAlignment.Right, 10, false, 0, 0);
            // Appended here so that the tax estimate block sits between the Simples Nacional
            // notice and the SAT number.
            GenerateTributeSection();
            this._pdfGenerate.AddString("SAT No. " + numeroSAT, ColumnHorizontalContentAlignment.Left, 10, false, 0, 0);
            // The close time is built from separate HH, mm and ss parts after the date that
            // FormatDate gives.
            this._pdfGenerate.AddString(_documentHeader.CloseDate.FormatDate() + " - " + _documentHeader.CloseDate.ToString("HH") + ":" + _documentHeader.CloseDate.ToString("mm") + ":" + _documentHeader.CloseDate.ToString("ss"), ColumnHorizontalContentAlignment.Left, 10, false, 0, 2);
            // Replace removes every "CFe" in the access key, so only the digits of the key are
            // printed.
            this._pdfGenerate.AddString(this._selectedDocument.AccessKey.Replace("CFe", "") ?? "", ColumnHorizontalContentAlignment.Left, 8, false, 5, 0);

            // The barcode is checked before the QR code. The first missing image ends Generate
            // with that response, and the content already added to the builder is dropped without
            // being saved.
            var barCodeResponse = GetBarCodeImagePath();

            if (!barCodeResponse.Success)
                return barCodeResponse;

            var qrCodeResponse = GetQrCodeImagePath();

            if (!qrCodeResponse.Success)
                return qrCodeResponse;

            // Images are added only after both files have been confirmed to exist.
            this._pdfGenerate.AddImage(barCodeResponse.ResponseData, 5, 5, ColumnHorizontalContentAlignment.Left);
            this._pdfGenerate.AddImage(qrCodeResponse.ResponseData, 5, 5, ColumnHorizontalContentAlignment.Left);

            this._pdfGenerate.AddLineSeparator();

            this._pdfGenerate.AddString("Consulte o QRCode deste extrato atraves do App DeOlheNaNota", ColumnHorizontalContentAlignment.Center, 10, false, 0, 10);

            this._pdfGenerate.AddLineSeparator();

            string documentPath = string.Empty;
            // _satSaveDirectory already has its trailing backslash from GetInstances, and Save
            // checks for it again anyway.
            documentPath = Save(this._satSaveDirectory);


            return new BRExtractXMLPathFinderResponse(true) { ResponseData = documentPath, Document = _selectedDocument };
        }

        private  BRExtractXMLPathFinderResponse GetBarCodeImagePath()
        {
            // The barcode file name is the access key with "CFe" replaced by "BC_CFe". For
            // example, key "CFe123" maps to "<year/month dir>\Imagens\BC_CFe123.png".
            var expectedNfceBarCodeImage = this._satOsDateDirectory + "\\Imagens\\" + this._selectedDocument.AccessKey.Replace("CFe", "BC_CFe") + ".png";
            return VerifyImagePathExistence(expectedNfceBarCodeImage);
        }
        private  BRExtractXMLPathFinderResponse GetQrCodeImagePath()
        {
            // The QR file name is the access key unchanged, in the same Imagens folder as the
            // barcode.
            var expectedNfceQrCodeImage = this._satOsDateDirectory + "\\Imagens\\" + this._selectedDocument.AccessKey + ".png";
            return VerifyImagePathExistence(expectedNfceQrCodeImage);
        }

        /// <summary>
        /// Always returns a response that carries the path and the document. When the file is
        /// absent it also appends the error text, sets an Information message type and marks the
        /// message as showable, and Generate then tests Success to decide whether to stop.
        /// </summary>
        private  BRExtractXMLPathFinderResponse VerifyImagePathExistence(string imagePath)
        {
            var data = new BRExtractXMLPathFinderResponse(true) {
                ResponseData = imagePath, Document = this._selectedDocument
            };

            if (!File.Exists(imagePath))
            {
                var error = "Arquivos de imagem não encontrados";
                data.AppendError(error);
                data.MessageType = ViewMessageImage.Information;
                data.CanShowErrorMessage = true;
            }
            return data;
        }


        private void GetInstances()
        {
            // The header is looked up in the active header table first and then in the canceled
            // one. If both return null, the next line throws when it reads DocumentTypeId.
            this._documentHeader = this._headerProvider.Get(this._selectedDocument.Guid, "documentsheaders") ?? this._headerProvider.Get(this._selectedDocument.Guid, "docheaderscanceled");
            // A header flagged Deleted has its bodies read from the canceled body table, keyed by
            // document type, series and number.
            this._documentBodies = new SalesDocumentProvider().GetAllDocumentBodyOf(this._documentHeader.DocumentTypeId, this._documentHeader.SerieId, this._documentHeader.Number, this._documentHeader.Deleted ? "DocBodysCanceled" : "DocumentsBodys");
            this._pdfGenerate = new PDFGenerate2(PDFGenerate2.PageOrientation.Vertical);

            // This must run before the year/month folder is built below, or the path would join
            // without a separator.
            if (!this._satSaveDirectory.EndsWith(@"\"))
                this._satSaveDirectory += @"\";

            // The year and month are inserted as plain integers, so month 3 yields
            // "...\SAT\<year>\3" with no zero padding.
            this._satOsDateDirectory = $@"{this._satSaveDirectory}SAT\{this._documentHeader.OsDate.Year}\{this._documentHeader.OsDate.Month}";
        }

        private void GenerateItemTable()
        {
            // ToCuponPrintBodyList is given clones rather than the original bodies, because
            // Generate and GenerateTributeSection still read _documentBodies afterwards.
            var auxList = new List<DocumentBodyBE>();
            this._documentBodies.ForEach(delegate (DocumentBodyBE body)
            {
                auxList.Add(body.Clone());
            });
            var bodies = auxList.ToCuponPrintBodyList(_documentHeader);
            // Drops rows whose SortLevel is below 1 and whose Total is zero or negative. For
            // example, SortLevel 0 with Total 0 is removed, while SortLevel 1 with Total 0 is
            // kept.
            bodies.RemoveAll(body => body.SortLevel < 1 && body.Total <= 0);
            var ds = Collections.ToDataTable(bodies);

            if (ds != null)
            {
                // The NCM column is filled from the global item dictionary using ItemKeyId as a
                // string key. An item missing from the dictionary, or one without an NcmCode, gets
                // 0.
                ds.Columns.Add(new DataColumn("ItemNCMCode", typeof(int)));
                foreach (DataRow dr in ds.Rows)
                {
                    var keyItemBE = GlobalVars.GlobalDictionaryItems.ContainsKey(dr["ItemKeyId"].ToString()) ? GlobalVars.GlobalDictionaryItems[dr["ItemKeyId"].ToString()] : null;
                    dr["ItemNCMCode"] = keyItemBE?.NcmCode ?? 0;

                }
            }

            // Each FieldName must match a column of the DataTable built above, and the captions
            // are the printed table headers.
            var newColumns = new List<BasicColumn>
            {
                new BasicColumn {FieldName = "ItemKeyID", FieldCaption = "Código", Width = 10, HorizontalAlignment = ColumnHorizontalContentAlignment.Left},
                new BasicColumn {FieldName = "DescriptionHolder", FieldCaption = "Item", Width =  20, HorizontalAlignment = ColumnHorizontalContentAlignment.Left},
                new BasicColumn {FieldName = "ItemNCMCode", FieldCaption = "NCM", Width = 10, HorizontalAlignment = ColumnHorizontalContentAlignment.Center },
                new BasicColumn {FieldName = "QuantityStringN3", FieldCaption = "Quantidade", Width = 10, HorizontalAlignment = ColumnHorizontalContentAlignment.Center, Format = "# ##0.00"},
                new BasicColumn {FieldName = "RetailPrice", FieldCaption = "Unitario", Width = 10, HorizontalAlignment = ColumnHorizontalContentAlignment.Center, Format = "# ##0.00" },
                new BasicColumn {FieldName = "ActualCurrencyTotal", FieldCaption = "SubTotal", Width = 10, HorizontalAlignment = ColumnHorizontalContentAlignment.Right, Format = "# ##0.00"}
            };

            // Colors are given as "R,G,B" strings. TableIdentifier "Items" must equal the name
            // passed to AddDataTable below for this style to apply to the table.
            var configuration = new TableConfiguration()
            {
                TableIdentifier = "Items",
                IsVisible = true,
                IsVisibleIdEmpth = false,
                Title = null,
                ShowTitleSeparator = true,
                TableHeaderBackgroundColor = "255,255,255",
                TableHeaderFontColor = "0,0,0",
                TableHeaderFontSize = 12,
                TableHeaderFontName = "Helvetica-Bold",


                ColumnHeaderBackgroundColor = "194, 194, 194",
                ColumnHeaderFontColor = "0, 0, 0",
                ColumnHeaderFontSize = 10,
                ColumnHeaderFontName = "Helvetica-Bold",

                ColumnBackgroundColor = "255,255,255",
                ColumnFontColor = "0,0,0",
                ColumnFontSize = 9,
                ColumnFontName = "Helvetica",

            };

            _pdfGenerate.AddTableConfiguration(configuration);


            this._pdfGenerate.AddDataTable(ds, "Items", newColumns);
        }

        private void GenerateTributeSection()
        {
            // Each body adds to exactly one region total, chosen by its item's NcmRegion, as the
            // NCM rate for that region divided by 100 times body.Total. For example, NationalTax
            // 13.45 on a total of 20.00 adds 2.69 to the national total.
            var total = 0.0m;
            var totalNational = 0.0m;
            var totalImported = 0.0m;
            var totalState = 0.0m;
            var totalMunicipal = 0.0m;

            ItemBE itemBETemp = null;
            NcmBE matchedNCM = null;

            foreach (var body in _documentBodies)
            {
                // When the global NCM list is null or empty, nothing accumulates, yet the four
                // lines below are still printed with 0.00.
                if (GlobalVars.GlobalListNcmBE != null && GlobalVars.GlobalListNcmBE.Count > 0)
                {
                    // Items are found here by a linear search of GlobalListItemBE, not through the
                    // dictionary used in GenerateItemTable. A body whose item or NCM code is not
                    // found contributes nothing.
                    itemBETemp = GlobalVars.GlobalListItemBE.FirstOrDefault(o => o.KeyId == body.ItemKeyId);
                    if (itemBETemp != null)
                    {
                        matchedNCM = GlobalVars.GlobalListNcmBE.FirstOrDefault(o => o.Code == itemBETemp.NcmCode);
                        if (matchedNCM != null)
                        {
                            switch (itemBETemp.NcmRegion)
                            {
                                case (int)BRNCMRegion.National: 
                                {
                                    totalNational += (matchedNCM.NationalTax / 100) * body.Total;
                                    break;
                                }
                                case (int)BRNCMRegion.Imported: 
                                {
                                    totalImported += (matchedNCM.ImportedTax / 100) * body.Total;
                                    break;
                                }
                                case (int)BRNCMRegion.State: 
                                {
                                    totalState += (matchedNCM.StateTax / 100) * body.Total;
                                    break;
                                }
                                case (int)BRNCMRegion.Municipal: 
                                {
                                    totalMunicipal += (matchedNCM.MunicipalTax / 100) * body.Total;
                                    break;
                                }
                                // A region outside the four listed cases adds nothing to any
                                // total.
                                default:
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            // The grand total is the sum of the four region totals, so each body's estimate is
            // counted only once.
            total = totalNational + totalImported + totalState + totalMunicipal;
            _pdfGenerate.AddString($"Tributos Aprox. {_documentHeader.ActualCurrencySymbol} {total:0.00}", ColumnHorizontalContentAlignment.Left, 10, false, 0, 0);
            _pdfGenerate.AddString($"Est. {_documentHeader.ActualCurrencySymbol} {totalState:0.00} Mun. {_documentHeader.ActualCurrencySymbol} {totalMunicipal:0.00}", ColumnHorizontalContentAlignment.Left, 10, false, 0, 0);
            _pdfGenerate.AddString($"Nac. {_documentHeader.ActualCurrencySymbol} {totalNational:0.00} imp. {_documentHeader.ActualCurrencySymbol} {totalImported:0.00}", ColumnHorizontalContentAlignment.Left, 10, false, 0, 0);
            _pdfGenerate.AddString("Fonte: IBPT - conforme Lei Fed. 12.741 / 2012", ColumnHorizontalContentAlignment.Left, 10, false, 0, 0);
            _pdfGenerate.AddString(" ", ColumnHorizontalContentAlignment.Right, 10, false, 0, 0);


        }

        /// <summary>
        /// Writes to "&lt;root&gt;\SAT\CFe\&lt;key&gt;.pdf", separate from the year/month folder
        /// where the images are looked for.
        /// </summary>
        private string Save(string saveLocationPath)
        {
            if (!saveLocationPath.EndsWith(@"\"))
                saveLocationPath += @"\";

            saveLocationPath += @"SAT\CFe";

            // A hyphen is inserted after the third character of the access key, so "CFe3519…"
            // becomes "CFe-3519….pdf".
            var saveFilePath = saveLocationPath + @"\" + this._selectedDocument.AccessKey.Insert(3, "-") + ".pdf";


            // The folder is created on first use, so a new root needs no setup.
            if (!Directory.Exists(saveLocationPath))
                Directory.CreateDirectory(saveLocationPath);

            this._pdfGenerate.Save(saveFilePath);

            return saveFilePath;
        }
    }
}
