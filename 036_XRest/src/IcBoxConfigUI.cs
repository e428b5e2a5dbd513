/*
 * Edits the IcBox settings for a single terminal. The constructor builds the widgets, then
 * LoadData fills them from ConfigProvider and hands the loaded config to IcBoxManager, and only
 * then checks the connection and shows its state. The test and save handlers build an IcBoxConfig
 * from the widgets in the same way and apply the same index range check. Test puts that config on
 * IcBoxManager just long enough to check the connection and then clears it. Save stores the
 * config, keeps it on IcBoxManager and closes the dialog with an Ok response.
 */
using Gtk;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.PosDevices;
using static RalnoRa.Utils.Localization;

namespace XRest
{
    public class IcBoxConfigUI : CommonFormUI
	{
		#region Inicializacao
		
		/// <summary>
		/// Terminal key that is set on every IcBoxConfig this form loads, tests or saves.
		/// </summary>
		private int _terminalId;
		private Window _mainWindow;
		private Entry entryIcBoxId;
		private SpinButton spinRxLevel;
		private SpinButton spinRxMode;
		private CheckButton checkActive;
		private Entry comboPort;
		private string[] availablePorts;
		private Label lStatusDisplay;
		private CheckButton onAnswerNewOrder;
		private SpinButton spinInitialNumberIndexReader;

		private ConfigProvider _configProvider;
		
		public IcBoxConfigUI(Window parent, DialogFlags flags, int terminal) : base (parent,500,400, "IcBoxConfigUI", "Configuração IcBox (Bina)")
		{
			_terminalId = terminal;
			_mainWindow = parent;

			this.Initialize(FormType.OkCancelForm, true);
			
			_configProvider = new ConfigProvider();
			
			// MyBuild must run before LoadData, because LoadData writes into widgets that MyBuild
			// creates. The status label assigned below is also created in MyBuild.
			MyBuild();
			LoadData();

            // This check runs after LoadData has set IcBoxManager.Config. When nothing was stored,
            // that config carries only TerminalId.
            if (!IcBoxManager.CheckConnection(false))
            {
                MessageDG.ShowExclamation(this, "Inicialização", "Nenhum dispositivo detatado, certefique-se que o IcBox está instalado e conectado a este Terminal.");
                lStatusDisplay.Text = "Desconectado";
            }
            else
            {
                lStatusDisplay.Text = "Conectado";
            }
		}

		#endregion

		#region Dados

        public XDctrButtonWT TestButton { get; private set; }
        public XDctrButtonWT HistoryButton { get; private set; }
		private void LoadData()
		{
		    IcBoxConfig config = new IcBoxConfig {TerminalId = _terminalId};
            // When Get returns false, the widgets keep their construction defaults and none of
            // them are overwritten.
            if (_configProvider.Get(config))
            {
                this.entryIcBoxId.Text = config.IcBoxId;
                this.spinRxLevel.Text = ((int) config.RXLevel).ToString();
                this.spinRxMode.Text = ((int) config.RXMode).ToString();
                this.checkActive.Active = config.Active;
                this.comboPort.Text = config.SelectedPort;
                this.onAnswerNewOrder.Active = config.OnAnswerStartNewOrder;
                this.spinInitialNumberIndexReader.Text = config.InitialNumberIndexReader.ToString();
            }

		    // Assigned whether or not Get found stored settings.
		    IcBoxManager.Config = config;
		}

		/// <summary>
		/// These bounds (1 to 20) set both the spin button range and the checks in the test and
		/// save handlers. Field initializers run before the constructor body, so the bounds are
		/// ready when MyBuild uses them.
		/// </summary>
		int maxNumberInitiaIndexReader = 20;
		int minNumberInitiaIndexReader = 1;

        private void MyBuild()
        {
            Label lblStatus = new Label("Estado") {WidthRequest = 100, Xalign = 0};
            lStatusDisplay = new Label();
            lStatusDisplay.ModifyFont(Pango.FontDescription.FromString("Sans 25"));
            HBox mboxStatus = new HBox();
            mboxStatus.PackStart(lblStatus, false, false, 3);
            mboxStatus.PackStart(new Label(), true, true, 3);
            mboxStatus.PackStart(lStatusDisplay, false, false, 3);

            Label lblActive = new Label("Activo") {WidthRequest = 100, Xalign = 0};
            checkActive = new CheckButton();
            HBox mboxActive = new HBox();
            mboxActive.PackStart(lblActive, false, false, 3);
            mboxActive.PackStart(checkActive, true, true, 3);
            
            Label lblId = new Label("Box Id") {WidthRequest = 100, Xalign = 0};
            // Entry(3) caps the id at three characters.
            entryIcBoxId = new Entry(3);
            HBox mboxId = new HBox();
            mboxId.PackStart(lblId, false, false, 3);
            mboxId.PackStart(entryIcBoxId, true, true, 3);
            
            Label lblPort = new Label("Porta") {WidthRequest = 100, Xalign = 0};
            availablePorts = IcBoxManager.GetPorts();
            comboPort = new Entry();
            HBox mboxPort = new HBox();
            mboxPort.PackStart(lblPort, false, false, 3);
            mboxPort.PackStart(comboPort, true, true, 3);
            
            Label lblLevel = new Label("Rx Level") {WidthRequest = 100, Xalign = 0};
            // The RX spin buttons accept 1 to 9 in steps of 1.
            spinRxLevel = new SpinButton(1, 9, 1);
            HBox mboxLevel = new HBox();
            mboxLevel.PackStart(lblLevel, false, false, 3);
            mboxLevel.PackStart(spinRxLevel, true, true, 3);

            Label lblMode = new Label("Rx Mode") { WidthRequest = 100, Xalign = 0 };
            spinRxMode = new SpinButton(1, 9, 1);
            HBox mboxMode = new HBox();
            mboxMode.PackStart(lblMode, false, false, 3);
            mboxMode.PackStart(spinRxMode, true, true, 3);

            Label onAnswerNewOrderLbl = new Label("Novo Pedido após atender") { WidthRequest = 200, Xalign = 0 };
            onAnswerNewOrder = new CheckButton();
            HBox newOrderHBox = new HBox();
            newOrderHBox.PackStart(onAnswerNewOrderLbl, false, false, 3);
            newOrderHBox.PackStart(onAnswerNewOrder, true, true, 3);

            Label initialNumberIndexReaderLbl = new Label("Indice de leitura do número");
            spinInitialNumberIndexReader = new SpinButton(minNumberInitiaIndexReader, maxNumberInitiaIndexReader, 1);
            HBox initialNumberIndexReaderBox = new HBox();
            initialNumberIndexReaderBox.PackStart(initialNumberIndexReaderLbl, false, false, 3);
            initialNumberIndexReaderBox.PackStart(spinInitialNumberIndexReader, false, false, 3);

            VBox vb = new VBox();
            vb.PackStart(mboxStatus, false, false, 3);
            vb.PackStart(mboxActive, false, false, 3);
            vb.PackStart(mboxId, false, false, 3);
            vb.PackStart(mboxPort, false, false, 3);
            
            vb.PackStart(newOrderHBox, false, false, 3);
            vb.PackStart(initialNumberIndexReaderBox, false, false, 3);

            vb.PackStart(new Label(), true, true, 3);

            HBox mbox = new HBox();
            mbox.PackStart(vb, true, true, 5);
            
            // Saving is wired to the form's OK button instead of a button of its own.
            FormButtonOK.Clicked += OnSaveButtonClicked;
            
            TestButton = new XDctrButtonWT(RalnoRa.Utils.ButtonType.AcceptButton);
            TestButton.Text = "Testar";
            FormHBoxButtons.PackStart(TestButton, false, false, 6);
            // ReorderChild moves the test button to index 2 of the form's button row, and the
            // history button goes to index 3, so both sit among the buttons the base form already
            // placed.
            FormHBoxButtons.ReorderChild(TestButton, 2);
            TestButton.Clicked += TestButton_Clicked;

            HistoryButton = new XDctrButtonWT();
            HistoryButton.Text = "Histórico";
            FormHBoxButtons.PackStart(HistoryButton, false, false, 6);
            FormHBoxButtons.ReorderChild(HistoryButton, 3);
            HistoryButton.Clicked += HistoryButton_Clicked;
            
            Content.Add(mbox);
            ShowAll();
        }

        private void HistoryButton_Clicked(XDctrButtonWT button)
        {
            // DestroyWithParent ties the history window to this dialog, and Modal blocks this
            // dialog while the history is open.
            IcBoxHistoryUI form = new IcBoxHistoryUI(this, DialogFlags.DestroyWithParent);
            form.Modal = true;
            form.Show();
        }

        /// <summary>
        /// The default null lets this handler be called directly as well as from the button event.
        /// </summary>
        private void TestButton_Clicked(XDctrButtonWT button = null)
        {
            IcBoxConfig config = new IcBoxConfig { TerminalId = _terminalId };
            config.IcBoxId = this.entryIcBoxId.Text;
            config.RXLevel = this.spinRxLevel.ValueAsInt;
            config.RXMode = this.spinRxMode.ValueAsInt;
            config.Active = this.checkActive.Active;
            config.SelectedPort = comboPort.Text;
            config.OnAnswerStartNewOrder = this.onAnswerNewOrder.Active;

            int initialNumberIndexReaderValue;
            // The check parses the spin button's Text, not its value. An empty string, "0" or "21"
            // shows the warning and stops, while "5" passes.
            if (!int.TryParse(this.spinInitialNumberIndexReader.Text, out initialNumberIndexReaderValue) || minNumberInitiaIndexReader > initialNumberIndexReaderValue || initialNumberIndexReaderValue > maxNumberInitiaIndexReader)
            {
                MessageDG.ShowExclamation(this, Language.Translate(63), string.Format("O índice de leitura tem que ser um número maior ou igual a {0} e menor ou igual {1}", minNumberInitiaIndexReader, maxNumberInitiaIndexReader));
                return;
            }
            config.InitialNumberIndexReader = initialNumberIndexReaderValue;

            // The config is placed on IcBoxManager only for the connection check and is set back
            // to null at the end. After a test the manager holds no config until a save or a new
            // LoadData.
            IcBoxManager.Config = config;

            if (!IcBoxManager.CheckConnection(true))
            {
                lStatusDisplay.Text = "Desconectado";
            }
            else
            {
                lStatusDisplay.Text = "Conectado";
            }

            IcBoxManager.Config = null;
        }
        
		private void OnSaveButtonClicked(XDctrButtonWT button)
		{
		    IcBoxConfig config = new IcBoxConfig { TerminalId = _terminalId };
		    config.IcBoxId = this.entryIcBoxId.Text;
		    config.RXLevel = this.spinRxLevel.ValueAsInt;
		    config.RXMode = this.spinRxMode.ValueAsInt;
		    config.Active = this.checkActive.Active;
		    config.SelectedPort = comboPort.Text;
		    config.OnAnswerStartNewOrder = this.onAnswerNewOrder.Active;

		    int initialNumberIndexReaderValue;
		    if (!int.TryParse(this.spinInitialNumberIndexReader.Text, out initialNumberIndexReaderValue) || minNumberInitiaIndexReader > initialNumberIndexReaderValue || initialNumberIndexReaderValue > maxNumberInitiaIndexReader)
		    {
                MessageDG.ShowExclamation(this, Language.Translate(63), string.Format("O índice de leitura tem que ser um número maior ou igual a {0} e menor ou igual {1}", minNumberInitiaIndexReader, maxNumberInitiaIndexReader));
                return;
            }
		    config.InitialNumberIndexReader = initialNumberIndexReaderValue;

            // The config is stored first, then made current in IcBoxManager. Respond(Ok) reports
            // acceptance to the caller before Destroy closes the window.
            _configProvider.Save(config);
			IcBoxManager.Config = config;
			this.Respond(ResponseType.Ok);
			this.Destroy();

		}

		#endregion
    }
}
