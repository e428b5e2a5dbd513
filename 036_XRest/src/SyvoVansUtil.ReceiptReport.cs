/*
 * Prints a receipt from a report layout. It loads the layout, pads the receipt lines to fill the
 * page, and builds a data source from them; under the cash regime that data source also adds one
 * row per tax detail. It then turns the taxes and payment methods into report parameters, embeds a
 * QR code image, and exports one PDF per copy, each handed to PrintOrViewPdf.
 * CreateReceiptsBodysObjectDataSource both returns the rows and fills the tax list it is given, so
 * the tax summary can only be built after that call. Export and print errors are logged and shown
 * in a dialog queued on the GTK main loop.
 */
using System;
using System.IO;
using System.Linq;
using System.Drawing.Imaging;
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.CupponPrinting;
using RalnoRa.Business;
using MonoReports.Model;
using MonoReports.Model.Data;


namespace XRest
{
    public partial class SyvoVansUtil
    {
	    static void PrintFRecipe(ReportBE report, ReceiptHeaderBE document, List<ReceiptBodyBE> bodys, List<ReceiptPaymentDetailBE> receiptDetails, XConfigDocumentsTypesBE docTypeObject, XConfigDocumentsSeriesBE currentDocumentSeries)
	    {
		    var rep = new Report();

		    rep.Load(report.ReportURI);

		     bodys = bodys.OrderBy(p => p.Number).ToList();

			 // Detail rows that fit on one page: the height left after all header and footer
			 // sections, divided by the detail height and truncated. For example, a height of 1000
			 // with sections of 50, 100, 150 and 100 and a detail height of 20 gives 600 / 20 =
			 // 30.
			 int linesPerPage = (int)((rep.Height - rep.PageFooterSection.Height - rep.PageHeaderSection.Height -
				                           rep.ReportFooterSection.Height - rep.ReportHeaderSection.Height) /
				          rep.DetailSection.Height);

            

				// This must match the rows CreateReceiptsBodysObjectDataSource produces: under
				// cash regime 1 each line gets one extra row per tax detail. For example, two
				// lines with 3 and 1 tax details give 2 + 4 = 6 rows.
				int rowCount = bodys.Count + (currentDocumentSeries.CashRegime == 1 ? bodys.Sum(b => b.ReceiptTaxDetailList.Count) : 0);
				if (linesPerPage > rowCount)
				{
					int c = (linesPerPage - rowCount);

					// Adds c - 1 filler lines with Id -1, which the data source renders as blank.
					// For example, 30 lines per page and 6 rows gives 23 fillers, or 29 rows in
					// total.
					for (int i = 0; i < c - 1; i++)
					{
						bodys.Add(new ReceiptBodyBE { Id = -1 });
					}


				}
                
                // This list is filled inside CreateReceiptsBodysObjectDataSource, and only under
                // cash regime 1; otherwise it stays empty and the tax summary has no entries.
                List<ReceiptTaxDetailBE> taxesList = new List<ReceiptTaxDetailBE>();

				rep.DataSource = CreateReceiptsBodysObjectDataSource(bodys, taxesList, currentDocumentSeries);

                // Merges tax details by TaxId, taking the rate and exemption reason from the first
                // entry ("." when the reason is null). Each amount is rounded to two decimals
                // before summing, so 1.125 and 2.004 sum to 1.13 + 2.00 = 3.13.
                taxesList = taxesList
                    .GroupBy(t => t.TaxId)
                    .Select(gr => new ReceiptTaxDetailBE
                    {
                        TaxId = gr.Key,
                        TaxValue = gr.First(x => x.TaxId == gr.Key).TaxValue,
                        TaxExemptionReasonHolder = gr.First(x => x.TaxId == gr.Key).TaxExemptionReasonHolder == null ? "." : gr.First(x => x.TaxId == gr.Key).TaxExemptionReasonHolder,
                        TotalTaxes = gr.Sum(t => Math.Round(t.TotalTaxes, 2, MidpointRounding.AwayFromZero)),
                        TotalIncome = gr.Sum(t => Math.Round(t.TotalIncome, 2, MidpointRounding.AwayFromZero)),
                        NetAmount = gr.Sum(t => Math.Round(t.NetAmount, 2, MidpointRounding.AwayFromZero)),
                        DueValue = gr.Sum(t => Math.Round(t.DueValue, 2, MidpointRounding.AwayFromZero)),
                        Total = gr.Sum(t => Math.Round(t.Total, 2, MidpointRounding.AwayFromZero))
                    }).ToList();

                if (taxesList == null)
                {
                    taxesList = new List<ReceiptTaxDetailBE>();
                }


                var paramentersDictionary = CreateFreciboParamentersDictionary(document, taxesList, currentDocumentSeries);
				string paymentDescription = "";
				// Totals the payment amounts per payment type, so several payments of the same
				// type count as one entry in the description.
				var details = receiptDetails.GroupBy(p => p.PaymentTypeId)
				                                                       .Select(g => new
				                                                                                                 {
					PaymentTypeId = g.Key,
					NetAmount = g.Sum(p => p.NetAmount)
				});
				if (details != null)
				{
					// With several payment types, the description lists each known type as
					// "(amount) - description, ". The trailing ", " is then cut off, giving for
					// example "(12.50) - A, (7.50) - B". Types missing from the global list are
					// left out.
					if (details.Count() > 1)
					{
						foreach (var item in details) {
													
							var paymentDescriptions = GlobalVars.GlobalListPaymentType
							                          .Where (x => x.Id == item.PaymentTypeId)
							                          .LastOrDefault ();
								
							if(paymentDescriptions != null){

								paymentDescription += "(" + Math.Round (item.NetAmount, 2, MidpointRounding.AwayFromZero).ToString ("N2") + ") - " + paymentDescriptions.Description + ", ";

							}

						}
						if (paymentDescription.Contains (","))
						{
							paymentDescription = paymentDescription.Remove (paymentDescription.Length - 2, 2);
						}
					}
					else
					{
						// With one payment type, or none, only the type's description is used,
						// without an amount.
						var paymentDescriptions = GlobalVars.GlobalListPaymentType
							.Where (o => o.Id == details.Select (k => k.PaymentTypeId).LastOrDefault ())
							.LastOrDefault ();

						if(paymentDescriptions != null){
							paymentDescription = paymentDescriptions.Description;
						}
					}
				}
                  		            
				paramentersDictionary.Add("ReceiptsHeaders.PaymentDetails", paymentDescription);
				
				paramentersDictionary.Add("DocumentTypeDescription", docTypeObject.Description);

                // A null ATCUD is passed as an empty string, so the report parameter always has a
                // string value.
                string atcud = document.ATCUD;
                if(atcud == null){
                    atcud = String.Empty;
                }
                paramentersDictionary.Add("ReceiptsHeaders.ATCUD", atcud);


				var code = DocumentHeaderBO.GetInstance().QRCode (document);

				// The QR image is only added when the code is not blank. It is encoded as PNG
				// bytes and stored under the resource key "qrcode", where the report layout can
				// reference it.
				if (code != null && code.Trim () != "") {
					
					using (var ms = new MemoryStream ()) {

						ImageManipulation.GetQrcodeBitmap (code, 5)
											 .Save (ms, ImageFormat.Png);
						
						rep.ResourceRepository.Add ("qrcode", ms.ToArray ());
					}
				}
				
				try {

					var showPrintDialog = true;
					bool askCustomerEmail = false;
					// Defaults used when the report parameters have fewer than four
					// comma-separated items: two copies, print dialog shown, no email prompt.
					int copies = 2;

					// How many (1,2,3 or 4) and if PrintDialog [true, false], AskEmail [true, false, y, n]
					var parameters = report.Parameters.Split (',');
					
					// Item 4 sets the copy count when it is positive, item 3 containing FALSE
					// hides the dialog, and item 5 containing TRUE enables the email prompt. For
					// example, "a,b,false,3,true" gives three copies, no dialog and an email
					// prompt. A non-numeric item 4 makes int.Parse throw into the catch below.
					if (parameters.Length >= 4) {
						int copias = int.Parse (parameters [3]);

						if (copias > 0) {
							copies = copias;
						}
						if (parameters [2].ToUpper ().Contains ("FALSE")) {
							showPrintDialog = false;
						}
						if (parameters.Length >= 5) {
							if (parameters [4].ToUpper ().Contains ("TRUE")) {
								askCustomerEmail = true;
							}	
						}					
					}
					
					// Without the email prompt, every receipt reuses the same base name, so each
					// new receipt's PDFs replace the previous ones.
					var filename = "_tempdoc.pdf";

					// Create 'documents' folder in binary folder
					Directory.CreateDirectory (RalnoRa.Utils.Constant.GlobalApplicationBinaryFolder + Path.DirectorySeparatorChar + "documents");						
						
					// Appending 'documents' folder
					var finalDocumentPath = RalnoRa.Utils.Constant.GlobalApplicationBinaryFolder + 
						Path.DirectorySeparatorChar + "documents";
					
					if (askCustomerEmail) {

						// With the email prompt, the base name is built from the document type
						// key, series and number, for example "K-2-15", giving
						// "K-2-15-original.pdf".
						filename = docTypeObject.KeyId + "-" + document.SerieId.ToString () + "-" + document.Number.ToString ();

					}

					filename = finalDocumentPath + Path.DirectorySeparatorChar + filename;

					var show = true;

						//Export to PDF
						rep.ExportToPdf(filename + "-original.pdf", paramentersDictionary);

						if (show) {
							
							// Each extra copy is exported again with the DocumentType parameter
							// replaced by a translated label. The original keeps whatever
							// DocumentType the dictionary already held, and copy counts above four
							// still produce only four files.
							if (copies > 1) {
								
								//Export to PDF
								paramentersDictionary ["DocumentType"] = Language.Translate (5006);
								rep.ExportToPdf (filename + "-duplicated.pdf", paramentersDictionary);
								
							}
							if (copies > 2) {
								
								//Export to PDF
								paramentersDictionary ["DocumentType"] = Language.Translate (12277);
								rep.ExportToPdf (filename + "-triplicated.pdf", paramentersDictionary);
								
							}
							if (copies > 3) {
								
								//Export to PDF
								paramentersDictionary ["DocumentType"] = Language.Translate (12278);
								rep.ExportToPdf (filename + "-quadruplicated.pdf", paramentersDictionary);
								
							}

						// Creates an empty file at the bare base path, next to the exported PDFs.
						File.Create (filename).Close ();

						// Hands each exported PDF to PrintOrViewPdf in order: original, then
						// duplicate, triplicate and quadruplicate, as the copy count allows.
						PrintOrViewPdf(showPrintDialog, filename + "-original.pdf", show);

						// Duplicated
						if (copies > 1) {
							
							PrintOrViewPdf (showPrintDialog, filename + "-duplicated.pdf", show);							
						}
						
						// Triplicated
						if (copies > 2) {
							
							PrintOrViewPdf (showPrintDialog, filename + "-triplicated.pdf", show);
						}
						
						// Quadruplicated
						if (copies > 3) {
							
							PrintOrViewPdf (showPrintDialog, filename + "-quadruplicated.pdf", show);						
						} 

						}
				} catch (Exception ex) {
					// With MonoSafePrint off this runs on PrintRecipe's own thread, where a rethrow ends the program.
					Log.Write(ex);
					Gtk.Application.Invoke(delegate { MessageDG.ShowError(Constant.ApplicationName, Language.Translate(40102) + " \n" + ex.Message); });
				}
	    }
        
        /// <summary>
        /// Turns receipt lines into a report data source of string fields. Under cash regime 1 it
        /// first expands the list: each line is followed by one clone per tax detail, and every tax
        /// detail is appended to receiptTaxesResume for the caller's tax summary. Marker values set
        /// on the clones (0, -1, year 1) and Id -1 on filler lines make the matching fields render
        /// as empty strings.
        /// </summary>
        static IDataSource CreateReceiptsBodysObjectDataSource(List<ReceiptBodyBE> list, List<ReceiptTaxDetailBE> receiptTaxesResume, XConfigDocumentsSeriesBE currentDocumentSeries)
        {


            if (currentDocumentSeries.CashRegime == 1)
            {
                var receiptBodys = new List<ReceiptBodyBE>();


                foreach (var receiptBody in list)
                {
                    var receiptBodyDuplicated = receiptBody.Clone();
                    receiptBodys.Add(receiptBodyDuplicated);

                    for (int i = 0; i < receiptBody.ReceiptTaxDetailList.Count; i++)
                    {
                        // Clears the document fields on the tax rows with markers that the field
                        // lambdas below show as blank. The income, tax and net amounts come from
                        // the tax detail, and TaxDetailHolder is set so the ReceiptTaxDetails
                        // fields show that row's rate and amounts.
                        receiptBodyDuplicated = receiptBody.Clone();
                        receiptBodyDuplicated.DocumentTypeDescription = "";
                        receiptBodyDuplicated.SerieId = 0;
                        receiptBodyDuplicated.Number = 0;
                        receiptBodyDuplicated.DueDate = new DateTime(1,1,1);
                        receiptBodyDuplicated.Total = -1;
                        receiptBodyDuplicated.TotalIncome = receiptBody.ReceiptTaxDetailList[i].TotalIncome;
                        receiptBodyDuplicated.TotalTaxes = receiptBody.ReceiptTaxDetailList[i].TotalTaxes;
                        receiptBodyDuplicated.DueValue = -1;
                        receiptBodyDuplicated.NetAmount = receiptBody.ReceiptTaxDetailList[i].NetAmount;
                        receiptBodyDuplicated.TaxDetailHolder = receiptBody.ReceiptTaxDetailList[i];

                        receiptBodys.Add(receiptBodyDuplicated);

                        receiptTaxesResume.Add(receiptBody.ReceiptTaxDetailList[i]);
                    }
                }

                list = receiptBodys;
            }


			var datasource = new ObjectDataSource<ReceiptBodyBE>(list);

			// Every field returns "" for filler lines (Id -1), so padding rows print empty.
			// Amounts are rounded to two decimals, away from zero, and formatted with N2.
			datasource.AddField<string>("ReceiptsBodys.Id", x => x.Id != -1 ? x.Id.ToString() : "");
			datasource.AddField<string>("ReceiptsBodys.IdHeader", x => x.Id != -1 ? x.IdHeader.ToString() : "");

			datasource.AddField<string>("ReceiptsBodys.DocumentTypeId", x => x.Id != -1 ? x.DocumentTypeId.ToString() : "");
			datasource.AddField<string>("ReceiptsBodys.DocumentTypeDescription", x => x.Id != -1 ? x.DocumentTypeDescription.ToString() : "");
            datasource.AddField<string>("ReceiptsBodys.SerieId", x => x.Id != -1 ? x.SerieId == 0 ? "" : x.SerieId.ToString() : "");
			datasource.AddField<string>("ReceiptsBodys.Number", x => x.Id != -1 ? x.Number == 0 ? "" : x.Number.ToString() : "");
			datasource.AddField<string>("ReceiptsBodys.CurrencyId", x => x.Id != -1 ? x.CurrencyId.ToString() : "");
			datasource.AddField<string>("ReceiptsBodys.CurrencyRate", x => x.Id != -1 ? Math.Round(x.CurrencyRate, 2, MidpointRounding.AwayFromZero).ToString("N2") : "");
            datasource.AddField<string>("ReceiptsBodys.Total", x => x.Id != -1 ? x.Total == -1 ? "" : Math.Round(x.Total, 2, MidpointRounding.AwayFromZero).ToString("N2") : "");
            // A due date in year 1 is the marker set on tax rows and prints as blank; other dates
            // use yyyy-MM-dd.
            datasource.AddField<string>("ReceiptsBodys.DueDate", x => x.Id != -1 ? x.DueDate.Date.Year == 1 ? "" : x.DueDate.ToString("yyyy-MM-dd") : "");
			datasource.AddField<string>("ReceiptsBodys.DueValue", x => x.Id != -1 ? x.DueValue == -1 ? "" : Math.Round(x.DueValue, 2, MidpointRounding.AwayFromZero).ToString("N2") : "");
			datasource.AddField<string>("ReceiptsBodys.NetAmount", x => x.Id != -1 ? Math.Round(x.NetAmount, 2, MidpointRounding.AwayFromZero).ToString("N2") : "");

            // These fields read TaxDetailHolder, which this method sets only on the tax rows
            // created under cash regime 1.
            datasource.AddField<string>("ReceiptTaxDetails.TaxValue", x => x.Id != -1 ? Math.Round(x.TaxDetailHolder.TaxValue, 2, MidpointRounding.AwayFromZero).ToString("N2") : "");
			datasource.AddField<string>("ReceiptTaxDetails.TotalIncome", x => x.Id != -1 ? Math.Round(x.TaxDetailHolder.TotalIncome, 2, MidpointRounding.AwayFromZero).ToString("N2") : "");
			datasource.AddField<string>("ReceiptTaxDetails.TotalTaxes", x => x.Id != -1 ? Math.Round(x.TaxDetailHolder.TotalTaxes, 2, MidpointRounding.AwayFromZero).ToString("N2") : "");


			return datasource;
		}
    }
}
