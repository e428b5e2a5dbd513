/*
 * Saves the terminal settings edited in this window. OnButtonSaveClicked checks the terminal id,
 * loads the stored terminal or starts a new one, copies the widget values into _terminal and its
 * TerminalMisc, and then persists it. Along the way it writes fixed and delivery printer records
 * through _printerControl, cash machine, TPA and delivery printer configs through _configProvider,
 * and hardware and printer data into a PreConfigBO that is saved only after the terminal. An
 * exception in the main copy block logs, shows a message and returns before the terminal is saved,
 * but writes already made by then stay in place. When the edited id equals IniFile.Terminal, the
 * new values are also pushed into IniFile.TerminalConfiguration, GlobalVars and the item selection
 * window.
 */
using Gtk;
using System;
using System.Data;
using System.Linq;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Utils;
using RalnoRa.ViewModel;
using static RalnoRa.Utils.Localization;
using RalnoRa.Framework;
using RalnoRa.PosDevices;
using System.Drawing.Printing;
using System.Windows.Forms;

using RalnoRa.Data;
using RalnoRa.License;

namespace XRest
{
    public partial class TerminalUI : Gtk.Window
    {
        /// <summary>
        /// Runs as one pass: validate, build _terminal, write printer and device configs, recompute
        /// the board limit, save the optional X64 device config, and finally save the terminal and
        /// apply it live. Each early return leaves the window open with the current widget values.
        /// </summary>
        protected void OnButtonSaveClicked(XDctrButtonWT sender)
        {
            // Set once the lookup finds no stored terminal. It picks Save's new-record path and
            // whether OnCreate or OnUpdate is raised at the end.
            bool savingNewTerminal = false;
            // Gathers hardware and printer settings during the copy steps. Its own Save is called
            // only after the terminal record is saved.
            PreConfigBO preConfigBo = new PreConfigBO();


            // Any value that fails to convert becomes 0. That value is then rejected by the check
            // below, so a bad id never reaches the lookup.
            int terminalId;
            try
            {
                terminalId = Convert.ToInt32(txtTerminalId.Value);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                terminalId = 0;
            }

            // Zero and negative ids are refused. Terminal ids must be positive.
            if (terminalId <= 0)
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(4102));
                return;
            }

            // When electronic invoicing is configured, the establishment code is required. An
            // empty field stops the save before anything is loaded or written.
            if (string.IsNullOrEmpty(txtEstablishmentFE.Text)&&GlobalVars.IsElectronicInvoiceAOConfigured) { 
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(47423));
                return;
            }

            // Everything inside this try shares one handler. Any throw, such as a Convert.ToInt32
            // on non-numeric text, logs the error, shows a message and returns without saving the
            // terminal.
            try
            {
                // Verifica se já existe o TERMINAL no bd
                try
                {
                    // A throwing lookup is treated the same as a missing terminal, so the id is
                    // saved as a new record.
                    _terminal = _terminalProvider.Get(terminalId);
                }
                catch
                {
                    _terminal = null;
                }

                if (_terminal == null)
                {
                    // A new terminal needs its TerminalMisc object created here, because many
                    // later steps write straight into _terminal.TerminalMisc.
                    savingNewTerminal = true;

                    _terminal = new TerminalBE();
                    _terminal.TerminalMisc = new TerminalMisc();
                }

                // If this prompt is answered No, the method stops before any widget value is
                // copied. _terminal has already been reloaded or replaced at this point, though.
                if (AskForCashierClosingIfBlindConfigWasDisabled() == MessageResult.No)
                    return;

                _terminal.Id = terminalId;
                _terminal.Description = txtDescription.Text.Trim();

                // Blank numeric fields are stored as 0. Non-numeric text throws and falls to the
                // outer catch.
                if (txtBar.Text.Trim() == "")
                {
                    _terminal.Bar = 0;
                }
                else
                {
                    _terminal.Bar = Convert.ToInt32(txtBar.Text.Trim());
                }

                if (txtDefaultWaiterId.Text.Trim() == "")
                {
                    _terminal.DefaultUserId = 0;
                }
                else
                {
                    _terminal.DefaultUserId = Convert.ToInt32(txtDefaultWaiterId.Text.Trim());
                }

                if (txtDefaultObjectId.Text.Trim() == "")
                {
                    _terminal.DefaultObjectId = 0;
                }
                else
                {
                    _terminal.DefaultObjectId = Convert.ToInt32(txtDefaultObjectId.Text.Trim());

                    // This runs only with exclusive boards enabled and a positive object id. A
                    // positive result from VerifyDefaultObjectId for this terminal and object
                    // stops the save.
                    if (_terminal.DefaultObjectId > 0 && GlobalVars.GlobalXConfigBE.ExclusiveBoards && _terminalProvider.VerifyDefaultObjectId(terminalId, _terminal.DefaultObjectId) > 0)
                    {
                        MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(43201));
                        return;
                    }

                }

                if (txtInitialPage.Text.Trim() == "")
                {
                    _terminal.InitialPage = 0;
                }
                else
                {
                    _terminal.InitialPage = Convert.ToInt32(txtInitialPage.Text.Trim());
                }

                // A blank sale zone and any value below 1 both end up as shop 1. For example, "0"
                // parses to 0 and is then raised to 1.
                if (txtSaleZone.Text.Trim() == "")
                {
                    _terminal.IdShop = 1;
                }
                else
                {
                    _terminal.IdShop = this.txtSaleZone.GetIntiger();
                }
                if (_terminal.IdShop < 1)
                {
                    _terminal.IdShop = 1;
                }

                // The combo index selects from _warehouseList directly. An index outside the list
                // throws into the outer catch.
                _terminal.DefaultWarehouseId = _warehouseList[cmbWarehouse.Active].Id;

                _terminal.BoardType = rdbtnBoardTypeSimple.Active ? "simple" : "image";
                
                _terminal.HasX64Device = chkX64.Active;

                _terminal.EstablishmentFE = txtEstablishmentFE?.Text;

                _terminal.DrawerPort = cmbDrawerPort.ActiveText;
                _terminal.DrawerDriver = cmbDrawerDriver.Active;

                _terminal.VideoPort = cmbVideoPort.ActiveText;

                _terminal.DisplayPort = cmbDisplayPort.ActiveText;
                _terminal.DisplayDriver = cmbDisplayDriver.Active;
                _terminal.InitialDisplayMessage = _initialDisplayMessage;
                _terminal.FinalDisplayMessage = _finalDisplayMessage;
                _terminal.DisplayTimout = _displayTimout;
                _terminal.DspLicenceMsg = _dspLicenceMsg;

                _terminal.TradeBalancePort = cmbTradeBalancePort.ActiveText;
                _terminal.TradeBalanceDriver = cmbTradeBalanceDriver.Active;

                _terminal.ScannerPort = cmbScannerPort.ActiveText;

                // This runs after every port and driver field above has been set, so PreConfigBO
                // receives the final hardware values.
                preConfigBo.SetHardwareConfig(_terminal);

                _terminal.ExternalExe = txtExternalApplication.Text;

                // In Brazil the online print checkbox is ignored unless MEI is active, and
                // PrintOnline is forced on. Everywhere else the checkbox is used as is.
                if (!GlobalVars.GlobalIsBrazil || _terminal.TerminalMisc.MEIActive)
                {
                    _terminal.PrintOnline = chkOnlinePrint.Active;
                }
                else
                {
                    _terminal.PrintOnline = true;
                }
                _terminal.ShowLastSaleInformation = chkShowLastSaleInformation.Active;

                // For PrimeVendas, saving customers on tables is always on, whatever the checkbox
                // shows.
                if (SolroMex.XDProgram == XDProg.PrimeVendas)
                    _terminal.SaveCustomerOnTables = true;
                else
                    _terminal.SaveCustomerOnTables = chkSaveCustomerOnTables.Active;

                _terminal.TerminalMisc.TransfersSendCustomer = chkTransfersSendCustomer.Active;
                // Full customer transfer implies partial transfer. Ticking only the full box
                // stores both flags as true.
                _terminal.TerminalMisc.PartialTransfersSendCustomer = chkPartialTransfersSendCustomer.Active || chkTransfersSendCustomer.Active;
                _terminal.TerminalMisc.TransferGuideMustBePrinted = chknTransferGuideMustBePrinted.Active;

                _terminal.DirectBarcode = chkDirectBarcode.Active;
                _terminal.AltBarcodeMode = chkAltBarcode.Active;

                _terminal.HideBCInput = chkHideBCInput.Active;
                _terminal.KeyboardOnly = chkOnlyKeyboard.Active;
                _terminal.TerminalMisc.AutoShowVirtualKeyboard = chkAutoShowVirtualKeyboard.Active;
                
                _terminal.RequestBarNumber = chkRequestBarNumber.Active;
                _terminal.CloseMessages = chkCloseMessages.Active;
                _terminal.UnlimitedNumberTables = chkUnlimitedNumberTables.Active;

                _terminal.ReadNumberOnly = chkReadNumberOnly.Active;
                _terminal.RecalculateOnTransfer = chkRecalculateOnTransfer.Active;
                _terminal.TerminalMisc.SoundOnMessages = chkSoundOnMessages.Active;
                _terminal.TerminalMisc.CustomerSelectionConfirmation = chkCustomerSelectionConfirmation.Active;

                _terminal.TerminalMisc.NameTableWithCustomer = chkNameTableWithCustomer.Active;
                _terminal.TerminalMisc.ShowUserOnBoards = chkShowUserOnBoards.Active;
                _terminal.TerminalMisc.AlwaysAskAlternativeTable = chkAlwaysAskAlternativeTable.Active;
                _terminal.TerminalMisc.FamixShowGroupItemsOnly = chkFamixShowGroupItemsOnly.Active;
                _terminal.TerminalMisc.ShowPriceInItemsButtons = chkShowPriceInItemsButtons.Active;
                _terminal.TerminalMisc.UseShortDescription = chkUseShortDescription.Active;
                _terminal.TerminalMisc.FamixShowNavigationBar = chkFamixShowNavigationBar.Active;
                _terminal.TerminalMisc.FamixShowMultiLevelBar = chkFamixShowMultiLevelBar.Active;
                _terminal.TerminalMisc.FamixSortItemsByName = chkFamixSortItemsByName.Active;
                _terminal.TerminalMisc.FamixSortItemGroupsByName = chkFamixSortItemGroupsByName.Active;
                // Combo indices 1, 2 and 3 map to fixed series codes. Index 0 and any other value
                // store an empty string.
                _terminal.TerminalMisc.TerminalAplicationSeriesCriteria = cbTerminalSeries.Active == 1 ? "1522" : cbTerminalSeries.Active == 2 ? "1523" : cbTerminalSeries.Active == 3 ? "2123" : string.Empty;

                _terminal.TerminalMisc.XPrinter = XPrinters;

                // Subtotal termina a mesa
                _terminal.SubtotalMaintainsBoard = chkSubtotalMaintainsBoard.Active;

                #region Backup

                // For client country code 351 the backup schedule must be between 1 and 90. An
                // empty field or a value outside that range shows a message and stops the save.
                if (RalnoRa.Utils.SolroMex.ClientCountryCode == 351)
                {
                    //va,ores permitidos 
                    if (string.IsNullOrEmpty(txBackup.Text) || (Convert.ToInt32(txBackup.Text) > 90) || (Convert.ToInt32(txBackup.Text) <= 0))
                    {
                        MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(15023));
                        return;
                    }
                }

                // Outside the 351 check, an empty field makes Convert.ToInt32 throw into the outer
                // catch. A zero or negative value is stored as 0 and an info message is shown, but
                // the save continues.
                _terminal.BackupSchedule = Convert.ToInt32(txBackup.Text);
                if (_terminal.BackupSchedule <= 0)
                {
                    _terminal.BackupSchedule = 0;
                    MessageDG.ShowInfo(this, Constant.ApplicationName, Language.Translate(39950));
                }
                #endregion

                #region Guardar cash machine e tpa machine

                // Switching the cash machine driver happens only when the module is licensed,
                // protection has not expired, and the terminal being edited is the one this
                // program runs as. Driver changes for other terminals are not stored here.
                if (SolroMex.IsModuleActive(LicenseModules.ConfigureCashMachine) &&
                    !SolroMex.IsActiveProtectionExpired && IniFile.Terminal == terminalId)
                {
                    // Sets the process-wide current machine from the combo index. The config then
                    // records the driver by its runtime type name.
                    CashMachine.Current = CashMachine.AllMachines[cbCashMachine.Active];

                    CashMachineConfig config = new CashMachineConfig
                    {
                        SelectedDriver = CashMachine.Current.GetType().Name
                    };

                    _configProvider.Save(config);

                    // Shutdown and startup run only when the driver type actually changes. The old
                    // driver is shut down before the new one starts, and either operation may be
                    // absent.
                    if (_currentCashMachine.GetType() != CashMachine.Current.GetType())
                    {
                        _currentCashMachine.ShutdownOperation?.Execute(null);
                        CashMachine.Current.StartupOperation?.Execute(null);
                    }
                }

                // Uses the same licence, protection and local-terminal rule as the cash machine,
                // applied to the TPA driver.
                if (SolroMex.IsModuleActive(LicenseModules.ConfigureTpaMachine) && !SolroMex.IsActiveProtectionExpired &&
                    IniFile.Terminal == terminalId)
                {
                    TpaMachine.Current = TpaMachine.AllMachines[cbTpaMachine.Active];
                    
                    TpaMachineConfig config = new TpaMachineConfig
                    {
                        SelectedDriver = TpaMachine.Current.GetType().Name
                    };
                    
                    _configProvider.Save(config);

                    // As with the cash machine, a type change shuts down the previous TPA driver
                    // and starts the new one. Selecting the same type again does nothing.
                    if (_currentTpaMachine.GetType() != TpaMachine.Current.GetType())
                    {
                        _currentTpaMachine.ShutdownOperation?.Execute(null);
                        TpaMachine.Current.StartupOperation?.Execute(null);
                    }
                }
               
                #endregion


                //campo para obrigar o fecho cego( novamente)
                _terminal.BlindClose = ckBlind.Active;

                _terminal.OnlineVat = chkOnlineVat.Active;
                _terminal.TerminalMisc.UseButtonLongPress = chkButtonLongPress.Active;
                // Stored as 1 or 0 rather than a bool.
                _terminal.DocumentSortMode = (chkDocumentSortMode.Active == true ? 1 : 0);
                _terminal.RequestVatOnAccount = chkRequestVatOnAccount.Active;
                _terminal.TerminalMisc.PrintOrderOnCloseAccount = chkPrintOrdeOnCloseAccount.Active;
                _terminal.TerminalMisc.AssignToMenu = chkAssignToMenu.Active;
                _terminal.TerminalMisc.HideCashierOpeningValue = chkHideCashOpening.Active;

                _terminal.BlockCashier = ckBlockCashier.Active;

                // Graphic table selection is always stored as false for PrimeVendas.
                _terminal.TerminalMisc.GraficTableSelection = SolroMex.XDProgram != XDProg.PrimeVendas && chkGraficTableSelection.Active;
                _terminal.TerminalMisc.ShowLineDiscount = chkShowLineDiscount.Active;

                _terminal.TerminalMisc.HideGridControls = chkHideGridControls.Active;

                _terminal.TerminalMisc.KeepTableArrowOrders = chkKeepTableArrowOrders.Active;

                // A delay is stored only when the checkbox is ticked and the value is positive.
                // For example, ticked with 0 stores 0, and unticked with 5 also stores 0.
                if (chkCardSystemDelay.Active && txtCardSystemDelay.GetIntiger() > 0)
                    _terminal.TerminalMisc.CardSystemDelay = txtCardSystemDelay.GetIntiger();
                else
                    _terminal.TerminalMisc.CardSystemDelay = 0;

                _terminal.ShowTableTime = (chkShowTableTime.Active == true ? 1 : 0);

                _terminal.CheckDocumentReference = chkCheckDocumentReference.Active;
                _terminal.AutoRecalculateDocument = chkAutoRecalculateDocument.Active;

                // Both grid sizes must be integer text. Anything else throws into the outer catch.
                _terminal.GridTextSize = Convert.ToInt32(entryGridTextSize.Text);
                _terminal.GridCellHeight = Convert.ToInt32(entryGridCellHeight.Text);

                // For the local terminal the grid font and row margin change at once, before the
                // record is even saved. Document reference checking and table time are also copied
                // into the live configuration here.
                if (IniFile.Terminal == terminalId)
                {
                //atualiza o tamanho da linha e letra da grelha em tempo real
                ItemsSelectionWT.GetInstance().dataGridListView.SetTextFont(@"Bold " +
                    ViewUtils.scaleHeight(_terminal.GridTextSize));

                // When scaleSizeHeight is nonzero, 10 is added before scaling. For example, a
                // height of 30 is scaled as 40.
                ItemsSelectionWT.GetInstance().dataGridListView.SetTextMargin(ViewUtils.scaleHeight(ViewUtils.scaleSizeHeight == 0 ? _terminal.GridCellHeight: _terminal.GridCellHeight+10));

                //realiza alterações de métodos e configurações em tempo de execução
                IniFile.TerminalConfiguration.CheckDocumentReference = _terminal.CheckDocumentReference;
                IniFile.TerminalConfiguration.ShowTableTime = _terminal.ShowTableTime;
                }

                _terminal.FontSizePizzaItems = Convert.ToInt32(entryFontSizePizzaItems.Text);

                try
                {
                    // A margin that fails to parse is stored as 0 instead of stopping the save.
                    _terminal.CxMargin = StringUtils.StringToDouble(entryMargin.Text.Trim());
                }
                catch (Exception)
                {
                    _terminal.CxMargin = 0;
                }

                //salva o numero de tentativas para ativar o cartão
                try
                {
                    // Total and remaining tries are both reset to the entered value. If the text
                    // is not an integer, both fall back to 3.
                    _terminal.CxTries = Convert.ToInt32(entryTries.Text.Trim());
                    _terminal.CxRemainingTries = Convert.ToInt32(entryTries.Text.Trim());
                }
                catch (Exception)
                {
                    _terminal.CxTries = 3;
                    _terminal.CxRemainingTries = 3;
                }

                _terminal.CardSystem = chkCardSystem.Active;
                _terminal.ShowConsumption = chkShowConsumption.Active;
                _terminal.ReasonsCancellation = chkReasonsCancellation.Active;

                _terminal.StartWithTables = chkStartWithTables.Active;
                // When the initial group option is unticked, -1 is stored instead of a group id.
                if (chkUseFamixInitialGroupId.Active)
                {
                    _terminal.FamixInitialGroupId = this.txtFamixInitialGroupId.GetIntiger();
                }
                else
                    _terminal.FamixInitialGroupId = -1;

               
                _terminal.ShowCustomerBoard = chkShowCustomerBoard.Active;
                _terminal.ShowFacObs = chkShowFacObs.Active;
                _terminal.AskNumberPersons = chkAskNumberPersons.Active;
                _terminal.PriceIncome = chkPriceIncome.Active;

                _terminal.AutoTableRefresh = cbkAutoTableRefresh.Active;

                // Combo index 0 means no default series. Index n maps to _listDocSeries[n - 1], so
                // index 2 stores the id of the list's second entry.
                if (cmbDefaultSerie.Active <= 0)
                {
                    _terminal.DefaultSerieId = 0;
                }
                else
                {
                    _terminal.DefaultSerieId = _listDocSeries[cmbDefaultSerie.Active - 1].Id;
                }

                // ElementAtOrDefault yields null for -1 or an index past the end, and that becomes
                // account id 0.
                _terminal.DefaultAccountId = _onlineCashierAccounts.ElementAtOrDefault(cmbDefaultBusinessAccount.Active)?.Id ?? 0;

                // Uses the same offset-by-one rule as the series: index 0 stores 0 and index n
                // reads _listDocType[n - 1].
                if (cmbDefaultDocument.Active <= 0)
                {
                    _terminal.DefaultDocumentTypeId = 0;
                }
                else
                {
                    _terminal.DefaultDocumentTypeId = _listDocType[cmbDefaultDocument.Active - 1].Id;
                }

                // Counts rows in TmpDocumentsTables. The result is used to decide whether any
                // tables are currently open.
                string sql = @"SELECT ifnull( count( Id ) , 0 ) AS Id
										      FROM TmpDocumentsTables;";

                DataRow dr = Db.CurrentDatabase.GetDataRow(sql);

                int mesasEmUso = 0;

                // When no row comes back, zero open tables is assumed.
                if (dr != null)
                {

                    mesasEmUso = Convert.ToInt32(dr[0].ToString());
                }

                //não permite alterar a moeda se existir mesas abertas
                if (_terminal.DefaultCurrency != GlobalVars.GlobalCurrencyList[cmbDefaultCurrency.Active].Id && mesasEmUso > 0)
                {
                    MessageDG.ShowInfo(this, Constant.ApplicationName, Language.Translate(14014));
                    return;
                }

                // Index 0 stores currency id 1 and, for the local terminal, makes the first list
                // entry the current currency.
                if (cmbDefaultCurrency.Active <= 0)
                {
                    _terminal.DefaultCurrency = 1;
                    if (IniFile.Terminal == terminalId)
                        GlobalVars.GlobalActualCurrency = GlobalVars.GlobalCurrencyList[0];
                }
                else
                {
                    _terminal.DefaultCurrency = GlobalVars.GlobalCurrencyList[cmbDefaultCurrency.Active].Id;
                    if (IniFile.Terminal == terminalId)
                        GlobalVars.GlobalActualCurrency = GlobalVars.GlobalCurrencyList[cmbDefaultCurrency.Active];
                }
                // Runs with the series and document type ids chosen above, so it must stay after
                // those assignments.
                UpdateSessionDateView(_terminal.Id, _terminal.DefaultSerieId, _terminal.DefaultDocumentTypeId);
               
                var subTotalPrinter = new PrinterFixedBE();
                // Reuses the printer code already stored for this terminal and output, so the save
                // updates that printer rather than adding another.
                subTotalPrinter.Id = PrinterFixedBO.GetInstance().GetPrinterCode(terminalId, (int)TerminalPrinterOutput.PrinterEnum.PrinterSubTotal);
                try
                {
                    // The printer may belong to another terminal. If the field is not an integer,
                    // the edited terminal's own id is used.
                    subTotalPrinter.TerminalId = Convert.ToInt32(entrySubTotalTerminal.Text.Trim());
                }
                catch (Exception)
                {
                    subTotalPrinter.TerminalId = Convert.ToInt32(txtTerminalId.Value);
                }
                // Driver index 0, or a driver index that maps to an empty driver string, marks the
                // printer as unused by setting TerminalId to 0. Port and map are set only when a
                // driver is chosen.
                if (cmbSubTotalDriver.Active <= 0)
                {
                    subTotalPrinter.TerminalId = 0;
                }
                else
                {
                    subTotalPrinter.Port = cmbSubTotalPort.ActiveText;
                    subTotalPrinter.PrinterMap = txtSubTotalMap.Text.Trim();
                    subTotalPrinter.Driver = PrinterFixedBO.GetInstance().GetPrinterDriverString(cmbSubTotalDriver.Active);
                    subTotalPrinter.DriverId = cmbSubTotalDriver.Active;

                    if (subTotalPrinter.Driver == "")
                    {
                        subTotalPrinter.TerminalId = 0;
                    }
                }

                // An invalid copy count is written back into the field as "1" before it is parsed,
                // so the field shows the value that was saved.
                if (!txtSubTotalPrintCopies.IsValid)
                    txtSubTotalPrintCopies.Text = "1";
                subTotalPrinter.NumberCopies = Convert.ToInt32(txtSubTotalPrintCopies.Text);

                // Each printer goes to PreConfigBO for its later save, and is also written at once
                // through _printerControl under its output kind.
                preConfigBo.SetSubTotalPrinter(subTotalPrinter);
                _printerControl.SavePrintingInformation(subTotalPrinter, ((int)TerminalPrinterOutput.PrinterEnum.PrinterSubTotal));

                // The total printer follows the same rules as the subtotal printer, using its own
                // widgets and the total output kind.
                var totalPrinter = new PrinterFixedBE();
                totalPrinter.Id = PrinterFixedBO.GetInstance().GetPrinterCode(terminalId, (int) TerminalPrinterOutput.PrinterEnum.PrinterTotal);
                try
                {
                    totalPrinter.TerminalId = Convert.ToInt32(entryTotalTerminal.Text.Trim());
                }
                catch (Exception)
                {
                    totalPrinter.TerminalId = Convert.ToInt32(txtTerminalId.Value);
                }
                if (cmbTotalDriver.Active <= 0)
                {
                    totalPrinter.TerminalId = 0;
                }
                else
                {
                    totalPrinter.Port = cmbTotalPort.ActiveText;
                    totalPrinter.PrinterMap = txtTotalMap.Text.Trim();
                    totalPrinter.DriverId = cmbTotalDriver.Active;
                    totalPrinter.Driver = PrinterFixedBO.GetInstance().GetPrinterDriverString(cmbTotalDriver.Active);

                    if (totalPrinter.Driver == "")
                    {
                        totalPrinter.TerminalId = 0;
                    }
                }

                if (!txtTotalPrintCopies.IsValid)
                    txtTotalPrintCopies.Text = "1";
                totalPrinter.NumberCopies = Convert.ToInt32(txtTotalPrintCopies.Text);

                preConfigBo.SetTotalPrinter(totalPrinter);
                _printerControl.SavePrintingInformation(totalPrinter, ((int)TerminalPrinterOutput.PrinterEnum.PrinterTotal));

                // The closure printer is stored under the PrinterOther output kind and follows the
                // same empty-driver and copy-count rules.
                var closurePrinter = new PrinterFixedBE();
                closurePrinter.Id = PrinterFixedBO.GetInstance().GetPrinterCode(terminalId, (int)TerminalPrinterOutput.PrinterEnum.PrinterOther);
                try
                {
                    closurePrinter.TerminalId = Convert.ToInt32(entryOtherTerminal.Text.Trim());
                }
                catch (Exception)
                {
                    closurePrinter.TerminalId = Convert.ToInt32(txtTerminalId.Value);
                }

                if (cmbOtherDriver.Active <= 0)
                {
                    closurePrinter.TerminalId = 0;
                }
                else
                {
                    closurePrinter.Port = cmbOtherPort.ActiveText;
                    closurePrinter.PrinterMap = txtOtherMap.Text.Trim();
                    closurePrinter.DriverId = cmbOtherDriver.Active;
                    closurePrinter.Driver = PrinterFixedBO.GetInstance().GetPrinterDriverString(cmbOtherDriver.Active);

                    if (closurePrinter.Driver == "")
                    {
                        closurePrinter.TerminalId = 0;
                    }
                }

                if (!txtOtherPrintCopies.IsValid)
                    txtOtherPrintCopies.Text = "1";
                closurePrinter.NumberCopies = Convert.ToInt32(txtOtherPrintCopies.Text);

                preConfigBo.SetClosurePrinter(closurePrinter);
                _printerControl.SavePrintingInformation(closurePrinter, ((int)TerminalPrinterOutput.PrinterEnum.PrinterOther));

                // pedidos na backoffice
                DeliveryPrinterConfig deliveryPrinterConfig = new DeliveryPrinterConfig
                {
                    SecondaryId = terminalId.ToString()
                };

                // Delivery printers take their ids from GetDeliveryPrinterId instead of
                // GetPrinterCode. The ids are collected in a DeliveryPrinterConfig keyed by the
                // terminal id as a string.
                var subTotalDeliveryPrinter = new PrinterFixedBE();
                subTotalDeliveryPrinter.Id = PrinterFixedBO.GetInstance().GetDeliveryPrinterId(terminalId, (int)TerminalPrinterOutput.PrinterEnum.PrinterSubTotal);
                try
                {
                    subTotalDeliveryPrinter.TerminalId = Convert.ToInt32(entryDeliverySubTotalTerminal.Text.Trim());
                }
                catch (Exception)
                {
                    subTotalDeliveryPrinter.TerminalId = Convert.ToInt32(txtTerminalId.Value);
                }
                // Driver index 0 disables the delivery subtotal printer, and so does a driver
                // index that maps to an empty driver string.
                if (cmbDeliverySubTotalDriver.Active <= 0)
                {
                    subTotalDeliveryPrinter.TerminalId = 0;
                }
                else
                {
                    subTotalDeliveryPrinter.Port = cmbDeliverySubTotalPort.ActiveText;
                    subTotalDeliveryPrinter.PrinterMap = entryDeliverySubTotalMap.Text.Trim();
                    subTotalDeliveryPrinter.Driver = PrinterFixedBO.GetInstance().GetPrinterDriverString(cmbDeliverySubTotalDriver.Active);
                    subTotalDeliveryPrinter.DriverId = cmbDeliverySubTotalDriver.Active;

                    if (subTotalDeliveryPrinter.Driver == "")
                    {
                        subTotalDeliveryPrinter.TerminalId = 0;
                    }

                }

                if (!entryDeliverySubTotalQuantityCopies.IsValid)
                    entryDeliverySubTotalQuantityCopies.Text = "1";
                subTotalDeliveryPrinter.NumberCopies = Convert.ToInt32(entryDeliverySubTotalQuantityCopies.Text);

                preConfigBo.SetSubTotalPrinter(subTotalDeliveryPrinter);
                _printerControl.SavePrintingInformation(subTotalDeliveryPrinter, ((int)TerminalPrinterOutput.PrinterEnum.PrinterSubTotal));

                // Read after SavePrintingInformation, so the config records whatever id the
                // printer has at that point.
                deliveryPrinterConfig.SContaPrinterId = subTotalDeliveryPrinter.Id;

                var totalDeliveryPrinter = new PrinterFixedBE();
                totalDeliveryPrinter.Id = PrinterFixedBO.GetInstance().GetDeliveryPrinterId(terminalId, (int)TerminalPrinterOutput.PrinterEnum.PrinterTotal);
                try
                {
                    totalDeliveryPrinter.TerminalId = Convert.ToInt32(entryDeliveryTotalTerminal.Text.Trim());
                }
                catch (Exception)
                {
                    totalDeliveryPrinter.TerminalId = Convert.ToInt32(txtTerminalId.Value);
                }
                // Here only driver index 0 sets TerminalId to 0. An empty driver string leaves the
                // terminal id as entered.
                if (cmbDeliveryTotalDriver.Active <= 0)
                {
                    totalDeliveryPrinter.TerminalId = 0;
                }
                else
                {
                    totalDeliveryPrinter.Port = cmbDeliveryTotalPort.ActiveText;
                    totalDeliveryPrinter.PrinterMap = entryDeliveryTotalMap.Text.Trim();
                    totalDeliveryPrinter.DriverId = cmbDeliveryTotalDriver.Active;
                    totalDeliveryPrinter.Driver = PrinterFixedBO.GetInstance().GetPrinterDriverString(cmbDeliveryTotalDriver.Active);
                }

                if (!entryDeliveryTotalQuantityCopies.IsValid)
                    entryDeliveryTotalQuantityCopies.Text = "1";
                totalDeliveryPrinter.NumberCopies = Convert.ToInt32(entryDeliveryTotalQuantityCopies.Text);

                preConfigBo.SetTotalPrinter(totalDeliveryPrinter);
                _printerControl.SavePrintingInformation(totalDeliveryPrinter, ((int)TerminalPrinterOutput.PrinterEnum.PrinterTotal));

                deliveryPrinterConfig.FContaPrinterId = totalDeliveryPrinter.Id;

                // The delivery printer ids for this terminal are stored as one config record.
                _configProvider.Save(deliveryPrinterConfig);
                #region Licença

                // The board limit depends on the program. IGP has no limit, XPizza is fixed at
                // 200, and the others use the highest FinalValue among board zones.
                if (RalnoRa.Utils.SolroMex.XDProgram == XDProg.IGP)
                {
                    GlobalVars.GlobalMaxBoardNumber = int.MaxValue;
                }
                else if (RalnoRa.Utils.SolroMex.XDProgram == XDProg.XPizza)
                {
                    GlobalVars.GlobalMaxBoardNumber = 200;
                }
                else
                {
                    // If Max throws, for example on an empty zone list, the error is logged and
                    // the default of 200 is kept.
                    if (RalnoRa.Utils.SolroMex.MaxTableNumber == 0)
                    {
                        int maxBoardNumber = 200;

                        try
                        {
                            maxBoardNumber = GlobalVars.GlobalListBoardZone.Max(l => l.FinalValue);
                        }
                        catch (Exception ex)
                        {
                            Log.Write(ex);
                        }

                        GlobalVars.GlobalMaxBoardNumber = maxBoardNumber;
                    }
                    else
                    {
                        int maxBoardNumber = 200;
                        try
                        {
                            maxBoardNumber = GlobalVars.GlobalListBoardZone.Max(l => l.FinalValue);
                        }
                        catch (Exception ex)
                        {
                            Log.Write(ex);
                        }
                        GlobalVars.GlobalMaxBoardNumber = maxBoardNumber;
                        // A nonzero licence limit caps the zone maximum. For example, zones up to
                        // 350 with a limit of 250 give 250, and zones up to 120 keep 120.
                        GlobalVars.GlobalMaxBoardNumber = GlobalVars.GlobalMaxBoardNumber > SolroMex.MaxTableNumber ? SolroMex.MaxTableNumber : GlobalVars.GlobalMaxBoardNumber;
                    }
                }

                #endregion

            }
            catch (Exception ex)
            {
                // Reached for any throw in the copy steps. The terminal record and PreConfigBO are
                // not saved, but printer, device and delivery configs written earlier are kept.
                Log.Write(ex);
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(4105));
                return;
            }

            try
            {
                // The X64 device config is saved only when the X64 option is ticked and a port is
                // chosen. A failure here shows an error, but the terminal save below still runs.
                if (chkX64.Active)
                {
                    int _baudRate;
                    // Speed index 0 means 19200 baud. Every other index means 38400.
                    if (cmbX64Speed.Active == 0)
                    {
                        _baudRate = 19200;
                    }
                    else
                    {
                        _baudRate = 38400;
                    }
                    if (!string.IsNullOrEmpty(cmbX64Port.ActiveText))
                    {
                        int _port = 1;
                        // The port number is taken from the last character of the port text, so
                        // "COM3" gives 3. TryParse writes 0 when that character is not a digit,
                        // replacing the initial 1.
                        Int32.TryParse(cmbX64Port.ActiveText.Substring(cmbX64Port.ActiveText.Length - 1, 1), out _port);

                        // The licence field must be integer text. Otherwise this throws into the
                        // catch below.
                        X64.SaveConfigBase(Convert.ToInt32(entryX64Lic.Text.Trim()), _port, "", true, _baudRate);
                    }
                }

            }
            catch (Exception ex)
            {
                Log.Write(ex);
                MessageDG.ShowError(this, Constant.ApplicationName, Language.Translate(4104));
            }

            try
            {
                // The flag from the lookup decides between insert and update. The matching
                // DataOperationsManager event is raised only after the save succeeds.
                _terminalProvider.Save(_terminal, savingNewTerminal);

                if (savingNewTerminal)
                {
                    DataOperationsManager.OnCreate(_terminal);
                }
                else
                {
                    DataOperationsManager.OnUpdate(_terminal);
                }

                // The hardware and printer data gathered during the copy steps are written only
                // now, after the terminal record itself.
                preConfigBo.Save();

                // For the terminal this program runs as, the saved record replaces the live
                // configuration. An initial page of 0 is treated as page 1.
                if (IniFile.Terminal == _terminal.Id)
                {
                    IniFile.TerminalConfiguration = _terminal;
                    GlobalVars.GlobalInitialPageNumber = _terminal.InitialPage == 0 ? 1 : _terminal.InitialPage;

                    //Actualiza o keyboardmapper
                    ItemsSelectionWT.GetInstance().mainWindow.keyboardMapper.ReadBarcodes = _terminal.DirectBarcode;
                    
                    // The keyboard mapper gets the new barcode modes so scanning behaves
                    // differently at once, without a restart.
                    ItemsSelectionWT.GetInstance().mainWindow.keyboardMapper.AltBarcodeMode = _terminal.AltBarcodeMode;

                    Controls.ShowAllValidationIcon(this, true);

                    // The print system is reinitialised after the printer records above have been
                    // saved, so it reads the new settings.
                    MainWindow.InitializePrintSystem(null);

                    // The window's delete handler is run here, before the board globals are
                    // updated.
                    OnDeleteEvent(this, null);

                    // The default object becomes both the fixed and the current board number. The
                    // main window is then moved to that board.
                    GlobalVars.GlobalFixedBoardNumber = _terminal.DefaultObjectId;
                    GlobalVars.GlobalBoardNumber = _terminal.DefaultObjectId;
                    GlobalVars.GlobalBar = _terminal.Bar;
                    GlobalVars.GlobalCardSystem = _terminal.CardSystem;
                    ItemsSelectionWT.GetInstance().mainWindow.SetBoardNumber(GlobalVars.GlobalBoardNumber, false, true);
                }
                else
                {
                    // Saving a different terminal only shows an info message. Its settings are not
                    // applied to this running program.
                    MessageDG.ShowInfo(this, Constant.ApplicationName, Language.Translate(1105));
                }

                // The display message fields go back to their defaults after each successful save,
                // so values from this edit are not carried into the next one.
                _initialDisplayMessage = string.Empty;
                _finalDisplayMessage = string.Empty;
                _displayTimout = 10240;
                _dspLicenceMsg = false;

                // A positive display driver index starts the customer display. Index 0 stops it.
                if (_terminal.DisplayDriver > 0)
                {
                    RalnoRa.PosDevices.Display.Initialize();
                }
                else
                {
                    RalnoRa.PosDevices.Display.Stop();
                }
            }
            catch (Exception ex) // erro na inserção/alteração do terminal
            {
                // Save or apply failures are logged and reported. Anything written before the
                // failing call stays written.
                Log.Write(ex);
                MessageDG.ShowError(this, Constant.ApplicationName, Language.Translate(4105));
            }
        }
    }
}
