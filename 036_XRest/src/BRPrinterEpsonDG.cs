/*
 * Test panel for the Epson fiscal printer library: each button calls one BRPrinterEpson function
 * with fixed literal arguments. The integer it returns and the function's name go to
 * BRPrinterEpson.GetReturnDll, and UpdateFields copies the resulting BRPrinterEpsonBE into five
 * read-out entries. No handler opens or closes the serial port itself, unlike BRMenuFiscalDG; that
 * is left to the Abrir Porta and Fechar Porta buttons. Nothing is kept between presses except the
 * last return code, so any order of commands comes only from the order the buttons are pressed.
 */
using System;
using Gtk;
using RalnoRa.Entities;

namespace XRest
{
    public partial class BRPrinterEpsonDG : Gtk.Dialog
    {
        private Gtk.VBox vboxBase;
        private Gtk.Table tableCommands;
        private Gtk.Entry entryCommand;
        private Gtk.Entry entryExecutionState;
        private Gtk.Entry entryFiscalState;
        private Gtk.Entry entryFunctionReturn;
        private Gtk.Entry entryPrinterState;
        private Gtk.Label labelCommand;
        private Gtk.Label labelExecutionState;
        private Gtk.Label labelFiscalState;
        private Gtk.Label labelFunctionReturn;
        private Gtk.Label labelPrinterState;
        private Gtk.Notebook notebookCommands;
        private Gtk.Table tablePortaSerial;
        private Gtk.Button buttonAbrirPorta;
        private Gtk.Button buttonFecharPorta;
        private Gtk.Button buttonObterEstado;
        private Gtk.Label label7;
        private Gtk.Table tableCupomFiscal;
        private Gtk.Button buttonAbrirCupom;
        private Gtk.Button buttonCancelarCupom;
        private Gtk.Button buttonCancelarDesconto;
        private Gtk.Button buttonCancelarDescontoSubTotal;
        private Gtk.Button buttonCancelarItem;
        private Gtk.Button buttonDesconto;
        private Gtk.Button buttonDescontoSubTotal;
        private Gtk.Button buttonFecharCupom;
        private Gtk.Button buttonImprimirMensagem;
        private Gtk.Button buttonObterSubtotal;
        private Gtk.Button buttonPagamento;
        private Gtk.Button buttonVenderItem;
        private Gtk.Label label6;
        private Gtk.Table table5;
        private Gtk.Button buttonAbrirCCD;
        private Gtk.Button buttonAbrirComprovante;
        private Gtk.Button buttonAbrirRelatorioGerencial;
        private Gtk.Button buttonFecharCCD;
        private Gtk.Button buttonFecharComprovante;
        private Gtk.Button buttonFecharRelatorioGerencial;
        private Gtk.Button buttonImprimirLinha;
        private Gtk.Label label9;
        private Gtk.Table tableRelatoriosFiscais;
        private Gtk.Button buttonAbrirJornada;
        private Gtk.Button buttonLeituraMF;
        private Gtk.Button buttonLeituraX;
        private Gtk.Button buttonRZEX;
        private Gtk.Label label10;
        private Gtk.Table tableDadosMFD;
        private Gtk.Button buttonObterDadosMfMfd;
        private Gtk.Button buttonObterEstadoImpressora;
        private Gtk.Label label11;
        private Gtk.Table tableImpressora;
        private Gtk.Button buttonAbrirGaveta;
        private Gtk.Button buttonCortarPapel;
        private Gtk.Label label12;
        private Gtk.Button buttonQuit;

        /// <summary>
        /// Last return code from the library, overwritten by every handler before it is turned into
        /// display text.
        /// </summary>
        private int returnCommand;

        /// <summary>
        /// Only builds the widgets; unlike the other dialogs here it sets neither Modal nor
        /// TransientFor.
        /// </summary>
        public BRPrinterEpsonDG(string title, Gtk.Window parent, Gtk.DialogFlags flags, params object[] button_data) : base(title, parent, flags, button_data)
        {
            this.Build();
        }

        protected void OnButtonQuitClicked(object sender, EventArgs e)
        {
            this.Destroy();
        }

        /// <summary>
        /// Maps each result field to an entry; ErrorMessage goes into entryExecutionState, not an
        /// entry named after it.
        /// </summary>
        private void UpdateFields(BRPrinterEpsonBE printerBE)
        {
            entryCommand.Text = printerBE.CommandName;
            entryPrinterState.Text = printerBE.PrinterState;
            entryFiscalState.Text = printerBE.FiscalState;
            entryExecutionState.Text = printerBE.ErrorMessage;
            entryFunctionReturn.Text = printerBE.CommandReturn;
        }

        protected void OnButtonAbrirPortaClicked(object sender, EventArgs e)
        {
            // The name passed to GetReturnDll matches the function just called in every handler;
            // keep the two in step when changing a call so the read-out names the right command.
            this.returnCommand = BRPrinterEpson.EPSON_Serial_Abrir_PortaEX();
            UpdateFields(BRPrinterEpson.GetReturnDll(this.returnCommand, "EPSON_Serial_Abrir_PortaEX"));
        }

        protected void OnButtonFecharPortaClicked(object sender, EventArgs e)
        {
            this.returnCommand = BRPrinterEpson.EPSON_Serial_Fechar_Porta();
            UpdateFields(BRPrinterEpson.GetReturnDll(this.returnCommand, "EPSON_Serial_Fechar_Porta"));
        }

        /// <summary>
        /// Separate from OnButtonObterEstadoImpressoraClicked, which calls
        /// EPSON_Obter_Estado_ImpressoraEX with output buffers.
        /// </summary>
        protected void OnButtonObterEstadoClicked(object sender, EventArgs e)
        {
            this.returnCommand = BRPrinterEpson.EPSON_Serial_Obter_Estado_Com();
            UpdateFields(BRPrinterEpson.GetReturnDll(this.returnCommand, "EPSON_Serial_Obter_Estado_Com"));
        }

        protected void OnButtonAbrirCupomClicked(object sender, EventArgs e)
        {
            // Every argument is a literal; nothing is taken from the UI.
            this.returnCommand = BRPrinterEpson.EPSON_Fiscal_Abrir_Cupom("", "", "", "", 1);
            UpdateFields(BRPrinterEpson.GetReturnDll(this.returnCommand, "EPSON_Fiscal_Abrir_Cupom"));
        }

        protected void OnButtonVenderItemClicked(object sender, EventArgs e)
        {
            // Sells one fixed sample item; all eleven arguments are literals, so every press sends
            // the same sale.
            this.returnCommand = BRPrinterEpson.EPSON_Fiscal_Vender_Item_AD("7891234123405", "Produto 05", "1000", 3, "UNI", "3500", 3, "F", 1, 2, 1);
            UpdateFields(BRPrinterEpson.GetReturnDll(this.returnCommand, "EPSON_Fiscal_Vender_Item_AD"));
        }

        protected void OnButtonCancelarItemClicked(object sender, EventArgs e)
        {
            // Targets item "1" by a literal number string.
            this.returnCommand = BRPrinterEpson.EPSON_Fiscal_Cancelar_Item("1");
            UpdateFields(BRPrinterEpson.GetReturnDll(this.returnCommand, "EPSON_Fiscal_Cancelar_Item"));
        }

        protected void OnButtonDescontoClicked(object sender, EventArgs e)
        {
            // This and OnButtonCancelarDescontoClicked both address item "1".
            this.returnCommand = BRPrinterEpson.EPSON_Fiscal_Desconto_Acrescimo_ItemEX("1", "2500", 3, true, false);
            UpdateFields(BRPrinterEpson.GetReturnDll(this.returnCommand, "EPSON_Fiscal_Desconto_Acrescimo_ItemEX"));
        }

        protected void OnButtonCancelarDescontoClicked(object sender, EventArgs e)
        {
            this.returnCommand = BRPrinterEpson.EPSON_Fiscal_Cancelar_Desconto_Acrescimo_ItemEX("1", true);
            UpdateFields(BRPrinterEpson.GetReturnDll(this.returnCommand, "EPSON_Fiscal_Cancelar_Desconto_Acrescimo_ItemEX"));
        }

        protected void OnButtonObterSubtotalClicked(object sender, EventArgs e)
        {
            // The subtotal comes back through a 13-character space-filled string passed by ref;
            // the filled value is only written to the console, not to the entries.
            string xSubTotal = new String(' ', 13);
            this.returnCommand = BRPrinterEpson.EPSON_Fiscal_Obter_SubTotal(ref xSubTotal);
            UpdateFields(BRPrinterEpson.GetReturnDll(this.returnCommand, "EPSON_Fiscal_Obter_SubTotal"));
            Console.WriteLine(xSubTotal);

        }

        protected void OnButtonDescontoSubTotalClicked(object sender, EventArgs e)
        {
            // Applies a subtotal adjustment from literals; OnButtonCancelarDescontoSubTotalClicked
            // is its counterpart with a single literal flag.
            this.returnCommand = BRPrinterEpson.EPSON_Fiscal_Desconto_Acrescimo_Subtotal("100", 2, true, false);
            UpdateFields(BRPrinterEpson.GetReturnDll(this.returnCommand, "EPSON_Fiscal_Desconto_Acrescimo_Subtotal"));
        }

        protected void OnButtonCancelarDescontoSubTotalClicked(object sender, EventArgs e)
        {
            this.returnCommand = BRPrinterEpson.EPSON_Fiscal_Cancelar_Acrescimo_Desconto_Subtotal(true);
            UpdateFields(BRPrinterEpson.GetReturnDll(this.returnCommand, "EPSON_Fiscal_Cancelar_Acrescimo_Desconto_Subtotal"));
        }

        protected void OnButtonPagamentoClicked(object sender, EventArgs e)
        {
            // Records a payment from literal arguments only.
            this.returnCommand = BRPrinterEpson.EPSON_Fiscal_Pagamento("1", "2800", 2, "", "");
            UpdateFields(BRPrinterEpson.GetReturnDll(this.returnCommand, "EPSON_Fiscal_Pagamento"));
        }

        protected void OnButtonImprimirMensagemClicked(object sender, EventArgs e)
        {
            // Sends seven lines in one string separated by \n; the first six start with tag
            // prefixes such as <AT> and <AN>, the seventh has none.
            this.returnCommand = BRPrinterEpson.EPSON_Fiscal_Imprimir_MensagemEX("<AT>LINHA 01\n<AN>LINHA 02\n<AS>LINHA 03\n<AL>LINHA 04\n<AA>LINHA 05\n<AI>LINHA 06\nLINHA 07");
            UpdateFields(BRPrinterEpson.GetReturnDll(this.returnCommand, "EPSON_Fiscal_Imprimir_MensagemEX"));
        }

        protected void OnButtonFecharCupomClicked(object sender, EventArgs e)
        {
            // xCOO comes back through a 13-character ref buffer and, like the subtotal, is only
            // printed to the console.
            string xCOO = new String(' ', 13);
            this.returnCommand = BRPrinterEpson.EPSON_Fiscal_Fechar_CupomEX(ref xCOO);
            UpdateFields(BRPrinterEpson.GetReturnDll(this.returnCommand, "EPSON_Fiscal_Fechar_CupomEX"));
            Console.WriteLine(xCOO);

        }

        protected void OnButtonCancelarCupomClicked(object sender, EventArgs e)
        {
            this.returnCommand = BRPrinterEpson.EPSON_Fiscal_Cancelar_Cupom();
            UpdateFields(BRPrinterEpson.GetReturnDll(this.returnCommand, "EPSON_Fiscal_Cancelar_Cupom"));
        }

        protected void OnButtonAbrirComprovanteClicked(object sender, EventArgs e)
        {
            // Non-fiscal receipt open and close mirror the fiscal receipt buttons, again with
            // literal arguments.
            this.returnCommand = BRPrinterEpson.EPSON_NaoFiscal_Abrir_Comprovante("", "", "", "", 1);
            UpdateFields(BRPrinterEpson.GetReturnDll(this.returnCommand, "EPSON_NaoFiscal_Abrir_Comprovante"));
        }

        protected void OnButtonFecharComprovanteClicked(object sender, EventArgs e)
        {
            this.returnCommand = BRPrinterEpson.EPSON_NaoFiscal_Fechar_Comprovante(true);
            UpdateFields(BRPrinterEpson.GetReturnDll(this.returnCommand, "EPSON_NaoFiscal_Fechar_Comprovante"));
        }

        protected void OnButtonAbrirCCDClicked(object sender, EventArgs e)
        {
            // Opens a CCD from four literal arguments; OnButtonFecharCCDClicked is its
            // counterpart.
            this.returnCommand = BRPrinterEpson.EPSON_NaoFiscal_Abrir_CCD("3", "2800", 2, "2");
            UpdateFields(BRPrinterEpson.GetReturnDll(this.returnCommand, "EPSON_NaoFiscal_Abrir_CCD"));
        }

        protected void OnButtonImprimirLinhaClicked(object sender, EventArgs e)
        {
            // Sends three lines in one string, split on \n.
            this.returnCommand = BRPrinterEpson.EPSON_NaoFiscal_Imprimir_LinhaEX("Linha: 001\nLinha: 002\nLinha: 003");
            UpdateFields(BRPrinterEpson.GetReturnDll(this.returnCommand, "EPSON_NaoFiscal_Imprimir_LinhaEX"));
        }

        protected void OnButtonFecharCCDClicked(object sender, EventArgs e)
        {
            this.returnCommand = BRPrinterEpson.EPSON_NaoFiscal_Fechar_CCD(false);
            UpdateFields(BRPrinterEpson.GetReturnDll(this.returnCommand, "EPSON_NaoFiscal_Fechar_CCD"));
        }

        protected void OnButtonAbrirRelatorioGerencialClicked(object sender, EventArgs e)
        {
            // These two handlers assign returnCommand without "this.", which still refers to the
            // same field.
            returnCommand = BRPrinterEpson.EPSON_NaoFiscal_Abrir_Relatorio_Gerencial("1");
            UpdateFields(BRPrinterEpson.GetReturnDll(this.returnCommand, "EPSON_NaoFiscal_Abrir_Relatorio_Gerencial"));
        }

        protected void OnButtonFecharRelatorioGerencialClicked(object sender, EventArgs e)
        {
            returnCommand = BRPrinterEpson.EPSON_NaoFiscal_Fechar_Relatorio_Gerencial(false);
            UpdateFields(BRPrinterEpson.GetReturnDll(this.returnCommand, "EPSON_NaoFiscal_Fechar_Relatorio_Gerencial"));
        }

        protected void OnButtonLeituraXClicked(object sender, EventArgs e)
        {
            this.returnCommand = BRPrinterEpson.EPSON_RelatorioFiscal_LeituraX();
            UpdateFields(BRPrinterEpson.GetReturnDll(this.returnCommand, "EPSON_RelatorioFiscal_LeituraX"));
        }

        protected void OnButtonRZEXClicked(object sender, EventArgs e)
        {
            // Runs the Z reduction variant with the literal argument 2, without any confirmation
            // prompt, unlike BRMenuFiscalDG.
            this.returnCommand = BRPrinterEpson.EPSON_RelatorioFiscal_RZEX(2);
            UpdateFields(BRPrinterEpson.GetReturnDll(this.returnCommand, "EPSON_RelatorioFiscal_RZEX"));
        }

        protected void OnButtonLeituraMFClicked(object sender, EventArgs e)
        {
            // Reads fiscal memory for the literal range "1" to "10" into a ref buffer of 1023
            // spaces, with 1024 passed as the final argument; the output path is a fixed literal
            // under C:\EPSON and xResumido stays 0.
            int xResumido = 0;
            string xBuffer = new String(' ', 1024 - 1);
            this.returnCommand = BRPrinterEpson.EPSON_RelatorioFiscal_Leitura_MF("1", "10", 16, ref xBuffer, @"C:\EPSON\teste.txt", xResumido, 1024);
            UpdateFields(BRPrinterEpson.GetReturnDll(this.returnCommand, "EPSON_RelatorioFiscal_Leitura_MF"));
        }

        protected void OnButtonAbrirJornadaClicked(object sender, EventArgs e)
        {
            this.returnCommand = BRPrinterEpson.EPSON_RelatorioFiscal_Abrir_Jornada();
            UpdateFields(BRPrinterEpson.GetReturnDll(this.returnCommand, "EPSON_RelatorioFiscal_Abrir_Jornada"));
        }

        protected void OnButtonObterDadosMfMfdClicked(object sender, EventArgs e)
        {
            // Fetches data for the literal range "1" to "10" and writes to the fixed path
            // C:\EPSON\saida; the numeric arguments are literals as well.
            this.returnCommand = BRPrinterEpson.EPSON_Obter_Dados_MF_MFD("1", "10", 2, 65535, 0, 0, @"C:\EPSON\saida");
            UpdateFields(BRPrinterEpson.GetReturnDll(this.returnCommand, "EPSON_Obter_Dados_MF_MFD"));
        }

        protected void OnButtonObterEstadoImpressoraClicked(object sender, EventArgs e)
        {
            // Four space-filled ref buffers, sized 16, 16, 4 and 100, are handed to the call; only
            // the return code reaches the entries, the buffers are not shown.
            String xEstadoImpressora = new String(' ', 16);
            String xNumeroUltimoDoc = new String(' ', 16);
            String xTipoUltimoDOC = new String(' ', 4);
            String xNumProximoDocumento = new String(' ', 100);
            this.returnCommand = BRPrinterEpson.EPSON_Obter_Estado_ImpressoraEX(ref xEstadoImpressora, ref xNumeroUltimoDoc, ref xTipoUltimoDOC, ref xNumProximoDocumento);
            UpdateFields(BRPrinterEpson.GetReturnDll(this.returnCommand, "EPSON_Obter_Estado_ImpressoraEX"));
        }

        protected void OnButtonAbrirGavetaClicked(object sender, EventArgs e)
        {
            // Drawer and paper-cut commands take no arguments and report only their return code.
            this.returnCommand = BRPrinterEpson.EPSON_Impressora_Abrir_Gaveta();
            UpdateFields(BRPrinterEpson.GetReturnDll(this.returnCommand, "EPSON_Impressora_Abrir_Gaveta"));
        }

        protected void OnButtonCortarPapelClicked(object sender, EventArgs e)
        {
            this.returnCommand = BRPrinterEpson.EPSON_Impressora_Cortar_Papel();
            UpdateFields(BRPrinterEpson.GetReturnDll(this.returnCommand, "EPSON_Impressora_Cortar_Papel"));
        }
    }
}
