/*
 * Shows a borderless modal window of six check boxes, each mirroring one integer flag (1 for on, 0
 * for off) of the Brazil printer config record with Id 1. The constructor builds the widgets, then
 * loads the stored record into them. Pressing the save button builds a new record from the check
 * box states, updates the database and the shared globals, and destroys the window.
 */
using Gtk;

namespace XRest
{
    // Janela de configuracoes do printer do Brasil
    public class BRPrinterConfigUI : Window
    {
        /* Para Window */
        int winWidth = RalnoRa.Utils.ViewUtils.scale(320);
        /// <summary>
        /// The same two sizes are requested for the window, the Fixed container and the VBox in
        /// MyBuild, so changing them resizes all three together.
        /// </summary>
        int winHeight = RalnoRa.Utils.ViewUtils.scaleHeight(390);

        #region Window

        Window parentWindow;

        VBox _MainVBox;
        Fixed _MainFixed;

        /* Configuração ECF */
        CheckButton cbInformCpfBeforeInvoice;
        /// <summary>
        /// Like cbInformCpfBeforeInvoice, each check box maps to the config field of the same name:
        /// checked is 1 and unchecked is 0, both when loading and when saving.
        /// </summary>
        CheckButton cbIncludeTaxWaiter;
        CheckButton cbPaperCutAutomatically;
        CheckButton cbReductionZonClosingDay;
        CheckButton cbIncludeOrderNumber;
        CheckButton cbTaxWaiterType;

        #endregion

        /* Botoes */
        XDctrButtonWT SaveButton;

        /* Construtor da janela */
        public BRPrinterConfigUI(Window parent): base(Gtk.WindowType.Toplevel)
        {
            parentWindow = parent;

            // Keeps this window above its parent.
            this.TransientFor = parent;

            // The Dialog hint is replaced three lines below by Utility, so Utility is the hint the
            // window ends up with.
            this.TypeHint = Gdk.WindowTypeHint.Dialog;
            this.WindowPosition = WindowPosition.CenterAlways;

            this.TypeHint = Gdk.WindowTypeHint.Utility;
            this.Modal = true;

            // Must run before LoadConfigurations, because the check boxes are only created inside
            // DrawWidgets and would still be null when loading sets them.
            MyBuild();

            // With no title bar there is no window close control, so the save button is the only
            // way the shown code closes the window.
            this.Decorated = false;

            LoadConfigurations();
        }

        // Constroi a janela
        private void MyBuild()
        {
            _MainFixed = new Fixed();
            XRest.SkinUtilsUI.Background.SetFixedBackgroundColor(_MainFixed, winWidth, winHeight);
            _MainFixed.WidthRequest = winWidth;
            _MainFixed.HeightRequest = winHeight;

            _MainVBox = new VBox();

            _MainVBox.Spacing = 10;
            _MainVBox.BorderWidth = 15;
            _MainVBox.WidthRequest = winWidth;
            _MainVBox.HeightRequest = winHeight;
            // The VBox sits at the Fixed's origin and fills the whole window; its BorderWidth of
            // 15 gives the inner margin.
            _MainFixed.Put(_MainVBox, 0, 0);

            // Needs _MainVBox to exist already, since DrawWidgets packs every row into it.
            DrawWidgets();

            this.WidthRequest = winWidth;
            this.HeightRequest = winHeight;
            this.Add(_MainFixed);

            // Shows all the children packed so far, including the rows added by DrawWidgets.
            this.ShowAll();
        }

        // Construtor dos widgets
        private void DrawWidgets()
        {
            cbInformCpfBeforeInvoice = new CheckButton("Ativo");
            cbIncludeTaxWaiter = new CheckButton("Ativo");
            cbPaperCutAutomatically = new CheckButton("Ativo");
            cbReductionZonClosingDay = new CheckButton("Ativo");
            cbIncludeOrderNumber = new CheckButton("Ativo");
            // Every check box reads "Ativo"; what it controls is told by the label packed to its
            // left in the same row.
            cbTaxWaiterType = new CheckButton("Ativo");

            HBox titleBox = new HBox();
            Label title = new Label("Configurar ECF");
            title.ModifyFont(Pango.FontDescription.FromString("Calibri 14"));
            title.ModifyFg(StateType.Normal, new Gdk.Color(255, 255, 255));
            // Rebuilds the label as a bold version of its own text; the font and white colour set
            // above still apply.
            title.Markup = "<b>" + title.Text + "</b>";
            titleBox.PackStart(title, true, true, 3);

            HBox InformCpfBeforeInvoiceHBox = new HBox();
            Label InformCpfBeforeInvoiceLbl = new Label("Solicitar CPF/CNPJ antes da fatura");
            InformCpfBeforeInvoiceLbl.Xalign = 0f;
            // Each description label requests the same scaled width, so the check boxes line up in
            // one column across the rows.
            InformCpfBeforeInvoiceLbl.WidthRequest = RalnoRa.Utils.ViewUtils.scale(200);
            InformCpfBeforeInvoiceHBox.PackStart(InformCpfBeforeInvoiceLbl, true, true, 3);
            InformCpfBeforeInvoiceHBox.PackStart(cbInformCpfBeforeInvoice, true, true, 3);

            HBox IncludeTaxWaiterHBox = new HBox();
            Label IncludeTaxWaiterLbl = new Label("Incluir taxa do garçom na conta");
            IncludeTaxWaiterLbl.Xalign = 0f;
            IncludeTaxWaiterLbl.WidthRequest = RalnoRa.Utils.ViewUtils.scale(200);
            IncludeTaxWaiterHBox.PackStart(IncludeTaxWaiterLbl, true, true, 3);
            IncludeTaxWaiterHBox.PackStart(cbIncludeTaxWaiter, true, true, 3);

            HBox taxWaiterHBox = new HBox();
            Label taxWaiterLbl = new Label("Taxa de Serviço: Emitir como Troco");
            taxWaiterLbl.Xalign = 0f;
            taxWaiterLbl.WidthRequest = RalnoRa.Utils.ViewUtils.scale(200);
            taxWaiterHBox.PackStart(taxWaiterLbl, true, true, 3);
            taxWaiterHBox.PackStart(cbTaxWaiterType, true, true, 3);

            HBox IncludeOrderNumberHBox = new HBox();
            Label IncludeOrderNumberLbl = new Label("Incluir número do pedido na conta");
            IncludeOrderNumberLbl.Xalign = 0f;
            IncludeOrderNumberLbl.WidthRequest = RalnoRa.Utils.ViewUtils.scale(200);
            IncludeOrderNumberHBox.PackStart(IncludeOrderNumberLbl, true, true, 3);
            IncludeOrderNumberHBox.PackStart(cbIncludeOrderNumber, true, true, 3);

            HBox PaperCutAutomaticallyHBox = new HBox();
            Label PaperCutAutomaticallyLbl = new Label("Corte de papel automático");
            PaperCutAutomaticallyLbl.Xalign = 0f;
            PaperCutAutomaticallyLbl.WidthRequest = RalnoRa.Utils.ViewUtils.scale(200);
            PaperCutAutomaticallyHBox.PackStart(PaperCutAutomaticallyLbl, true, true, 3);
            PaperCutAutomaticallyHBox.PackStart(cbPaperCutAutomatically, true, true, 3);

            HBox ReductionZonClosingDayHBox = new HBox();
            Label ReductionZonClosingDayLbl = new Label("Executar REDUÇÃO Z ao fechar dia");
            ReductionZonClosingDayLbl.Xalign = 0f;
            ReductionZonClosingDayLbl.WidthRequest = RalnoRa.Utils.ViewUtils.scale(200);
            ReductionZonClosingDayHBox.PackStart(ReductionZonClosingDayLbl, true, true, 3);
            ReductionZonClosingDayHBox.PackStart(cbReductionZonClosingDay, true, true, 3);

            HBox buttonsBox = new HBox();
            SaveButton = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Confirm);
            SaveButton.Clicked += OnButtonSaveClicked;
            // Unlike the window and label sizes, the button size is not scaled.
            SaveButton.SetSizeRequest(100, 40);
            buttonsBox.PackStart(SaveButton, true, true, 3);

            // Rows appear in this packing order, so the tax type row shows directly under the
            // include tax row, not in field declaration order.
            _MainVBox.PackStart(titleBox, true, true, 3);
            _MainVBox.PackStart(InformCpfBeforeInvoiceHBox, true, true, 3);
            _MainVBox.PackStart(IncludeTaxWaiterHBox, true, true, 3);
            _MainVBox.PackStart(taxWaiterHBox, true, true, 3);
            _MainVBox.PackStart(IncludeOrderNumberHBox, true, true, 3);
            _MainVBox.PackStart(PaperCutAutomaticallyHBox, true, true, 3);
            _MainVBox.PackStart(ReductionZonClosingDayHBox, true, true, 3);
            _MainVBox.PackStart(buttonsBox, true, true, 3);
        }

        /* Carrega as configuraçoes do banco */
        private  void LoadConfigurations()
        {
            // Reads the record with Id 1. If none is found, every check box keeps its default
            // unchecked state.
            RalnoRa.Entities.XConfigPrinterBrBE config = RalnoRa.Business.XConfigPrinterBrBO.GetInstance().Select(1);
            if(config != null){
                // Only exactly 1 counts as on; a stored 2 or -1 shows as unchecked and is saved
                // back as 0.
                if(config.InformCpfBeforeInvoice == 1){
                    cbInformCpfBeforeInvoice.Active = true;
                }else{
                    cbInformCpfBeforeInvoice.Active = false;
                }

                if(config.IncludeTaxWaiter == 1){
                    cbIncludeTaxWaiter.Active = true;
                }else{
                    cbIncludeTaxWaiter.Active = false;
                }

                if(config.PaperCutAutomatically == 1){
                    cbPaperCutAutomatically.Active = true;
                }else{
                    cbPaperCutAutomatically.Active = false;
                }

                if(config.ReductionZonClosingDay == 1){
                    cbReductionZonClosingDay.Active = true;
                }else{
                    cbReductionZonClosingDay.Active = false;
                }

                if(config.IncludeOrderNumber == 1){
                    cbIncludeOrderNumber.Active = true;
                }else{
                    cbIncludeOrderNumber.Active = false;
                }

                if(config.TaxWaiterType == 1){
                    cbTaxWaiterType.Active = true;
                }else{
                    cbTaxWaiterType.Active = false;
                }
            }
        }

        /* Salva as configuracoes no banco */
        private void SaveConfigurations(){
            // A new entity is filled rather than the loaded one, so any field not set below keeps
            // the entity's default value.
            RalnoRa.Entities.XConfigPrinterBrBE config = new RalnoRa.Entities.XConfigPrinterBrBE();

            // Same Id that LoadConfigurations reads, so the saved record is the one shown next
            // time.
            config.Id = 1;
            if (cbInformCpfBeforeInvoice.Active)
            {
                config.InformCpfBeforeInvoice = 1;
            }
            else
            {
                config.InformCpfBeforeInvoice = 0;
            }

            if (cbIncludeTaxWaiter.Active)
            {
                config.IncludeTaxWaiter = 1;
                // The global service-tax flag follows the check box at once, before the database
                // update runs.
                RalnoRa.Utils.GlobalVars.GlobalCalculateServiceTax = true;
            }
            else
            {
                config.IncludeTaxWaiter = 0;
                RalnoRa.Utils.GlobalVars.GlobalCalculateServiceTax = false;
            }

            if (cbPaperCutAutomatically.Active)
            {
                config.PaperCutAutomatically = 1;
            }
            else
            {
                config.PaperCutAutomatically = 0;
            }

            if (cbReductionZonClosingDay.Active)
            {
                config.ReductionZonClosingDay = 1;
            }
            else
            {
                config.ReductionZonClosingDay = 0;
            }

            if (cbIncludeOrderNumber.Active)
            {
                config.IncludeOrderNumber = 1;
            }
            else
            {
                config.IncludeOrderNumber = 0;
            }

            if (cbTaxWaiterType.Active)
            {
                config.TaxWaiterType = 1;
            }
            else
            {
                config.TaxWaiterType = 0;
            }

            // If Update throws, the global config below and the Destroy in OnButtonSaveClicked are
            // skipped, but GlobalCalculateServiceTax has already been changed.
            RalnoRa.Business.XConfigPrinterBrBO.GetInstance().Update(config);

            // The global now holds the new entity itself, so other code sees the saved flags
            // without reloading the record.
            RalnoRa.Utils.GlobalVars.GlobalXConfigPrinterBrBE = config;
        }

        /// <summary>
        /// Has the single XDctrButtonWT parameter that the Clicked subscription in DrawWidgets
        /// binds to.
        /// </summary>
        protected void OnButtonSaveClicked(XDctrButtonWT sender)
        {
            SaveConfigurations();
            // Destroys the window rather than hiding it, so it is rebuilt and reloaded each time
            // it is opened.
            this.Destroy();
        }
    }
}
