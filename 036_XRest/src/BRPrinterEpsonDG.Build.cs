namespace XRest
{
    public partial class BRPrinterEpsonDG
    {
        /// <summary>
        /// The dialog's widgets: the last command's results (command, printer, fiscal and execution state, return),
        /// the commands in tabs (serial port, fiscal receipt, non-fiscal documents, fiscal reports, memory data,
        /// printer) and the close button.
        /// </summary>
        protected virtual void Build()
        {
            this.WindowPosition = Gtk.WindowPosition.CenterOnParent;
            this.DefaultWidth = 640;
            this.DefaultHeight = 480;

            this.vboxBase = new Gtk.VBox(false, 6) { BorderWidth = 6 };
            this.tableCommands = new Gtk.Table(5, 2, false) { RowSpacing = 4, ColumnSpacing = 6 };
            this.labelCommand = AttachResult("Comando", 0, out this.entryCommand);
            this.labelPrinterState = AttachResult("Estado da impressora", 1, out this.entryPrinterState);
            this.labelFiscalState = AttachResult("Estado fiscal", 2, out this.entryFiscalState);
            this.labelExecutionState = AttachResult("Estado da execução", 3, out this.entryExecutionState);
            this.labelFunctionReturn = AttachResult("Retorno da função", 4, out this.entryFunctionReturn);
            this.vboxBase.PackStart(this.tableCommands, false, false, 0);

            this.notebookCommands = new Gtk.Notebook();
            this.tablePortaSerial = NewPage("Porta serial", out this.label7);
            this.buttonAbrirPorta = AttachCommand(this.tablePortaSerial, "Abrir porta", 0, 0, this.OnButtonAbrirPortaClicked);
            this.buttonFecharPorta = AttachCommand(this.tablePortaSerial, "Fechar porta", 1, 0, this.OnButtonFecharPortaClicked);
            this.buttonObterEstado = AttachCommand(this.tablePortaSerial, "Obter estado", 2, 0, this.OnButtonObterEstadoClicked);

            this.tableCupomFiscal = NewPage("Cupom fiscal", out this.label6);
            this.buttonAbrirCupom = AttachCommand(this.tableCupomFiscal, "Abrir cupom", 0, 0, this.OnButtonAbrirCupomClicked);
            this.buttonVenderItem = AttachCommand(this.tableCupomFiscal, "Vender item", 1, 0, this.OnButtonVenderItemClicked);
            this.buttonCancelarItem = AttachCommand(this.tableCupomFiscal, "Cancelar item", 2, 0, this.OnButtonCancelarItemClicked);
            this.buttonDesconto = AttachCommand(this.tableCupomFiscal, "Desconto", 0, 1, this.OnButtonDescontoClicked);
            this.buttonCancelarDesconto = AttachCommand(this.tableCupomFiscal, "Cancelar desconto", 1, 1, this.OnButtonCancelarDescontoClicked);
            this.buttonObterSubtotal = AttachCommand(this.tableCupomFiscal, "Obter subtotal", 2, 1, this.OnButtonObterSubtotalClicked);
            this.buttonDescontoSubTotal = AttachCommand(this.tableCupomFiscal, "Desconto no subtotal", 0, 2, this.OnButtonDescontoSubTotalClicked);
            this.buttonCancelarDescontoSubTotal = AttachCommand(this.tableCupomFiscal, "Cancelar desconto no subtotal", 1, 2, this.OnButtonCancelarDescontoSubTotalClicked);
            this.buttonPagamento = AttachCommand(this.tableCupomFiscal, "Pagamento", 2, 2, this.OnButtonPagamentoClicked);
            this.buttonImprimirMensagem = AttachCommand(this.tableCupomFiscal, "Imprimir mensagem", 0, 3, this.OnButtonImprimirMensagemClicked);
            this.buttonFecharCupom = AttachCommand(this.tableCupomFiscal, "Fechar cupom", 1, 3, this.OnButtonFecharCupomClicked);
            this.buttonCancelarCupom = AttachCommand(this.tableCupomFiscal, "Cancelar cupom", 2, 3, this.OnButtonCancelarCupomClicked);

            this.table5 = NewPage("Não fiscais", out this.label9);
            this.buttonAbrirComprovante = AttachCommand(this.table5, "Abrir comprovante", 0, 0, this.OnButtonAbrirComprovanteClicked);
            this.buttonFecharComprovante = AttachCommand(this.table5, "Fechar comprovante", 1, 0, this.OnButtonFecharComprovanteClicked);
            this.buttonAbrirCCD = AttachCommand(this.table5, "Abrir CCD", 0, 1, this.OnButtonAbrirCCDClicked);
            this.buttonImprimirLinha = AttachCommand(this.table5, "Imprimir linha", 1, 1, this.OnButtonImprimirLinhaClicked);
            this.buttonFecharCCD = AttachCommand(this.table5, "Fechar CCD", 2, 1, this.OnButtonFecharCCDClicked);
            this.buttonAbrirRelatorioGerencial = AttachCommand(this.table5, "Abrir relatório gerencial", 0, 2, this.OnButtonAbrirRelatorioGerencialClicked);
            this.buttonFecharRelatorioGerencial = AttachCommand(this.table5, "Fechar relatório gerencial", 1, 2, this.OnButtonFecharRelatorioGerencialClicked);

            this.tableRelatoriosFiscais = NewPage("Relatórios fiscais", out this.label10);
            this.buttonLeituraX = AttachCommand(this.tableRelatoriosFiscais, "Leitura X", 0, 0, this.OnButtonLeituraXClicked);
            this.buttonRZEX = AttachCommand(this.tableRelatoriosFiscais, "Redução Z", 1, 0, this.OnButtonRZEXClicked);
            this.buttonLeituraMF = AttachCommand(this.tableRelatoriosFiscais, "Leitura da MF", 2, 0, this.OnButtonLeituraMFClicked);
            this.buttonAbrirJornada = AttachCommand(this.tableRelatoriosFiscais, "Abrir jornada", 0, 1, this.OnButtonAbrirJornadaClicked);

            this.tableDadosMFD = NewPage("Dados MF/MFD", out this.label11);
            this.buttonObterDadosMfMfd = AttachCommand(this.tableDadosMFD, "Obter dados MF/MFD", 0, 0, this.OnButtonObterDadosMfMfdClicked);
            this.buttonObterEstadoImpressora = AttachCommand(this.tableDadosMFD, "Obter estado da impressora", 1, 0, this.OnButtonObterEstadoImpressoraClicked);

            this.tableImpressora = NewPage("Impressora", out this.label12);
            this.buttonAbrirGaveta = AttachCommand(this.tableImpressora, "Abrir gaveta", 0, 0, this.OnButtonAbrirGavetaClicked);
            this.buttonCortarPapel = AttachCommand(this.tableImpressora, "Cortar papel", 1, 0, this.OnButtonCortarPapelClicked);

            this.vboxBase.PackStart(this.notebookCommands, true, true, 0);
            this.VBox.PackStart(this.vboxBase, true, true, 0);

            this.buttonQuit = new Gtk.Button(Gtk.Stock.Quit) { UseStock = true, CanDefault = true };
            this.AddActionWidget(this.buttonQuit, Gtk.ResponseType.Close);
            this.buttonQuit.Clicked += this.OnButtonQuitClicked;
            this.ShowAll();
        }

        private Gtk.Label AttachResult(string caption, uint row, out Gtk.Entry entry)
        {
            var label = new Gtk.Label(caption) { Xalign = 0f };
            entry = new Gtk.Entry { IsEditable = false };
            this.tableCommands.Attach(label, 0, 1, row, row + 1, Gtk.AttachOptions.Fill, Gtk.AttachOptions.Fill, 0, 0);
            this.tableCommands.Attach(entry, 1, 2, row, row + 1);
            return label;
        }

        private Gtk.Table NewPage(string caption, out Gtk.Label tabLabel)
        {
            var table = new Gtk.Table(4, 3, true) { RowSpacing = 4, ColumnSpacing = 4, BorderWidth = 6 };
            tabLabel = new Gtk.Label(caption);
            this.notebookCommands.AppendPage(table, tabLabel);
            return table;
        }

        private static Gtk.Button AttachCommand(Gtk.Table table, string caption, uint column, uint row, System.EventHandler clicked)
        {
            var button = new Gtk.Button(caption);
            button.Clicked += clicked;
            table.Attach(button, column, column + 1, row, row + 1);
            return button;
        }
    }
}
