// Stand-in for the Brazilian fiscal printers (ECF) of Daruma, Bematech and Sweda. On the POS these
// classes drive the printer through its maker's native Windows library; here each one is a plain
// printer kept in memory: its port, fiscal day, the open coupon (items, discount, payments), the
// payment forms programmed on it (its aliquots are the POS's taxes) and its totals. What the
// printer would print (coupons, readings, reductions, reports) is appended to its tape file in
// Constant.PathECF. Success is 1, as their libraries answer; a refused command gives -1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace XRest
{
    internal class BRFiscalPrinterStandIn
    {
        private const int Ok = 1;
        private const int Refused = -1;

        private readonly string _name;
        private readonly List<string> _paymentForms = new List<string>();
        private bool _portOpen;
        private bool _dayOpen;
        private bool _reducedToday;
        private DateTime _dayDate;
        private bool _couponOpen;
        private decimal _subtotal;
        private decimal _adjustment;
        private decimal _paid;
        private decimal _lastCouponTotal;
        private int _couponNumber;
        private int _reductions;
        private decimal _daySales;
        private decimal _cashIn;
        private decimal _cashOut;
        private string _owner = string.Empty;

        public BRFiscalPrinterStandIn(string name)
        {
            _name = name;
        }

        private int Result(bool accepted) => accepted ? Ok : Refused;

        private void Print(string text)
        {
            Directory.CreateDirectory(Constant.PathECF);
            File.AppendAllText(Path.Combine(Constant.PathECF, _name + ".tape"), text + "\n");
        }

        public bool PrinterToECF(string text)
        {
            if (!_portOpen)
                return false;
            Print(text);
            return true;
        }

        public int OpenPort() { _portOpen = true; return Ok; }

        public int ClosePort() { _portOpen = false; return Ok; }

        public int OpenDay()
        {
            if (!_portOpen || (_reducedToday && _dayDate == DateTime.Today))
                return Refused;
            if (!_dayOpen)
            {
                _dayOpen = true;
                _dayDate = DateTime.Today;
                _reducedToday = false;
            }
            return Ok;
        }

        public int OpenCoupon(string vat, string name, string address)
        {
            if (!_portOpen || _couponOpen || OpenDay() != Ok)
                return Refused;
            _couponOpen = true;
            _subtotal = _adjustment = _paid = 0;
            _owner = vat ?? string.Empty;
            Print("CUPOM FISCAL " + (_couponNumber + 1) + "\n" + vat + " " + name + "\n" + address);
            return Ok;
        }

        public int SellItem(string itemId, string description, decimal quantity, decimal price, int taxId)
        {
            if (!_couponOpen || _paid > 0 || quantity <= 0 || price < 0)
                return Refused;
            decimal total = Math.Round(quantity * price, 2, MidpointRounding.AwayFromZero);
            _subtotal += total;
            Print(string.Format("{0} {1} {2:0.###} x {3:0.00} T{4} {5:0.00}", itemId, description, quantity, price, taxId, total));
            return Ok;
        }

        /// <summary>A discount (or, when it is not one, a surcharge) in percent or in value on the subtotal.</summary>
        public int Adjust(decimal amount, bool discount, bool percent)
        {
            if (!_couponOpen || _paid > 0 || amount < 0)
                return Refused;
            decimal value = percent ? Math.Round(_subtotal * amount / 100m, 2, MidpointRounding.AwayFromZero) : amount;
            _adjustment += discount ? -value : value;
            Print((discount ? "DESCONTO " : "ACRESCIMO ") + value.ToString("0.00"));
            return Ok;
        }

        public int Pay(int paymentId, decimal amount)
        {
            if (!_couponOpen || amount <= 0)
                return Refused;
            _paid += amount;
            Print("PAGAMENTO " + paymentId + " " + amount.ToString("0.00"));
            return Ok;
        }

        public int OrderNumber(int order, decimal taxes, decimal percentage)
        {
            if (!_couponOpen)
                return Refused;
            Print(string.Format("PEDIDO {0} TRIBUTOS {1:0.00} ({2:0.00}%)", order, taxes, percentage));
            return Ok;
        }

        public int CloseCoupon(string message)
        {
            decimal total = _subtotal + _adjustment;
            if (!_couponOpen || _paid < total)
                return Refused;
            _couponOpen = false;
            _couponNumber++;
            _daySales += total;
            _lastCouponTotal = total;
            Print(string.Format("TOTAL {0:0.00} TROCO {1:0.00}\n{2}", total, _paid - total, message));
            return Ok;
        }

        /// <summary>Cancels the open coupon, or else the last one closed.</summary>
        public int CancelCoupon()
        {
            if (!_portOpen || (!_couponOpen && _couponNumber == 0))
                return Refused;
            if (!_couponOpen)
            {
                _daySales -= _lastCouponTotal;
                _lastCouponTotal = 0;
            }
            _couponOpen = false;
            Print("CUPOM CANCELADO");
            return Ok;
        }

        public int ReadingX()
        {
            if (!_portOpen)
                return Refused;
            Print(Totals("LEITURA X"));
            return Ok;
        }

        public int ReductionZ()
        {
            if (!_portOpen || _couponOpen)
                return Refused;
            Print(Totals("REDUCAO Z " + (_reductions + 1)));
            _reductions++;
            _dayOpen = false;
            _reducedToday = true;
            _dayDate = DateTime.Today;
            _daySales = _cashIn = _cashOut = 0;
            return Ok;
        }

        private string Totals(string title)
        {
            return string.Format("{0}\nVENDAS {1:0.00}\nSUPRIMENTO {2:0.00}\nSANGRIA {3:0.00}\nCUPONS {4}", title, _daySales, _cashIn, _cashOut, _couponNumber);
        }

        public int FiscalMemory(DateTime start, DateTime end, bool simple)
        {
            if (!_portOpen)
                return Refused;
            Print(string.Format("LEITURA MEMORIA FISCAL {0} {1:dd/MM/yyyy} A {2:dd/MM/yyyy}\nREDUCOES {3}", simple ? "SIMPLIFICADA" : "COMPLETA", start, end, _reductions));
            return Ok;
        }

        /// <summary>A file of the period's fiscal data (for the state's consumer programs) in Constant.PathECF.</summary>
        public int Report(string name, DateTime start, DateTime end)
        {
            Directory.CreateDirectory(Constant.PathECF);
            File.WriteAllText(Path.Combine(Constant.PathECF, name + "_" + _name), string.Format("{0:yyyyMMdd}|{1:yyyyMMdd}|{2}|{3:0.00}\n", start, end, _couponNumber, _daySales));
            return Ok;
        }

        public string NonFiscalTotals()
        {
            return string.Format("SUPRIMENTO {0:0.00}|SANGRIA {1:0.00}", _cashIn, _cashOut);
        }

        public string State()
        {
            return string.Format("Porta: {0}\nJornada: {1}\nCupom: {2}\nReducoes Z: {3}", _portOpen ? "aberta" : "fechada", _dayOpen ? "aberta" : "fechada", _couponOpen ? "aberto" : "fechado", _reductions);
        }

        public int CashMovement(string value, bool cashIn)
        {
            decimal amount = StringUtils.StringToDecimal(value);
            if (!_portOpen || _couponOpen || amount <= 0)
                return Refused;
            if (cashIn) _cashIn += amount; else _cashOut += amount;
            Print((cashIn ? "SUPRIMENTO " : "SANGRIA ") + amount.ToString("0.00"));
            return Ok;
        }

        public int OpenDrawer() { return Result(_portOpen); }

        /// <summary>The CNPJ of the last coupon's customer.</summary>
        public string Owner() { return _owner; }

        /// <summary>True while coupons may be issued: no reduction Z is due for an earlier day nor was made today.</summary>
        public bool CanSell(bool showMsg)
        {
            bool pending = _dayOpen && _dayDate < DateTime.Today;
            bool done = _reducedToday && _dayDate == DateTime.Today;
            if ((pending || done) && showMsg)
                Log.Write("[Fiscal] " + _name + (pending ? ": Redução Z pendente." : ": A Redução Z já foi executada."));
            return !pending && !done;
        }

        public int AddPaymentForm(string description)
        {
            if (string.IsNullOrWhiteSpace(description) || _paymentForms.Contains(description.Trim()))
                return Refused;
            _paymentForms.Add(description.Trim());
            return Ok;
        }

        public List<PaymentTypeBE> PaymentForms()
        {
            return _paymentForms.Select((d, i) => new PaymentTypeBE { Id = i + 1, Description = d, RequiresExchange = false }).ToList();
        }

        public List<XConfigTaxesBE> Taxes()
        {
            return GlobalVars.GlobalListTaxes?.ToList() ?? new List<XConfigTaxesBE>();
        }

        public static string ReturnText(int result)
        {
            return result == Ok ? "Sucesso" : "[" + result + "] Erro";
        }
    }

    public static class BRPrinterDaruma
    {
        private static readonly BRFiscalPrinterStandIn Printer = new BRFiscalPrinterStandIn("DARUMA");
        private static int _lastResult = 1;

        private static int Last(int result) { _lastResult = result; return result; }

        public static bool PrinterToECF(string stringToPrint) => Printer.PrinterToECF(stringToPrint);
        public static int AbrirPortaSerial() => Last(Printer.OpenPort());
        public static int FecharPortaSerial() => Last(Printer.ClosePort());
        public static int AbrirJornadaFiscal() => Last(Printer.OpenDay());
        public static int AbrirCupomFiscal(string cnpj, string razaoSocial, string address) => Last(Printer.OpenCoupon(cnpj, razaoSocial, address));
        public static int FecharCupomFiscal(string mensagem) => Last(Printer.CloseCoupon(mensagem));
        public static int VenderItem(string itemId, string itemDescricao, decimal quantidade, decimal total, int taxaId) => Last(Printer.SellItem(itemId, itemDescricao, quantidade, total, taxaId));
        public static int AplicarDesconto(decimal valor, bool desconto) => Last(Printer.Adjust(valor, desconto, true));
        public static int AplicarDescontoValor(decimal valor, bool desconto) => Last(Printer.Adjust(valor, desconto, false));
        public static int EfetuarPagamento(int pagamentoId, decimal valorRecebido, decimal valorMinimo, decimal valorServico) => Last(Printer.Pay(pagamentoId, valorRecebido));
        public static int InserirNumeroPedido(int numPedido, decimal totalTaxes, decimal percentage) => Last(Printer.OrderNumber(numPedido, totalTaxes, percentage));
        public static int CancelarCupomFiscal() => Last(Printer.CancelCoupon());
        public static int LeituraX() => Last(Printer.ReadingX());
        public static int ReducaoZ() => Last(Printer.ReductionZ());
        public static int LeituraMemoriaFiscal(DateTime dateIni, DateTime dateFim, bool isSimple) => Last(Printer.FiscalMemory(dateIni, dateFim, isSimple));
        public static int TotalizadoresNaoFiscais(ref string szRetorno) { szRetorno = Printer.NonFiscalTotals(); return Last(1); }
        public static string EstadoImpressora() => Printer.State();
        public static int Sangria(string value) => Last(Printer.CashMovement(value, false));
        public static int Suprimento(string value) => Last(Printer.CashMovement(value, true));
        public static int NotaFiscalPaulista(DateTime dateInitial, DateTime dateFinal) => Last(Printer.Report("NFPaulista", dateInitial, dateFinal));
        public static int CupomMania(DateTime dateInitial, DateTime dateFinal) => Last(Printer.Report("CupomMania", dateInitial, dateFinal));
        public static int AbrirGaveta() => Last(Printer.OpenDrawer());
        public static string ObterDadosCliente() => Printer.Owner();
        public static bool VerificaReducaoZ(bool showMsg) => Printer.CanSell(showMsg);
        public static int InserirFormaPagamento(string strPayment) => Last(Printer.AddPaymentForm(strPayment));
        public static List<PaymentTypeBE> GetPaymentMethods(Gtk.Dialog menuFiscalDg) => Printer.PaymentForms();
        public static List<XConfigTaxesBE> GetTaxes() => Printer.Taxes();

        /// <summary>The error and warning of the last command (0 when it succeeded).</summary>
        public static int rStatusUltimoCmdInt_ECF_Daruma(ref int iErro, ref int iAviso)
        {
            iErro = _lastResult == 1 ? 0 : -_lastResult;
            iAviso = 0;
            return 1;
        }

        public static string DarumaFramework_Mostrar_Retorno(int result) => BRFiscalPrinterStandIn.ReturnText(result);
    }

    public static class BRPrinterBematech
    {
        private static readonly BRFiscalPrinterStandIn Printer = new BRFiscalPrinterStandIn("BEMATECH");

        public static bool PrinterToECF(string stringToPrint) => Printer.PrinterToECF(stringToPrint);
        public static int AbrirPortaSerial() => Printer.OpenPort();
        public static int FecharPortaSerial() => Printer.ClosePort();
        public static int AbrirJornadaFiscal() => Printer.OpenDay();
        public static int AbrirCupomFiscal(string cnpj, string nome, string endereco) => Printer.OpenCoupon(cnpj, nome, endereco);
        public static int FecharCupomFiscal() => Printer.CloseCoupon(string.Empty);
        public static int VenderItem(string itemId, string itemDescricao, decimal quantidade, decimal total, int taxaId) => Printer.SellItem(itemId, itemDescricao, quantidade, total, taxaId);
        public static int AplicarDesconto(decimal valor, bool desconto) => Printer.Adjust(valor, desconto, true);
        public static int AplicarDescontoValor(decimal valor, bool desconto) => Printer.Adjust(valor, desconto, false);
        public static int EfetuarPagamento(int pagamentoId, decimal valorRecebido, decimal valorMinimo, decimal valorServico) => Printer.Pay(pagamentoId, valorRecebido);
        public static int InserirNumeroPedido(int numPedido, int numMesa, decimal totalTaxes, decimal percentage, List<string> versaoDemo) => Printer.OrderNumber(numPedido, totalTaxes, percentage);
        public static int CancelarCupomFiscal() => Printer.CancelCoupon();
        public static int LeituraX() => Printer.ReadingX();
        public static int ReducaoZ() => Printer.ReductionZ();
        public static int LeituraMemoriaFiscal(DateTime dateIni, DateTime dateFim, bool isSimple) => Printer.FiscalMemory(dateIni, dateFim, isSimple);
        public static int TotalizadoresNaoFiscais(ref string szRetorno) { szRetorno = Printer.NonFiscalTotals(); return 1; }
        public static string EstadoImpressora() => Printer.State();
        public static int Sangria(string value) => Printer.CashMovement(value, false);
        public static int Suprimento(string value) => Printer.CashMovement(value, true);
        public static int NotaFiscalPaulista(DateTime date) => Printer.Report("NFPaulista", date, date);
        public static int CupomMania(DateTime date) => Printer.Report("CupomMania", date, date);
        public static int AbrirGaveta() => Printer.OpenDrawer();
        public static string ObterDadosCliente() => Printer.Owner();
        public static bool VerificaReducaoZ(bool showMsg) => Printer.CanSell(showMsg);
        public static int InserirFormaPagamento(string strPayment) => Printer.AddPaymentForm(strPayment);
        public static List<PaymentTypeBE> GetPaymentMethods(Gtk.Dialog menuFiscalDg) => Printer.PaymentForms();
        public static List<XConfigTaxesBE> GetTaxes() => Printer.Taxes();
        public static string Analisa_iRetorno(int result) => BRFiscalPrinterStandIn.ReturnText(result);
    }

    public static class BRPrinterSweda
    {
        private static readonly BRFiscalPrinterStandIn Printer = new BRFiscalPrinterStandIn("SWEDA");

        public static bool PrinterToECF(string stringToPrint) => Printer.PrinterToECF(stringToPrint);
        public static int AbrirPortaSerial() => Printer.OpenPort();
        public static int FecharPortaSerial() => Printer.ClosePort();
        public static int AbrirJornadaFiscal() => Printer.OpenDay();
        public static int AbrirCupomFiscal(string cnpj, string razaoSocial, string address) => Printer.OpenCoupon(cnpj, razaoSocial, address);
        public static int FecharCupomFiscal(string mensagem) => Printer.CloseCoupon(mensagem);
        public static int VenderItem(string itemId, string itemDescricao, decimal quantidade, decimal total, int taxaId) => Printer.SellItem(itemId, itemDescricao, quantidade, total, taxaId);
        public static int AplicarDesconto(decimal valor, bool desconto) => Printer.Adjust(valor, desconto, true);
        public static int AplicarDescontoValor(decimal valor, bool desconto) => Printer.Adjust(valor, desconto, false);
        public static int EfetuarPagamento(int pagamentoId, decimal valorRecebido, decimal valorMinimo, decimal valorServico) => Printer.Pay(pagamentoId, valorRecebido);
        public static int InserirNumeroPedido(int numPedido, decimal totalTaxes, decimal percentage) => Printer.OrderNumber(numPedido, totalTaxes, percentage);
        public static int CancelarCupomFiscal() => Printer.CancelCoupon();
        public static int LeituraX() => Printer.ReadingX();
        public static int ReducaoZ() => Printer.ReductionZ();
        public static int LeituraMemoriaFiscal(DateTime dateIni, DateTime dateFim, bool isSimple) => Printer.FiscalMemory(dateIni, dateFim, isSimple);
        public static int TotalizadoresNaoFiscais(ref string szRetorno) { szRetorno = Printer.NonFiscalTotals(); return 1; }
        public static string EstadoImpressora() => Printer.State();
        public static int Sangria(string value) => Printer.CashMovement(value, false);
        public static int Suprimento(string value) => Printer.CashMovement(value, true);
        public static int NotaFiscalPaulista(DateTime dateInitial, DateTime dateFinal) => Printer.Report("NFPaulista", dateInitial, dateFinal);
        public static int CupomMania(DateTime dateInitial, DateTime dateFinal) => Printer.Report("CupomMania", dateInitial, dateFinal);
        public static int AbrirGaveta() => Printer.OpenDrawer();
        public static string ObterDadosCliente() => Printer.Owner();
        public static bool VerificaReducaoZ(bool showMsg) => Printer.CanSell(showMsg);
        public static int InserirFormaPagamento(string strPayment) => Printer.AddPaymentForm(strPayment);
        public static List<PaymentTypeBE> GetPaymentMethods() => Printer.PaymentForms();
        public static List<XConfigTaxesBE> GetTaxes() => Printer.Taxes();
        public static string Analisa_Retorno_Dll(int result) => BRFiscalPrinterStandIn.ReturnText(result);
    }
}
