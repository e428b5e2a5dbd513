/*
 * Loads a terminal's stored settings into the Gtk configuration form, or resets the form to
 * defaults when no terminal is loaded. FillTerminalInformation copies the shared _terminal object
 * into checkboxes, entries and combos, and calls ClearAll when _terminal is null. FillDevices
 * fills the device ports and the X64 block, and refreshes listComPorts, which FillDriversOnCombos
 * reads when it rebuilds a port list for a chosen driver. FillPrinters reads five fixed printer
 * records keyed by the id in txtTerminalId. FillDocumentsSeries and FillWarehouses add combo rows
 * and fill the lists whose positions FillTerminalInformation turns into combo indexes, so they
 * must run before it.
 */
using System;
using Gtk;
using System.Linq;
using System.Net.Sockets;
using RalnoRa.Entities;
using RalnoRa.Business;
using static RalnoRa.Utils.Localization;
using System.Drawing.Printing;

namespace XRest
{
    public partial class TerminalUI : Gtk.Window
    {
        /// <summary>
        /// Rebuilds the port list of comboPorts to match the driver selected in comboDrivers,
        /// keeping whatever port text is already there. Both arguments are cast with "as", so a
        /// null argument or a widget of another type makes the method return without touching
        /// anything.
        /// </summary>
        public void FillDriversOnCombos(object comboDrivers, object comboPorts)
        {
            ComboBox _comboDrivers = comboDrivers as ComboBox;
            ComboBoxEntry _comboPorts = comboPorts as ComboBoxEntry;

            if (_comboDrivers == null || _comboPorts == null)
            {
                return;
            }

            // Saved before Clear so the current port text can be put back once the list has been
            // rebuilt.
            string _currentlyPort = _comboPorts.ActiveText;
            _comboPorts.Clear();

            // Clear empties the combo's cell layout, so a new text renderer is packed and bound to
            // column 0. The fresh one-column ListStore replaces the old model, which drops the
            // previous entries.
            Gtk.CellRendererText cell = new Gtk.CellRendererText();
            _comboPorts.PackStart(cell, false);
            _comboPorts.AddAttribute(cell, "text", 0);
            ListStore _portList = new ListStore(typeof(string));
            _comboPorts.Model = _portList;

            // A driver index in the OS-dependent set lists the installed system printers by name.
            // An index found in both sets gets both lists, system printers first.
            if (RalnoRa.Utils.GlobalVars.KitchenPrintersOSDependable.Contains(_comboDrivers.Active))
            {
                for (int i = 0; i < PrinterSettings.InstalledPrinters.Count; i++)
                {
                    _comboPorts.AppendText(PrinterSettings.InstalledPrinters[i]);
                }
            }

            // A driver index in the direct set lists serial port names from listComPorts.
            // FillDevices assigns that array in this file, so it must have run before this loop.
            if (RalnoRa.Utils.GlobalVars.KitchenPrintersDirectDependable.Contains(_comboDrivers.Active))
            {
                for (int i = 0; i < listComPorts.Length; i++)
                {
                    _comboPorts.AppendText(listComPorts[i]);
                }

                // All four Windows platform ids get LPT and USB names. Every other platform gets
                // device paths.
                if (Environment.OSVersion.Platform == PlatformID.Win32NT
                    || Environment.OSVersion.Platform == PlatformID.Win32S
                    || Environment.OSVersion.Platform == PlatformID.Win32Windows
                    || Environment.OSVersion.Platform == PlatformID.WinCE)
                {
                    for (int i = 0; i < 5; i++)
                    {
                        // (i + 1) numbers the ports from 1, giving LPT1 through LPT5.
                        _comboPorts.AppendText("LPT" + (i + 1).ToString());
                    }
                    for (int i = 0; i < 5; i++)
                    {
                        // For example, i = 0 gives "USB001" and i = 4 gives "USB005".
                        _comboPorts.AppendText("USB00" + (i + 1).ToString());
                    }
                }
                else
                {
                    // These device names are numbered from 0, giving /dev/usb/lp0 through
                    // /dev/usb/lp4. The two loops below follow the same pattern.
                    for (int i = 0; i < 5; i++)
                    {
                        _comboPorts.AppendText("/dev/usb/lp" + i.ToString());
                    }
                    for (int i = 0; i < 5; i++)
                    {
                        _comboPorts.AppendText("/dev/usb" + i.ToString());
                    }
                    for (int i = 0; i < 5; i++)
                    {
                        _comboPorts.AppendText("/dev/lp" + i.ToString());
                    }
                }
            }

            // The saved value goes into the entry text rather than selecting a row, so a port that
            // is not in the new list is still kept.
            _comboPorts.Entry.Text = _currentlyPort;
        }

        /// <summary>
        /// Copies every field of _terminal into the form widgets; a null _terminal sends the form
        /// to its defaults through ClearAll.
        /// </summary>
        public void FillTerminalInformation()
        {
            if (_terminal != null)
            {
                // The spin button's Value is a double, so the id is cast.
                txtTerminalId.Value = (double)_terminal.Id;
                txtDescription.Text = _terminal.Description;

                txBackup.Text = _terminal.BackupSchedule.ToString();

                // A stored 0 means "not set" for bar, default waiter, default object and initial
                // page, so each of these shows an empty entry instead of "0".
                if (_terminal.Bar == 0)
                {
                    txtBar.Text = "";
                }
                else
                {
                    txtBar.Text = _terminal.Bar.ToString();
                }

                if (_terminal.DefaultUserId == 0)
                {
                    txtDefaultWaiterId.Text = "";
                }
                else
                {
                    txtDefaultWaiterId.Text = _terminal.DefaultUserId.ToString();
                }

                if (_terminal.DefaultObjectId == 0)
                {
                    txtDefaultObjectId.Text = "";
                }
                else
                {
                    txtDefaultObjectId.Text = _terminal.DefaultObjectId.ToString();
                }

                if (_terminal.InitialPage == 0)
                {
                    txtInitialPage.Text = "";
                }
                else
                {
                    txtInitialPage.Text = _terminal.InitialPage.ToString();
                }

                // A BoardType of "simple" or empty selects the simple radio; "image" selects the
                // image radio.
                rdbtnBoardTypeSimple.Active = _terminal.BoardType == "simple" || _terminal.BoardType == "";
                rdbtnBoardTypeImage.Active = _terminal.BoardType == "image" ? true : false;

                txtExternalApplication.Text = _terminal.ExternalExe;

                // For client country codes 55 and 351, online printing is shown switched on
                // whatever PrintOnline holds.
                if (RalnoRa.Utils.SolroMex.ClientCountryCode == 55
                    || RalnoRa.Utils.SolroMex.ClientCountryCode == 351)
                {
                    chkOnlinePrint.Active = true;
                }
                else
                {
                    chkOnlinePrint.Active = _terminal.PrintOnline;
                }
                chkDirectBarcode.Active = _terminal.DirectBarcode;
                chkAltBarcode.Active = _terminal.AltBarcodeMode;
                chkShowLastSaleInformation.Active = _terminal.ShowLastSaleInformation;
                // Under the XDisplay program this box is always shown off; otherwise it follows
                // the stored flag.
                chkGraficTableSelection.Active = RalnoRa.Utils.SolroMex.XDProgram != RalnoRa.License.XDProg.XDisplay && _terminal.TerminalMisc.GraficTableSelection;
                chkShowLineDiscount.Active = _terminal.TerminalMisc.ShowLineDiscount;
                chkHideGridControls.Active = _terminal.TerminalMisc.HideGridControls;
                chkKeepTableArrowOrders.Active = _terminal.TerminalMisc.KeepTableArrowOrders;

                // Under XDisplay or XTouch, saving the customer on tables is shown on whatever the
                // stored value is.
                if (RalnoRa.Utils.SolroMex.XDProgram == RalnoRa.License.XDProg.XDisplay
                    || RalnoRa.Utils.SolroMex.XDProgram == RalnoRa.License.XDProg.XTouch)
                {
                    chkSaveCustomerOnTables.Active = true;
                }
                else
                {
                    chkSaveCustomerOnTables.Active = _terminal.SaveCustomerOnTables;
                }

                chkTransfersSendCustomer.Active = _terminal.TerminalMisc.TransfersSendCustomer;
                // Partial transfers show as on whenever full transfers are on, so a terminal with
                // TransfersSendCustomer set always shows both ticked.
                chkPartialTransfersSendCustomer.Active = _terminal.TerminalMisc.PartialTransfersSendCustomer || _terminal.TerminalMisc.TransfersSendCustomer;
                chknTransferGuideMustBePrinted.Active = _terminal.TerminalMisc.TransferGuideMustBePrinted;
                // Hide-input and alternate barcode depend on direct barcode: when it is off, both
                // are cleared and greyed out, which overrides the AltBarcodeMode value set a few
                // lines above.
                if (!_terminal.DirectBarcode)
                {
                    chkHideBCInput.Active = false;
                    chkHideBCInput.Sensitive = false;
                    chkAltBarcode.Active = false;
                    chkAltBarcode.Sensitive = false;
                }
                else
                {
                    chkHideBCInput.Active = _terminal.HideBCInput;
                    chkAltBarcode.Active = _terminal.AltBarcodeMode;
                }
                chkOnlyKeyboard.Active = _terminal.KeyboardOnly;
                chkAutoShowVirtualKeyboard.Active = _terminal.TerminalMisc.AutoShowVirtualKeyboard;
                chkRequestBarNumber.Active = _terminal.RequestBarNumber;
                chkCloseMessages.Active = _terminal.CloseMessages;
                chkUnlimitedNumberTables.Active = _terminal.UnlimitedNumberTables;
                chkReadNumberOnly.Active = _terminal.ReadNumberOnly;
                chkRecalculateOnTransfer.Active = _terminal.RecalculateOnTransfer;
                chkSoundOnMessages.Active = _terminal.TerminalMisc.SoundOnMessages;
                chkCustomerSelectionConfirmation.Active = _terminal.TerminalMisc.CustomerSelectionConfirmation;
                chkNameTableWithCustomer.Active = _terminal.TerminalMisc.NameTableWithCustomer;
                chkShowUserOnBoards.Active = _terminal.TerminalMisc.ShowUserOnBoards;
                chkAlwaysAskAlternativeTable.Active = _terminal.TerminalMisc.AlwaysAskAlternativeTable;
                chkFamixShowGroupItemsOnly.Active = _terminal.TerminalMisc.FamixShowGroupItemsOnly;
                chkShowPriceInItemsButtons.Active = _terminal.TerminalMisc.ShowPriceInItemsButtons;
                chkUseShortDescription.Active = _terminal.TerminalMisc.UseShortDescription;
                chkFamixShowNavigationBar.Active = _terminal.TerminalMisc.FamixShowNavigationBar;
                chkFamixShowMultiLevelBar.Active = _terminal.TerminalMisc.FamixShowMultiLevelBar;
                chkFamixSortItemGroupsByName.Active = _terminal.TerminalMisc.FamixSortItemGroupsByName;
                chkFamixSortItemsByName.Active = _terminal.TerminalMisc.FamixSortItemsByName;
                // Maps the stored series criteria code to a combo row: "1522" gives 1, "1523"
                // gives 2, "2123" gives 3, and any other value, empty included, gives 0.
                switch (_terminal.TerminalMisc.TerminalAplicationSeriesCriteria)
                {
                    case "1522":
                        cbTerminalSeries.Active = 1;
                        break;
                    case "1523":
                        cbTerminalSeries.Active = 2;
                        break;
                    case "2123":
                        cbTerminalSeries.Active = 3;
                        break;
                    default:
                        cbTerminalSeries.Active = 0;
                        break;
                }
                chkSubtotalMaintainsBoard.Active = _terminal.SubtotalMaintainsBoard;
                chkCardSystem.Active = _terminal.CardSystem;
                chkShowConsumption.Active = _terminal.ShowConsumption;
                chkReasonsCancellation.Active = _terminal.ReasonsCancellation;
                chkStartWithTables.Active = _terminal.StartWithTables;
                // A negative FamixInitialGroupId means no initial group, so the box is unticked
                // and the entry emptied and disabled. For example, -1 leaves it unticked, while 0
                // ticks it and shows "0".
                if (_terminal.FamixInitialGroupId >= 0)
                {
                    chkUseFamixInitialGroupId.Active = true;
                    txtFamixInitialGroupId.Text = _terminal.FamixInitialGroupId.ToString();
                    txtFamixInitialGroupId.Sensitive = true;
                }
                else
                {
                    chkUseFamixInitialGroupId.Active = false;
                    txtFamixInitialGroupId.Text = "";
                    txtFamixInitialGroupId.Sensitive = false;
                }
                chkShowCustomerBoard.Active = _terminal.ShowCustomerBoard;
                chkShowFacObs.Active = _terminal.ShowFacObs;
                chkAskNumberPersons.Active = _terminal.AskNumberPersons;
                chkPriceIncome.Active = _terminal.PriceIncome;
                chkOnlineVat.Active = _terminal.OnlineVat;
                chkButtonLongPress.Active = _terminal.TerminalMisc.UseButtonLongPress;
                // DocumentSortMode is numeric; any nonzero value ticks the box. ShowTableTime
                // below follows the same rule.
                if (_terminal.DocumentSortMode == 0)
                {
                    chkDocumentSortMode.Active = false;
                }
                else
                {
                    chkDocumentSortMode.Active = true;
                }
                chkRequestVatOnAccount.Active = _terminal.RequestVatOnAccount;
                chkPrintOrdeOnCloseAccount.Active = _terminal.TerminalMisc.PrintOrderOnCloseAccount;
                chkAssignToMenu.Active = _terminal.TerminalMisc.AssignToMenu;
                if (_terminal.ShowTableTime == 0)
                {
                    chkShowTableTime.Active = false;
                }
                else
                {
                    chkShowTableTime.Active = true;
                }
                chkCheckDocumentReference.Active = _terminal.CheckDocumentReference;
                chkAutoRecalculateDocument.Active = _terminal.AutoRecalculateDocument;
                entryGridTextSize.Text = _terminal.GridTextSize.ToString();
                entryGridCellHeight.Text = _terminal.GridCellHeight.ToString();
                ckBlind.Active = _terminal.BlindClose;
                entryTries.Text = _terminal.CxTries.ToString();
                entryMargin.Text = _terminal.CxMargin.ToString();
                ckBlockCashier.Active = _terminal.BlockCashier;
                chkHideCashOpening.Active = _terminal.TerminalMisc != null ? _terminal.TerminalMisc.HideCashierOpeningValue : false;
                // The display messages, the display timeout and, further on, _dspLicenceMsg have
                // no widget here; they are held in fields.
                _initialDisplayMessage = _terminal.InitialDisplayMessage;
                _finalDisplayMessage = _terminal.FinalDisplayMessage;
                _displayTimout = _terminal.DisplayTimout;
                entryFontSizePizzaItems.Text = _terminal.FontSizePizzaItems.ToString();
                // FillDocumentsSeries puts a translated entry at row 0 and the document types
                // after it, so a position in the type list is shifted by 1 to get its combo row.
                cmbDefaultDocument.Active = GetDocTypeComboIndex(_terminal.DefaultDocumentTypeId) + 1;

                // FindIndex returns -1 when no cashier account has DefaultAccountId, and Gtk
                // treats an Active of -1 as no selection.
                cmbDefaultBusinessAccount.Active = _onlineCashierAccounts.FindIndex(x => x.Id == _terminal?.DefaultAccountId);

                // Same offset as the document combo: row 0 is the leading translated entry added
                // by FillDocumentsSeries.
                cmbDefaultSerie.Active = GetSerieComboIndex(_terminal.DefaultSerieId) + 1;
                cmbDefaultCurrency.Active = GetCurrencyIndex(_terminal.DefaultCurrency);
                cbkAutoTableRefresh.Active = _terminal.AutoTableRefresh;
                _dspLicenceMsg = _terminal.DspLicenceMsg;
                txtSaleZone.Text = _terminal.IdShop.ToString();
                // txtEstablishmentFE may not exist, so it is checked before use, here and in
                // ClearAll.
                if (txtEstablishmentFE != null)
                {
                    txtEstablishmentFE.Text = _terminal.EstablishmentFE;
                }
                // Starts from the first warehouse, and the loop moves the selection to the row
                // whose Id matches DefaultWarehouseId. Combo rows follow _warehouseList order, as
                // filled by FillWarehouses. If two entries share the id, the later one wins; with
                // no match, row 0 stays selected.
                cmbWarehouse.Active = 0;
                for (int i = 0; i < _warehouseList.Count; i++)
                {
                    if (_terminal.DefaultWarehouseId == _warehouseList[i].Id)
                    {
                        cmbWarehouse.Active = i;
                    }
                }

                // Set only after ckBlind has been loaded, so it mirrors the value just shown.
                BlindCloseActive = ckBlind.Active;
                // A delay above 0 ticks the box and shows the number; 0 or a negative value shows
                // the box unticked with an empty entry.
                chkCardSystemDelay.Active = _terminal.TerminalMisc.CardSystemDelay > 0;
                if (chkCardSystemDelay.Active)
                {
                    txtCardSystemDelay.Text = _terminal.TerminalMisc.CardSystemDelay.ToString();
                }
                else
                {
                    txtCardSystemDelay.Text = "";
                }
            }
            else
            {
                ClearAll();
            }
        }

        /// <summary>
        /// Fills the device port entries and driver combos from _terminal and reads the X64 base
        /// configuration. It returns at once when no terminal is loaded.
        /// </summary>
        public void FillDevices()
        {
            if (_terminal == null)
            {
                return;
            }

            // A port that is only whitespace shows as empty; any other value is shown untrimmed.
            // The ports below follow the same rule.
            if (_terminal.DrawerPort.Trim() != "")
            {
                cmbDrawerPort.Entry.Text = _terminal.DrawerPort;
            }
            else
            {
                cmbDrawerPort.Entry.Text = "";
            }
            // The stored driver number is used directly as the combo row.
            cmbDrawerDriver.Active = _terminal.DrawerDriver;

            if (_terminal.DisplayPort.Trim() != "")
            {
                cmbDisplayPort.Entry.Text = _terminal.DisplayPort;
            }
            else
            {
                cmbDisplayPort.Entry.Text = "";
            }
            cmbDisplayDriver.Active = _terminal.DisplayDriver;

            // With display driver 0, the display add button is disabled.
            if (_terminal.DisplayDriver == 0)
            {
                btDisplayAdd.Sensitive = false;
            }

            if (_terminal.TradeBalancePort.Trim() != "")
            {
                cmbTradeBalancePort.Entry.Text = _terminal.TradeBalancePort;
            }
            else
            {
                cmbTradeBalancePort.Entry.Text = "";
            }
            cmbTradeBalanceDriver.Active = _terminal.TradeBalanceDriver;

            if (_terminal.ScannerPort.Trim() != "")
            {
                cmbScannerPort.Entry.Text = _terminal.ScannerPort;
            }
            else
            {
                cmbScannerPort.Entry.Text = "";
            }

            if (_terminal.VideoPort.Trim() != "")
            {
                cmbVideoPort.Entry.Text = _terminal.VideoPort;
            }
            else
            {
                cmbVideoPort.Entry.Text = "";
            }

            // Refreshes the serial port names that FillDriversOnCombos and the X64 port lookup
            // below both read.
            listComPorts = System.IO.Ports.SerialPort.GetPortNames();

            if (_terminal != null)
            {
                // The X64 checkbox is loaded from the terminal only while the protection has not
                // expired; otherwise it keeps its current state.
                if (!RalnoRa.Utils.SolroMex.IsActiveProtectionExpired)
                {
                    chkX64.Active = _terminal.HasX64Device;
                }

                // Reads baseconf.xml from Constant.PathXml; when that yields null, the licence,
                // port and speed widgets are left unchanged.
                _x64BaseConfig = X64.GetConfigBase(RalnoRa.Utils.Constant.PathXml + "baseconf.xml");
                if (_x64BaseConfig != null)
                {
                    entryX64Lic.Text = _x64BaseConfig.Licence.ToString();
                    // The numeric ComPort is matched against the port names by prefixing "COM", so
                    // 3 matches "COM3", and cmbX64Port is set to that position in listComPorts.
                    // With no match, the combo keeps its current row.
                    for (int i = 0; i < listComPorts.Length; i++)
                    {
                        if ("COM" + _x64BaseConfig.ComPort.ToString() == listComPorts[i])
                        {
                            cmbX64Port.Active = i;
                        }
                    }

                    // A baud rate of 19200 selects row 0; any other rate selects row 1.
                    if (_x64BaseConfig.Baudrate == 19200)
                    {
                        cmbX64Speed.Active = 0;
                    }
                    else
                    {
                        cmbX64Speed.Active = 1;
                    }
                }
            }
        }

        /// <summary>
        /// Loads five fixed printer slots for the id in txtTerminalId: subtotal, total, day close,
        /// delivery subtotal and delivery total. A loaded record with TerminalId 0 counts as not
        /// configured, and its slot gets this terminal's id, an empty port, the default map
        /// constant, driver 0 and one copy.
        /// </summary>
        public void FillPrinters()
        {
            int _terminalId = 0;
            PrinterFixedBE _printer;

            try
            {
                // A failed conversion is logged and treated as 0; id 0 returns early, leaving all
                // printer fields as they were.
                _terminalId = Convert.ToInt32(txtTerminalId.Value);
            }
            catch (Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
                _terminalId = 0;
            }

            if (_terminalId == 0)
            {
                return;
            }

            // Subtotal
            _printer = _printerControl.LoadPrintingInformation(PrinterFixedBO.GetInstance().GetPrinterCode(_terminalId, 1));
            // Regular slots are looked up by GetPrinterCode with kinds 1, 2 and 3; delivery slots
            // use GetDeliveryPrinterId with kinds 1 and 2.
            if (_printer.TerminalId == 0)
            {
                entrySubTotalTerminal.Text = _terminalId.ToString();
                cmbSubTotalPort.Entry.Text = "";
                txtSubTotalMap.Text = RalnoRa.Utils.Constant.DOKSubtotal;
                cmbSubTotalDriver.Active = 0;
                txtSubTotalPrintCopies.Text = "1";
            }
            else
            {
                entrySubTotalTerminal.Text = _printer.TerminalId.ToString();
                cmbSubTotalPort.Entry.Text = _printer.Port;
                cmbSubTotalDriver.Active = _printer.DriverId;
                txtSubTotalMap.Text = _printer.PrinterMap;
                txtSubTotalPrintCopies.Text = _printer.NumberCopies.ToString();
            }

            // Total
            _printer = _printerControl.LoadPrintingInformation(PrinterFixedBO.GetInstance().GetPrinterCode(_terminalId, 2));
            // Total slot, kind 2; its default map is the invoice constant.
            if (_printer.TerminalId == 0)
            {
                entryTotalTerminal.Text = _terminalId.ToString();
                cmbTotalPort.Entry.Text = "";
                txtTotalMap.Text = RalnoRa.Utils.Constant.DOKInvoice;
                cmbTotalDriver.Active = 0;
                txtTotalPrintCopies.Text = "1";
            }
            else
            {
                entryTotalTerminal.Text = _printer.TerminalId.ToString();
                txtTotalMap.Text = _printer.PrinterMap;
                cmbTotalPort.Entry.Text = _printer.Port;
                cmbTotalDriver.Active = _printer.DriverId;
                txtTotalPrintCopies.Text = _printer.NumberCopies.ToString();
            }

            // Day close
            _printer = _printerControl.LoadPrintingInformation(PrinterFixedBO.GetInstance().GetPrinterCode(_terminalId, 3));
            // Day-close slot, kind 3, shown in the "Other" widgets; its default map is the
            // day-close constant.
            if (_printer.TerminalId == 0)
            {
                entryOtherTerminal.Text = _terminalId.ToString();
                cmbOtherPort.Entry.Text = "";
                txtOtherMap.Text = RalnoRa.Utils.Constant.DOKDayClose;
                cmbOtherDriver.Active = 0;
                txtOtherPrintCopies.Text = "1";
            }
            else
            {
                entryOtherTerminal.Text = _printer.TerminalId.ToString();
                txtOtherMap.Text = _printer.PrinterMap;
                cmbOtherPort.Entry.Text = _printer.Port;
                cmbOtherDriver.Active = _printer.DriverId;
                txtOtherPrintCopies.Text = _printer.NumberCopies.ToString();
            }

            // Subtotal delivery
            _printer = _printerControl.LoadPrintingInformation(PrinterFixedBO.GetInstance().GetDeliveryPrinterId(_terminalId, 1));
            // Delivery subtotal, delivery kind 1; it uses the same default map as the regular
            // subtotal.
            if (_printer.TerminalId == 0)
            {
                entryDeliverySubTotalTerminal.Text = _terminalId.ToString();
                cmbDeliverySubTotalPort.Entry.Text = "";
                entryDeliverySubTotalMap.Text = RalnoRa.Utils.Constant.DOKSubtotal;
                cmbDeliverySubTotalDriver.Active = 0;
                entryDeliverySubTotalQuantityCopies.Text = "1";

            }
            else
            {
                entryDeliverySubTotalTerminal.Text = _printer.TerminalId.ToString();
                cmbDeliverySubTotalPort.Entry.Text = _printer.Port;
                cmbDeliverySubTotalDriver.Active = _printer.DriverId;
                entryDeliverySubTotalMap.Text = _printer.PrinterMap;
                entryDeliverySubTotalQuantityCopies.Text = _printer.NumberCopies.ToString();
            }

            // Total delivery
            _printer = _printerControl.LoadPrintingInformation(PrinterFixedBO.GetInstance().GetDeliveryPrinterId(_terminalId, 2));
            // Delivery total, delivery kind 2; it uses the invoice default map, like the regular
            // total.
            if (_printer.TerminalId == 0)
            {
                entryDeliveryTotalTerminal.Text = _terminalId.ToString();
                cmbDeliveryTotalPort.Entry.Text = "";
                entryDeliveryTotalMap.Text = RalnoRa.Utils.Constant.DOKInvoice;
                cmbDeliveryTotalDriver.Active = 0;
                entryDeliveryTotalQuantityCopies.Text = "1";
            }
            else
            {
                entryDeliveryTotalTerminal.Text = _printer.TerminalId.ToString();
                entryDeliveryTotalMap.Text = _printer.PrinterMap;
                cmbDeliveryTotalPort.Entry.Text = _printer.Port;
                cmbDeliveryTotalDriver.Active = _printer.DriverId;
                entryDeliveryTotalQuantityCopies.Text = _printer.NumberCopies.ToString();
            }

        }

        private void FillDocumentsSeries()
        {
            _listDocType = _docTypesControl.GetAll();

            _listDocSeries = _docSeriesControl
                .GetAll()
                .Where(s => s.Inactive == false
                    && s.Offline == false
                    && s.SourceBilling != (int)RalnoRa.Utils.SourceBilling.I
                    && s.SourceBilling != (int)RalnoRa.Utils.SourceBilling.Z)
                .ToList();

            // Row 0 of both combos is the translated text 4109, so list item i sits at combo row i
            // + 1. FillTerminalInformation relies on this offset.
            cmbDefaultDocument.AppendText(Language.Translate(4109));
            for (int i = 0; i < _listDocType.Count; i++)
            {
                cmbDefaultDocument.AppendText(_listDocType[i].Description);
            }

            cmbDefaultSerie.AppendText(Language.Translate(4109));
            for (int i = 0; i < _listDocSeries.Count; i++)
            {
                cmbDefaultSerie.AppendText(_listDocSeries[i].Description);
            }

            // The currency combo has no leading row, so each combo row equals the item's position
            // in GlobalCurrencyList.
            for (int i = 0; i < RalnoRa.Utils.GlobalVars.GlobalCurrencyList.Count; i++)
            {
                cmbDefaultCurrency.AppendText(RalnoRa.Utils.GlobalVars.GlobalCurrencyList[i].Description);
            }
        }

        /// <summary>
        /// Loads the warehouse list with GetList(false) and appends one combo row per warehouse in
        /// list order. The selection loop in FillTerminalInformation depends on that order. Rows
        /// are appended, so calling this again adds duplicates.
        /// </summary>
        private void FillWarehouses()
        {
            RalnoRa.Data.WarehouseProvider _wp = new RalnoRa.Data.WarehouseProvider();
            _warehouseList = _wp.GetList(false);
            for (int i = 0; i < _warehouseList.Count; i++)
            {
                cmbWarehouse.AppendText(_warehouseList[i].Description);
            }
		}

        /// <summary>
        /// Puts the form into the default state for a terminal with no stored data. The three
        /// regular printer slots take the id currently in txtTerminalId, while the delivery printer
        /// widgets are not reset here.
        /// </summary>
        public void ClearAll()
        {
            // The backup schedule defaults to 30.
            txBackup.Text = "30";
            txtDescription.Text = "";
            txtDefaultObjectId.Text = "";
            txtDefaultWaiterId.Text = "";
            cmbWarehouse.Active = 0;
            txtSaleZone.Text = "";
            if (txtEstablishmentFE != null)
            {
                txtEstablishmentFE.Text = string.Empty;
            }
            txtBar.Text = "";
            txtInitialPage.Text = "";

            rdbtnBoardTypeSimple.Active = true;
            rdbtnBoardTypeImage.Active = false;

            // Impressoras

            entrySubTotalTerminal.Text = txtTerminalId.Value.ToString();
            cmbSubTotalDriver.Active = 0;
            cmbSubTotalPort.Entry.Text = "";
            txtSubTotalPrintCopies.Text = "1";

            entryTotalTerminal.Text = txtTerminalId.Value.ToString();
            cmbTotalDriver.Active = 0;
            cmbTotalPort.Entry.Text = "";
            txtTotalPrintCopies.Text = "1";

            entryOtherTerminal.Text = txtTerminalId.Value.ToString();
            cmbOtherDriver.Active = 0;
            cmbOtherPort.Entry.Text = "";
            txtOtherPrintCopies.Text = "1";

            // Dispositivos

            cmbDisplayDriver.Active = 0;
            cmbDisplayPort.Entry.Text = "";

            cmbDrawerDriver.Active = 0;
            cmbDrawerPort.Entry.Text = "";

            cmbTotalDriver.Active = 0;
            cmbTotalPort.Entry.Text = "";

            cmbTradeBalanceDriver.Active = 0;
            cmbTradeBalancePort.Entry.Text = "";

            cmbX64Port.Active = 0;
            cmbX64Speed.Active = 0;
            chkX64.Active = false;
            txtExternalApplication.Text = "";
            // A few options default to on: online print, last-sale information, saving customers
            // on tables and both transfer options.
            chkOnlinePrint.Active = true;
            chkShowLastSaleInformation.Active = true;
            // Graphic table selection defaults to on only when the program is Restaurante.
            chkGraficTableSelection.Active = RalnoRa.Utils.SolroMex.XDProgram == RalnoRa.License.XDProg.Restaurante;
            chkShowLineDiscount.Active = false;
            chkHideGridControls.Active = false;
            chkKeepTableArrowOrders.Active = false;
            chkSaveCustomerOnTables.Active = true;
            chkPartialTransfersSendCustomer.Active = true;
            chknTransferGuideMustBePrinted.Active = false;
            chkTransfersSendCustomer.Active = true;
            chkDirectBarcode.Active = false;
            chkAltBarcode.Active = false;
            chkHideBCInput.Active = false;
            chkOnlyKeyboard.Active = false;
            chkAutoShowVirtualKeyboard.Active = false;
            chkRequestBarNumber.Active = false;
            chkCloseMessages.Active = false;
            chkUnlimitedNumberTables.Active = false;
            chkNameTableWithCustomer.Active = false;
            chkShowUserOnBoards.Active = false;
            chkAlwaysAskAlternativeTable.Active = false;
            chkFamixShowGroupItemsOnly.Active = false;
            chkShowPriceInItemsButtons.Active = false;
            chkUseShortDescription.Active = false;
            chkFamixShowNavigationBar.Active = false;
            chkFamixShowMultiLevelBar.Active = false;
            chkFamixSortItemGroupsByName.Active = false;
            chkFamixSortItemsByName.Active = false;
            chkReadNumberOnly.Active = false;
            chkRecalculateOnTransfer.Active = false;
            chkSoundOnMessages.Active = false;
            chkCustomerSelectionConfirmation.Active = false;
            chkSubtotalMaintainsBoard.Active = false;
            chkCardSystem.Active = false;
            chkShowConsumption.Active = false;
            chkReasonsCancellation.Active = false;
            chkStartWithTables.Active = false;
            chkUseFamixInitialGroupId.Active = false;
            txtFamixInitialGroupId.Text = "";
            txtFamixInitialGroupId.Sensitive = false;
            // Unlike FillTerminalInformation, which only changes Sensitive, the reset also hides
            // the initial-group entry.
            txtFamixInitialGroupId.Visible = false;
            ckBlind.Active = false;
            entryTries.Text = "";
            entryMargin.Text = "";
            ckBlockCashier.Active = false;
            chkHideCashOpening.Active = false;
            chkShowCustomerBoard.Active = false;
            chkShowFacObs.Active = false;
            chkAskNumberPersons.Active = false;
            chkPriceIncome.Active = false;
            chkOnlineVat.Active = false;
            chkButtonLongPress.Active = false;
            chkDocumentSortMode.Active = false;
            chkRequestVatOnAccount.Active = false;
            chkPrintOrdeOnCloseAccount.Active = false;
            chkAssignToMenu.Active = false;
            chkShowTableTime.Active = false;
            chkCheckDocumentReference.Active = false;
            chkAutoRecalculateDocument.Active = false;
            // The grid text size defaults to 9 and the cell height to 31.
            entryGridTextSize.Text = "9";
            entryGridCellHeight.Text = "31";

            _initialDisplayMessage = "";
            _finalDisplayMessage = "";
            // The display fields are reset as well: both messages empty and the timeout set to
            // 10240.
            _displayTimout = 10240;

            cmbDefaultDocument.Active = 0;
            cmbDefaultSerie.Active = 0;
            cmbDefaultBusinessAccount.Active = 0;
            cmbDefaultCurrency.Active = 0;
            _dspLicenceMsg = false;
            cbkAutoTableRefresh.Active = false;
            entryFontSizePizzaItems.Text = "10";

            // Replaced with a new array of 21 entries, all false.
            XPrinters = new bool[21];
            chkCardSystemDelay.Active = false;
            txtCardSystemDelay.Text = "";
        }
    }
}
