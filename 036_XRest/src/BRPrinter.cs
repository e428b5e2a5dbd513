/*
 * Routes fiscal printer operations, keyed by a driver code such as "EPSONFB" or "SWEDAFB", to
 * per-driver static classes and hands back their raw codes or text, with a default (0, null, empty
 * or true) for unrecognised codes. PrintFiscalFCONTA runs a whole sale: open the port and fiscal
 * day, open the coupon with a validated customer id, sell lines, apply the net discount or service
 * charge and any minimum-consumption shortfall, register payments, print the tax footer, close the
 * coupon and port, then cancel if a tracked step failed. Step codes are compared against the
 * static ReturnSucess, which that method sets first. Other members build receipt text from layout
 * files and remove a cancelled document from the database.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Gtk;
using System.Windows.Forms;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Utils;
using RalnoRa.Business;

namespace XRest
{
    public static class BRPrinter
    {
        /// <summary>
        /// Success code that a PrintFiscalFCONTA run compares step results against: 0 for "EPSONFB"
        /// and 1 for the other four known drivers. It is set at the start of PrintFiscalFCONTA and
        /// never reset, so a driver name outside those five keeps whatever value an earlier run
        /// left, or 0 before any run. Being static, it is shared by every caller of this class.
        /// </summary>
        private static Int32 ReturnSucess;

        /// <summary>
        /// Sends free text to the chosen driver's PrinterToECF and returns its Boolean result. Null
        /// or empty text returns false without touching any printer. An unrecognised driver name
        /// returns true, because result starts as true and no case replaces it. The "ELGINFB" code
        /// is routed through the BRPrinterDaruma class.
        /// </summary>
        public static Boolean PrintNonFiscal(String printerName, String stringToPrint)
        {
            if (String.IsNullOrEmpty(stringToPrint))
                return false;

            Boolean result = true;

            // The driver code must match one of these literals exactly, including case; any other
            // spelling falls to the default branch and reports success.
            switch (printerName)
            {
                case "EPSONFB":
                    result = BRPrinterEpson.PrinterToECF(stringToPrint);
                    break;
                case "BEMATECHFB":
                    result = BRPrinterBematech.PrinterToECF(stringToPrint);
                    break;
                case "DARUMAFB":
                    result = BRPrinterDaruma.PrinterToECF(stringToPrint);
                    break;
                case "SWEDAFB":
                    result = BRPrinterSweda.PrinterToECF(stringToPrint);
                    break;
                case "ELGINFB":
                    result = BRPrinterDaruma.PrinterToECF(stringToPrint);
                    break;
                default:
                    break;
            }

            return result;
        }

        /// <summary>
        /// Returns the payment methods the driver reports, or null for an unrecognised driver name,
        /// so callers must check for null. The optional dialog is forwarded to every driver class
        /// except the SWEDAFB one, whose GetPaymentMethods takes no argument. The "ELGINFB" code
        /// reads its list through the BRPrinterEpson class.
        /// </summary>
        public static List<PaymentTypeBE> GetPaymentMethods(String printerName, Gtk.Dialog menuFiscalDg = null)
        {
            List<PaymentTypeBE> listPayments = null;

            switch (printerName)
            {
                case "EPSONFB":
                    listPayments = BRPrinterEpson.GetPaymentMethods(menuFiscalDg);
                    break;
                case "BEMATECHFB":
                    listPayments = BRPrinterBematech.GetPaymentMethods(menuFiscalDg);
                    break;
                case "DARUMAFB":
                    listPayments = BRPrinterDaruma.GetPaymentMethods(menuFiscalDg);
                    break;
                case "SWEDAFB":
                    listPayments = BRPrinterSweda.GetPaymentMethods();
                    break;
                case "ELGINFB":
                    listPayments = BRPrinterEpson.GetPaymentMethods(menuFiscalDg);
                    break;
                default:
                    break;
            }

            return listPayments;
        }

        /// <summary>
        /// Returns the tax rates the driver reports, or null for an unrecognised driver name. The
        /// "ELGINFB" code reads through the BRPrinterEpson class, as in GetPaymentMethods.
        /// </summary>
        public static List<XConfigTaxesBE> GetTaxes(String printerName)
        {
            List<XConfigTaxesBE> listTaxes = null;

            switch (printerName)
            {
                case "EPSONFB":
                    listTaxes = BRPrinterEpson.GetTaxes();
                    break;
                case "BEMATECHFB":
                    listTaxes = BRPrinterBematech.GetTaxes();
                    break;
                case "DARUMAFB":
                    listTaxes = BRPrinterDaruma.GetTaxes();
                    break;
                case "SWEDAFB":
                    listTaxes = BRPrinterSweda.GetTaxes();
                    break;
                case "ELGINFB":
                    listTaxes = BRPrinterEpson.GetTaxes();
                    break;
                default:
                    break;
            }

            return listTaxes;
        }

        /// <summary>
        /// Returns true when the database holds at least one printer on the given terminal whose
        /// Driver is one of the five fiscal codes and which is assigned to the document function
        /// 'FCONTA_N'. Any exception is logged and reported as false, so a database failure looks
        /// the same to the caller as a terminal with no fiscal printer.
        /// </summary>
        public static Boolean VerifyFiscalPrinter(Int32 terminal)
        {
            try
            {
                // The inner join means a printer with a fiscal driver but no row in
                // XConfigDocumentsPrinters never matches. The terminal is an Int32, so its text
                // form holds only digits and an optional minus sign.
                String sql = @" SELECT Printers.Id 
									FROM XConfigPrinters as Printers
									inner join XConfigDocumentsPrinters as DocPrinter
									on Printers.Id = DocPrinter.PrinterId
									WHERE (Printers.Driver = 'EPSONFB' 	  OR
										   Printers.Driver = 'BEMATECHFB' OR
										   Printers.Driver = 'DARUMAFB' OR
										   Printers.Driver = 'SWEDAFB' OR
										   Printers.Driver = 'ELGINFB')  AND
									       DocPrinter.FunctionName = 'FCONTA_N' AND
										   Printers.Terminal = " + terminal.ToString() + ";";

                // Only whether a row came back matters; the returned printer id itself is not
                // read.
                if (Db.CurrentDatabase.GetDataRow(sql) != null)
                    return true;
                else
                    return false;

            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }

        /// <summary>
        /// Returns the PrinterDriver of the first entry, in list order, whose driver is one of the
        /// five fiscal codes, or an empty string when none match. FirstOrDefault is called directly
        /// on the list, so a null list throws ArgumentNullException rather than returning an empty
        /// string.
        /// </summary>
        public static String VerifyFiscalPrinterName(List<RalnoRa.Entities.XConfigDocumentsPrintersBE> listPrinters)
        {
            RalnoRa.Entities.XConfigDocumentsPrintersBE docPrinter = listPrinters.FirstOrDefault(l => l.PrinterDriver == "EPSONFB" || l.PrinterDriver == "BEMATECHFB" || l.PrinterDriver == "DARUMAFB" || l.PrinterDriver == "SWEDAFB" || l.PrinterDriver == "ELGINFB");
            if (docPrinter != null)
                return docPrinter.PrinterDriver;
            else
				return "";
		}

		/// <summary>
		/// Cuts text into consecutive chunks of qntChars characters, the last chunk holding
		/// whatever remains. The part count is a ceiling division: for a 10-character string and
		/// qntChars 4, (4 + 10 - 1) / 4 = 3 parts of 4, 4 and 2 characters. An empty string gives
		/// (qntChars - 1) / qntChars = 0 parts and an empty array; qntChars of 0 throws
		/// DivideByZeroException, and a null string throws on Length.
		/// </summary>
		public static String[] SplitString(String tmpString, Int32 qntChars)
		{
			// Calcula o numero de partes.
			Int32 splitNumber = Convert.ToInt32((qntChars + tmpString.Length - 1) / qntChars);
			String[] retString = new String[splitNumber];

			Int32 beginIndex = 0;

			for (Int32 i = 0; i < splitNumber; i++)
			{
				// The length argument is the smaller of the remaining characters and qntChars, so
				// the final Substring never reads past the end of the text.
				retString[i] = tmpString.Substring(beginIndex, (tmpString.Length - beginIndex) < qntChars ? (tmpString.Length - beginIndex) : qntChars);
				beginIndex += qntChars;
			}

			return retString;
		}

        /// <summary>
        /// Prints one fiscal coupon for a closed document and the given payments. It leaves early
        /// when the Brazil or fiscal-printer flags are off, and every exception is caught and
        /// logged here, so a caller only sees failure through the error dialog shown when the
        /// coupon cannot be opened. The sale is cancelled on the printer when the last item, net
        /// adjustment, minimum-consumption or last payment code is not ReturnSucess.
        /// </summary>
        public static void PrintFiscalFCONTA(String printerName, DocumentHeaderBE docHeader, List<DocumentBodyBE> listDocBodys, Decimal moneyReceived, String customerCpfCnpj)
        {
            // The success code must be set before any step result is compared below. These
            // assignments come before the flag checks, so even a run that returns early changes
            // the shared value.
            if (printerName.Equals("EPSONFB"))
                ReturnSucess = 0;	// 0 - Sucesso
            else if (printerName.Equals("BEMATECHFB"))
                ReturnSucess = 1;	// 1 - Sucesso
            else if (printerName.Equals("DARUMAFB"))
                ReturnSucess = 1;	// 1 - Sucesso
            else if (printerName.Equals("SWEDAFB"))
                ReturnSucess = 1;	// 1 - Sucesso
            else if (printerName.Equals("ELGINFB"))
                ReturnSucess = 1;	// 1 - Sucesso

            try
            {
                if (!GlobalVars.GlobalIsBrazil) return;
                if (!GlobalVars.GlobalFiscalPrinterBR) return;

                // Taxa de Servict + Couvert
                decimal vlrMin = 0;
                decimal totalComDesconto = 0;
                // Running sum of the approximate tax of each sold line, in currency; it feeds both
                // the footer text and the percentage passed to InserirNumeroPedido.
                decimal vlrAproxTributo = 0;

                // Desconto ou Acrescimo
                bool desconto = false;

				// Abrir Porta Serial
				int PortSerial = AbrirPortaSerial(printerName);

				// Abrir Jornada Fiscal
				int JornadaFiscal = AbrirJornadaFiscal(printerName);

                // The customer id is chosen in order: a pending GlobalTmpBrazilVat value other
                // than the "DoNothing" marker, then the header's EntityVat, then the argument as
                // passed.
                if (GlobalVars.GlobalTmpBrazilVat != null && GlobalVars.GlobalTmpBrazilVat != "DoNothing")
                    customerCpfCnpj = GlobalVars.GlobalTmpBrazilVat;
                else if (!String.IsNullOrEmpty(docHeader.EntityVat))
                    customerCpfCnpj = docHeader.EntityVat;

                // Null becomes empty so that the CPF and CNPJ validators and later comparisons
                // always receive a string.
                if (String.IsNullOrEmpty(customerCpfCnpj))
                    customerCpfCnpj = "";

                // Valor do Total sem descontos e acrescimos
                decimal totalSemDesconto = 0;

                Entity customer = new Entity();

                // Valida CPF/CNPJ
                var isValidCPF = Function.ValidateCPF(customerCpfCnpj);
                // A value that passes neither the CPF nor the CNPJ check is dropped, and the
                // coupon is then opened without a customer id.
                var isValidCNPJ = Function.ValidateCNPJ(customerCpfCnpj);
                if (!isValidCPF && !isValidCNPJ)
                    customerCpfCnpj = "";

                // When neither the pending global nor the header held a value, the caller's
                // argument is discarded too; the argument survives only when GlobalTmpBrazilVat
                // holds "DoNothing" and the header has no EntityVat.
                if (GlobalVars.GlobalTmpBrazilVat == null && String.IsNullOrEmpty(docHeader.EntityVat))
                    customerCpfCnpj = "";

                // The pending id is consumed here, before the printer is contacted, so the next
                // coupon does not reuse it even if this one fails to open.
                GlobalVars.GlobalTmpBrazilVat = null;

                // customer is passed by reference, and its Vat, Name, Address and phone fields are
                // what AbrirCupomFiscal reads next.
                Function.ValidadeCustomerCPF(customerCpfCnpj, ref customer);

                // Abrir Cupom Fiscal
                int AbrirCupom = AbrirCupomFiscal(printerName, customer.Vat, customer.Name, customer);

                // For the DARUMAFB driver an open result of -12 triggers a status query whose
                // error and warning codes are logged; execution still continues to the success
                // check below.
                if (AbrirCupom == -12 && printerName == "DARUMAFB")
                {
                    Int32 xiError = 0;
                    Int32 xiAviso = 0;
                    BRPrinterDaruma.rStatusUltimoCmdInt_ECF_Daruma(ref xiError, ref xiAviso);
                    Log.Write("[Fiscal] iErro: " + xiError.ToString() + " iAviso: " + xiAviso.ToString());
                }

                // Any open result other than the success code shows an error dialog, logs the code
                // and returns before anything is sold; this path returns before FecharPortaSerial
                // is reached.
                if (AbrirCupom != ReturnSucess)
                {
                    MessageDG.ShowError("Problemas ao Imprimir", "Não foi possível a comunicação com a Impressora Fiscal. Favor verificar se ela está conectada e configurada corretamente.");
                    Log.Write("[BR]" + printerName + ": Nao foi possivel abrir o Cupom Fiscal da ECF. [ERRO: " + AbrirCupom.ToString() + "]");
                    return;
                }

				// Vender Items
				int vendaItem = ReturnSucess;
                
                // Only lines with a positive Total are sold and counted in totalSemDesconto and
                // the tax estimate; zero and negative lines are skipped. vendaItem keeps only the
                // code of the last line sold, and that code is what the final check compares.
                foreach (DocumentBodyBE doc in listDocBodys)
                {
                    if (doc.Total > 0)
                    {
                        // The line's RetailPrice goes into the driver's total parameter, together
                        // with the quantity and the line's tax id.
                        vendaItem = VenderItem(printerName, doc.ItemKeyId, doc.ItemDescription, doc.Quantity, doc.RetailPrice, doc.TaxId);
                        totalSemDesconto += doc.Total;

                        // A line whose item is not in GlobalListItemBE adds no tax.
                        RalnoRa.Entities.ItemBE item = GlobalVars.GlobalListItemBE.Find(i => { return i.KeyId == doc.ItemKeyId; });

                        NcmBE ncm = item == null ? null : GlobalVars.GlobalListNcmBE?.Find(l => { return l.Code == item.NcmCode; });
                        if (ncm != null)
                        {
                            // NcmRegion 0 selects the national rate and any other value the
                            // imported rate. Rates are percentages, so a line with Total 100.00 at
                            // 13.45 adds 13.45 to vlrAproxTributo.
                            decimal percentageTax = item.NcmRegion == 0 ? ncm.NationalTax : ncm.ImportedTax;
                            vlrAproxTributo += doc.Total * percentageTax / 100;
                        }
                        else
                            vlrAproxTributo += 0;
                    }
                }

				// Aplicar Desconto/Acrescimo Geral
				int AplicarDescontoGeral = ReturnSucess;

                // CalculaDesconto nets service tax against discounts, sets desconto by reference
                // to give the direction, and never returns a negative amount, so the check below
                // only skips the zero case.
                decimal totalDiscountOn = CalculaDesconto(docHeader.TotalDiscounts, docHeader.TotalServiceTax, ref desconto);

                if (totalDiscountOn > 0)
                {
                    // The net amount is sent once, as a value-based adjustment whose direction
                    // comes from desconto.
                    AplicarDescontoGeral = AplicarDescontoValor(printerName, totalDiscountOn, desconto);

                    // A net amount different from the service tax means discounts took part in the
                    // netting; such runs log the header number, total, discounts, service tax and
                    // the net amount.
                    if (totalDiscountOn != docHeader.TotalServiceTax)
                        Log.Write("[BR#01] Numero: " + docHeader.Number + " Total: " + docHeader.Total + " Desconto: " + docHeader.TotalDiscounts + " Servico: " + docHeader.TotalServiceTax + "Acrescimo: " + totalDiscountOn);
                }

				// Consumo Minimo
				int ConsumoMinimo = ReturnSucess;
                // Minimum consumption is only checked when GlobalTmpMinimumPrice is exactly 1.
                if (GlobalVars.GlobalTmpMinimumPrice == 1)
                {
                    SeriesDiscountBE discount = null;

                    SaleZoneAreaObjectBE board = null;

                    if (GlobalVars.GlobalListBoardsBD != null && GlobalVars.GlobalListBoardsBD.Count > 0)
                    {
                        // SingleOrDefault throws InvalidOperationException when two cached boards
                        // share the id; the outer catch then logs it and the coupon is left as it
                        // stands.
                        board = GlobalVars.GlobalListBoardsBD.SingleOrDefault(o => o.Id == docHeader.SaleZoneAreaObjectId);
                    }

                    // A board missing from the cached list is read from the database by its id.
                    if (board == null)
                        board = SaleZoneAreaObjectBO.GetInstance().DbSelect(docHeader.SaleZoneAreaObjectId);

                    // When no board is found, no minimum is looked up and discount stays null.
                    if (board != null && board.CardSerieId > 0)
                        Function.VerifyMinimumPrice(board, ref discount);
					else if (board != null)
						Function.VerifyMinimumPrice(board.CardSerieId, ref discount);

                    if (discount != null)
                    {
                        decimal totalNotMinimum = Function.GetTotalNotMinimum(listDocBodys);
                        // vlrMin is the shortfall between the required minimum and the spend that
                        // counts toward it, floored at zero. Example: MinConsumption 100,
                        // totalSemDesconto 80 and totalNotMinimum 10 give 100 - (80 - 10) = 30;
                        // with totalSemDesconto 120 the difference is negative and vlrMin is 0.
                        // vlrMin is also passed to every payment call below.
                        vlrMin = discount.MinConsumption - (totalSemDesconto - totalNotMinimum) > 0 ? discount.MinConsumption - (totalSemDesconto - totalNotMinimum) : 0;

                        if (vlrMin > 0)
                        {
                            // The shortfall goes through AplicarDesconto with the flag false, the
                            // same value CalculaDesconto gives when service tax outweighs
                            // discounts.
                            ConsumoMinimo = AplicarDesconto(printerName, vlrMin, false);
						}
					}
                }

                // For BEMATECHFB and DARUMAFB, when the minimum-consumption branch was not taken
                // and there was no net adjustment, a zero-valued AplicarDesconto is still sent and
                // its code replaces AplicarDescontoGeral.
                if (printerName.Equals("BEMATECHFB") || printerName.Equals("DARUMAFB"))
                {
                    if (GlobalVars.GlobalTmpMinimumPrice != 1 && totalDiscountOn == 0)
                    {
                        AplicarDescontoGeral = AplicarDesconto(printerName, 0, false);
                    }
                }

                // Total
                decimal total = 0;
                // The payment total is rebuilt from each line's quantity rounded to 3 places and
                // price rounded to 2, for lines with positive quantity and positive price; this
                // filter differs from the positive-Total filter used when selling.
                foreach (DocumentBodyBE doc in listDocBodys)
                {
                    if (doc.Quantity > 0 && doc.RetailPrice > 0)
                    {
                        decimal qty = Math.Round(doc.Quantity, 3, MidpointRounding.AwayFromZero);
                        decimal rtp = Math.Round(doc.RetailPrice, 2, MidpointRounding.AwayFromZero);
                        decimal d = qty * rtp;

                        String str = "";

                        // The product's text is cut to 4, 5, 6 or 7 characters for values under
                        // 10, from 10, from 100 and from 1000, leaving two decimals for a
                        // one-character separator. Example: quantity 2.000 times price 12.50 gives
                        // 25.00000, cut to "25.00". Substring truncates rather than rounds, and
                        // throws ArgumentOutOfRangeException when the text is shorter than the
                        // cut, which the outer catch logs.
                        if (d >= 1000)
                            str = d.ToString().Substring(0, 7);
                        else if (d >= 100)
                            str = d.ToString().Substring(0, 6);
                        else if (d >= 10)
                            str = d.ToString().Substring(0, 5);
                        else
                            str = d.ToString().Substring(0, 4);

                        total += StringUtils.StringToDecimal(str);

                        Console.WriteLine("BRPrinter rounding issues : {0} now is {1}", str, total);
                    }
                }

                totalComDesconto = 0;
                // totalComDesconto is the rebuilt total with the net adjustment applied: desconto
                // true subtracts it, false adds it.
                if (desconto)
                    totalComDesconto = total - totalDiscountOn;    // Acrescimo
                else
                    totalComDesconto = total + totalDiscountOn;    // Desconto

                Console.WriteLine("BRPrinter totalComDesconto: {0}", totalComDesconto);

                // valor is the change owed to the customer; amounts of 0.07 or less, including
                // negative ones, are treated as zero.
                decimal valor = moneyReceived - totalComDesconto;
                if (valor <= 0.07M) // Arredondamento de valores (00.07 reais carrega a imediatamente para o prox valor)
                    valor = 0;

                // Positive change is added to the running total, so the last payment registers the
                // amount handed over instead of the exact bill.
                if (valor > 0)
                    total += valor;

                Console.WriteLine("BRPrinter totalParcial (before): {0}", total);

                if (desconto)   // Acrescimo
                    total -= totalDiscountOn;
                else            // Desconto
                    total += totalDiscountOn;

                Console.WriteLine("BRPrinter totalParcial (after): {0}", total);

                // Efetuar Pagamento
                int pagamento = ReturnSucess;

                // Payments are sent in ascending order of Total. Each one except the last
                // registers its own Total and is subtracted from the running total; the last
                // registers what remains, so change lands on the largest payment. Example:
                // payments 10.00 and 40.00 against a total of 50.00 send 10.00, then 40.00. With
                // no payment details nothing is sent and pagamento stays at the success code.
                int paymentCount = 1;

                foreach (var item in docHeader.GetInvoicePaymentDetails.OrderBy(l => l.Total))
                {
                    if (paymentCount == docHeader.GetInvoicePaymentDetails.Count)
                        pagamento = EfetuarPagamento(printerName, item.PaymentTypeId, total, vlrMin, 0);
                    else
                    {
                        paymentCount++;
                        total = total - item.Total;
                        pagamento = EfetuarPagamento(printerName, item.PaymentTypeId, item.Total, vlrMin, 0);
                    }
                }

                // Inserir Numero do Pedido - "COZINHA" e Mensagem de versao DEMO
                String retPrintNumPedidoAndVersion = "";
                List<String> strVersaoDemo = new List<string>();
                // GetTextDemoVersion returns three lines for the five known drivers and in
                // non-demo mode, but an empty list for any other driver in demo mode, and the
                // strVersaoDemo[0] to [2] reads below would then throw.
                strVersaoDemo = GetTextDemoVersion(printerName);

                int PrintNumPedido = ReturnSucess;

                // The ratio is approximate tax over the pre-discount item total. If no item had a
                // positive total, totalSemDesconto is zero and the percentage is 0.
                decimal percentage = GetCurrectTaxPercent(totalSemDesconto <= 0 ? 0 : vlrAproxTributo / totalSemDesconto);

                // With IncludeOrderNumber equal to 1, the OrderNumber of the last body line is
                // sent and printed; listDocBodys.Last() throws when the list is empty. Any other
                // setting passes int.MinValue as the order number instead.
                if (GlobalVars.GlobalXConfigPrinterBrBE.IncludeOrderNumber == 1)
                {
                    PrintNumPedido = InserirNumeroPedido(printerName, listDocBodys.Last().OrderNumber, docHeader.SaleZoneAreaObjectId, vlrAproxTributo, percentage, strVersaoDemo);

                    // Amounts are formatted with two decimals and any point replaced by a comma.
                    // The same footer text goes to FecharCupomFiscal, which passes it on only for
                    // DARUMAFB and SWEDAFB; EPSONFB and BEMATECHFB receive the separate values
                    // through InserirNumeroPedido.
                    retPrintNumPedidoAndVersion = string.Format("Val Aprox Tributos R${0} ({1}%) Fonte: IBPT", vlrAproxTributo.ToString("0.00").Replace(".", ","), percentage.ToString("0.00").Replace(".", ","));
                    retPrintNumPedidoAndVersion += "\n--------------------\n";
					retPrintNumPedidoAndVersion += string.Format("NUMERO DO PEDIDO: {0}", listDocBodys.Last().OrderNumber.ToString());
					retPrintNumPedidoAndVersion += "\n ";
					retPrintNumPedidoAndVersion += string.Format("NUMERO DA MESA: {0}", (docHeader.SaleZoneAreaObjectId));
                    retPrintNumPedidoAndVersion += "\n" + strVersaoDemo[0];
                    retPrintNumPedidoAndVersion += "\n" + strVersaoDemo[1];
                    retPrintNumPedidoAndVersion += "\n" + strVersaoDemo[2];
                }
                else
                {
                    // Without an order number the footer keeps the tax line and the table number,
                    // but leaves out the separator and the order number line.
                    PrintNumPedido = InserirNumeroPedido(printerName, int.MinValue, docHeader.SaleZoneAreaObjectId, vlrAproxTributo, percentage, strVersaoDemo);

                    retPrintNumPedidoAndVersion = string.Format("Val Aprox Tributos R${0} ({1}%) Fonte: IBPT", vlrAproxTributo.ToString("0.00").Replace(".", ","), percentage.ToString("0.00").Replace(".", ","));
                    retPrintNumPedidoAndVersion += "\n ";
					retPrintNumPedidoAndVersion += string.Format("NUMERO DA MESA: {0}", (docHeader.SaleZoneAreaObjectId));
                    retPrintNumPedidoAndVersion += "\n" + strVersaoDemo[0];
                    retPrintNumPedidoAndVersion += "\n" + strVersaoDemo[1];
                    retPrintNumPedidoAndVersion += "\n" + strVersaoDemo[2];
                }

                // Fechar Cupom Fiscal
                int FecharCupom = FecharCupomFiscal(printerName, retPrintNumPedidoAndVersion);

                // Fechar Porta Serial
                int FecharPorta = FecharPortaSerial(printerName);

                // The cancel is sent after the coupon and port have been closed, and only when one
                // of the four tracked codes differs from success; the port, fiscal day,
                // order-number and close codes appear in the log text but do not trigger it.
                if (vendaItem != ReturnSucess || AplicarDescontoGeral != ReturnSucess || ConsumoMinimo != ReturnSucess || pagamento != ReturnSucess)
                {
                    String txt = $@"
				    [BR]{printerName}[{ReturnSucess}]: Cupom Fiscal Cancelado.
				    AbrirPorta={PortSerial}, AbrirJornada={JornadaFiscal}, VenderItem={vendaItem},
				    AplicarDesconto={AplicarDescontoGeral}, ConsumoMinimo={ConsumoMinimo}, EfetuarPagamento={pagamento},
				    NumeroPedido={PrintNumPedido}, FecharCupom={FecharCupom}, FecharPorta={FecharPorta}.";
                    Log.Write(txt);
                    Console.WriteLine(txt);
                    CancelarCupomFiscal(printerName);
                }
                else
                {
                    // In the success branch, only for EPSONFB coupons without a customer id, the
                    // printer's counters and subtotal are appended to the CSV through
                    // GravaDadosCupom, which records the missing id as "NAO INFORMADO".
                    if (String.IsNullOrEmpty(customer.Vat) && printerName.Equals("EPSONFB"))// Grava os dados do CPF e os contadores do CCF, COO, subtotal caso haja a necessidade
                        GravaDadosCupom(customer.Vat, ObterContadores(printerName), ObterSubtotal(printerName));
                }

            }
            catch (Exception ex)
            {
                // An exception from any step ends the run here after logging; no cancel is sent
                // for a coupon already opened before the failure.
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Opens the driver's communication port and returns its raw code, or 0 for an unrecognised
        /// name; PrintFiscalFCONTA only logs this value.
        /// </summary>
        public static Int32 AbrirPortaSerial(String printerName)
        {
            Int32 result = 0;

            switch (printerName)
            {
                case "EPSONFB":
                    result = BRPrinterEpson.AbrirPortaSerial();
                    break;
                case "BEMATECHFB":
                    result = BRPrinterBematech.AbrirPortaSerial();
                    break;
                case "DARUMAFB":
                    result = BRPrinterDaruma.AbrirPortaSerial();
                    break;
                case "SWEDAFB":
                    result = BRPrinterSweda.AbrirPortaSerial();
                    break;
                case "ELGINFB":
                    result = BRPrinterDaruma.AbrirPortaSerial();
                    break;
                default:
                    break;
            }

            return result;
        }

        /// <summary>
        /// Closes the driver's communication port and returns its raw code, or 0 for an
        /// unrecognised name; PrintFiscalFCONTA calls it after closing the coupon and only logs the
        /// result.
        /// </summary>
        public static Int32 FecharPortaSerial(String printerName)
        {
            Int32 result = 0;

            switch (printerName)
            {
                case "EPSONFB":
                    result = BRPrinterEpson.FecharPortaSerial();
                    break;
                case "BEMATECHFB":
                    result = BRPrinterBematech.FecharPortaSerial();
                    break;
                case "DARUMAFB":
                    result = BRPrinterDaruma.FecharPortaSerial();
                    break;
                case "SWEDAFB":
                    result = BRPrinterSweda.FecharPortaSerial();
                    break;
                case "ELGINFB":
                    result = BRPrinterDaruma.FecharPortaSerial();
                    break;
                default:
                    break;
            }

            return result;
        }

        /// <summary>
        /// Asks the driver to open the fiscal day and returns its raw code, or 0 for an
        /// unrecognised name; PrintFiscalFCONTA does not stop on a failure here.
        /// </summary>
        public static Int32 AbrirJornadaFiscal(String printerName)
        {
            Int32 result = 0;

            switch (printerName)
            {
                case "EPSONFB":
                    result = BRPrinterEpson.AbrirJornadaFiscal();
                    break;
                case "BEMATECHFB":
                    result = BRPrinterBematech.AbrirJornadaFiscal();
                    break;
                case "DARUMAFB":
                    result = BRPrinterDaruma.AbrirJornadaFiscal();
                    break;
                case "SWEDAFB":
                    result = BRPrinterSweda.AbrirJornadaFiscal();
                    break;
                case "ELGINFB":
                    result = BRPrinterDaruma.AbrirJornadaFiscal();
                    break;
                default:
                    break;
            }

            return result;
        }

        /// <summary>
        /// Opens a coupon with the customer's id, name and address, shaped differently per driver.
        /// EPSONFB gets razaoSocial cut to 40 characters and two address lines from
        /// FormatAddressEpson. BEMATECHFB gets customer.Name cut to 30 and one "address, TEL phone,
        /// mobile" line cut to 80, with the address part cut to 65. DARUMAFB gets razaoSocial uncut
        /// and the same line with limits 63 and 79. SWEDAFB gets the raw Address. Unrecognised
        /// names return 0.
        /// </summary>
        public static Int32 AbrirCupomFiscal(String printerName, String cnpj, String razaoSocial, Entity customer)
        {
            Int32 result = 0;

            switch (printerName)
            {
                case "EPSONFB":
                    String address1 = "";
                    String address2 = "";

                    // FormatAddressEpson reads customer.Address.Length, so a customer with a null
                    // Address throws here.
                    FormatAddressEpson(customer, ref address1, ref address2);

                    result = BRPrinterEpson.AbrirCupomFiscal(cnpj, Function.RemoveSpecialAccentsAndLimitString(razaoSocial, 40), address1, address2);
                    break;
                case "BEMATECHFB":
                    result = BRPrinterBematech.AbrirCupomFiscal(cnpj, Function.RemoveSpecialAccentsAndLimitString(customer.Name, 30), Function.RemoveSpecialAccentsAndLimitString(string.Format("{0}, TEL {1}, {2}", Function.RemoveSpecialAccentsAndLimitString(customer.Address, 65), customer.Phone1, customer.MobilePhone1), 80));
                    break;
                case "DARUMAFB":
                    result = BRPrinterDaruma.AbrirCupomFiscal(cnpj, razaoSocial, Function.RemoveSpecialAccentsAndLimitString(string.Format("{0}, TEL {1}, {2}", Function.RemoveSpecialAccentsAndLimitString(customer.Address, 63), customer.Phone1, customer.MobilePhone1), 79));
                    break;
                case "SWEDAFB":
                    result = BRPrinterSweda.AbrirCupomFiscal(cnpj, razaoSocial, customer.Address);
                    break;
                case "ELGINFB":
                    result = BRPrinterDaruma.AbrirPortaSerial();
                    break;
                default:
                    break;
            }

            return result;
        }

        /// <summary>
        /// Closes the open coupon and returns the driver's code, or 0 for an unrecognised name.
        /// Only the DARUMAFB and SWEDAFB drivers receive the message; EPSONFB and BEMATECHFB close
        /// without it, so the default empty message matters only for those two.
        /// </summary>
        public static Int32 FecharCupomFiscal(String printerName, String mensagem = "")
        {
            Int32 result = 0;

            switch (printerName)
            {
                case "EPSONFB":
                    result = BRPrinterEpson.FecharCupomFiscal();
                    break;
                case "BEMATECHFB":
                    result = BRPrinterBematech.FecharCupomFiscal();
                    break;
                case "DARUMAFB":
                    result = BRPrinterDaruma.FecharCupomFiscal(mensagem);
                    break;
                case "SWEDAFB":
                    result = BRPrinterSweda.FecharCupomFiscal(mensagem);
                    break;
                case "ELGINFB":
                    result = BRPrinterDaruma.AbrirPortaSerial();
                    break;
                default:
                    break;
            }

            return result;
        }

        /// <summary>
        /// Registers one sold line and returns the driver's code, or 0 for an unrecognised name.
        /// PrintFiscalFCONTA passes the line's RetailPrice as total, and taxaId is the body line's
        /// TaxId unchanged.
        /// </summary>
        public static Int32 VenderItem(String printerName, String itemId, String itemDescricao, Decimal quantidade, Decimal total, Int32 taxaId)
        {
            Int32 result = 0;

            switch (printerName)
            {
                case "EPSONFB":
                    result = BRPrinterEpson.VenderItem(itemId, itemDescricao, quantidade, total, taxaId);
                    break;
                case "BEMATECHFB":
                    result = BRPrinterBematech.VenderItem(itemId, itemDescricao, quantidade, total, taxaId);
                    break;
                case "DARUMAFB":
                    result = BRPrinterDaruma.VenderItem(itemId, itemDescricao, quantidade, total, taxaId);
                    break;
                case "SWEDAFB":
                    result = BRPrinterSweda.VenderItem(itemId, itemDescricao, quantidade, total, taxaId);
                    break;
                case "ELGINFB":
                    result = BRPrinterDaruma.AbrirPortaSerial();
                    break;
                default:
                    break;
            }

            return result;
        }

        /// <summary>
        /// Forwards an amount and direction flag to the driver's AplicarDesconto. PrintFiscalFCONTA
        /// uses it for the minimum-consumption shortfall and for the zero-valued call made for
        /// BEMATECHFB and DARUMAFB. Unrecognised names return 0.
        /// </summary>
        public static Int32 AplicarDesconto(String printerName, Decimal valor, Boolean desconto)
        {
            Int32 result = 0;

            switch (printerName)
            {
                case "EPSONFB":
                    result = BRPrinterEpson.AplicarDesconto(valor, desconto);
                    break;
                case "BEMATECHFB":
                    result = BRPrinterBematech.AplicarDesconto(valor, desconto);
                    break;
                case "DARUMAFB":
                    result = BRPrinterDaruma.AplicarDesconto(valor, desconto);
                    break;
                case "SWEDAFB":
                    result = BRPrinterSweda.AplicarDesconto(valor, desconto);
                    break;
                case "ELGINFB":
                    result = BRPrinterDaruma.AbrirPortaSerial();
                    break;
                default:
                    break;
            }

            return result;
        }

		/// <summary>
		/// Forwards an amount and direction flag to the driver's value-based adjustment;
		/// PrintFiscalFCONTA uses it only for the net discount or service amount from
		/// CalculaDesconto. The "ELGINFB" code goes through the BRPrinterEpson class. Unrecognised
		/// names return 0.
		/// </summary>
		public static Int32 AplicarDescontoValor(String printerName, Decimal valor, Boolean desconto)
		{
			Int32 result = 0;

			switch (printerName)
			{
				case "EPSONFB":
					result = BRPrinterEpson.AplicarDescontoValor(valor, desconto);
					break;
				case "BEMATECHFB":
					result = BRPrinterBematech.AplicarDescontoValor(valor, desconto);
					break;
				case "DARUMAFB":
					result = BRPrinterDaruma.AplicarDescontoValor(valor, desconto);
					break;
				case "SWEDAFB":
					result = BRPrinterSweda.AplicarDescontoValor(valor, desconto);
					break;
                case "ELGINFB":
                    result = BRPrinterEpson.AplicarDescontoValor(valor, desconto);
                    break;
                default:
					break;
			}

			return result;
		}

		/// <summary>
		/// Registers one payment with its payment type id and returns the driver's code, or 0 for
		/// an unrecognised name. PrintFiscalFCONTA always passes 0 as valorServico and the
		/// minimum-consumption shortfall as valorMinimo on every payment.
		/// </summary>
		public static Int32 EfetuarPagamento(String printerName, Int32 pagamentoId, Decimal valorRecebido, Decimal valorMinimo, Decimal valorServico)
        {
            Int32 result = 0;

            switch (printerName)
            {
                case "EPSONFB":
                    result = BRPrinterEpson.EfetuarPagamento(pagamentoId, valorRecebido, valorMinimo, valorServico);
                    break;
                case "BEMATECHFB":
                    result = BRPrinterBematech.EfetuarPagamento(pagamentoId, valorRecebido, valorMinimo, valorServico);
                    break;
                case "DARUMAFB":
                    result = BRPrinterDaruma.EfetuarPagamento(pagamentoId, valorRecebido, valorMinimo, valorServico);
                    break;
                case "SWEDAFB":
                    result = BRPrinterSweda.EfetuarPagamento(pagamentoId, valorRecebido, valorMinimo, valorServico);
                    break;
                case "ELGINFB":
                    result = BRPrinterDaruma.AbrirPortaSerial();
                    break;
                default:
                    break;
            }

            return result;
        }

        /// <summary>
        /// Sends the footer figures to the driver. EPSONFB and BEMATECHFB also receive the table
        /// number and demo lines; DARUMAFB and SWEDAFB receive only the order number, tax amount
        /// and percentage. Unrecognised names return 0.
        /// </summary>
        public static Int32 InserirNumeroPedido(String printerName, Int32 numPedido, Int32 numMesa, Decimal totalTaxes, decimal percentage, List<String> versaoDemo)
        {
            Int32 result = 0;

            switch (printerName)
            {
                case "EPSONFB":
                    result = BRPrinterEpson.InserirNumeroPedido(numPedido, numMesa, totalTaxes, percentage, versaoDemo);
                    break;
                case "BEMATECHFB":
                    result = BRPrinterBematech.InserirNumeroPedido(numPedido, numMesa, totalTaxes, percentage, versaoDemo);
                    break;
                case "DARUMAFB":
                    result = BRPrinterDaruma.InserirNumeroPedido(numPedido, totalTaxes, percentage);
                    break;
                case "SWEDAFB":
                    result = BRPrinterSweda.InserirNumeroPedido(numPedido, totalTaxes, percentage);
                    break;
                case "ELGINFB":
                    result = BRPrinterDaruma.AbrirPortaSerial();
                    break;
                default:
                    break;
            }

            return result;
        }
        
        /// <summary>
        /// Cancels the current coupon and returns the driver's code, or 0 for an unrecognised name.
        /// When FormatReturn turns that code into exactly "Sucesso" and GlobalCancelFiscalCoupon is
        /// set, the user is offered removal of the last saved document, so whether removal is
        /// offered depends on each driver's message text.
        /// </summary>
        public static Int32 CancelarCupomFiscal(String printerName)
        {
            Int32 result = 0;
            
            switch (printerName)
            {
                case "EPSONFB":
                    result = BRPrinterEpson.CancelarCupomFiscal();
                    break;
                case "BEMATECHFB":
                    result = BRPrinterBematech.CancelarCupomFiscal();
                    break;
                case "DARUMAFB":
                    result = BRPrinterDaruma.CancelarCupomFiscal();
                    break;
                case "SWEDAFB":
                    result = BRPrinterSweda.CancelarCupomFiscal();
                    break;
                case "ELGINFB":
                    result = BRPrinterDaruma.AbrirPortaSerial();
                    break;
                default:
                    break;
            }

            if (FormatReturn(printerName, result) == "Sucesso" && GlobalVars.GlobalCancelFiscalCoupon)
            {
                RemoveDocumentFromSystem();
            }

            return result;
        }

        /// <summary>
        /// Requests an X reading from the driver and returns its raw code, or 0 for an unrecognised
        /// name.
        /// </summary>
        public static Int32 LeituraX(String printerName)
        {
            Int32 result = 0;

            switch (printerName)
            {
                case "EPSONFB":
                    result = BRPrinterEpson.LeituraX();
                    break;
                case "BEMATECHFB":
                    result = BRPrinterBematech.LeituraX();
                    break;
                case "DARUMAFB":
                    result = BRPrinterDaruma.LeituraX();
                    break;
                case "SWEDAFB":
                    result = BRPrinterSweda.LeituraX();
                    break;
                case "ELGINFB":
                    result = BRPrinterDaruma.AbrirPortaSerial();
                    break;
                default:
                    break;
            }

            return result;
        }

        /// <summary>
        /// Requests a Z reduction from the driver and returns its raw code, or 0 for an
        /// unrecognised name.
        /// </summary>
        public static Int32 ReducaoZ(String printerName)
        {
            Int32 result = 0;

            switch (printerName)
            {
                case "EPSONFB":
                    result = BRPrinterEpson.ReducaoZ();
                    break;
                case "BEMATECHFB":
                    result = BRPrinterBematech.ReducaoZ();
                    break;
                case "DARUMAFB":
                    result = BRPrinterDaruma.ReducaoZ();
                    break;
                case "SWEDAFB":
                    result = BRPrinterSweda.ReducaoZ();
                    break;
                case "ELGINFB":
                    result = BRPrinterDaruma.AbrirPortaSerial();
                    break;
                default:
                    break;
            }

            return result;
        }

        /// <summary>
        /// Forwards a date range and the simple/full choice for a fiscal memory reading; returns
        /// the driver's code, or 0 for an unrecognised name.
        /// </summary>
        public static Int32 LeituraMemoriaFiscal(String printerName, DateTime dateIni, DateTime dateFim, Boolean isSimple)
        {
            Int32 result = 0;

            switch (printerName)
            {
                case "EPSONFB":
                    result = BRPrinterEpson.LeituraMemoriaFiscal(dateIni, dateFim, isSimple);
                    break;
                case "BEMATECHFB":
                    result = BRPrinterBematech.LeituraMemoriaFiscal(dateIni, dateFim, isSimple);
                    break;
                case "DARUMAFB":
                    result = BRPrinterDaruma.LeituraMemoriaFiscal(dateIni, dateFim, isSimple);
                    break;
                case "SWEDAFB":
                    result = BRPrinterSweda.LeituraMemoriaFiscal(dateIni, dateFim, isSimple);
                    break;
                case "ELGINFB":
                    result = BRPrinterDaruma.AbrirPortaSerial();
                    break;
                default:
                    break;
            }

            return result;
        }

        /// <summary>
        /// Lets the driver fill szRetorno by reference; for an unrecognised name szRetorno keeps
        /// the caller's value and 0 is returned.
        /// </summary>
        public static Int32 TotalizadoresNaoFiscais(String printerName, ref String szRetorno)
        {
            Int32 result = 0;

            switch (printerName)
            {
                case "EPSONFB":
                    result = BRPrinterEpson.TotalizadoresNaoFiscais(ref szRetorno);
                    break;
                case "BEMATECHFB":
                    result = BRPrinterBematech.TotalizadoresNaoFiscais(ref szRetorno);
                    break;
                case "DARUMAFB":
                    result = BRPrinterDaruma.TotalizadoresNaoFiscais(ref szRetorno);
                    break;
                case "SWEDAFB":
                    result = BRPrinterSweda.TotalizadoresNaoFiscais(ref szRetorno);
                    break;
                case "ELGINFB":
                    result = BRPrinterDaruma.AbrirPortaSerial();
                    break;
                default:
                    break;
            }

            return result;
        }

        /// <summary>
        /// Returns the driver's status text, or an empty string for an unrecognised name; "ELGINFB"
        /// reads it through the BRPrinterDaruma class.
        /// </summary>
        public static String EstadoImpressora(String printerName)
        {
            String result = String.Empty;

            switch (printerName)
            {
                case "EPSONFB":
                    result = BRPrinterEpson.EstadoImpressora();
                    break;
                case "BEMATECHFB":
                    result = BRPrinterBematech.EstadoImpressora();
                    break;
                case "DARUMAFB":
                    result = BRPrinterDaruma.EstadoImpressora();
                    break;
                case "SWEDAFB":
                    result = BRPrinterSweda.EstadoImpressora();
                    break;
                case "ELGINFB":
                    result = BRPrinterDaruma.EstadoImpressora();
                    break;
                default:
                    break;
            }

            return result;
        }

        /// <summary>
        /// Forwards a cash withdrawal amount, as text, to the driver and returns its code, or 0 for
        /// an unrecognised name.
        /// </summary>
        public static Int32 Sangria(String printerName, String value)
        {
            Int32 result = 0;

            switch (printerName)
            {
                case "EPSONFB":
                    result = BRPrinterEpson.Sangria(value);
                    break;
                case "BEMATECHFB":
                    result = BRPrinterBematech.Sangria(value);
                    break;
                case "DARUMAFB":
                    result = BRPrinterDaruma.Sangria(value);
                    break;
                case "SWEDAFB":
                    result = BRPrinterSweda.Sangria(value);
                    break;
                case "ELGINFB":
                    result = BRPrinterDaruma.AbrirPortaSerial();
                    break;
                default:
                    break;
            }

            return result;
        }

        /// <summary>
        /// Forwards a cash supply amount, as text, to the driver and returns its code, or 0 for an
        /// unrecognised name.
        /// </summary>
        public static Int32 Suprimento(String printerName, String value)
        {
            Int32 result = 0;

            switch (printerName)
            {
                case "EPSONFB":
                    result = BRPrinterEpson.Suprimento(value);
                    break;
                case "BEMATECHFB":
                    result = BRPrinterBematech.Suprimento(value);
                    break;
                case "DARUMAFB":
                    result = BRPrinterDaruma.Suprimento(value);
                    break;
                case "SWEDAFB":
                    result = BRPrinterSweda.Suprimento(value);
                    break;
                case "ELGINFB":
                    result = BRPrinterDaruma.AbrirPortaSerial();
                    break;
                default:
                    break;
            }

            return result;
        }

        /// <summary>
        /// Forwards a date range to the driver's NotaFiscalPaulista; the BEMATECHFB driver takes
        /// only the start date, so dateFinal has no effect there. Unrecognised names return 0.
        /// </summary>
        public static Int32 NotaFiscalPaulista(String printerName, DateTime dateInitial, DateTime dateFinal)
        {
            Int32 result = 0;

            switch (printerName)
            {
                case "EPSONFB":
                    result = BRPrinterEpson.NotaFiscalPaulista(dateInitial, dateFinal);
                    break;
                case "BEMATECHFB":
                    result = BRPrinterBematech.NotaFiscalPaulista(dateInitial);
                    break;
                case "DARUMAFB":
                    result = BRPrinterDaruma.NotaFiscalPaulista(dateInitial, dateFinal);
                    break;
                case "SWEDAFB":
                    result = BRPrinterSweda.NotaFiscalPaulista(dateInitial, dateFinal);
                    break;
                case "ELGINFB":
                    result = BRPrinterDaruma.AbrirPortaSerial();
                    break;
                default:
                    break;
            }

            return result;
        }

        /// <summary>
        /// Forwards a date range to the driver's CupomMania; as with NotaFiscalPaulista, BEMATECHFB
        /// receives only dateInitial. Unrecognised names return 0.
        /// </summary>
        public static Int32 CupomMania(String printerName, DateTime dateInitial, DateTime dateFinal)
        {
            Int32 result = 0;

            switch (printerName)
            {
                case "EPSONFB":
                    result = BRPrinterEpson.CupomMania(dateInitial, dateFinal);
                    break;
                case "BEMATECHFB":
                    result = BRPrinterBematech.CupomMania(dateInitial);
                    break;
                case "DARUMAFB":
                    result = BRPrinterDaruma.CupomMania(dateInitial, dateFinal);
                    break;
                case "SWEDAFB":
                    result = BRPrinterSweda.CupomMania(dateInitial, dateFinal);
                    break;
                case "ELGINFB":
                    result = BRPrinterDaruma.AbrirPortaSerial();
                    break;
                default:
                    break;
            }

            return result;
        }

        /// <summary>
        /// Asks the driver to open the cash drawer and returns its code, or 0 for an unrecognised
        /// name.
        /// </summary>
        public static Int32 AbrirGaveta(String printerName)
        {
            Int32 result = 0;

            switch (printerName)
            {
                case "EPSONFB":
                    result = BRPrinterEpson.AbrirGaveta();
                    break;
                case "BEMATECHFB":
                    result = BRPrinterBematech.AbrirGaveta();
                    break;
                case "DARUMAFB":
                    result = BRPrinterDaruma.AbrirGaveta();
                    break;
                case "SWEDAFB":
                    result = BRPrinterSweda.AbrirGaveta();
                    break;
                case "ELGINFB":
                    result = BRPrinterDaruma.AbrirPortaSerial();
                    break;
                default:
                    break;
            }

            return result;
        }

        /// <summary>
        /// Returns the customer data text the driver reports, or an empty string for an
        /// unrecognised name; "ELGINFB" reads through the BRPrinterDaruma class.
        /// </summary>
        public static String ObterDadosCliente(String printerName)
        {
            String result = "";

            switch (printerName)
            {
                case "EPSONFB":
                    result = BRPrinterEpson.ObterDadosCliente();
                    break;
                case "BEMATECHFB":
                    result = BRPrinterBematech.ObterDadosCliente();
                    break;
                case "DARUMAFB":
                    result = BRPrinterDaruma.ObterDadosCliente();
                    break;
                case "SWEDAFB":
                    result = BRPrinterSweda.ObterDadosCliente();
                    break;
                case "ELGINFB":
                    result = BRPrinterDaruma.ObterDadosCliente();
                    break;
                default:
                    break;
            }

            return result;
        }

        /// <summary>
        /// Asks the driver whether a Z reduction is pending, forwarding showMsg. It returns true
        /// without contacting any printer when the Brazil or fiscal-printer flags are off, and true
        /// for an unrecognised name. "ELGINFB" goes through the BRPrinterEpson class.
        /// </summary>
        public static Boolean VerificaReducaoZ(String printerName, Boolean showMsg = true)
        {
            Boolean result = true;

            if (!GlobalVars.GlobalIsBrazil) return true;
            if (!GlobalVars.GlobalFiscalPrinterBR) return true;

            switch (printerName)
            {
                case "EPSONFB":
                    result = BRPrinterEpson.VerificaReducaoZ(showMsg);
                    break;
                case "BEMATECHFB":
                    result = BRPrinterBematech.VerificaReducaoZ(showMsg);
                    break;
                case "DARUMAFB":
                    result = BRPrinterDaruma.VerificaReducaoZ(showMsg);
                    break;
                case "SWEDAFB":
                    result = BRPrinterSweda.VerificaReducaoZ(showMsg);
                    break;
                case "ELGINFB":
                    result = BRPrinterEpson.VerificaReducaoZ(showMsg);
                    break;
                default:
                    break;
            }

            return result;
        }

        /// <summary>
        /// Forwards a payment method description to be registered on the driver; returns its code,
        /// or 0 for an unrecognised name.
        /// </summary>
        public static Int32 InserirFormaPagamento(String printerName, String strPayment)
        {
            Int32 result = 0;

            switch (printerName)
            {
                case "EPSONFB":
                    result = BRPrinterEpson.InserirFormaPagamento(strPayment);
                    break;
                case "BEMATECHFB":
                    result = BRPrinterBematech.InserirFormaPagamento(strPayment);
                    break;
                case "DARUMAFB":
                    result = BRPrinterDaruma.InserirFormaPagamento(strPayment);
                    break;
                case "SWEDAFB":
                    result = BRPrinterSweda.InserirFormaPagamento(strPayment);
                    break;
                case "ELGINFB":
                    result = BRPrinterDaruma.AbrirPortaSerial();
                    break;
                default:
                    break;
            }

            return result;
        }

        /// <summary>
        /// Only the EPSONFB driver is queried; every other name, known or not, returns an empty
        /// string, which is why PrintFiscalFCONTA only records counters for EPSONFB.
        /// </summary>
        public static String ObterContadores(String printerName)
        {
            String result = "";

            switch (printerName)
            {
                case "EPSONFB":
                    result = BRPrinterEpson.ObterContadores();
                    break;
                case "BEMATECHFB":
                    break;
                case "DARUMAFB":
                    break;
                case "SWEDAFB":
                    break;
                case "ELGINFB":
                    break;
                default:
                    break;
            }

            return result;
        }

        /// <summary>
        /// Only the EPSONFB driver is queried; every other name returns 0.
        /// </summary>
        public static Decimal ObterSubtotal(String printerName)
        {
            Decimal result = 0M;

            switch (printerName)
            {
                case "EPSONFB":
                    result = BRPrinterEpson.ObterSubtotal();
                    break;
                case "BEMATECHFB":
                    break;
                case "DARUMAFB":
                    break;
                case "SWEDAFB":
                    break;
                case "ELGINFB":
                    break;
                default:
                    break;
            }

            return result;
        }

		/// <summary>
		/// Nets service tax against discount when service tax is positive,
		/// GlobalCalculateServiceTax is on and ServiceTaxType is false, returning the absolute
		/// difference. Examples: service 10 and discount 4 give 6 with desconto false; service 4
		/// and discount 10 give 6 with desconto true; equal values give 0. Otherwise a positive
		/// discount is returned with desconto true, and with neither, 0 is returned and desconto
		/// keeps the caller's value.
		/// </summary>
		private static Decimal CalculaDesconto(Decimal discountValue, Decimal serviceValue, ref bool desconto) 
        {
            decimal vlrDesconto = 0;

            if (serviceValue > 0 && GlobalVars.GlobalCalculateServiceTax && !GlobalVars.GlobalXConfigBE.ServiceTaxType)
            {
                vlrDesconto = serviceValue - discountValue;      // Service Tax means an out come
                if (vlrDesconto >= 0)
                {
                    desconto = false;      // Desconto
                }
                else
                {
                    // Flipping the sign keeps the returned amount positive; the direction is
                    // carried only by desconto.
                    vlrDesconto *= decimal.MinusOne;
                    desconto = true;
                }
			}
            else if(discountValue > 0)
            {
                vlrDesconto = discountValue;
                desconto = true;  // Acrescimo
			}

            return vlrDesconto;
        }

		/// <summary>
		/// Returns three footer lines: empty strings outside demo mode, or a warning banner whose
		/// indentation and border width depend on the driver. In demo mode a driver name outside
		/// the five known codes leaves the list empty.
		/// </summary>
		private static List<String> GetTextDemoVersion(string printerName)
		{
			List<String> strVersaoDemo = new List<string>();

			//Carrega versão DEMO
			if (!SolroMex.IsDemo)
			{
				strVersaoDemo.Add("");
				strVersaoDemo.Add("");
				strVersaoDemo.Add("");
			}
			else
			{
				if (printerName.Equals("EPSONFB"))
				{
					strVersaoDemo.Add("      *** AVISO! ESTE APLICATIVO ENCONTRA-SE EM ***");
					strVersaoDemo.Add("      *** MODO DEMONSTRACAO. NAO PODE SER USADO ***");
					strVersaoDemo.Add("      *** EM FINS COMERCIAIS. POSVENDOR.EXAMPLE ***");
				}
				if (printerName.Equals("BEMATECHFB"))
				{
					strVersaoDemo.Add("    * AVISO! ESTE APLICATIVO ENCONTRA-SE EM *");
					strVersaoDemo.Add("    * MODO DEMONSTRACAO. NAO PODE SER USADO *");
					strVersaoDemo.Add("    * EM FINS COMERCIAIS. POSVENDOR.EXAMPLE *");
				}
				if (printerName.Equals("DARUMAFB"))
				{
					strVersaoDemo.Add("    * AVISO! ESTE APLICATIVO ENCONTRA-SE EM *");
					strVersaoDemo.Add("    * MODO DEMONSTRACAO. NAO PODE SER USADO *");
					strVersaoDemo.Add("    * EM FINS COMERCIAIS. POSVENDOR.EXAMPLE *");
				}
				if (printerName.Equals("SWEDAFB"))
				{
					strVersaoDemo.Add("   * AVISO! ESTE APLICATIVO ENCONTRA-SE EM *");
					strVersaoDemo.Add("   * MODO DEMONSTRACAO. NAO PODE SER USADO *");
					strVersaoDemo.Add("   * EM FINS COMERCIAIS. POSVENDOR.EXAMPLE *");
				}
                if (printerName.Equals("ELGINFB"))
                {
                    strVersaoDemo.Add("    * AVISO! ESTE APLICATIVO ENCONTRA-SE EM *");
                    strVersaoDemo.Add("    * MODO DEMONSTRACAO. NAO PODE SER USADO *");
                    strVersaoDemo.Add("    * EM FINS COMERCIAIS. POSVENDOR.EXAMPLE *");
                }
            }

			return strVersaoDemo;
		}

		/// <summary>
		/// Splits the customer's address into two lines for the EPSONFB coupon. Over 40 characters,
		/// the first 40 go to address1 and the rest, trimmed to 20 and followed by the phone text
		/// when a phone exists, goes to address2, capped at 39. Example: a 50-character address
		/// puts its last 10 characters at the start of address2. Shorter addresses go whole into
		/// address1, with only "TEL" and "CEL" parts in address2.
		/// </summary>
		private static void FormatAddressEpson(Entity customer, ref String address1, ref String address2)
		{
			if (customer.Address.Length > 40)
			{
				address1 = Function.RemoveSpecialAccentsAndLimitString(customer.Address.Substring(0, 40), 40);
				// Either phone being present adds both phone fields; an empty one still
				// contributes its leading text and space.
				if (!String.IsNullOrEmpty(customer.Phone1) || !String.IsNullOrEmpty(customer.MobilePhone1))
				{
					String tmpAddress = customer.Address.Substring(40, customer.Address.Length - 40);

					if (tmpAddress.Length > 20)
						address2 = Function.RemoveSpecialAccentsAndLimitString(tmpAddress, 20);
					else
						address2 = tmpAddress;

					address2 += " TEL " + customer.Phone1;
					address2 += " " + customer.MobilePhone1;
					// Se CPF ou CNPJ a string enviada para a Impressora 
					// nao poderá passar de 39 caracteres
					address2 = Function.RemoveSpecialAccentsAndLimitString(address2, 39);
				}
				else
					address2 = Function.RemoveSpecialAccentsAndLimitString(customer.Address.Substring(40, customer.Address.Length - 40), 39);
			}
			else
			{
				address1 = Function.RemoveSpecialAccentsAndLimitString(customer.Address, 40);
				// address2 is appended to, not assigned, so it builds on whatever the caller
				// passed in; AbrirCupomFiscal passes an empty string.
				address2 += !String.IsNullOrEmpty(customer.Phone1) ? "TEL " + customer.Phone1 : "";
				address2 += !String.IsNullOrEmpty(customer.MobilePhone1) ? " CEL " + customer.MobilePhone1 : "";
				// Se CPF ou CNPJ a string enviada para a Impressora 
				// nao poderá passar de 39 caracteres
				address2 = Function.RemoveSpecialAccentsAndLimitString(address2, 39);
			}
		}

        /// <summary>
        /// Returns true without checks when the Brazil or fiscal-printer flags are off or manual
        /// payment is on. Otherwise it needs the header's payment description in ListPaymentECF and
        /// every body line's tax description in ListTaxesECF, compared by exact string equality. A
        /// null list, a missing entry or any exception is logged and returns false; the messages
        /// are only written to the log, not shown.
        /// </summary>
        public static Boolean ValidatePaymentAndTaxes(DocumentHeaderBE headerBE, List<DocumentBodyBE> listBodyBE)
        {
            Boolean paymentValid = true; 
            
            Boolean taxValid = true;

            if (!GlobalVars.GlobalIsBrazil) return true;
            if (!GlobalVars.GlobalFiscalPrinterBR) return true;

            if (GlobalVars.GlobalGetManualPaymentBR) return true;

            if (GlobalVars.ListPaymentECF == null)
            {
                Log.Write("Impressora Fiscal: GlobalVars.ListPaymentECF = null");
                return false;
            }

            if (GlobalVars.ListTaxesECF == null)
            {
                Log.Write("Impressora Fiscal: GlobalVars.ListTaxesECF = null");
                return false;
            }

            try
            {
                if (GlobalVars.ListPaymentECF.Find(p => p.Description == Function.GetPaymentDescription(headerBE.PaymentType)) == null)
                    paymentValid = false;

                foreach (DocumentBodyBE body in listBodyBE)
                {
                    // Once one tax is missing, the taxValid test short-circuits, so later lines
                    // skip the lookup.
                    if(taxValid && GlobalVars.ListTaxesECF.Find(t => t.Description == Function.GetTaxDescription(body.TaxId)) == null)
                        taxValid = false;
                }

				String txt = "";
                if (!paymentValid && !taxValid)
                    txt = "Modo de Pagamento e Alíquotas não cadastrados. O Fecho de Conta foi realizado mas não será impresso na Impressora Fiscal.";
                else if (!paymentValid)
                    txt = "Modo de Pagamento não cadastrado. O Fecho de Conta foi realizado mas não será impresso na Impressora Fiscal";
                else if (!taxValid)
                    txt = "Alíquotas não cadastradas. O Fecho de Conta foi realizado mas não será impresso na Impressora Fiscal.";

                if (!String.IsNullOrEmpty(txt))
                {
                    Log.Write("Impressora Fiscal:" + txt);
                    return false;
                }
                else
                    return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }

        /// <summary>
        /// Returns receipt text from reciboCC.dok for a document whose payment type has
        /// SendToCheckingAccount set, in Brazil mode; otherwise an empty string. Blank layout lines
        /// become two spaces and a newline. A missing file returns an error sentence in place of
        /// receipt text, which the caller receives as a normal string.
        /// </summary>
        public static String PrintVoucherAccount(DocumentHeaderBE docHeaderBE)
        {
            // The payment-type lookup runs before the Brazil flag is tested, so
            // GlobalListPaymentType must be non-null even outside Brazil.
            if (GlobalVars.GlobalListPaymentType.Find(l => l.SendToCheckingAccount && l.Id == docHeaderBE.PaymentType) == null||!GlobalVars.GlobalIsBrazil) return "";

            if (File.Exists(Constant.PathDocLayout + "reciboCC.dok"))
            {
                using (StreamReader streamR = new StreamReader(Constant.PathDocLayout + "reciboCC.dok", System.Text.Encoding.UTF8))
                {
                    String toPrint = "";
                    String tmpRegPrinter;

                    while ((tmpRegPrinter = streamR.ReadLine()) != null)
                    {
                        if (String.IsNullOrEmpty(tmpRegPrinter))
                            toPrint += "  \n";
                        else
                            toPrint += tmpRegPrinter + "\n";
                    }

                    toPrint = toPrint.Replace("<<DATE>>", docHeaderBE.CreationDate.ToString("dd/MM/yyyy HH:mm:ss"));

                    // Find returns null when no employee matches CreationUserId, and reading Name
                    // then throws NullReferenceException, which this method does not catch.
                    toPrint = toPrint.Replace("<<EMPLOYEE>>", GlobalVars.GlobalListEmployee.Find(e => e.Id == docHeaderBE.CreationUserId).Name);
                    toPrint = toPrint.Replace("<<CUSTOMER>>", docHeaderBE.EntityDescription);
                    toPrint = toPrint.Replace("<<CUSTOMER_NUMBER>>", docHeaderBE.EntityKeyId);
                    toPrint = toPrint.Replace("<<CONSUMPTION>>", docHeaderBE.Total.ToString("0.00"));
                    // When no entity has the document's key, the <<CURRENT_BALANCE>> placeholder
                    // stays in the returned text.
                    Entity entity = GlobalVars.GlobalListEntity.Find(l => l.KeyId == docHeaderBE.EntityKeyId);
                    if (entity != null)
                        toPrint = toPrint.Replace("<<CURRENT_BALANCE>>", entity.Balance.ToString("0.00"));

                    return toPrint;
                }
            }
            else
                return "Esta faltando o arquivo 'reciboCC.dok' na pasta doclayout. Consulte o suporte tecnico.";
        }

        /// <summary>
        /// Builds free-pass text from free_pass.dok, only when PrintFreePass is configured and
        /// MainWindow.PCONSUMO_FLAG is set. Lines are read as in PrintVoucherAccount, and the
        /// customer name comes from GlobalVars.GlobalCustomer rather than the document.
        /// </summary>
        public static String PrintFreePass(DocumentHeaderBE docHeaderBE)
        {
            if (!GlobalVars.GlobalXConfigBE.PrintFreePass || !MainWindow.PCONSUMO_FLAG)
                return "";

            if (File.Exists(Constant.PathDocLayout + "free_pass.dok"))
            {
                using (StreamReader streamR = new StreamReader(Constant.PathDocLayout + "free_pass.dok", System.Text.Encoding.UTF8))
                {
                    String toPrint = "";
                    String tmpRegPrinter;

                    while ((tmpRegPrinter = streamR.ReadLine()) != null)
                    {
                        if (String.IsNullOrEmpty(tmpRegPrinter))
                            toPrint += "  \n";
                        else
                            toPrint += tmpRegPrinter + "\n";
                    }

                    toPrint = toPrint.Replace("<<DATE>>", docHeaderBE.CreationDate.ToString("dd/MM/yyyy HH:mm:ss"));
                    toPrint = toPrint.Replace("<<CUSTOMER>>", GlobalVars.GlobalCustomer.Name);
                    toPrint = toPrint.Replace("<<TOTAL>>", docHeaderBE.Total.ToString("0.00"));

                    return toPrint;
                }
            }
            else
                return "Esta faltando o arquivo 'free_pass.dok' na pasta doclayout. Consulte o suporte tecnico.";
        }

        /// <summary>
        /// Turns a driver return code into text using each driver class's own decoder. "ELGINFB"
        /// has no decoder: code 1 gives "Sucesso", any other code gives an error. Unrecognised
        /// names give "[code] Erro"; for example FormatReturn("ELGINFB", 0) returns "[0] Erro".
        /// </summary>
        public static String FormatReturn(String printerName, Int32 result)
		{
			if (printerName.Equals("EPSONFB"))
				return BRPrinterEpson.GetReturnDll(result,"").PrinterState;
			else if (printerName.Equals("BEMATECHFB"))
				return BRPrinterBematech.Analisa_iRetorno(result);
			else if (printerName.Equals("DARUMAFB"))
				return BRPrinterDaruma.DarumaFramework_Mostrar_Retorno(result);
			else if (printerName.Equals("SWEDAFB"))
				return BRPrinterSweda.Analisa_Retorno_Dll(result);
            else if (printerName.Equals("ELGINFB") && result == 1)
                return "Sucesso";

			return "[" + result + "] Erro";
		}
        
        /// <summary>
        /// Takes the last document header id, asks the user to confirm removal, and on Yes copies
        /// every body line, marked deleted with the current time, into DocBodysCanceled and the
        /// header into DocHeadersCanceled. It then deletes the document from the live tables,
        /// removes its checking-account rows and adds its total back to the customer's balance.
        /// GlobalCancelFiscalCoupon is cleared when the document is found, whether the answer was
        /// Yes or No.
        /// </summary>
        private static void RemoveDocumentFromSystem()
        {
            var docToDelete = new DocumentHeaderBE();
            var docIdToDelete = DocumentHeaderBO.GetInstance().GetLastDocumentHeaderId();
            docToDelete = new DocumentHeaderProvider().Get(docIdToDelete, "DocumentsHeaders");
            SalesDocumentProvider salesDocumentBO = new SalesDocumentProvider();

            if (docToDelete != null)
            {
                // The question shows the document's date and total; any answer other than Yes
                // leaves the database unchanged.
                if (MessageDG.ShowQuestionYesNo(ItemsSelectionWT.GetInstance().mainWindow, "Fatura Cancelada", "A última fatura emitida pela Impressora Fiscal foi cancelada. Deseja removê-la do sistema ?" + "\n" + "Data: " + docToDelete.CreationDate.ToString("dd/MM/yyyy HH:mm") + "\nValor: " + docToDelete.Total.ToString("0.00")) == MessageDG.MessageResponse.Yes)
                {
                    List<DocumentBodyBE> listDocBodys = new List<DocumentBodyBE>();
                    listDocBodys = salesDocumentBO.GetAllDocumentBodyOf(docToDelete.DocumentTypeId, docToDelete.SerieId, docToDelete.Number, "DocumentsBodys");
                    foreach (DocumentBodyBE item in listDocBodys)
                    {
                        item.Deleted = true;
                        item.DeletedDate = DateTime.Now;
                        salesDocumentBO.DocumentBodyInsert(item, "DocBodysCanceled");
                    }

                    docToDelete.Deleted = true;
                    DocumentHeaderBO.GetInstance().DbInsert(docToDelete, "DocHeadersCanceled");

                    // DeleteAllDocumentsOfNumber is called on the body business object for both
                    // the header and body tables, matching on document type, series and number.
                    DocumentBodyBO.GetInstance().DeleteAllDocumentsOfNumber("DocumentsHeaders", docToDelete.DocumentTypeId, docToDelete.SerieId, docToDelete.Number);
                    DocumentBodyBO.GetInstance().DeleteAllDocumentsOfNumber("DocumentsBodys", docToDelete.DocumentTypeId, docToDelete.SerieId, docToDelete.Number);

                    // One command runs two statements: removing the document's checking-account
                    // movements, then crediting its total back to the entity with EntityType 0 and
                    // the document's key.
                    String sql = "delete from CheckingAccountCustomers Where DocumentTypeId = <<DOCUMENTTYPEID>> and SerieId = <<SERIEID>> and DocNumber = <<DOCNUMBER>>;" +
                                 "update Entities set balance = (balance + <<TOTAL>>) where keyid = '<<KEYID>>' and EntityType=0;";

                    sql = sql.Replace("<<DOCUMENTTYPEID>>", docToDelete.DocumentTypeId.ToString());
                    sql = sql.Replace("<<SERIEID>>", docToDelete.SerieId.ToString());
                    sql = sql.Replace("<<DOCNUMBER>>", docToDelete.Number.ToString());
                    // The total is formatted with two decimals and any comma turned into a point,
                    // so the SQL number literal uses a point even under a culture with comma
                    // decimals.
                    sql = sql.Replace("<<TOTAL>>", docToDelete.Total.ToString("0.00").Replace(",", "."));
                    // Backslashes and single quotes in the key are doubled before it goes inside
                    // the quoted literal; a null key makes Replace remove the placeholder, leaving
                    // keyid = ''.
                    sql = sql.Replace("<<KEYID>>", docToDelete.EntityKeyId?.Replace("\\", "\\\\").Replace("'", "''"));
                    Db.CurrentDatabase.ExecuteCommand(sql);
                    
                    MessageDG.ShowSuccess(ItemsSelectionWT.GetInstance().mainWindow, "Sucesso", "A última fatura emitida foi removida do sistema.");
                }

                GlobalVars.GlobalCancelFiscalCoupon = false;
            }
            else
            {
                // When the header is not found, only this error is shown and
                // GlobalCancelFiscalCoupon keeps its value.
                MessageDG.ShowError((Gtk.Window)ItemsSelectionWT.GetInstance().mainWindow, "Erro", "Não foi encontrado o documento no sistema.");
            }
        }

        /// <summary>
        /// Rescales a ratio or percentage by range: above 1000 divide by 100, above 100 divide by
        /// 10, strictly between 1 and 10 multiply by 10, strictly between 0 and 1 multiply by 100.
        /// Zero, exactly 1, 10 through 100 and negatives pass through. Examples: 0.1345 becomes
        /// 13.45, 5.2 becomes 52, 250 becomes 25, and exactly 1000 becomes 100.
        /// </summary>
        private static Decimal GetCurrectTaxPercent(Decimal taxPercent)
		{
			if (taxPercent > 1000)
				taxPercent /= 100;
			else if (taxPercent > 100)
				taxPercent /= 10;
			else if (taxPercent > 1 && taxPercent < 10)
				taxPercent *= 10;
			else if (taxPercent > 0 && taxPercent < 1)
				taxPercent *= 100;
			else if (taxPercent > 0 && taxPercent < 0.1M)
				taxPercent *= 1000;

			return taxPercent;
		}

		/// <summary>
		/// Appends one semicolon-separated line to "[BR] Dados Fiscais.csv" under Constant.PathXml:
		/// today's date, the VAT or "NAO INFORMADO" when empty, the COO text and the subtotal with
		/// a comma decimal. The StreamWriter opens in append mode, so the file is created on first
		/// use and grows by one line per call.
		/// </summary>
		private static void GravaDadosCupom(String VAT, String COO, Decimal SUBTOTAL)
		{
			if (String.IsNullOrEmpty(VAT))
				VAT = "NAO INFORMADO";

			//Grava dados do VAT, COO e em seguida o Total dos Itens
			StreamWriter Writer = new StreamWriter(Constant.PathXml + "[BR] Dados Fiscais.csv", true);
			String cupom = DateTime.Now.ToString("dd/MM/yyyy") + ";" + VAT + ";" + COO + ";" + SUBTOTAL.ToString("0.00").Replace(".", ",");

			Writer.WriteLine(cupom);
			Writer.Close();
		}

        /// <summary>
        /// Builds the same approximate-tax text as the coupon footer, but sums over every body line
        /// whatever its sign and divides by the header's Total instead of the pre-discount item
        /// sum. Example: one line with Total 100.00 at 13.45% on a 100.00 header gives 13.45 and a
        /// ratio of 0.1345, printed as "Val Aprox Tributos R$13,45 (13,45%) Fonte: IBPT".
        /// </summary>
        public static String CalculateLaw12741(List<DocumentBodyBE> docList, DocumentHeaderBE docHeader)
        {
            decimal vlrAproxTributo = 0;

            foreach (DocumentBodyBE doc in docList)
            {
                var item = GlobalVars.GlobalListItemBE.Find(i => { return i.KeyId == doc.ItemKeyId; });

                NcmBE ncm = item == null ? null : GlobalVars.GlobalListNcmBE?.Find(l => { return l.Code == item.NcmCode; });
                if (ncm != null)
                {
                    decimal percentageTax = item.NcmRegion == 0 ? ncm.NationalTax : ncm.ImportedTax;
                    vlrAproxTributo += doc.Total * percentageTax / 100;
                }
                else
                    vlrAproxTributo += 0;
            }

            // A zero or negative header total gives a percentage of 0 instead of a division by
            // zero.
            decimal percentage = GetCurrectTaxPercent(docHeader.Total <= 0 ? 0 : vlrAproxTributo / docHeader.Total);
            return string.Format("Val Aprox Tributos R${0} ({1}%) Fonte: IBPT", vlrAproxTributo.ToString("0.00").Replace(".", ","), percentage.ToString("0.00").Replace(".", ","));
        }      
    }
}
