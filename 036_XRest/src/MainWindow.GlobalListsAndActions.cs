/*
 * Loads shared lookup data into static GlobalVars fields: reports, user variables, barcode masks,
 * cancellation reasons, delivery defaults and, for country code 55, Brazilian fiscal tables. It
 * also handles the main window's toolbar actions, which check the logged-in employee and
 * permissions before opening boards, employee pages, reports or configuration. A static timer tick
 * drives printing. It refreshes the sync indicators through the GTK main loop and enqueues print
 * batches on PrintJobQueueService. The UsingPrintSystem flag, shared between that tick and
 * OnPrintSystemTaskFinished, stops file batches from overlapping. App task dialogs are run through
 * the GTK main loop, and table transfers pass a chain of guards before ExchangeTableWT is created.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Timers;

using Gdk;
using Gtk;

using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;

using RalnoRa.Entities;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.License;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.PosDevices;
using RalnoRa.Framework;

using XRest.UI_Forms;
using XRest.ViewModel;

using System.Windows.Forms;

using DocumentBody = RalnoRa.Entities.DocumentBodyBE;
using RalnoRa.Utils.BackgroundProcess;
using XRest.UI_Forms.Invoicing;

namespace XRest
{
	public partial class MainWindow : Gtk.Window
	{

	#region  Util:

        public static void LoadGlobalDicReports()
        {
            // Replaces the whole reports dictionary with a fresh one from ReportProvider, so each
            // call reloads every report.
            GlobalVars.GlobalDicReportsBE = new ReportProvider().GetDicAllReports();
        }

        public static void LoadGlobalDicEmailVars()
        {
            // License values are added first under fixed upper-case keys. Stored user variables
            // follow, keyed by their Name as stored. Dictionary.Add throws ArgumentException on a
            // repeated key, so a stored variable whose Name equals one of these keys, or another
            // stored Name, stops the load partway.
            GlobalVars.GlobalDicUserVars = new Dictionary<string, UserVarsBE>();
            GlobalVars.GlobalDicUserVars.Add("LICENSENUMBER", new UserVarsBE() { Name = "LicenseNumber", Value = SolroMex.Number, Type = UserVarType.License });
            GlobalVars.GlobalDicUserVars.Add("LICENSECOMERCIALNAME", new UserVarsBE() { Name = "LicenseComercialName", Value = SolroMex.ClientComercialName, Type = UserVarType.License });
            GlobalVars.GlobalDicUserVars.Add("LICENSEFISCALNAME", new UserVarsBE() { Name = "LicenseFiscalName", Value = SolroMex.ClientFiscalName, Type = UserVarType.License });
            GlobalVars.GlobalDicUserVars.Add("LICENSEADDRESS", new UserVarsBE() { Name = "LicenseAddress", Value = SolroMex.ClientAddress, Type = UserVarType.License });
            GlobalVars.GlobalDicUserVars.Add("LICENSEPOSTALCODE", new UserVarsBE() { Name = "LicensePostalCode", Value = SolroMex.ClientPostalCode, Type = UserVarType.License });
            GlobalVars.GlobalDicUserVars.Add("LICENSECITY", new UserVarsBE() { Name = "LicenseCity", Value = SolroMex.ClientCity, Type = UserVarType.License });
            GlobalVars.GlobalDicUserVars.Add("LICENSESTATE", new UserVarsBE() { Name = "LicenseState", Value = SolroMex.ClientState, Type = UserVarType.License });
            GlobalVars.GlobalDicUserVars.Add("LICENSECOUNTRY", new UserVarsBE() { Name = "LicenseCountry", Value = SolroMex.ClientCountry, Type = UserVarType.License });
            GlobalVars.GlobalDicUserVars.Add("LICENSECOUNTRYCODE", new UserVarsBE() { Name = "LicenseCountryCode", Value = SolroMex.ClientCountryCode.ToString(), Type = UserVarType.License });
            GlobalVars.GlobalDicUserVars.Add("LICENSEVAT", new UserVarsBE() { Name = "LicenseVat", Value = SolroMex.ClientVat, Type = UserVarType.License });
            GlobalVars.GlobalDicUserVars.Add("LICENSEPHONENUMBER", new UserVarsBE() { Name = "LicensePhoneNumber", Value = SolroMex.ClientPhoneNumber, Type = UserVarType.License });
            GlobalVars.GlobalDicUserVars.Add("LICENSEEAMIL", new UserVarsBE() { Name = "LicenseEamil", Value = SolroMex.ClientEmail, Type = UserVarType.License });

            // The list is read through index access, so a null result from the provider would
            // throw here.
            List<UserVarsBE> listUserVars = new ConfigProvider().GetAll<UserVarsBE>();
            for (int i = 0; i < listUserVars.Count; i++)
            {
                GlobalVars.GlobalDicUserVars.Add(listUserVars[i].Name, listUserVars[i]);
            }
        }

        public static void LoadGlobalBarcodeMasksList()
        {
            // Uses the current database; the overload below accepts another context.
            LoadGlobalBarcodeMasksList(Db.CurrentDatabase);
        }

        public static void LoadGlobalBarcodeMasksList(DbUniversal context)
        {
            GlobalVars.GlobalBarcodeMasksList = new ConfigProvider(context).GetAll<BarcodeMaskBE>();
            // A null result from the provider becomes an empty list, so readers of
            // GlobalBarcodeMasksList never see null after this call.
            if (GlobalVars.GlobalBarcodeMasksList == null)
            {
                GlobalVars.GlobalBarcodeMasksList = new List<BarcodeMaskBE>();
            }
            // OrderBy is stable, so masks that share a MaskOrder keep the order the provider
            // returned them in.
            GlobalVars.GlobalBarcodeMasksList = GlobalVars.GlobalBarcodeMasksList.OrderBy(x => x.MaskOrder).ToList();
        }

        public static void LoadGlobalListReasonsCancellation()
        {
            // Same as the overload below, run against Db.CurrentDatabase.
            LoadGlobalListReasonsCancellation(Db.CurrentDatabase);
        }

        public static void LoadGlobalListReasonsCancellation(DbUniversal context)
        {
            GlobalVars.GlobalListReasonsCancellation = new ReasonsCancellationProvider(context).GetAll();
            // A null result becomes an empty list, so callers can iterate without a null check.
            if (GlobalVars.GlobalListReasonsCancellation == null)
            {
                GlobalVars.GlobalListReasonsCancellation = new List<ReasonsCancellationBE>();
            }
        }

        public static void OnComboChanged(string text, int id)
        {

        }

		public void ShowConfig()
		{
			// Configuration is refused while a request is started, before any timer state is
			// touched.
			if (GetStartRequest())
			{
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(14167));
				return;
			}

            // The config check timer is turned off while the configuration window is created and
            // shown, and turned back on afterwards.
            timerConfigCheck.Enabled = false;

            // Being offline only produces an information message; the configuration window still
            // opens.
            if (GlobalVars.IsOffline)
            {
                MessageDG.ShowInfo(this, Constant.ApplicationName, Language.Translate(38532));
            }

            ConfigUI configUI = new ConfigUI(this);
			configUI.ShowAll();

            timerConfigCheck.Enabled = true;
		}

        public void SetLicenseBrazil()
        {
            // GlobalIsBrazil is read elsewhere in this class, for example by ActionShowBoards for
            // its permission fallback.
            GlobalVars.GlobalIsBrazil = SolroMex.ClientCountryCode == 55;
        }

        public void LoadServiceTaxValue()
        {
            // Reset first, so any country code other than 55 leaves service tax calculation off.
            GlobalVars.GlobalCalculateServiceTax = false;

            if (SolroMex.ClientCountryCode == 55)
            {
                var xConfigMemoryHelper = new XConfigMemoryHelper();
                // Tax values come from the configuration record selected by IniFile.ConfigID. The
                // on/off switch comes from the record with id 1 and defaults to false when that
                // record is missing.
                XConfigBE localTaxConfig = xConfigMemoryHelper.Get(IniFile.ConfigID);
                GlobalVars.GlobalServiceTax = localTaxConfig.ServiceTxtTax;
                GlobalVars.GlobalServiceTaxesId = localTaxConfig.ServiceTxTaxesId;
                GlobalVars.GlobalDeliveryServiceTax = localTaxConfig.DeliveryServiceTax;

                XConfigBE merchantConfig = xConfigMemoryHelper.Get(1);
                if (merchantConfig != null)
                {
                    GlobalVars.GlobalCalculateServiceTax = merchantConfig.UsingServiceTax;
                }
                else
                {
                    GlobalVars.GlobalCalculateServiceTax = false;

                }

                // The fiscal tables are loaded on a background thread, so this method returns
                // before they are ready. Code that reads them straight after this call may see
                // them unloaded.
                System.ComponentModel.BackgroundWorker bwLoadNCMServices = new System.ComponentModel.BackgroundWorker();
                bwLoadNCMServices.DoWork += (sender, e) =>
                {
                    var ncmManager = new RalnoRa.Business.Brazil.FiscalTables.NcmManager();
                    var cestManager = new RalnoRa.Business.Brazil.FiscalTables.CestManager();
                    var cfopManager = new RalnoRa.Business.Brazil.FiscalTables.CfopManager();
                    var ibsCbsManager = new RalnoRa.Business.Brazil.FiscalTables.IbsCbsTaxClassificationManager();
                    
                    // NCM data is loaded first because the CEST load below runs only when that
                    // step left a non-empty GlobalListNcmBE.
                    ncmManager.LoadNcmData();

                    var ncmList = GlobalVars.GlobalListNcmBE;
                    if (ncmList != null && ncmList.Count > 0)
                    {
                        cestManager.LoadCestData();
                    }

                    cfopManager.LoadCfopData();

                    ibsCbsManager.LoadTributaryClassificationData();

                };
                bwLoadNCMServices.RunWorkerAsync();
            }
        }

        public void LoadDeliveryData()
        {
            DeliveryRegionProvider delRegionProvider = new DeliveryRegionProvider();
            GlobalVars.GlobalListDeliveryRegion = delRegionProvider.GetAll();

            // The default "Entrega Local" region is matched on description, zero value and zero
            // type.
            var confFinalRegion = GlobalVars.GlobalListDeliveryRegion.Find(l => l.Description == "Entrega Local" && l.Value == 0 && l.Type == 0);
            if (confFinalRegion == null)
            {
                confFinalRegion = new DeliveryRegionBE();
                confFinalRegion.Description = "Entrega Local";
                confFinalRegion.Value = 0;
                confFinalRegion.Type = 0;
                // After inserting the region, the list is reloaded and searched again so that
                // confFinalRegion holds the record as stored, including its Id, which is later
                // copied into DeliveryRegionId.
                delRegionProvider.Insert(confFinalRegion);
                GlobalVars.GlobalListDeliveryRegion = delRegionProvider.GetAll();
                confFinalRegion = GlobalVars.GlobalListDeliveryRegion.Find(l => l.Description == "Entrega Local" && l.Value == 0 && l.Type == 0);
            }

            // The final-consumer entity has KeyId "0", so GlobalListEntity must already be loaded
            // before this method runs.
            Entity consFinal = GlobalVars.GlobalListEntity.Where(o => o.KeyId == "0").FirstOrDefault();

            // Local function that writes placeholder delivery data into consFinal. It reads
            // consFinal when it runs, so the else branch assigns the new entity before calling it.
            void FillDeliveryDefaultFields()
            {
                consFinal.Phone1 = "0000";
                consFinal.Phone2 = "0000";
                consFinal.MobilePhone1 = "0000";
                consFinal.MobilePhone2 = "0000";
                consFinal.Address = "Entrega Local";
                consFinal.Neighborhood = "Entrega Local";
                consFinal.PortNumber = "0";
                consFinal.Complement = "";
                consFinal.City = "";
                consFinal.PostalCode = "";
                consFinal.Country = Localization.GetCountryCode(SolroMex.ClientCountryCode);
                consFinal.DeliveryRegionId = confFinalRegion.Id;
            }

            try
            {
                // An existing record is rewritten only when Phone1 or MobilePhone1 has drifted
                // from "0000". A record that already holds the placeholders is left unsaved. Save
                // gets false for this existing record and true for the new one.
                if (consFinal != null && (consFinal.Phone1 != "0000" || consFinal.MobilePhone1 != "0000"))
                {
                    FillDeliveryDefaultFields();
                    DataOperationsManager.Save(new EntityProvider(), consFinal, false);
                }
                else if (consFinal == null)
                {
                    consFinal = new Entity();
                    consFinal.KeyId = "0";
                    consFinal.Name = "Consumidor Final";
                    FillDeliveryDefaultFields();
                    DataOperationsManager.Save(new EntityProvider(), consFinal, true);
                }
            }
            catch (Exception ex)
            {
                // On a save failure the error is logged and the method returns early, leaving
                // GlobalListDeliveryRegion unsorted.
                Log.Write(ex);
                return;
            }

            // Sorts by Description with string.CompareTo, so the region order follows the current
            // culture's comparison rules.
            GlobalVars.GlobalListDeliveryRegion.Sort((X, Y) => X.Description.CompareTo(Y.Description));
        }

        public static void LoadFunctions()
        {
            try
            {
                // Starts as an empty list so that a missing XML file leaves an empty list. Only a
                // load exception leaves the field null.
                GlobalVars.GlobalListFunctions = new List<XmlComboBoxBE>();

                if (File.Exists(Constant.PathXml + "POS_COMBO_BOX_FUNCTION_BUTTON.xml"))
                {
                    GlobalVars.GlobalListFunctions = XmlComboBoxBO.GetInstance().LoadXml("POS_COMBO_BOX_FUNCTION_BUTTON.xml");
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                GlobalVars.GlobalListFunctions = null;
            }
        }

		public int ForceKeyboardReturnValue(string keyboardTitle)
		{
            // Opens the numeric keyboard and accepts only a positive integer. For example, "0",
            // "-3" or text that does not parse all lead to the recursive call below, which reopens
            // the keyboard. The method returns only once a value above zero is entered.
            int result = 0;
			XDctrNumericKeyboardWT numericKeyboardDG = new XDctrNumericKeyboardWT(this, keyboardTitle, false, "");
            if (int.TryParse(numericKeyboardDG.Run().ToString(), out result) && result > 0)
            {
                return result;
            }
			return ForceKeyboardReturnValue(keyboardTitle);
		}

		public void InitIcBoxManager()
		{
            // Runs only when a configuration exists and is marked active. If Init(true) returns
            // false, a warning is shown and start-up continues.
            if (IcBoxManager.Config != null && IcBoxManager.Config.Active)
            {
                if (!IcBoxManager.Init(true))
                {
                    MessageDG.ShowExclamation(this, "IcBox Inicialização", "Nenhum dispositivo encontrado, certifique que o IcBox está configurado correctamente.");
                }
            }
		}

        #endregion

        #region Global Events

        protected void ActionShowBoards(object sender, Gtk.ButtonPressEventArgs args)
        {
            // Boards are skipped for the EMP program or when BoardSelection is "OFF". ToUpper
            // makes the comparison case-insensitive.
            if (SolroMex.XDProgram == XDProg.EMP || IniFile.BoardSelection.ToUpper() == "OFF")
            {
                return;
            }

            ResetAutoSendTimer();

            UserBE employee = GlobalVars.GlobalListEmployee.Where(o => o.Id == GlobalVars.GlobalEmployeeNumber).FirstOrDefault();

            bool hasPermission = false;

            // Fallback: when POS permission groups are off and the license is not Brazilian, every
            // employee may open the boards.
            if(GlobalVars.GlobalXConfigBE.OtherConfigurations.PosUsesPermissionGroups == false && GlobalVars.GlobalIsBrazil == false)
            {
                hasPermission = true;
            }

            // Any one of the three permissions, or the fallback above, is enough. A "simple" board
            // type opens the plain board selection; any other type opens the RVC view.
            if (Function.ValidatePermission(employee, Permission.xcmfn_opt_mesaslotdown) || Function.ValidatePermission(employee, Permission.xcmfn_opt_mesaslotup) || Function.ValidatePermission(employee, "xdpos_operations_tableselection") || hasPermission)
            {
                if (IniFile.TerminalConfiguration.BoardType == "simple")
                {
                    ShowBoardSelectionWT("0");
                }
                else
                {
                    ShowRVC(null);
                }
            }
            else
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(57));
            }
        }

        protected void ActionShowEmployees(object sender, Gtk.ButtonPressEventArgs args)
        {
            if (IniFile.EmployeeSelection.ToUpper() == "OFF")
            {
                return;
            }
            ResetAutoSendTimer();

            // Counts documents for the current board in this terminal's own temporary table, whose
            // name is built from "TmpDocumentsBodys" plus the terminal number.
            int totalDocuments = DocumentBodyBO.GetInstance().CountTableDocuments("TmpDocumentsBodys" + IniFile.Terminal.ToString(), GlobalVars.GlobalBoardNumber);
            
            // Changing employee is blocked while a request is started and the board already holds
            // documents.
            if (GlobalVars.GlobalStartRequest && totalDocuments > 0)
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(2008));
                return;
            }

            // The "ON" mode and any value not listed in the switch both open the employee page
            // through PAG_N.
            if (IniFile.EmployeeSelection.ToUpper() == "ON")
            {
                itemsSelectionWT.PAG_N(GlobalVars.GlobalEmployeePageNumber);
            }
            else
            {
                switch (IniFile.EmployeeSelection.ToUpper())
                {
                    case "EMPR_I":
                        itemsSelectionWT.EMPR_I(null);
                        break;
                    case "EMPR":
                        itemsSelectionWT.EMPR();
                        break;
                    case "EMPRF":
                        itemsSelectionWT.EMPRF();
                        break;
                    default:
                        itemsSelectionWT.PAG_N(GlobalVars.GlobalEmployeePageNumber);
                        break;
                }
            }
        }

        protected void ActionShowHome(object sender, Gtk.ButtonPressEventArgs args)
        {
            ResetAutoSendTimer();

            // The home page is not reloaded while flagConfiguration is set.
            if (!itemsSelectionWT.flagConfiguration)
            {
                itemsSelectionWT.LoadPage(GlobalVars.GlobalInitialPageNumber, "");
            }

        }

        protected void ActionShowItems(object sender, Gtk.ButtonPressEventArgs args)
        {
            ResetAutoSendTimer();

            ShowItemsSelectionWT(GlobalVars.GlobalPageNumber);
        }

        protected void ActionGoPage(object sender, Gtk.ButtonPressEventArgs args)
        {
            ResetAutoSendTimer();

            // An employee number of 0 means nobody is logged in, so the configuration page is not
            // loaded.
            if (GlobalVars.GlobalEmployeeNumber == 0)
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(2004));
            }
            else
            {
                if(Function.ValidatePermissionConfigPage(GlobalVars.GlobalEmployeeNumber))
                {
                    itemsSelectionWT.LoadPage(GlobalVars.GlobalConfigurationPageNumber, "");
                }
                else
                {
                    // The denial message is formatted with the configuration page number.
                    MessageDG.ShowExclamation(this, Constant.ApplicationName, string.Format(Language.Translate(68), GlobalVars.GlobalConfigurationPageNumber));
                    return;
                }
            }
        }

        protected void ActionShowGraph(object o, Gtk.ButtonPressEventArgs args)
        {
            // The auto-send timer is stopped here, not reset as in the other actions, and this
            // method does not restart it.
            StopAutoSendTimer();

            if (GlobalVars.GlobalEmployeeNumber == 0)
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(2004));
            }
            else
            {
                if(Function.ValidatePermissionOpenReports(GlobalVars.GlobalEmployeeNumber))
                {
                    // Any open famiXDG window is destroyed and the item pages are reset to page
                    // 1001 before the view opens.
                    if (itemsSelectionWT.famiXDG != null)
                    {
                        itemsSelectionWT.famiXDG.Destroy();
                        itemsSelectionWT.famiXDG = null;
                        itemsSelectionWT.LoadPage(1001, ""); //Reset ao estado inicial.
                    }

                    SyvoVansViewUI syvoVansViewUI = new SyvoVansViewUI(this);
                    syvoVansViewUI.ShowAll();
                }
                else
                {
                    MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(57));
                }
            }
        }

        public void AddAirMenuAnimation()
        {
            RalnoRa.Entities.AirMenu.AirMenuConfig airMenuConfig = new RalnoRa.Entities.AirMenu.AirMenuConfig();

            try
            {
                // Any failure while reading the config is swallowed, so airMenuConfig keeps the
                // values it was constructed with.
                ConfigProvider configProvider = new ConfigProvider();
                configProvider.Get(airMenuConfig);
            }
            catch
            {
            }

            string path3 = Constant.PathImageControls + "airmenu.gif";

            // The dralano image is chosen only when the config flag is set and that file exists;
            // otherwise the airmenu image path stays.
            if (airMenuConfig.IsDralano && File.Exists(Constant.PathImageControls + "dralano.gif"))
            {
                path3 = Constant.PathImageControls + "dralano.gif";
            }
            File.Exists(path3);
        }

        public void ShowNotificationIcon()
        {
            string icoPath = Constant.PathImageCommonControls + "new-message-icon_W.png";
            // Returns when the icon file is missing or an icon is already shown, so repeated calls
            // never stack a second image in the event box.
            if (!File.Exists(icoPath) || eventBoxNotificationIcon.Child != null)
            {
                return;
            }

            Gtk.Image notificationImage = new Gtk.Image
            {
                PixbufAnimation = new Gdk.PixbufAnimation(icoPath)
            };

            eventBoxNotificationIcon.Add(notificationImage);
            eventBoxNotificationIcon.Sensitive = true;
            eventBoxNotificationIcon.ShowAll();
        }

        public void RemoveNotificationIcon()
        {
            if (eventBoxNotificationIcon.Child != null)
            {
                eventBoxNotificationIcon.Remove(eventBoxNotificationIcon.Child);
            }
            // The event box is made insensitive even when it held no child, so it stops taking
            // clicks until ShowNotificationIcon runs again.
            eventBoxNotificationIcon.Sensitive = false;
            eventBoxNotificationIcon.ShowAll();
        }

        public void OpenNotificationView()
        {
            // The icon is removed before the panel opens. The panel gets the shared
            // _notificationClientViewModel and the currently active window as its parent.
            RemoveNotificationIcon();
            NotificationPanelUI notificationPanelUI = new NotificationPanelUI(WidgetUtil.GetActiveWindow(), _notificationClientViewModel);
            notificationPanelUI.ShowAll();
        }

        protected void OnDeleteEvent(object sender, DeleteEventArgs a)
        {
            // Quit is queued on the GTK main loop, so it runs after this handler has returned.
            Gtk.Application.Invoke(delegate
            {
                Gtk.Application.Quit();
            });
            // Setting RetVal to true tells GTK the delete event is handled, so the window is not
            // destroyed by default handling before Quit runs.
            a.RetVal = true;
        }

        protected void ActionShowConfig(object sender, Gtk.ButtonPressEventArgs args)
        {
            if (GlobalVars.GlobalEmployeeNumber == 0)
            {
                // GlobalEmployeePageNumber is held as a string and parsed here, so a non-numeric
                // value throws FormatException. This action's name is recorded in RedirectMethod
                // before the employee page loads.
                itemsSelectionWT.LoadPage(int.Parse(GlobalVars.GlobalEmployeePageNumber), "");
                this.RedirectMethod = "ActionShowConfig";
            }
            else if (Function.ValidatePermissionOpenConfigurations(GlobalVars.GlobalEmployeeNumber))
            {
                // Before configuration opens, auto-send is stopped, the Dallas key service is
                // closed and any famiXDG window is hidden.
                StopAutoSendTimer();
                Function.CloseDallasKeyService();

                if (itemsSelectionWT.famiXDG != null)
                {
                    itemsSelectionWT.famiXDG.HideAll();
                }

                ShowConfig();
            }
            else
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(57));
            }
        }

        #endregion

        /// <summary>
        /// Runs on a System.Timers thread, so indicator updates are sent to the GTK main loop
        /// rather than touching widgets here.
        /// </summary>
        protected static void OnPrinterSystemTimerTick(object sender, ElapsedEventArgs e)
        {
            if (IniFile.VisualIndicators)
            {
                Gtk.Application.Invoke(delegate
                {
                    WidgetUtil.Invoke(MainWindow.AppWindow, () => { MainWindow.AppWindow.UpdateSyncIndicators(); });
                });
            }

            // No printing is started while any of these three flags is set. The indicator update
            // above still runs.
            if (ENVIA_FLAG || FCONTA_FLAG || CDIA_FLAG)
            {
                return;
            }

            if (GlobalVars.PrintQueueToFiles)
            {
                // Prevents a second file batch from being queued while one is still running; the
                // flag is set before enqueueing so the next timer tick sees it. With the queue in
                // files, each installed printer's job files are printed.
                if (UsingPrintSystem) return;

                UsingPrintSystem = true;

                PrintJobQueueService.Instance.EnqueueTask(() =>
                {
                    MainWindow.AppWindow.TimerPrintSystem_Processor();
                },
                (x) => MainWindow.AppWindow.OnPrintSystemTaskFinished(x));
            }
            else
            {
                // Without file queueing, the print timer is turned off. Active printer orders for
                // the installed printers are read on this thread, and the error-path processor is
                // queued with an empty error list. Both paths finish in OnPrintSystemTaskFinished.
                timerPrintSystem.Enabled = false;
                PrinterManagerProvider print = new PrinterManagerProvider(DbContexts.PrinterOrder);

                var tempList = print.GetActivePrinterOrdersFromPrintersList(InstalledPrinters);
                List<int> errorPrinters = new List<int>();

                PrintJobQueueService.Instance.EnqueueTask(() =>
                 {
                     MainWindow.AppWindow.TimerPrintSystem_Error(errorPrinters, tempList);
                 },
                 (x) => MainWindow.AppWindow.OnPrintSystemTaskFinished(x));
            }
        }

        /// <summary>
        /// Spinner position used by UpdateSyncIndicators. It grows by one on each refresh while no
        /// batch is printing.
        /// </summary>
        private static int _printSystemTick;

        /// <summary>
        /// The visual indicators at the top right: the print system's tick turns at each timer tick
        /// (a star while a batch prints), the X64 mark shows while an X64 report runs.
        /// </summary>
        public void UpdateSyncIndicators()
        {
            // With indicators off, both labels are cleared so stale marks do not remain.
            if (!IniFile.VisualIndicators)
            {
                labelPrintSystemTick.LabelProp = "";
                labelX64Tick.LabelProp = "";
                return;
            }
            const string ticks = "|/-\\";
            // The counter picks one character from ticks by modulo. For example, 0 gives "|", 1
            // gives "/", 3 gives "\" and 5 wraps round to "/". While UsingPrintSystem is set the
            // label shows "*" and the counter stays where it is.
            labelPrintSystemTick.LabelProp = UsingPrintSystem ? "*" : ticks[_printSystemTick++ % ticks.Length].ToString();
            labelX64Tick.LabelProp = X64_FLAG ? "X" : "";
        }

        /// <summary>
        /// A print batch that threw: the print system is freed and the timer turned back on, and the
        /// error is shown with the retry or cancel question.
        /// </summary>
        public void OnPrintSystemTaskFinished(FunctionResponse response)
        {
            // The flag is cleared for every outcome, success included, so the next timer tick can
            // queue a new file batch.
            UsingPrintSystem = false;
            if (response == null || response.Success)
            {
                return;
            }
            // The error message is built from translation 4237 and the response's error text, and
            // shown through the main loop because this callback comes from the print queue.
            Gtk.Application.Invoke(delegate
            {
                SetPrinterStateToError(Language.Translate(4237) + "\n" + response.GetErrorMessage());
            });
        }

        private AppTaskDialogResult AppTaskManager_ShowAppTaskDialogRequest(object sender, AppTaskDialogEventArgs e)
        {
            // -1 is a sentinel meaning no answer yet. The loop below waits until the dialog's Run
            // has replaced it.
            ResponseType response = (ResponseType)(-1);

            AppTaskConfirmationDialog appTaskConfirmationDialog = null;

            WidgetUtil.Invoke(WidgetUtil.GetActiveWindow(), () => 
            {
                appTaskConfirmationDialog = new AppTaskConfirmationDialog(this, e.CurrentTask);
                response = (ResponseType)appTaskConfirmationDialog.Run();
            });

            // Pumps pending GTK events until the dialog answers, so the caller is blocked while
            // the dialog stays responsive.
            while (response == (ResponseType)(-1))
                while (Gtk.Application.EventsPending())
                    Gtk.Application.RunIteration();

            // Returns the dialog's own AppTaskDialogResult rather than the ResponseType that Run
            // produced.
            return appTaskConfirmationDialog.AppTaskDialogResult;
		}

        private void MainWindow_ShowAppTaskExecuteDialogRequest(object sender, AppTaskExecuteEventArgs e)
        {
            // Invoke queues this work on the GTK main loop, so the handler returns before the
            // dialog is shown. e.Error is written only after the dialog's Run ends.
            Gtk.Application.Invoke((s, ea) =>
            {
                AppTaskExecuteUI appTaskExecuteDialog = new AppTaskExecuteUI(e.AppTask, WidgetUtil.GetActiveWindow());
                appTaskExecuteDialog.Run();

                e.Error = appTaskExecuteDialog.Error;

                appTaskExecuteDialog.Destroy();
                appTaskExecuteDialog.Dispose();
            });
        }

        private void OnViewProgressRequest(object sender, ViewProgressRequestEventArgs e)
        {
            // Each request replaces the backgroundProcessUI field with a new window for the
            // process in the event.
            backgroundProcessUI = new BackgroundProcessUI(this, e.ProcessToShow);
            backgroundProcessUI.ShowAll();
        }

        public void ShowTransMesa(int tableToSend = 0)
        {
            StopAutoSendTimer();

            // SingleOrDefault throws InvalidOperationException if two employees share the current
            // Id. With no match, the user is sent to the employee page and this method is recorded
            // in RedirectMethod.
            UserBE employee = GlobalVars.GlobalListEmployee
                    .Where(o => o.Id == GlobalVars.GlobalEmployeeNumber)
                    .SingleOrDefault();

            if (employee == null)
            {
                itemsSelectionWT.LoadPage(int.Parse(GlobalVars.GlobalEmployeePageNumber), "");
                this.RedirectMethod = "ShowTransMesa";
                return;
            }

            SaleZoneAreaObjectBE saleZoneAreaObject = SaleZoneAreaObjectBO.GetInstance().DbSelect(GetCurrentBoardNumber());

            // A missing record for the current board opens board selection instead of a transfer.
            if (saleZoneAreaObject == null)
            {
                ShowBoardSelectionWT(string.Empty);
                return;
            }

            if (saleZoneAreaObject.FreeTable)
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(14072));
                return;
            }

            if(saleZoneAreaObject.BlockTransferFrom == true)
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(20340));
                return;
            }

            if (saleZoneAreaObject.FreeTable && !employee.Supervisor)
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(14073));
                return;
            }

            // When InitialUserOnly is set, only the employee who opened the table, or a
            // supervisor, may transfer it.
            if (saleZoneAreaObject.InitialUserOnly == true && !employee.Supervisor && saleZoneAreaObject.InitialUser != employee.Id)
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(20339));
                return;
            }

            if (GetStartRequest())
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(10011));
                return;
            }

            if (GetCurrentBoardNumber() == 0)
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(2003));
                return;
            }

            if (GetCurrentEmployeeNumber() == 0)
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(2004));
                return;
            }


            // Either the table-transfer permission or the general transfer permission is enough.
            if (!Function.ValidatePermission(GetCurrentEmployeeNumber(), Permission.xcmfn_opt_transfertable) && !Function.ValidatePermission(GetCurrentEmployeeNumber(), Permission.xcmfn_opt_transfer))
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(57));
                return;
            }

            // A free or closed table has nothing to transfer, so an information message is shown
            // instead.
            if (((BoardStatus)saleZoneAreaObject.Status == BoardStatus.Freetable || (BoardStatus)saleZoneAreaObject.Status == BoardStatus.Closed) && GetCurrentBoardNumber() != 0)
            {
                MessageDG.ShowInfo(this, Constant.ApplicationName, Language.Translate(10007));
                return;
            }

            // tableToSend is passed on unchanged; 0 is the default when no destination table is
            // given.
            if(tableToSend == 0)
            {
                new ExchangeTableWT(this.GetCurrentBoardNumber(), this, 0);
            }
            else
            {
                new ExchangeTableWT(this.GetCurrentBoardNumber(), this, tableToSend);
            }
        }

        public void UpdateBoards(int tableNumber, decimal total, BoardStatus status)
        {
            RVCRoomBE.Table.AvailabilityEnum availability;

            // Free and closed tables both appear as OPEN. Occupied maps to OCCUPPIED, and every
            // other status shows as CONSULT.
            switch (status)
            {
                case BoardStatus.Freetable:
                case BoardStatus.Closed:
                    availability = RVCRoomBE.Table.AvailabilityEnum.OPEN;
                    break;
                case BoardStatus.Occupied:
                    availability = RVCRoomBE.Table.AvailabilityEnum.OCCUPPIED;
                    break;
                default:
                    availability = RVCRoomBE.Table.AvailabilityEnum.CONSULT;
                    break;
            }

            // The null-conditional call makes this a no-op when fWController is null.
            fWController?.UpdateBoard(tableNumber, availability);
        }
    }
}
