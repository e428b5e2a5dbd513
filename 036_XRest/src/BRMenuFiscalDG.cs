/*
 * Fiscal menu dialog that lets an operator run reports and cash operations on the configured
 * fiscal printer. The constructor resolves the driver name from the global printer list, builds
 * the widgets, swaps in date pickers, resets the fields and adds two extra buttons. Nearly every
 * handler follows one pattern: an optional confirmation or input check, then open the serial port,
 * call one BRPrinter routine with PrinterDriver, write FormatReturn's text into entryReturn, and
 * close the port. Results that come back as lists or long text are shown in a separate
 * BRMessagesDG.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Gtk;
using HollyLibrary;
using RalnoRa.Entities;
using RalnoRa.Utils;
using Pango;

namespace XRest
{
    public partial class BRMenuFiscalDG : Gtk.Dialog
    {
        private Gtk.VBox vbox2;
        private Gtk.Notebook notebook1;
        private Gtk.Table tableMenuFiscal;
        private Gtk.Button buttonAliquotasCadastradas;
        private Gtk.Button buttonCupomMania;
        private Gtk.Button buttonEstadoECF;
        private Gtk.Button buttonFormaPagamento;
        private Gtk.Button buttonLeituraX;
        private Gtk.Button buttonLMFC;
        private Gtk.Button buttonLMFS;
        private Gtk.Button buttonNotaFiscalPaulista;
        private Gtk.Button buttonReducaoZ;
        private Gtk.Button buttonRelatorioGerencial;
        private Gtk.Button buttonSangriaCaixa;
        private Gtk.Button buttonSuprimentoCaixa;
        private Gtk.Button buttonTotalizadoresNaoFiscais;
        private Gtk.Label label2;
        private Gtk.Label label3;
        private Gtk.Label label4;
        private Gtk.Label labelMenuFiscal;
        private Gtk.Table tableParametros;
        private XDctrDateCalendarWT calendarDataFinal;
        private XDctrDateCalendarWT calendarDataInicial;
        private Gtk.Label label1;
        private Gtk.Label label5;
        private Gtk.Table table2;
        private Gtk.Entry entryParameter;
        private Gtk.Entry entryReturn;
        private Gtk.Label label6;
        private Gtk.Label label7;
        private Gtk.Button buttonCancel;

        /// <summary>
        /// Integer result of the last printer call; each handler overwrites it before formatting it
        /// for entryReturn.
        /// </summary>
        private int returnCommand;
        /// <summary>
        /// Last message dialog opened; BRMessagesDG shows itself in its constructor, so assigning a
        /// new instance is enough to display results.
        /// </summary>
        private BRMessagesDG msgDG;
        /// <summary>
        /// Date pickers created by ImputCalendar; ValidateDate and every date-range command read
        /// these, not the calendarData fields.
        /// </summary>
        private HDateEdit calendarFinal;
        private HDateEdit calendarInitial;
        /// <summary>
        /// Driver name passed to every BRPrinter call and compared against names such as EPSONFB or
        /// BEMATECHFB; it keeps this placeholder text when no printers are configured.
        /// </summary>
        private string PrinterDriver = "Não configurada";

        public BRMenuFiscalDG(string title, Gtk.Window parent, Gtk.DialogFlags flags, params object[] button_data) : base(title, parent, flags, button_data)
        {
            this.TransientFor = parent;

            // The driver name is queried only when the global list has entries; with an empty list
            // the placeholder stays and is what the red label shows.
            if (GlobalVars.GlobalListPrintersFCONTA.Count > 0)
                PrinterDriver = BRPrinter.VerifyFiscalPrinterName(GlobalVars.GlobalListPrintersFCONTA);

            this.Build();
            this.Modal = true;

            // ImputCalendar must run before Clear, because Clear sets properties on
            // calendarInitial and calendarFinal, which are null until ImputCalendar creates them;
            // BlockOptions runs after Build because it changes a button's sensitivity.
            ImputCalendar();
            Clear();
            BlockOptions();

            entryReturn.ModifyFont(FontDescription.FromString("Sans 13"));

            // Red label appended to vbox2 naming the driver commands will go to, e.g.
            // "[Impressora] EPSONFB".
            Label lPrinterName = new Label("[Impressora] " + PrinterDriver);
            vbox2.PackStart(lPrinterName);
            lPrinterName.ModifyFg(StateType.Normal, new Gdk.Color(255, 0, 0));
            lPrinterName.Show();

            // Both extra buttons go into row 5 of tableMenuFiscal, at columns 0 and 2.
            AddButtonRZ();
            AddButtonInsertPayment();
        }

        /// <summary>
        /// Adds a button that runs a Redução Z without the VerificaReducaoZ check done by
        /// OnButtonReducaoZClicked; only the Yes/No confirmation stands before the command.
        /// </summary>
        private void AddButtonRZ()
        {
            Gtk.Button btnReduceZ = new Button("Forçar Redução Z");
            btnReduceZ.Clicked += (sender, e) => {

                if (MessageDG.ShowQuestionYesNo(null, "Forçar Redução Z", "Não será verificado se existe Redução Z pendente.\nDeseja mesmo realizar a Redução Z ?") == MessageDG.MessageResponse.Yes)
                {
                    Clear();
                    OpenSerialPort();
                    this.returnCommand = BRPrinter.ReducaoZ(PrinterDriver);
                    entryReturn.Text = BRPrinter.FormatReturn(PrinterDriver, this.returnCommand);
                    CloseSerialPort();
                }
            };

            // Attach spans columns 0 to 1 and rows 5 to 6, the cell to the left of the payment
            // button.
            tableMenuFiscal.Attach(btnReduceZ,0, 1, 5, 6);
            tableMenuFiscal.ShowAll();
        }

        /// <summary>
        /// Adds a button that registers a new payment method on the printer, using the text in
        /// entryParameter as its description.
        /// </summary>
        private void AddButtonInsertPayment()
        {
            Gtk.Button btnInsertPayment = new Button("Inserir Forma de Pagamento");
            btnInsertPayment.Clicked += (sender, e) => {

                // The description is read before Clear runs, because Clear blanks entryParameter;
                // reading it afterwards would send an empty value.
                string description = StringUtils.GetClearString(entryParameter.Text);

                // An empty result after GetClearString stops here with an info message and no
                // printer call.
                if(string.IsNullOrEmpty(description))
                {
                    MessageDG.ShowInfo(ItemsSelectionWT.GetInstance().mainWindow, "Campo Obrigatório", "Informe no campo Parâmetro a Descrição da Forma de Pagamento");
                    return;
                }

                if (MessageDG.ShowQuestionYesNo(null, "Forma de Pagamento", "Deseja adicionar ("+description+") como forma de pagamento ?") == MessageDG.MessageResponse.Yes)
                {
                    Clear();
                    OpenSerialPort();
                    this.returnCommand = BRPrinter.InserirFormaPagamento(PrinterDriver, description);
                    entryReturn.Text = BRPrinter.FormatReturn(PrinterDriver, this.returnCommand);
                    CloseSerialPort();
                }
            };

            tableMenuFiscal.Attach(btnInsertPayment, 2, 3, 5, 6);
            tableMenuFiscal.ShowAll();
        }

        private void UpdateReturn(BRPrinterEpsonBE entityMsg)
        {
            entryReturn.Text = entityMsg.ErrorMessage;
        }

        /// <summary>
        /// Removes calendarDataInicial and calendarDataFinal from tableParametros when present and
        /// attaches HDateEdit widgets in their place: the initial date in column 1 and the final
        /// date spanning columns 2 to 4, both on row 0.
        /// </summary>
        private void ImputCalendar()
        {
            if (calendarDataInicial != null)
            {
                this.tableParametros.Remove(calendarDataInicial);
                calendarDataInicial.Destroy();
            }

            if (calendarDataFinal != null)
            {
                this.tableParametros.Remove(calendarDataFinal);
                calendarDataFinal.Destroy();
            }

            calendarInitial = new HDateEdit();
            calendarFinal = new HDateEdit();

            tableParametros.Attach(calendarInitial, 1, 2, 0, 1);
            tableParametros.Attach(calendarFinal, 2, 4, 0, 1);

            this.calendarInitial.Show();
            this.calendarFinal.Show();
        }

        /// <summary>
        /// Resets both pickers to today in dd/MM/yyyy form and empties the parameter and result
        /// entries. Handlers that use the dates or the parameter call it only after reading them or
        /// not at all, since it would replace the user's input.
        /// </summary>
        private void Clear()
        {
            calendarInitial.DateTimeFormatType = DateTimeFormatTypeEnum.DateWithText;
            calendarInitial.CustomFormat = "dd/MM/yyyy";
            calendarInitial.CurrentDate = DateTime.Now;

            calendarFinal.DateTimeFormatType = DateTimeFormatTypeEnum.DateWithText;
            calendarFinal.CustomFormat = "dd/MM/yyyy";
            calendarFinal.CurrentDate = DateTime.Now;

            entryParameter.Text = "";
            entryReturn.Text = "";
        }

        /// <summary>
        /// Disables the Cupom Mania button when the driver is BEMATECHFB; other drivers leave it
        /// enabled.
        /// </summary>
        private void BlockOptions()
        {
            if (PrinterDriver == "BEMATECHFB")
            {
                buttonCupomMania.Sensitive = false;
            }
        }

        /// <summary>
        /// Requires text in both pickers and a start not after the end: the same day on both sides
        /// passes, while a start one day after the end writes an error into entryReturn and returns
        /// false.
        /// </summary>
        private bool ValidateDate()
        {
            if (this.calendarInitial.Text == "" || this.calendarFinal.Text == "")
            {
                this.entryReturn.Text = "Os campos Data Incial e Data final são obrigatórios";
                return false;
            }

            if (calendarInitial.CurrentDate > calendarFinal.CurrentDate)
            {
                this.entryReturn.Text = "A Data Incial deve ser menor que a Data Final";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Requires entryParameter to hold something besides whitespace, so "   " fails. Callers
        /// still send entryParameter.Text as typed, without the trim.
        /// </summary>
        private bool ValidadeParamiter()
        {
            if (string.IsNullOrEmpty(entryParameter.Text.Trim()))
            {
                this.entryReturn.Text = "O campo Parâmetro é obrigatório";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Open and close wrap each printer command; handlers pair them around a single BRPrinter
        /// call, so no port stays open between presses.
        /// </summary>
        private void OpenSerialPort()
        {
            BRPrinter.AbrirPortaSerial(PrinterDriver);
        }

        private void CloseSerialPort()
        {
            BRPrinter.FecharPortaSerial(PrinterDriver);
        }

        /// <summary>
        /// Prints a Leitura X after confirmation; the fields are reset first since this report
        /// takes no inputs.
        /// </summary>
        protected void OnButtonLeituraXClicked(object sender, EventArgs e)
        {
            if (MessageDG.ShowQuestionYesNo(null, "Leitura X", "Deseja imprimir a Leitura X ?") == MessageDG.MessageResponse.Yes)
            {
                Clear();
                OpenSerialPort();
                this.returnCommand = BRPrinter.LeituraX(PrinterDriver);
                entryReturn.Text = BRPrinter.FormatReturn(PrinterDriver, this.returnCommand);
                CloseSerialPort();
            }
        }

        /// <summary>
        /// Refuses when VerificaReducaoZ reports a reduction already done; the forced button from
        /// AddButtonRZ skips this check.
        /// </summary>
        protected void OnButtonReducaoZClicked(object sender, EventArgs e)
        {
            if (BRPrinter.VerificaReducaoZ(PrinterDriver, false))
            {
                MessageDG.ShowInfo(ItemsSelectionWT.GetInstance().mainWindow, "Redução Z", "Uma Redução Z já foi realizada hoje.");
                return;
            }

            if (MessageDG.ShowQuestionYesNo(null, "Redução Z", "Deseja imprimir a Redução Z ?") == MessageDG.MessageResponse.Yes)
            {
                Clear();
                OpenSerialPort();
                this.returnCommand = BRPrinter.ReducaoZ(PrinterDriver);
                entryReturn.Text = BRPrinter.FormatReturn(PrinterDriver, this.returnCommand);
                CloseSerialPort();
            }
        }

        /// <summary>
        /// Reads fiscal memory for the picked range; the last argument false is the only difference
        /// from OnButtonLMFSClicked, which passes true. Clear is not called, so the chosen dates
        /// survive.
        /// </summary>
        protected void OnButtonLMFCClicked(object sender, EventArgs e)
        {
            if (ValidateDate())
            {
                OpenSerialPort();
                this.returnCommand = BRPrinter.LeituraMemoriaFiscal(PrinterDriver, calendarInitial.CurrentDate, calendarFinal.CurrentDate, false);
                entryReturn.Text = BRPrinter.FormatReturn(PrinterDriver, this.returnCommand);
                CloseSerialPort();
            }
        }

        protected void OnButtonLMFSClicked(object sender, EventArgs e)
        {
            if (ValidateDate())
            {
                OpenSerialPort();
                this.returnCommand = BRPrinter.LeituraMemoriaFiscal(PrinterDriver, calendarInitial.CurrentDate, calendarFinal.CurrentDate, true);
                entryReturn.Text = BRPrinter.FormatReturn(PrinterDriver, this.returnCommand);
                CloseSerialPort();
            }
        }

        /// <summary>
        /// Unlike the other handlers it calls the Epson routine directly, without PrinterDriver,
        /// and shows the text written into the StringBuilder instead of FormatReturn's result; the
        /// builder starts with capacity 421.
        /// </summary>
        protected void OnButtonRelatorioGerencialClicked(object sender, EventArgs e)
        {
            Clear();
            StringBuilder xMsg = new StringBuilder(421);

            OpenSerialPort();
            this.returnCommand = BRPrinterEpson.EPSON_Obter_Tabela_Relatorios_Gerenciais(xMsg);
            MessageDG.ShowInfo(null, "Retorno", xMsg.ToString());
            CloseSerialPort();
        }

        protected void OnButtonTotalizadoresNaoFiscaisClicked(object sender, EventArgs e)
        {
            Clear();
            string xMsg = "";
            // The space-filled string is the buffer the driver fills through ref; its length
            // depends on the driver, and an unrecognised driver sends an empty string.
            if (PrinterDriver == "EPSONFB") xMsg = new String(' ', 680);
            if (PrinterDriver == "BEMATECHFB") xMsg = new String(' ', 180);
            if (PrinterDriver == "DARUMAFB") xMsg = new String(' ', 680);
            if (PrinterDriver == "SWEDAFB") xMsg = new String(' ', 680);
            if (PrinterDriver == "ELGINFB") xMsg = new String(' ', 680);

            OpenSerialPort();
            this.returnCommand = BRPrinter.TotalizadoresNaoFiscais(PrinterDriver, ref xMsg);
            entryReturn.Text = BRPrinter.FormatReturn(PrinterDriver, this.returnCommand);
            CloseSerialPort();

            string xMsgToShow = "";

            // Only EPSONFB and BEMATECHFB output is reformatted: Epson text goes through
            // FormatReturnReports with 34, and Bematech turns each comma into a line break, so
            // "a,b" shows as two lines. Other drivers leave the display text empty.
            if (PrinterDriver == "EPSONFB") xMsgToShow = BRPrinterEpson.FormatReturnReports(xMsg, 34);
            else if (PrinterDriver == "BEMATECHFB") xMsgToShow = xMsg.Replace(",", "\n");

            msgDG = new BRMessagesDG(xMsgToShow,"Retorno Não Fiscais", this, DialogFlags.DestroyWithParent);
        }

        protected void OnButtonFormaPagamentoClicked(object sender, EventArgs e)
        {
            Clear();
            // The dialog is passed as parent for GetPaymentMethods. A null list counts as failure
            // and passes 0 to FormatReturn; any non-null list, even an empty one, passes 1.
            List<PaymentTypeBE> list = BRPrinter.GetPaymentMethods(PrinterDriver, this);
            string xMsgToShow = string.Empty;

            if (list != null)
            {
                entryReturn.Text = BRPrinter.FormatReturn(PrinterDriver, 1);

                foreach (PaymentTypeBE item in list)
                {
                    // Each method becomes one line "Id - Description", e.g. Id 1 with Description
                    // Cash gives "1 - Cash".
                    xMsgToShow += string.Format("{0} - {1}\n", item.Id, item.Description);
                }
            }
            else
            {
                entryReturn.Text = BRPrinter.FormatReturn(PrinterDriver, 0);
            }

            msgDG = new BRMessagesDG(xMsgToShow, "Retorno Forma de Pagamento", this, DialogFlags.DestroyWithParent);
        }

        protected void OnButtonAliquotasCadastradasClicked(object sender, EventArgs e)
        {
            Clear();
            List<XConfigTaxesBE> list = BRPrinter.GetTaxes(PrinterDriver);
            string xMsgToShow = string.Empty;

            if (list != null)
            {
                entryReturn.Text = BRPrinter.FormatReturn(PrinterDriver, 1);

                foreach (XConfigTaxesBE item in list)
                {
                    // Like the payment list with the tax added and a space before the newline: Id
                    // 2, Description T1, Tax 18 gives "2 - T1 - 18 \n".
                    xMsgToShow += string.Format("{0} - {1} - {2} \n", item.Id, item.Description, item.Tax);
                }
            }
            else
            {
                entryReturn.Text = BRPrinter.FormatReturn(PrinterDriver, 0);
            }

            msgDG = new BRMessagesDG(xMsgToShow, "Retorno Impostos e Aliquotas", this, DialogFlags.DestroyWithParent);
        }

        /// <summary>
        /// The port is closed before the result is judged: a null or empty state string reads as
        /// Erro, anything else as Sucesso, and the text is shown in a message dialog either way.
        /// </summary>
        protected void OnButtonEstadoECFClicked(object sender, EventArgs e)
        {
            Clear();
            OpenSerialPort();
            string xMsgToShow = BRPrinter.EstadoImpressora(PrinterDriver);
            CloseSerialPort();
            entryReturn.Text = string.IsNullOrEmpty(xMsgToShow) ? "Erro" : "Sucesso";
            msgDG = new BRMessagesDG(xMsgToShow, "Obter Estado", this, DialogFlags.DestroyWithParent);
        }

        /// <summary>
        /// Sangria and Suprimento send entryParameter.Text without calling Clear, once
        /// ValidadeParamiter has rejected blank input.
        /// </summary>
        protected void OnButtonSangriaCaixaClicked(object sender, EventArgs e)
        {
            if (ValidadeParamiter())
            {
                OpenSerialPort();
                this.returnCommand = BRPrinter.Sangria(PrinterDriver, entryParameter.Text);
                entryReturn.Text = BRPrinter.FormatReturn(PrinterDriver, this.returnCommand);
                CloseSerialPort();
            }
        }

        protected void OnButtonSuprimentoCaixaClicked(object sender, EventArgs e)
        {
            if (ValidadeParamiter())
            {
                OpenSerialPort();
                this.returnCommand = BRPrinter.Suprimento(PrinterDriver, entryParameter.Text);
                entryReturn.Text = BRPrinter.FormatReturn(PrinterDriver, this.returnCommand);
                CloseSerialPort();
            }
        }

        /// <summary>
        /// Nota Fiscal Paulista and Cupom Mania both take the validated date range; Cupom Mania's
        /// button is disabled for BEMATECHFB by BlockOptions.
        /// </summary>
        protected void OnButtonNotaFiscalPaulistaClicked(object sender, EventArgs e)
        {
            if (ValidateDate())
            {
                OpenSerialPort();
                this.returnCommand = BRPrinter.NotaFiscalPaulista(PrinterDriver, calendarInitial.CurrentDate, calendarFinal.CurrentDate);
                entryReturn.Text = BRPrinter.FormatReturn(PrinterDriver, this.returnCommand);
                CloseSerialPort();
            }
        }

        protected void OnButtonCupomManiaClicked(object sender, EventArgs e)
        {
            if (ValidateDate())
            {
                OpenSerialPort();
                this.returnCommand = BRPrinter.CupomMania(PrinterDriver, calendarInitial.CurrentDate, calendarFinal.CurrentDate);
                entryReturn.Text = BRPrinter.FormatReturn(PrinterDriver, this.returnCommand);
                CloseSerialPort();
            }
        }

        /// <summary>
        /// Destroys the dialog; each command already closed its port, so nothing is released here.
        /// </summary>
        protected void OnButtonCancelClicked(object sender, EventArgs e)
        {
            this.Destroy();
        }
    }
}
