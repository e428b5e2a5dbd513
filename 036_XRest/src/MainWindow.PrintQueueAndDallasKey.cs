/*
 * Keeps the main window's shared static state: global lists, feature flags, cached pictures,
 * labels and the fields of a document being re-edited. It also holds the entry points that open
 * the front (RVC) window or ask for a table number, and drains the print queue. In SQLite mode
 * that queue is job files in the server database folder; otherwise it is PrinterOrder/PrinterQueue
 * rows. Dallas key handlers turn key insertion and removal into employee login, logout or order
 * sending. All UI work from those handlers and from the printing code is queued through
 * Gtk.Application.Invoke. The partial classes at the end plug main-window behaviour into
 * WidgetUtil, MessageController and ButtonBO.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gdk;
using Gtk;
using RalnoRa;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using static RalnoRa.Data.DbContexts;


namespace XRest
{
    public partial class MainWindow : Gtk.Window
    {
        #region Members And Properties

        public static List<RalnoRa.Entities.AirMenu.Order> GlobalAmOrderList = new List<RalnoRa.Entities.AirMenu.Order>();

        public static List<ButtonBoardWT> GlobalListBoardButtons = null;
        /// <summary>The tables' state pictures (ButtonBoardWT.StatusPixbufs), loaded by LoadBoardsPixbufDictionary.</summary>
        public static Pixbuf[] GlobalBoardPixbufs
        {
            get { return ButtonBoardWT.StatusPixbufs; }
            set { ButtonBoardWT.StatusPixbufs = value; }
        }
        public static List<Guid> GlobalListScaleTickets = new List<Guid>();

        public static Dictionary<int, Table> GlobalPages = null;

        public static List<ButtonMatrixBE> listMatrixBE = null;

        public static bool ComboButtonControllImage = true;
        public static bool ComboButtonControllBackground = true;

        /// <summary>
        /// Forwards to ButtonConfigWT's static combo, so both names read and write the same combo
        /// box; the same holds for ComboButtonBackground below.
        /// </summary>
        public static CustomComboBoxCC ComboButtonImage
        {
            get { return ButtonConfigWT.ComboButtonImage; }
            set { ButtonConfigWT.ComboButtonImage = value; }
        }

        public static CustomComboBoxCC ComboButtonBackground
        {
            get { return ButtonConfigWT.ComboButtonBackground; }
            set { ButtonConfigWT.ComboButtonBackground = value; }
        }

        /// <summary>
        /// FCONTA_FLAG, SCONTA_FLAG, ENVIA_FLAG and PCONSUMO_FLAG are read by both Dallas key
        /// handlers below, which ignore a key event while any of those four is set.
        /// </summary>
        public static bool FCONTA_FLAG = false;
        public static bool SCONTA_FLAG = false;
        public static bool ENVIA_FLAG = false;
        public static bool X64_FLAG = false;
        public static bool PRINT_FLAG = false;
        public static bool SEGVIA_FLAG = false;
        public static bool MABERTAS_FLAG = false;
        public static bool CDIA_FLAG = false;
        public static bool PCONSUMO_FLAG = false;
        public static bool CONFIG_FLAG = false;

        /// <summary>
        /// Counts failed job-file prints across timer ticks. TimerPrintSystem_Processor resets it
        /// to 0 only when it reaches 3, at which point the error prompt is raised.
        /// </summary>
        public static int PrinterErrorRetrys = 0;

        public static bool IsClockVisible = false;

        public static bool GlobalSkipConfigUI = false;

        /// <summary>
        /// The same dictionary instance as Function.PixbufCache, not a copy, so entries added
        /// through either name show in both; ThumbDictionary likewise shares Function.ThumbCache.
        /// </summary>
        public static Dictionary<string, Gdk.Pixbuf> PixbufDictionary = Function.PixbufCache;

        public static Dictionary<string, Gdk.Pixbuf> ThumbDictionary = Function.ThumbCache;

        public static Dictionary<BoardStatus, Gdk.Pixbuf> PixbufBoardsDictionary = new Dictionary<BoardStatus, Gdk.Pixbuf>();

        public static int GlobalScaleTareWeight = 0;
        /// <summary>
        /// Created with three empty (null) slots; each element must be assigned before use.
        /// </summary>
        public static EntityObsTemplate[] GlobalEntityObsTemplate = new EntityObsTemplate[3];

        public static SelteNorPipe SchedulerSyncService = new SelteNorPipe();

        public static SmartConnectManager smartConnectManager = new SmartConnectManager();

        public static int timerEnviaInterval = 0;

        public static bool timerEnviaCancel = false;

        public static List<string> ApptaskMessageList = new List<string>();

        /// <summary>
        /// Loaded from disk when MainWindow's static fields are first initialised, scaled to 44
        /// units on each side; a missing file makes the Pixbuf constructor throw at that point. The
        /// same applies to the red and yellow balls.
        /// </summary>
        public static Pixbuf RvcGreenImage = new Pixbuf(Constant.PathRVCImages + "program//green_ball.png", ViewUtils.scale(44), ViewUtils.scaleHeight(44));

        public static Pixbuf RvcRedImage = new Pixbuf(Constant.PathRVCImages + "program//red_ball.png", ViewUtils.scale(44), ViewUtils.scaleHeight(44));

        public static Pixbuf RvcYellowImage = new Pixbuf(Constant.PathRVCImages + "program//yellow_ball.png", ViewUtils.scale(44), ViewUtils.scaleHeight(44));

        public static Gtk.Label labelPrintSystemTick = new Gtk.Label();

        public static Gtk.Label labelVersionInfo = new Gtk.Label();

        public static Gtk.Label labelX64Tick = new Gtk.Label();

        public static Gtk.Label labelCustomer = new Gtk.Label();

        public static int GlobalReEditDocumentNumber = 0;
        public static int GlobalReEditDocumentTypeId = 0;
        public static int GlobalReEditDocumentSerieId = 0;
        public static int GlobalReEditSaleZoneAreaObjectId = 0;
        public static string GlobalReEditCustomerKeyId = "";
        public static DateTime GlobalReEditCloseDate = new DateTime(1900, 01, 01);
        public static decimal GlobalReEditTotal = 0;

        public static RalnoRa.PosDevices.DallasKey DallasKeyService = null;

        /// <summary>
        /// Builds a borderless modal dialog that shows the current functionStatus text centred. It
        /// is kept in the dialog field and is not closed here, so whoever shows it must close it
        /// through that field.
        /// </summary>
        public void ShowSpin(Gtk.Window currentParent = null)
        {
            dialog = new Dialog();
            dialog.Decorated = false;
            dialog.Modal = true;
            dialog.Opacity = 50;
            dialog.WindowPosition = Gtk.WindowPosition.CenterAlways;
            // Without a given parent the spinner sits above this window, so it stays on top of the
            // right owner.
            dialog.TransientFor = currentParent == null ? this : currentParent;
            dialog.TypeHint = Gdk.WindowTypeHint.Dialog;
            dialog.SetSizeRequest(ViewUtils.scale(300), ViewUtils.scaleHeight(150));

            Fixed tableGeral = new Fixed();
            dialog.VBox.Add(tableGeral);
            SkinUtilsUI.Background.SetFixedBackgroundColor(tableGeral, ViewUtils.scale(300), ViewUtils.scaleHeight(150));

            Label funcionrio = new Gtk.Label();
            funcionrio.WidthRequest = ViewUtils.scale(260);
            funcionrio.HeightRequest = ViewUtils.scaleHeight(30);
            funcionrio.Text = functionStatus;
            funcionrio.Xalign = 0.50f;
            SkinUtilsUI.Font.SetLabelFont(funcionrio);
            SkinUtilsUI.Font.SetLabelFontColor(funcionrio, "");
            tableGeral.Put(funcionrio, ViewUtils.scale(20), ViewUtils.scaleHeight(60));

            dialog.ShowAll();


        }

        #endregion

        #region Methods Access

        /// <summary>
        /// Opens the front-window controller, passing parameter through. While
        /// GlobalVars.GlobalStartRequest is set it only shows a warning and returns.
        /// </summary>
        public void ShowRVC(string parameter = null)
        {
            if (GlobalVars.GlobalStartRequest)
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName
                    , Language.Translate(2007));
                return;
            }
            // Restarts the auto-send timer so it does not fire while the user is in the front
            // window.
            ResetAutoSendTimer();
            // Destroys any open family dialog first and clears the reference, so later visibility
            // checks on famiXDG see null rather than a destroyed widget.
            if (itemsSelectionWT.famiXDG != null)
            {
                itemsSelectionWT.famiXDG.Destroy();
                itemsSelectionWT.famiXDG = null;
            }

            // The controller is created lazily, once, and reused on later calls.
            if (fWController == null)
                fWController = new RVCControllerBO(this);

            fWController.ShowFrontWindowController(parameter);
        }

        /// <summary>
        /// Returns the table number the user picks. With the "simple" board type it comes from the
        /// TablesDG dialog; otherwise the front-window controller is opened with "0" and asked for
        /// it.
        /// </summary>
        public int GetTableNumber()
        {
            if (IniFile.TerminalConfiguration.BoardType == "simple")
            {
                // The dialog's parent is the family dialog when the initial page number is 1003 or
                // that dialog is visible, and the main window otherwise, so it opens above
                // whichever window is in front.
                if (GlobalVars.GlobalInitialPageNumber == 1003 || (itemsSelectionWT.famiXDG != null && itemsSelectionWT.famiXDG.Visible))
                {
                    TablesDG.GetInstance("0", itemsSelectionWT.famiXDG);
                    return TablesDG.Instance.GetTableNumber();
                }
                else
                {
                    TablesDG.GetInstance("0", itemsSelectionWT.mainWindow);
                    return TablesDG.Instance.GetTableNumber();
                }
            }
            else
            {
                if (fWController == null)
                    fWController = new RVCControllerBO(this);

                fWController.ShowFrontWindowController("0");
                return fWController.GetTableNumber();
            }
        }

        public void LoadItemSelectionWT()
        {
            if (itemsSelectionWT != null)
            {
                itemsSelectionWT.Load();
            }
        }

        /// <summary>
        /// Destroys the window at once, but queues Application.Quit on the GTK main loop so the
        /// quit runs after the current event finishes.
        /// </summary>
        public void CloseWindow()
        {
            this.Destroy();

            Application.Invoke(delegate
            {
                Application.Quit();

            });

        }

        #endregion
        #region Print System

        private static Dictionary<string, string> _brPrinterEpsonMessageReturn;

        /// <summary>The Brazilian Epson fiscal printer's return codes and their messages, built once.</summary>
        public static Dictionary<string, string> BRPrinterEpsonMessageReturn
        {
            get
            {
                // Built from BRPrinterEpson on the first read and cached, so later reads return
                // the same dictionary.
                if (_brPrinterEpsonMessageReturn == null)
                    _brPrinterEpsonMessageReturn = BRPrinterEpson.LoadMessageReturnDictionay();
                return _brPrinterEpsonMessageReturn;
            }
        }

        /// <summary>
        /// The unit of sale of the item of that key, as a fiscal printer writes it: its short name
        /// ("UN", "KG"), or its description when asked; "UN" when the item or its unit is unknown.
        /// </summary>
        public static string GetUnitOfSaleFromItem(string itemKeyId, bool useDescription)
        {
            ItemBE item = GlobalVars.GlobalListItemBE?.FirstOrDefault(x => x.KeyId == itemKeyId);
            // The item's own ItemUnit wins; otherwise the unit is looked up by the item's
            // UnitOfSale. If the key matches no item, the predicate's item != null check makes the
            // lookup find nothing, so unit is null and the method returns "UN".
            ItemUnitBE unit = item?.ItemUnit ?? GlobalVars.GlobalListItemUnit?.FirstOrDefault(x => item != null && x.Id == item.UnitOfSale);
            string text = unit == null ? null : (useDescription ? unit.Description : unit.ShortName);
            return string.IsNullOrWhiteSpace(text) ? "UN" : text.Trim();
        }

        /// <summary>
        /// Asks the user to retry or cancel after a print failure. The print timer is stopped while
        /// the question is open so no tick runs meanwhile, and it is re-enabled afterwards whatever
        /// the answer. On Retry the next tick tries the same jobs again; on Cancel every pending
        /// job is deleted first.
        /// </summary>
        public static void SetPrinterStateToError(string message)
        {
            if (timerPrintSystem != null)
                timerPrintSystem.Enabled = false;
            if (MessageDG.ShowQuestionRetryCancel(null, Language.Translate(4238), Language.Translate(4239) + "\n" + message) == MessageDG.MessageResponse.Cancel)
            {
                CancelAllPrintingJobs();
            }
            if (timerPrintSystem != null)
                timerPrintSystem.Enabled = true;
        }

        /// <summary>
        /// Deletes ALL pending printing jobs on all printers. When using a 
        /// physical database, deletes each job file inside the database
        /// folder otherwise uses DataContext functions.
        /// </summary>
        public static void CancelAllPrintingJobs()
        {
            // Each printer is handled inside its own try, so a failure on one printer is logged
            // and the loop goes on with the next.
            for (int n = 0; n < InstalledPrinters.Count; n++)
            {
                try
                {
                    if (IniFile.DbType == DbTypes.SQLITE)
                    {
                        string[] filesToPrint = Directory.GetFiles(Constant.PathServerDatabase, "*." + InstalledPrinters[n].Id.ToString());
                        for (int i = 0; i < filesToPrint.Length; i++)
                        {
                            // Both path separators are turned into '|' and the last piece is taken
                            // as the bare file name. For example "db/queue/a1.3" gives "a1.3",
                            // which is then joined back onto PathServerDatabase.
                            filesToPrint[i] = filesToPrint[i].Replace("\\", "|").Replace("/", "|");
                            string[] tempFiles = filesToPrint[i].Split('|');
                            if (tempFiles.Length > 0)
                            {
                                File.Delete(Constant.PathServerDatabase + tempFiles[tempFiles.Length - 1]);
                            }
                        }
                    }
                    else
                    {
                        // Queue rows are deleted before the orders because they are found through
                        // the join on PrinterQueue.PrinterOrderId; deleting the orders first would
                        // leave nothing for the join to match.
                        PrinterOrder.ExecuteCommand("delete PrinterQueue from PrinterQueue left join PrinterOrder on \tPrinterQueue.PrinterOrderId = PrinterOrder.Id Where \tPrinterOrder.PrinterId = " + InstalledPrinters[n].Id.ToString() + ";");
                        PrinterOrder.ExecuteCommand("delete from PrinterOrder where PrinterId = " + InstalledPrinters[n].Id.ToString());
                    }
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                }
            }
        }

        /// <summary>
        /// Prints every job file named "*.&lt;printer id&gt;" in the server database folder,
        /// printer by printer, and deletes each file once printed. Every exit path clears
        /// UsingPrintSystem. The timer is re-enabled on success or on an early retry, and left
        /// stopped while the error prompt is pending.
        /// </summary>
        private void TimerPrintSystem_Processor()
        {
            for (int n = 0; n < InstalledPrinters.Count; n++)
            {
                // The timer is stopped before each printer is processed, so no new tick starts
                // while files are being read and printed.
                timerPrintSystem.Enabled = false;
                try
                {
                    string[] filesToPrint = Directory.GetFiles(Constant.PathServerDatabase, "*." + InstalledPrinters[n].Id.ToString());
                    if (filesToPrint != null)
                    {
                        for (int i = 0; i < filesToPrint.Length; i++)
                        {
                            // Same file-name extraction as in CancelAllPrintingJobs: the last path
                            // segment, rejoined onto PathServerDatabase.
                            filesToPrint[i] = filesToPrint[i].Replace("\\", "|").Replace("/", "|");
                            string[] tempFiles = filesToPrint[i].Split('|');
                            if (tempFiles.Length > 0)
                            {
                                System.IO.StreamReader sr;
                                string printingText;

                                try
                                {
                                    // A file is deleted only after XCPrintSystem.Print returns
                                    // without throwing. A failed job therefore stays on disk and
                                    // is tried again on a later tick.
                                    sr = new StreamReader(Constant.PathServerDatabase + tempFiles[tempFiles.Length - 1]);
                                    printingText = sr.ReadToEnd();
                                    sr.Close();
                                    XCPrintSystem.Print(InstalledPrinters[n], printingText);
                                    File.Delete(Constant.PathServerDatabase + tempFiles[tempFiles.Length - 1]);
                                }
                                catch (Exception ex)
                                {
                                    // A failed print waits 500 ms and bumps PrinterErrorRetrys. On
                                    // the first two failures the timer is simply re-enabled for
                                    // another try. On the third the count goes back to 0 and the
                                    // retry/cancel prompt is queued, leaving the timer stopped
                                    // until SetPrinterStateToError turns it back on.
                                    System.Threading.Thread.Sleep(500);
                                    PrinterErrorRetrys++;
                                    if (PrinterErrorRetrys >= 3)
                                    {
                                        PrinterErrorRetrys = 0;
                                        
                                        Gtk.Application.Invoke(delegate
                                        {
                                            SetPrinterStateToError(Language.Translate(4237) + "\n" + ex.Message);
                                        });
                                        
                                    }
                                    else
                                    {
                                        timerPrintSystem.Enabled = true;
                                    }
                                    // Any failure ends the whole pass: the remaining files and
                                    // printers wait for the next tick.
                                    UsingPrintSystem = false;
                                    
                                    return;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors outside a single job, such as listing the folder, skip the retry
                    // count and go straight to the prompt.
                    Log.Write(ex);
                    UsingPrintSystem = false;
                    
                    Gtk.Application.Invoke(delegate
                    {
                        SetPrinterStateToError(Language.Translate(4237) + "\n" + ex.Message);
                    });
                    return;
                }
            }
            // Reached only when every file of every printer printed without error.
            UsingPrintSystem = false;
            timerPrintSystem.Enabled = true;

        }

        /// <summary>
        /// Prints the PrinterOrderBE entries in tempList, skipping any whose printer is already in
        /// errorPrinters. errorPrinters is the caller's list and is added to here, so the caller
        /// sees which printer failed.
        /// </summary>
        private void TimerPrintSystem_Error(List<int> errorPrinters, List<PrinterOrderBE> tempList)
        {
            for (int n = 0; n < tempList.Count; n++)
            {
                if (errorPrinters.Contains(tempList[n].PrinterId))
                    continue;

                try
                {
                    XCPrintSystem.Print(PrinterOrder, tempList[n]);
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                    // On the first failure the printer is marked failed, UsingPrintSystem is
                    // cleared and the method returns without re-enabling the timer.
                    // SetPrinterStateToError turns the timer back on once the user answers.
                    errorPrinters.Add(tempList[n].PrinterId);
                    UsingPrintSystem = false;
                    PrinterManagerBE currentPrinter = InstalledPrinters.FirstOrDefault(o => o.Id == tempList[n].PrinterId);
                    // A printer id missing from InstalledPrinters still gets a description for the
                    // message: a translated label followed by the id.
                    if (currentPrinter == null)
                    {
                        currentPrinter = new PrinterManagerBE();
                        currentPrinter.Id = tempList[n].PrinterId;
                        currentPrinter.Description = (Language.Translate(510) + " " + currentPrinter.Id);
                    }
                    Gtk.Application.Invoke(delegate
                    {
                        SetPrinterStateToError(Language.Translate(4237) + "\n\n" + Language.Translate(512) + currentPrinter.Description + " (" + currentPrinter.Id + ") \n" + Language.Translate(4028) + ":\n" + ex.Message);
                    });
                    return;
                }
            }

            // Reached only when every order not already skipped printed without error.
            UsingPrintSystem = false;
            timerPrintSystem.Enabled = true;
        }

        #endregion

        #region Dallas

        /// <summary>
        /// Handles removal of a Dallas key. It does nothing while one of the four blocking flags is
        /// set. With both an employee and a board set, it acts as TerminalMisc.DallasRemovalAction
        /// says; otherwise it clears the employee number.
        /// </summary>
        public static void Key_KeyRemoved(object sender, RalnoRa.PosDevices.DallasKey.KeyRemovedArgs e)
        {
            Console.WriteLine("Key Removed!!");
            if (FCONTA_FLAG || SCONTA_FLAG || ENVIA_FLAG || PCONSUMO_FLAG)
            {
                return;
            }

            if ((GlobalVars.GlobalEmployeeNumber > 0) && (GlobalVars.GlobalBoardNumber > 0))
            {
                // IssueOrderPrinting calls GRAVATMP on the item-selection instance, DoNothing
                // returns, and any other value calls ENVIA for the current board and employee.
                if (IniFile.TerminalConfiguration.TerminalMisc.DallasRemovalAction == DallasKeyRemovalAction.IssueOrderPrinting)
                {
                    Gtk.Application.Invoke(delegate
                    {
                        ItemsSelectionWT.GetInstance().GRAVATMP("", true);
                    });
                }
                else if (IniFile.TerminalConfiguration.TerminalMisc.DallasRemovalAction == DallasKeyRemovalAction.DoNothing)
                {
                    Console.WriteLine("no action on dallas removal.");
                    return;
                }
                else
                {
                    Gtk.Application.Invoke(delegate
                    {
                        // ENVIA is given CurrentDatabase.Clone() and the current global board and
                        // employee numbers, read when the queued delegate runs.
                        ItemsSelectionWT.GetInstance().ENVIA(RalnoRa.Data.Db.CurrentDatabase.Clone(),
                        GlobalVars.GlobalBoardNumber, GlobalVars.GlobalEmployeeNumber, false, false, IniFile.Terminal, null);
                    });
                }
            }
            else
            {
                // With no board or no employee open, removing the key calls SetEmployeeNumber(0,
                // true, null).
                Gtk.Application.Invoke(delegate
                {
                    ItemsSelectionWT.GetInstance().mainWindow.SetEmployeeNumber(0, true, null);
                });
            }

        }

        /// <summary>
        /// Handles insertion of a Dallas key. If an employee and a board are already set, ENVIA is
        /// queued first. The employee whose SalesKeyId matches the key's hash is then logged in, or
        /// a warning is shown when none matches. Because both go through Application.Invoke, the
        /// ENVIA delegate is queued ahead of the SetEmployee one.
        /// </summary>
        public static void Key_KeyInserted(object sender, RalnoRa.PosDevices.DallasKey.KeyInsertedArgs e)
        {
            Console.WriteLine("Key Inserted!");
            if (FCONTA_FLAG || SCONTA_FLAG || ENVIA_FLAG || PCONSUMO_FLAG)
            {
                return;
            }

            if ((GlobalVars.GlobalEmployeeNumber > 0) && (GlobalVars.GlobalBoardNumber > 0))
            {
                Gtk.Application.Invoke(delegate
                {
                    ItemsSelectionWT.GetInstance().ENVIA(RalnoRa.Data.Db.CurrentDatabase.Clone(),
                        GlobalVars.GlobalBoardNumber, GlobalVars.GlobalEmployeeNumber, false, false, IniFile.Terminal, null);
                });
            }
            
            Console.WriteLine("Dallas read: " + e.SerialNumber);
            // Keys are matched by the MD5 hash of the serial number, as the employee's form stores
            // the key (SalesKeyId holds that hash, not the raw serial).
            UserBE user = GlobalVars.GlobalListEmployee.FirstOrDefault(o => o.SalesKeyId == Hash.GetHash(e.SerialNumber, Hash.HashType.MD5, null));
            if (user != null)
            {
                Gtk.Application.Invoke(delegate
                {
                    // The key stands for the password, so none is asked.
                    ItemsSelectionWT.GetInstance().mainWindow.SetEmployee(user, true, user.FixedUser, false, false, false);
                });
                
            }
            else
            {
                Gtk.Application.Invoke(delegate
                {
                    MessageDG.ShowExclamation(ItemsSelectionWT.GetInstance().mainWindow,
                    Constant.ApplicationName, "Chaves Dallas não associada!");
                });
            }
            // Called with the serial number whether or not a matching employee was found; it runs
            // on the calling thread, not through Application.Invoke.
            UserLoginWT.CloseControl(e.SerialNumber);
        }

        #endregion

        protected void QuickEditComandButtonClicked (object sender, EventArgs e)
        {
            // A new item, edited and saved in the quick editor; when it closes with OK the item gets a
            // button on the current page.
            ItemQuickEditUI IQuickEditDG = new ItemQuickEditUI(this, ItemBE.NewItem(), null, null, true, true);
            IQuickEditDG.ShowAll();
            IQuickEditDG.Destroyed += (aa, bb) =>
            {
                if (IQuickEditDG.Response != MessageDG.MessageResponse.Ok)
                {
                    return;
                }
                if (GlobalVars.GlobalPageNumber == GlobalVars.FamixPlus_PageNumber)
                {
                    ItemsSelectionWT.GetInstance().FamixContent.InitFamily(ItemsSelectionWT.GetInstance().FamixContent.CurrentItemGroup);
                }
                else
                {
                    ButtonBE objItemsWT = ItemsSelectionWT.GetInstance().AddItem();
                    
                    if (objItemsWT != null)
                    {
                        // Button size is the window area minus a 250-wide column, shared over the
                        // page matrix. For example, a 1274 by 768 allocation with 4 columns and 6
                        // rows gives (1274 - 250) / 4 = 256 and 768 / 6 = 128 when no scale base
                        // is set. The scaled branch converts the result back with scaleBase
                        // instead.
                        int Width = 0;
                        int Height = 0;
                        var objButtonMatrixBE = PageBO.GetInstance().FindMatrix(listMatrixBE, GlobalVars.GlobalPageNumber);
                        bool button3D = false;
                        if (ViewUtils.scaleSizeWidth == 0)
                            Width = (this.Allocation.Width - 250) / (objButtonMatrixBE.Columns);
                        else
                            Width = ViewUtils.scaleBase((this.Allocation.Width - ViewUtils.scale(250)) / (objButtonMatrixBE.Columns));

                        if (ViewUtils.scaleSizeHeight == 0)
                            Height = (this.Allocation.Height) / (objButtonMatrixBE.Rows);
                        else
                            Height = ViewUtils.scaleBaseHeight((this.Allocation.Height) / (objButtonMatrixBE.Rows));

                        // Five units are taken off each side, so the example becomes 251 by 123.
                        Width -= 5;
                        Height -= 5;

                        DisplaySettings itemBeSettings = new DisplaySettings();

                        // Display settings come from the item's own entry if there is one, else
                        // from its group's item settings, else from a fresh DisplaySettings with
                        // its defaults.
                        if (GlobalVars.GlobalItemDisplaySettings.ContainsKey(IQuickEditDG.CurrentItem.KeyId))
                        {
                            itemBeSettings = GlobalVars.GlobalItemDisplaySettings[IQuickEditDG.CurrentItem.KeyId];
                        }
                        else
                        {
                            if (GlobalVars.GlobalItemGroupDisplaySettings.ContainsKey(IQuickEditDG.CurrentItem.GroupId))
                            {
                                itemBeSettings = GlobalVars.GlobalItemGroupDisplaySettings[IQuickEditDG.CurrentItem.GroupId].ItemDisplaySettings;
                            }
                        }
                        
                        objItemsWT.Function = "ITEM_N";
                        objItemsWT.Parameter = IQuickEditDG.CurrentItem.KeyId;
                        CustomButtonCC.ItemTextBE auxItemTextBE = objItemsWT.Button.CurrentItemTextBE;
                        auxItemTextBE.Text = IQuickEditDG.CurrentItem.Description;
                        objItemsWT.Button.AddItemTextBE(auxItemTextBE);
                        objItemsWT.Text = IQuickEditDG.CurrentItem.Description;

                        Color corAno = new Color();
                        corAno.Red = itemBeSettings.FontColor.Red;
                        corAno.Green = itemBeSettings.FontColor.Green;
                        corAno.Blue = itemBeSettings.FontColor.Blue;
                        corAno.Pixel = itemBeSettings.FontColor.Pixel;
                        Pango.FontDescription pdAux = Pango.FontDescription.FromString(itemBeSettings.Font);
                        String backgroundImage = Constant.PathStyleImageColor + "2.png";

                        CustomButtonCC.ItemImageBE itemImageBE = null;
                        var cropWidth = Function.GetCropSizeWidth(objItemsWT.Width, objItemsWT.Text);
                        var cropHeight = Function.GetCropSizeHeight(objItemsWT.Height, objItemsWT.Text);
                        int width;
                        int height;
                        ButtonBO.GetInstance().GetItemImageOnButtonSize(Width, Height, cropWidth, cropHeight, out width, out height);
                        // "[ Select ]" is the value for no chosen image, so no image layer is
                        // added in that case.
                        if (itemBeSettings.ImagePath != "[ Select ]")
                        {
                            itemImageBE = new CustomButtonCC.ItemImageBE(System.IO.Path.Combine(Constant.PathUserItems, itemBeSettings.ImagePath + ".png"), width, height, itemBeSettings.ImagePosition);
                        }

                        // The background is looked for in the style colour folder first, then in
                        // the user buttons folder with the same name; the second path is used
                        // without checking it exists.
                        backgroundImage = Constant.PathStyleImageColor + itemBeSettings.BackgroudImagePath + ".png";
                        if (!File.Exists(backgroundImage))
                        {
                            backgroundImage = Constant.PathUserButtons + itemBeSettings.BackgroudImagePath + ".png";
                        }

                        objItemsWT.Button.AddImageBackground(backgroundImage, Width, Height);
                        objItemsWT.Align = itemBeSettings.FontPosition.ToString();
                        objItemsWT.AlignImage = itemBeSettings.ImagePosition.ToString();

                        CustomButtonCC.ItemTextBE itemTextBE = new CustomButtonCC.ItemTextBE(IQuickEditDG.CurrentItem.Description, itemBeSettings.FontPosition, button3D, pdAux ,corAno);

                        if (itemImageBE != null)
                        {
                            objItemsWT.Button.AddItemImageBE(itemImageBE);
                        }

                        if (itemTextBE != null)
                        {
                            objItemsWT.Button.AddItemTextBE(itemTextBE);
                        }
                        

                        objItemsWT.Text = IQuickEditDG.CurrentItem.Description;
                        objItemsWT.FontColor = corAno;
                        objItemsWT.FontDescription = itemBeSettings.Font;
                        objItemsWT.Align = itemBeSettings.FontPosition.ToString();
                        objItemsWT.Image = itemBeSettings.ImagePath;
                        objItemsWT.Style = itemBeSettings.BackgroudImagePath;
                        objItemsWT.Button.Clicked += new EventHandler(ItemsSelectionWT.GetInstance ().ButtonClicked);

                        // Saves the whole matrix list, so the new button and its settings are
                        // stored with every page.
                        PageBO.GetInstance().SaveAll(listMatrixBE);
                    }
                }
            };
        }
    }

    /// <summary>
    /// The main window's part of WidgetUtil: the application's own windows that the active-window
    /// bookkeeping treats apart.
    /// </summary>
    public static partial class WidgetUtil
    {
        /// <summary>
        /// Picks the first visible of three windows, in this order: the TablesDG dialog, the family
        /// dialog, then the front window. If none is visible, window is left as the caller passed
        /// it.
        /// </summary>
        static partial void FindPriorityWindow(ref Gtk.Window window)
        {
            if (TablesDG.Instance != null && TablesDG.Instance.Dialog != null && TablesDG.Instance.Dialog.Visible)
            {
                window = TablesDG.Instance.Dialog;
            }
            else if (ItemsSelectionWT.GetInstance().famiXDG != null && ItemsSelectionWT.GetInstance().famiXDG.Visible)
            {
                window = ItemsSelectionWT.GetInstance().famiXDG;
            }
            else if (RVCControllerBO.FrontWindowInstance != null && RVCControllerBO.FrontWindowInstance.Visible)
            {
                window = RVCControllerBO.FrontWindowInstance;
            }
        }

        /// <summary>
        /// Sets window to null when there is no ItemsSelectionWT instance, otherwise to that
        /// instance's mainWindow.
        /// </summary>
        static partial void FindMainWindow(ref Gtk.Window window)
        {
            window = ItemsSelectionWT.GetInstance() == null ? null : ItemsSelectionWT.GetInstance().mainWindow;
        }

        /// <summary>
        /// Only the front window type RVCMainWindowUI counts as unstacked; every other window sets
        /// false.
        /// </summary>
        static partial void IsUnstackedWindow(Gtk.Window window, ref bool unstacked)
        {
            unstacked = window is RVCMainWindowUI;
        }

        /// <summary>
        /// Focus is taken only when the order list can accept it, so a list that cannot take focus
        /// is left alone.
        /// </summary>
        static partial void FocusOrderList()
        {
            if (ItemsSelectionWT.GetInstance().dataGridListView.CanFocus)
            {
                ItemsSelectionWT.GetInstance().dataGridListView.GrabFocus();
            }
        }
    }

    /// <summary>The main window's part of MessageController: its auto-send timer.</summary>
    public partial class MessageController
    {
        /// <summary>
        /// Both partial methods forward to MainWindow's static auto-send timer methods, so
        /// MessageController and MainWindow act on the same timer.
        /// </summary>
        static partial void StopAutoSendTimer()
        {
            MainWindow.StopAutoSendTimer();
        }

        static partial void ResetAutoSendTimer()
        {
            MainWindow.ResetAutoSendTimer();
        }
    }

    /// <summary>The main window's part of ButtonBO: a new page button answers the sale screen.</summary>
    public partial class ButtonBO
    {
        /// <summary>
        /// Each new page button is wired to the current ItemsSelectionWT instance's
        /// GetActiveButton, so that instance must already exist when a button is created.
        /// </summary>
        static partial void AttachToSaleScreen(CustomButtonCC button)
        {
            button.Clicked += ItemsSelectionWT.GetInstance().GetActiveButton;
        }
    }
}
