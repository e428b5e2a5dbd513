/*
 * Turns one sales document into the variables and data tables a printer layout needs, then prints
 * it or queues it through the configured driver. If no body lines are passed in, they are loaded
 * first. It then totals and groups the lines by tax, fuel tax and item, builds the body, tax,
 * extra-field, related-document, payment, cash-register and fuel-tax DataTables, and fills one
 * PrinterVars list. _printerOrder, _currentDb, the driver objects and many GlobalVars values are
 * shared with the rest of the class. _printerOrder is set up at the start and is updated or
 * deleted at the end, depending on whether the job printed directly.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil;
using RalnoRa.Data;
using RalnoRa.Business;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.License;
using RalnoRa.Entities.DeviceAuth;

namespace XRest
{
	public partial class XCPrinter : IDisposable
	{

		/// <summary>
		/// The document and its bodies are used in place, so the changes made here reach the
		/// caller. Examples are zeroed prices, line numbers and NumberPersons raised to 1. When
		/// bodys is null, the lines come from dataTable. The deleted flag picks which lines go into
		/// the tax summary. isOffer is passed negated to PrintFromFile. forcePrintSpoolerTrue makes
		/// the job go to the database queue even when the ini setting would print directly.
		/// </summary>
		public void PrintFunctionFCONTA(DocumentHeaderBE document, List<DocumentBodyBE> bodys, string report, string dataTable, bool deleted, XConfigDocumentsSeriesBE xconfigDocumentSerie, XConfigDocumentsTypesBE xconfigDocumentType, Entity entity, UserBE user, UserBE deliveryUser, DeliveryPrintBE deliveryPrinter, string copyInformation, bool isOffer = false, List<BusinessAccountLedgerBE> directCashierProducts = null, bool forcePrintSpoolerTrue = false)
		{ 
			// This runs before any data is built because every driver branch at the end attaches
			// _printerOrder to the printer and then updates or deletes it.
			// SetPrinterOrderJobDocumentType then tags that same order as a sales job.
			InitializeNewPrinterOrder();
				SetPrinterOrderJobDocumentType (PrintJobDocumentType.Sales);
				DataTable dtGlobalDocumentRelatedDocuments, dtGlobalDocumentBodys, dtGlobalDocumentTaxes, dtGlobalDocumentPayments, dtGlobalDocumentFuelTax; 
				decimal totalShipment = 0;
				decimal totalShipmentNetAmount = 0;
				// This is null when no currency in GlobalCurrencyList matches the configured
				// second currency. The three SECONDCURRENCY variables near the end then print
				// empty strings.
				var secondDefaultCurrency = GlobalVars.GlobalCurrencyList.FirstOrDefault (x => x.Id == GlobalVars.GlobalXConfigBE.SecoundDefaultCurrency);
				// USERID and USERNAME later read user.Id and user.Name directly, so user is
				// replaced with the current employee, or failing that with a blank UserBE.
				if (user == null)
				{
					user = GlobalVars.GlobalCurrentEmployee != null ? GlobalVars.GlobalCurrentEmployee : new UserBE();
				}

				// Only lines whose Deleted flag equals (wasDeleted != 0) are counted in the
				// per-tax summary. A printout of a deleted document therefore sums the deleted
				// lines, and a normal printout sums the live ones.
				int wasDeleted = 0;
				if (deleted)
					wasDeleted = 1;

				decimal grossTotal = 0;
				decimal totalHeaderDiscountAmount = 0;
				decimal lineDiscountAmount = 0;
				bool isShipping = false;


				// Only doc.Number is copied onto the lookup header. The area, type and serie are
				// passed as separate arguments, and dataTable picks the source. From here on bodys
				// is read without null checks, so the caller or this lookup must supply a list.
				if (bodys == null)
				{
					DocumentHeaderBE doc = new DocumentHeaderBE();
					doc.Number = document.Number;
					new DocumentBodyBO(this._currentDb).GetHeaderAndBodysFromTable(document.SaleZoneAreaObjectId, 
                                                                                   document.DocumentTypeId, 
                                                                                   document.SerieId,
                                                                                   ref doc, out bodys , dataTable,null,null);
					if (bodys != null) 
					{
                        if (bodys != null)
                        {
                            // Converts the loaded lines into their printable form for this
                            // document. The filtering and zeroing below apply only to lines loaded
                            // here, not to a list the caller passes in.
                            bodys = bodys.ToCuponPrintBodyList(document);
                        }

                        if (GlobalVars.GlobalIsBrazil)
						{
							bodys.RemoveAll(x => x.ItemKeyId == "9003");
						}

						// Select is used only for its side effect of zeroing every price, total,
						// tax and discount on each line, and ToList forces it to run. Later sums
						// that read these fields, such as grossTotal and the tax totals, come out
						// as zero.
						if (GlobalVars.GlobalCouponOffer)
						{
							bodys = bodys.Select(o => { o.RetailPrice = 0; o.Total = 0; o.TotalIncome = 0; o.TotalTaxes = 0; o.TotalDiscounts = 0; o.TotalHoldingTaxes = 0; return o; }).ToList();
						}
					}  
				}


				// This pass makes four results. isShipping is true if any line is composite.
				// totalShipment and totalShipmentNetAmount sum the shipment-cost lines. grossTotal
				// and totalHeaderDiscountAmount are summed over every line.
				totalShipment = 0;
				totalShipmentNetAmount = 0;
				grossTotal = 0;
				totalHeaderDiscountAmount = 0;
				isShipping = false;
				foreach (DocumentBodyBE body in bodys)
				{
					if(body.ItemType == (int)ItemType.Composite)
					{
						isShipping = true;
					}
					if(body.ItemType == (int)ItemType.ShipmentCosts)
					{
						totalShipment += body.Total;
						totalShipmentNetAmount += body.TotalIncome;
					}
					
					// Each line's price times quantity is rounded to the currency's decimal places
					// before it is added, away from zero. For example, 0.125 × 1 with 2 places
					// adds 0.13, where banker's rounding would give 0.12. The price used is
					// RetailPrice when the document's prices include tax, otherwise NetPrice.
					if(document.HasTaxIncludedPrices)
					{
						grossTotal += Math.Round(body.RetailPrice * body.Quantity, document.OriginalCurrency.DecimalPlaces, MidpointRounding.AwayFromZero);
					}
					else
					{
						grossTotal += Math.Round(body.NetPrice * body.Quantity, document.OriginalCurrency.DecimalPlaces, MidpointRounding.AwayFromZero);
					}

					totalHeaderDiscountAmount += body.HeaderDiscountAmount;
				}

				// Gives TOTALDISCOUNTAMOUNT. For example, a document line discount of 1.50 plus
				// header discounts of 0.30 and 0.20 spread across lines gives 2.00.
				// HEADERDISCOUNTAMOUNT and LINEDISCOUNTAMOUNT print the two parts separately.
				lineDiscountAmount = document.LineDiscountAmount + totalHeaderDiscountAmount;
				// Holds at most one entry per TaxId. The loop below either creates an entry or
				// adds to the existing one, which keeps the SingleOrDefault lookup from finding
				// two matches.
				List<TaxResultBE> listTaxResultBE = new List<TaxResultBE>();

				decimal totalValueOfProdutsNationalTax = 0;
				decimal totalValueOfProdutsImportedTax = 0;
				decimal totalValueOfProdutsStateTax = 0;
				decimal totalValueOfProdutsMunicipalTax = 0;

				ItemBE brItemTemp = null;

				NcmBE ncmTemp = null;
				TaxResultBE result = null;
				XConfigTaxesBE tax = null;

				int i = 0;
				// Numbers bodys from 1 in list order. ldetTemp is copied later, so lines removed
				// from the printed table afterwards still hold their numbers, and the printed
				// sequence can skip values.
				while (i < bodys.Count)
				{
					bodys[i].LineNumber = i + 1;
					// Each line is checked against every configured tax, and its amounts are added
					// under the one whose Id equals the line's TaxId. For example, two lines with
					// TaxId 3, tax 2.30 and 1.15, and net 10.00 and 5.00 make one entry with
					// TotalTaxes 3.45 and TaxIncidence 15.00. TaxValue, the type and the
					// descriptions come from the first matching line and its tax.
					for (int j = 0; j < GlobalVars.GlobalListTaxes.Count; j++)
					{
						var body = bodys[i];
						tax = GlobalVars.GlobalListTaxes[j];
						if (body.Deleted == (wasDeleted != 0) && body.TaxId == tax.Id)
						{
							result = listTaxResultBE.Where(taxr => taxr.TaxId == body.TaxId).SingleOrDefault();
							if (result != null)
							{
								result.TotalTaxes += body.TotalTaxAmount;
								result.TaxIncidence += body.TotalNetAmount;
							}
							else
							{
								result = new TaxResultBE();
								result.TotalTaxes = 0.0m;
								result.TaxId = body.TaxId;
								result.TaxType = tax.TaxType;
								result.TaxValue = body.TaxValue;
								result.TotalTaxes = body.TotalTaxAmount;
								result.TaxIncidence = body.TotalNetAmount;
								result.TaxDocDescription = tax.DocumentDescription;
								result.TaxDescription = tax.Description;
								listTaxResultBE.Add(result);
							}
						}
					}

					// Only for client country code 55, a non-empty NCM list and a positive
					// document total. Each line's item NCM rate, as a percentage, is applied to
					// the line total and added to one of four buckets. For example, a rate of
					// 13.45 on a 20.00 line adds 2.69. Lines with no matching item or NCM, or with
					// a region outside 0–3, add nothing.
					if ((SolroMex.ClientCountryCode == 55) && (GlobalVars.GlobalListNcmBE != null && GlobalVars.GlobalListNcmBE.Count > 0 && document.Total > 0))
					{
						brItemTemp = GlobalVars.GlobalListItemBE.FirstOrDefault(o => o.KeyId == bodys[i].ItemKeyId);
						if (brItemTemp != null)
						{
							ncmTemp = GlobalVars.GlobalListNcmBE.FirstOrDefault(o => o.Code == brItemTemp.NcmCode);
							if (ncmTemp != null)
							{
								switch (brItemTemp.NcmRegion) //[0 -Nacional;1 -Importação;2 -Estadual;3 -Municipal]"
								{
									case 0: totalValueOfProdutsNationalTax += ((ncmTemp.NationalTax / 100) * bodys[i].Total);
										break;
									case 1: totalValueOfProdutsImportedTax += ((ncmTemp.ImportedTax / 100) * bodys[i].Total);
										break;
									case 2: totalValueOfProdutsStateTax += ((ncmTemp.StateTax / 100) * bodys[i].Total);
										break;
									case 3: totalValueOfProdutsMunicipalTax += ((ncmTemp.MunicipalTax / 100) * bodys[i].Total);
										break;
								}
							}
						}
					}

					++i;
				}

				// This is a separate list, so lines removed from it below still count in bodys.
				// bodys is used for LINESCOUNT, the QR code, the quantity counts and ORDERNUMBER.
				// Only ldetTemp becomes the printed body table.
				var ldetTemp = new List<DocumentBodyBE>(bodys);
				var globalfueltaxitemkeyid_list = new List<string>();
				var fuelTaxsList = new List<FuelTaxDescriptor>();

				// Fuel-tax lines are grouped by their parent line's item key, compared without
				// regard to case. The first detail line of a group is removed from ldetTemp and
				// starts a descriptor. Later details only add their net amount. For example,
				// details of 0.40 and 0.25 under parent item "A" give one descriptor with
				// FuelTaxAmount 0.65.
				if (SolroMex.IsModuleActive(LicenseModules.FuelTaxDescription))
				{
					if (bodys.Any(x => (GlobalVars.GlobalDictionaryItems.ContainsKey(x.ItemKeyId)) && GlobalVars.GlobalDictionaryItems[x.ItemKeyId].IsInformativeEcoTax()))
					{
						foreach (var fuelTaxDetail in bodys.Where(x => GlobalVars.GlobalDictionaryItems.ContainsKey(x.ItemKeyId) && GlobalVars.GlobalDictionaryItems[x.ItemKeyId].IsInformativeEcoTax() && !GlobalVars.GlobalDictionaryItems[x.ItemKeyId].IsUndeductableEcoTax()).ToList())
						{
							// A detail line whose ParentGuid matches no line, or whose parent has
							// a blank item key, is not grouped and stays in the printed table.
							DocumentBodyBE fuelparentproductdetail = bodys.FirstOrDefault(x => x.Guid == fuelTaxDetail.ParentGuid);
							if (fuelparentproductdetail != null)
							{
								var groupId = fuelparentproductdetail.ItemKeyId;
								if (!string.IsNullOrWhiteSpace(groupId))
								{
									FuelTaxDescriptor fTax = fuelTaxsList.FirstOrDefault(x => x.ItemKeyId.Equals(groupId, StringComparison.InvariantCultureIgnoreCase));
									if (fTax == null)
                                    {
                                        ldetTemp.RemoveAll(x => fuelTaxDetail.Guid == x.Guid);
                                        fTax = new FuelTaxDescriptor();
                                        fTax.ItemKeyId = groupId;
                                        fTax.FuelTaxAmount = fuelTaxDetail.TotalNetAmount;

                                        // The descriptor is kept only when the parent item is
                                        // found in GlobalDictionaryItems. Its seven ExtraInfo
                                        // properties fill the nomenclature, designation, energy
                                        // percentages, CO2 value and unit, and overcharge. The
                                        // numeric ones are converted with StringToDecimal. The
                                        // same parent key is added to globalfueltaxitemkeyid_list,
                                        // which later feeds the extra-fields query.
                                        ItemBE ecoTaxItem = null;
                                        if (GlobalVars.GlobalDictionaryItems.ContainsKey(fuelparentproductdetail.ItemKeyId))
                                        {
                                            ecoTaxItem = GlobalVars.GlobalDictionaryItems[fuelparentproductdetail.ItemKeyId];
                                        }

                                        if (ecoTaxItem != null)
                                        {
                                            fTax.Nomenclature = ecoTaxItem.ExtraInfo.PropertyValue1;
                                            fTax.Designation = ecoTaxItem.ExtraInfo.PropertyValue2;
                                            fTax.FossilEnergyPercentage = ecoTaxItem.ExtraInfo.PropertyValue3.StringToDecimal();
                                            fTax.RenewableEnergyPercentage = ecoTaxItem.ExtraInfo.PropertyValue4.StringToDecimal();
                                            fTax.CO2Value = ecoTaxItem.ExtraInfo.PropertyValue5.StringToDecimal();
                                            fTax.CO2Unit = ecoTaxItem.ExtraInfo.PropertyValue6;
                                            fTax.BiofuelOvercharge = ecoTaxItem.ExtraInfo.PropertyValue7.StringToDecimal();
                                            fuelTaxsList.Add(fTax);
                                            globalfueltaxitemkeyid_list.Add(fuelparentproductdetail.ItemKeyId);
                                        }
                                    }
                                    else
                                    {
                                        fTax.FuelTaxAmount += fuelTaxDetail.TotalNetAmount;
                                    }
								}
							}
						}
					}
				}
				// This table is built and passed to the driver even when no fuel tax was found.
				// The layout can check HAVEFUELINFO to decide whether to use it.
				dtGlobalDocumentFuelTax = fuelTaxsList.ToDataTable();


				// The join keeps only lines whose item exists in GlobalListItemBE. For each such
				// line whose item has ExcludeDetailOnDocs, its child lines, those whose ParentGuid
				// is that line's Guid, are removed from ldetTemp. The parent line itself stays
				// printed. This runs only when at least one composite line was seen.
				if (isShipping)
				{
					if (GlobalVars.GlobalListItemBE != null)
					{
						foreach (var item in bodys.Join(GlobalVars.GlobalListItemBE,
							b => b.ItemKeyId,
							item => item.KeyId,
							(b, item) => new { b, item })
							.Where(a => a.item.ExcludeDetailOnDocs)
							.Select(a => a.b))
                        {
							ldetTemp.RemoveAll(x => x.ParentGuid == item.Guid);
						}
					}
				}

				// The printed body table is built after both removal steps, so it lacks the first
				// fuel-tax detail of each group and the children of excluded-detail items.
				dtGlobalDocumentBodys = ldetTemp.ToDataTable();

                // For country code 55, two integer columns are added to every body row. Their
                // values come from the item found by the row's ItemKeyId, or are 0 when the key is
                // not in GlobalDictionaryItems. This relies on ToDataTable producing an ItemKeyId
                // column.
                if (SolroMex.ClientCountryCode == 55)
				{
					if (dtGlobalDocumentBodys != null)
                    {
						dtGlobalDocumentBodys.Columns.Add(new DataColumn("ItemNCMCode", typeof(int)));
						dtGlobalDocumentBodys.Columns.Add(new DataColumn("ItemCESTCode", typeof(int)));

						ItemBE _Item = null;
						int valueNCM = 0;
						int valueCEST = 0;

						for (int rowIndex = 0; rowIndex < dtGlobalDocumentBodys.Rows.Count; rowIndex++)
						{
							if (GlobalVars.GlobalDictionaryItems.ContainsKey(dtGlobalDocumentBodys.Rows[rowIndex]["ItemKeyId"].ToString()))
							{
								_Item = GlobalVars.GlobalDictionaryItems[dtGlobalDocumentBodys.Rows[rowIndex]["ItemKeyId"].ToString()];
							}
							else	
								_Item = null;
							if( _Item == null)
							{
								valueNCM = 0;
								valueCEST = 0;
							}
							else
							{
								valueNCM = _Item.NcmCode;
								valueCEST = _Item.CestCode;
							}	

							dtGlobalDocumentBodys.Rows[rowIndex]["ItemNCMCode"] = valueNCM;
							dtGlobalDocumentBodys.Rows[rowIndex]["ItemCESTCode"] = valueCEST;
						}
					}
				}

				// Every column is a string. The tax values are formatted as text here, so the
				// layout receives them already rounded, as in "0.00".
				dtGlobalDocumentTaxes = new DataTable();
                dtGlobalDocumentTaxes.Columns.Add("TAXID", typeof(string));
                dtGlobalDocumentTaxes.Columns.Add("TAXVALUE", typeof(string));
                dtGlobalDocumentTaxes.Columns.Add("TOTALTAXES", typeof(string));
                dtGlobalDocumentTaxes.Columns.Add("TAXDESCRIPTION", typeof(string));
                dtGlobalDocumentTaxes.Columns.Add("TAXDOCDESCRIPTION", typeof(string));
                dtGlobalDocumentTaxes.Columns.Add("TAXINCIDENCE", typeof(string));
                dtGlobalDocumentTaxes.Columns.Add("TAXTYPE", typeof(string));
                dtGlobalDocumentTaxes.Columns.Add("TOTALBYTAX", typeof(string));

				DataTable BnsExtraFields = new DataTable();
				string[] itemkeys = ldetTemp.Select(o => o.ItemKeyId).ToArray();
				// Extra fields are requested for the items that will print plus the fuel-tax
				// parent items. The parent keys can repeat keys already in itemkeys.
				BnsExtraFields = new ItemsExtraFieldsProvider(this._currentDb).GetAllItemsExtraFields(itemkeys, globalfueltaxitemkeyid_list.ToArray());
				dtGlobalDocumentRelatedDocuments = new DataTable();
				dtGlobalDocumentRelatedDocuments.Columns.Add("RELATEDDOCUMENTTYPEID", typeof(string));
				dtGlobalDocumentRelatedDocuments.Columns.Add("RELATEDKEYID", typeof(string));
				dtGlobalDocumentRelatedDocuments.Columns.Add("RELATEDNUMBER", typeof(string));
				dtGlobalDocumentRelatedDocuments.Columns.Add("RELATEDSERIEID", typeof(string));
				dtGlobalDocumentRelatedDocuments.Columns.Add("RELATEDCREATIONDATE", typeof(string));

				// RELATEDDOCUMENTCOUNT uses the full relation count. Relations with a null
				// RelatedKeyId add no row, so the count can be larger than the number of rows in
				// this table.
				int relatedDocumentCount = 0;
				if(document.RelationDocumentsList != null)
				{
					relatedDocumentCount = document.RelationDocumentsList.Count;
					foreach (DocumentsRelationsBE item in document.RelationDocumentsList)
					{
						if (item.RelatedKeyId != null)
						{
							// The serie is printed as is, unless electronic invoicing is
							// configured, in which case GetRelatedDocumentSerie supplies it. The
							// creation date is always written as yyyy-MM-dd.
							string relatedDocumentSerie = !GlobalVars.IsElectronicInvoiceAOConfigured ? item.RelatedSerieId.ToString() : GetRelatedDocumentSerie(item, item.RelatedSerieId.ToString());
							dtGlobalDocumentRelatedDocuments.Rows.Add(item.RelatedDocumentTypeId.ToString(), item.RelatedKeyId, item.RelatedNumber.ToString(), relatedDocumentSerie, item.RelatedCreationDate.ToString("yyyy-MM-dd"));
						}
					}
				}

				// Orders the tax rows by rate, lowest first. List.Sort is not stable, so two
				// entries with the same TaxValue may come out in either order.
				listTaxResultBE.Sort(delegate (TaxResultBE X, TaxResultBE Y) {
					return X.TaxValue.CompareTo(Y.TaxValue);
				});

				foreach (TaxResultBE item in listTaxResultBE)
				{
					// TOTALBYTAX rounds the two parts before adding them. For example, incidence
					// 15.004 gives 15.00 and taxes 3.455 gives 3.46, for a total of 18.46.
					// Rounding the sum 18.459 instead would also give 18.46, but other inputs can
					// differ by one cent.
					dtGlobalDocumentTaxes.Rows.Add(item.TaxId.ToString(),
						 item.TaxValue.ToString(),
						 item.TotalTaxes.ToString("0.00"),
						 item.TaxDescription,
						 item.TaxDocDescription,
						 item.TaxIncidence.ToString("0.00"),
						 item.TaxType,
						 (Math.Round(item.TaxIncidence, 2, MidpointRounding.AwayFromZero) + Math.Round(item.TotalTaxes, 2, MidpointRounding.AwayFromZero)).ToString("0.00")
					  );
				}
				// Payment lines already attached to the document are used when there are any.
				// Otherwise they are looked up by number, serie and document type.
				if (document.GetInvoicePaymentDetails == null || document.GetInvoicePaymentDetails.Count == 0)
				{
					dtGlobalDocumentPayments = Function.GetPaymentsDataTable(document.Number, document.SerieId, document.DocumentTypeId);
				}
				else
				{
					dtGlobalDocumentPayments = document.GetInvoicePaymentDetails.ToDataTable();
				}
				List<PrinterVars> VariablesCollection = new List<PrinterVars>();

				// With a delivery printout, the four headline totals and the delivery variables
				// come from deliveryPrinter. Otherwise TOTAL is the document's PaidAmount and
				// SUBTOTAL its Total, and the delivery variables are built from the document and
				// deliveryUser.
				if (deliveryPrinter != null)
				{
					VariablesCollection.Add(new PrinterVars("TOTAL", deliveryPrinter.Total.ToString ("0.00")));
					VariablesCollection.Add(new PrinterVars("SUBTOTAL", deliveryPrinter.SubTotal.ToString("0.00")));
					if (SolroMex.ClientCountryCode == 55)
					{
						VariablesCollection.Add(new PrinterVars("SERVICETAXVALUE", deliveryPrinter.Tax.ToString("0.00")));
					}
					VariablesCollection.Add(new PrinterVars("TOTALDISCOUNTS", deliveryPrinter.Discount.ToString("0.00")));

					List<PrinterVars> VariablesDelivery = GetDeliveryPrintVars(deliveryPrinter);
					VariablesCollection.AddRange(VariablesDelivery);
				}
				else
				{
					VariablesCollection.Add(new PrinterVars("TOTAL", document.PaidAmount.ToString("0.00")));
					VariablesCollection.Add(new PrinterVars("SUBTOTAL", document.Total.ToString("0.00")));
					if (SolroMex.ClientCountryCode == 55)
					{
						VariablesCollection.Add(new PrinterVars("SERVICETAXVALUE", document.TotalServiceTax.ToString("0.00")));
					}
					VariablesCollection.Add(new PrinterVars("TOTALDISCOUNTS", document.TotalDiscounts.ToString("0.00")));

					List<PrinterVars> VariablesDelivery = GetDeliveryPrintVars(document, deliveryUser);
					VariablesCollection.AddRange(VariablesDelivery);
				}

				// BRTRIBUTA is the sum of the four buckets built in the line loop. Outside the
				// country-code-55 case all five values print as 0.00.
				VariablesCollection.Add(new PrinterVars("BRTRIBUTA", (totalValueOfProdutsNationalTax + totalValueOfProdutsImportedTax + totalValueOfProdutsStateTax + totalValueOfProdutsMunicipalTax).ToString("0.00")));
				VariablesCollection.Add(new PrinterVars("BRTRIBUTANACIONAL", totalValueOfProdutsNationalTax.ToString("0.00")));
				VariablesCollection.Add(new PrinterVars("BRTRIBUTAIMPORT", totalValueOfProdutsImportedTax.ToString("0.00")));
				VariablesCollection.Add(new PrinterVars("BRTRIBUTAESTATAL", totalValueOfProdutsStateTax.ToString("0.00")));
				VariablesCollection.Add(new PrinterVars("BRTRIBUTAMUNICIPAL", totalValueOfProdutsMunicipalTax.ToString("0.00")));

				// For country code 244 the identifier comes from GetDocumentIdentifierAO.
				// Otherwise it is built as "Nature: KeyId Serie/Number". For example, nature N,
				// key K, serie 2 and number 15 give "N: K 2/15".
				if (SolroMex.ClientCountryCode == 244)
				{
					VariablesCollection.Add(new PrinterVars("DOCUMENTID", Extensions.GetDocumentIdentifierAO(document, xconfigDocumentType)));
				}
				else
				{
					VariablesCollection.Add(new PrinterVars("DOCUMENTID", xconfigDocumentType.Nature + ": " +
																			 document.DocumentKeyId + " " +
																			 document.SerieId + "/" +
																			 document.Number));
				}

				VariablesCollection.Add(new PrinterVars("COPYINFO", copyInformation));
				VariablesCollection.Add(new PrinterVars("SUBTOTALREFERENCES", Function.GetSubtotalReferenceString(document.SubTotalReference)));
				VariablesCollection.Add(new PrinterVars("BUSINESS_DATA_GLOBAL", GlobalVars.BusinessDataGlobal));
				VariablesCollection.Add(new PrinterVars("FISCAL_DATA", Constant.GetFiscalData(xconfigDocumentSerie, document)));
				VariablesCollection.Add(new PrinterVars("SERIE", document.SerieId.ToString()));
				VariablesCollection.Add(new PrinterVars("DOCUMENTTYPEID", document.DocumentTypeId.ToString()));
				VariablesCollection.Add(new PrinterVars("SESSION", document.Session.ToString()));
				VariablesCollection.Add(new PrinterVars("DOCUMENTSHORTDESCRIPTION", document.DocumentKeyId));
				VariablesCollection.Add(new PrinterVars("DOCUMENTDESCRIPTION", document.DocumentTypeDescriptionHolder));
				VariablesCollection.Add(new PrinterVars("TOTALHOLDINGTAXES", document.TotalHoldingTaxes.ToString("0.00")));
				VariablesCollection.Add(new PrinterVars("HOLDINGTAXVALUE", document.HoldingTaxValue.ToString("0.00")));
				VariablesCollection.Add(new PrinterVars("DOCUMENTNUMBER", document.Number.ToString()));
				VariablesCollection.Add(new PrinterVars("NUMDOCCX", document.NumDocCX.ToString()));
				VariablesCollection.Add(new PrinterVars("SHIFT", document.Shift.ToString()));
				VariablesCollection.Add(new PrinterVars("TABLE", document.SaleZoneAreaObjectId.ToString()));
                VariablesCollection.Add(new PrinterVars("SIGNATUREPT",  document.SignatureStampPT == null ? "" :  document.SignatureStampPT.ToString()));
				// This is added before NumberPersons is raised to 1 further down, so it keeps the
				// document's original value, which can be 0.
				VariablesCollection.Add(new PrinterVars("TOTALCUSTOMERS", document.NumberPersons.ToString()));
				VariablesCollection.Add(new PrinterVars("CREATIONUSERID", document.CreationUserId.ToString()));
				VariablesCollection.Add(new PrinterVars("CREATIONDATE", document.CreationDate.FormatDate()));
				VariablesCollection.Add(new PrinterVars("CLOSEUSERID", document.CloseUserId.ToString()));
				VariablesCollection.Add(new PrinterVars("CLOSEDATE", document.CloseDate.FormatDate()));
				// Hour, minutes and seconds of the close time are exposed as separate two-digit
				// fields for layouts that place them apart.
				VariablesCollection.Add(new PrinterVars("CLOSEHOUR", document.CloseDate.ToString("HH")));
				VariablesCollection.Add(new PrinterVars("CLOSEMINUTES", document.CloseDate.ToString("mm")));
				VariablesCollection.Add(new PrinterVars("CLOSESECONDS", document.CloseDate.ToString("ss")));
				VariablesCollection.Add(new PrinterVars("ENTITYKEYID", document.EntityKeyId.ToString()));
				// Calls Equals on InvoiceType, and in the country-351 case on EntityVat, so these
				// must not be null here. When the type is FS and the country is 351, the
				// description is blank unless the VAT equals the compared value, in which case the
				// fixed text is printed. In every other case a null description prints blank and
				// any other prints as is.
				VariablesCollection.Add(new PrinterVars("ENTITYDESCRIPTION", (document.InvoiceType.Equals("FS")) && (SolroMex.ClientCountryCode == 351 && (!document.EntityVat.Equals("999999990"))) ? "" : (document.EntityDescription != null ? (((document.InvoiceType.Equals("FS")) && (SolroMex.ClientCountryCode == 351) && (document.EntityVat.Equals("999999990"))) ? "Consumidor Final" : document.EntityDescription.ToString()) : "")));
				// For FS documents under country code 351, the customer address, postal code, city
				// and state are all printed blank. Null fields also print blank.
				VariablesCollection.Add(new PrinterVars("ENTITYADDRESS", document.InvoiceType.Equals("FS") && SolroMex.ClientCountryCode == 351 ? "" : document.EntityAddress == null ? "" : document.EntityAddress.ToString()));
				VariablesCollection.Add(new PrinterVars("ENTITYPOSTALCODE", document.InvoiceType.Equals("FS") && SolroMex.ClientCountryCode == 351 ? "" : document.EntityPostalCode == null ? "" : document.EntityPostalCode.ToString()));
				VariablesCollection.Add(new PrinterVars("ENTITYCITY", document.InvoiceType.Equals("FS") && SolroMex.ClientCountryCode == 351 ? "" : document.EntityCity == null ? "" : document.EntityCity.ToString()));
				VariablesCollection.Add(new PrinterVars("ENTITYSTATE", document.InvoiceType.Equals("FS") && SolroMex.ClientCountryCode == 351 ? "" : document.EntityState == null ? "" : document.EntityState.ToString()));
				VariablesCollection.Add(new PrinterVars("ENTITYVAT", document.EntityVat == null ? "" : document.EntityVat.ToString()));
				VariablesCollection.Add(new PrinterVars("DISCOUNTVALUE", document.DiscountValue.ToString("0.00")));
				VariablesCollection.Add(new PrinterVars("TOTALINCOME", document.TotalIncome.ToString("0.00")));
				VariablesCollection.Add(new PrinterVars("TOTALTAXES", document.TotalTaxes.ToString("0.00")));
				VariablesCollection.Add(new PrinterVars("ROUNDVALUE", document.RoundValue.ToString("0.00")));
				// Adds the discounts back to the total. For example, Total 18.00 with
				// TotalDiscounts 2.00 prints 20.00.
				VariablesCollection.Add(new PrinterVars("TOTALWITHOUTDISCOUNTS", (document.TotalDiscounts + document.Total).ToString("0.00")));
				VariablesCollection.Add(new PrinterVars("USERID", user.Id.ToString()));
				VariablesCollection.Add(new PrinterVars("USERNAME", user.Name.ToString()));
				VariablesCollection.Add(new PrinterVars("TABLENUMBER", document.SaleZoneAreaObjectId.ToString()));
				VariablesCollection.Add(new PrinterVars("SESSIONDATE", Function.GetSessionDateTime (GlobalVars.GlobalXConfigBE).ToString("yyyy-MM-dd HH:mm")));
				VariablesCollection.Add(new PrinterVars("OSDATE", document.OsDate.FormatDate()));
				VariablesCollection.Add(new PrinterVars("OSTIME", document.OsDate.ToString("HH:mm:ss")));
				VariablesCollection.Add(new PrinterVars("PAYMENTTYPE", document.PaymentType.ToString()));
				// When the document has no payment-type entity, a translated fallback text is
				// printed instead.
				VariablesCollection.Add(new PrinterVars("PAYMENTDESCRIPTION", document.PaymentTypeEntity != null ? document.PaymentTypeEntity.Description : Language.Translate(34139)));

				// PIXENDTOENDID is added only when there is a Pix (PX) payment. Templates must handle
				// this value being absent.
				var invoicePaymentDetail = document.GetInvoicePaymentDetails?.Find(x => x.PaymentMechanism.Equals(PaymentMechanism.PX.ToString()));
				if (invoicePaymentDetail != null)
				{
					// Every step is null-conditional, so a PX payment without transaction details
					// adds PIXENDTOENDID with a null value.
					var pixEndToEndId = invoicePaymentDetail?.PixPaymentDetail?.PixTransaction?.EndToEndId;
					VariablesCollection.Add(new PrinterVars("PIXENDTOENDID", pixEndToEndId));
				}

				// PaymentModeEntity is read without a null check, so the document must have one
				// set.
				VariablesCollection.Add(new PrinterVars("PAYMENTMODE", document.PaymentModeEntity.Description));
				VariablesCollection.Add(new PrinterVars("DUEDATE", document.DueDate.FormatDate()));
				VariablesCollection.Add(new PrinterVars("LOADPLACEDATE", document.LoadPlaceDate.FormatDate()));
				VariablesCollection.Add(new PrinterVars("LOADPLACETIME", document.LoadPlaceDate.ToString("HH:mm")));
				VariablesCollection.Add(new PrinterVars("UNLOADPLACEDATE", document.UnloadPlaceDate.FormatDate()));
				VariablesCollection.Add(new PrinterVars("UNLOADPLACETIME", document.UnloadPlaceDate.ToString("HH:mm")));
				// Load and unload descriptions are blank for FS documents under country code 351.
				// Otherwise the address is resolved by GetAddress and then converted for coupon
				// printing.
				VariablesCollection.Add(new PrinterVars("LOADPLACEDESCRIPTION", (document.InvoiceType.Equals("FS")) && (SolroMex.ClientCountryCode == 351) ? "" : Extensions.ToCuponPrint(FunctionValidation.GetAddress(document.LoadPlaceDescription))));
				VariablesCollection.Add(new PrinterVars("UNLOADPLACEDESCRIPTION", (document.InvoiceType.Equals("FS")) && (SolroMex.ClientCountryCode == 351) ? "" : Extensions.ToCuponPrint(FunctionValidation.GetAddress(document.UnloadPlaceDescription))));
				VariablesCollection.Add(new PrinterVars("INVOICEOBS", document.Obs));
				VariablesCollection.Add(new PrinterVars("RECEIPT_CC", GetCheckingAccountReceipt(document)));
				VariablesCollection.Add(new PrinterVars("FREE_PASS", GetFreePassReceipt(document)));
				// Raising the count to at least 1 keeps the decimal division below from throwing
				// on zero. For example, PaidAmount 30.00 with 0 persons becomes 1 person and
				// prints 30.00, while 4 persons print 7.50. The change is written to the caller's
				// document.
				if (document.NumberPersons <= 0) 
				{
					document.NumberPersons = 1;
				}
				VariablesCollection.Add(new PrinterVars("NUMBERPERSONS", document.NumberPersons.ToString()));
				VariablesCollection.Add(new PrinterVars("TOTALBYPERSON", (document.PaidAmount / document.NumberPersons).ToString("0.00")));
				// When the symbol is "€", the currency key id is printed in its place.
				VariablesCollection.Add(new PrinterVars("CURRENCYSYMBOL",document.OriginalCurrencySymbol == "€" ? document.OriginalCurrencyKeyId : document.OriginalCurrencySymbol));
				VariablesCollection.Add(new PrinterVars("CURRENCYKEYID", document.OriginalCurrencyKeyId));
				VariablesCollection.Add(new PrinterVars("CURRENCYSYMBOLPOSITION", document.OriginalCurrency.SymbolPosition.ToString()));
				VariablesCollection.Add(new PrinterVars("ATDOCCODEID", document.ATDocCodeId));
				VariablesCollection.Add(new PrinterVars("ATCUD", document.ATCUD));
				// The QR code is built from the full bodys list, not the filtered ldetTemp.
				VariablesCollection.Add(new PrinterVars("QRCODE", new DocumentHeaderBO(_currentDb).QRCode(document, bodys)));
				VariablesCollection.Add(new PrinterVars("CARRIERDESCRIPTION", document.CarrierDescription));
				VariablesCollection.Add(new PrinterVars("RELATEDDOCUMENTCOUNT", relatedDocumentCount.ToString()));
				VariablesCollection.Add(new PrinterVars("INVOICETYPE", !string.IsNullOrEmpty(document.InvoiceType) ? document.InvoiceType.ToString() : ""));
				VariablesCollection.Add(new PrinterVars("COPYNUMBER", document.NumberCopies.ToString()));
				VariablesCollection.Add(new PrinterVars("CASHREGIME", xconfigDocumentSerie.CashRegime == 1 ? "IVA - regime de caixa" : ""));
				// With no payment table, the count defaults to "1".
				VariablesCollection.Add(new PrinterVars("PAYMENTTYPECOUNT", dtGlobalDocumentPayments == null ? "1" : dtGlobalDocumentPayments.Rows.Count.ToString()));
				VariablesCollection.Add(new PrinterVars("LINESCOUNT", bodys.Count.ToString()));

				string tempMsgTaxPointDate = string.Empty;
				// Only the first line's tax-point date is compared with the document's creation
				// date. When they differ on an FT or FR document, country code 351 or 244 gets its
				// own notice text, and the date shown is the first line's CreationDate. In every
				// other case TAXPOINTDATE is an empty string.
				if (bodys.Count > 0)
				{
					if (!bodys[0].TaxPointDate.Date.Equals(document.CreationDate.Date))
					{
						if (document.InvoiceType.Equals("FT") || document.InvoiceType.Equals("FR"))
						{
							if (SolroMex.ClientCountryCode == 351)
							{
								tempMsgTaxPointDate = "(Alinea f do nº5 do Artº 36 CIVA)\nOs artigos foram colocados à disposição do adquirente em " + bodys[0].CreationDate.ToString("yyyy-MM-dd");
							}
							else if (SolroMex.ClientCountryCode == 244)
							{
								tempMsgTaxPointDate = "Os artigos foram colocados à disposição do adquirente em " + bodys[0].CreationDate.ToString("yyyy-MM-dd");
							}
						}
					}
				 }

                VariablesCollection.Add(new PrinterVars("TAXPOINTDATE", tempMsgTaxPointDate));
                // The document total is converted from the base currency at the document's
                // CurrencyRate, then rounded away from zero to the second currency's decimal
                // places. For example, 10.005 with 2 places gives 10.01. It is printed with plain
                // ToString, not a fixed mask.
                VariablesCollection.Add(new PrinterVars("SECONDCURRENCYTOTAL", secondDefaultCurrency == null ? string.Empty : Math.Round(secondDefaultCurrency.FromBaseCurrency(document.Total, document.CurrencyRate), secondDefaultCurrency.DecimalPlaces, MidpointRounding.AwayFromZero).ToString() ));
                VariablesCollection.Add(new PrinterVars("SECONDCURRENCYSYMBOL", secondDefaultCurrency != null ? secondDefaultCurrency.Symbol : string.Empty));
                VariablesCollection.Add(new PrinterVars("SECONDCURRENCYSYMBOLPOSITION", secondDefaultCurrency == null ? string.Empty : secondDefaultCurrency.SymbolPosition.ToString()));
				// Appends further variables to the same collection, after the ones above and
				// before those added below.
				AddPrintVarsForBrazilFiscalDocuments(document, VariablesCollection);

				VariablesCollection.Add(new PrinterVars("EMISSIONREASON", document.EmissionReason));
				VariablesCollection.Add(new PrinterVars("STATUSREASON", document.StatusReason));
				VariablesCollection.Add(new PrinterVars("DUEVALUE", document.DueValueString));

                // RAL carries the serie's value only when ValidateFunctionActiveProtection returns
                // true. Otherwise it is an empty string.
                if (FunctionValidation.ValidateFunctionActiveProtection())
                {
                    VariablesCollection.Add(new PrinterVars("RAL", xconfigDocumentSerie.Ral));
                }
                else
                {
                    VariablesCollection.Add(new PrinterVars("RAL", string.Empty));
                }

				// A null entity, or one whose KeyId is "0", is treated as having no customer data,
				// and every entity contact field prints empty.
				if (entity != null && !entity.KeyId.Equals("0"))
				{
					VariablesCollection.Add(new PrinterVars("ENTITYPHONE1", entity.Phone1));
					VariablesCollection.Add(new PrinterVars("ENTITYPHONE2", entity.Phone2));
					VariablesCollection.Add(new PrinterVars("ENTITYMOBILEPHONE1", entity.MobilePhone1));
					VariablesCollection.Add(new PrinterVars("ENTITYMOBILEPHONE2", entity.MobilePhone2));
					VariablesCollection.Add(new PrinterVars("ENTITYFAX1", entity.Fax1));
					VariablesCollection.Add(new PrinterVars("ENTITYFAX2", entity.Fax2));
					VariablesCollection.Add(new PrinterVars("ENTITYEMAIL1", entity.Email1));
					VariablesCollection.Add(new PrinterVars("ENTITYEMAIL2", entity.Email2));
					VariablesCollection.Add(new PrinterVars("ENTITYLATITUDE", entity.Latitude));
					VariablesCollection.Add(new PrinterVars("ENTITYLONGITUDE", entity.Longitude));
					VariablesCollection.Add(new PrinterVars("ENTITYCONTACTNAME", entity.ContactName));
					VariablesCollection.Add(new PrinterVars("ENTITYCONTACTPHONE", entity.ContactPhone));
					VariablesCollection.Add(new PrinterVars("ENTITYCONTACTEMAIL", entity.ContactEmail));
					VariablesCollection.Add(new PrinterVars("ENTITYINSURANCE", entity.Insurance));
					VariablesCollection.Add(new PrinterVars("ENTITYOBS", entity.Obs));
					// The holding-tax type is worked out from the entity and the document
					// together.
					VariablesCollection.Add(new PrinterVars("ENTITYHOLDINGTAXTYPE", GetEntityHoldingTaxType(entity, document)));
					VariablesCollection.Add(new PrinterVars("ENTITYCARD", entity.CustomerCard));
					VariablesCollection.Add(new PrinterVars("ENTITYCARDNUMBER", entity.CustomerCardNumber.ToString()));
				}
				else
				{
					VariablesCollection.Add(new PrinterVars("ENTITYPHONE1", ""));
					VariablesCollection.Add(new PrinterVars("ENTITYPHONE2", ""));
					VariablesCollection.Add(new PrinterVars("ENTITYMOBILEPHONE1", ""));
					VariablesCollection.Add(new PrinterVars("ENTITYMOBILEPHONE2", ""));
					VariablesCollection.Add(new PrinterVars("ENTITYFAX1", ""));
					VariablesCollection.Add(new PrinterVars("ENTITYFAX2", ""));
					VariablesCollection.Add(new PrinterVars("ENTITYEMAIL1", ""));
					VariablesCollection.Add(new PrinterVars("ENTITYEMAIL2", ""));
					VariablesCollection.Add(new PrinterVars("ENTITYLATITUDE", ""));
					VariablesCollection.Add(new PrinterVars("ENTITYLONGITUDE", ""));
					VariablesCollection.Add(new PrinterVars("ENTITYCONTACTNAME", ""));
					VariablesCollection.Add(new PrinterVars("ENTITYCONTACTPHONE", ""));
					VariablesCollection.Add(new PrinterVars("ENTITYCONTACTEMAIL", ""));
					VariablesCollection.Add(new PrinterVars("ENTITYINSURANCE", ""));
					VariablesCollection.Add(new PrinterVars("ENTITYBALANCE", ""));
					VariablesCollection.Add(new PrinterVars("ENTITYOBS", ""));
					VariablesCollection.Add(new PrinterVars("ENTITYHOLDINGTAXTYPE", ""));
					VariablesCollection.Add(new PrinterVars("ENTITYCARD", string.Empty));
					VariablesCollection.Add(new PrinterVars("ENTITYCARDNUMBER", string.Empty));
				}

				// ORDERNUMBER is the lowest OrderNumber among all lines, formatted without
				// decimals, or "0" when there are no lines.
				if (bodys != null) 
				{
					if (bodys.Count > 0)
					{
						VariablesCollection.Add(new PrinterVars("ORDERNUMBER", bodys.Min(x=>x.OrderNumber).ToString("0")));
					}
					else
					{
						VariablesCollection.Add(new PrinterVars("ORDERNUMBER", "0"));
					}
				}
				
				// Uses up to three decimals with no trailing zeros. For example, quantities 2.5
				// and 1 print "3.5".
				VariablesCollection.Add(new PrinterVars("TOTALQNT", bodys != null ? string.Format("{0:0.###}", bodys.Sum(s => s.Quantity)) : "0"));
				VariablesCollection.Add(new PrinterVars("HAVEFUELINFO", fuelTaxsList?.Count > 0 ? "True" : "False"));
                int num_products = 0;
                int num_productsWitDesc = 0;
                decimal numberOfArticles = 0;
                decimal totalOfArticles = 0;

                // Article counting. Composite Guids are collected as the loop goes, so a child
                // line is skipped only when its composite parent appears earlier in bodys.
                // Comments, services, shipment, packaging, eco tax, deductibles, advances and item
                // type 22 are never counted.
                if (bodys != null)
                {
                    HashSet<Guid> discountGuidList = new HashSet<Guid>();

                    foreach (var item in bodys)
                    {
                        if (item.ItemType == (int)ItemType.Composite && !discountGuidList.Contains(item.Guid))
                        {
                            discountGuidList.Add(item.Guid);
                        }

                        if (item.ItemType != (int)ItemType.comment && item.ItemType != (int)ItemType.Service &&
                            item.ItemType != (int)ItemType.ShipmentCosts && item.ItemType != (int)ItemType.ReturnablePackage &&
                            item.ItemType != (int)ItemType.EcoTax && item.ItemType != (int)ItemType.InsuranceDeductible &&
                            item.ItemType != (int)ItemType.Advance && item.ItemType != 22)
                        {
                            bool discountGuid = discountGuidList.Contains(item.ParentGuid);

                            if (!discountGuid)
                            {
                                // A weight item counts as one article whatever its quantity. Other
                                // items add their quantity. A line counts as discounted if any of
                                // its three discount percentages is above zero. Discounted weight
                                // items add 1, and other discounted items add their truncated
                                // quantity. For example, a discounted line of 2.5 adds 2.5
                                // articles but only 2 to the discounted count.
                                if (item.ItemType == (int)ItemType.Weight)
                                {
                                    numberOfArticles++;

                                    if (item.DiscountPercent1 > 0 || item.DiscountPercent2 > 0 || item.DiscountPercent3 > 0)
                                    {
                                        num_productsWitDesc++;
                                        totalOfArticles += item.Total;
                                    }
                                }
                                else
                                {
                                    numberOfArticles += item.Quantity;

                                    if (item.DiscountPercent1 > 0 || item.DiscountPercent2 > 0 || item.DiscountPercent3 > 0)
                                    {
                                        num_productsWitDesc += Convert.ToInt32(Math.Truncate(item.Quantity));
                                        totalOfArticles += item.Total;
                                    }
                                }
                            }
                        }
                    }
                }

                // The total is truncated once after summing. For example, lines of 1.5
                // (discounted) and 1.5 (not) give 3 articles and 1 discounted, so
                // PRODUCTSQNTWITHOUTDISCOUNT prints 2.
                num_products = Convert.ToInt32(Math.Truncate(numberOfArticles));

                VariablesCollection.Add(new PrinterVars("PRODUCTSQNT", num_products.ToString()));
                VariablesCollection.Add(new PrinterVars("PRODUCTSQNTWITHDISCOUNT", num_productsWitDesc.ToString()));
                VariablesCollection.Add(new PrinterVars("PRODUCTSQNTWITHOUTDISCOUNT", (num_products - num_productsWitDesc).ToString()));
                // From here most amounts use "N2", which adds group separators under the current
                // culture, unlike the "0.00" values above.
                VariablesCollection.Add(new PrinterVars("TOTALPRODUCTSWITHDISCOUNT", totalOfArticles.ToString("N2")));
                VariablesCollection.Add(new PrinterVars("SERVICESQNT", bodys == null ? "0" : bodys.Where(s => s.ItemType == (int)ItemType.Service).Sum(s => s.Quantity).ToString()));
				VariablesCollection.Add(new PrinterVars("SHIPMENTTOTALAMOUNT", totalShipment.ToString("N2")));
				VariablesCollection.Add(new PrinterVars("SHIPMENTTOTALNETAMOUNT", totalShipmentNetAmount.ToString("N2")));
				VariablesCollection.Add(new PrinterVars("GROSSTOTAL", grossTotal.ToString("N2")));
				VariablesCollection.Add(new PrinterVars("TOTALDISCOUNTAMOUNT", lineDiscountAmount.ToString("N2")));
				// The variable name comes from the property name in upper case,
				// LOYALTYDISCOUNTAMOUNT.
				VariablesCollection.Add(new PrinterVars(nameof(document.LoyaltyDiscountAmount).ToUpper(), document.LoyaltyDiscountAmount.ToString("N2")));
				VariablesCollection.Add(new PrinterVars("HEADERDISCOUNTAMOUNT", totalHeaderDiscountAmount.ToString("N2")));
				VariablesCollection.Add(new PrinterVars("LINEDISCOUNTAMOUNT", document.LineDiscountAmount.ToString("N2")));
				VariablesCollection.Add(new PrinterVars("TOTALNETAMOUNT", document.TotalNetAmount.ToString("N2")));
				VariablesCollection.Add(new PrinterVars("TOTALTAXAMOUNT", document.TotalTaxAmount.ToString("N2")));

				DataTable dtGlobalDocumentCashRegAdd = new DataTable();
				// Credit entries are negated before summing, so they reduce the total. For
				// example, PaidAmount 20.00 with a debit of 5.00 and a credit of 3.00 gives 22.00,
				// formatted with the currency mask. CASHREGADD is "1" only in this branch, where
				// the entries also become their own table.
				if (directCashierProducts != null && directCashierProducts.Count > 0)
				{
					directCashierProducts.FindAll(x => x.BalanceType == BalanceTypes.credit).ForEach(x => x.Amount *= -1);
					VariablesCollection.Add(new PrinterVars("CASHREGADD", "1"));
					VariablesCollection.Add(new PrinterVars("TOTALCASHREGADD", string.Format("{0:" + document.OriginalCurrency.MaskCurrency(false, false) + "}",
                                                                                                     document.PaidAmount + directCashierProducts.Sum(o => o.Amount))));
					dtGlobalDocumentCashRegAdd = directCashierProducts.ToDataTable();
				}
				else
				{
					VariablesCollection.Add(new PrinterVars("CASHREGADD", "0"));
					VariablesCollection.Add(new PrinterVars("TOTALCASHREGADD", string.Format("{0:" + document.OriginalCurrency.MaskCurrency(false, false) + "}", "0")));
				}

                // The ini setting decides queuing, and forcePrintSpoolerTrue can only switch
                // queuing on, never off.
                bool printerSpooler = IniFile.PrintSpooler;
                if (forcePrintSpoolerTrue) 
                {
                    printerSpooler = true;
                }

				// _printerDriver is trimmed and upper-cased before matching, so it must not be
				// null. All three branches follow the same plan. They print directly only when
				// this is the local terminal, or the printer terminal is 0, and the spooler is
				// off. Otherwise they save the job to the database. Each branch adds the same
				// variables and seven tables in the same order.
				switch (this._printerDriver.Trim().ToUpper())
				{
					case "EPSONTM":
					case "ESCPOS":

						if (IniFile.Terminal == this._printerTerminal || this._printerTerminal == 0)
						{
							if (!printerSpooler)
							{
								this._dcEpsonTm.PrintToDb = false;
								this._dcEpsonTm.PrintToPrinter = true;
							}
							else
							{
								this._dcEpsonTm.PrintToDb = true; 
								this._dcEpsonTm.PrintToPrinter = false;
							}
                        }
						else
						{
							this._dcEpsonTm.PrintToDb = true;
							this._dcEpsonTm.PrintToPrinter = false;
						}

						this._dcEpsonTm.PrintingVars.AddRange(VariablesCollection);
						this._dcEpsonTm.AddDataTable(dtGlobalDocumentBodys);
						this._dcEpsonTm.AddDataTable(dtGlobalDocumentTaxes);
						this._dcEpsonTm.AddDataTable(BnsExtraFields);
						this._dcEpsonTm.AddDataTable(dtGlobalDocumentRelatedDocuments);
						this._dcEpsonTm.AddDataTable(dtGlobalDocumentPayments);
						this._dcEpsonTm.AddDataTable(dtGlobalDocumentCashRegAdd);
						this._dcEpsonTm.AddDataTable(dtGlobalDocumentFuelTax);
						// Brazil swaps QRCODE for an image tag built from the fiscal QR file name.
						// As in the default driver, this is skipped when BrFiscalDocumentInfo is
						// null.
						var templateVarsList = (SolroMex.ClientCountryCode != 55 || document.BrFiscalDocumentInfo == null) ? null : new Dictionary<string, string> { { "QRCODE", "<<IMAGE=" + document.BrFiscalDocumentInfo.QRCodeFileName + ">>" } };
						// The layout file name is lower-cased and joined to the layout folder.
						// With DokDebug set to ON, the full path is written to the console.
						var reportPath = Constant.PathDocLayout + report.ToLower();
						if (!string.IsNullOrEmpty(IniFile.DokDebug) && IniFile.DokDebug.ToUpper() == "ON")
						{
							Console.WriteLine(reportPath);
						}

						_dcEpsonTm.PrinterOrder = _printerOrder;
						// The order is attached before printing so the driver works with the
						// current job. Brazil's QR tag, when built, replaces the QRCODE text
						// variable in the template.
						_dcEpsonTm.PrintFromFile(reportPath, !isOffer, xconfigDocumentSerie, document, templateVarsList);
						
						// After printing, a queued job is marked ToPrint and updated through
						// _printerOrderControl, while a job printed directly is marked not to
						// print and deleted. Both database steps are skipped when
						// GlobalVars.PrintQueueToFiles is set.
						if (!this._dcEpsonTm.PrintToPrinter)
						{
							_printerOrder.ToPrint = true;
							if (!GlobalVars.PrintQueueToFiles)
							{
								_printerOrderControl.Update(_printerOrder);
							}
						}
						else
						{
							_printerOrder.ToPrint = false;
							if (!GlobalVars.PrintQueueToFiles)
							{	
								_printerOrderControl.Delete(_printerOrder);
							}
						}
						
						break;
                    // This branch matches the one above except that it passes no template
                    // variables, so QRCODE keeps its text value, and it has no debug echo of the
                    // path.
                    case "ZEBRATLP":
                        if (IniFile.Terminal == this._printerTerminal || this._printerTerminal == 0)
                        {
                            if (!printerSpooler)
                            {
                                this._dcZebraTlp.PrintToDb = false;
                                this._dcZebraTlp.PrintToPrinter = true;
                            }
                            else
                            {
                                this._dcZebraTlp.PrintToDb = true;
                                this._dcZebraTlp.PrintToPrinter = false;
                            }
                        }
                        else
                        {
                            this._dcZebraTlp.PrintToDb = true;
                            this._dcZebraTlp.PrintToPrinter = false;
                        }

                        this._dcZebraTlp.PrintingVars.AddRange(VariablesCollection);
                        this._dcZebraTlp.AddDataTable(dtGlobalDocumentBodys);
                        this._dcZebraTlp.AddDataTable(dtGlobalDocumentTaxes);
                        this._dcZebraTlp.AddDataTable(BnsExtraFields);
                        this._dcZebraTlp.AddDataTable(dtGlobalDocumentRelatedDocuments);
                        this._dcZebraTlp.AddDataTable(dtGlobalDocumentPayments);
                        this._dcZebraTlp.AddDataTable(dtGlobalDocumentCashRegAdd);
                        this._dcZebraTlp.AddDataTable(dtGlobalDocumentFuelTax);

                        _dcZebraTlp.PrinterOrder = _printerOrder;
                        _dcZebraTlp.PrintFromFile(Constant.PathDocLayout + report.ToLower().ToLower(), (!isOffer), xconfigDocumentSerie, document);

                        if (!_dcZebraTlp.PrintToPrinter)
                        {
                            _printerOrder.ToPrint = true;
                            if (!GlobalVars.PrintQueueToFiles)
                            {
                                _printerOrderControl.Update(_printerOrder);
                            }
                        }
                        else
                        {
                            _printerOrder.ToPrint = false;
                            if (!GlobalVars.PrintQueueToFiles)
                            {
                                _printerOrderControl.Delete(_printerOrder);
                            }
                        }

                        break;

                    // Any other driver name lands here and uses _osPrinter. Besides the shared
                    // steps, it passes the device data of the mobile billing job for this table,
                    // or null when there is no such job.
                    default:

						if (IniFile.Terminal == this._printerTerminal || this._printerTerminal == 0)
						{
							if (!printerSpooler)
							{
								this._osPrinter.PrintToDb = false;
								this._osPrinter.PrintToPrinter = true;
							}
							else
							{
								this._osPrinter.PrintToDb = true;
								this._osPrinter.PrintToPrinter = false;
							}
						}
						else
						{
							this._osPrinter.PrintToDb = true;
							this._osPrinter.PrintToPrinter = false;
						}

						this._osPrinter.PrintingVars.AddRange(VariablesCollection);
						this._osPrinter.AddDataTable(dtGlobalDocumentBodys);
						this._osPrinter.AddDataTable(dtGlobalDocumentTaxes);
						this._osPrinter.AddDataTable(BnsExtraFields);
						this._osPrinter.AddDataTable(dtGlobalDocumentRelatedDocuments);
						this._osPrinter.AddDataTable(dtGlobalDocumentPayments);
						this._osPrinter.AddDataTable(dtGlobalDocumentCashRegAdd);
						this._osPrinter.AddDataTable(dtGlobalDocumentFuelTax);
						Dictionary<string, string> templateVars = null;
						// Same QRCODE swap as in the first branch, built only when the client
						// country code is 55 and fiscal info exists.
						if (SolroMex.ClientCountryCode == 55 && document.BrFiscalDocumentInfo != null)
						{
							templateVars = new Dictionary<string, string>();
							templateVars.Add("QRCODE", "<<IMAGE=" + document.BrFiscalDocumentInfo.QRCodeFileName + ">>");
						}

						_osPrinter.PrinterOrder = _printerOrder;
						_osPrinter.SetMobileDeviceData(RalnoRa.PosDevices.MobilePrinter.OSPrinterMobileJobsQueue.GetBillingJob(document.SaleZoneAreaObjectId)?.DeviceData);
						_osPrinter.PrintFromFile(Constant.PathDocLayout + report.ToLower().ToLower(), (!isOffer), xconfigDocumentSerie, document, templateVars);
						
						// Same closing step as the other branches: queued jobs are kept and marked
						// ToPrint, and directly printed jobs are deleted, unless the print queue
						// goes to files.
						if (!this._osPrinter.PrintToPrinter)
						{
							_printerOrder.ToPrint = true;
							if (!GlobalVars.PrintQueueToFiles)
							{
								_printerOrderControl.Update(_printerOrder);
							}
						}
						else
						{
							_printerOrder.ToPrint = false;
							if (!GlobalVars.PrintQueueToFiles)
							{
								_printerOrderControl.Delete(_printerOrder);
							}
						}
						
						break;
				}

			
			
		}

	}
}
