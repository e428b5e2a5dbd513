/*
 * Handles a set of point-of-sale button actions on the partial ItemsSelectionWT container:
 * printing account slips, day closes and open-table lists, picking the document type and series,
 * toggling printing, advance payments, customer notes, table locks and person counts, entry
 * charges, and launchers for other screens. Most methods read and write shared static state in
 * GlobalVars (current board, employee and customer, selected type and series, offline flag) and
 * IniFile, then call SetDisplayTypeSerie or SetTotalValue to refresh the screen. Errors are mostly
 * caught and shown in MessageDG dialogs owned by mainWindow rather than rethrown. Slow work such
 * as slip printing and the spreadsheet export runs on a BackgroundWorker, and dialogs raised from
 * those threads go back through Gtk.Application.Invoke.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using Gtk;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Utils;
using RalnoRa.Data;
using RalnoRa.Framework;
using static RalnoRa.Utils.Localization;
using XRest;
using EntityProvider = RalnoRa.Data.EntityProvider;

namespace XRest
{
    public partial class ItemsSelectionWT : BinContainer
    {
        /// <summary>
        /// Prints an account slip on a background worker and returns at once, so the caller never
        /// learns whether printing succeeded. The closure captures every argument and passes it
        /// unchanged to XCPrintSystem.PrintFunctionSCONTA, together with the terminal number from
        /// IniFile.
        /// </summary>
        public void SCONTA_PRINT(DocumentHeaderBE document, List<DocumentBodyBE> bodys, XConfigDocumentsSeriesBE xconfigDocumentSerie,
                                    XConfigDocumentsTypesBE xconfigDocumentType, SaleZoneAreaObjectBE szao, UserBE user, DeliveryPrintBE deliveryPrint, List<DocumentBodyBE> listNonFiscalAdvanceItems, string listTables)
        {
            try
            {
                var worker1 = new BackgroundWorker();
                worker1.DoWork += delegate (object sender, DoWorkEventArgs e)
                {
                    try
                    {
                        XCPrintSystem.PrintFunctionSCONTA(IniFile.Terminal, document, bodys, xconfigDocumentSerie, xconfigDocumentType, szao, user, deliveryPrint, listNonFiscalAdvanceItems, listTables);
                    }
                    catch (Exception ex)
                    {
                        // DoWork runs on a thread-pool thread, and Gtk widgets must be touched
                        // from the main loop, so the error dialog is queued with
                        // Application.Invoke instead of being shown directly.
                        Gtk.Application.Invoke(delegate
                        {
                            MessageDG.ShowError(mainWindow, Language.Translate(65), Language.Translate(2011) + " " + ex.Message);
                        });
                    };
                };
                worker1.RunWorkerAsync();

            }
            catch (Exception ex)
            {
                // This catch only covers creating and starting the worker; exceptions from the
                // print itself are handled inside DoWork above.
                Gtk.Application.Invoke(delegate
                {
                    MessageDG.ShowError(mainWindow, Constant.ApplicationName, Language.Translate(2011) + ex.Message.ToString());
                });
            }
        }

        /// <summary>
        /// Prints a day or cashier close, usually after a yes/no confirmation. The delivery totals,
        /// filterParameter and totalEmployeeCloseSales only shape the confirmation text from
        /// DayCloseManager and are not passed to the printer, while the message text itself is
        /// passed to it.
        /// </summary>
        public void FDIA_PRINT(TipoFecho tipoDeFecho, List<DataTable> dataTableList, DateTime closeDate, int taloes, string first, string last, decimal total, string firstHour, string lastHour, decimal totalCashier, decimal totalDebit, decimal totalCredit, decimal totalServices, decimal totalWithoutServices, XConfigBE xconfig, int totalPersons, decimal openTotal, decimal totalDeliverySales = decimal.Zero, decimal totalDeliveryTaxes = decimal.Zero, bool showFdiaMessage = true, int filterParameter = 0, decimal totalEmployeeCloseSales = decimal.Zero)
        {
            // When ShouldAbortForBlindClose returns true for this close type, nothing is asked and
            // nothing is printed.
            if (ShouldAbortForBlindClose(tipoDeFecho))
            {
                return;
            }

            string strTypeFecho = tipoDeFecho.ToString();

            // Item1 is used as the dialog body and Item2 as its title; the body is also printed
            // with the close.
            var confirmationMessageTuple = new DayCloseManager().GetDailyPrintConfirmationMessage(tipoDeFecho, total, totalServices, totalWithoutServices, openTotal, totalDeliverySales, totalDeliveryTaxes, filterParameter, totalEmployeeCloseSales);
            string messageDialog = confirmationMessageTuple.Item1;
            string titleDialog = confirmationMessageTuple.Item2;

            // Because of short-circuit evaluation the question is never shown for OPENCASHU or
            // when showFdiaMessage is false; in every other case printing needs a Yes.
            if (tipoDeFecho == TipoFecho.OPENCASHU || !showFdiaMessage || MessageDG.ShowQuestionYesNo(mainWindow, messageDialog, titleDialog) == MessageDG.MessageResponse.Yes)
            {

                try
                {
                    string EndFDIA = "";
                    if (tipoDeFecho != TipoFecho.OPENCASHU)
                    {
                        // Keeps the day of closeDate but takes the time of day from the local
                        // clock; for example, a close dated the previous day that runs at 01:15:30
                        // prints that earlier day with 01:15:30.
                        DateTime endCloseDate = new DateTime(closeDate.Year, closeDate.Month, closeDate.Day, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
                        EndFDIA = String.Format("{0:yyyy-MM-dd HH:mm:ss}", endCloseDate);
                    }
                    else
                    {
                        // A cash opening prints only the date part, with no time.
                        EndFDIA = String.Format("{0:yyyy-MM-dd}", closeDate);
                    }
                    XCPrintSystem.PrintFunctionFDIA(dataTableList, IniFile.Terminal, EndFDIA, taloes.ToString(),
                                                        first.ToString(), last.ToString(), total, strTypeFecho, firstHour, lastHour, totalCashier,
                                                        totalDebit, totalCredit, totalServices, totalWithoutServices, xconfig, totalPersons, messageDialog, openTotal);
                }
                catch (Exception ex)
                {
                    // This catch runs on the calling thread, so the dialog is shown directly
                    // without Application.Invoke.
                    MessageDG.ShowError(mainWindow, Constant.ApplicationName, Language.Translate(2011) + ex.Message.ToString());
                }
            }
        }

        /// <summary>
        /// Prints the list of open tables. MainWindow.MABERTAS_FLAG is set to true while the print
        /// call runs.
        /// </summary>
        public void MABERTAS_PRINT(DataTable dtMesas, decimal totalTables)
        {
            MainWindow.MABERTAS_FLAG = true;
            try
            {
                // The timestamp comes from DateTime.UtcNow and is cut to minutes, unlike the local
                // time used by FDIA_PRINT.
                string DateMABERTAS = String.Format("{0:yyyy-MM-dd HH:mm}", DateTime.UtcNow);

                XCPrintSystem.PrintFunctionMABERTAS(IniFile.Terminal, DateMABERTAS, dtMesas, totalTables);
            }
            catch (Exception ex)
            {
                MessageDG.ShowError(mainWindow, Constant.ApplicationName, Language.Translate(2011) + ex.Message.ToString());
            }
            // The flag is reset after the try/catch, so a print error that is caught and shown
            // above still clears it.
            MainWindow.MABERTAS_FLAG = false;
        }

        /// <summary>
        /// The manual customer account screen opens only while online; offline, an information
        /// message is shown instead.
        /// </summary>
        public void CC_Manual()
        {
            if (GlobalVars.IsOffline)
            {
                MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, Language.Translate(38595));
            }
            else
            {
                new ManualCACustomerUI(mainWindow);
            }
        }

        /// <summary>
        /// Treats the current board number as a customer card number. If a customer matches, the
        /// account screen opens preselected with its KeyId; if none matches or the board number is
        /// 0, it opens with no customer.
        /// </summary>
        public void CARDEXTRACTVIP()
        {
            if (GlobalVars.GlobalBoardNumber != 0)
            {
                var provider = new EntityProvider();
                var customer = provider.GetCustomerByCardNumber(GlobalVars.GlobalBoardNumber);
                if (customer != null)
                {
                    new ManualCACustomerUI(mainWindow, customer.KeyId);
                }
                else
                {
                    new ManualCACustomerUI(mainWindow);
                }
            }
            else
            {
                new ManualCACustomerUI(mainWindow);
            }
        }
        /// <summary>
        /// Uses the current board number as the prepaid card number; when it is 0 or negative,
        /// nothing happens.
        /// </summary>
        public void CARDEXTRACTPREPAID()
        {
            if (GlobalVars.GlobalBoardNumber > 0)
            {
                PrepaidCardExtractUI ccm = new PrepaidCardExtractUI(mainWindow, GlobalVars.GlobalBoardNumber);
                ccm.ShowAll();
            }
        }

        /// <summary>
        /// Toggles the terminal's PrintOnline setting and stores it. The configuration is reloaded
        /// from the database first, so the stored value is flipped, not an older copy held in
        /// IniFile.
        /// </summary>
        public void PAPEL()
        {
            // The provider gets a clone of the current database object rather than the shared
            // instance.
            var terminalProvider = new TerminalProvider(Db.CurrentDatabase.Clone());
            IniFile.TerminalConfiguration = terminalProvider.Get(IniFile.Terminal);
            // In Brazil mode, only terminals with MEI active may toggle printing; any other
            // terminal gets a fixed Portuguese message and nothing changes.
            if (GlobalVars.GlobalIsBrazil && !IniFile.TerminalConfiguration.TerminalMisc.MEIActive)
            {
                MessageDG.ShowExclamation(this.mainWindow, Constant.ApplicationName, "Prezado Utilizador," + "\n" + "Esta função só está disponível para MEI - Microempreendedor Individual." + "\n" + "Só essas empresas estão isentas da obrigação de impressão das notas.");
                return;
            }
            IniFile.TerminalConfiguration = terminalProvider.Get(IniFile.Terminal);
            if (IniFile.TerminalConfiguration.PrintOnline)
            {
                IniFile.TerminalConfiguration.PrintOnline = false;
                SetTotalValue(Language.Translate(5036) + " OFF", 20, null);
            }
            else
            {
                IniFile.TerminalConfiguration.PrintOnline = true;
                SetTotalValue(Language.Translate(5036) + " ON", 20, null);
            }
            // Writes the flipped value back through the same provider that loaded it.
            terminalProvider.Save(IniFile.TerminalConfiguration);
        }

        /// <summary>
        /// Records a non-fiscal advance payment on a board. A value of 0 or less triggers a
        /// keyboard prompt, and a negative type triggers the payment-method dialog. A type of
        /// exactly 0 triggers neither and then fails the final check, so the method returns
        /// silently.
        /// </summary>
        public void ADIANTAMENTO(int boardNumber, int employeeId, decimal advanceValue, int advanceTypeId)
        {
            // Tables whose series discount is set up for prepaid cards refuse advances.
            var seriesDiscountBE = TableManager.GetInstance().GetSeriesDiscountForTable(boardNumber);
            if (seriesDiscountBE != null && seriesDiscountBE.PrepaidCards)
            {
                MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(20427));
                return;
            }

            // When ValidateBoardEmployeeMessage returns false, nothing is recorded.
            if (!ValidateBoardEmployeeMessage(boardNumber, employeeId))
            {
                return;
            }

            if (advanceValue <= 0)
            {
                var kbView = new KeyboardDG(Language.Translate(14136), "0", mainWindow, DialogFlags.Modal);

                // If the keyboard is cancelled, advanceValue stays 0 or less and the final check
                // skips the payment.
                if (kbView.Run() == (int)Gtk.ResponseType.Accept)
                {
                    advanceValue = kbView.Value;
                }
            }

            if (advanceTypeId < 0)
            {
                var pmView = new PaymentMethodsUI(mainWindow, PaymentMethodsUI.ShowOptions.ShowAll);
                pmView.Modal = true;

                if (pmView.Run() == (int)Gtk.ResponseType.Accept)
                {
                    advanceTypeId = pmView.Return;
                }
            }

            // Both values must be positive; for example, value 10 with type 0 records nothing.
            if (advanceValue > 0 && advanceTypeId > 0)
            {
                var documentBodyController = new DocumentBodyBO(Db.CurrentDatabase.Clone());
                // The advance is applied to the boardNumber parameter that was validated above.
                documentBodyController.ApplyNonFiscalAdvancedPayment(boardNumber, advanceValue, advanceTypeId, this.documentController.CurrentUserId);

                // ENVIA receives the same database object the advance was written with, and runs
                // only after the advance is applied.
                ENVIA(documentBodyController.CurrentDb, boardNumber, GlobalVars.GlobalEmployeeNumber, false, false, IniFile.Terminal, GlobalVars.GlobalXConfigBE);
            }

        }

        /// <summary>
        /// Uses the customer key held in GlobalVars.GlobalCustomer.
        /// </summary>
        public void OBSCLIENTE()
        {
            OBSCLIENTE(GlobalVars.GlobalCustomer);
        }
        /// <summary>
        /// Loads the customer by key. Any exception from the lookup is logged and reported with the
        /// same message used for a missing customer.
        /// </summary>
        public void OBSCLIENTE(string customerKeyId)
        {
            try
            {
                EntityProvider provider = new EntityProvider();
                var customer = provider.Get(customerKeyId);

                OBSCLIENTE(customer);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(14143));
            }
        }
        public void OBSCLIENTE(Entity customer)
        {
            // A customer whose KeyId is "0" is treated the same as no customer at all.
            if (customer == null || (customer.KeyId == "0"))
            {
                MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(14143));
            }
            else
            {
                CustomerObsUI cob = new CustomerObsUI(mainWindow, customer, true);
                cob.ShowAll();
            }
        }
        /// <summary>
        /// Needs a current board. A configParam of exactly "1" locks the table; any other value,
        /// including null, unlocks it.
        /// </summary>
        public void FREETABLE(string configParam)
        {
            if (GlobalVars.GlobalBoardNumber > 0)
            {
                if (configParam == "1")
                {
                    SaleZoneAreaObjectBO.GetInstance().LockFreeTable(GlobalVars.GlobalBoardNumber, true);
                    SetTotalValue(Language.Translate(14073), 12, null);
                }
                else
                {
                    SaleZoneAreaObjectBO.GetInstance().LockFreeTable(GlobalVars.GlobalBoardNumber, false);
                    SetTotalValue(Language.Translate(14074), 12, null);
                }
            }
            else
            {
                MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(44686));
            }
        }
        /// <summary>
        /// Sets the number of persons at the current board. If the board has no table record yet,
        /// one is created in sale zone area 1 and saved before the prompt, so the callback always
        /// has a record to update.
        /// </summary>
        public void PEOPLE()
        {
            if (GlobalVars.GlobalBoardNumber > 0)
            {
                int ctd = 0;
                var szao = SaleZoneAreaObjectBO.GetInstance().DbSelect(GlobalVars.GlobalBoardNumber);
                if (szao == null)
                {
                    szao = new SaleZoneAreaObjectBE();
                    szao.Id = GlobalVars.GlobalBoardNumber;
                    szao.SaleZoneAreaId = 1;
                    DataOperationsManager.Save(_szaoProvider, szao, true);
                }

                // The dialog is not run here; the count is applied only when OnOKClickedEvent
                // fires.
                var keyboardDG = new EmployeeKeyboardWT(Language.Translate(337), mainWindow) { Modal = true };

                keyboardDG.OnOKClickedEvent += new EmployeeKeyboardWT.OnOKClicked(
                    delegate (Double Value)
                    {
                        // Convert.ToInt32 rounds to the nearest even integer on halves, so 2.5
                        // becomes 2 and 3.5 becomes 4. A result of 0 leaves the record and the
                        // label unchanged.
                        ctd = Convert.ToInt32(Value);
                        if (ctd != 0)
                        {
                            szao.NumberPersons = ctd;
                            DataOperationsManager.Save(_szaoProvider, szao, false);
                            MainWindow.SetNumberPersonsLabel(ctd);
                        }
                    });
            }
            else
            {
                MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(44686));
            }
        }
        public void MUDA_SERIE_N(string parameterSerieId)
        {
            int serieId = 0;

            if (parameterSerieId.ToString().Trim() == "")
            {
                MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, Language.Translate(2066));
                return;
            }

            // Text that is not a number, such as "abc", becomes 0 and gets the invalid-number
            // message below.
            if (!Int32.TryParse(parameterSerieId, out serieId))
            {
                serieId = 0;
            }

            if (serieId <= 0)
            {
                MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(5002));
                return;
            }

            var xdDocumentSerieDAL = new DocumentSeriesProvider();
            // The series is read through DocumentSeriesProvider, whereas SERIE searches the cached
            // GlobalListXConfigDocumentsSeries.
            var serie = xdDocumentSerieDAL.Get(serieId);

            if (serie == null)
            {
                MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(10448));
                return;
            }

            if (serie.SourceBilling == (int)SourceBilling.I)
            {
                MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(34149));
                return;
            }

            if (serie.SourceBilling == (int)SourceBilling.Z)
            {
                MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(38870));
                return;
            }

            // The series' Offline flag must match the current connection mode in both directions.
            if (GlobalVars.IsOffline && !serie.Offline)
            {
                MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(38527));
                return;
            }

            if (!GlobalVars.IsOffline && serie.Offline)
            {
                MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(38528));
                return;
            }

            // The global selection changes only after every check passes, and the display is then
            // refreshed for the current board and employee.
            GlobalVars.GlobalSelectedSerieId = serieId;
            SetDisplayTypeSerie(GlobalVars.GlobalBoardNumber, GlobalVars.GlobalEmployeeNumber);
        }
        
        public void DOCTYPE(string parameter)
        {
            DOCTYPE(parameter, mainWindow);
        }
        /// <summary>
        /// Resolves the parameter first as a numeric Id and then as a KeyId; if neither matches, a
        /// selector window opens. After the type is set, some invoice types open customer data
        /// entry, and totals above the type's limit ask for the customer.
        /// </summary>
        public void DOCTYPE(string parameter, Gtk.Window parentWindow)
        {
            Gtk.Window window;

            // Refuses any change while a current document is referenced as a close or transfer.
            if (!ValidateDocumentReferences(parentWindow))
            {
                MessageDG.ShowExclamation(parentWindow,
                                            Language.Translate(47386),
                                            Language.Translate(47504));
                return;
            }

            int typeOf = -1;
            XConfigDocumentsTypesBE xdDocType = null;
            // For example, "5" looks up the type with Id 5; if none exists, typeOf becomes -1 and
            // "5" is tried again as a KeyId below.
            if (Int32.TryParse(parameter, out typeOf))
            {
                xdDocType = Function.GetDocumentTypeById(typeOf);
                if (xdDocType != null)
                {
                    typeOf = xdDocType.Id;
                }
                else
                {
                    typeOf = -1;
                }
            }
            else
            {
                typeOf = -1;
            }
            if (typeOf < 0)
            {
                xdDocType = Function.GetDocumentTypeByKeyId(parameter);
                if (xdDocType != null)
                {
                    typeOf = xdDocType.Id;
                }
            }
            // Neither lookup matched, so an undecorated modal host window is shown over
            // parentWindow and the selector is built inside it. When the selector is destroyed,
            // the host is destroyed and disposed and focus returns to parentWindow.
            if (typeOf < 0)
            {
                window = new Gtk.Window("");
                window.WindowPosition = Gtk.WindowPosition.CenterAlways;
                window.Decorated = false;
                window.Modal = true;

                window.TransientFor = parentWindow;
                window.TypeHint = Gdk.WindowTypeHint.Dialog;
                window.ShowAll();
                DocumentTypeSelectorUI frm = new DocumentTypeSelectorUI(window, GlobalVars.GlobalEmployeeNumber, GlobalVars.GlobalBoardNumber);
                frm.Destroyed += delegate
                {
                    window.Destroy();
                    window.Dispose();
                    parentWindow.GrabFocus();
                };
                return;
            }

            // The type is stored globally, and the refresh runs on the instance returned by
            // GetInstance().
            GlobalVars.GlobalSelectedDocumentTypeId = typeOf;
            GetInstance().SetDisplayTypeSerie(GlobalVars.GlobalBoardNumber, GlobalVars.GlobalEmployeeNumber);
            if (xdDocType != null)
            {
                // For these invoice type codes (compared ignoring case), the customer data screen
                // opens and the FullInfoLimit check below is skipped.
                if (xdDocType.InvoiceType.Equals("NC", StringComparison.InvariantCultureIgnoreCase) ||
                        xdDocType.InvoiceType.Equals("ND", StringComparison.InvariantCultureIgnoreCase) ||
                        xdDocType.InvoiceType.Equals("GT", StringComparison.InvariantCultureIgnoreCase) ||
                        xdDocType.InvoiceType.Equals("GR", StringComparison.InvariantCultureIgnoreCase) ||
                        xdDocType.InvoiceType.Equals("GA", StringComparison.InvariantCultureIgnoreCase) ||
                        xdDocType.InvoiceType.Equals("GC", StringComparison.InvariantCultureIgnoreCase) ||
                        xdDocType.InvoiceType.Equals("GD", StringComparison.InvariantCultureIgnoreCase)
                    )
                {
                    CustomerDataUIResolver.Create(mainWindow);
                    return;
                }
            }

            // The check is strictly greater-than: with a limit of 100, a total of 150 asks for the
            // customer and a total of exactly 100 does not.
            if ((xdDocType != null) && (xdDocType.FullInfoLimit < documentController.VirtualTotal))
            {
                CLIE("", mainWindow);
            }
        }
        /// <summary>
        /// Returns false at the first document in documentController's list whose Guid maps to a
        /// Close or Transfer reference. It returns true when the reference dictionary is null or
        /// empty, or when no document matches.
        /// </summary>
        private bool ValidateDocumentReferences(Window parentWindow)
        {
            var dictionaryDocRef = GlobalVars.GlobalDictionaryDocumentReferences;
            if (dictionaryDocRef != null && dictionaryDocRef.Count > 0)
            {
                DocumentReferenceBE reference;
                foreach (var doc in documentController.GetList())
                {
                    if (GlobalVars.GlobalDictionaryDocumentReferences.TryGetValue(doc.Guid, out reference))
                    {
                        if (reference.RelationType == DocumentRelationType.Close || reference.RelationType == DocumentRelationType.Transfer)
                        {
                            return false;
                        }

                    }
                }
            }

            return true;
        }

        public void SERIE(string parameter)
        {
            SERIE(parameter, mainWindow);
        }
        /// <summary>
        /// A parameter that fails to parse gives 0. A non-positive or uncached Id opens the series
        /// selector on parentWindow, which gets focus back when the selector is destroyed. Only the
        /// offline/online checks from MUDA_SERIE_N apply here; SourceBilling is not checked.
        /// </summary>
        public void SERIE(string parameter, Gtk.Window parentWindow)
        {
            int selectedSerieId = 0;
            Int32.TryParse(parameter, out selectedSerieId);

            XConfigDocumentsSeriesBE xdDocSerie = null;
            if (selectedSerieId > 0)
            {
                xdDocSerie = GlobalVars.GlobalListXConfigDocumentsSeries.FirstOrDefault(o => o.Id == selectedSerieId);
            }
            if (xdDocSerie == null)
            {
                DocumentSerieSelectorUI frm = new DocumentSerieSelectorUI(parentWindow, GlobalVars.GlobalEmployeeNumber, GlobalVars.GlobalBoardNumber);
                frm.Destroyed += delegate
                {
                    parentWindow.GrabFocus();
                };
                return;
            }

            if (GlobalVars.IsOffline && !xdDocSerie.Offline)
            {
                MessageDG.ShowExclamation(parentWindow, Constant.ApplicationName, Language.Translate(38527));
                return;
            }

            if (!GlobalVars.IsOffline && xdDocSerie.Offline)
            {
                MessageDG.ShowExclamation(parentWindow, Constant.ApplicationName, Language.Translate(38528));
                return;
            }

            // The global is set only after both mode checks pass.
            GlobalVars.GlobalSelectedSerieId = selectedSerieId;
            GetInstance().SetDisplayTypeSerie(GlobalVars.GlobalBoardNumber, GlobalVars.GlobalEmployeeNumber);
        }
        /// <summary>
        /// Copying a document needs a current board, except under the QSR program. The warning is
        /// shown with a null parent window.
        /// </summary>
        public void COPYDOC()
        {
            if (GlobalVars.GlobalBoardNumber <= 0 && SolroMex.XDProgram != RalnoRa.License.XDProg.QSR)
            {
                MessageDG.ShowExclamation(null, Constant.ApplicationName, Language.Translate(2003));
                return;
            }
            new CopyDocUI(mainWindow);
        }
        /// <summary>
        /// Entry charge flow, available only under the FBAR program. With no current board it opens
        /// table selection via MESA. Otherwise it requires a positive EntryPrice on the table's
        /// series, a passing VerifyForEntrance and no pending lines in either temporary table. It
        /// then asks for a payment method, inserts the entry price as a consumption under the ADE
        /// document type and closes the account with that payment.
        /// </summary>
        public void ENTRADA()
        {
            if (SolroMex.XDProgram != RalnoRa.License.XDProg.FBAR)
            {
                MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(14124));
                return;
            }
            if (GlobalVars.GlobalEmployeeNumber <= 0)
            {
                MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(2004));
            }
            else
            {
                if (GlobalVars.GlobalBoardNumber <= 0)
                {
                    MESA();
                }
                else
                {
                    // One cloned database object is shared by every provider and business object
                    // in this flow.
                    var db = Db.CurrentDatabase.Clone();
                    TableManager tableManager = new TableManager(db);
                    SeriesDiscountBE series = tableManager.GetSeriesDiscountForTable(GlobalVars.GlobalBoardNumber);

                    if (series == null || series.EntryPrice <= 0M)
                    {
                        MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(20427));
                        return;
                    }

                    DocumentBodyBO documentBodyController = new DocumentBodyBO(db);

                    if (!documentBodyController.VerifyForEntrance(GlobalVars.GlobalBoardNumber))
                    {
                        MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(44700));
                        return;
                    }

                    var provider = new SalesDocumentProvider(db);
                    // The per-terminal temporary table name ends with the terminal number; for
                    // example, terminal 3 reads "TmpDocumentsBodys3".
                    List<DocumentBodyBE> lstExc = provider.GetAllTableDocuments("TmpDocumentsBodys" + IniFile.Terminal.ToString(), GlobalVars.GlobalBoardNumber);
                    if (lstExc != null && lstExc.Count > 0)
                    {
                        MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(44701));
                        return;
                    }

                    lstExc = provider.GetAllTableDocuments("TmpDocumentsTables", GlobalVars.GlobalBoardNumber);
                    if (lstExc != null && lstExc.Count > 0)
                    {
                        MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(44701));
                        return;
                    }

                    PaymentMethodsUI pmView = new PaymentMethodsUI(mainWindow, PaymentMethodsUI.ShowOptions.ShowAll);
                    pmView.Modal = true;
                    // Cancelling the payment dialog returns before anything has been written.
                    if (pmView.Run() != (int)Gtk.ResponseType.Accept)
                    {
                        return;
                    }

                    // The selected document type is changed globally and keeps that value after
                    // this method returns.
                    GlobalVars.GlobalSelectedDocumentTypeId = new DocumentTypeProvider(db).GetADEId();
                    Function.InsertEntryPriceForConsumption(GlobalVars.GlobalBoardNumber, GlobalVars.GlobalEmployeeNumber, series.EntryPrice, false, db);

                    // The status update below uses this local copy instead of reading
                    // GlobalVars.GlobalBoardNumber again after the account is closed.
                    var boardNumber = GlobalVars.GlobalBoardNumber; // store the board number

                    FECHA_CONTA_N(GlobalVars.GlobalBoardNumber, GlobalVars.GlobalEmployeeNumber, MainWindow.GeneratePaymentTypeBE(pmView.Return), false, IniFile.Terminal, 1, GlobalVars.GlobalCustomer, pmView.CashierAccount);
                    this.documentController.Clear();
                    ClearTableArrow();


                    // fix non-cleared tables
                    var szaoProvider = new SaleZoneAreaObjectProvider(db);
                    var szaoTablesBE = szaoProvider.Get(boardNumber);
                    szaoTablesBE.Status = 4;
                    DataOperationsManager.Save(szaoProvider, szaoTablesBE);
                }
            }
        }
        /// <summary>
        /// SchedulerUtil.CanExecuteOpen supplies the error text when it refuses. On success, the
        /// scheduler starts with "XDOPEN" and the employee number as text.
        /// </summary>
        public void AGENDA()
        {
            string errorMessage;
            if (SchedulerUtil.CanExecuteOpen(GlobalVars.GlobalEmployeeNumber, out errorMessage))
            {
                Function.XDSpaScheduler(mainWindow, "XDOPEN", GlobalVars.GlobalEmployeeNumber.ToString());
            }
            else
            {
                MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, errorMessage);
            }
        }
        /// <summary>
        /// Exports to XLS2XD.xls in the current directory. If that file exists, Yes deletes it and
        /// No switches to a name with the local time in yyyy-MM-dd_HHmmss form. Generation runs on
        /// a background worker behind a spinner, and the finished file is then passed to
        /// Function.XLS2XD.
        /// </summary>
        public void XLS2XD()
        {

            var xlsFile = "XLS2XD.xls";
            if (System.IO.File.Exists(xlsFile))
            {
                if (MessageDG.ShowQuestionYesNo(GetInstance().mainWindow, "", Language.Translate(20187)) == MessageDG.MessageResponse.Yes)
                {
                    System.IO.File.Delete(xlsFile);
                }
                else
                {
                    xlsFile = "XLS2XD_" + System.DateTime.Now.ToString("yyyy-MM-dd_HHmmss") + ".xls";
                }
            }

            // The full path is resolved from the current directory before the worker starts, while
            // Function.XLS2XD later receives the relative name.
            string filePath = System.IO.Path.GetFullPath(xlsFile);

            ShowSpin();
            var worker = new BackgroundWorker();
            worker.DoWork += delegate (object sender, DoWorkEventArgs e)
            {
                Function.GenerateXLS2XD(filePath);
            };

            // Exceptions thrown by GenerateXLS2XD arrive here in args.Error. DialogDestroy runs
            // first, so the spinner is removed on both success and failure.
            worker.RunWorkerCompleted += delegate (object o, RunWorkerCompletedEventArgs args)
            {
                DialogDestroy();
                // An error whose Message is empty does not stop the call to Function.XLS2XD below.
                if (args.Error != null && !string.IsNullOrEmpty(args.Error.Message))
                {
                    Gtk.Application.Invoke(delegate
                    {
                        MessageDG.ShowError(mainWindow,
                            Language.Translate(63),
                            Language.Translate(38350) + "\n" + args.Error.Message);
                    });

                    return;
                }

                Function.XLS2XD(xlsFile);
            };
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Under the SPA product, customer history opens without the active-protection check; every
        /// other product must pass it.
        /// </summary>
        public void HISTORICO_CLIENTE()
        {
            if (SolroMex.XDProduct != RalnoRa.License.XDProducts.SPA && !FunctionValidation.ValidateFunctionActiveProtection())
            {
                MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, SolroMex.GetActiveProtectionRestrictionMessage(Language.Translate(10433)));
                return;
            }

            CustomerHistoryUI chis = new CustomerHistoryUI(mainWindow, GlobalVars.GlobalCustomer);
            chis.ShowAll();
        }
        /// <summary>
        /// Birthdays always require active protection; numberDays is passed to BirthdaysUI
        /// unchanged.
        /// </summary>
        public void ANIVERSARIOS(int numberDays)
        {
            if (!FunctionValidation.ValidateFunctionActiveProtection())
            {
                MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, SolroMex.GetActiveProtectionRestrictionMessage(Language.Translate(31170)));
                return;
            }

            BirthdaysUI bui = new BirthdaysUI(mainWindow, numberDays);
            bui.ShowAll();
        }
        /// <summary>
        /// Falls back to the shared Db.CurrentDatabase, not a clone, and forwards to the
        /// three-argument overload with 0 as the second argument.
        /// </summary>
        public void UpdateDiscounts(int tableNumber, DbUniversal dbContext = null)
        {
            if (dbContext == null)
                dbContext = Db.CurrentDatabase;

            UpdateDiscounts(tableNumber, 0, dbContext);
        }
    }
}
