/*
 * Prints or exports a fiscal document. It either renders a report layout loaded from the report's
 * URI or, when the NFe manager is active and the document is an NFe, hands off to a DANFE PDF
 * built from the stored XML. PrintFCONTA fills up to three payment slots and checks that the
 * layout holds the mandatory text fields, restyling them. It then pads the body list with blank
 * rows to fill the page, sums taxes per tax id and builds the report parameters. After adding logo
 * and QR code images, it exports one PDF per copy and prints, views or merges them. Both methods
 * read shared global state: the configured tax list, the company logo and
 * SolroMex.ClientCountryCode.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Xml.Serialization;
using RalnoRa.Business;
using RalnoRa.Business.Brazil;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil;
using RalnoRa.License;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.CupponPrinting;
using MonoReports;
using MonoReports.Model;
using MonoReports.Model.Controls;
using RalnoRa.GC.Reports;
using RalnoRa.Data;
namespace XRest
{
	public partial class SyvoVansUtil
	{		
		// Fiscal Conta
		private static bool PrintFCONTA(ReportBE report, DocumentHeaderBE document, List<DocumentBodyBE> bodys, FacDocumentType docType, XConfigDocumentsTypesBE docTypeObject, XConfigDocumentsSeriesBE xconfigDocumentSerie, bool open, List<InvoicePaymentDetailsBE> invoicePaymentDetailsList, bool eInvoicingReprint = false, BRFiscalDocumentInfo brFiscalDocumentInfo = null, bool forceJustExportPDF = false, bool forceExportPDFAsOneContinuousPage = false)
		{
            // If Brazil we call the NFe printing implementation
            if (NFeManager.IsActive && document.IsNFe)
            {
                // Only a SalesNFCeBE carries the NFe data. A null or other fiscal info object
                // makes the method return false without rendering anything.
                SalesNFCeBE salesNfeInfo = brFiscalDocumentInfo as SalesNFCeBE;
                if (salesNfeInfo == null)
                {
                    return false;
                }

                // The NFe path skips the report layout entirely. PrintNFE returns true as soon as
                // the DANFE work is queued, not when it has printed.
                return PrintNFE(document, salesNfeInfo);
            }

            // This copy is taken before filler rows are appended to bodys further down. The QR
            // code is later computed from this copy, so padding rows never reach it.
            List<DocumentBodyBE> listBodys = bodys.ToList();

            MonoReports.Model.Report rpt = new MonoReports.Model.Report();
			rpt.Load(report.ReportURI);

            //devemos ir buscar as expressões dos pagamentos por isso vamos criar um dicionario com os tipos de pagamentos
            string[] paymentsDescriptions = { "", "", "" };
            // These three fixed slots feed the layout fields PaymentTypeDescription0..2 and
            // PaymentTypeValue0..2.
            decimal[] paymentsTotals = new decimal[3];

            if (invoicePaymentDetailsList != null && invoicePaymentDetailsList.Count > 0)
            {
                // Entries flagged IsChange are skipped, so they neither take a slot nor add to any
                // slot total.
                List<InvoicePaymentDetailsBE> paymentsDetailsWithoutChange = invoicePaymentDetailsList.Where(o => !o.IsChange).ToList();

                if (paymentsDetailsWithoutChange != null && paymentsDetailsWithoutChange.Count > 0)
                {
                    int qIdx = 0;

                    // Example with five payments A to E: slots 0 and 1 get A and B. Slot 2 first
                    // gets C's description. From i = 3 on, that description is replaced by the
                    // translated text, and slot 2's total becomes C + D + E. With exactly three
                    // payments, slot 2 keeps C's own description.
                    for (int i = 0; i < paymentsDetailsWithoutChange.Count; i++)
                    {
                        if (i > 2)
                        {
                            qIdx = 2;
                            paymentsDescriptions[2] = Language.Translate(14192); //quando são mais que 3 já não inserimos as restantes expressões por causa do layout
                        }
                        else
                        {
                            qIdx = i;
                            paymentsDescriptions[i] = paymentsDetailsWithoutChange[i].Description;
                        }

                        paymentsTotals[qIdx] += paymentsDetailsWithoutChange[i].Total;
                    }
                }
            }

            bool signatureStampPTWasFound = false;
            bool licenseFiscalNameWasFound = false;
            bool licenseVatWasFound = false;
            bool licenseAddressWasFound = false;
            bool licensePostalCodeWasFound = false;
            bool licenseCityWasFound = false;

            // A single pass over every control of the layout: it restyles the mandatory fields,
            // fills the payment fields and records which mandatory fields exist for the checks
            // that follow.
            foreach (MonoReports.Model.Controls.Control control in rpt.GetAllReportControls())
            {
                // Controls that are not TextBlock are ignored, so mandatory fields only count when
                // they are text blocks.
                if((control as TextBlock) != null)
                {
                    TextBlock textBlock = (TextBlock)control;

                    // This name is compared exactly and case-sensitively, unlike the License
                    // fields below, which ignore case.
                    if(textBlock.FieldName == "DocumentsHeaders.SignatureStampPT")
                    {
                        // Colour is forced to black, and a minimum width and font size are
                        // imposed, so a layout that shrinks or greys the field still gets readable
                        // output.
                        textBlock.FontColor = new MonoReports.Model.Color(0, 0, 0);
                        textBlock.FieldKind = MonoReports.Model.Data.FieldKind.Data;

                        // Only widths under 250 are widened, and they jump to 330. A width between
                        // 250 and 330 is left as it is.
                        if(textBlock.Width < 250)
                        {
                            textBlock.Width = 330; //ajustar o tamanho a uma largura que comporta melhor a assinatura
                        }

                        if(textBlock.FontSize < 6)
                        {
                            textBlock.FontSize = 6;
                        }
                        
                        signatureStampPTWasFound = true;
                        // The series/document fiscal text has its [$SIGNATUREPT] placeholder
                        // replaced by the document's stamp. All newlines are flattened to spaces.
                        // Lines appended after this step use an explicit "\n", so they still start
                        // on new lines.
                        textBlock.Text = Constant.GetFiscalData(xconfigDocumentSerie, document).Replace("[$SIGNATUREPT]", document.SignatureStampPT).Replace("\n", " ");
                        if (document.PrintLegalExpression()) //Imprimir legal em vez de assinatura caso tenha havido substituição da impressora fiscal por essa problema
                        {
                            textBlock.Text += "\n" + Language.Translate(20037);
                        }
                        // This line is added only when the client country code is 351 and the
                        // invoice type is exactly FC or GC.
                        if (SolroMex.ClientCountryCode == 351 && (document.InvoiceType.Equals("FC") || document.InvoiceType.Equals("GC"))) //mostrar na fatura pró-forma de consignação que as mercadorias estão em consignação
                        {
                            textBlock.Text += "\nMercadorias à consignação";
                        }
                    }
                    else if (textBlock.FieldName.StartsWith("PaymentTypeDescription", true, CultureInfo.InvariantCulture))
                    {
                        if (textBlock.FieldName.EndsWith("0"))
                        {
                            textBlock.Text = paymentsDescriptions[0];
                        }
                        else if (textBlock.FieldName.EndsWith("1"))
                        {
                            textBlock.Text = paymentsDescriptions[1];
                        }
                        else if (textBlock.FieldName.EndsWith("2"))
                        {
                            textBlock.Text = paymentsDescriptions[2];
                        }
                    }
                    else if (textBlock.FieldName.StartsWith("PaymentTypeValue", true, CultureInfo.InvariantCulture))
                    {
                        if (textBlock.FieldName.EndsWith("0"))
                        {
                            // "0.00" always gives two decimals and no grouping, using the current
                            // culture's separator. For example, 1234.5 becomes 1234.50.
                            textBlock.Text = paymentsTotals[0].ToString("0.00");
                        }
                        else if (textBlock.FieldName.EndsWith("1"))
                        {
                            textBlock.Text = paymentsTotals[1].ToString("0.00");
                        }
                        else if (textBlock.FieldName.EndsWith("2"))
                        {
                            textBlock.Text = paymentsTotals[2].ToString("0.00");
                        }
                    }
                    else if (textBlock.FieldName.Equals("License.LicenseFiscalName", StringComparison.InvariantCultureIgnoreCase))
                    {
                        textBlock.FontColor = new MonoReports.Model.Color(0, 0, 0);
                        textBlock.FieldKind = MonoReports.Model.Data.FieldKind.License;
                        if (textBlock.Width < 50)
                        {
                            textBlock.Width = 330; //ajustar o tamanho a uma largura que comporta melhor a assinatura
                        }

                        if (textBlock.FontSize < 6)
                        {
                            textBlock.FontSize = 6;
                        }

                        licenseFiscalNameWasFound = true;
                    }
                    else if (textBlock.FieldName.Equals("License.LicenseVat", StringComparison.InvariantCultureIgnoreCase))
                    {
                        textBlock.FontColor = new MonoReports.Model.Color(0, 0, 0);
                        textBlock.FieldKind = MonoReports.Model.Data.FieldKind.License;
                        if (textBlock.Width < 50)
                        {
                            textBlock.Width = 100; //ajustar o tamanho a uma largura que comporta melhor a assinatura
                        }

                        if (textBlock.FontSize < 6)
                        {
                            textBlock.FontSize = 6;
                        }

                        licenseVatWasFound = true;
                    }
                    else if (textBlock.FieldName.Equals("License.LicenseAdress", StringComparison.InvariantCultureIgnoreCase))
                    {
                        textBlock.FontColor = new MonoReports.Model.Color(0, 0, 0);
                        textBlock.FieldKind = MonoReports.Model.Data.FieldKind.License;
                        if (textBlock.Width < 50)
                        {
                            textBlock.Width = 100; //ajustar o tamanho a uma largura que comporta melhor a assinatura
                        }

                        if (textBlock.FontSize < 6)
                        {
                            textBlock.FontSize = 6;
                        }

                        licenseAddressWasFound = true;
                    }
                    else if (textBlock.FieldName.Equals("License.LicensePostalCode", StringComparison.InvariantCultureIgnoreCase))
                    {
                        textBlock.FontColor = new MonoReports.Model.Color(0, 0, 0);
                        textBlock.FieldKind = MonoReports.Model.Data.FieldKind.License;
                        if (textBlock.Width < 50)
                        {
                            textBlock.Width = 100; //ajustar o tamanho a uma largura que comporta melhor a assinatura
                        }

                        if (textBlock.FontSize < 6)
                        {
                            textBlock.FontSize = 6;
                        }

                        licensePostalCodeWasFound = true;
                    }
                    else if (textBlock.FieldName.Equals("License.LicenseCity", StringComparison.InvariantCultureIgnoreCase))
                    {
                        textBlock.FontColor = new MonoReports.Model.Color(0, 0, 0);
                        textBlock.FieldKind = MonoReports.Model.Data.FieldKind.License;
                        if (textBlock.Width < 50)
                        {
                            textBlock.Width = 100; //ajustar o tamanho a uma largura que comporta melhor a assinatura
                        }

                        if (textBlock.FontSize < 6)
                        {
                            textBlock.FontSize = 6;
                        }

                        licenseCityWasFound = true;
                    }
                }
            }

            // The checks run in order and throw on the first missing field, so each attempt
            // reports only one gap. They run before the try block below, so they reach the caller
            // instead of being logged and turned into false.
            if (!licenseFiscalNameWasFound)
            {
                throw new Exception("\n" + Language.Translate(44505) + "\n- FieldKind = Data\n- FieldName = License.LicenseFiscalName\n");
            }
            else if (!licenseVatWasFound)
            {
                throw new Exception("\n" + Language.Translate(44505) + "\n- FieldKind = Data\n- FieldName = License.LicenseVat\n");
            }
            else if (SolroMex.ClientCountryCode == 351 && !signatureStampPTWasFound)
            {
                throw new Exception("\nExiste um campo obrigatório em falta configurado como:\n- FieldKind = Data\n- FieldName = DocumentsHeaders.SignatureStampPT\n");
            }
            else if ((SolroMex.ClientCountryCode == 244 || SolroMex.ClientCountryCode == 238 || SolroMex.ClientCountryCode == 258) && !licenseAddressWasFound)
            {
                throw new Exception("\nExiste um campo obrigatório em falta que deve configurar como:\n- FieldKind = Data\n- FieldName = License.LicenseAddress\n");
            }
            else if ((SolroMex.ClientCountryCode == 244 || SolroMex.ClientCountryCode == 238 || SolroMex.ClientCountryCode == 258) && !licensePostalCodeWasFound)
            {
                throw new Exception("\nExiste um campo obrigatório em falta que deve configurar como:\n- FieldKind = Data\n- FieldName = License.LicensePostalCode\n");
            }
            else if ((SolroMex.ClientCountryCode == 244 || SolroMex.ClientCountryCode == 238 || SolroMex.ClientCountryCode == 258) && !licenseCityWasFound)
            {
                throw new Exception("\nExiste um campo obrigatório em falta que deve configurar como:\n- FieldKind = Data\n- FieldName = License.LicenseCity\n");
            }

            // This counts the lines with a non-empty observation. Each one reserves 60 height
            // units in the paged row calculation below.
            int observationsSize = bodys.Where(o => o.Observation != null && o.Observation.Length > 0).Count(); //observações

            // This is the height left for detail rows: the report height minus the page and report
            // header and footer sections.
            double sectionHeight = rpt.Height - rpt.PageFooterSection.Height - rpt.PageHeaderSection.Height - rpt.ReportFooterSection.Height - rpt.ReportHeaderSection.Height;
            int itensDocCount = 0;

            // Example for a continuous page, with 500 units of space and detail height 20. Thirty
            // bodies need 600, so the result is -100: the report grows by 100, itensDocCount stays
            // 0 and no fillers are added. Ten bodies leave 300, so the target is 300 / 20 + 10 =
            // 25 rows.
            if (forceExportPDFAsOneContinuousPage)
            {
                sectionHeight = sectionHeight - (bodys.Count * rpt.DetailSection.Height);

                if (sectionHeight < 0.0)
                {
                    rpt.Height += Math.Abs(sectionHeight);
                }
                else
                {
                    itensDocCount = (int)(sectionHeight / rpt.DetailSection.Height) + bodys.Count;
                }
            }
            else
            {
                // Example for paged output, with 600 units of space, two observations and detail
                // height 20: (600 - 120) / 20 gives 24 rows. An observation with five new lines
                // then removes 3 more rows. One with a single new line adds a row back, because 1
                // - 2 is negative.
                itensDocCount = (int)((sectionHeight - observationsSize * 60) / rpt.DetailSection.Height);

                foreach (DocumentBodyBE body in bodys.Where(o => !string.IsNullOrEmpty(o.Observation)).ToList())
                {
                    itensDocCount = itensDocCount - (body.Observation.CountStringNewLines() - 2);
                }
            }

            if(itensDocCount > bodys.Count)
            {
                // One row less than the gap is filled. For example, a target of 24 rows with 10
                // bodies adds 13 fillers. They are appended to the caller's own list, so the
                // caller sees them afterwards.
                for(int i = 0, fillerCount = itensDocCount - bodys.Count - 1; i < fillerCount; i++)
                {                   
                    DocumentBodyBE fillerBody = new DocumentBodyBE();
                    fillerBody.Id = -1; // marcador para mais tarde remover os itens de preenchimento visual no documento
                    bodys.Add(fillerBody);
                }
            }

            // This collects the ShipmentCosts lines, which are passed to
            // CreateFcontaParamentersDictionary below.
            List<DocumentBodyBE> bodyDiscountList = new List<DocumentBodyBE>(); //descontos

            if (bodys != null)
            {
                for (int i = 0; i < bodys.Count; i++)
                {
                    if (bodys[i].ItemType == (int)ItemType.ShipmentCosts)
                    {
                        bodyDiscountList.Add(bodys[i]);
                    }
                }
            }

            // The data source is built from the padded list, so the filler rows render as extra
            // detail rows.
            rpt.DataSource = CreateDocumentsBodysObjectDataSource(DbContexts.PrinterOrder, bodys);
            
            List<TaxResultBE> listTaxResult = new List<TaxResultBE>();
            decimal totalValue = 0.0M;
            decimal totalDiscounts = 0.0M;

            for (int i = 0; i < bodys.Count; i++)
            { 
				// Discounts are converted to net of tax: TotalDiscounts / (1 + TaxValue / 100).
				// For example, a 12.30 discount at 23% adds 10.00. Lines with a zero retail price
				// or a zero discount add nothing.
				if(bodys[i].RetailPrice != 0 && bodys[i].TotalDiscounts != 0)
				{
					totalDiscounts += bodys[i].TotalDiscounts / (1 + bodys[i].TaxValue / 100.00000M);
				}
				
                // Each body is matched against the configured tax list by id. A body whose TaxId
                // is absent from GlobalListTaxes adds nothing to the tax summary.
                for (int j = 0; j < GlobalVars.GlobalListTaxes.Count; j++)
                {
                    DocumentBodyBE body = bodys[i];
                    XConfigTaxesBE tax = GlobalVars.GlobalListTaxes[j];

                    if (body.TaxId == tax.Id)
                    {
                            // One summary entry is kept per TaxId, created on the first matching
                            // line. Example: lines with tax 2.30 on net 10 and tax 4.60 on net 20
                            // under the same id give TotalTaxes 6.90 and TaxIncidence 30. The rate
                            // and descriptions come from the first line seen.
                            TaxResultBE taxResult = listTaxResult.Where(taxr => taxr.TaxId == body.TaxId).SingleOrDefault();

                            if (taxResult != null)
                            {
                                taxResult.TotalTaxes += body.TotalTaxAmount;
                                taxResult.TaxIncidence += body.TotalNetAmount; //becomes base amount
                            }
                            else
                            {
                                taxResult = new TaxResultBE();
                                taxResult.TotalTaxes = 0.0M;
                                taxResult.TaxIncidence = 0.0M;
                                taxResult.TaxId = body.TaxId;
                                taxResult.TaxValue = body.TaxValue;
                                taxResult.TotalTaxes = body.TotalTaxAmount;
                                taxResult.TaxIncidence = body.TotalNetAmount; //becomes base amount
                                taxResult.TaxDocDescription = tax.DocumentDescription;
                                taxResult.TaxDescription = tax.Description;
                                listTaxResult.Add(taxResult);
                            }
                    }
                }
            }

            // This is the gross value before discounts: the header's net total plus the net
            // discounts summed above.
            totalValue = document.TotalNetAmount + totalDiscounts;

            // Fillers are appended at the end, so bodys[0] is a real line whenever the document
            // had any. Only an empty body list falls back to the header's creation date.
            Dictionary<string, object> parameters = CreateFcontaParamentersDictionary(document, docType, xconfigDocumentSerie, totalValue, totalDiscounts, bodyDiscountList, bodys.Count > 0 ? bodys[0].CreationDate : document.CreationDate);

            // NFSe
            if (NFSeManager.IsActive)
            {
                // ToDictionary throws on duplicate keys. Any NFSe print variable whose key already
                // exists in parameters makes this merge fail.
                var salesNfseInfo = brFiscalDocumentInfo as SalesNFCeBE;

                if (salesNfseInfo != null && salesNfseInfo.DocumentType == BRDocumentType.NFSe)
                {
                    var nfse = new NFSeManager();
                    var printContent = nfse.GetDocumentPrintVars(document, salesNfseInfo);

                    parameters = parameters.Concat(printContent).ToDictionary(x => x.Key, x => x.Value);
                }
            }

            // Tax parameters are indexed from 0 in order of first appearance, for example
            // TaxValue0 = "23.00%". Dictionary.Add throws if a key is already present, such as one
            // merged from the NFSe variables.
            for (int i = 0; i < listTaxResult.Count; i++)
            {
                parameters.Add("TaxDescription" + i, listTaxResult[i].TaxDescription.ToString());
                parameters.Add("TaxValue" + i, listTaxResult[i].TaxValue.ToString("N2") + "%");
                parameters.Add("TaxIncidence" + i, listTaxResult[i].TaxIncidence.ToString("N2"));
                parameters.Add("TotalTaxes" + i, listTaxResult[i].TotalTaxes.ToString("N2"));
            }

            // DocumentTypeDescription is supplied only when a document type object is given.
            // Otherwise the layout receives no value under that key.
            if(docTypeObject != null)
            {
                parameters.Add("DocumentTypeDescription", docTypeObject.Description.ToString());
            }

            // Example with two relations: the result is "K S/1  K S/2  ", each entry followed by
            // two spaces, including the last.
            string documentsRelated = String.Empty; //Concatenar documentos relacionados à coluna DocumentsRelated
            if (document.RelationDocumentsList != null)
            {
                foreach (DocumentsRelationsBE list in document.RelationDocumentsList)
                {
                    documentsRelated += list.RelatedKeyId + " " + list.RelatedSerieId + "/" + list.RelatedNumber + "  ";
                }
            }

            parameters.Add("DocumentsHeaders.DocumentsRelated", documentsRelated);

            // The configured logo is re-encoded as PNG and stored under the resource key "logo".
            // Without a logo, no resource is added.
            if (GlobalVars.GlobalXConfigBE.CompanyInformation.Logo != null)
            {
				using (MemoryStream ms = new MemoryStream())
				{
					new Bitmap(GlobalVars.GlobalXConfigBE.CompanyInformation.Logo).Save(ms, System.Drawing.Imaging.ImageFormat.Png);
					rpt.ResourceRepository.Add("logo", ms.ToArray());
				}
            }

            parameters.Add("DocumentsHeaders.ATCUD", document.ATCUD); //ATCUD

            // QRCODE MINIFIED
            string QrcodeContent = DocumentHeaderBO.GetInstance().QRCode(document, listBodys);

            // The QR image is added under "qrcode" only for non-blank content. A null or
            // whitespace result leaves the resource out.
            if (QrcodeContent != null && QrcodeContent.Trim() != "")
            {
				using (MemoryStream ms = new MemoryStream())
				{
					ImageManipulation.GetQrcodeBitmap(QrcodeContent, 5).Save(ms, System.Drawing.Imaging.ImageFormat.Png); //atenção que a dimensão é invertida width <-> heigth
					rpt.ResourceRepository.Add("qrcode", ms.ToArray());
				}
            }
            // END QRCODE

			try 
			{
                // The defaults are: print, keep PDFs under the temporary name, no merge.
                // forceJustExportPDF switches to PDF only. The report parameters below can only
                // turn printing off, never back on.
                bool printEnabled = true;
                bool pdfExportEnabled = false;

                if (forceJustExportPDF)
                {
                    printEnabled = false;
                    pdfExportEnabled = true;
                }

				bool exportEnabled = false;
                // Two copies are made unless the report parameters give a positive count.
                int copiesNum = 2;

				// Report.Parameters is a comma list. Entry 3 is the copy count, entry 2 the print
				// flag, entry 4 named PDF export and entry 6 merge. For example,
				// "a,b,false,3,true" gives 3 copies, no printing and named PDFs. A non-numeric
				// count makes Int32.Parse throw, which the outer catch turns into false.
				string[] goParameterString = report.Parameters.Split(',');

				if(goParameterString.Length >= 4)
				{
					int copiesNumResult = Int32.Parse(goParameterString[3]);

					if(copiesNumResult > 0)
					{
						copiesNum = copiesNumResult;
					}

					if(goParameterString[2].ToUpper().Contains("FALSE"))
					{
						printEnabled = false;
					}

					if(goParameterString.Length >= 5 && goParameterString[4].ToUpper().Contains("TRUE"))
					{
						pdfExportEnabled = true;
					}

					// The merge flag is read only when there are exactly six entries. A longer
					// list leaves merging off.
					if(goParameterString.Length == 6 && goParameterString[5].ToUpper().Contains("TRUE"))
					{
						exportEnabled = true;
					}
				}

                //Silent
                if (SolroMex.IsModuleActive(LicenseModules.PLATFORM_SILENT_PRINT) && xconfigDocumentSerie.SourceBilling == 5 && !eInvoicingReprint && docTypeObject.IsFiscalSaleDocument(true))
                {
                    printEnabled = false;
                    pdfExportEnabled = true;
                    exportEnabled = false;
                }

				// Without named export, every document writes to the same _tempdoc files, so each
				// print overwrites the previous one's PDFs.
				string documentName = "_tempdoc";
                string documentsFolder = Constant.GlobalApplicationBinaryFolder + Path.DirectorySeparatorChar + "documents";
                Directory.CreateDirectory(documentsFolder);
                documentsFolder = Constant.GlobalApplicationBinaryFolder + Path.DirectorySeparatorChar + "documents";

				if(pdfExportEnabled)
				{
					documentName = document.DocumentKeyId + "-" + document.SerieId + "-" + document.Number;
				}

				documentName = documentsFolder + Path.DirectorySeparatorChar + documentName;

				// Each copy gets its own suffixed file. The copy branches below blank out the
				// names of copies that are not produced.
				string originaldocName = documentName + "-original.pdf";
				string duplicateddocName = documentName + "-duplicated.pdf";
				string triplicateddocName = documentName + "-triplicated.pdf";
				string quadruplicateddocName = documentName + "-quadruplicated.pdf";
				string exportdocName = documentName + ".pdf";

				// For an original, each copy is exported after the DocumentType parameter is
				// replaced with a translated label, so the copies differ only in that label. The
				// original keeps the label the parameter builder set.
				if(docType == FacDocumentType.ORIGINAL) 
				{                   
					// A failed export of the original is only logged. The copies and the printing
					// still go ahead.
					try
					{
                        if(File.Exists(originaldocName))
                        {
                            File.Delete(originaldocName);
                        }

						rpt.ExportToPdf(originaldocName, parameters); //exportar primeiro o pdf original
					}
                    catch(Exception ex)
                    {
                        Log.Write(ex);
                    }
					
					if(copiesNum > 1)
					{
						parameters["DocumentType"] = Language.Translate(5006);
                        if (File.Exists(duplicateddocName))
                        {
                            File.Delete(duplicateddocName);
                        }
                        rpt.ExportToPdf(duplicateddocName, parameters); //exportar também o pdf do duplicado
					}
					else
					{
						duplicateddocName = "";
					}

					if(copiesNum > 2)
					{
						parameters["DocumentType"] = Language.Translate(12277);
                        if (File.Exists(triplicateddocName))
                        {
                            File.Delete(triplicateddocName);
                        }
                        rpt.ExportToPdf(triplicateddocName, parameters); //exportar também o pdf do triplicado
					}
					else
					{
						triplicateddocName = "";
					}
                    
					if(copiesNum > 3)
					{
						parameters["DocumentType"] = Language.Translate(12278);
                        if (File.Exists(quadruplicateddocName))
                        {
                            File.Delete(quadruplicateddocName);
                        }
                        rpt.ExportToPdf(quadruplicateddocName, parameters); //exportar também o pdf do quadruplicado
					}
					else
					{
						quadruplicateddocName = "";
					}

					// An empty file without an extension is created at the base path, next to the
					// PDFs.
					File.Create(documentName).Close(); //necessário que exista para linux!

					// Without merge, each produced PDF is printed or viewed separately. With
					// merge, the four names, blanks included, go to GenerateMergedDocument and
					// only the merged file is output.
					if(!exportEnabled)
					{
						PrintOrViewPdf(printEnabled, originaldocName, open);

						if(copiesNum > 1)
						{
							PrintOrViewPdf(printEnabled, duplicateddocName, open);
						}

						if(copiesNum > 2)
						{
							PrintOrViewPdf(printEnabled, triplicateddocName, open);
						}

						if(copiesNum > 3)
						{
							PrintOrViewPdf(printEnabled, quadruplicateddocName, open);
						}
					}
					else
					{
						GenerateMergedDocument(new string[] { originaldocName, duplicateddocName, triplicateddocName, quadruplicateddocName }, exportdocName);
						PrintOrViewPdf(printEnabled, exportdocName, open);
                    }                
				} 
				else if(docType == FacDocumentType.ORIGINAL_SEGUNDA_VIA)
				{					
					try
					{                      
                        if (File.Exists(originaldocName))
                        {
                            File.Delete(originaldocName);
                        }
                        rpt.ExportToPdf(originaldocName, parameters);
					}
					catch(Exception ex)
					{
                        Log.Write(ex);
					}
					
					if(copiesNum > 1)
					{
                        if (File.Exists(duplicateddocName))
                        {
                            File.Delete(duplicateddocName);
                        }
                        rpt.ExportToPdf(duplicateddocName, parameters); //exportar também o pdf da segunda via
					}
					else
					{
						duplicateddocName = "";
					}

					if(copiesNum > 2)
					{
                        if (File.Exists(triplicateddocName))
                        {
                            File.Delete(triplicateddocName);
                        }
                        rpt.ExportToPdf(triplicateddocName, parameters); //exportar também o pdf da terceira via
					}
					else
					{
						triplicateddocName = "";
					}
                    
					if(copiesNum > 3)
					{
                        if (File.Exists(quadruplicateddocName))
                        {
                            File.Delete(quadruplicateddocName);
                        }
                        rpt.ExportToPdf(quadruplicateddocName, parameters); //exportar também o pdf da quarta via
					}
					else
					{
						quadruplicateddocName = "";
					}

					File.Create(documentName).Close(); //necessário que exista para linux!

					if(!exportEnabled)
					{				
						PrintOrViewPdf(printEnabled, originaldocName, open);

						if(copiesNum > 1)
						{
							PrintOrViewPdf(printEnabled, duplicateddocName, open);
						}

						if(copiesNum > 2)
						{
							PrintOrViewPdf(printEnabled, triplicateddocName, open);
						}

						if(copiesNum > 3)
						{
							PrintOrViewPdf(printEnabled, quadruplicateddocName, open);
						}
					}
					else
					{
						GenerateMergedDocument(new string[] { originaldocName, duplicateddocName, triplicateddocName, quadruplicateddocName }, exportdocName);
						PrintOrViewPdf(printEnabled, exportdocName, open);
                    }                  
				}
				else if(docType == FacDocumentType.FINANCIAL_DOCUMENT)
				{
                    // For source billing M or D with a valid external key, the label gets "-" plus
                    // the key's expression. Here the original's export is not wrapped, so a
                    // failure reaches the outer catch and returns false.
                    if (xconfigDocumentSerie.SourceBilling == (int)SourceBilling.M || xconfigDocumentSerie.SourceBilling == (int)SourceBilling.D)
                    {
                        if (document.ExternalDocumentPrimaryKey.IsValid)
                        {
                            parameters["DocumentType"] = parameters["DocumentType"] + "-" + document.ExternalDocumentPrimaryKey.Expression;
                        }
                    }

                    if (File.Exists(originaldocName))
                    {
                        File.Delete(originaldocName);
                    }
                    rpt.ExportToPdf(originaldocName, parameters);

					if(copiesNum > 1)
					{     
                        if (File.Exists(duplicateddocName))
                        {
                            File.Delete(duplicateddocName);
                        }
                        rpt.ExportToPdf(duplicateddocName, parameters);
					}
					else
					{
						duplicateddocName = "";
					}

					if(copiesNum > 2)
					{
                        if (File.Exists(triplicateddocName))
                        {
                            File.Delete(triplicateddocName);
                        }
                        rpt.ExportToPdf(triplicateddocName, parameters);
					}
					else
					{
						triplicateddocName = "";
					}

					if(copiesNum > 3)
					{
                        if (File.Exists(quadruplicateddocName))
                        {
                            File.Delete(quadruplicateddocName);
                        }
                        rpt.ExportToPdf(quadruplicateddocName, parameters);
                    }
					else
					{
						quadruplicateddocName = "";
					}

					File.Create(documentName).Close(); //necessário que exista para linux!

					if(!exportEnabled)
					{				
						PrintOrViewPdf(printEnabled, originaldocName, open);

						if(copiesNum > 1)
						{
							PrintOrViewPdf(printEnabled, duplicateddocName, open);
						}

						if(copiesNum > 2)
						{
							PrintOrViewPdf(printEnabled, triplicateddocName, open);
						}

						if(copiesNum > 3)
						{
							PrintOrViewPdf(printEnabled, quadruplicateddocName, open);
						}
					}
					else
					{
						GenerateMergedDocument(new string[] { originaldocName, duplicateddocName, triplicateddocName, quadruplicateddocName }, exportdocName);
						PrintOrViewPdf(printEnabled, exportdocName, open);
                    }                  
				}
				else if(docType == FacDocumentType.CANCELED_FACTURE)
				{
                    // A cancelled document yields one PDF with the cancelled label, whatever the
                    // copy count.
                    parameters["DocumentType"] = Language.Translate(5040);
                    if (File.Exists(documentName + "-canceled.pdf"))
                    {
                        File.Delete(documentName + "-canceled.pdf");
                    }
                    rpt.ExportToPdf(documentName + "-canceled.pdf", parameters);

                    // Output and the marker file happen only when open is set. MonoSafePrint
                    // chooses between the calling thread and a background thread that is not
                    // awaited, so true can be returned before printing finishes.
                    if (open)
                    {
						if(IniFile.MonoSafePrint)
						{
							PrintOrViewPdf(printEnabled, documentName + "-canceled.pdf", true);
						}
						else
						{
							new Thread(() =>
							{
								PrintOrViewPdf(printEnabled, documentName + "-canceled.pdf", true);
							}).Start();
						}

                        File.Create(documentName).Close(); //necessário que exista para linux!
                    }                                                       
                }      
                
				// A document type outside the four handled cases produces no output but still
				// returns true.
				return true;
			} 
			catch(Exception e) 
			{
                // Any failure in this output stage, such as parsing, exporting or printing, is
                // logged and reported as false.
                Log.Write(e);
				return false;
			}
		}

        /// <summary>
        /// Builds a DANFE PDF from the stored procNFe XML and prints or views it. It returns false
        /// for missing or non-NFe info and throws when the XML file is absent. Otherwise it queues
        /// the work on the GTK main loop and returns true at once.
        /// </summary>
        public static bool PrintNFE(DocumentHeaderBE documentHeader, SalesNFCeBE salesNFCe)
        {
            // The folder is created before the type check, so it exists even when false is
            // returned.
            string documentsFolder = Constant.GlobalApplicationBinaryFolder + Path.DirectorySeparatorChar + "documents";
            Directory.CreateDirectory(documentsFolder);

            if (salesNFCe == null || salesNFCe.DocumentType != BRDocumentType.NFe)
            {
                return false;
            }

            string fileName = $"DANFE-{documentHeader.SerieId}-{documentHeader.Number}.pdf";
            // The XML path comes from SalesNFCeBE.GetFileNameBaseFrom with the procNFe.xml suffix,
            // so the document must have been stored there beforehand.
            string filePath = SalesNFCeBE.GetFileNameBaseFrom(documentHeader, salesNFCe, "procNFe.xml");

            if(File.Exists(filePath))
            {
                // Gtk.Application.Invoke runs the delegate later on the GTK main loop. Errors
                // raised there never reach this method's caller.
                Gtk.Application.Invoke((a, b) =>
                {
					try
					{
                    using (var d = new DanfeSharp.Danfe(DanfeSharp.Modelo.DanfeViewModelCreator.CriarDeArquivoXml(filePath)))
                    {
                        d.Gerar();
                        // The PDF is named DANFE-serie-number in the documents folder, so printing
                        // the same document again overwrites it.
                        d.Salvar($"{documentsFolder}{Path.DirectorySeparatorChar}{fileName}");		
                    }		
				
				    // Any exception from parsing, generating, saving or printing is swallowed by
				    // the catch below, so nothing is printed and nothing is reported.
				    PrintOrViewPdf(true, $"{documentsFolder}{Path.DirectorySeparatorChar}{fileName}", true);

					}
					catch (Exception)
					{
						// NOTHING BUT DON'T CRASH
					}
                });
            }
            else
            {
                throw new Exception("Não foi possível encontrar o ficheiro XML da NFe.");
            }

            return true;
        }
	}
}
