/*
 * Prepares and prints a receipt. It sums the payments per payment type into one table and flattens
 * each receipt body line and its tax details into a second table. It then groups every tax detail
 * by tax id into a rounded summary and collects named printer variables from the receipt, document
 * series and customer. Next it picks a printer object by driver name and decides whether to print
 * directly or only store the job. It passes the variables and four tables to a layout file, then
 * updates or deletes the printer order according to that choice.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.PosDevices;
using System.ComponentModel.Composition;
using System.Data;
using RalnoRa.Utils;
using RalnoRa.Business;
using System.Linq;

namespace XRest
{
    public partial class XCPrinter : IDisposable
    {
        /// <summary>
        /// A non-null customer is cast to Account further down, so it must be an Account or the
        /// cast throws InvalidCastException. forcePrintSpoolerTrue overrides the ini setting and
        /// always stores the job instead of printing it directly.
        /// </summary>
        public void PrintFunctionRECEIPT(int terminal, ReceiptHeaderBE currentReceipt,
            List<ReceiptPaymentDetailBE> receiptPaymentDetailList, string report, XConfigDocumentsTypesBE currentDocumentType,
            XConfigDocumentsSeriesBE currentDocumentSeries, Entity customer,bool forcePrintSpoolerTrue = false)
        {

            #region Create printer datatables

            //Create new printer order
            InitializeNewPrinterOrder();

            // Payment summary table with one row per payment type. Currency columns are kept as
            // strings so that a missing currency can be written as an empty string.
            DataTable dtReceiptPayment = new DataTable();
            dtReceiptPayment.Columns.Add(new DataColumn("Id", typeof(int)));
            dtReceiptPayment.Columns.Add(new DataColumn("Description", typeof(string)));
            dtReceiptPayment.Columns.Add(new DataColumn("NetAmount", typeof(decimal)));
            dtReceiptPayment.Columns.Add(new DataColumn("CURRENCYSYMBOL", typeof(string)));
            dtReceiptPayment.Columns.Add(new DataColumn("CURRENCYKEYID", typeof(string)));
            dtReceiptPayment.Columns.Add(new DataColumn("CURRENCYSYMBOLPOSITION", typeof(string)));

            // Groups the payment lines by PaymentTypeId and sums NetAmount per group, with groups
            // in order of first appearance. For example, type 1 lines of 10.00 and 5.50 and one
            // type 2 line of 4.50 give two rows, 15.50 and 4.50.
            foreach (var item in
                from g in (from p in receiptPaymentDetailList group p by p.PaymentTypeId)
                select new { Key = g.Key, Sum = g.Sum(p => p.NetAmount) })
            {
                PaymentTypeBE paymentType = null;
                // A payment type id missing from the global list gives null, and every text column
                // of that row becomes an empty string.
                paymentType = GlobalVars.GlobalListPaymentType.FirstOrDefault(py => py.Id == item.Key);

                DataRow row = dtReceiptPayment.NewRow();
                row["Id"] = item.Key;
                row["Description"] = paymentType != null ? paymentType.Description : "";
                row["NetAmount"] = item.Sum;
                // Each currency column needs both the payment type and its Currency() result to be
                // non-null, otherwise it is an empty string.
                row["CURRENCYSYMBOL"] = paymentType != null && paymentType.Currency() != null ? paymentType.Currency().Symbol : "";
                row["CURRENCYKEYID"] = paymentType != null && paymentType.Currency() != null ? paymentType.Currency().KeyId : "";
                row["CURRENCYSYMBOLPOSITION"] = paymentType != null && paymentType.Currency() != null ? paymentType.Currency().SymbolPosition.ToString() : "";
                dtReceiptPayment.Rows.Add(row);
            }

            // Collects the tax details of every body line for the per-tax summary built after the
            // loop.
            var allTaxes = new List<ReceiptTaxDetailBE>();
            // Tax resume table holding two row shapes. Header rows fill only the document columns,
            // while detail rows also fill the DETAIL columns of one tax line.
            DataTable dtTaxResume = new DataTable();
            dtTaxResume.Columns.Add("FIRSTLINE", typeof(string));
            dtTaxResume.Columns.Add("DOCUMENTTYPEDESCRIPTION", typeof(string));
            dtTaxResume.Columns.Add("SERIEID", typeof(int));
            dtTaxResume.Columns.Add("NUMBER", typeof(int));
            dtTaxResume.Columns.Add("DOCUMENTTYPEID", typeof(int));
            dtTaxResume.Columns.Add("DOCUMENTTYPESHORTDESCRIPTIONHOLDER", typeof(string));
            dtTaxResume.Columns.Add("DUEDATESTRING", typeof(string));
            dtTaxResume.Columns.Add("TOTAL", typeof(decimal));
            dtTaxResume.Columns.Add("DUEVALUE", typeof(decimal));
            dtTaxResume.Columns.Add("TOPAYVALUEHOLDER", typeof(decimal));
            dtTaxResume.Columns.Add("TOTALTAXES", typeof(decimal));
            dtTaxResume.Columns.Add("TOTALINCOME", typeof(decimal));
            dtTaxResume.Columns.Add("NETAMOUNT", typeof(decimal));
            dtTaxResume.Columns.Add("DETAILTAXEXEMPTIONREASON", typeof(string));
            dtTaxResume.Columns.Add("DETAILTAXID", typeof(int));
            dtTaxResume.Columns.Add("DETAILTAXVALUE", typeof(decimal));
            dtTaxResume.Columns.Add("DETAILTOTALTAXES", typeof(decimal));
            dtTaxResume.Columns.Add("DETAILTOTALINCOME", typeof(decimal));
            dtTaxResume.Columns.Add("DETAILNETAMOUNT", typeof(decimal));
            dtTaxResume.Columns.Add("DETAILDUEVALUE", typeof(decimal));
            dtTaxResume.Columns.Add("DETAILTOTAL", typeof(decimal));

            // Each body line first adds a header row with FIRSTLINE "1" and its DETAIL columns
            // left as DBNull. It then adds one row per tax detail with FIRSTLINE "-1" that repeats
            // the header values. A body line with two tax details therefore yields three rows.
            foreach (ReceiptBodyBE rt in currentReceipt.ReceiptBodyList)
            {
                DataRow row = dtTaxResume.NewRow();
                row["FIRSTLINE"] = "1";
                row["DOCUMENTTYPEDESCRIPTION"] = rt.DocumentTypeDescription;
                row["SERIEID"] = rt.SerieId;
                row["NUMBER"] = rt.Number;
                row["DOCUMENTTYPEID"] = rt.DocumentTypeId;
                row["DOCUMENTTYPESHORTDESCRIPTIONHOLDER"] = rt.DocumentTypeShortDescriptionHolder;
                // The due date is stored as a fixed yyyy-MM-dd string rather than a DateTime.
                row["DUEDATESTRING"] =rt.DueDate.ToString("yyyy-MM-dd");
                row["TOTAL"] = rt.Total;
                row["DUEVALUE"] = rt.DueValue;
                row["TOPAYVALUEHOLDER"] = rt.ToPayValueHolder;
                row["TOTALTAXES"] = rt.TotalTaxes;
                row["TOTALINCOME"] = rt.TotalIncome;
                row["NETAMOUNT"] = rt.NetAmount;
                dtTaxResume.Rows.Add(row);

                foreach (ReceiptTaxDetailBE tx in rt.ReceiptTaxDetailList)
                {
                    row = dtTaxResume.NewRow();
                    row["FIRSTLINE"] = "-1";
                    row["DOCUMENTTYPEDESCRIPTION"] = rt.DocumentTypeDescription;
                    row["SERIEID"] = rt.SerieId;
                    row["NUMBER"] = rt.Number;
                    row["DOCUMENTTYPEID"] = rt.DocumentTypeId;
                    row["DOCUMENTTYPESHORTDESCRIPTIONHOLDER"] = rt.DocumentTypeShortDescriptionHolder;
                    row["DUEDATESTRING"] = rt.DueDate.ToString("yyyy-MM-dd");
                    row["TOTAL"] = rt.Total;
                    row["DUEVALUE"] = rt.DueValue;
                    row["TOPAYVALUEHOLDER"] = rt.ToPayValueHolder;
                    row["TOTALTAXES"] = rt.TotalTaxes;
                    row["TOTALINCOME"] = rt.TotalIncome;
                    row["NETAMOUNT"] = rt.NetAmount;
                    // A null or empty exemption reason is printed as ".".
                    row["DETAILTAXEXEMPTIONREASON"] = string.IsNullOrEmpty(tx.TaxExemptionReasonHolder) ? "." : tx.TaxExemptionReasonHolder;
                    row["DETAILTAXID"] = tx.TaxId;
                    row["DETAILTAXVALUE"] = tx.TaxValue;
                    row["DETAILTOTALTAXES"] = tx.TotalTaxes;
                    row["DETAILTOTALINCOME"] = tx.TotalIncome;
                    row["DETAILNETAMOUNT"] = tx.NetAmount;
                    row["DETAILDUEVALUE"] = tx.DueValue;
                    row["DETAILTOTAL"] = tx.Total;
                    dtTaxResume.Rows.Add(row);
                }

                // Only a non-null detail list is added to the summary collection.
                if (rt.ReceiptTaxDetailList != null) allTaxes.AddRange(rt.ReceiptTaxDetailList);
            }

            // Builds one summary entry per TaxId. TaxValue and the exemption reason come from the
            // first detail in the group, since the First predicate matches every member. Each
            // amount is rounded to two decimals, away from zero, before summing. For example, two
            // details of 0.125 give 0.13 + 0.13 = 0.26 rather than a rounded 0.25.
            var taxesList = (from t in allTaxes
                             group t by t.TaxId
                into gr
                             select new ReceiptTaxDetailBE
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

            // Name and value pairs passed to the printer object alongside the tables.
            List<PrinterVars> printerVars = new List<PrinterVars>();
            printerVars.Add(new PrinterVars("DOCUMENTID", GetDocumentId(currentReceipt, currentDocumentType)));
            printerVars.Add(new PrinterVars("ATCUD", currentReceipt.ATCUD));
            // The QR code text is produced by DocumentHeaderBO on the current database connection.
            printerVars.Add(new PrinterVars("QRCODE", new DocumentHeaderBO(_currentDb).QRCode(currentReceipt)));
            printerVars.Add(new PrinterVars("DOCTYPE", currentDocumentType.KeyId));

            // SESSIONDATE is the configured session date and time, while DATAHORA is the receipt's
            // own creation date with no time part.
            printerVars.Add(new PrinterVars("SESSIONDATE", Function.GetSessionDateTime(GlobalVars.GlobalXConfigBE).ToString("yyyy-MM-dd HH:mm")));
            printerVars.Add(new PrinterVars("DATAHORA", currentReceipt.CreationDate.ToString("yyyy-MM-dd")));
            printerVars.Add(new PrinterVars("DOCUMENTNUMBER", currentReceipt.Number.ToString()));
            printerVars.Add(new PrinterVars("SERIE", currentReceipt.SerieId.ToString()));
            printerVars.Add(new PrinterVars("DOCUMENTTYPEID", currentReceipt.DocumentTypeId.ToString()));
            // N2 formatting uses the current culture, so the decimal and group separators follow
            // the machine settings.
            printerVars.Add(new PrinterVars("TOTAL", currentReceipt.Total.ToString("N2")));
            printerVars.Add(new PrinterVars("CREATIONUSERID", currentReceipt.CreationUserId.ToString()));
            printerVars.Add(new PrinterVars("ENTITYKEYID", currentReceipt.EntityKeyId.ToString()));
            // Null entity text fields are sent as empty strings. RECEIPTOBS below is passed
            // through unchanged and may be null.
            printerVars.Add(new PrinterVars("ENTITYDESCRIPTION", currentReceipt.EntityDescription == null ? "" : currentReceipt.EntityDescription.ToString()));
            printerVars.Add(new PrinterVars("ENTITYADDRESS", currentReceipt.EntityAddress == null ? "" : currentReceipt.EntityAddress.ToString()));
            printerVars.Add(new PrinterVars("ENTITYPOSTALCODE", currentReceipt.EntityPostalCode == null ? "" : currentReceipt.EntityPostalCode.ToString()));
            printerVars.Add(new PrinterVars("ENTITYCITY", currentReceipt.EntityCity == null ? "" : currentReceipt.EntityCity.ToString()));
            printerVars.Add(new PrinterVars("ENTITYSTATE", currentReceipt.EntityState == null ? "" : currentReceipt.EntityState.ToString()));
            printerVars.Add(new PrinterVars("ENTITYVAT", currentReceipt.EntityVat == null ? "" : currentReceipt.EntityVat.ToString()));
            printerVars.Add(new PrinterVars("RECEIPTOBS", currentReceipt.Obs));
            printerVars.Add(new PrinterVars("DISCOUNTVALUE", currentReceipt.DiscountValue.ToString("N2")));
            printerVars.Add(new PrinterVars("CURRENCYID", currentReceipt.CurrencyId.ToString()));

            // The cash regime text is printed only when CashRegime equals 1, otherwise an empty
            // string is used.
            printerVars.Add(new PrinterVars("CASHREGIME", currentDocumentSeries.CashRegime == 1 ? "IVA - regime de caixa" : ""));
            // When the original currency symbol is "€", the currency key id is printed in its
            // place. Any other symbol is printed as it is.
            printerVars.Add(new PrinterVars("CURRENCYSYMBOL", currentReceipt.OriginalCurrencySymbol  == "€" ? currentReceipt.OriginalCurrencyKeyId : currentReceipt.OriginalCurrencySymbol));
            printerVars.Add(new PrinterVars("CURRENCYKEYID", currentReceipt.OriginalCurrencyKeyId));
            // OriginalCurrency is dereferenced directly, so the receipt must carry it.
            printerVars.Add(new PrinterVars("CURRENCYSYMBOLPOSITION", currentReceipt.OriginalCurrency.SymbolPosition.ToString()));

            // RAL gets the series value only when the protection check passes, otherwise it is
            // sent empty.
            if (FunctionValidation.ValidateFunctionActiveProtection())
            {
                printerVars.Add(new PrinterVars("RAL", currentDocumentSeries.Ral));
            }
            else
            {
                printerVars.Add(new PrinterVars("RAL", string.Empty));
            }

            // Without a customer, none of the ENTITYPHONE to ENTITYOBS variables are added at all.
            if (customer != null)
            {
                printerVars.Add(new PrinterVars("ENTITYPHONE1", customer.Phone1));
                printerVars.Add(new PrinterVars("ENTITYPHONE2", customer.Phone2));
                printerVars.Add(new PrinterVars("ENTITYMOBILEPHONE1", customer.MobilePhone1));
                printerVars.Add(new PrinterVars("ENTITYMOBILEPHONE2", customer.MobilePhone2));
                printerVars.Add(new PrinterVars("ENTITYFAX1", customer.Fax1));
                printerVars.Add(new PrinterVars("ENTITYFAX2", customer.Fax2));
                printerVars.Add(new PrinterVars("ENTITYEMAIL1", customer.Email1));
                printerVars.Add(new PrinterVars("ENTITYEMAIL2", customer.Email2));
                printerVars.Add(new PrinterVars("ENTITYLATITUDE", customer.Latitude));
                printerVars.Add(new PrinterVars("ENTITYLONGITUDE", customer.Longitude));
                printerVars.Add(new PrinterVars("ENTITYCONTACTNAME", customer.ContactName));
                printerVars.Add(new PrinterVars("ENTITYCONTACTPHONE", customer.ContactPhone));
                var acc = (Account)customer;
                printerVars.Add(new PrinterVars("ENTITYCONTACTEMAIL", acc.ContactEmail));
                // The balance uses the "0.00" custom format, which is always two decimals and has
                // no group separator.
                printerVars.Add(new PrinterVars("ENTITYBALANCE", acc.Balance.ToString("0.00")));
                printerVars.Add(new PrinterVars("ENTITYOBS", customer.Obs));
            }

            // The ini spooler setting is the default. The forcePrintSpoolerTrue parameter can only
            // switch spooling on, never off.
            bool printoSpooler = IniFile.PrintSpooler;
            if (forcePrintSpoolerTrue)
                printoSpooler = true;

            #endregion

            // The driver name is trimmed and upper-cased before matching. EPSONTM and ESCPOS share
            // one branch, ZEBRATLP has its own, and any other name goes to _osPrinter. All three
            // branches follow the same steps.
            switch (_printerDriver.Trim().ToUpper())
            {
                #region Epson

                case "EPSONTM":
                case "ESCPOS":
                    {
                        // Prints directly only when this terminal owns the printer (or the printer
                        // terminal is 0) and spooling is off; every other case stores the job. For
                        // example, with terminal 3 and printer terminal 5 the job is stored
                        // whatever the spooler setting is.
                        if (IniFile.Terminal == _printerTerminal || _printerTerminal == 0)
                        {
                            if (!printoSpooler)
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

                        // Variables and tables are added to the printer object's existing
                        // collections. The tables go in the same order in every branch: body
                        // lines, payments, tax resume, then tax summary.
                        _dcEpsonTm.PrintingVars.AddRange(printerVars);
                        _dcEpsonTm.AddDataTable(currentReceipt.ReceiptBodyList.ToDataTable<ReceiptBodyBE>());
                        _dcEpsonTm.AddDataTable(dtReceiptPayment);
                        _dcEpsonTm.AddDataTable(dtTaxResume);
                        _dcEpsonTm.AddDataTable(taxesList.ToDataTable<ReceiptTaxDetailBE>());
                        _dcEpsonTm.PrinterOrder = _printerOrder;
                        // The layout path is the document layout folder plus the lower-cased
                        // report name.
                        _dcEpsonTm.PrintFromFile(Constant.PathDocLayout + report.ToLower().ToLower());
                        //Save printing order
                        if (!_dcEpsonTm.PrintToPrinter)
                        {
                            // A stored job keeps its printer order, flagged ToPrint and saved. A
                            // job printed directly has its order deleted.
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

                #endregion Epson

                #region Zebra

                // Zebra printers follow the same routing, data and order-saving steps as the Epson
                // branch, using _dcZebraTlp.
                case "ZEBRATLP":
                    {
                        // Direct printing again needs the terminal to own the printer (or printer
                        // terminal 0) and spooling to be off.
                        if (IniFile.Terminal == _printerTerminal || _printerTerminal == 0)
                        {
                            if (!printoSpooler)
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

                        _dcZebraTlp.PrintingVars.AddRange(printerVars);
                        _dcZebraTlp.AddDataTable(currentReceipt.ReceiptBodyList.ToDataTable<ReceiptBodyBE>());
                        _dcZebraTlp.AddDataTable(dtReceiptPayment);
                        _dcZebraTlp.AddDataTable(dtTaxResume);
                        _dcZebraTlp.AddDataTable(taxesList.ToDataTable<ReceiptTaxDetailBE>());
                        _dcZebraTlp.PrinterOrder = _printerOrder;
                        // The layout file is resolved exactly as in the Epson branch.
                        _dcZebraTlp.PrintFromFile(Constant.PathDocLayout + report.ToLower().ToLower());

                        //Save printing order
                        if (!_dcZebraTlp.PrintToPrinter)
                        {
                            // A stored job keeps its order with ToPrint set, while a directly
                            // printed job deletes it.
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

                #endregion Zebra

                #region Others

                // Every unrecognised driver name prints through _osPrinter with the same routing
                // and data.
                default:
                    {
                        if (IniFile.Terminal == _printerTerminal || _printerTerminal == 0)
                        {
                            if (!printoSpooler)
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
                        // Same four tables in the same order, so one layout file can serve any of
                        // the three printer objects.
                        _osPrinter.PrintingVars.AddRange(printerVars);
                        _osPrinter.AddDataTable(currentReceipt.ReceiptBodyList.ToDataTable<ReceiptBodyBE>());
                        _osPrinter.AddDataTable(dtReceiptPayment);
                        _osPrinter.AddDataTable(dtTaxResume);
                        _osPrinter.AddDataTable(taxesList.ToDataTable<ReceiptTaxDetailBE>());
                        _osPrinter.PrinterOrder = _printerOrder;
                        _osPrinter.PrintFromFile(Constant.PathDocLayout + report.ToLower().ToLower());

                        //Save printing order
                        if (!_osPrinter.PrintToPrinter)
                        {
                            // As in the other branches, ToPrint and Update apply only to stored
                            // jobs, and the order is deleted after direct printing.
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
                    #endregion
            }
        }
    }
}
