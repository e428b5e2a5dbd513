/*
 * Builds the name/value printing variables for delivery tickets, prints a day-close report through
 * one of three printer backends, and formats a printable document identifier. The entity-based
 * delivery overload fills a DeliveryPrintBE and hands it to the second overload, which maps it to
 * a fixed set of keys with empty-string fallbacks. PrintFunctionFDIA first calls
 * InitializeNewPrinterOrder, then builds variables from totals and from row counts of tables at
 * fixed positions in the list. It picks a backend by driver name and decides between printing now
 * and storing the job in the database. The shared _printerOrder is then handed to the backend,
 * which renders a layout file, and afterwards the order is updated or deleted through
 * _printerOrderControl.
 */
using RalnoRa;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.PosDevices;
using RalnoRa.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using System.Linq;
using RalnoRa.Data.Providers;

namespace XRest
{
   public partial class XCPrinter : IDisposable
   {
        /// <summary>
        /// A non-null customer takes precedence over the document; if both are null, only the
        /// employee fields are filled. Fields not assigned here, such as DeliveryType, Exchange and
        /// the dates, keep whatever the new DeliveryPrintBE holds.
        /// </summary>
        private List<PrinterVars> GetDeliveryPrintVars(Entity customer, DocumentHeaderBE document, UserBE deliveryUser)
        {
            var deliveryPrinter = new DeliveryPrintBE();
            
            if (customer != null)
            {
                deliveryPrinter.CustomerName = customer.Name;
                deliveryPrinter.CustomerAddress = customer.Address;
                deliveryPrinter.CustomerAddressNumber = customer.PortNumber;
                deliveryPrinter.CustomerAddressNeighborhood = customer.State;
                deliveryPrinter.CustomerCity = customer.City;
                deliveryPrinter.CustomerPhone = customer.Phone1;
                deliveryPrinter.PaymentObs = customer.Obs;
            }
            else if (document != null)
            {
                // The document branch sets no address number, so DELIVERY_CUSTOMER_ADDRESS_NUMBER
                // prints empty for document-only deliveries.
                deliveryPrinter.CustomerName = document.EntityDescription;
                deliveryPrinter.CustomerAddress = document.EntityAddress;
                deliveryPrinter.CustomerAddressNeighborhood = document.EntityState;
                deliveryPrinter.CustomerCity = document.EntityCity;
                // The phone slot is filled from the document's loyalty customer identifier, not
                // from a phone field.
                deliveryPrinter.CustomerPhone = document.LoyaltyCustomerIdentifier;
                // A missing payment type yields null here, which the other overload later turns
                // into an empty string.
                deliveryPrinter.PaymentObs = document.PaymentTypeEntity?.Description;
            }

            // A null deliveryUser gives null name and phone, which print as empty strings.
            deliveryPrinter.EmployeeName = deliveryUser?.Name;
            deliveryPrinter.EmployeePhone = deliveryUser?.Phone;

            // The object passed here is never null, so the full mapping path below is always taken
            // from this overload.
            return GetDeliveryPrintVars(deliveryPrinter);
        }

        /// <summary>
        /// Both return paths produce the same 20 keys in the same order, so a layout can rely on
        /// every delivery key being present even when no delivery data exists.
        /// </summary>
        private List<PrinterVars> GetDeliveryPrintVars(DeliveryPrintBE deliveryPrinter)
        {
            // With no delivery data, every value is empty, including DELIVERY_EXCHANGE and the two
            // dates, which the other path would format.
            if (deliveryPrinter == null)
            {
                return new List<PrinterVars>
                {
                    new PrinterVars("DELIVERY_TYPE", string.Empty),
                    new PrinterVars("DELIVERY_NUMBER", string.Empty),
                    new PrinterVars("DELIVERY_CUSTOMER_NAME", string.Empty),

                    new PrinterVars("DELIVERY_CUSTOMER_ADDRESS", string.Empty),
                    new PrinterVars("DELIVERY_CUSTOMER_ADDRESS_COMPLEMENT", string.Empty),
                    new PrinterVars("DELIVERY_CUSTOMER_ADDRESS_NUMBER", string.Empty),
                    new PrinterVars("DELIVERY_CUSTOMER_NEIGHBORHOOD", string.Empty),
                    new PrinterVars("DELIVERY_CUSTOMER_REFERENCE", string.Empty),
                    new PrinterVars("DELIVERY_CUSTOMER_PHONE", string.Empty),
                    new PrinterVars("DELIVERY_CUSTOMER_CITY", string.Empty),

                    new PrinterVars("DELIVERY_PAYMENT_OBS", string.Empty),
                    new PrinterVars("DELIVERY_PAYMENT_TYPE", string.Empty),
                    new PrinterVars("DELIVERY_EXCHANGE", string.Empty),
                    new PrinterVars("DELIVERY_MOTOBOY_NAME", string.Empty),
                    new PrinterVars("DELIVERY_MOTOBOY_PHONE", string.Empty),
                    new PrinterVars("DELIVERY_ORDER_DATE", string.Empty),
                    new PrinterVars("DELIVERY_SESSION_DATE", string.Empty),

                    new PrinterVars("DELIVERY_PLATFORM", string.Empty),
                    new PrinterVars("DELIVERY_PLATFORM_ORDER_ID", string.Empty),
                    new PrinterVars("DELIVERY_PLATFORM_EXTRA_INFO", string.Empty),
                };
            }

            // This wraps the complement every 40 characters by inserting a newline after each run
            // of 40, because "." does not match an existing newline. It then drops one space that
            // directly follows a newline. For example, a 95-character complement gets newlines
            // after characters 40 and 80, leaving 15 characters on the third line. A string of
            // exactly 40 characters gains a trailing newline. The passed object is modified in
            // place.
            if (deliveryPrinter.CustomerAddressComplement != null && deliveryPrinter.CustomerAddressComplement.Length >= 40)
            {
                deliveryPrinter.CustomerAddressComplement = Regex.Replace(deliveryPrinter.CustomerAddressComplement, ".{40}", "$0\n").Replace("\n ", "\n");
            }

            return new List<PrinterVars>
            {
                new PrinterVars("DELIVERY_TYPE", deliveryPrinter.DeliveryType ?? string.Empty),
                new PrinterVars("DELIVERY_NUMBER", deliveryPrinter.DeliveryNumber ?? string.Empty),
                new PrinterVars("DELIVERY_CUSTOMER_NAME", deliveryPrinter.CustomerName ?? string.Empty),

                new PrinterVars("DELIVERY_CUSTOMER_ADDRESS", deliveryPrinter.CustomerAddress ?? string.Empty),
                new PrinterVars("DELIVERY_CUSTOMER_ADDRESS_COMPLEMENT", deliveryPrinter.CustomerAddressComplement ?? string.Empty),
                new PrinterVars("DELIVERY_CUSTOMER_ADDRESS_NUMBER", deliveryPrinter.CustomerAddressNumber ?? string.Empty),
                new PrinterVars("DELIVERY_CUSTOMER_NEIGHBORHOOD", deliveryPrinter.CustomerAddressNeighborhood ?? string.Empty),
                new PrinterVars("DELIVERY_CUSTOMER_REFERENCE", deliveryPrinter.CustomerAddressReference ?? string.Empty),
                new PrinterVars("DELIVERY_CUSTOMER_PHONE", deliveryPrinter.CustomerPhone ?? string.Empty),
                new PrinterVars("DELIVERY_CUSTOMER_CITY", deliveryPrinter.CustomerCity ?? string.Empty),

                new PrinterVars("DELIVERY_PAYMENT_OBS", deliveryPrinter.PaymentObs ?? string.Empty),
                new PrinterVars("DELIVERY_PAYMENT_TYPE", string.IsNullOrEmpty(deliveryPrinter.PaymentType) ? string.Empty : deliveryPrinter.PaymentType.Replace("|", "\n")),
                new PrinterVars("DELIVERY_EXCHANGE", deliveryPrinter.Exchange.ToString("0.00")),
                new PrinterVars("DELIVERY_MOTOBOY_NAME", deliveryPrinter.EmployeeName ?? string.Empty),
                new PrinterVars("DELIVERY_MOTOBOY_PHONE", deliveryPrinter.EmployeePhone ?? string.Empty),
                new PrinterVars("DELIVERY_ORDER_DATE", DateUtils.FormatDateTime(deliveryPrinter.OrderDate)),
                new PrinterVars("DELIVERY_SESSION_DATE", DateUtils.FormatDateTime(deliveryPrinter.SessionDate)),

                new PrinterVars("DELIVERY_PLATFORM", deliveryPrinter.DeliveryPlatform ?? string.Empty),
                new PrinterVars("DELIVERY_PLATFORM_ORDER_ID", deliveryPrinter.ExternalOrderDisplayId ?? string.Empty),
                new PrinterVars("DELIVERY_PLATFORM_EXTRA_INFO", deliveryPrinter.PlatformExtraInfo ?? string.Empty),
            };
        }

        /// <summary>
        /// Prints the day-close report named by report, using the given totals and the list of data
        /// tables the layout reads by position. forcePrintSpoolerTrue can force the job into the
        /// spooler but cannot force direct printing.
        /// </summary>
        public void PrintFunctionFDIA(List<DataTable> dataTableList,
            int currentTerminalId,
            string closeDate,
            string taloes,
            string first,
            string last,
            decimal total,
            string docType,
            string report,
            string firstHour,
            string lastHour,
            decimal totalCashier,
            decimal totalDebit,
            decimal totalCredit,
            decimal totalServices,
            decimal totalWithoutServices,
            XConfigBE xconfig,
            int totalPersons,
            string title,
            decimal totalOpen,
            bool forcePrintSpoolerTrue = false)
        {
            // This must run before _printerOrder is attached to the backend and later updated or
            // deleted below.
            InitializeNewPrinterOrder();

            var _printingVars = new List<PrinterVars>();
            _printingVars.Add(new PrinterVars("TITLE", title));
            _printingVars.Add(new PrinterVars("DOCTYPE", docType));
            // The session date comes from the global configuration, not from the xconfig argument,
            // and is formatted as yyyy-MM-dd HH:mm.
            _printingVars.Add(new PrinterVars("SESSIONDATE", Function.GetSessionDateTime(GlobalVars.GlobalXConfigBE).ToString("yyyy-MM-dd HH:mm")));
            _printingVars.Add(new PrinterVars("DATAHORA", closeDate));
            _printingVars.Add(new PrinterVars("TALOES", taloes));
            _printingVars.Add(new PrinterVars("FIRST", first));
            _printingVars.Add(new PrinterVars("LAST", last));
            _printingVars.Add(new PrinterVars("TOTAL", total.ToString("0.00")));
            _printingVars.Add(new PrinterVars("FIRSTHOUR", firstHour));
            _printingVars.Add(new PrinterVars("LASTHOUR", lastHour));
            _printingVars.Add(new PrinterVars("TOTALCASHIER", totalCashier.ToString("0.00")));
            // Row counts are read from tables at fixed indexes, and each check prints "0" instead
            // of indexing past the list. For example, with 8 tables, index 7 gives CANCELEDROWS,
            // while index 9 is missing, so CREDITROWS is "0".
            _printingVars.Add(new PrinterVars("CANCELEDROWS", (dataTableList.Count <= 7) ? "0" : dataTableList[7].Rows.Count.ToString()));
            _printingVars.Add(new PrinterVars("CREDITROWS", (dataTableList.Count <= 9) ? "0" : dataTableList[9].Rows.Count.ToString()));
            // Debit rows come from index 8 and credit rows from index 9, in the reverse order of
            // the lines above and below.
            _printingVars.Add(new PrinterVars("DEBITROWS", (dataTableList.Count <= 8) ? "0" : dataTableList[8].Rows.Count.ToString()));
            _printingVars.Add(new PrinterVars("TOTALCREDIT", totalCredit.ToString("0.00")));
            _printingVars.Add(new PrinterVars("TOTALDEBIT", totalDebit.ToString("0.00")));
            _printingVars.Add(new PrinterVars("TOTALOFFERS", (dataTableList.Count <= 10) ? "0" : dataTableList[10].Rows.Count.ToString()));
            _printingVars.Add(new PrinterVars("TOTALWITHOUTSERVICE", totalWithoutServices.ToString("0.00")));
            _printingVars.Add(new PrinterVars("TOTALSERVICE", totalServices.ToString("0.00")));
            _printingVars.Add(new PrinterVars("SHIFT", xconfig.Shift.ToString()));
            _printingVars.Add(new PrinterVars("TOTALPERSONS", totalPersons.ToString()));
            _printingVars.Add(new PrinterVars("TOTALITEMSCANCELED", (dataTableList.Count <= 15) ? "0" :  dataTableList[15].Rows.Count.ToString()));
            _printingVars.Add(new PrinterVars("TOTALUSERDISCOUNTS", (dataTableList.Count <= 17) ? "0" : dataTableList[17].Rows.Count.ToString()));
            _printingVars.Add(new PrinterVars("TOTALMONEYMOVEMENTS", (dataTableList.Count <= 30) ? "0" : dataTableList[30].Rows.Count.ToString()));
            _printingVars.Add(new PrinterVars("TOTALCASHIERMOVEMENTS", (dataTableList.Count <= 31) ? "0" : dataTableList[31].Rows.Count.ToString()));
            _printingVars.Add(new PrinterVars("TOTALCASHIERDIFERENCES", (dataTableList.Count <= 34) ? "0" : dataTableList[34].Rows.Count.ToString()));
            // This reads table 31, the same table as TOTALCASHIERMOVEMENTS, so the two values are
            // always equal.
            _printingVars.Add(new PrinterVars("TOTALCASHIERUSERMOVEMENTS", (dataTableList.Count <= 31)  ? "0" : dataTableList[31].Rows.Count.ToString()));
            _printingVars.Add(new PrinterVars("TOTALOPEN", totalOpen.ToString("0.00")));

            // The ini setting is the default, and the flag below can only switch it on.
            bool _printSpooler = IniFile.PrintSpooler;
            if(forcePrintSpoolerTrue)
            {
                _printSpooler = true;
            }

            // Trim and ToUpper make the driver match ignore case and surrounding spaces. ESCPOS
            // and EPSONTM share the Epson backend, and any other value falls through to
            // _osPrinter.
            switch (_printerDriver.Trim().ToUpper())
            {
                case "ESCPOS":
                case "EPSONTM":
                        // Direct printing happens only when the printer belongs to this terminal
                        // (or its terminal is 0) and the spooler is off. In every other
                        // combination the job is written to the database instead.
                        if (IniFile.Terminal == _printerTerminal || _printerTerminal == 0)
                        {
                            if(!_printSpooler)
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

                        // Tables are added in list order because the layout refers to them by
                        // index.
                        foreach (var item in dataTableList)
                        {
                            _dcEpsonTm.AddDataTable(item);
                        }

                        // Pads with empty tables up to 36 so that every layout index from 0 to 35
                        // exists. For example, 30 tables get 6 empty ones appended. Lists longer
                        // than 36 are passed through untrimmed.
                        if (dataTableList.Count < 36)
                        {
                            for (int i = dataTableList.Count; i < 36; i++)
                            {
                                _dcEpsonTm.AddDataTable(new DataTable());
                            }

                        }

                        _dcEpsonTm.PrintingVars.AddRange(_printingVars);
                        _dcEpsonTm.PrinterOrder = _printerOrder;

                        // The lowercased report name is appended directly to
                        // Constant.PathDocLayout with no separator added here.
                        _dcEpsonTm.PrintFromFile(Constant.PathDocLayout + report.ToLower().ToLower());

                        // A job that went to the database stays as a pending order with ToPrint
                        // set and is saved. A job printed directly has its order deleted.
                        if (!_dcEpsonTm.PrintToPrinter)
                        {
                            _printerOrder.ToPrint = true;
                            _printerOrderControl.Update(_printerOrder);
                        }
                        else
                        {
                            _printerOrder.ToPrint = false;
                            _printerOrderControl.Delete(_printerOrder);
                        }

                    break;
                // The Zebra backend goes through the same routing, padding, render and order
                // bookkeeping as the Epson case.
                case "ZEBRATLP":
                        if (IniFile.Terminal == _printerTerminal || _printerTerminal == 0)
                        {
                            if (!_printSpooler)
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

                        foreach (var item in dataTableList)
                        {
                            _dcZebraTlp.AddDataTable(item);
                        }

                        if (dataTableList.Count < 36)
                        {
                            for (int i = dataTableList.Count; i < 36; i++)
                            {
                                _dcZebraTlp.AddDataTable(new DataTable());
                            }

                        }

                        _dcZebraTlp.PrintingVars.AddRange(_printingVars);
                        _dcZebraTlp.PrinterOrder = _printerOrder;

                        _dcZebraTlp.PrintFromFile(Constant.PathDocLayout + report.ToLower().ToLower());

                        if (!_dcZebraTlp.PrintToPrinter)
                        {
                            _printerOrder.ToPrint = true;
                            _printerOrderControl.Update(_printerOrder);
                        }
                        else
                        {
                            _printerOrder.ToPrint = false;
                            _printerOrderControl.Delete(_printerOrder);
                        }

                    break;
                    // Any unrecognised driver string uses the operating-system printer backend
                    // with the same steps.
                    default:

                        if (IniFile.Terminal == _printerTerminal || _printerTerminal == 0)
                        {
                            if(!_printSpooler)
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

                        foreach (var item in dataTableList)
                        {
                            _osPrinter.AddDataTable(item);
                        }

                        if (dataTableList.Count < 36)
                        {
                            for (int i = dataTableList.Count; i < 36; i++)
                            {
                                _osPrinter.AddDataTable(new DataTable());
                            }

                        }

                        _osPrinter.PrintingVars.AddRange(_printingVars);
                        _osPrinter.PrinterOrder = _printerOrder;

                        _osPrinter.PrintFromFile(Constant.PathDocLayout + report.ToLower().ToLower());

                        if (!_osPrinter.PrintToPrinter)
                        {
                            _printerOrder.ToPrint = true;
                            _printerOrderControl.Update(_printerOrder);
                        }
                        else
                        {
                            _printerOrder.ToPrint = false;
                            _printerOrderControl.Delete(_printerOrder);
                        }

                    break;
            }
        }
        /// <summary>
        /// Builds "Nature: ... series/number", with the middle part depending on the client country
        /// code and, for code 244, on whether electronic invoicing is configured. For example, in
        /// the last branch, Nature "FT", KeyId "A", SerieId 3 and Number 17 give "FT: A 3/17".
        /// </summary>
        public string GetDocumentId(ReceiptHeaderBE currentReceipt, XConfigDocumentsTypesBE currentDocumentType)
        {
            var documentId = string.Empty;
            if (RalnoRa.Utils.SolroMex.ClientCountryCode == 244) {
                if (GlobalVars.IsElectronicInvoiceAOConfigured) {
                    // The electronic-invoice form takes its key from AgtApiHelper using the
                    // invoice type and uses DocumentSeriesId, while the other two forms use
                    // SerieId.
                    documentId = currentDocumentType.Nature + ": " + AgtApiHelper.GetEInvoiceReceiptKeyId(currentDocumentType.InvoiceType) + " " + currentReceipt.DocumentSeriesId.ToString() + "/" +  currentReceipt.Number.ToString();
                } else {
                    // Without electronic invoicing, the invoice type and key id are joined with a
                    // hyphen before the series and number.
                    documentId = currentDocumentType.Nature + ": " + currentDocumentType.InvoiceType + "-" + currentDocumentType.KeyId + " " + currentReceipt.SerieId.ToString() + "/" + currentReceipt.Number.ToString();
                }
            }  else {
                // For other countries, only the document type's key id precedes the series and
                // number.
                documentId = currentDocumentType.Nature + ": " + currentDocumentType.KeyId + " " +  currentReceipt.SerieId.ToString() + "/" +  currentReceipt.Number.ToString();
            }

            return documentId;
        }
   }
}
