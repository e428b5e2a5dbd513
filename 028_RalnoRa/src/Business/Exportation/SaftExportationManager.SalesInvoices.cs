/*
 * Writes the sales-invoice section of a SAF-T PT XML export, using the shared XmlWriter, the
 * invoice headers in _invoiceBEList and the line, relation, payment and serial-number collections
 * held by the manager. A first pass over the invoices sums the section-level TotalDebit and
 * TotalCredit. A second pass writes one Invoice element per header, with its status, hash data,
 * addresses, lines, totals, payments and withholding tax. The output differs by _saftVersion
 * (1.02, 1.03 or 1.04), and the section must be written while the writer is positioned inside the
 * enclosing parent element. Missing tax configuration stops the export with an exception.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using RalnoRa.Entities;
using RalnoRa.Business;
using RalnoRa.Utils;

namespace RalnoRa.Business.Exportation
{
	public partial class SaftExportationManager
	{
		#region SalesInvoices

		/// <summary>
		/// Emits the whole SalesInvoices element. When the list is null it throws. When the list is
		/// empty it returns before writing anything, so no empty SalesInvoices element appears. It
		/// advances currentProgress and calls the progress callback once per invoice, after that
		/// invoice's element is closed.
		/// </summary>
		private void SalesInvoices()
		{
			try
			{
				// Section totals are kept apart from the per-invoice temporaries below. Each
				// invoice adds its converted amount, rounded to 2 decimals, to one of these.
				decimal creditTotalInvoices = new decimal(0);
				decimal debitTotalInvoices = new decimal(0);

				if (_invoiceBEList == null)
				{
					throw new Exception("Erro ao importar documentos.");
				}

				if (_invoiceBEList.Count == 0)
				{
					return;
				}

				XmlWriter.WriteStartElement("SalesInvoices");

				// These temporaries describe the invoice currently being summed. They are reset at
				// the end of each iteration, so a match for one invoice never affects the next.
				bool hasInvoiceLineNegativeQuantity = false;

				List<DocumentBodyBE> negativeLinesList = null;
				decimal tempDebitTotal = new decimal(0);
				decimal tempCreditTotal = new decimal(0);

				// Counts every invoice, deleted ones included, in NumberOfEntries, but only
				// non-deleted invoices add to the debit and credit totals.
				foreach (DocumentHeaderBE doc in _invoiceBEList)
				{
					//verifica se esta factura tem linhas de valores negativos
					for (int index = 0; index < (_negativeLinesStructList.Count); index++)
					{
						// An invoice appears in _negativeLinesStructList when it has lines of both
						// signs. For these invoices the totals are split per line instead of using
						// the header net amount.
						if
						(
							doc.DocumentTypeId == _negativeLinesStructList[index].DocumentTypeId
							&& doc.SerieId == _negativeLinesStructList[index].SerieId
							&& doc.Number == _negativeLinesStructList[index].Number
						)
						{
							negativeLinesList = _invoicesBodysList.Where(x => x.DocumentTypeId == doc.DocumentTypeId && x.SerieId == doc.SerieId && x.Number == doc.Number).ToList();
							// Lines are split by the sign of Total, but the amounts summed are
							// TotalNetAmount divided by the header rate. For example, lines with
							// net 100 and -30 at rate 1 give tempCreditTotal 100 and
							// tempDebitTotal -30.
							tempDebitTotal = Math.Round(negativeLinesList.Where(x => x.Total < 0).Sum(x => x.TotalNetAmount / doc.CurrencyRate), 2, MidpointRounding.AwayFromZero);
							tempCreditTotal = Math.Round(negativeLinesList.Where(x => x.Total > 0).Sum(x => x.TotalNetAmount / doc.CurrencyRate), 2, MidpointRounding.AwayFromZero);
							hasInvoiceLineNegativeQuantity = true;
							break;
						}
					}

					// Sign handling for ordinary invoices: positive lines go to credit and the
					// absolute value of negative lines goes to debit. With the 100/-30 example,
					// credit grows by 100 and debit by 30.
					if (!doc.Deleted && doc.InvoiceType != "NC")
					{
						if (hasInvoiceLineNegativeQuantity)
						{
							creditTotalInvoices += tempCreditTotal;
							debitTotalInvoices += Math.Abs(tempDebitTotal);
						}
						else
						{
							creditTotalInvoices += Math.Round((((doc.TotalNetAmount)) / doc.CurrencyRate), 2, MidpointRounding.AwayFromZero);
						}
					}

					else if (!doc.Deleted && doc.InvoiceType == "NC")
					{
						// For "NC" documents the sides are swapped, so the same 100/-30 lines add
						// 100 to debit and 30 to credit. This matches the per-line
						// Debit/CreditAmount choice further down.
						if (hasInvoiceLineNegativeQuantity)
						{
							debitTotalInvoices += tempCreditTotal;
							creditTotalInvoices += Math.Abs(tempDebitTotal);
						}
						else
						{
							debitTotalInvoices += Math.Round((((doc.TotalNetAmount)) / doc.CurrencyRate), 2, MidpointRounding.AwayFromZero);
						}
					}
					hasInvoiceLineNegativeQuantity = false;
					tempDebitTotal = new decimal(0);
					tempCreditTotal = new decimal(0);
				}

				// The decimal separator is forced to a dot whatever the current culture is. For
				// example, "1234,500000" becomes "1234.500000". The custom format has no thousands
				// separator, so this replace only touches the decimal mark.
				XmlWriter.WriteElementString("NumberOfEntries", _invoiceBEList.Count.ToString());
				XmlWriter.WriteElementString("TotalDebit", debitTotalInvoices.ToString("0.000000").Replace(",", "."));
				XmlWriter.WriteElementString("TotalCredit", creditTotalInvoices.ToString("0.000000").Replace(",", "."));

				// Region keys listed here are written with a "PT-" prefix in TaxCountryRegion.
				List<string> allowedRegions = new List<string>();
				allowedRegions.Add("MA");
				allowedRegions.Add("AC");

				// Joins each tax to its tax groups and regions to find the TaxCountryRegion of a
				// line's tax. Distinct compares the anonymous objects by value, so a tax linked to
				// the same region through several groups appears once.
				var regionTaxesDescriptions =
				(from taxEntry in GlobalVars.GlobalListTaxes
				join taxGroup in GlobalVars.GlobalListTaxesGroups on taxEntry.Id equals taxGroup.TaxId
				join taxRegion in GlobalVars.GlobalListRegions on taxGroup.RegionId equals taxRegion.Id
				select new
				{
					Tax = taxEntry.Tax,
					TaxType = taxEntry.TaxType,
					TaxCode = taxEntry.TaxCode,
					TaxDesc = taxEntry.Description,
					Region = (string.IsNullOrEmpty(taxRegion.KeyId) ? GlobalVars.GlobalXConfigBE.TaxCountryRegion : taxRegion.KeyId.Equals("PT") ? taxRegion.KeyId : allowedRegions.Contains(taxRegion.KeyId) ? ("PT-"+taxRegion.KeyId.ToString()) : GlobalVars.GlobalXConfigBE.TaxCountryRegion)
				})
				.Distinct();

				//Percorrer os documentos de vendas de acordo com o Tipo e Serie
				foreach (DocumentHeaderBE invoice in _invoiceBEList)
				{
					// The document type supplies the prefix of InvoiceNo and the InvoiceType code.
					// It is matched by DocumentTypeId.
					RalnoRa.Entities.XConfigDocumentsTypesBE tempInvoiceType = GlobalVars.GlobalListXConfigDocumentsTypes.Where(inv => inv.Id == invoice.DocumentTypeId).SingleOrDefault();

					XmlWriter.WriteStartElement("Invoice");

					// InvoiceNo has the form "<type KeyId> <serie>/<number>". For example, serie 3
					// and number 15 give "<KeyId> 3/15".
					XmlWriter.WriteElementString("InvoiceNo", tempInvoiceType.KeyId + " " + invoice.SerieId + "/" + invoice.Number);

					if (_saftVersion == SaftPTVersion.Version_1_04)
					{
						XmlWriter.WriteElementString("ATCUD", "0"); //Esta informacao só é obrigatoria para documentos que tenham comunicação prévia com a AT
					}

					// A deleted invoice is written with status "A" and any other invoice with "N".
					// The status date is the close date in either case.
					XmlWriter.WriteStartElement("DocumentStatus");
					if (invoice.Deleted)
					{
						XmlWriter.WriteElementString("InvoiceStatus", "A");
					}
					else
					{
						XmlWriter.WriteElementString("InvoiceStatus", "N");
					}
					XmlWriter.WriteElementString("InvoiceStatusDate", invoice.CloseDate.ToString("yyyy-MM-ddTHH:mm:ss"));

					if (!String.IsNullOrEmpty(invoice.StatusReason))
					{
						// Reason is cut to its first 50 characters.
						XmlWriter.WriteElementString("Reason", invoice.StatusReason.Length >= 50 ? invoice.StatusReason.Substring(0, 50) : invoice.StatusReason);
					}

					// This SourceID, inside DocumentStatus, is the closing user. The SourceID
					// after SpecialRegimes is the creating user.
					XmlWriter.WriteElementString("SourceID", invoice.CloseUserId.ToString());
					XmlWriter.WriteElementString("SourceBilling", invoice.SourceBilling);
					XmlWriter.WriteEndElement();

					XmlWriter.WriteElementString("Hash", invoice.SignatureHashPT);

					// HashControl depends on SourceBilling. "I" gives the series certification
					// number, a dot and the signature version, so certification 1234 and version 1
					// give "1234.1". "M" with a DocReference gives the version, a dash and the
					// Expression of the parsed external key. Any other case gives the version
					// alone.
					if (invoice.SourceBilling.Equals("I"))
					{
						// The invoice's SerieId must be a key of _documentSeriesDictionary;
						// otherwise the dictionary indexer throws.
						XmlWriter.WriteElementString("HashControl", _documentSeriesDictionary[invoice.SerieId].CertificationNumber + "." + invoice.SignatureVersionPT.ToString());
					}
					else
					{
						if (!String.IsNullOrEmpty(invoice.DocReference) && invoice.SourceBilling.Equals("M"))
						{
							CommonStructures.ExternalDocumentPrimaryKey tempExtDocKey = new CommonStructures.ExternalDocumentPrimaryKey { ConcatenatedString = invoice.DocReference };
							XmlWriter.WriteElementString("HashControl", invoice.SignatureVersionPT + "-" + tempExtDocKey.Expression);

						}
						else
						{
							XmlWriter.WriteElementString("HashControl", invoice.SignatureVersionPT.ToString());

						}
					}
					// Period is the creation month as a number from 1 to 12, with no leading zero.
					XmlWriter.WriteElementString("Period", invoice.CreationDate.Month.ToString());
					XmlWriter.WriteElementString("InvoiceDate", (invoice.CreationDate).Date.ToString("yyyy-MM-dd"));
					XmlWriter.WriteElementString("InvoiceType", tempInvoiceType.InvoiceType);

					// Version 1.02 writes SelfBillingIndicator directly. Versions 1.03 and 1.04
					// wrap it with the cash-VAT and third-party indicators inside SpecialRegimes.
					// Any other version value writes neither.
					switch (_saftVersion)
					{
						case SaftPTVersion.Version_1_02:
							{
								XmlWriter.WriteElementString("SelfBillingIndicator", "0");
								break;
							}
						case SaftPTVersion.Version_1_03:
						case SaftPTVersion.Version_1_04:
							{
								XmlWriter.WriteStartElement("SpecialRegimes");
								XmlWriter.WriteElementString("SelfBillingIndicator", "0");
								XmlWriter.WriteElementString("CashVATSchemeIndicator", invoice.CashRegime.ToString());
								//no documentos de venda
								XmlWriter.WriteElementString("ThirdPartiesBillingIndicator", "0");
								XmlWriter.WriteEndElement();
								break;
							}
					}


					// The creating user id is trimmed and cut to its first 30 characters.
					XmlWriter.WriteElementString("SourceID", (invoice.CreationUserId.ToString().Length < 30) ? invoice.CreationUserId.ToString().Trim().ToString() : invoice.CreationUserId.ToString().Trim().Substring(0, 30).ToString());

					// EACCode is written only when it parses as a 32-bit integer. Values with
					// letters or extra spacing are left out rather than written.
					if (!String.IsNullOrEmpty(invoice.EACCode) && Int32.TryParse(invoice.EACCode, out int result))
					{
						XmlWriter.WriteElementString("EACCode", invoice.EACCode);
					}
					XmlWriter.WriteElementString("SystemEntryDate", invoice.OsDate.ToString("yyyy-MM-ddTHH:mm:ss"));

					// CustomerID joins the entity VAT, key and address id with dots and
					// upper-cases the result, so "123.c1.2" becomes "123.C1.2". It is then cut to
					// 30 characters.
					string EntityPaymentId = (invoice.EntityVat + "." + invoice.EntityKeyId + "." + invoice.EntityAddressId).ToUpper();
					XmlWriter.WriteElementString("CustomerID", EntityPaymentId.Length >= 30 ? (EntityPaymentId.Substring(0, 30)) : EntityPaymentId);

					//ShipTo
					if (!string.IsNullOrEmpty(invoice.UnloadPlaceDescription))
					{
						XmlWriter.WriteStartElement("ShipTo");
						XmlWriter.WriteElementString("DeliveryDate", invoice.UnloadPlaceDate.ToString("yyyy-MM-dd"));
						XmlWriter.WriteStartElement("Address");

						// A place description is expected as "detail;city;postal code;country".
						// With fewer than four parts, the whole text becomes AddressDetail and the
						// remaining fields get fixed fallbacks.
						var splittedUnloadAddress = new string[0];

						if (!String.IsNullOrEmpty(invoice.UnloadPlaceDescription))
						{
							splittedUnloadAddress = invoice.UnloadPlaceDescription.Split(';');
						}

						if (splittedUnloadAddress.Length >= 4)
						{
							if (!String.IsNullOrEmpty(splittedUnloadAddress[0].Trim()))
							{
								// AddressDetail is limited to 100 characters and City, below, to
								// 50. An empty part is written as "Desconhecido".
								XmlWriter.WriteElementString("AddressDetail", splittedUnloadAddress[0].Trim().Length >= 100 ? splittedUnloadAddress[0].Trim().Substring(0, 100) : splittedUnloadAddress[0].Trim());
							}
							else
							{
								XmlWriter.WriteElementString("AddressDetail", "Desconhecido");
							}

							if (!String.IsNullOrEmpty(splittedUnloadAddress[1].Trim()))
							{
								XmlWriter.WriteElementString("City", splittedUnloadAddress[1].Trim().Length >= 50 ? splittedUnloadAddress[1].Trim().Substring(0, 50) : splittedUnloadAddress[1].Trim());
							}
							else
							{
								XmlWriter.WriteElementString("City", "Desconhecido");
							}

							//PostalCode									
							if (splittedUnloadAddress[2].Length == 8 && Regex.IsMatch(splittedUnloadAddress[2], "\\b\\d{4}-\\d{3}\\b") && splittedUnloadAddress[3] == "PT")
							{
								XmlWriter.WriteElementString("PostalCode", splittedUnloadAddress[2].ToString());
							}
							else if (splittedUnloadAddress[2].Length == 4 && Regex.IsMatch(splittedUnloadAddress[2], "^[0-9]{4}") && splittedUnloadAddress[3] == "PT")
							{
								XmlWriter.WriteElementString("PostalCode", splittedUnloadAddress[2] + "-000");
							}
							else if (splittedUnloadAddress[3] != "PT" && !string.IsNullOrEmpty(splittedUnloadAddress[2]))
							{
								XmlWriter.WriteElementString("PostalCode", splittedUnloadAddress[2].ToString());
							}
							else
							{
								XmlWriter.WriteElementString("PostalCode", "Desconhecido");
							}

							string temppayCountry = "PT";
							// The country part is written only when it is a key of
							// countrysDictionary; otherwise "PT" is written. The value returned
							// through the out parameter is not used.
							if (countrysDictionary.TryGetValue(splittedUnloadAddress[3], out temppayCountry))
							{
								XmlWriter.WriteElementString("Country", splittedUnloadAddress[3].ToString());
							}
							else
							{
								XmlWriter.WriteElementString("Country", "PT");
							}
						}
						else
						{
							XmlWriter.WriteElementString("AddressDetail", invoice.UnloadPlaceDescription.Trim().Length >= 100 ? invoice.UnloadPlaceDescription.Trim().Substring(0, 100) : invoice.UnloadPlaceDescription.Trim());
							XmlWriter.WriteElementString("City", "Desconhecido");
							XmlWriter.WriteElementString("PostalCode", "Desconhecido");
							XmlWriter.WriteElementString("Country", "PT");
						}
						// The first call closes Address and the second closes ShipTo.
						XmlWriter.WriteEndElement();

						XmlWriter.WriteEndElement();
					}
					//Shipfrom
					if (!string.IsNullOrEmpty(invoice.LoadPlaceDescription))
					{
						XmlWriter.WriteStartElement("ShipFrom");

						// DeliveryID is written only when a carrier is set, and it is cut to 30
						// characters.
						if (!String.IsNullOrEmpty(invoice.CarrierDescription))
						{
							XmlWriter.WriteElementString("DeliveryID", invoice.CarrierDescription.Length >= 30 ? invoice.CarrierDescription.Substring(0, 30) : invoice.CarrierDescription);
						}

						XmlWriter.WriteElementString("DeliveryDate", invoice.LoadPlaceDate.ToString("yyyy-MM-dd"));

						XmlWriter.WriteStartElement("Address");
						var splittedLoadAddress = new string[0];
						if (!String.IsNullOrEmpty(invoice.LoadPlaceDescription))
						{
							splittedLoadAddress = invoice.LoadPlaceDescription.Split(';');
						}

						if (splittedLoadAddress.Length >= 4)
						{
							if (!String.IsNullOrEmpty(splittedLoadAddress[0].Trim()))
							{
								XmlWriter.WriteElementString("AddressDetail", splittedLoadAddress[0].Trim().Length >= 100 ? splittedLoadAddress[0].Trim().Substring(0, 100) : splittedLoadAddress[0].Trim());
							}
							else
							{
								XmlWriter.WriteElementString("AddressDetail", "Desconhecido");
							}

							if (!String.IsNullOrEmpty(splittedLoadAddress[1].Trim()))
							{
								XmlWriter.WriteElementString("City", splittedLoadAddress[1].Trim().Length >= 50 ? splittedLoadAddress[1].Trim().Substring(0, 50) : splittedLoadAddress[1].Trim());
							}
							else
							{
								XmlWriter.WriteElementString("City", "Desconhecido");
							}

							//// PostalCode
							if (splittedLoadAddress[2].Length == 8 && Regex.IsMatch(splittedLoadAddress[2], "[0-9]{4}-[0-9]{3}"))
							{
								XmlWriter.WriteElementString("PostalCode", splittedLoadAddress[2]);
							}
							else if (splittedLoadAddress[2].Length == 4 && Regex.IsMatch(splittedLoadAddress[2], "[0-9]{4}"))
							{
								XmlWriter.WriteElementString("PostalCode", splittedLoadAddress[2] + "-000");
							}
							else
							{
								XmlWriter.WriteElementString("PostalCode", "Desconhecido");
							}
							string temppayCountry = "PT";
							if (countrysDictionary.TryGetValue(splittedLoadAddress[3], out temppayCountry))
							{
								XmlWriter.WriteElementString("Country", splittedLoadAddress[3].ToString());
							}
							else
							{
								XmlWriter.WriteElementString("Country", "PT");
							}
						}

						else
						{
							XmlWriter.WriteElementString("AddressDetail", invoice.LoadPlaceDescription.Trim().Length >= 100 ? invoice.LoadPlaceDescription.Trim().Substring(0, 100) : invoice.LoadPlaceDescription.Trim());
							XmlWriter.WriteElementString("City", "Desconhecido");
							XmlWriter.WriteElementString("PostalCode", "Desconhecido");
							XmlWriter.WriteElementString("Country", "PT");
						}
						XmlWriter.WriteEndElement();

						XmlWriter.WriteEndElement();
					}
					// The movement times reuse the load and unload dates, and they are written
					// only when the matching place description exists.
					if (!string.IsNullOrEmpty(invoice.UnloadPlaceDescription))
					{
						XmlWriter.WriteElementString("MovementEndTime", invoice.UnloadPlaceDate.ToString("yyyy-MM-ddTHH:mm:ss"));
					}
					if (!string.IsNullOrEmpty(invoice.LoadPlaceDescription))
					{
						XmlWriter.WriteElementString("MovementStartTime", invoice.LoadPlaceDate.ToString("yyyy-MM-ddTHH:mm:ss"));
					}
					

					// Lines belong to the invoice when they share number, type and serie. They are
					// written in list order and numbered from 1.
					LineBEList = _invoicesBodysList.Where(l => l.Number == invoice.Number && l.DocumentTypeId == invoice.DocumentTypeId && l.SerieId == invoice.SerieId).ToList();

					int lineNumber = 1;
					string[] subTotalDocumentsSplit = null;
					// Pode ser quantas linhas forem, indicar sempre o N.º de linha à medida que isto aumenta
					_documentRelationLocalList = _documentRelationList.Where(r => r.DocumentTypeId == invoice.DocumentTypeId && r.SerieId == invoice.SerieId && r.Number == invoice.Number).ToList();

					foreach (DocumentBodyBE line in LineBEList)
					{
						XmlWriter.WriteStartElement("Line");
						XmlWriter.WriteElementString("LineNumber", lineNumber.ToString());

						// SubTotalReference is a semicolon-separated list of keys, each
						// "serie/number" or "type/serie/number". A two-part key uses document type
						// 2. An unparsable part becomes 0 through TryParse. Empty entries, such as
						// the one after a trailing ";", are skipped.
						if (invoice.SubTotalReference != null)
						{
							subTotalDocumentsSplit = invoice.SubTotalReference.Split(';');

							foreach (string str in subTotalDocumentsSplit)
							{
								if (str != "")
								{
									string[] subDocumentsKeys = str.Split('/');
									int subNumber = 0;
									int subSerie = 0;
									//Definicao por default
									int subDocumentType = 2;
									if (subDocumentsKeys.Length == 2)
									{
										Int32.TryParse(subDocumentsKeys[0].ToString(), out subSerie);
										Int32.TryParse(subDocumentsKeys[1].ToString(), out subNumber);
									}
									else if (subDocumentsKeys.Length == 3)
									{
										Int32.TryParse(subDocumentsKeys[0].ToString(), out subDocumentType);
										Int32.TryParse(subDocumentsKeys[1].ToString(), out subSerie);
										Int32.TryParse(subDocumentsKeys[2].ToString(), out subNumber);
									}

									// A referenced document counts for this line only when one of
									// its lines has the same item and the same total rounded to 2
									// decimals. So with "4/17", only lines of type 2, serie 4 and
									// number 17 that carry this item at this total produce an
									// OrderReferences element.
									DocumentBodyBE tempDocumentKey = _workingDocumentsBodysList.FirstOrDefault(s => s.Number == subNumber && s.SerieId == subSerie && s.DocumentTypeId == subDocumentType && s.ItemKeyId == line.ItemKeyId && Math.Round(s.Total, 2, MidpointRounding.AwayFromZero) == Math.Round(line.Total, 2, MidpointRounding.AwayFromZero));
									if (tempDocumentKey != null)
									{
										XmlWriter.WriteStartElement("OrderReferences");
										// When the source line has no short description of its
										// type, the text "SUB" is used as the prefix.
										XmlWriter.WriteElementString("OriginatingON", (!string.IsNullOrEmpty(tempDocumentKey.DocumentTypeShortDescriptionHolder) ? tempDocumentKey.DocumentTypeShortDescriptionHolder : "SUB") + " " + subSerie + "/" + subNumber);
										XmlWriter.WriteElementString("OrderDate", tempDocumentKey.ClosedDate.ToString("yyyy-MM-dd"));
										XmlWriter.WriteEndElement();
									}
								}

							}
						}

						// For documents other than "NC" and "ND", the line's own OriginatingON
						// wins. Without it, every relation of the invoice is written, so each such
						// line repeats the same references.
						if ((invoice.InvoiceType != "NC") && (invoice.InvoiceType != "ND"))
						{
							//Para poder preencher o OriginatingOn
							if (!string.IsNullOrEmpty(line.OriginatingON))
							{
								XmlWriter.WriteStartElement("OrderReferences");
								XmlWriter.WriteElementString("OriginatingON", line.OriginatingON);
								XmlWriter.WriteElementString("OrderDate", line.OrderDate.ToString("yyyy-MM-dd"));
								XmlWriter.WriteEndElement();
							}
							else
							{
								_documentRelationLocalList = _documentRelationList.Where(r => r.DocumentTypeId == invoice.DocumentTypeId && r.SerieId == invoice.SerieId && r.Number == invoice.Number).ToList();
								if (_documentRelationLocalList != null)
								{
									foreach (DocumentsRelationsBE relation in _documentRelationLocalList)
									{
										XmlWriter.WriteStartElement("OrderReferences");
										XmlWriter.WriteElementString("OriginatingON", relation.RelatedKeyId.ToString() + " " + relation.RelatedSerieId.ToString() + "/" + relation.RelatedNumber.ToString());
										XmlWriter.WriteElementString("OrderDate", relation.RelatedCreationDate.ToString("yyyy-MM-dd"));
										XmlWriter.WriteEndElement();
									}
								}
							}
						}

						if (!string.IsNullOrEmpty(line.ItemKeyId))
						{
							// ProductCode is trimmed and upper-cased, and it is cut to 30
							// characters.
							XmlWriter.WriteElementString("ProductCode", line.ItemKeyId.ToString().Trim().Length >= 30 ? line.ItemKeyId.ToString().ToUpper().Trim().Substring(0, 30) : line.ItemKeyId.ToString().ToUpper().Trim());
						}
						else
						{
							XmlWriter.WriteElementString("ProductCode", "Desconhecido");
						}

						if (!string.IsNullOrEmpty(line.ItemDescription))
						{
							XmlWriter.WriteElementString("ProductDescription", line.ItemDescription.Trim().Length >= 200 ? line.ItemDescription.Trim().Substring(0, 200) : line.ItemDescription.Trim());
						}
						else
						{
							XmlWriter.WriteElementString("ProductDescription", "Desconhecido");
						}

						// Quantity is always written as a positive number. The sign of the line is
						// carried only by choosing DebitAmount or CreditAmount.
						XmlWriter.WriteElementString("Quantity", Math.Abs(line.Quantity).ToString("0.000000").Replace(",", "."));	
						XmlWriter.WriteElementString("UnitOfMeasure", line.UnitOfMeasure);
						// UnitPrice is the absolute net amount, converted by the line's rate and
						// divided by the absolute quantity, or by 1 when the quantity is zero. For
						// example, net -50, rate 1 and quantity -2 give "25.000000".
						XmlWriter.WriteElementString("UnitPrice", (Math.Abs(line.TotalNetAmount) / line.CurrencyRate / (line.Quantity != 0 ? Math.Abs(line.Quantity) : 1)).ToString("0.000000").Replace(",", "."));
						// Both 1900-01-01 and DateTime.MinValue count as "no tax point date", and
						// in either case the invoice creation date is used.
						if (!line.TaxPointDate.Date.Equals(new DateTime(1900, 01, 01)) && !line.TaxPointDate.Date.Equals(new DateTime(1, 1, 1)))
						{
							XmlWriter.WriteElementString("TaxPointDate", line.TaxPointDate.Date.ToString("yyyy-MM-dd"));
						}
						else
						{
							XmlWriter.WriteElementString("TaxPointDate", invoice.CreationDate.Date.ToString("yyyy-MM-dd"));
						}

						// Notas de crédito
						if (invoice.InvoiceType == "NC" || invoice.InvoiceType == "ND")
						{

							// A reference is found in this order: the line's OriginatingON, then
							// all relations of the invoice, then the invoice's DocReference parsed
							// into key, series and number. Each variant adds the emission reason,
							// cut to 50 characters, when one is set.
							if (!string.IsNullOrEmpty(line.OriginatingON))
							{
								XmlWriter.WriteStartElement("References");
								
								XmlWriter.WriteElementString("Reference", line.OriginatingON);
								if (!String.IsNullOrEmpty(invoice.EmissionReason))
								{
									XmlWriter.WriteElementString("Reason", invoice.EmissionReason.Length <= 50 ? invoice.EmissionReason : invoice.EmissionReason.Substring(0, 50).ToString());
								}
								XmlWriter.WriteEndElement();

							}
							else
							{
								_documentRelationLocalList = _documentRelationList.Where(r => r.DocumentTypeId == invoice.DocumentTypeId && r.SerieId == invoice.SerieId && r.Number == invoice.Number).ToList();
								if (_documentRelationLocalList != null && _documentRelationLocalList.Count > 0)
								{
									foreach (DocumentsRelationsBE relation in _documentRelationLocalList)
									{
										XmlWriter.WriteStartElement("References");
										XmlWriter.WriteElementString("Reference", relation.RelatedKeyId.ToString() + " " + relation.RelatedSerieId.ToString() + "/" + relation.RelatedNumber.ToString());

										if (!String.IsNullOrEmpty(invoice.EmissionReason))
										{
											XmlWriter.WriteElementString("Reason", invoice.EmissionReason.Length <= 50 ? invoice.EmissionReason : invoice.EmissionReason.Substring(0, 50).ToString());
										}

										XmlWriter.WriteEndElement();

									}
								}
								else if (!string.IsNullOrEmpty(invoice.DocReference))
								{
									CommonStructures.ExternalDocumentPrimaryKey tempExtDocKey = new CommonStructures.ExternalDocumentPrimaryKey { ConcatenatedString = invoice.DocReference };
									XmlWriter.WriteStartElement("References");
									XmlWriter.WriteElementString("Reference", tempExtDocKey.KeyId + " " + tempExtDocKey.Series + "/" + tempExtDocKey.Number);
									if (!String.IsNullOrEmpty(invoice.EmissionReason))
									{
										XmlWriter.WriteElementString("Reason", invoice.EmissionReason.Length <= 50 ? invoice.EmissionReason : invoice.EmissionReason.Substring(0, 50).ToString());
									}
									XmlWriter.WriteEndElement();
								}
							}

						}


						if (!string.IsNullOrEmpty(line.ItemDescription))
						{
							// Description repeats the item description with the same 200-character
							// limit that ProductDescription uses.
							XmlWriter.WriteElementString("Description", line.ItemDescription.Trim().Length >= 200 ? line.ItemDescription.Trim().Substring(0, 200) : line.ItemDescription.Trim());
						}
						else
						{
							XmlWriter.WriteElementString("Description", "Desconhecido");
						}

						// Serial numbers are written only for version 1.04. The list found for the
						// line's Guid is also stored on the line object.
						if (_saftVersion == SaftPTVersion.Version_1_04 && _itemSerialnumbersDictionary.ContainsKey(line.Guid))
						{
							line.ListItemSerialNumber = _itemSerialnumbersDictionary[line.Guid];
							XmlWriter.WriteStartElement("ProductSerialNumber");
							foreach (ItemSerialNumber itemSerialNr in line.ListItemSerialNumber) {
								// Each serial-number entry writes Identifier1, or "Desconhecido"
								// when it is empty, followed by Identifier2 and Identifier3 when
								// present. All of them are written as sibling SerialNumber
								// elements.
								XmlWriter.WriteElementString("SerialNumber", (!string.IsNullOrEmpty(itemSerialNr.Identifier1) ? itemSerialNr.Identifier1 : "Desconhecido"));
								if (!String.IsNullOrEmpty(itemSerialNr.Identifier2))
								{
									XmlWriter.WriteElementString("SerialNumber", itemSerialNr.Identifier2);
								}
								if (!String.IsNullOrEmpty(itemSerialNr.Identifier3))
								{
									XmlWriter.WriteElementString("SerialNumber", itemSerialNr.Identifier3);
								}
							}
							XmlWriter.WriteEndElement();
						}

						// The side follows the same rule as the section totals. On "NC" documents
						// a negative net is a credit and a positive net is a debit. On every other
						// type the sides are reversed.
						if (invoice.InvoiceType == "NC")
						{
							if (line.TotalNetAmount < 0)
							{
								XmlWriter.WriteElementString("CreditAmount", (Math.Abs(line.TotalNetAmount) / line.CurrencyRate).ToString("0.000000").Replace(",", "."));
							}
							else
							{
								XmlWriter.WriteElementString("DebitAmount", (Math.Abs(line.TotalNetAmount) / line.CurrencyRate).ToString("0.000000").Replace(",", "."));
							}
						}
						else
						{
							if (line.TotalNetAmount < 0)
							{
								XmlWriter.WriteElementString("DebitAmount", (Math.Abs(line.TotalNetAmount) / line.CurrencyRate).ToString("0.000000").Replace(",", "."));
							}
							else
							{
								XmlWriter.WriteElementString("CreditAmount", (Math.Abs(line.TotalNetAmount) / line.CurrencyRate).ToString("0.000000").Replace(",", "."));
							}
						}

						XmlWriter.WriteStartElement("Tax");
						// A line whose tax lacks a type or code stops the whole export. The
						// exception message names the tax id and the line id.
						if (string.IsNullOrEmpty(line.TaxType) || string.IsNullOrEmpty(line.TaxCode))
						{
							throw new Exception("Verifique se existe ou se esta correctamente configurada a taxa com ID " + line.TaxId + " relativo á linha do documento com ID " + line.Id);
						}
						else
						{
							XmlWriter.WriteElementString("TaxType", line.TaxType);

							string temp = string.Empty;
							// Matches the line's tax by code, type and percentage. When nothing
							// matches, or the region is empty, the configured TaxCountryRegion is
							// written.
							var aux = regionTaxesDescriptions.FirstOrDefault(x => x.TaxCode == line.TaxCode && x.TaxType == line.TaxType && x.Tax == line.TaxValue);
							if (aux != null)
							{
								temp = aux.Region;
							}
							XmlWriter.WriteElementString("TaxCountryRegion", string.IsNullOrEmpty(temp) ? GlobalVars.GlobalXConfigBE.TaxCountryRegion : temp);
							XmlWriter.WriteElementString("TaxCode", line.TaxCode);
							XmlWriter.WriteElementString("TaxPercentage", line.TaxValue.ToString("0.00").Replace(",", "."));
						}
						XmlWriter.WriteEndElement();

						// ATENÇÃO - TAXA A ZERO'

						if (line.TaxValue == 0)
						{
							var tempTax = GlobalVars.GlobalListTaxes.SingleOrDefault(tax => tax.Id == line.TaxId);
							string tempDescription = tempTax.DocumentDescription;
							if (!string.IsNullOrEmpty(tempDescription))
							{
								XmlWriter.WriteElementString("TaxExemptionReason", tempDescription.Trim().Length >= 60 ? tempDescription.Trim().Substring(0, 60) : tempDescription.Trim());
								if (_saftVersion == SaftPTVersion.Version_1_04)
								{
									if (!string.IsNullOrEmpty(tempTax.ExemptionKeyId))
									{
										XmlWriter.WriteElementString("TaxExemptionCode", tempTax.ExemptionKeyId);
									}
									else
									{
										throw new Exception("Para a taxa " + tempTax.Description + " é obrigatório o código do motivo de isenção.");
									}

								}
							}
							else
							{
								throw new Exception("Para a taxa " + tempTax.Description + " é obrigatório o motivo de isenção.");
							}
						}

						// SettlementAmount uses three decimals. With tax-included prices the
						// discount is first taken out of the tax, so a discount of 12.30 at 23%
						// gives 12.30 / 1.23 = "10.000".
						if (line.TotalDiscounts > 0)
						{
							if (!invoice.HasTaxIncludedPrices)
							{
								XmlWriter.WriteElementString("SettlementAmount", (line.TotalDiscounts / invoice.CurrencyRate).ToString("0.000").Replace(",", "."));
							}
							else
							{
								XmlWriter.WriteElementString("SettlementAmount", ((line.TotalDiscounts / (1 + line.TaxValue / 100)) / invoice.CurrencyRate).ToString("0.000").Replace(",", "."));
							}
						}
						XmlWriter.WriteEndElement();

						lineNumber++;
					}
					// Header totals are converted by CurrencyRate and rounded to 2 decimals away
					// from zero. For example, 10.005 becomes "10.01".
					XmlWriter.WriteStartElement("DocumentTotals");
					XmlWriter.WriteElementString("TaxPayable", Math.Round(invoice.TotalTaxAmount / invoice.CurrencyRate, 2, MidpointRounding.AwayFromZero).ToString("0.00").Replace(",", "."));
					XmlWriter.WriteElementString("NetTotal", Math.Round((invoice.TotalNetAmount / invoice.CurrencyRate), 2, MidpointRounding.AwayFromZero).ToString("0.00").Replace(",", "."));
					XmlWriter.WriteElementString("GrossTotal", Math.Round((invoice.Total / invoice.CurrencyRate), 2, MidpointRounding.AwayFromZero).ToString("0.00").Replace(",", "."));

					// For non-EUR documents, CurrencyAmount is the unconverted Total and
					// ExchangeRate is the rate the other amounts were divided by.
					if (invoice.OriginalCurrency.KeyId != "EUR")
					{
						XmlWriter.WriteStartElement("Currency");
						XmlWriter.WriteElementString("CurrencyCode", invoice.OriginalCurrencyKeyId);
						XmlWriter.WriteElementString("CurrencyAmount", (invoice.Total).ToString("0.00").Replace(",", "."));
						XmlWriter.WriteElementString("ExchangeRate", invoice.CurrencyRate.ToString("0.000000").Replace(",", "."));
						XmlWriter.WriteEndElement();

					}

					if (_invoicePaymentsDetails != null)
					{
						_tempInvoicePaymentDetails = _invoicePaymentsDetails.Where(x => x.InvoiceNumber == invoice.Number && x.SerieId == invoice.SerieId && x.DocumentTypeId == invoice.DocumentTypeId).ToList();

						//Desde que só seja efetuado um pagamento com este mecanismo, pode existir diferença no arrendodamento
						//definido na assinatura que esta definido na faturacao que nao sera detectado na verificacao de meios de pagamento da assinatura pt
						if (_tempInvoicePaymentDetails.Count > 0)
						{
							// When the payments do not add up to Total and the invoice has a
							// rounding value, that value is taken off the first payment large
							// enough to absorb it. For example, payments of 10.00 on a 9.98
							// invoice with RoundValue 0.02 become 9.98. This changes the stored
							// payment object itself.
							if (_tempInvoicePaymentDetails.Sum(x => x.Total) != invoice.Total && invoice.RoundValue != 0)
							{
								var payRow = _tempInvoicePaymentDetails.FirstOrDefault(o => o.Total - invoice.RoundValue >= 0);
								if (payRow != null)
								{
									payRow.Total -= invoice.RoundValue;
								}
							}
						}
						if (_tempInvoicePaymentDetails != null)
						{
							foreach (InvoicePaymentDetailsBE tempPayment in _tempInvoicePaymentDetails)
							{
								// Payments sent to the checking account, and any mechanism
								// containing "NA", produce no Payment element. The Payment
								// elements written here sit inside DocumentTotals.
								if (!tempPayment.SendToCheckingAccountHolder && !(tempPayment.PaymentMechanism ?? string.Empty).Contains("NA"))
								{
									XmlWriter.WriteStartElement("Payment");
									

									string tempPayMechanism = "";
									// An empty payment mechanism defaults to "NU" under version
									// 1.02 and to "OU" under versions 1.03 and 1.04.
									switch (_saftVersion)
									{
										case SaftPTVersion.Version_1_02:
											{
												tempPayMechanism = !string.IsNullOrEmpty(tempPayment.PaymentMechanism) ? tempPayment.PaymentMechanism : "NU";
												break;
											}
										case SaftPTVersion.Version_1_03:
										case SaftPTVersion.Version_1_04:
											{
												tempPayMechanism = !string.IsNullOrEmpty(tempPayment.PaymentMechanism) ? tempPayment.PaymentMechanism : "OU";
												break;
											}
									}
									XmlWriter.WriteElementString("PaymentMechanism", tempPayMechanism);
									XmlWriter.WriteElementString("PaymentAmount", (tempPayment.Total / tempPayment.CurrencyRate).ToString("0.00").Replace(",", "."));

									// Data do valor de acordo com o documento
									if (invoice.DueDate.ToString("yyyy-MM-dd") != "0001-01-01")
									{
										XmlWriter.WriteElementString("PaymentDate", invoice.DueDate.ToString("yyyy-MM-dd"));
									}
									else
									{
										XmlWriter.WriteElementString("PaymentDate", invoice.CreationDate.ToString("yyyy-MM-dd"));
									}


									XmlWriter.WriteEndElement();
								}
							}
						}
					}
					// Closes DocumentTotals. It has to come after the payments so that they stay
					// inside it.
					XmlWriter.WriteEndElement();

					//Retenção na fonte
					if (invoice.HoldingTaxValue > 0)
					{
						XmlWriter.WriteStartElement("WithholdingTax");
						var EntityInfo = GlobalVars.GlobalListEntity.SingleOrDefault(c => c.KeyId == invoice.EntityKeyId);
						if (EntityInfo != null)
						{
							if (EntityInfo.HoldingTaxType == 1)
							{
								XmlWriter.WriteElementString("WithholdingTaxType", "IRS");
							}
							if (EntityInfo.HoldingTaxType == 2)

							{
								XmlWriter.WriteElementString("WithholdingTaxType", "IRC");
							}

						}
						XmlWriter.WriteElementString("WithholdingTaxAmount", (invoice.TotalHoldingTaxes / invoice.CurrencyRate).ToString("0.00").Replace(",", "."));
						XmlWriter.WriteEndElement();
					}


					// Closes the Invoice element opened at the start of this iteration.
					XmlWriter.WriteEndElement();



					// The progress counter is shared with the other export sections and moves on
					// by one after each invoice is fully written.
					progressStatus = "Exporting Invoices";
					currentProgress++;
					_saftExportationProgress?.Invoke(currentProgress, progressStatus);
				}
				// Closes SalesInvoices. It is reached only when the list was non-empty, matching
				// the start element written earlier.
				XmlWriter.WriteEndElement();

			}
			catch (Exception ex)
			{
				// Every failure, including the configuration errors thrown above, reaches the
				// caller of the export.
				throw ex;
			}
		}

		#endregion
	}
}
