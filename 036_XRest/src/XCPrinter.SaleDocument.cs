/*
 * Turns a closed sale document into a printer job. It reads the document header, its lines,
 * optional delivery totals and non-fiscal advance lines. From these it builds a list of named text
 * variables plus four data tables (printable lines, per-tax-rate totals, item extra fields,
 * advances). It hands them to the configured printer driver together with a layout file. The job
 * either prints immediately or is stored for later printing, and the shared `_printerOrder` opened
 * at the start is then deleted or updated to match.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.PosDevices;
using RalnoRa.PosDevices.MobilePrinter;
using RalnoRa.Utils;

namespace XRest
{
    public partial class XCPrinter : IDisposable
    {
        /// <summary>
        /// Collects every value the layout can reference and prints or queues the document, always
        /// ending by deleting or updating the printer order created on entry;
        /// `forcePrintSpoolerTrue` overrides the terminal's spooler setting so the job is queued
        /// rather than printed directly.
        /// </summary>
        public void PrintFunctionSCONTA(int currentTerminalId, DocumentHeaderBE document, List<DocumentBodyBE> bodys, XConfigDocumentsSeriesBE xconfigDocumentSerie, XConfigDocumentsTypesBE xconfigDocumentType, string report, DeliveryPrintBE deliveryPrinter, List<DocumentBodyBE> listNonFiscalAdvanceItems, bool forcePrintSpoolerTrue = false)
        {
            // Opens the printer order that every switch branch below finishes with, so these two
            // calls must come before any driver is filled.
            InitializeNewPrinterOrder();
            SetPrinterOrderJobDocumentType(RalnoRa.Entities.DeviceAuth.PrintJobDocumentType.DocumentType);

            DataTable BodysToPrint = null, BodysTaxesToPrint = null, NonFiscalAdvanceItemsAux = null;

            decimal advancesValue = 0,
                    advancesTotal = 0,
                    totalQShipment = 0,
                    totalAmountShipment = 0,
                    totalNetShipment = 0;

            UserBE closeUser;
            UserProvider u = new UserProvider(_currentDb);
            // Second display currency from global settings; when no currency matches, it stays
            // null and the three SECONDCURRENCY variables print as empty strings.
            DocumentCurrencyBE currency = RalnoRa.Utils.GlobalVars.GlobalCurrencyList.FirstOrDefault(x => x.Id == RalnoRa.Utils.GlobalVars.GlobalXConfigBE.SecoundDefaultCurrency);
            // A failed user lookup is logged and replaced by a placeholder with Id 0 and an empty
            // name, so USERID prints "0" and USERNAME prints blank instead of the print aborting.
            try
            {
                closeUser = u.Get(document.CloseUserId);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                closeUser = new UserBE { Id = 0, Name = "" };
            }

            #region Vars

            var totalQt = 0;
            bool canIncome = false;
            decimal totalValue = 0;
            decimal detailedPromotionCounter = 0;
            decimal totalWithDiscounts = 0, totalDiscounts = 0;
            decimal grossTotal = 0;
            #endregion

            #region Vars Sum
            // First pass over all lines: flags whether any promotion exists, sums shipment lines,
            // builds the gross total and adds up header discounts spread over the lines.
            foreach (DocumentBodyBE item in bodys)
            {
                if (item.ItemType == (int)DocumentsBodys.ItemTypes.Promotions)
                    canIncome = true;

                if (item.ItemType == (int)DocumentsBodys.ItemTypes.Shipments)
                {
                    // Shipment Total feeds SHIPMENTTOTALAMOUNT and TotalIncome feeds
                    // SHIPMENTTOTALNETAMOUNT further down.
                    totalQShipment += item.Total;
                    totalAmountShipment += item.TotalIncome;
                }
                
                // Gross uses the tax-inclusive retail price when prices include tax, otherwise the
                // net price; each line is rounded on its own, e.g. 1.235 × 3 = 3.705 becomes 3.71
                // with two decimal places and AwayFromZero.
                if (document.HasTaxIncludedPrices)
                {
                    grossTotal += Math.Round(item.RetailPrice * item.Quantity, document.OriginalCurrency.DecimalPlaces, MidpointRounding.AwayFromZero);
                }
                else
                {
                    grossTotal += Math.Round(item.NetPrice * item.Quantity, document.OriginalCurrency.DecimalPlaces, MidpointRounding.AwayFromZero);
                }

                totalDiscounts += item.HeaderDiscountAmount;
            }

            // Copy of the lines used only for the printed line table; the counting loop further
            // down still walks the full `bodys` list.
            List<DocumentBodyBE> bodyWithoutDetail = new List<DocumentBodyBE>(bodys);
            // Runs only when a promotion line exists and the global item catalog is loaded; for
            // any line whose catalog item has ExcludeDetailOnDocs set, its child lines (ParentGuid
            // equal to that line's Guid) are removed, while the parent line itself stays.
            if (canIncome && RalnoRa.Utils.GlobalVars.GlobalListItemBE != null)
            {
                foreach (DocumentBodyBE item in (from b in bodys join item in RalnoRa.Utils.GlobalVars.GlobalListItemBE
                                                 on b.ItemKeyId equals item.KeyId
                                                 where item.ExcludeDetailOnDocs == true
                                                 select b).ToList())
                {
                    bodyWithoutDetail.RemoveAll(x => x.ParentGuid == item.Guid);
                }
            }
            #endregion

            #region Datatables

            // Filtered lines become the first data table; their item keys drive the extra-fields
            // lookup that becomes the third table.
            BodysToPrint = Collections.ToDataTable(bodyWithoutDetail);
            var itemKeyIds = bodyWithoutDetail.Select(o => o.ItemKeyId).ToArray();
            var packExtraInfoData = new ItemsExtraFieldsProvider(_currentDb).GetAllItemsExtraFields(itemKeyIds);
            
            // Second table: this document's tax sub-lines, found by type, serie and number,
            // grouped by tax rate with summed tax and net amounts, in ascending rate order; a null
            // rate reads as 0.
            BodysTaxesToPrint = _currentDb.GetDataTable(
                $@"select " +
                   $@"DocumentsBodysSub.TaxId as TaxId , " +
                   $@"ifnull(DocumentsBodysSub.TaxValue,0) as TaxValue , " +
                   $@"Sum(DocumentsBodysSub.TotalTaxAmount) as TotalTaxes, " +
                   $@"Sum(DocumentsBodysSub.TotalNetAmount) as TaxIncidence, " +
                   $@"XConfigTaxes.Description as TaxDescription, " +
                   $@"XConfigTaxes.DocumentDescription as TaxDocDescription " +

                $@"from DocumentsBodysSub " +
                $@"left join XconfigTaxes on " +
                $@"     DocumentsBodysSub.TaxId = XConfigTaxes.Id " +
                $@"where " +
                $@"     DocumentsBodysSub.DocumentTypeId = {document.DocumentTypeId} " +
                $@"    and DocumentsBodysSub.SerieId = {document.SerieId} " +
                $@"    and DocumentsBodysSub.Number = {document.Number} " +
                $@"group by " +
                $@"     DocumentsBodysSub.TaxValue " +
                $@"order by " +
                $@"     DocumentsBodysSub.TaxValue; ");

            // Without advance lines the whole paid amount counts as the amount without advances;
            // with them, e.g. paid 50 and advance totals 10 and 5, TOTALADVANCE is 15 and
            // TOTALWITHOUTADVANCE is 35.
            advancesTotal = document.PaidAmount;
            if (listNonFiscalAdvanceItems != null && listNonFiscalAdvanceItems.Count > 0)
            {
                advancesValue = listNonFiscalAdvanceItems.Sum(o => o.Total);
                advancesTotal = document.PaidAmount - advancesValue;

                NonFiscalAdvanceItemsAux = Collections.ToDataTable(listNonFiscalAdvanceItems);
            }

            // An empty table stands in when there are no advances, so every driver always receives
            // four tables in the same order.
            if (NonFiscalAdvanceItemsAux == null)
                NonFiscalAdvanceItemsAux = new DataTable();
            #endregion

            List<PrinterVars> vars = new List<PrinterVars>();
            // Delivery totals, when given, replace the document's own TOTAL, SUBTOTAL, service tax
            // and discount values.
            if (deliveryPrinter != null)
            {
                vars.Add(new PrinterVars("TOTAL", deliveryPrinter.Total.ToString("0.00")));
                vars.Add(new PrinterVars("SUBTOTAL", deliveryPrinter.SubTotal.ToString("0.00")));
                vars.Add(new PrinterVars("SERVICETAXVALUE", deliveryPrinter.Tax.ToString("0.00")));
                vars.Add(new PrinterVars("TOTALDISCOUNTS", deliveryPrinter.Discount.ToString("0.00")));
            }
            else
            {
                vars.Add(new PrinterVars("TOTAL", document.PaidAmount.ToString("0.00")));
                vars.Add(new PrinterVars("SUBTOTAL", document.Total.ToString("0.00")));
                vars.Add(new PrinterVars("SERVICETAXVALUE", document.TotalServiceTax.ToString("0.00")));
                vars.Add(new PrinterVars("TOTALDISCOUNTS", document.TotalDiscounts.ToString("0.00")));
            }


            var deliveryVars = GetDeliveryPrintVars(deliveryPrinter);
            vars.AddRange(deliveryVars);

            // Angola uses the document's own identifier format; elsewhere it is "Nature: KeyId
            // Serie/Number", e.g. nature FT, key FS, serie 1, number 42 gives "FT: FS 1/42".
            if (SolroMex.ClientCountryCode == (int)FunctionValidation.CountryCodes.Angola)
            {
                vars.Add(new PrinterVars("DOCUMENTID", document.GetDocumentIdentifierAO(xconfigDocumentType)));
            }
            else
            {
                vars.Add(new PrinterVars("DOCUMENTID", xconfigDocumentType.Nature + ": " + document.DocumentKeyId + " " + document.SerieId.ToString() + "/" + document.Number.ToString()));
            }
            
            vars.Add(new PrinterVars("BUSINESS_DATA_GLOBAL", GlobalVars.BusinessDataGlobal));
            // Blank on this path; the layout still finds the variable.
            vars.Add(new PrinterVars("COPYINFO", ""));
            vars.Add(new PrinterVars("FISCAL_DATA", Constant.GetFiscalData(xconfigDocumentSerie, document)));
            vars.Add(new PrinterVars("SERIE", document.SerieId.ToString()));
            vars.Add(new PrinterVars("DOCUMENTSHORTDESCRIPTION", document.DocumentKeyId));
            vars.Add(new PrinterVars("DOCUMENTDESCRIPTION", document.DocumentTypeDescriptionHolder));
            vars.Add(new PrinterVars("DOCUMENTNUMBER", document.Number.ToString()));
            vars.Add(new PrinterVars("NUMDOCCX", document.NumDocCX.ToString()));
            vars.Add(new PrinterVars("SESSION", document.Session.ToString()));
            vars.Add(new PrinterVars("SHIFT", document.Shift.ToString()));
            vars.Add(new PrinterVars("TABLENUMBER", document.SaleZoneAreaObjectId.ToString()));
            vars.Add(new PrinterVars("TABLE", document.SaleZoneAreaObjectId.ToString()));
            vars.Add(new PrinterVars("SIGNATUREPT", document.SignatureStampPT == null ? "" : document.SignatureStampPT.ToString()));
            vars.Add(new PrinterVars("CREATIONUSERID", document.CreationUserId.ToString()));
            vars.Add(new PrinterVars("CREATIONDATE", DateUtils.FormatDate(document.CreationDate)));
            vars.Add(new PrinterVars("CLOSEUSERID", document.CloseUserId.ToString()));
            vars.Add(new PrinterVars("CLOSEDATE", DateUtils.FormatDate(document.CloseDate)));
            vars.Add(new PrinterVars("CLOSEHOUR", document.CloseDate.ToString("HH")));
            vars.Add(new PrinterVars("CLOSEMINUTES", document.CloseDate.ToString("mm")));
            vars.Add(new PrinterVars("CLOSESECONDS", document.CloseDate.ToString("ss")));
            vars.Add(new PrinterVars("ENTITYKEYID", document.EntityKeyId == null ? "" : document.EntityKeyId.ToString()));
            vars.Add(new PrinterVars("ENTITYDESCRIPTION", document.EntityDescription == null ? "" : document.EntityDescription.ToString()));
            vars.Add(new PrinterVars("ENTITYADDRESS", document.EntityAddress == null ? "" : document.EntityAddress.ToString()));
            vars.Add(new PrinterVars("ENTITYPOSTALCODE", document.EntityPostalCode == null ? "" : document.EntityPostalCode.ToString()));
            vars.Add(new PrinterVars("ENTITYCITY", document.EntityCity == null ? "" : document.EntityCity.ToString()));
            vars.Add(new PrinterVars("ENTITYSTATE", document.EntityState == null ? "" : document.EntityState.ToString()));
            vars.Add(new PrinterVars("ENTITYVAT", document.EntityVat == null ? "" : document.EntityVat.ToString()));
            vars.Add(new PrinterVars("DISCOUNTVALUE", document.DiscountValue.ToString("0.00")));
            vars.Add(new PrinterVars("TOTALINCOME", document.TotalIncome.ToString("0.00")));
            vars.Add(new PrinterVars("TOTALTAXES", document.TotalTaxes.ToString("0.00")));
            vars.Add(new PrinterVars("SESSIONDATE", Function.GetSessionDateTime(RalnoRa.Utils.GlobalVars.GlobalXConfigBE).ToString("yyyy-MM-dd HH:mm")));
            vars.Add(new PrinterVars("OSDATE", DateUtils.FormatDate(document.OsDate)));
            vars.Add(new PrinterVars("OSTIME", document.OsDate.ToString("HH:mm:ss")));
            vars.Add(new PrinterVars("USERID", closeUser.Id.ToString()));
            vars.Add(new PrinterVars("USERNAME", closeUser.Name.ToString()));
            vars.Add(new PrinterVars("SERVICETAXPERCENTAGE", document.ServiceTaxPercentageHolder.ToString("0")));
            // A euro sign is replaced by the currency key id; any other symbol is passed through
            // unchanged.
            vars.Add(new PrinterVars("CURRENCYSYMBOL", document.OriginalCurrencySymbol == "€" ? document.OriginalCurrencyKeyId : document.OriginalCurrencySymbol));
            vars.Add(new PrinterVars("CURRENCYKEYID", document.OriginalCurrencyKeyId));
            vars.Add(new PrinterVars("CURRENCYSYMBOLPOSITION", document.OriginalCurrency.SymbolPosition.ToString()));
            // Sum of all line quantities with up to three decimals and no trailing zeros:
            // quantities 2.5 and 1 give "3.5", 2 and 1 give "3".
            vars.Add(new PrinterVars("TOTALQNT", bodys != null ? String.Format("{0:0.###}", bodys.Sum(s => s.Quantity)) : "0"));
            vars.Add(new PrinterVars("INVOICETYPE", !string.IsNullOrEmpty(document.InvoiceType) ? document.InvoiceType.ToString() : ""));
            // Changes the caller's document object as well; forcing at least one person keeps the
            // division in TOTALBYPERSON from dividing by zero.
            if (document.NumberPersons <= 0) { document.NumberPersons = 1; } // Delivery pode zerar
            vars.Add(new PrinterVars("NUMBERPERSONS", document.NumberPersons.ToString()));
            // Paid amount split evenly, e.g. 45.00 over 4 persons prints 11.25.
            vars.Add(new PrinterVars("TOTALBYPERSON", ((decimal)(document.PaidAmount / (decimal)document.NumberPersons)).ToString("0.00")));
            vars.Add(new PrinterVars("TOTALADVANCE", advancesValue.ToString("N2")));
            vars.Add(new PrinterVars("TOTALWITHOUTADVANCE", advancesTotal.ToString("N2")));
            // Adds the discounts back onto the document total to show the amount before discounts.
            vars.Add(new PrinterVars("TOTALWITHOUTDISCOUNTS", (document.TotalDiscounts + document.Total).ToString("0.00")));
            // When suggested tips are disabled, all three tip variables are still added as "0.00"
            // so layouts referencing them keep printing.
            if (GlobalVars.CanUseSuggestedTip)
            {
                vars.Add(new PrinterVars("TOTALWITHTIP", (document.Total + document.GetSuggestedTipValue()).ToString("0.00")));
                vars.Add(new PrinterVars("TIPVALUE", document.GetSuggestedTipValue().ToString("0.00")));
                vars.Add(new PrinterVars("TIPPERCENT", GlobalVars.GlobalXConfigBE.OtherConfigurations.SuggestedTipPercent.ToString("0.00")));
            }
            else
            {
                vars.Add(new PrinterVars("TOTALWITHTIP", "0.00"));
                vars.Add(new PrinterVars("TIPVALUE", "0.00"));
                vars.Add(new PrinterVars("TIPPERCENT", "0.00"));
            }
            vars.Add(new PrinterVars("GROSSTOTAL", grossTotal.ToString("N2")));
            // Combined discount is the document's line discounts plus the header discounts summed
            // from the lines in the first pass.
            vars.Add(new PrinterVars("TOTALDISCOUNTAMOUNT", (document.LineDiscountAmount + totalDiscounts).ToString("N2")));
            vars.Add(new PrinterVars("HEADERDISCOUNTAMOUNT", totalDiscounts.ToString("N2")));
            vars.Add(new PrinterVars("LINEDISCOUNTAMOUNT", document.LineDiscountAmount.ToString("N2")));
            vars.Add(new PrinterVars("TOTALNETAMOUNT", document.TotalNetAmount.ToString("N2")));
            vars.Add(new PrinterVars("TOTALTAXAMOUNT", document.TotalTaxAmount.ToString("N2")));
            // Document total converted from base currency with the document's own rate, rounded to
            // the second currency's decimal places and formatted with the current culture.
            vars.Add(new PrinterVars("SECONDCURRENCYTOTAL", currency != null ? Math.Round(currency.FromBaseCurrency(document.Total, document.CurrencyRate), currency.DecimalPlaces, MidpointRounding.AwayFromZero).ToString() : string.Empty));
            vars.Add(new PrinterVars("SECONDCURRENCYSYMBOL", currency != null ? currency.Symbol : string.Empty));
            vars.Add(new PrinterVars("SECONDCURRENCYSYMBOLPOSITION", currency != null ? currency.SymbolPosition.ToString() : string.Empty));

            vars.Add(new PrinterVars("TOTALQNT", bodys != null ? String.Format("{0:0.###}", bodys.Sum(s => s.Quantity)) : "0"));

            vars.Add(new PrinterVars("DELETED", document.Deleted ? "1" : "0"));
            vars.Add(new PrinterVars("ATCUD", document.ATCUD));
            // QR code content is built from the header and the full, unfiltered line list.
            vars.Add(new PrinterVars("QRCODE", new DocumentHeaderBO(_currentDb).QRCode(document,bodys)));


            if (bodys != null)
            {
                // Holds the Guids of promotion lines already seen, so their child lines can be
                // left out of the product counts.
                HashSet<Guid> promotionsWithDescriptionByDetail = new HashSet<Guid>();
                foreach (var item in bodys)
                {
                    if (item.ItemType == (int)DocumentsBodys.ItemTypes.Promotions && !promotionsWithDescriptionByDetail.Contains(item.Guid))
                    {
                        promotionsWithDescriptionByDetail.Add(item.Guid);
                    }

                    // Payments, searches, shipments, discounts, service charges, taxes and other
                    // non-product lines add nothing to the counts.
                    if (item.ItemType == (int)DocumentsBodys.ItemTypes.Payments
                        || item.ItemType == (int)DocumentsBodys.ItemTypes.PropertySearches
                        || item.ItemType == (int)DocumentsBodys.ItemTypes.Shipments
                        || item.ItemType == (int)DocumentsBodys.ItemTypes.Discount
                        || item.ItemType == (int)DocumentsBodys.ItemTypes.ServiceMoney
                        || item.ItemType == (int)DocumentsBodys.ItemTypes.ServiceTime
                        || item.ItemType == (int)DocumentsBodys.ItemTypes.Taxes
                        || item.ItemType == (int)DocumentsBodys.ItemTypes.Others)
                        continue; //Função de ignorar qq coisas que não são items

                    // A child is skipped only if its promotion line came earlier in the list,
                    // because the set is filled while the loop runs.
                    if (promotionsWithDescriptionByDetail.Contains(item.ParentGuid))
                        continue;

                    // A service line counts as one product whatever its quantity; with any of the
                    // three discount percentages set, it also counts as one discounted product and
                    // adds its total.
                    if (item.ItemType == (int)DocumentsBodys.ItemTypes.Services)
                    {
                        if (item.DiscountPercent1 > 0 || item.DiscountPercent2 > 0 || item.DiscountPercent3 > 0)
                        {
                            detailedPromotionCounter++;
                            totalWithDiscounts += item.Total;
                        }
                        totalValue += 1;
                        continue;
                    }

                    // Goods count by quantity; discounted ones add their truncated quantity to the
                    // discounted count, e.g. 2.5 units add 2.5 to the total but only 2 to the
                    // discounted count.
                    totalValue += item.Quantity;

                    if (item.DiscountPercent1 > 0 || item.DiscountPercent2 > 0 || item.DiscountPercent3 > 0)
                    {
                        detailedPromotionCounter += Convert.ToInt32(Math.Truncate(item.Quantity));
                        totalWithDiscounts += item.Total;
                    }
                }
            }

            // Truncated once at the end, e.g. 2.5 discounted plus 1 plain gives 3.5, so
            // PRODUCTSQNT is 3, with discount 2, without discount 1.
            totalQt = Convert.ToInt32(Math.Truncate(totalValue));

            vars.Add(new PrinterVars("PRODUCTSQNT", totalQt.ToString()));
            vars.Add(new PrinterVars("PRODUCTSQNTWITHDISCOUNT", detailedPromotionCounter.ToString()));
            vars.Add(new PrinterVars("PRODUCTSQNTWITHOUTDISCOUNT", (totalQt - detailedPromotionCounter).ToString()));
            vars.Add(new PrinterVars("TOTALPRODUCTSWITHDISCOUNT", totalWithDiscounts.ToString("N2")));
            // Sums the quantities of PropertySearches lines, not Services lines.
            vars.Add(new PrinterVars("SERVICESQNT", bodys != null ? bodys.Where(s => s.ItemType == (int)DocumentsBodys.ItemTypes.PropertySearches).Sum(s => s.Quantity).ToString() : "0"));
            vars.Add(new PrinterVars("SHIPMENTTOTALAMOUNT", totalQShipment.ToString("N2")));
            vars.Add(new PrinterVars("SHIPMENTTOTALNETAMOUNT", totalAmountShipment.ToString("N2")));

            // RAL comes from the document series only when the function protection check passes;
            // otherwise it is empty.
            if (FunctionValidation.ValidateFunctionActiveProtection())
            {
                vars.Add(new PrinterVars("RAL", xconfigDocumentSerie.Ral));
            }
            else
            {
                vars.Add(new PrinterVars("RAL", string.Empty));
            }
            if (bodys != null)
            {
                // Takes OrderNumber from the last line, without decimals; an empty list gives "0".
                if (bodys.Count > 0)
                {
                    vars.Add(new PrinterVars("ORDERNUMBER", bodys[bodys.Count - 1].OrderNumber.ToString("0")));
                }
                else
                {
                    vars.Add(new PrinterVars("ORDERNUMBER", "0"));
                }
            }

            // The terminal's spooler setting, unless the caller forces spooling.
            var printSpooler = IniFile.PrintSpooler;
            if (forcePrintSpoolerTrue)
                printSpooler = true;

            // All three branches follow the same flow with a different device object: choose
            // between direct and database printing, load variables and the four tables in a fixed
            // order, print the layout, then settle the printer order.
            switch (_printerDriver.Trim().ToUpper())
            {
                case "EPSONTM":
                case "ESCPOS":
                    {
                        // Prints directly only when this terminal owns the printer (or the printer
                        // has terminal 0) and spooling is off; every other case writes the job to
                        // the database instead.
                        if (IniFile.Terminal == _printerTerminal || _printerTerminal == 0)
                        {
                            if (printSpooler == false)
                            {
                                _dcEpsonTm.PrintToDb = false;
                                _dcEpsonTm.PrintToPrinter = true;
                            }
                            else
                            {
                                _dcEpsonTm.PrintToDb = true;
                                _dcEpsonTm.PrintToPrinter = false;
                            }
                        }
                        else
                        {
                            _dcEpsonTm.PrintToDb = true;
                            _dcEpsonTm.PrintToPrinter = false;
                        }
                        _dcEpsonTm.PrintingVars.AddRange(vars);
                        _dcEpsonTm.AddDataTable(BodysToPrint);
                        _dcEpsonTm.AddDataTable(BodysTaxesToPrint);
                        _dcEpsonTm.AddDataTable(packExtraInfoData);
                        _dcEpsonTm.AddDataTable(NonFiscalAdvanceItemsAux);
                        _dcEpsonTm.PrinterOrder = _printerOrder;
                        // Layout file name is the report name lowercased, under the layout folder.
                        _dcEpsonTm.PrintFromFile(Constant.PathDocLayout + report.ToLower().ToLower(), true, xconfigDocumentSerie, document);
                        // A direct print needs no stored order, so it is deleted; a database job
                        // is kept and updated with ToPrint set so it stays queued for printing.
                        if (_dcEpsonTm.PrintToPrinter)
                        {
                            _printerOrder.ToPrint = false;
                            _printerOrderControl.Delete(_printerOrder);
                            return;
                        }
                        else
                        {
                            _printerOrder.ToPrint = true;
                            _printerOrderControl.Update(_printerOrder);
                            return;
                        }
                    }
                // Same flow for the Zebra label driver.
                case "ZEBRATLP":
                    {
                        if (IniFile.Terminal == _printerTerminal || _printerTerminal == 0)
                        {
                            if (printSpooler == false)
                            {
                                _dcZebraTlp.PrintToDb = false;
                                _dcZebraTlp.PrintToPrinter = true;
                            }
                            else
                            {
                                _dcZebraTlp.PrintToDb = true;
                                _dcZebraTlp.PrintToPrinter = false;
                            }
                        }
                        else
                        {
                            _dcZebraTlp.PrintToDb = true;
                            _dcZebraTlp.PrintToPrinter = false;
                        }
                        _dcZebraTlp.PrintingVars.AddRange(vars);
                        _dcZebraTlp.AddDataTable(BodysToPrint);
                        _dcZebraTlp.AddDataTable(BodysTaxesToPrint);
                        _dcZebraTlp.AddDataTable(packExtraInfoData);
                        _dcZebraTlp.AddDataTable(NonFiscalAdvanceItemsAux);
                        _dcZebraTlp.PrinterOrder = _printerOrder;
                        _dcZebraTlp.PrintFromFile(Constant.PathDocLayout + report.ToLower().ToLower(), true, xconfigDocumentSerie, document);
                        if (_dcZebraTlp.PrintToPrinter)
                        {
                            _printerOrder.ToPrint = false;
                            _printerOrderControl.Delete(_printerOrder);
                            return;
                        }
                        else
                        {
                            _printerOrder.ToPrint = true;
                            _printerOrderControl.Update(_printerOrder);
                            return;
                        }
                    }
                // Any other driver name goes to the operating-system printer path, which also
                // takes mobile device data.
                default:
                    {
                        if (IniFile.Terminal == _printerTerminal || _printerTerminal == 0)
                        {
                            if (printSpooler == false)
                            {
                                _osPrinter.PrintToDb = false;
                                _osPrinter.PrintToPrinter = true;
                            }
                            else
                            {
                                _osPrinter.PrintToDb = true;
                                _osPrinter.PrintToPrinter = false;
                            }
                        }
                        else
                        {
                            _osPrinter.PrintToDb = true;
                            _osPrinter.PrintToPrinter = false;
                        }

                        _osPrinter.PrintingVars.AddRange(vars);
                        _osPrinter.AddDataTable(BodysToPrint);
                        _osPrinter.AddDataTable(BodysTaxesToPrint);
                        _osPrinter.AddDataTable(packExtraInfoData);
                        _osPrinter.AddDataTable(NonFiscalAdvanceItemsAux);
                        _osPrinter.PrinterOrder = _printerOrder;
                        // Device data comes from the pending subtotal job for the same table; with
                        // no such job, null is passed.
                        _osPrinter.SetMobileDeviceData(OSPrinterMobileJobsQueue.GetSubTotalJob(document.SaleZoneAreaObjectId)?.DeviceData);
                        _osPrinter.PrintFromFile(Constant.PathDocLayout + report.ToLower().ToLower(), true, xconfigDocumentSerie, document);
                        if (_osPrinter.PrintToPrinter)
                        {
                            _printerOrder.ToPrint = false;
                            _printerOrderControl.Delete(_printerOrder);
                            return;
                        }
                        else
                        {
                            _printerOrder.ToPrint = true;
                            _printerOrderControl.Update(_printerOrder);
                            return;
                        }
                    }
            }


        }
        /// <summary>
        /// Customer-only form, forwarding to the three-argument overload with no document or
        /// delivery user.
        /// </summary>
        private List<PrinterVars> GetDeliveryPrintVars(Entity customer)
        {
            return GetDeliveryPrintVars(customer, null, null);
        }
        /// <summary>
        /// Document and delivery-user form, forwarding to the three-argument overload with no
        /// customer.
        /// </summary>
        private List<PrinterVars> GetDeliveryPrintVars(DocumentHeaderBE document, UserBE deliveryUser)
        {
            return GetDeliveryPrintVars(null, document, deliveryUser);
        }

    }
}
