namespace XRest
{
    public partial class BRMenuFiscalDG
    {
        /// <summary>
        /// The dialog's widgets: the fiscal printer's commands (three columns of buttons, rows 0 to 4; row 5 takes
        /// the buttons the constructor adds), the parameters (period dates, parameter text, printer's return) and
        /// the close button.
        /// </summary>
        protected virtual void Build()
        {
            this.WindowPosition = Gtk.WindowPosition.CenterOnParent;
            this.DefaultWidth = 620;
            this.DefaultHeight = 420;

            this.vbox2 = new Gtk.VBox(false, 6) { BorderWidth = 6 };
            this.labelMenuFiscal = new Gtk.Label("<b>Menu Fiscal</b>") { UseMarkup = true };
            this.vbox2.PackStart(this.labelMenuFiscal, false, false, 0);

            this.notebook1 = new Gtk.Notebook();
            this.tableMenuFiscal = new Gtk.Table(6, 3, true) { RowSpacing = 4, ColumnSpacing = 4, BorderWidth = 6 };
            this.buttonLeituraX = AttachCommand("Leitura X", 0, 0, this.OnButtonLeituraXClicked);
            this.buttonReducaoZ = AttachCommand("Redução Z", 1, 0, this.OnButtonReducaoZClicked);
            this.buttonLMFC = AttachCommand("LMFC", 2, 0, this.OnButtonLMFCClicked);
            this.buttonLMFS = AttachCommand("LMFS", 0, 1, this.OnButtonLMFSClicked);
            this.buttonRelatorioGerencial = AttachCommand("Relatório Gerencial", 1, 1, this.OnButtonRelatorioGerencialClicked);
            this.buttonTotalizadoresNaoFiscais = AttachCommand("Totalizadores Não Fiscais", 2, 1, this.OnButtonTotalizadoresNaoFiscaisClicked);
            this.buttonFormaPagamento = AttachCommand("Formas de Pagamento", 0, 2, this.OnButtonFormaPagamentoClicked);
            this.buttonAliquotasCadastradas = AttachCommand("Alíquotas Cadastradas", 1, 2, this.OnButtonAliquotasCadastradasClicked);
            this.buttonEstadoECF = AttachCommand("Estado do ECF", 2, 2, this.OnButtonEstadoECFClicked);
            this.buttonSangriaCaixa = AttachCommand("Sangria de Caixa", 0, 3, this.OnButtonSangriaCaixaClicked);
            this.buttonSuprimentoCaixa = AttachCommand("Suprimento de Caixa", 1, 3, this.OnButtonSuprimentoCaixaClicked);
            this.buttonNotaFiscalPaulista = AttachCommand("Nota Fiscal Paulista", 2, 3, this.OnButtonNotaFiscalPaulistaClicked);
            this.buttonCupomMania = AttachCommand("Cupom Mania", 0, 4, this.OnButtonCupomManiaClicked);
            this.label2 = new Gtk.Label("Comandos");
            this.notebook1.AppendPage(this.tableMenuFiscal, this.label2);

            var parameters = new Gtk.VBox(false, 6) { BorderWidth = 6 };
            this.tableParametros = new Gtk.Table(1, 4, false) { ColumnSpacing = 6 };
            this.label1 = new Gtk.Label("Período") { Xalign = 0f };
            this.tableParametros.Attach(this.label1, 0, 1, 0, 1, Gtk.AttachOptions.Fill, Gtk.AttachOptions.Fill, 0, 0);
            this.calendarDataInicial = new XDctrDateCalendarWT();
            this.tableParametros.Attach(this.calendarDataInicial, 1, 2, 0, 1);
            this.calendarDataFinal = new XDctrDateCalendarWT();
            this.tableParametros.Attach(this.calendarDataFinal, 2, 4, 0, 1);
            parameters.PackStart(this.tableParametros, false, false, 0);
            this.label5 = new Gtk.Label("Datas: inicial e final (LMFC, LMFS, Nota Fiscal Paulista)") { Xalign = 0f };
            parameters.PackStart(this.label5, false, false, 0);

            this.table2 = new Gtk.Table(2, 2, false) { RowSpacing = 4, ColumnSpacing = 6 };
            this.label6 = new Gtk.Label("Parâmetro") { Xalign = 0f };
            this.entryParameter = new Gtk.Entry();
            this.label7 = new Gtk.Label("Retorno") { Xalign = 0f };
            this.entryReturn = new Gtk.Entry { IsEditable = false };
            this.table2.Attach(this.label6, 0, 1, 0, 1, Gtk.AttachOptions.Fill, Gtk.AttachOptions.Fill, 0, 0);
            this.table2.Attach(this.entryParameter, 1, 2, 0, 1);
            this.table2.Attach(this.label7, 0, 1, 1, 2, Gtk.AttachOptions.Fill, Gtk.AttachOptions.Fill, 0, 0);
            this.table2.Attach(this.entryReturn, 1, 2, 1, 2);
            parameters.PackStart(this.table2, false, false, 0);
            this.label3 = new Gtk.Label("Parâmetros");
            this.notebook1.AppendPage(parameters, this.label3);

            this.vbox2.PackStart(this.notebook1, true, true, 0);
            this.label4 = new Gtk.Label("A impressora fiscal responde no campo Retorno.") { Xalign = 0f };
            this.vbox2.PackStart(this.label4, false, false, 0);
            this.VBox.PackStart(this.vbox2, true, true, 0);

            this.buttonCancel = new Gtk.Button(Gtk.Stock.Close) { UseStock = true, CanDefault = true };
            this.AddActionWidget(this.buttonCancel, Gtk.ResponseType.Cancel);
            this.buttonCancel.Clicked += this.OnButtonCancelClicked;
            this.ShowAll();
        }

        private Gtk.Button AttachCommand(string caption, uint column, uint row, System.EventHandler clicked)
        {
            var button = new Gtk.Button(caption);
            button.Clicked += clicked;
            this.tableMenuFiscal.Attach(button, column, column + 1, row, row + 1);
            return button;
        }
    }
}
