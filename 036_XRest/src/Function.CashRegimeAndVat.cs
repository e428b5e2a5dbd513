/*
 * Static helpers for the point-of-sale layer. They read shared global state (GlobalVars,
 * SolroMex.ClientCountryCode) and the current database, and most of them hold no state of their
 * own. They answer configuration questions: whether a terminal is a tablet, the manual link for
 * the client country, licence date, printer driver and copy labels. They also fill translation
 * tokens in print lines and apply the cash VAT regime rules to series and receipts. Tax-number
 * customer lookup is passed to whichever IUseCustomerFromVatFunction CustomerVatFunction.Current
 * picks, and that choice depends on CustomerVatFunction.Imports having been assigned.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using Excel;
using System.Drawing;
using System.Drawing.Drawing2D;
using CSScriptLibrary;
using MonoReports;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.GC.Reports;
using RalnoRa.License;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;


namespace XRest
{
    public static partial class Function
    {
        /// <summary>
        /// A terminal counts as a tablet only when tablet mode is on and its number appears in the
        /// comma-separated TabletTerminals list.
        /// </summary>
        public static bool IsTablet(PizzaConfigBE pizzaConfigBE, int terminal)
        {
            if (!pizzaConfigBE.IsTablet)
            {
                return false;
            }

            if (string.IsNullOrEmpty(pizzaConfigBE.TabletTerminals))
            {
                return false;
            }
            else
            {
                // Entries are compared exactly as split, with no trimming, so "3,7" matches
                // terminal 7, while in "3, 7" the entry " 7" never matches.
                if (pizzaConfigBE.TabletTerminals.Split(',').Contains(terminal.ToString()))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Maps the client country code to a manual link; codes with no case give an empty string.
        /// </summary>
        public static string GetUserManual()
        {
			var resultado = string.Empty;

            switch (SolroMex.ClientCountryCode)
            {
                case 351:
                    resultado = "http://www.manuals-pt.example/demostrativos/manuais";
                    break;
				case 55:
					resultado = "http://www.manuals-br.example/demostrativos/manuais";
					break;
				case 34:
					resultado = "http://www.manuals-es.example/demostraciones";
					break;
				case 258:
					resultado = "http://www.manuals-pt.example/demostrativos/manuais";
					break;
                case 44:
                    resultado = "http://www.manuals.example/";
                    break;
                case 244:
                    resultado = "http://www.manuals-pt.example/demostrativos/manuais";
                    break;
                case 39:
                    resultado = "http://www.manuals.example/";
                    break;
            }
            return resultado;
        }

        /// <summary>
        /// Compares only the date parts, so a protection date equal to today still validates and
        /// only a past date fails.
        /// </summary>
        public static bool ValidateLicenceDatePT()
        {
            if (SolroMex.XDActiveProtectionDate.Date < DateTime.Now.Date)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Offers to switch the active employee to the current customer's default salesman when
        /// that salesman exists and is not already active.
        /// </summary>
        public static void VerifyDefaultCustomerSalesMan(Gtk.Window parent)
        {
            if(GlobalVars.GlobalCustomer.SalesMan > 0 && GlobalVars.GlobalListEmployee != null)
            {
                // SingleOrDefault throws if two employees share the same Id, so the list is
                // expected to hold unique ids.
                var salesMan = GlobalVars.GlobalListEmployee.SingleOrDefault(t => t.Id == GlobalVars.GlobalCustomer.SalesMan);
                if(salesMan != null)
                {
                    if(salesMan.Id != GlobalVars.GlobalEmployeeNumber)
                    {
                        // Nothing changes unless the user answers Yes.
                        if(MessageDG.ShowQuestionYesNo(parent, "", Language.Translate(14081)) == MessageDG.MessageResponse.Yes)
                        {
                            // A salesman with a password must log in through the login window,
                            // which receives the salesman id; without a password the switch
                            // happens directly.
                            if(!string.IsNullOrEmpty(salesMan.Password))
                            {
                                new UserLoginWT(ItemsSelectionWT.GetInstance().mainWindow,
                                                ItemsSelectionWT.GetInstance().mainWindow, salesMan.Id);
                            }
                            else
                            {
                                // The global employee number and the main window display are both
                                // updated so they stay in step.
                                GlobalVars.GlobalEmployeeNumber = GlobalVars.GlobalCustomer.SalesMan;
                                ItemsSelectionWT.GetInstance().mainWindow.SetEmployeeNumber(GlobalVars.GlobalCustomer.SalesMan, false);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Replaces [$TRANSLATE:id,ALIGNMENT,SIZE] and [$TRANSLATE:id] tokens in a print line with
        /// translated text, aligned tokens first.
        /// </summary>
        public static string TranslateDOK(string _lineToTranlate)
        {
            // [$TRANSLATE:###,ALIGNMENT,FIELDSIZE]
            const string patternAlignment = @"\[\$(TRANSLATE|translate):(?<translationId>\d+),(?<alignment>LEFT|RIGHT|MIDDLE),(?<padding>\d+)]";

            // [$TRANSLATE:###],
            const string patternNoAlignment = @"\[\$(TRANSLATE|translate):(?<translationId>\d+)]";
            // Matches are found in the line as it was before this loop, but each replacement uses
            // string.Replace, so every identical token in the line is replaced on its first match.
            Regex rAlignment = new Regex(patternAlignment, RegexOptions.IgnoreCase);

            Match m = rAlignment.Match(_lineToTranlate);
            while (m.Success)
            {
                string alignment = m.Groups["alignment"].Value;
                int padding;
                // A TryParse failure leaves the value 0; the regex admits only digits here, so
                // this happens only on numbers too big for int.
                int.TryParse(m.Groups["padding"].Value, out padding);
                
                int translationId;
                int.TryParse(m.Groups["translationId"].Value, out translationId);

                string translation = Language.Translate(translationId);
                // Text longer than the field is cut to the field size, so every aligned
                // replacement is exactly SIZE characters long.
                if (translation.Length > padding)
                {
                    translation = translation.Substring(0, padding);
                }

                switch (alignment)
                {
                    case "LEFT":
                        _lineToTranlate = _lineToTranlate.Replace(m.Value, translation.PadRight(padding));
                        break;
                    case "RIGHT":
                        _lineToTranlate = _lineToTranlate.Replace(m.Value, translation.PadLeft(padding));
                        break;
                    case "MIDDLE":
                        // Centres by left-padding to half of text plus field: "Total" (5) in a
                        // field of 10 gives left = 7, "  Total", then right = 7 + 3 = 10, "  Total
                        // ".
                        int left = (translation.Length + padding)/2;
                        translation = translation.PadLeft(left);
                        
                        int right = translation.Length + (padding - left);
                        translation = translation.PadRight(right);

                        _lineToTranlate = _lineToTranlate.Replace(m.Value, translation);
                        break;
                }
                
                // go to next match
                m = m.NextMatch();
            }

            // The plain pattern runs on the already-updated line, so only tokens the aligned pass
            // left in place are still there to match.
            Regex rNoAlignment = new Regex(patternNoAlignment, RegexOptions.IgnoreCase);

            m = rNoAlignment.Match(_lineToTranlate);
            while (m.Success)
            {
                int translationId;
                int.TryParse(m.Groups["translationId"].Value, out translationId);
                // The plain form inserts the full translation with no truncation or padding.
                _lineToTranlate = _lineToTranlate.Replace(m.Value, Language.Translate(translationId));

                // go to next match
                m = m.NextMatch();
            }
            return _lineToTranlate;
        }

		/// <summary>
		/// Takes the driver of the first FCONTA printer only; with no printers it returns an empty
		/// string.
		/// </summary>
		public static string GetPrinterDriver()
		{
			var printerDriver = "";

            if(GlobalVars.GlobalListPrintersFCONTA != null && GlobalVars.GlobalListPrintersFCONTA.Count > 0)
            {
                printerDriver = GlobalVars.GlobalListPrintersFCONTA[0].PrinterDriver;
            }

			return printerDriver;
		}

        /// <summary>
        /// Builds the copy label printed on documents from the copy being printed and the
        /// configured number of copies.
        /// </summary>
        public static string GetPrinterCopyDescription(int configuredNumberOfCopies, int currentCopyNumber)
        {
            // For any client country code other than 351, the copy numbers are ignored and only
            // the electronic invoice approval text is returned.
            if (SolroMex.ClientCountryCode != 351)
            {
                return ElectronicInvoiceApprovalAO();
            }

            if (currentCopyNumber <= 0)
            {
                // Negative or zero copy count (should not happen, but sanity check)
                return "";
            }
            else if (currentCopyNumber == 1)
            {
                // First print, Original copy is always the 1st print, even if copy count is not 1
                return "Original";
            }
            else if (currentCopyNumber == 2 && currentCopyNumber <= configuredNumberOfCopies)
            {
                // Copies 2 to 4 get their own names only while within the configured count.
                return "Duplicado";
            }
            else if (currentCopyNumber == 3 && currentCopyNumber <= configuredNumberOfCopies)
            {
                return "Triplicado";
            }
            else if (currentCopyNumber == 4 && currentCopyNumber <= configuredNumberOfCopies)
            {
                return "Quadriplicado";
            }
            else if (currentCopyNumber > 4 && currentCopyNumber <= configuredNumberOfCopies)
            {
                // Fifth and later copies within the count are numbered, e.g. copy 6 of 8 gives
                // "Cópia N.6"; a copy beyond the count, such as copy 3 of 2, falls through to
                // "Segunda Via".
                return "Cópia N." + currentCopyNumber;
            }

            // catch all if current copy number > configured copy count and > 1
            return "Segunda Via";
        }

        private static string ElectronicInvoiceApprovalAO()
        {
            // The approval warning is printed only when electronic invoicing is configured and the
            // settings do not point at the base URL.
            if (GlobalVars.IsElectronicInvoiceAOConfigured && !GlobalVars.GlobalAGTSettings.IsBaseUrl)
            {
                return "HOMOLOGAÇÃO (Documento sem validade fiscal)";
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns false when the series already has documents in any of the three header tables,
        /// and true otherwise.
        /// </summary>
        public static bool ValidateCashRegime(int serieId)
        {
            try
            {
                if (SolroMex.ClientCountryCode == 351)
                {
                    // The three counts are added up, so a single document in any one table is
                    // enough to make the total positive.
                    string sql = @"SELECT sum( counter ) AS Counter
                                      FROM ( 
                                        SELECT count( id ) AS counter
                                          FROM documentsheaders
                                         WHERE 
                                               Serieid = <<SERIEID>>
                                        UNION ALL
                                        SELECT count( id ) AS counter
                                          FROM docheadersmanual
                                         WHERE                                             
                                               Serieid = <<SERIEID>>
                                        UNION ALL
                                        SELECT count( id ) AS counter
                                          FROM documentsheaderssub
                                         WHERE                                             
                                               Serieid = <<SERIEID>> 
                                    ) 
                                    AS lastView;
                                    ";
                    sql = sql.Replace("<<SERIEID>>", serieId.ToString());

                    DataRow dwSQLTerminal = Db.CurrentDatabase.GetDataRow(sql);

                    // A null total or a value that does not parse falls through to the final true.
                    if (!dwSQLTerminal.IsNull("Counter"))
                    {
                        int counter = 0;

                        if (int.TryParse(dwSQLTerminal["Counter"].ToString(), out counter))
                        {
                            if (counter > 0)
                            {
                                return false;
                            }
                            else
                            {
                                return true;
                            }
                        }
                    }
                }

                // Client country codes other than 351 are not checked at all.
                return true;
            }
            catch (Exception ex)
            {
                // A database failure is logged and treated as valid, so the caller is never
                // blocked by an exception here.
                Log.Write(ex);
                return true;
            }
        }

        /// <summary>
        /// Verifies that the selected filter serie is congruent with the documents being payed
        /// </summary>
        public static bool VerifyReceiptCashRegime(XConfigDocumentsTypesBE currentDocumentType,
                    XConfigDocumentsSeriesBE currentDocumentSerie, List<ReceiptBodyBE> receiptBodysList, Entity customer)
        {
            // Only client country code 351 is checked. The rules run in order and the first one
            // that applies decides the result; an exception is logged and returns true.
            try
            {
                if (SolroMex.ClientCountryCode == 351)
                {
                    // These two loops run only with cash VAT regime enabled. Each returns false at
                    // the first paid document whose series does not match the receipt series;
                    // documents whose series is not found in the list are skipped.
                    if (GlobalVars.GlobalXConfigBE.CashVatRegime)
                    {
                        // Se pagar facturas normais de um cliente normal vai emitir 
                        // o recibo em regime de TESOURARIA
                        if (currentDocumentSerie.CashRegime == 1)
                        {
                            if (GlobalVars.GlobalListXConfigDocumentsSeries != null)
                            {
                                foreach (var item in receiptBodysList)
                                {
                                    XConfigDocumentsSeriesBE itemSerie = GlobalVars.GlobalListXConfigDocumentsSeries.FirstOrDefault(x => x.Id == item.SerieId);
                                    if (itemSerie != null)
                                    {
                                        // A cash-regime receipt may not pay a normal-series
                                        // document for a normal-regime customer.
                                        if (itemSerie.CashRegime == 0 && customer.CashRegime == 0)
                                        {
                                            return false;
                                        }
                                    }
                                }
                            }
                        }
                        else if (currentDocumentSerie.CashRegime == 0)
                        {
                            if (GlobalVars.GlobalListXConfigDocumentsSeries != null)
                            {
                                foreach (var item in receiptBodysList)
                                {
                                    XConfigDocumentsSeriesBE itemSerie = GlobalVars.GlobalListXConfigDocumentsSeries.FirstOrDefault(x => x.Id == item.SerieId);
                                    if (itemSerie != null)
                                    {
                                        // A normal receipt may not pay any document from a
                                        // cash-regime series.
                                        if (itemSerie.CashRegime == 1)
                                        {
                                            return false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    
                    // Cria a string com todos as series dos recibos a emitir
                    string arraySeries = string.Empty;
                    // Produces the series ids joined by commas, e.g. ids 4, 4 and 9 give "4,4,9".
                    for (int i = 0; i < receiptBodysList.Count; i++)
                    {
                        arraySeries += receiptBodysList.Count == 1
                                            ? receiptBodysList[i].SerieId.ToString()
                                            : i + 1 != receiptBodysList.Count
                                                ? receiptBodysList[i].SerieId.ToString() + ","
                                                : receiptBodysList[i].SerieId.ToString();
                    }

                    // Procura se as series dos recibos sao TESOURARIA
                    string sql = @"select   
                                      ifnull(CashRegime,0) as CashRegime
                                from
                                    xconfigdocumentsseries
                                where
                                    id in (<<SERIES>>) and CashRegime = 1
                                group by CashRegime";

                    // The query returns a row only when at least one of the listed series has
                    // CashRegime = 1, so a null row means none of them does.
                    sql = sql.Replace("<<SERIES>>", arraySeries);

                    var dataCheckSeries = Db.CurrentDatabase.GetDataRow(sql);

                    // Se pagar em TESOURARIA e filtro for NORMAL => SAI
                    if (dataCheckSeries != null && DbUtil.GetBoolean(dataCheckSeries["CashRegime"]) && currentDocumentSerie.CashRegime == 0)
                    {
                        // Cash-regime documents cannot be settled through a normal-series receipt.
                        return false;
                    }

                    /// Caso tenha selecionado TESOURARIA e o cliente seja de REGIME DE CAIXA
                    /// recibo em regime TESOURARIA => SAI
                    if (currentDocumentSerie.CashRegime == 1 && customer.CashRegime == 1 && customer.HoldingTaxType == 2)
                    {
                       // A cash-regime receipt for a cash-regime customer with HoldingTaxType 2 is
                       // accepted before the later rules are reached.
                       return true;
                    }

                    /// Caso tenha selecionado NORMAL e o cliente seja de REGIME DE IVA NORMAL
                    /// recibo em regime NORMAL => SAI
                    if (currentDocumentSerie.CashRegime == 0 && customer.CashRegime == 0)
                    {
                        return true;
                    }

                    /// Caso tenha selecionado NORMAL e o cliente seja de REGIME DE CAIXA
                    /// recibo em regime NORMAL => SAI
                    if (currentDocumentSerie.CashRegime == 0 && customer.CashRegime == 1)
                    {
                        return false;
                    }

                    // With cash VAT regime disabled, a cash-regime series cannot be used for a
                    // normal customer; any combination not covered above is accepted.
                    if(!GlobalVars.GlobalXConfigBE.CashVatRegime && currentDocumentSerie.CashRegime == 1 && customer.CashRegime == 0)
                    {
                        return false;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                // As in ValidateCashRegime, errors are logged and do not block the receipt.
                Log.Write(ex);
                return true;
            }
        }


        /// <summary>
        /// Delegates to whatever implementation CustomerVatFunction.Current selects when this call
        /// is made.
        /// </summary>
        public static bool UseCustomerFromVat(string customerVat)
        {
            return CustomerVatFunction.Current.UseCustomerFromVat(customerVat);
        }

        /// <summary>
        /// Trims the VAT number and drops a leading one- or two-letter prefix, e.g. " AB123 "
        /// becomes "123" and "A123" becomes "123".
        /// </summary>
        public static string GetCleanVAT(string vat)
        {
            // Input that is empty after trimming is returned unchanged, surrounding whitespace
            // included.
            if(!string.IsNullOrEmpty(vat.Trim()))
            {
                vat = vat.Trim();
                if (vat.Length >= 2)
                {
                    // Only the first two characters are examined, so "AB1C2" loses just "AB", and
                    // a one-character value such as "A" is kept as it is.
                    if(char.IsLetter(vat[0]) && char.IsLetter(vat[1]))
                    {
                        vat = vat.Remove(0, 2);
                    }
                    else if(char.IsLetter(vat[0]))
                    {
                        vat = vat.Remove(0, 1);
                    }
                }
            }

            return vat;
        }
    }

    /// <summary>
    /// The function that takes a customer by tax number for the sale: a plug-in's (MEF, imported
    /// by MainWindow) before the program's own UseCustomerFromVatFunction.
    /// </summary>
    public static class CustomerVatFunction
    {
        /// <summary>The imported functions, as MainWindow holds them after each composition.</summary>
        public static Func<IEnumerable<Lazy<InjectedFunctions.IUseCustomerFromVatFunction>>> Imports;

        /// <summary>
        /// Evaluated on each access, so calling Imports and creating the lazy values happens every
        /// time this property is read.
        /// </summary>
        public static InjectedFunctions.IUseCustomerFromVatFunction Current
        {
            get
            {
                // When Imports is unassigned or returns null, the list is treated as empty.
                var imported = (Imports == null ? null : Imports()) ?? Enumerable.Empty<Lazy<InjectedFunctions.IUseCustomerFromVatFunction>>();
                // Ordering by a bool key puts false first, so any import that is not the built-in
                // UseCustomerFromVatFunction type wins. The built-in type is used only when
                // nothing else is imported, and a new one is created when the list is empty.
                return imported.Select(x => x.Value).OrderBy(x => x is InjectedFunctions.UseCustomerFromVatFunction).FirstOrDefault()
                    ?? new InjectedFunctions.UseCustomerFromVatFunction();
            }
        }
    }
}
