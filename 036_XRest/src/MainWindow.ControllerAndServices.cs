/*
 * Builds the main window's left controller panel and starts the window's background services: an
 * external program launch, the X64 device, translation settings, delivery extenders, the customer
 * display, a second screen, the print queue timer, the configuration check timer and the mobile
 * order server. The panel is a Gtk.Fixed that holds a background image. Shared label fields sit on
 * top of it, and invisible event boxes act as click areas. Delivery extender events and
 * System.Timers ticks arrive off the GTK loop, so they reach widgets only through
 * WidgetUtil.Invoke or Application.Invoke. Settings read from IniFile and GlobalVars decide which
 * timers run and at what interval. LoadInitialController can run again through ShowHome, so it
 * first tears down the previous panel.
 */
using System;
using System.IO;
using Gtk;
using Gdk;
using RalnoRa.Utils;
using System.Timers;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Collections.Generic;
using System.Threading;

using RalnoRa.Business;
using RalnoRa.Business.Brazil;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Data.DeviceAuth;
using RalnoRa.Entities;
using RalnoRa.Framework;
using static RalnoRa.Utils.Localization;
using RalnoRa.PosDevices;

namespace XRest
{
    public partial class MainWindow : Gtk.Window
    {
        #region Partial Methods

        /// <summary>
        /// Rebuilds fixedController from scratch each time it is called and appends the new panel
        /// to vboxController.
        /// </summary>
        private void LoadInitialController()
        {

            if (fixedController != null)
            {
                // These labels are fields reused across rebuilds. They are detached first because
                // destroying a GTK container also destroys its children.
                foreach (Gtk.Label label in new Gtk.Label[] { labelBoardNumber, labelEmployeeNumber, labelCustomer, labelVersionInfo, labelPrintSystemTick, labelX64Tick })
                {
                    if (label.Parent == fixedController) fixedController.Remove(label);
                }
                fixedController.Destroy();
            }

            fixedController = new Fixed();
            // Positions and sizes are given in a 250 by 768 layout and pass through Scale and
            // ScaleHeight before use.
            fixedController.SetSizeRequest(250.Scale(), 768.ScaleHeight());

            var image = new Gtk.Image();

            image.SetSizeRequest(250.Scale(), 768.ScaleHeight());

            image = GTKViewUtils.GenerateImage(Constant.PathImageSystem + "controller.png", 250.Scale(), 768.ScaleHeight());

            // Container.Add puts the background at 0,0 before the other children. Widgets placed
            // later are drawn over it.
            fixedController.Add(image);

            fixedController.Put(labelBoardNumber, 67.Scale(), 35.ScaleHeight());

            labelBoardNumber.SetSizeRequest(56.Scale(), 27.ScaleHeight());
            // Xalign 1 right-aligns the number inside its fixed 56-unit width.
            labelBoardNumber.Xalign = 1;

            SkinUtilsUI.Font.SetLabelsFont(new Gtk.Label[] { labelBoardNumber, labelEmployeeNumber, labelCustomer }, true, SkinUtilsUI.Font.FontSize.Paragraph1, false);

            fixedController.Put(labelEmployeeNumber, 0.Scale(), 35.ScaleHeight());
            labelEmployeeNumber.SetSizeRequest(56.Scale(), 27.ScaleHeight());
            labelEmployeeNumber.Xalign = 1;

            fixedController.Put(labelCustomer, 0.Scale(), 68.ScaleHeight());
            labelCustomer.SetSizeRequest(245.Scale(), 20.ScaleHeight());
            labelCustomer.Xalign = 1;

            fixedController.Put(labelVersionInfo, 175.Scale(), 57.ScaleHeight());

            SkinUtilsUI.Font.SetLabelFontColor(labelVersionInfo, "");

            // The cloud program line gets a 30-unit box instead of 22, giving more room for the
            // wrapped version text.
            int labelVersionInfoHeight = SolroMex.XDActualProgramLine == RalnoRa.License.XDProgLine.CLOUD ? 30 : 22;

            labelVersionInfo.SetSizeRequest(70.Scale(), labelVersionInfoHeight.ScaleHeight());
            labelVersionInfo.Wrap = true;
            labelVersionInfo.Xalign = 1;
            labelVersionInfo.Justify = Justification.Right;

            // This is only the starting text. OnConfigCheckElapsed later replaces it with OFFLINE,
            // CONTINGÊNCIA or the terminal number.
            labelVersionInfo.LabelProp = Function.GetApplicationVersionInfo();

            SkinUtilsUI.Font.SetLabelsFont(new Gtk.Label[] { labelVersionInfo }, false, SkinUtilsUI.Font.FontSize.Paragraph3, false);

            // The print system label and the X64 label share position 220,0. They differ in
            // colour, blue for the print system and red for X64.
            fixedController.Put(labelPrintSystemTick, 220.Scale(), 0.ScaleHeight());
            labelPrintSystemTick.ModifyFont(Pango.FontDescription.FromString("Mono " + 16.Scale().ToString()));
            labelPrintSystemTick.ModifyFg(Gtk.StateType.Normal, new Gdk.Color(0, 0, 255));
            labelPrintSystemTick.WidthRequest = 44.Scale();
            labelPrintSystemTick.Xalign = 0.5F;

            fixedController.Put(labelX64Tick, 220.Scale(), 0.ScaleHeight());
            labelX64Tick.ModifyFont(Pango.FontDescription.FromString("Mono " + 14.Scale().ToString()));
            labelX64Tick.ModifyFg(Gtk.StateType.Normal, new Gdk.Color(255, 0, 0));
            labelX64Tick.WidthRequest = 44.Scale();
            labelX64Tick.Xalign = 0.5F;

            // These event boxes are transparent hit areas over parts of the background image. No
            // click area gets its own picture.
            EventBox ebBoards = new EventBox();

            EventBox ebEmployees = new EventBox();

            EventBox ebHome = new EventBox();

            EventBox ebGoPage = new EventBox();

            EventBox ebConfig = new EventBox();

            EventBox ebRVC = new EventBox();

            EventBox ebGraph = new EventBox();

            eventBoxDeliveryAnimation = new EventBox();
            // The delivery and notification areas start insensitive. ShowDeliveryAnimation enables
            // the delivery area only when an icon file exists.
            eventBoxDeliveryAnimation.Sensitive = false;

            eventBoxNotificationIcon = new EventBox();
            eventBoxNotificationIcon.Sensitive = false;


            ebBoards.SetSizeRequest(61.Scale(), 57.ScaleHeight());
            ebEmployees.SetSizeRequest(61.Scale(), 57.ScaleHeight());
            ebGoPage.SetSizeRequest(47.Scale(), 45.ScaleHeight());
            ebConfig.SetSizeRequest(47.Scale(), 45.ScaleHeight());
            ebRVC.SetSizeRequest(47.Scale(), 45.ScaleHeight());
            ebGraph.SetSizeRequest(47.Scale(), 45.ScaleHeight());
            eventBoxDeliveryAnimation.SetSizeRequest(35.Scale(), 35.ScaleHeight());
            eventBoxNotificationIcon.SetSizeRequest(35.Scale(), 35.ScaleHeight());

            // With the Complete program the home area is 178 wide starting at x 67. Otherwise it
            // is 111 wide starting at x 134. Either way it ends at x 245.
            if (SolroMex.XDProgram == RalnoRa.License.XDProg.Complete)
            {
                ebHome.SetSizeRequest(178.Scale(), 57.ScaleHeight());
            }
            else
            {
                ebHome.SetSizeRequest(111.Scale(), 57.ScaleHeight());
            }

            // With VisibleWindow false, an event box draws nothing of its own, so the background
            // image shows through while clicks are still received.
            ebBoards.VisibleWindow = false;
            ebEmployees.VisibleWindow = false;
            ebHome.VisibleWindow = false;
            ebGoPage.VisibleWindow = false;
            ebConfig.VisibleWindow = false;
            ebRVC.VisibleWindow = false;
            ebGraph.VisibleWindow = false;
            eventBoxDeliveryAnimation.VisibleWindow = false;
            eventBoxNotificationIcon.VisibleWindow = false;

            fixedController.Put(ebBoards, 67.Scale(), 5.ScaleHeight());
            fixedController.Put(ebEmployees, 0.Scale(), 5.ScaleHeight());
            if (SolroMex.XDProgram == RalnoRa.License.XDProg.Complete)
            {
                fixedController.Put(ebHome, 67.Scale(), 5.ScaleHeight());
            }
            else
            {
                fixedController.Put(ebHome, 134.Scale(), 5.ScaleHeight());
            }
            fixedController.Put(ebGoPage, 198.Scale(), 717.ScaleHeight());
            fixedController.Put(ebConfig, 50.Scale(), 717.ScaleHeight());
            fixedController.Put(ebRVC, 149.Scale(), 717.ScaleHeight());
            fixedController.Put(ebGraph, 99.Scale(), 717.ScaleHeight());
            fixedController.Put(eventBoxDeliveryAnimation, 135.Scale(), 5.ScaleHeight());
            fixedController.Put(eventBoxNotificationIcon, 135.Scale(), 37.ScaleHeight());

            ebBoards.ButtonPressEvent += new Gtk.ButtonPressEventHandler(ActionShowBoards);
            ebEmployees.ButtonPressEvent += new Gtk.ButtonPressEventHandler(ActionShowEmployees);
            ebHome.ButtonPressEvent += new Gtk.ButtonPressEventHandler(ActionShowHome);
            ebGoPage.ButtonPressEvent += new Gtk.ButtonPressEventHandler(ActionGoPage);
            ebConfig.ButtonPressEvent += new Gtk.ButtonPressEventHandler(ActionShowConfig);
            ebRVC.ButtonPressEvent += new Gtk.ButtonPressEventHandler(ActionShowRVCComponent);
            ebGraph.ButtonPressEvent += new Gtk.ButtonPressEventHandler(ActionShowGraph);
            // The two notification areas react on button release, while the navigation areas react
            // on button press.
            eventBoxDeliveryAnimation.ButtonReleaseEvent += DeliveryNotificationButtonReleaseEvent;
            eventBoxNotificationIcon.ButtonReleaseEvent += EventBoxNotificationIcon_ButtonReleaseEvent;

            vboxController.Add(fixedController);
        }

        #endregion

        /// <summary>
        /// Launches the configured external program, but only for an employee who passes
        /// ValidatePermissionExternalExe.
        /// </summary>
        private void ActionShowRVCComponent(object o, Gtk.ButtonPressEventArgs args)
        {
            if (Function.ValidatePermissionExternalExe(GlobalVars.GlobalEmployeeNumber))
            {
                // A blank path, including one that is only whitespace, shows message 4233 and
                // starts nothing.
                if (IniFile.TerminalConfiguration.ExternalExe.Trim() == "")
                {
                    MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(4233));
                    return;
                }

                try
                {
                    System.Diagnostics.Process.Start(IniFile.TerminalConfiguration.ExternalExe);
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                }
            }
            else
            {
                // The denial message is parented to ItemsSelectionWT's main window, not to this
                // window.
                MessageDG.ShowExclamation(ItemsSelectionWT.GetInstance().mainWindow, Constant.ApplicationName, Language.Translate(57));
            }
        }

        private void InicializeRadioBase()
        {
            //Define se inicicaliza a instance do X64

            if (IniFile.TerminalConfiguration.HasX64Device && !SolroMex.IsActiveProtectionExpired)
            {
                new X64(this);
            }
        }

        /// <summary>
        /// Makes sure GlobalTranslateConfigLangBE is never null after the call and always carries
        /// this terminal's id.
        /// </summary>
        public void LoadTranslateLangConfig()
        {
            if (GlobalVars.GlobalTranslateConfigLangBE == null)
            {
                GlobalVars.GlobalTranslateConfigLangBE = new TranslateConfigLangBE();
            }
            
            GlobalVars.GlobalTranslateConfigLangBE.TerminalId = IniFile.Terminal;
            
            var conffig = new ConfigProvider();
            
            // When ConfigProvider.Get returns false, the global is replaced by a fresh default
            // object. A failed load therefore never leaves behind whatever Get had written.
            if (!conffig.Get(GlobalVars.GlobalTranslateConfigLangBE))
            {
                GlobalVars.GlobalTranslateConfigLangBE = new TranslateConfigLangBE();
                
                GlobalVars.GlobalTranslateConfigLangBE.TerminalId = IniFile.Terminal;
            }
        }

        /// <summary>
        /// Subscribes with += to DeliveryExtenderManager's events, so each call adds another set of
        /// handlers.
        /// </summary>
        public void InitializeDeliveryExtender() 
        {
           //Abrir tela de pedidos pendentes
		   DeliveryExtenderManager.ShowDeliveryUI += (sender, args) => 
		   {
				   try 
				   {
					   WidgetUtil.Invoke(this, () => 
					   {
						   // Only one delivery window exists at a time. Its Destroyed handler
						   // clears the field, so the next event creates a new window.
						   if (_deliveryUI == null)
						   {
							   // args.DeliveryTabId is used only when the window is created. Later
							   // events just show the existing window on its original tab.
							   _deliveryUI = new DeliveryUI(this, args.DeliveryTabId, DateTime.Now);
							   _deliveryUI.Destroyed += (a, b) => _deliveryUI = null;
						   }

						   _deliveryUI.Show();
					   });
				   }
				   catch (Exception e) 
				   {
						 Console.WriteLine(e);
				   }
		   };
		   //Abrir tela de pedidos online disponíveis para aceitação
		   DeliveryExtenderManager.ShowOrderRequestUI += (sender, args) =>
		   {
                try
                {
					   if(args.ShowView)
                    {
                        // With employee number 0 no request window is opened. Message 2004 is
                        // shown instead.
                        if (GlobalVars.GlobalEmployeeNumber == 0)
                        {
							   WidgetUtil.Invoke(ItemsSelectionWT.GetInstance(), () => 
							   {
								try 
								{  
									MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(2004));
								}	   
								catch (Exception e) 
								{
										  Console.WriteLine(e);
								}
							   });
                        }
                        else if (_onlineOrderRequestUI == null)
                        {
                            WidgetUtil.Invoke(ItemsSelectionWT.GetInstance(), () => 
							{
								_onlineOrderRequestUI = new OnlineOrderRequestUI(WidgetUtil.GetActiveWindow()); 
								_onlineOrderRequestUI.ShowAll();
							});
                        } else 
                        {
                           // An existing request window is shown again rather than recreated. This
                           // call is marshalled like the creation path.
                           WidgetUtil.Invoke(ItemsSelectionWT.GetInstance(), () => _onlineOrderRequestUI?.ShowAll());
                        }

                    } 
                    else if (_onlineOrderRequestUI != null) 
                    {
                        // The field is checked again inside the invoked block because its value
                        // can change between queueing this call and running it on the GTK loop.
                        WidgetUtil.Invoke(ItemsSelectionWT.GetInstance(), () =>
                        {
                            if (_onlineOrderRequestUI != null)
                            {
                                _onlineOrderRequestUI.Destroy();
                                _onlineOrderRequestUI = null;
                            }
                        });
                    }
				}
                catch (Exception e) 
                {
                        Console.WriteLine(e);
                }
            
		   };
			//Mostrar animação que indica chegada de novos pedidos
		   DeliveryExtenderManager.ShowNotification += (sender, args) =>
		   {
	            WidgetUtil.Invoke(ItemsSelectionWT.GetInstance(), () => 
				{
					try
					{
						// The event's flag picks whether the animation is shown with its icon or
						// hidden.
						if (args.ShowNotification)
                            ShowDeliveryAnimation(args.IconPath);
                        else
                            HideDeliveryAnimation();
					}
					catch (Exception e) 
					{
						Console.WriteLine(e);
					}
				});
				
		   };

           // In demo mode the handlers stay subscribed, but no extender is registered, no pending
           // orders are loaded and polling never starts.
           if(!SolroMex.IsDemo)
           {
               foreach (Lazy<IDeliveryExtenderUI> item in this.DeliveryExtenderUiList)
               {
                   // Each lazily created extender is built on first access to Value. It is
                   // registered only when CanBeLoaded returns true.
                   if (item?.Value.CanBeLoaded() == true)
                       DeliveryExtenderManager.AddExtender(item.Value);
               }
               // Pending orders are loaded once, before polling starts.
               DeliveryExtenderManager.LoadPendingOrders(true);
               DeliveryExtenderManager.StartPooling();
           }
		}

		/// <summary>
		/// Fetches new orders on a BackgroundWorker while a waiting dialog is shown, then asks for
		/// the order request window.
		/// </summary>
		private void DeliveryNotificationButtonReleaseEvent(object o, ButtonReleaseEventArgs args) 
        {

            // An empty event box means no animation is showing, so a click there does nothing.
            if (eventBoxDeliveryAnimation.Child == null)
                return;

			System.Threading.CancellationTokenSource waitCts = MessageDispatcher.ShowWaitingDialog(Language.Translate(43927), true);

			var worker = new BackgroundWorker();

			worker.DoWork += (a,b) => 
            {
	            DeliveryExtenderManager.GetNewOrders();
            };
			worker.RunWorkerCompleted += (e, bkArgs) => 
            {
				// The waiting dialog is cancelled first on both the success path and the error
				// path.
				waitCts.Cancel();

				// A failure shows message 38350 with the exception text and skips the request
				// window. The error dialog is marshalled with WidgetUtil.Invoke.
				if (bkArgs.Error != null && !string.IsNullOrEmpty(bkArgs.Error.Message)) 
                {
					WidgetUtil.Invoke(this, () => 
                    {
	                    MessageDG.ShowError(this, Language.Translate(63), Language.Translate(38350) + "\n" + bkArgs.Error.Message);
                    });
					return;
				}

				// On success, OnShowOrderRequestUI(true) is called on DeliveryExtenderManager.
				DeliveryExtenderManager.OnShowOrderRequestUI(true);
			};


			worker.RunWorkerAsync();

        }
	
		private void ShowDeliveryAnimation(string iconPath) 
        {
		   // A missing icon file leaves the area exactly as it was.
		   if (!File.Exists(iconPath))
			   return;
			   
            eventBoxDeliveryAnimation.Sensitive=true;
			   
		   // The image is added only once. A later call with a different iconPath keeps the first
		   // animation and just shows it again.
		   if (eventBoxDeliveryAnimation.Child == null)
		   {
			   // The 25 by 25 image is not scaled, unlike the 35 by 35 box around it.
			   eventBoxDeliveryAnimation.Add(new Gtk.Image() { WidthRequest=25, HeightRequest=25,PixbufAnimation=new PixbufAnimation(iconPath)});
		   }
            eventBoxDeliveryAnimation.ShowAll();
        }

        private void HideDeliveryAnimation() 
        {
            eventBoxDeliveryAnimation.Sensitive=false;
			// Removing the image also makes DeliveryNotificationButtonReleaseEvent ignore clicks
			// until an animation is shown again.
			if (eventBoxDeliveryAnimation.Child != null)
               eventBoxDeliveryAnimation.Remove(eventBoxDeliveryAnimation.Child);
        }

        private void EventBoxNotificationIcon_ButtonReleaseEvent(object o, ButtonReleaseEventArgs args)
        {
            OpenNotificationView();
        }
	
        private void InitializeDisplay()
        {
            RalnoRa.PosDevices.Display.Initialize();
        }

        private void InitializeSecondScreen()
        {     
            // The second screen is created only when active protection validates and
            // GTKViewUtils.ShouldShowSecondScreen agrees.
            if (FunctionValidation.ValidateFunctionActiveProtection())
            {
                if(GTKViewUtils.ShouldShowSecondScreen())
                {
                    new SecondScreenUI();
                }
            } 
        }

        public static void LoadEntityObsTemplates()
        {
            // Replaces the static template cache with everything EntityObsTemplateManager returns.
            GlobalEntityObsTemplate = (new EntityObsTemplateManager()).GetAll();
        }

        /// <summary>
        /// Loads printer lists and the document dictionary into globals and configures
        /// timerPrintSystem. Calling it again reloads everything.
        /// </summary>
        public static void InitializePrintSystem(
            DbUniversal context = null
        )
        {
            if (context == null)
            {
                context = Db.CurrentDatabase;
            }

            // DbContexts.PrinterOrder is always a clone of Db.CurrentDatabase, whatever context is
            // passed in.
            DbContexts.PrinterOrder = Db.CurrentDatabase.Clone();

            // The timer and its Elapsed handler are created only once. On later calls the existing
            // timer is switched off while the lists reload.
            if (timerPrintSystem == null)
            {
                timerPrintSystem = new System.Timers.Timer();
                timerPrintSystem.Elapsed += OnPrinterSystemTimerTick;
            }
            else
            {
                timerPrintSystem.Enabled = false;
            }

            var documentPrintersProvider = new DocumentsPrintersProvider(context);
            
            InstalledPrinters = (new PrinterManagerProvider(context)).GetAll(
                IniFile.Terminal,
                IniFile.ConfigID
            );
            
            LoadDOKToLists(context);
            
            // Each list holds the printers configured for one document function code, for example
            // ENVIA or RECIBO.
            GlobalVars.GlobalListPrintersENVIA = documentPrintersProvider.GetFunctionConfig("ENVIA");
            GlobalVars.GlobalListPrintersSCONTA = documentPrintersProvider.GetFunctionConfig("SCONTA");
            GlobalVars.GlobalListPrintersFCONTA = documentPrintersProvider.GetFunctionConfig("FCONTA_N");
            GlobalVars.GlobalListPrintersFDIA = documentPrintersProvider.GetFunctionConfig("FDIA");
            GlobalVars.GlobalListPrintersCDIA = documentPrintersProvider.GetFunctionConfig("CDIA");
            GlobalVars.GlobalListPrintersMABERTAS = documentPrintersProvider.GetFunctionConfig("MABERTAS");
            GlobalVars.GlobalListPrintersCAIXA = documentPrintersProvider.GetFunctionConfig("CAIXA");
            GlobalVars.GlobalListPrintersCAIXAFECHO = documentPrintersProvider.GetFunctionConfig("CAIXAFECHO");
            GlobalVars.GlobalListPrintersCONTABILIDADE = documentPrintersProvider.GetFunctionConfig("CONTABILIDADE");
            GlobalVars.GlobalListPrintersITEMS = documentPrintersProvider.GetFunctionConfig("ITEMS");
            GlobalVars.GlobalListPrintersREPORTS = documentPrintersProvider.GetFunctionConfig("REPORTS");
            GlobalVars.GlobalListPrintersRECIBO = documentPrintersProvider.GetFunctionConfig("RECIBO");
            GlobalVars.GlobalListPrintersEXTRATO = documentPrintersProvider.GetFunctionConfig("EXTRATO");
            GlobalVars.GlobalListPrintersSERIESDISCOUNT = documentPrintersProvider.GetFunctionConfig("SERIESDISCOUNT");
            GlobalVars.GlobalListPrintersPROFIT = documentPrintersProvider.GetFunctionConfig("PROFIT");
            GlobalVars.GlobalListPrintersSERVTAX = documentPrintersProvider.GetFunctionConfig("SERVTAX");
            GlobalVars.GlobalListPrintersITEMSBARCODES = documentPrintersProvider.GetFunctionConfig("ITEMSBARCODES");
            GlobalVars.GlobalListPrintersRECEIPT = documentPrintersProvider.GetFunctionConfig("RECEIPT");
            GlobalVars.GlobalListPrintersUSERCHECK = documentPrintersProvider.GetFunctionConfig("USERCHECK");
            
            // A tick below 1 is written back to the terminal configuration as 2000.
            if (IniFile.TerminalConfiguration.PrintSystemTimerTick < 1)
            {
                IniFile.TerminalConfiguration.PrintSystemTimerTick = 2000;
            }

            // The print queue goes to files for every database type except MySQL.
            if (IniFile.DbType == DbTypes.MYSQL)
            {
                GlobalVars.PrintQueueToFiles = false;
            }
            else
            {
                GlobalVars.PrintQueueToFiles = true;
            }

            // The interval never drops below 2000 ms. For example, a tick of 1500 gives 2000 and a
            // tick of 3000 stays 3000.
            if(IniFile.TerminalConfiguration.PrintSystemTimerTick < 2000)
            {
                timerPrintSystem.Interval = 2000;
            }
            else
            {
                timerPrintSystem.Interval = IniFile.TerminalConfiguration.PrintSystemTimerTick;
            }
            
            // With no installed printers for this terminal and config, the print timer stays off.
            if (InstalledPrinters.Count > 0)
            {
                timerPrintSystem.Enabled = true;
            }
            else
            {
                timerPrintSystem.Enabled = false;
            }

        }

        public static void LoadDOKToLists(DbUniversal context = null)
        {
            if (context == null)
            {
                context = Db.CurrentDatabase;
            }

            // The dictionary is reloaded on every call unless DokDebug is ON (any case) and a
            // dictionary already exists. With DokDebug ON, only the first call loads it.
            if (GlobalVars.GlobalDictDok == null || string.IsNullOrEmpty(IniFile.DokDebug) || IniFile.DokDebug.ToUpper() != "ON")
            {
                GlobalVars.GlobalDictDok = new DocumentsPrintersProvider(context).GetDokDictionary();
            }      
        }
        
        public static void InitializeNetworkConfigCheck()
        {
            // A new timer is created on every call.
            timerConfigCheck = new System.Timers.Timer();
            
            // Intervals below 1000 ms fall back to 5000. For example, 800 gives 5000 while 1000 is
            // kept.
            if (IniFile.ConfigCheckTimer < 1000)
            {
                timerConfigCheck.Interval = 5000;
            }
            else
            {
                timerConfigCheck.Interval = IniFile.ConfigCheckTimer;
            }
            
            timerConfigCheck.Elapsed += OnConfigCheckElapsed;
            
            // The check is off only when SyncType is 0, the database is not SQLite and NFCe is
            // inactive. Any one of the opposite conditions turns it on.
            if(
                GlobalVars.GlobalXConfigBE.OtherConfigurations.SyncType == 0 
                && IniFile.DbType != DbTypes.SQLITE 
                && !NFCeManager.IsActive
            )
            {
                timerConfigCheck.Enabled = false;
            }
            else
            {
                timerConfigCheck.Enabled = true;
            }
        }
        
        public static void ListenForMobileOrdersAuthenticationRequests()
        {
            // This static event gets a new subscription on every call. Each authenticated device
            // then tries to start the mobile order server.
            SmartConnectManager.DeviceAuthenticated += ()
                => InitializeMobileOrdersServer();

            smartConnectManager = new SmartConnectManager();

            smartConnectManager.ListenForDevicesWithCredentials();
        }

        public static void InitializeMobileOrdersServer()
        {
            var deviceAutheProvider = new DeviceAuthenticationProvider();

            var devices = deviceAutheProvider.GetAllForApplicationAndTerminal(
                 SmartConnectionType.MobileOrders,
                 IniFile.Terminal
             );

            // The server starts only when at least one MobileOrders device is registered for this
            // terminal and it is not already running.
            if (devices.Count > 0 && !MobileOrdersServer.IsAlive)
            {
                MobileOrdersServer.Start();
            }
        }
        
        /// <summary>
        /// Runs on a timer thread, so every label change is queued with Application.Invoke.
        /// </summary>
        static void OnConfigCheckElapsed(object sender, ElapsedEventArgs e)
        {

            // While any of these flags is set, the tick does nothing at all, including the
            // configuration check and the clock update.
            if (ENVIA_FLAG || FCONTA_FLAG || SCONTA_FLAG || CDIA_FLAG || CONFIG_FLAG)
            {
                return;
            }

            // Offline takes priority. The NFCe pending-document query runs only when the terminal
            // is online.
            if (GlobalVars.IsOffline)
            {
                Application.Invoke((object a, EventArgs b) => 
                {
                    labelVersionInfo.UseMarkup = true;
                    labelVersionInfo.LabelProp = "<span foreground=\"white\" background=\"red\"> OFFLINE </span>";
                });
            }
            else if (NFCeManager.IsActive)
            {
                // The pending-document query runs on a clone of the current database.
                if(new SalesNFCeProvider(Db.CurrentDatabase.Clone()).HasPendingDocs())
                {
                    Application.Invoke((object a, EventArgs b) =>
                    {
                        labelVersionInfo.UseMarkup = true;
                        labelVersionInfo.LabelProp = "<span foreground=\"white\" background=\"red\"> CONTINGÊNCIA </span>";
                    });
                }
                else
                {
                    Application.Invoke((object a, EventArgs b) => {
                        labelVersionInfo.LabelProp = Function.GetApplicationVersionInfo();
                    });
                }
            }

            // With ShowTerminalNumber ON, the label alternates between TERMINAL n and the version
            // text on each tick. That update is queued after the status update above, so in the
            // same tick it replaces OFFLINE or CONTINGÊNCIA.
            if (IniFile.ShowTerminalNumber == "ON")
            {
                if (labelVersionInfo.LabelProp == "TERMINAL " + IniFile.Terminal.ToString())
                {
                    Application.Invoke((object a, EventArgs b) => {
                        labelVersionInfo.LabelProp = Function.GetApplicationVersionInfo();
                    });
                }
                else
                {
                    Application.Invoke((object a, EventArgs b) => {
                        labelVersionInfo.LabelProp = "TERMINAL " + IniFile.Terminal.ToString();
                    });
                }
            }

            try
            {
                // The timer is paused while configuration changes are verified, so a slow check
                // does not overlap the next tick. The finally block restarts it even after an
                // exception.
                timerConfigCheck.Enabled = false;

                Function.VerifyConfigurationChanges();

                if (ItemsSelectionWT.GetInstance().labelTime != null)
                {
                    Application.Invoke((object a, EventArgs b) =>
                   {
                       // The clock is refreshed only when it already shows text, so an empty clock
                       // stays empty.
                       if (ItemsSelectionWT.GetInstance().labelTime.Text != "")
                       {
                           ItemsSelectionWT.GetInstance().labelTime.Text = DateTime.Now.ToString("HH:mm");
                       }
                   });
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
            finally
            {
                timerConfigCheck.Enabled = true;
            }
        }

        /// <summary>
        /// Returns false only for a Startup line terminal numbered above 1. Every other path
        /// returns true, including after the sales limit has been reached.
        /// </summary>
        internal bool CheckStartupLicenseUsage()
        {

            if (RalnoRa.Utils.SolroMex.XDProgramLine != RalnoRa.License.XDProgLine.Startup)
            {
                return true;
            }
            
            if (IniFile.Terminal > 1)
            {
                string reportBullet = Language.Translate(38271);

                MessageDG.ShowError(
                    this, 
                    Language.Translate(37299), 
                    reportBullet
                );
                
                return false;
            }

            var salesDocumentProvider = new RalnoRa.Data.SalesDocumentProvider();

            // Passing the quarterly or yearly limit switches to consultation mode and shows
            // message 37297.
            if (salesDocumentProvider.StartUpQuarterLimitPassed() 
                || salesDocumentProvider.StartUpYearLimitPassed())
            {

                GlobalVars.ActivateConsultationMode(false);

                MessageDG.ShowError(
                    this, 
                    Language.Translate(37299), 
                    Language.Translate(37297)
                );
            }
            else
            {
                var currentSalesAverage = salesDocumentProvider.GetCurrentStartupSales(DateTime.Now);

                // A warning appears when the remaining allowance is at most 10% of the limit. For
                // example, with a limit of 100000 and sales of 92000, 8000 <= 10000 triggers it.
                if (RalnoRa.Data.SalesDocumentProvider.StartupLimit 
                    - currentSalesAverage <= RalnoRa.Data.SalesDocumentProvider.StartupLimit * new decimal(0.1))
                {
                    // Builds a composite format string from the currency mask so the amount in
                    // message 37924 uses the configured currency format.
                    string formatedSalesAverage = "{0:" + GlobalVars.GlobalCurrency.MaskCurrency(false, true) + "}";

                    MessageDG.ShowError(
                        this, 
                        Language.Translate(37299), 
                        Language.Translate(37924, new string[] { string.Format(formatedSalesAverage, currentSalesAverage) })
                    );
                }
            }

            return true;
        }

        /// <summary>
        /// Empties the content area and rebuilds the controller, then sets the widths back to 250
        /// plus 774.
        /// </summary>
        public void ShowHome()
        {
             foreach (Gtk.Widget item in this.vboxContent.Children){
                 this.vboxContent.Remove(item);
             }

             this.LoadInitialController();
             this.vboxController.SetSizeRequest(250.Scale(),768.ScaleHeight());
             this.vboxContent.SetSizeRequest(774.Scale(),768.ScaleHeight());
        }
    }
}
