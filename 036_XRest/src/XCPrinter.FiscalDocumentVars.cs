/*
 * Supplies fiscal details for printing: a related document's series comes from its document
 * counter when its key passes the Angola electronic invoice check, and for clients with country
 * code 55 the document gets NFC-e or SAT fiscal info once, which then feeds the access key,
 * number, status and Law 12741 print variables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Business.Brazil;
using RalnoRa.Business.Brazil.SAT;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil;
using RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4;
using RalnoRa.Entities.Brazil.SAT;
using RalnoRa.Utils;

namespace XRest
{
	public partial class XCPrinter : IDisposable
	{
		private string GetRelatedDocumentSerie(DocumentsRelationsBE relatedDoc, string defaultSerie) {
			// Keys that fail the check keep the caller's series.
			if (!DocumentNature.IsAngolaElectronicInvoice(relatedDoc.RelatedKeyId)) {
				return defaultSerie;
			}

			var pos = new RalnoRa.Data.DocumentCounterProvider();
			int documentType = relatedDoc.RelatedDocumentTypeId;

			var counter = pos.Get(documentType, relatedDoc.SerieId);

			// A missing counter or null series id falls back to defaultSerie.
			return counter?.DocumentSeriesId ?? defaultSerie;
		}
		private static void AddPrintVarsForBrazilFiscalDocuments(DocumentHeaderBE document, List<PrinterVars> printVarList)
		{
			if (RalnoRa.Utils.SolroMex.ClientCountryCode != 55)
			{
				return;
			}
			// Preloaded fiscal info skips both lookups and goes straight to the variables below.
			if (NFCeManager.IsActive && document.BrFiscalDocumentInfo == null)
			{
				var sales = new SalesNFCeProvider().Get(document.Guid);
				if (sales != null && sales.Count > 0)
				{
					// Sorting on the boolean puts issue type Item7 first, else the first record in
					// provider order is used.
					SalesNFCeBE emission = sales.OrderByDescending(s => s.IssueType == TNFeInfNFeIdeTpEmis.Item7).FirstOrDefault();
					if (emission != null)
					{
						// Slashes are replaced because the identifier becomes a file name, e.g.
						// "A/7" gives "A-7-QRCode.png".
						string fileName = $"{document.DocumentIdentifier.Replace("/", "-")}-QRCode.png";
						QRCodeImageGeneratorUtil.GenerateQRCodeImage(emission.QRCode, fileName);
						// SAT_NCFE therefore prints the document's own number.
						emission.Number = document.Number;
						emission.QRCodeFileName = fileName;
						document.BrFiscalDocumentInfo = emission;
					}
				}
			}
			else if (SatFiscalManager.IsActive && document.BrFiscalDocumentInfo == null)
			{
				SalesSatBE salesSat = new SalesSatProvider().GetByDocumentHeaderGuid(document.Guid);
				if (salesSat != null)
				{
					new SatFiscalManager().LoadImagesForPrinting(salesSat);
					// The SAT serial number is read from the stored CFe XML located by access key.
					RalnoRa.Entities.Brazil.SAT.XMLModels.CFe xml = Serialize.DeserializeFromXmlUtf8<RalnoRa.Entities.Brazil.SAT.XMLModels.CFe>(
						new RalnoRa.Business.Brazil.BRExtractXMLPathFinder().GetXMLExtractPath(new BRExtractBE {
							AccessKey = salesSat.AccessKey,
							Guid = document.Guid
						}, BRDocumentType.CFE_SAT, true).ResponseData);
					salesSat.DeviceSerialNumber = xml.infCFe.ide.nserieSAT;
					document.BrFiscalDocumentInfo = salesSat;
					printVarList.Add(new PrinterVars("SAT_NUMBER", salesSat.DeviceSerialNumber));
				}
			}

			var fiscalDocumentInfo = document.BrFiscalDocumentInfo;
			if (fiscalDocumentInfo != null)
			{
				printVarList.Add(new PrinterVars("SAT_KEY", fiscalDocumentInfo.GetFormattedAccessKey()));
				printVarList.Add(new PrinterVars("SAT_NCFE", fiscalDocumentInfo.Number.ToString()));
				// The status enum is printed as its integer value.
				printVarList.Add(new PrinterVars("NFCE_STATUS", Convert.ToInt32(fiscalDocumentInfo.Status).ToString()));
				printVarList.Add(new PrinterVars("LEI12741", document.Law12741Holder));
			}
		}
	}
}
