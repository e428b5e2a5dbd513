/*
 * Builds and sends the closing summary for a day or shift close. Send first checks the globally
 * configured script path; if that file exists, SendEmailByScript passes each table and total of
 * the ResumeEmailData to a ScriptHost under fixed variable names and runs it, and nothing else
 * happens. Otherwise Send picks a mailing engine by close type, has GeneratePDFFile write every
 * table into a PDF, then decorates the configured message, attaches that PDF and sends it.
 * GeneratePDFFile replaces the two PLU tables on the data object with sorted copies. Send catches
 * any exception from these steps, logs it, and returns false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using XRest;

namespace XRest
{
    /// <summary>
    /// Generates and sends the closing resume email.
    /// </summary>
    public class ResumeEmailGenerator
    {
        /// <summary>
        /// Sends the email by script.
        /// </summary>
        /// <returns><c>true</c>, if email by script was sent, <c>false</c> otherwise.</returns>
        /// <param name="resumeEmailData">Resume email data.</param>
        /// <param name="scriptFilePath">Script file path.</param>
        static bool SendEmailByScript(XRest.Util.ResumeEmailData resumeEmailData, string scriptFilePath, XConfigBE xconf)
        {
            // A fresh host is built for each call. Each value is added under the name the script
            // reads, so renaming a key breaks any existing script that uses it. Tables are passed
            // as they come from the data object; unlike the PDF path, the PLU tables are not
            // sorted first.
            ScriptHost scriptHost = new ScriptHost();
            // The whole configuration object is exposed, so the script can read any setting it
            // needs beyond the listed values.
            scriptHost.ScriptVars.Add("xconf", xconf);
            scriptHost.ScriptVars.Add("dtTerminal", resumeEmailData.TerminalData);
            scriptHost.ScriptVars.Add("dtTotalTerminal", resumeEmailData.TotalTerminalData);
            scriptHost.ScriptVars.Add("dtEmployee", resumeEmailData.EmployeeData);
            scriptHost.ScriptVars.Add("dtFamilias", resumeEmailData.FamiliasData);
            scriptHost.ScriptVars.Add("dtTaxasIva", resumeEmailData.TaxasIvaData);
            scriptHost.ScriptVars.Add("totalSales", resumeEmailData.TotalSales);
            scriptHost.ScriptVars.Add("totalSalesWithoutServiceTaxes", resumeEmailData.TotalWithoutServices);
            scriptHost.ScriptVars.Add("totalServiceTaxes", resumeEmailData.TotalServices);
            scriptHost.ScriptVars.Add("dtCanceledDocuments", resumeEmailData.CanceledDocsData);
            scriptHost.ScriptVars.Add("dtCanceledProducts", resumeEmailData.CanceledProductsData);
            scriptHost.ScriptVars.Add("dtAveragePeople", resumeEmailData.AveragePeopleData);
            scriptHost.ScriptVars.Add("dtMoneyMovements", resumeEmailData.MoneyMovementsData);
            scriptHost.ScriptVars.Add("dtMovements", resumeEmailData.MovementsData);
            scriptHost.ScriptVars.Add("dtMovementsDiferences", resumeEmailData.MovementsDiferencesData);
            scriptHost.ScriptVars.Add("dtPLU", resumeEmailData.PLUData);
            scriptHost.ScriptVars.Add("dtPLUMenu", resumeEmailData.PLUMenuData);
            scriptHost.ScriptVars.Add("dtCheckingAccountDebit", resumeEmailData.CheckingAccountDebitData);
            scriptHost.ScriptVars.Add("dtCheckingAccountCredit", resumeEmailData.CheckingAccountCreditData);
            // The script's date comes from the configuration's SessionDate, while the PDF title
            // uses resumeEmailData.Date; the two can differ.
            scriptHost.ScriptVars.Add("date", xconf.SessionDate);
            scriptHost.ScriptVars.Add("totalCashierDocuments", resumeEmailData.TotalCashierDocuments);
            // The result is true as soon as Start returns; the script's own outcome is not
            // checked. An exception from Start propagates to the catch in Send, which turns it
            // into false.
            scriptHost.Start(scriptFilePath);
            return true;
        }

        /// <summary>
        /// Generates the PDF file.
        /// </summary>
        /// <returns>The PDF file.</returns>
        /// <param name="resumeEmailData">Resume email data.</param>
        private static string GeneratePDFFile(XRest.Util.ResumeEmailData resumeEmailData, XConfigBE xconf)
        {
            // Setting the view's Sort requires an ItemKeyIdSort column in the table, and a
            // DataView throws if that column is missing. Send's catch turns that into a false
            // result with a log entry.
            resumeEmailData.PLUData.DefaultView.Sort = "ItemKeyIdSort";
            // ToTable copies the rows in view order into a new table, and that new table replaces
            // the property on the caller's object. Code that reads PLUData after this call sees
            // the sorted copy, not the original table.
            resumeEmailData.PLUData = resumeEmailData.PLUData.DefaultView.ToTable();
            resumeEmailData.PLUMenuData.DefaultView.Sort = "ItemKeyIdSort";
            resumeEmailData.PLUMenuData = resumeEmailData.PLUMenuData.DefaultView.ToTable();

            // Each FieldName must match a column name in the matching DataTable. Captions are a
            // mix of fixed text and Language.Translate lookups, and Format holds a display mask
            // for numeric or date columns.
            List<BasicColumn> BasicColumnTerminal = new List<BasicColumn>()
            {
                new BasicColumn() { FieldName = "Terminal", FieldCaption = "Terminal", Width = 40, HorizontalAlignment = ColumnHorizontalContentAlignment.Center },
                new BasicColumn() { FieldName = "TDescription", FieldCaption = Language.Translate(70), Width = 130, HorizontalAlignment = ColumnHorizontalContentAlignment.Left },
                new BasicColumn() { FieldName = "PaymentTypeId", FieldCaption = "Id Pagamento", Width = 50, HorizontalAlignment = ColumnHorizontalContentAlignment.Center },
                new BasicColumn() { FieldName = "Pagamento", FieldCaption = Language.Translate(70), Width = 140, HorizontalAlignment = ColumnHorizontalContentAlignment.Left },
                new BasicColumn() { FieldName = "Total", FieldCaption = "Total Vendas", Width = 70, HorizontalAlignment = ColumnHorizontalContentAlignment.Center, Format = "# ##0.00" },
                new BasicColumn() { FieldName = "ReceiptTotal", FieldCaption = "Total Recibos", Width = 70, HorizontalAlignment = ColumnHorizontalContentAlignment.Center, Format = "# ##0.00" }
            };

            // Same first columns as the per-terminal layout, but the description is widened to 390
            // because the payment columns are dropped.
            List<BasicColumn> BasicColumTotalTerminal = new List<BasicColumn>()
            {
                new BasicColumn() { FieldName = "Terminal", FieldCaption = "Terminal", Width = 40, HorizontalAlignment = ColumnHorizontalContentAlignment.Center },
                new BasicColumn() { FieldName = "TDescription", FieldCaption = Language.Translate(70), Width = 390, HorizontalAlignment = ColumnHorizontalContentAlignment.Left },
                new BasicColumn() { FieldName = "Total", FieldCaption = "Total Vendas", Width = 70, HorizontalAlignment = ColumnHorizontalContentAlignment.Center, Format = "# ##0.00" }
            };

            // Five columns are declared here, but the two service-tax columns at indexes 2 and 3
            // are kept only when the country code is 55.
            List<BasicColumn> BasicColumTotalEmployee = new List<BasicColumn>()
            {
                new BasicColumn() { FieldName = "Numero", FieldCaption = "Id", Width = 40, HorizontalAlignment = ColumnHorizontalContentAlignment.Center },
                new BasicColumn() { FieldName = "Nome", FieldCaption = "Nome", Width = 250, HorizontalAlignment = ColumnHorizontalContentAlignment.Left },
                new BasicColumn() { FieldName = "Total", FieldCaption = "Total + Taxa Serviço", Width = 70, HorizontalAlignment = ColumnHorizontalContentAlignment.Center, Format = "# ##0.00" },
                new BasicColumn() { FieldName = "TotalServiceTax", FieldCaption = "Taxa Serviço", Width = 70, HorizontalAlignment = ColumnHorizontalContentAlignment.Center, Format = "# ##0.00" },
                new BasicColumn() { FieldName = "TotalSales", FieldCaption = "Total", Width = 70, HorizontalAlignment = ColumnHorizontalContentAlignment.Center, Format = "# ##0.00" }
            };
            // The same country check decides, near the end of the PDF, whether the two service
            // totals are printed.
            if (SolroMex.ClientCountryCode != 55)
            {
                // Both calls use index 2 because the list shifts after the first removal. The
                // start list is Numero, Nome, Total, TotalServiceTax, TotalSales. The first call
                // removes Total, which moves TotalServiceTax to index 2. The second call removes
                // it, leaving Numero, Nome, TotalSales. Adding or reordering columns above
                // requires updating these indexes.
                BasicColumTotalEmployee.RemoveAt(2);
                BasicColumTotalEmployee.RemoveAt(2);
            }
            // Quantity uses "0.##", so whole quantities print with no decimals, while the total
            // keeps two decimals.
            List<BasicColumn> BasicColumFamilia = new List<BasicColumn>()
            {
                new BasicColumn() { FieldName = "ID", FieldCaption = "Familia", Width = 80, HorizontalAlignment = ColumnHorizontalContentAlignment.Center },
                new BasicColumn() { FieldName = "Familia", FieldCaption = Language.Translate(70), Width = 300, HorizontalAlignment = ColumnHorizontalContentAlignment.Left },
                new BasicColumn() { FieldName = "QNT", FieldCaption = "Quantidade", Width = 60, HorizontalAlignment = ColumnHorizontalContentAlignment.Center, Format = "0.##" },
                new BasicColumn() { FieldName = "Total", FieldCaption = "Total Vendas", Width = 60, HorizontalAlignment = ColumnHorizontalContentAlignment.Center, Format = "# ##0.00" }
            };

            // Discount rows show, per user, the discount, the amount paid and the original amount
            // side by side.
            List<BasicColumn> BasicColumDiscounts = new List<BasicColumn>()
            {
                new BasicColumn() { FieldName = "UserId", FieldCaption = "Utilizador", Width = 40, HorizontalAlignment = ColumnHorizontalContentAlignment.Center },
                new BasicColumn() { FieldName = "CloseUserName", FieldCaption = "Nome", Width = 100, HorizontalAlignment = ColumnHorizontalContentAlignment.Left },
                new BasicColumn() { FieldName = "TotalDiscounts", FieldCaption = "Desconto", Width = 70, HorizontalAlignment = ColumnHorizontalContentAlignment.Center, Format = "# ##0.00" },
                new BasicColumn() { FieldName = "Total", FieldCaption = "Valor Pago", Width = 70, HorizontalAlignment = ColumnHorizontalContentAlignment.Center, Format = "# ##0.00" },
                new BasicColumn() { FieldName = "OriginalTotal", FieldCaption = "Valor Original", Width = 70, HorizontalAlignment = ColumnHorizontalContentAlignment.Center, Format = "# ##0.00" }
            };

            // Eight columns give the tax breakdown per rate: rate id, code and percentage, then
            // base amount, tax, withholding and total.
            List<BasicColumn> BasicColumTaxa = new List<BasicColumn>()
            {
                new BasicColumn() { FieldName = "TaxId", FieldCaption = "Id", Width = 40, HorizontalAlignment = ColumnHorizontalContentAlignment.Center },
                new BasicColumn() { FieldName = "TaxCode", FieldCaption = "Código", Width = 70, HorizontalAlignment = ColumnHorizontalContentAlignment.Left },
                new BasicColumn() { FieldName = "TaxValue", FieldCaption = "%", Width = 50, HorizontalAlignment = ColumnHorizontalContentAlignment.Center },
                new BasicColumn() { FieldName = "Description", FieldCaption = Language.Translate(70), Width = 70, HorizontalAlignment = ColumnHorizontalContentAlignment.Left },
                new BasicColumn() { FieldName = "Incidencia", FieldCaption = "Incidencia", Width = 70, HorizontalAlignment = ColumnHorizontalContentAlignment.Center, Format = "# ##0.00" },
                new BasicColumn() { FieldName = "IVA", FieldCaption = "Taxa", Width = 60, HorizontalAlignment = ColumnHorizontalContentAlignment.Center, Format = "# ##0.00" },
                new BasicColumn() { FieldName = "TotalHoldingTaxes", FieldCaption = "Retenção", Width = 70, HorizontalAlignment = ColumnHorizontalContentAlignment.Center, Format = "# ##0.00" },
                new BasicColumn() { FieldName = "Total", FieldCaption = "Total", Width = 70, HorizontalAlignment = ColumnHorizontalContentAlignment.Center, Format = "# ##0.00" }
            };

            // The document date and the cancel hour come from separate CloseDate and CloseHour
            // columns, and neither has a Format mask.
            List<BasicColumn> BasicColumCanceledDoc = new List<BasicColumn>()
            {
                new BasicColumn() { FieldName = "UserId", FieldCaption = "Utilizador", Width = 60, HorizontalAlignment = ColumnHorizontalContentAlignment.Center },
                new BasicColumn() { FieldName = "UserName", FieldCaption = "Nome", Width = 100, HorizontalAlignment = ColumnHorizontalContentAlignment.Left },
                new BasicColumn() { FieldName = "DocumentKeyId", FieldCaption = "Tipo", Width = 50, HorizontalAlignment = ColumnHorizontalContentAlignment.Left },
                new BasicColumn() { FieldName = "SerieId", FieldCaption = "Série", Width = 50, HorizontalAlignment = ColumnHorizontalContentAlignment.Center },
                new BasicColumn() { FieldName = "Number", FieldCaption = "Número", Width = 80, HorizontalAlignment = ColumnHorizontalContentAlignment.Center },
                new BasicColumn() { FieldName = "CloseDate", FieldCaption = "Data Documento", Width = 80, HorizontalAlignment = ColumnHorizontalContentAlignment.Left },
                new BasicColumn() { FieldName = "CloseHour", FieldCaption = "Hora Anulação", Width = 80, HorizontalAlignment = ColumnHorizontalContentAlignment.Left },
            };

            // The quantity mask "# ##0.##" drops trailing decimal zeros, while the total keeps two
            // decimals.
            List<BasicColumn> BasicColumCanceledProd = new List<BasicColumn>()
            {
                new BasicColumn() { FieldName = "UserId", FieldCaption = "Utilizador", Width = 40, HorizontalAlignment = ColumnHorizontalContentAlignment.Center },
                new BasicColumn() { FieldName = "UserName", FieldCaption = "Nome", Width = 70, HorizontalAlignment = ColumnHorizontalContentAlignment.Left },
                new BasicColumn() { FieldName = "BoardNumber", FieldCaption = "Mesa", Width = 25, HorizontalAlignment = ColumnHorizontalContentAlignment.Center },
                new BasicColumn() { FieldName = "Hours", FieldCaption = "Hora Anulação", Width = 70, HorizontalAlignment = ColumnHorizontalContentAlignment.Left },
                new BasicColumn() { FieldName = "ItemKeyId", FieldCaption = "Código", Width = 70, HorizontalAlignment = ColumnHorizontalContentAlignment.Left },
                new BasicColumn() { FieldName = "ItemDescription", FieldCaption = Language.Translate(70), Width = 100, HorizontalAlignment = ColumnHorizontalContentAlignment.Left },
                new BasicColumn() { FieldName = "Quantity", FieldCaption = "Quantidade", Width = 70, HorizontalAlignment = ColumnHorizontalContentAlignment.Center, Format = "# ##0.##" },
                new BasicColumn() { FieldName = "Total", FieldCaption = "Total", Width = 90, HorizontalAlignment = ColumnHorizontalContentAlignment.Center, Format = "# ##0.00" },
            };

            // Field names here are lowercase and must match the column names of MoneyMovementsData
            // exactly as they are returned.
            List<BasicColumn> BasicColumMoneyMov = new List<BasicColumn>()
            {
                new BasicColumn() { FieldName = "movtypename", FieldCaption = "Movimento", Width = 120, HorizontalAlignment = ColumnHorizontalContentAlignment.Left },
                new BasicColumn() { FieldName = "currencydescription", FieldCaption = "Moeda", Width = 100, HorizontalAlignment = ColumnHorizontalContentAlignment.Left },
                new BasicColumn() { FieldName = "subtotal", FieldCaption = "SubTotal", Width = 140, HorizontalAlignment = ColumnHorizontalContentAlignment.Center, Format = "# ##0.00" },
                new BasicColumn() { FieldName = "total", FieldCaption = "Total", Width = 140, HorizontalAlignment = ColumnHorizontalContentAlignment.Center, Format = "# ##0.00" }
            };

            // Adds the user and payment type to the currency and amount columns of the
            // money-movement layout.
            List<BasicColumn> BasicColumMov = new List<BasicColumn>()
            {
                new BasicColumn() { FieldName = "movtypename", FieldCaption = "Movimento", Width = 100, HorizontalAlignment = ColumnHorizontalContentAlignment.Left },
                new BasicColumn() { FieldName = "username", FieldCaption = "Utilizador", Width = 100, HorizontalAlignment = ColumnHorizontalContentAlignment.Left },
                new BasicColumn() { FieldName = "paymenttypedescription", FieldCaption = "Pagamento", Width = 70, HorizontalAlignment = ColumnHorizontalContentAlignment.Left },
                new BasicColumn() { FieldName = "currencydescription", FieldCaption = "Moeda", Width = 50, HorizontalAlignment = ColumnHorizontalContentAlignment.Left },
                new BasicColumn() { FieldName = "subtotal", FieldCaption = "SubTotal", Width = 90, HorizontalAlignment = ColumnHorizontalContentAlignment.Center, Format = "# ##0.00" },
                new BasicColumn() { FieldName = "total", FieldCaption = "Total", Width = 90, HorizontalAlignment = ColumnHorizontalContentAlignment.Center, Format = "# ##0.00" }
            };

            // The sales, declared and diff columns have no Format mask, so their values print in
            // whatever default form the PDF generator uses.
            List<BasicColumn> BasicColumMovDif = new List<BasicColumn>()
            {
                new BasicColumn() { FieldName = "accountsession", FieldCaption = "Caixa/Sessão", Width = 50, HorizontalAlignment = ColumnHorizontalContentAlignment.Left },
                new BasicColumn() { FieldName = "paymentdescription", FieldCaption = "Modalidade", Width = 80, HorizontalAlignment = ColumnHorizontalContentAlignment.Left },
                new BasicColumn() { FieldName = "currencydescription", FieldCaption = "Moeda", Width = 50, HorizontalAlignment = ColumnHorizontalContentAlignment.Left },
                new BasicColumn() { FieldName = "sales", FieldCaption = "Vendas", Width = 90, HorizontalAlignment = ColumnHorizontalContentAlignment.Center },
                new BasicColumn() { FieldName = "declared", FieldCaption = "Declarado", Width = 90, HorizontalAlignment = ColumnHorizontalContentAlignment.Center },
                new BasicColumn() { FieldName = "diff", FieldCaption = "Diferenca", Width = 90, HorizontalAlignment = ColumnHorizontalContentAlignment.Center }
            };

            // Every caption here comes from a translation lookup rather than fixed text.
            List<BasicColumn> BasicColumPLU = new List<BasicColumn>()
            {
                new BasicColumn() { FieldName = "plu", FieldCaption = Language.Translate(10312), Width = 100, HorizontalAlignment = ColumnHorizontalContentAlignment.Left },
                new BasicColumn() { FieldName = "description", FieldCaption = Language.Translate(12323), Width = 200, HorizontalAlignment = ColumnHorizontalContentAlignment.Left },
                new BasicColumn() { FieldName = "qnt", FieldCaption = Language.Translate(10323), Width = 100, HorizontalAlignment = ColumnHorizontalContentAlignment.Center, Format = "0.##" },
                new BasicColumn() { FieldName = "total", FieldCaption = Language.Translate(20015), Width = 100, HorizontalAlignment = ColumnHorizontalContentAlignment.Center, Format = "# ##0.00" }
            };

            // This list matches the PLU list field for field; it is a separate instance used for
            // the menu PLU table.
            List<BasicColumn> BasicColumPLUMENU = new List<BasicColumn>()
            {
                new BasicColumn() { FieldName = "plu", FieldCaption = Language.Translate(10312), Width = 100, HorizontalAlignment = ColumnHorizontalContentAlignment.Left },
                new BasicColumn() { FieldName = "description", FieldCaption = Language.Translate(12323), Width = 200, HorizontalAlignment = ColumnHorizontalContentAlignment.Left },
                new BasicColumn() { FieldName = "qnt", FieldCaption = Language.Translate(10323), Width = 100, HorizontalAlignment = ColumnHorizontalContentAlignment.Center, Format = "0.##" },
                new BasicColumn() { FieldName = "total", FieldCaption = Language.Translate(20015), Width = 100, HorizontalAlignment = ColumnHorizontalContentAlignment.Center, Format = "# ##0.00" }
            };

            // Shows each party size with its average and total.
            List<BasicColumn> BasicColAveragePeople = new List<BasicColumn>()
            {
                new BasicColumn() { FieldName = "NumberPersons", FieldCaption = "N.Pessoas", Width = 80, HorizontalAlignment = ColumnHorizontalContentAlignment.Center },
                new BasicColumn() { FieldName = "Average", FieldCaption = "Media", Width = 100, HorizontalAlignment = ColumnHorizontalContentAlignment.Center, Format = "# ##0.00" },
                new BasicColumn() { FieldName = "Total", FieldCaption = "Total", Width = 90, HorizontalAlignment = ColumnHorizontalContentAlignment.Center, Format = "# ##0.00" }
            };

            // One column list serves both the debit and the credit checking-account tables, so
            // both tables must share these column names.
            List<BasicColumn> BasicColCheckingAccount = new List<BasicColumn>()
            {
                new BasicColumn() { FieldName = "CustomerKeyId", FieldCaption = "Cód. Cliente", Width = 70, HorizontalAlignment = ColumnHorizontalContentAlignment.Left },
                new BasicColumn() { FieldName = "CustomerName", FieldCaption = "Nome Cliente", Width = 250, HorizontalAlignment = ColumnHorizontalContentAlignment.Left },
                new BasicColumn() { FieldName = "RegisterDate", FieldCaption = "Data Registo", Width = 90, HorizontalAlignment = ColumnHorizontalContentAlignment.Left, Format = "dd/MM/yyyy" },
                new BasicColumn() { FieldName = "ExpirationDate", FieldCaption = "Data Vencimento", Width = 90, HorizontalAlignment = ColumnHorizontalContentAlignment.Left, Format = "dd/MM/yyyy" },
                new BasicColumn() { FieldName = "KeyId", FieldCaption = "Documento", Width = 80, HorizontalAlignment = ColumnHorizontalContentAlignment.Left },
                new BasicColumn() { FieldName = "SeriesDescription", FieldCaption = "Serie", Width = 60, HorizontalAlignment = ColumnHorizontalContentAlignment.Left },
                new BasicColumn() { FieldName = "DocNumber", FieldCaption = "Número", Width = 50, HorizontalAlignment = ColumnHorizontalContentAlignment.Left },
                new BasicColumn() { FieldName = "Total", FieldCaption = "Total", Width = 60, HorizontalAlignment = ColumnHorizontalContentAlignment.Center, Format = "# ##0.00" }
            };

            // Sections are added to this generator one after another, and it writes nothing to
            // disk until Save is called.
            PDFGenerate2 pdfGenerate = new PDFGenerate2(PDFGenerate2.PageOrientation.Vertical);
            string pdfFileName = string.Empty;
            // A shift close and a day close differ only in the file name and the title block. The
            // shift title also carries xconf.Shift.
            if (resumeEmailData.TypeClose.Equals(TipoFecho.Shift))
            {
                // The trimmed translated title plus ".pdf" is the whole file name, with no folder.
                // Send attaches the file by this same bare name.
                pdfFileName = Language.Translate(46031).Trim() + ".pdf";
                // "dd-MM-yyyy" pads day and month to two digits. A day of 5 in month 3 renders as
                // 05-03 followed by the four-digit year.
                pdfGenerate.AddDocumentTitle(Language.Translate(46031), "Turno: " + xconf.Shift.ToString() + "\nReferente a " + resumeEmailData.Date.ToString("dd-MM-yyyy"));
            }
            else
            {
                pdfFileName = Language.Translate(5016).Trim() + ".pdf";
                pdfGenerate.AddDocumentTitle(Language.Translate(5016), "Referente a " + resumeEmailData.Date.ToString("dd-MM-yyyy"));
            }
            // Each call passes a table, its translated heading and its column list. The employee
            // table gets the list that was trimmed above when the country code is not 55.
            pdfGenerate.AddDataTable(resumeEmailData.TerminalData, Language.Translate(5017), BasicColumnTerminal);
            pdfGenerate.AddDataTable(resumeEmailData.TotalTerminalData, Language.Translate(5018), BasicColumTotalTerminal);
            pdfGenerate.AddDataTable(resumeEmailData.EmployeeData, Language.Translate(5019), BasicColumTotalEmployee);
            pdfGenerate.AddDataTable(resumeEmailData.FamiliasData, Language.Translate(10350), BasicColumFamilia);
            pdfGenerate.AddDataTable(resumeEmailData.DiscountsData, Language.Translate(46739), BasicColumDiscounts);
            pdfGenerate.AddDataTable(resumeEmailData.TaxasIvaData, Language.Translate(5020), BasicColumTaxa);
            pdfGenerate.AddDataTable(resumeEmailData.CanceledDocsData, Language.Translate(20442), BasicColumCanceledDoc);
            pdfGenerate.AddDataTable(resumeEmailData.CanceledProductsData, Language.Translate(20443), BasicColumCanceledProd);
            pdfGenerate.AddDataTable(resumeEmailData.MoneyMovementsData, Language.Translate(20085), BasicColumMoneyMov);
            pdfGenerate.AddDataTable(resumeEmailData.MovementsData, Language.Translate(20086), BasicColumMov);
            pdfGenerate.AddDataTable(resumeEmailData.MovementsDiferencesData, Language.Translate(10162), BasicColumMovDif);
            pdfGenerate.AddDataTable(resumeEmailData.PLUData, Language.Translate(5056), BasicColumPLU);
            pdfGenerate.AddDataTable(resumeEmailData.PLUMenuData, Language.Translate(38912), BasicColumPLUMENU);
            pdfGenerate.AddDataTable(resumeEmailData.AveragePeopleData, Language.Translate(10320), BasicColAveragePeople);
            // Only the checking-account tables are guarded against null or empty input. When a
            // table has no rows, its section is left out.
            if (resumeEmailData.CheckingAccountDebitData != null && resumeEmailData.CheckingAccountDebitData.Rows.Count > 0)
            {
                pdfGenerate.AddDataTable(resumeEmailData.CheckingAccountDebitData, Language.Translate(10415) + " (" + Language.Translate(20079) + ")", BasicColCheckingAccount);
            }
            if (resumeEmailData.CheckingAccountCreditData != null && resumeEmailData.CheckingAccountCreditData.Rows.Count > 0)
            {
                pdfGenerate.AddDataTable(resumeEmailData.CheckingAccountCreditData, Language.Translate(10415) + " (" + Language.Translate(20078) + ")", BasicColCheckingAccount);
            }
            // Only when the country code is 55 does the PDF show the totals without and with
            // service tax as separate lines.
            if (SolroMex.ClientCountryCode == 55)
            {
                // The currency mask becomes the format specifier inside "{0:...}", so the amount
                // is formatted with the current currency's pattern. The trailing arguments are
                // passed the same way to every summary line.
                pdfGenerate.AddString(Language.Translate(14202) + ": " + string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", resumeEmailData.TotalWithoutServices), ColumnHorizontalContentAlignment.Center, 15, true, 10);
                pdfGenerate.AddString(Language.Translate(14205) + ": " + string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", resumeEmailData.TotalServices), ColumnHorizontalContentAlignment.Center, 15, true, 10);
            }
            // Total sales and total cashier documents are printed for every country, after any
            // service-tax lines.
            pdfGenerate.AddString(Language.Translate(10752) + ": " + string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", resumeEmailData.TotalSales), ColumnHorizontalContentAlignment.Center, 15, true, 10);
            pdfGenerate.AddString(Language.Translate(46980) + ": " + string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", resumeEmailData.TotalCashierDocuments), ColumnHorizontalContentAlignment.Center, 15, true, 10);
            // The file is saved even when Send then finds email unconfigured and returns false.
            pdfGenerate.Save(pdfFileName);
            return pdfFileName;
        }

        /// <summary>
        /// Send the specified resumeEmailData, xconf and context.
        /// </summary>
        /// <returns>The send.</returns>
        /// <param name="resumeEmailData">Resume email data.</param>
        /// <param name="xconf">Xconf.</param>
        /// <param name="context">Context.</param>
        public static bool Send(XRest.Util.ResumeEmailData resumeEmailData, XConfigBE xconf, DbUniversal context = null)
        {
            // Every step, including script execution, PDF generation and sending, runs inside this
            // try. The caller gets false instead of an exception.
            try
            {
                //Check if is necessary use script
                string emailDayCloseScriptFilePath = GlobalVars.GlobalXConfigBE.OtherConfigurations.EmailDayCloseScriptFilePath;
                // The script path is read from the global configuration, not from the xconf
                // argument. A blank path or a missing file falls through to the built-in HTML
                // email.
                if (!string.IsNullOrWhiteSpace(emailDayCloseScriptFilePath) && File.Exists(emailDayCloseScriptFilePath))
                {
                    // When the script runs, no PDF is generated and no mailing engine is created.
                    // Sending is left to the script.
                    return SendEmailByScript(resumeEmailData, emailDayCloseScriptFilePath, xconf);
                }

                HtmlMailingEngine htmlMailingEngine;

                // The close type chooses which mailing function the engine uses, which determines
                // the message layout used for subject and content.
                if (resumeEmailData.TypeClose.Equals(TipoFecho.Shift))
                {
                    htmlMailingEngine = new HtmlMailingEngine(FunctionsMailling.SendResumeEmailShift, context);
                }
                else
                {
                    htmlMailingEngine = new HtmlMailingEngine(FunctionsMailling.SendResumeEmail, context);
                }

                // The PDF is built before the configuration check, so the PLU tables are re-sorted
                // and the file is written on every non-script call.
                string pdfFilePath = GeneratePDFFile(resumeEmailData, xconf);

                // Without configured email the method returns false and does not log anything,
                // unlike the exception path.
                if (!htmlMailingEngine.IsEmailConfigured())
                    return false;

                // The message is created from the engine's current configuration, with the sender
                // taken from the user account.
                RalnoRa.Utils.MessageEntity messageHtml = new RalnoRa.Utils.MessageEntity(htmlMailingEngine.GetCurrentConfigUsage(),
                                                  RecipientType.FromUserAccount);
                //Decore variables
                messageHtml.Layout.Subject = htmlMailingEngine.DecorateMessage(messageHtml.Layout.Subject, GlobalVars.GlobalDicUserVars);
                // Subject and content are decorated from the same global user-variable dictionary,
                // so a placeholder resolves the same way in both.
                messageHtml.Layout.Content = htmlMailingEngine.DecorateMessage(messageHtml.Layout.Content, GlobalVars.GlobalDicUserVars);
                // The path returned by GeneratePDFFile is the bare file name, so the attachment
                // resolves to the same location where Save wrote it.
                messageHtml.AddFileAttachment(pdfFilePath);

                // The engine's own result becomes this method's result, so a failed send returns
                // false without passing through the catch.
                return htmlMailingEngine.Send(messageHtml);

            }
            catch (Exception ex)
            {
                // The function name is logged first and the exception after it, so the entry shows
                // which step failed.
                Log.Write("Function = Send");
                Log.Write(ex);
                return false;
            }
        }
    }
}
