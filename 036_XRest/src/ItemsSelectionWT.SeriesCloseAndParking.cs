/*
 * Handlers for point-of-sale commands: choosing a customer, opening report and history dialogs,
 * switching the offer and price-change modes, picking a bar, closing a table through its series or
 * by signing it, parking and restoring temporary orders, shift counters and annulling documents.
 * Most handlers read and write shared state in GlobalVars and in documentController, and report
 * results through SetTotalValue or MessageDG. Several handlers clone the current database and
 * first pass that clone to ENVIA, then reuse it for later loads and saves. PCONSUMO_N uses
 * MainWindow.PCONSUMO_FLAG to block a second run while one is in progress.
 */
using System;
using System.Collections.Generic;
using Gtk;
using System.Data.SqlClient;
using System.IO;
using System.Xml.Serialization;
using System.Linq;
using System.Security.Cryptography;
using System.Drawing.Imaging;

using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
    public partial class ItemsSelectionWT : BinContainer
    {
        /// <summary>
        /// With a parameter, looks the customer up by KeyId in GlobalVars.GlobalListEntity and
        /// makes it the current customer. If no customer matches, nothing else happens. With an
        /// empty parameter, opens the customer chooser dialog instead.
        /// </summary>
        public void CLIE(string parameter = "", Window parent = null)
        {
            // Dialogs raised by the customer checks need an owner, so a missing parent falls back
            // to the main window.
            if (parent == null)
                parent = mainWindow;

            if (!String.IsNullOrEmpty(parameter))
            {
                var customer = GlobalVars.GlobalListEntity.Find(l => l.KeyId == parameter);
                if (customer != null)
                {
                    MainWindow.SetCustomer(customer);
                    // A null or empty carrier description on the customer becomes String.Empty, so
                    // the global never holds null.
                    GlobalVars.CarrierDescription = String.IsNullOrEmpty(customer.CarrierDescription)
                                                    ? String.Empty
                                                    : customer.CarrierDescription;
                    Function.VerifyDefaultCustomerSalesMan(parent);

                    try
                    {
                        // The document is only touched when automatic recalculation is configured
                        // or the document controller reports a different region. Otherwise the
                        // current lines keep their prices and taxes.
                        if (IniFile.TerminalConfiguration.AutoRecalculateDocument || !documentController.SameRegion)
                        {
                            // ENVIA runs on a fresh clone of the current database for the global
                            // board and employee, except when the licensed program is XDPrint.
                            if (SolroMex.XDProgram != RalnoRa.License.XDProg.XDPrint)
                                ENVIA(Db.CurrentDatabase.Clone(),
                                           GlobalVars.GlobalBoardNumber,
                                           GlobalVars.GlobalEmployeeNumber,
                                           true,
                                           false,
                                           IniFile.Terminal,
                                           null);

                            // Automatic recalculation reloads and recalculates everything. Inside
                            // this block, reaching the else branch means SameRegion is false, so
                            // only taxes are recalculated.
                            if (IniFile.TerminalConfiguration.AutoRecalculateDocument)
                                documentController.ReloadAndRecalculateAll(false, false, Db.CurrentDatabase);
                            else
                            {
                                if (!documentController.SameRegion)
                                    documentController.ReloadAndRecalculateTaxes(Db.CurrentDatabase);
                            }

                            // The grid is refilled from the controller after recalculation, so the
                            // shown lines match the recalculated ones.
                            dataGridListView.ModifyList(documentController.GetList());
                            UpdateGridInformation(false);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure here leaves the customer already set. The user only sees the
                        // exception message.
                        MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, ex.Message);
                    }
                }
            }
            else
            {

                // The chooser runs as a dialog owned by parent, and its response is not read here.
                CustomerChooserUI frmCustomerChooser = new CustomerChooserUI("Teste", parent, true, DialogFlags.DestroyWithParent);
                frmCustomerChooser.Run();
            }
        }

        public void MOVANUL()
        {
            AnnulledMovementsDG annulledMovementsDG = new AnnulledMovementsDG(mainWindow, true);
            annulledMovementsDG.ShowAll();
        }

        /// <summary>
        /// Opens the extract window owned by the main window, passing the value 5 to its
        /// constructor.
        /// </summary>
        public void EXTRATO_SAT()
        {
            BRExtractUI brExtractUI = new BRExtractUI(mainWindow, 5);
            brExtractUI.ShowAll();
        }

        /// <summary>
        /// Opens the service-tax consultation window for the employee passed in.
        /// </summary>
        public void CONSULTA_TAXASERVICO(int employeeId)
        {
            BRConsultaTaxaServicoUI brConsultaTaxaServicoUI = new BRConsultaTaxaServicoUI(mainWindow, employeeId);
            brConsultaTaxaServicoUI.ShowAll();
        }

        /// <summary>
        /// The report's default range runs from midnight on day 1 of the current month up to the
        /// current moment.
        /// </summary>
        public void MOVANULT()
        {
            var startDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
            var endDate = DateTime.Now;

            DateRequestUI dtReq = new DateRequestUI(mainWindow, ReportType.CanceledBillings, startDate, endDate);
            dtReq.ShowAll();
        }

        /// <summary>
        /// With an employee logged in, a keyboard-only terminal first asks whether to reprint the
        /// terminal's last invoice. A Yes prints it and returns. Any other answer falls through to
        /// the second-invoice dialog.
        /// </summary>
        public void SEGVIA()
        {
            if (GlobalVars.GlobalEmployeeNumber > 0)
            {
                if (IniFile.TerminalConfiguration.KeyboardOnly)
                {
                    if (MessageDG.ShowQuestionYesNo(mainWindow, Constant.ApplicationName, Language.Translate(14357)) == MessageDG.MessageResponse.Yes)
                    {
                        SecondInvoicePrintDG.PrintLastTerminalInvoice(mainWindow);
                        return;
                    }
                }

                SecondInvoicePrintDG segvia = new SecondInvoicePrintDG(mainWindow);
            }
            else
            {
                // With no employee logged in, the employee page is loaded instead. Int32.Parse
                // throws if GlobalEmployeePageNumber is not numeric. The method name is then
                // stored in mainWindow.RedirectMethod.
                LoadPage(Int32.Parse(GlobalVars.GlobalEmployeePageNumber), "");
                mainWindow.RedirectMethod = "SEGVIA";
            }
        }

        /// <summary>
        /// Builds the day report dialog for the main window. Any exception is only logged and shows
        /// the user nothing.
        /// </summary>
        public void RFDIA()
        {
            try
            {
                RFdiaDG rfdia = new RFdiaDG(mainWindow);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        public void RFULTIMODIA()
        {
            try
            {
                // Same dialog, but for the day before the configured session date.
                RFdiaDG rfdia = new RFdiaDG(mainWindow, GlobalVars.GlobalXConfigBE.SessionDate.AddDays(-1));
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Flips the item-offer mode and shows its new state (label plus ON or OFF) in the total
        /// display at size 14.
        /// </summary>
        public void OFERTA()
        {
            if (GlobalVars.GlobalItemOffer)
            {
                GlobalVars.GlobalItemOffer = false;
                SetTotalValue(Language.Translate(44654) + ": OFF", 14);
            }
            else
            {
                GlobalVars.GlobalItemOffer = true;
                SetTotalValue(Language.Translate(44654) + ": ON", 14);
            }
        }

        /// <summary>
        /// Same toggle for the coupon offer. Here a line break separates the label from ON or OFF.
        /// </summary>
        public void COUPONOFFER()
        {
            if (GlobalVars.GlobalCouponOffer)
            {
                GlobalVars.GlobalCouponOffer = false;
                SetTotalValue(Language.Translate(20408) + ":\nOFF", 14);
            }
            else
            {
                GlobalVars.GlobalCouponOffer = true;
                SetTotalValue(Language.Translate(20408) + ":\nON", 14);
            }
        }

        /// <summary>
        /// Checks order matters: the report permission is checked before the employee number, so a
        /// missing permission shows message 57 even when no employee is logged in.
        /// </summary>
        public void MOVMESA()
        {
            if (!Function.ValidatePermissionOpenReports(GlobalVars.GlobalEmployeeNumber))
            {
                MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(57));
                return;
            }

            if (GlobalVars.GlobalEmployeeNumber <= 0)
                return;

            // The main window's current board is used when it is positive. Otherwise a numeric
            // keyboard asks for one, and its Run result is cast to int. A result of zero or less
            // ends the method without opening anything.
            int boardNumber = mainWindow.GetCurrentBoardNumber();
            if (boardNumber <= 0)
            {
                XDctrNumericKeyboardWT frmNumericKeyboard = new XDctrNumericKeyboardWT(mainWindow, Language.Translate(4124), false, "");
                boardNumber = (int)frmNumericKeyboard.Run();
            }
            if (boardNumber <= 0)
                return;

            TabelMovementsDG movMesaDG = new TabelMovementsDG(mainWindow, boardNumber);
            movMesaDG.ShowAll();
        }

        /// <summary>
        /// Closes table boardNumber using series n. The series may send it to internal consumption,
        /// add minimum-consumption and entry-price lines, and then take payment, either
        /// automatically or through the payment window.
        /// </summary>
        public void PCONSUMO_N(int boardNumber, int employeeNumber, int n)
        {
            try
            {
                // Re-entry guard: while the flag is set, a second call returns at once and leaves
                // the flag as it is.
                if (MainWindow.PCONSUMO_FLAG)
                {
                    return;
                }

                MainWindow.PCONSUMO_FLAG = true;

                if (ValidateBoardEmployeeMessage(boardNumber, employeeNumber))
                {
                    // The series is read offline by n. A series marked as internal consumption
                    // hands the table to CONSUMOINTERNO, and the flag is cleared before that call.
                    SeriesDiscountBE seriesDiscount = Function.GetSerieOfTableOffline(n);
                    if (seriesDiscount != null && seriesDiscount.InternalConsumption)
                    {
                        MainWindow.PCONSUMO_FLAG = false;
                        CONSUMOINTERNO(boardNumber, employeeNumber, false);
                    }
                    else
                    {
                        // One cloned database is used for ENVIA, the body lookups and the inserted
                        // price lines, and the table's sent orders are reloaded from
                        // TmpDocumentsTables through the same clone.
                        DbUniversal dbContext = Db.CurrentDatabase.Clone();

                        this.ENVIA(dbContext, boardNumber, employeeNumber, true, false, IniFile.Terminal, null);

                        DocumentBodyBO docBodyBO = new DocumentBodyBO(dbContext);                        
                        documentController.LoadSentOrders((new SalesDocumentProvider(dbContext)).GetAllTableDocuments("TmpDocumentsTables", boardNumber, false), dbContext);
                        if (seriesDiscount != null)
                        {
                            if (seriesDiscount.EntryPriceAsConsumption)
                            {
                                // The base total includes the entrance when the series counts the
                                // entry price as consumption, and excludes it otherwise.
                                totalPriceValue = documentController.SubTotal;
                            }
                            else
                            {
                                totalPriceValue = documentController.SubTotalWithoutEntrance;
                            }
                            decimal totalNotMinimumPrice = Function.GetTotalNotMinimum(documentController.GetList());

                            decimal minConsigmption = seriesDiscount.MinConsumption - (totalPriceValue - totalNotMinimumPrice) > 0 ? seriesDiscount.MinConsumption - (totalPriceValue - totalNotMinimumPrice) : 0;
                            if (minConsigmption > 0)
                                Function.InsertMinimumConsumptionPrice(boardNumber, employeeNumber, minConsigmption, false, dbContext);


                            if (seriesDiscount.EntryPriceAsConsumption)
                            {
                                decimal virtualPrice = 0;
                                // When an entrance for this table was already paid, its header
                                // becomes the only entry in GlobalListDocRelations, after its
                                // document-type fields are filled from the matching configured
                                // type. If no type matches, the list is left as it was.
                                DocumentHeaderBE referenceHeader = docBodyBO.GetPaidEntranceHeader(boardNumber);

                                DocumentBodyBE virtualBody = null;

                                if (referenceHeader != null)
                                {
                                    virtualBody = docBodyBO.GetPaidEntranceBody(referenceHeader);

                                    XConfigDocumentsTypesBE docType = GlobalVars.GlobalListXConfigDocumentsTypes.SingleOrDefault(o => o.Id == referenceHeader.DocumentTypeId);
                                    if (docType != null)
                                    {
                                        referenceHeader.DocumentKeyId = docType.KeyId;
                                        referenceHeader.DocumentTypeDescriptionHolder = docType.Description;
                                        referenceHeader.InvoiceType = docType.InvoiceType;
                                        referenceHeader.CashierFlow = docType.CashierFlow;
                                        referenceHeader.CheckingAccountFlow = docType.CheckingAccountFlow;
                                        GlobalVars.GlobalListDocRelations = new List<DocumentHeaderBE>();
                                        GlobalVars.GlobalListDocRelations.Add(referenceHeader);
                                    }
                                }

                                if (virtualBody != null)
                                {
                                    // The paid entrance body is added back with Id 0 and with its
                                    // price, income, taxes, discounts and total negated, so it
                                    // offsets the entrance already charged.
                                    virtualBody.Id = 0;
                                    virtualBody.RetailPrice = -1 * virtualBody.RetailPrice;
                                    virtualBody.TotalIncome = -1 * virtualBody.TotalIncome;
                                    virtualBody.TotalTaxes = -1 * virtualBody.TotalTaxes;
                                    virtualBody.TotalDiscounts = -1 * virtualBody.TotalDiscounts;
                                    virtualBody.Total = -1 * virtualBody.Total;
                                    documentController.AddDocumentBody(virtualBody, null);
                                    virtualPrice += virtualBody.Total;
                                }

                                // Entry price still owed = negated entrance total + series
                                // EntryPrice - the controller's VirtualTotal. Example: no paid
                                // entrance, EntryPrice 10, VirtualTotal 4 gives 6, which is
                                // inserted. Any result of zero or less inserts nothing.
                                virtualPrice = virtualPrice + seriesDiscount.EntryPrice - documentController.VirtualTotal;

                                if (virtualPrice > 0)
                                    Function.InsertEntryPriceForConsumption(boardNumber, employeeNumber, virtualPrice, false, dbContext);
                            }

                            int paymentType = 0;
                            // A non-numeric AutoPConsumo setting counts as 0, which means the
                            // payment window is used.
                            if (!Int32.TryParse(IniFile.AutoPConsumo, out paymentType))
                            {
                                paymentType = 0;
                            }

                            if (paymentType > 0)
                            {
                                // A positive configured payment type closes the account straight
                                // away with that type, for the global customer.
                                FECHA_CONTA_N(boardNumber, employeeNumber, MainWindow.GeneratePaymentTypeBE(paymentType), false, IniFile.Terminal, 1, GlobalVars.GlobalCustomer);
                                MainWindow.PCONSUMO_FLAG = false;
                            }
                            else
                            {
                                PaymentWT frmPayment = new PaymentWT(mainWindow, boardNumber, documentController.VirtualTotal, false, documentController.InvoicePaymentDetailsList, false);

                                // -3 is Gtk's Accept response. On Accept, the first payment
                                // detail's type and the full detail list are passed to
                                // FECHA_CONTA_N. If the window is closed any other way, the
                                // account stays open.
                                if (frmPayment.Run() == -3)
                                {
                                    FECHA_CONTA_N(boardNumber, employeeNumber, MainWindow.GeneratePaymentTypeBE(frmPayment.ListInvoiceDetails[0].PaymentTypeId), false, IniFile.Terminal, 1, frmPayment.ListInvoiceDetails, GlobalVars.GlobalCustomer, frmPayment.CashierAccount);
                                    MainWindow.PCONSUMO_FLAG = false;
                                }
                            }
                        }
                        else
                        {
                            // Without a series for n, nothing is charged and error message 2067 is
                            // shown.
                            MainWindow.PCONSUMO_FLAG = false;
                            MessageDG.ShowError(Constant.ApplicationName, Language.Translate(2067));
                        }
                    }
                }

                // The flag is cleared on every path that gets past the guard, including errors, so
                // the next call is not blocked.
                MainWindow.PCONSUMO_FLAG = false;
            }
            catch (Exception ex)
            {
                MainWindow.PCONSUMO_FLAG = false;
                Log.Write(ex);
            }
        }

        #region BAR

        /// <summary>
        /// Sets the bar from digits already typed into GlobalVars.GlobalDigit, or, when none were
        /// typed, from a keyboard dialog. Only 1 to 999 is accepted.
        /// </summary>
        public void BAR(int boardNumber, int employeeNumber)
        {
            try
            {
                if (!String.IsNullOrEmpty(GlobalVars.GlobalDigit))
                {
                    int bar = 0;
                    // Whenever the buffer is used, it is cleared whether the value is rejected,
                    // accepted or not a number. A non-numeric buffer is dropped without any
                    // message.
                    if (Int32.TryParse(GlobalVars.GlobalDigit, out bar))
                    {
                        if (bar < 1 || bar > 999)
                        {
                            // Example: a typed 1000 shows message 2072 formatted with the limits 1
                            // and 999, and the bar stays unchanged.
                            MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, string.Format(Language.Translate(2072), 1, 999));
                            ClearBufferDigit();
                        }
                        else
                        {
                            mainWindow.SetBar(Convert.ToInt32(bar));
                            ClearBufferDigit();
                            SetTotalValue(Language.Translate(2071) + " " + bar.ToString(), 25);
                        }
                    }
                    else
                    {
                        ClearBufferDigit();
                    }
                }
                else
                {
                    KeyboardDG frmKeyboard = new KeyboardDG(Language.Translate(2071), "0", mainWindow, DialogFlags.DestroyWithParent);
                    if (frmKeyboard.Run() == -3)
                    {
                        // Convert.ToInt32 throws on non-numeric keyboard input. The catch below
                        // only logs it.
                        int bar = Convert.ToInt32(frmKeyboard.Value);
                        if (bar < 1 || bar > 999)
                        {
                            MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, string.Format(Language.Translate(2072), 1, 999));
                        }
                        else
                        {
                            mainWindow.SetBar(Convert.ToInt32(frmKeyboard.Value));
                            SetTotalValue(Language.Translate(2071) + " " + bar.ToString(), 25);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Same range check for a bar number that is already known, with no buffer or dialog
        /// involved.
        /// </summary>
        public void BAR_N(int boardNumber, int employeeNumber, int n)
        {
            try
            {
                if (n < 1 || n > 999)
                {
                    MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, string.Format(Language.Translate(2072), 1, 999));
                }
                else
                {
                    mainWindow.SetBar(n);
                    SetTotalValue(Language.Translate(2071) + " " + n.ToString(), 25);
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Asks for a bar in a keyboard dialog owned by the given window and sets it if it is in
        /// the 1 to 999 range. Unlike BAR, it writes nothing to the total display.
        /// </summary>
        public void BAR_REQUESTED(Window window)
        {
            try
            {
                KeyboardDG frmKeyboard = new KeyboardDG(Language.Translate(2071), "0", window, DialogFlags.DestroyWithParent);

                if (frmKeyboard.Run() == -3)
                {
                    int bar = Convert.ToInt32(frmKeyboard.Value);
                    if (bar < 1 || bar > 999)
                    {
                        MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, string.Format(Language.Translate(2072), 1, 999));
                    }
                    else
                    {
                        mainWindow.SetBar(bar);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors, including non-numeric input, are shown in an info dialog with no owner.
                // Only the message text is logged.
                MessageDG.ShowInfo(null, Constant.ApplicationName, ex.Message);
                Log.Write(ex.Message);
            }
        }
        #endregion

        public void MAUTO()
        {
            // Each terminal gets its own board number, a multiple of 1000. Example: terminal 3
            // opens board 3000 and loads its requests.
            int boardNumber = IniFile.Terminal * 1000;
            mainWindow.SetBoardNumber(boardNumber, false, true);
            GetBoardRequests(boardNumber, false, Db.CurrentDatabase);
        }

        /// <summary>
        /// Signs a table. A table with a nonzero total gets a 100% discount and is closed through
        /// PCONSUMO. A table with a zero total is only closed. Either permission is enough, but the
        /// first is checked for employeeNumber and the second for the global employee.
        /// </summary>
        public void ASSINAR(int boardNumber, int employeeNumber)
        {
            try
            {
                if (Function.ValidatePermission(employeeNumber, Permission.DiscountOnBoards) || Function.ValidatePermission(GlobalVars.GlobalEmployeeNumber, Permission.FixedDiscountBySelectedSeries))
                {
                    if (boardNumber == 0)
                        return;

                    DbUniversal dbContext = Db.CurrentDatabase.Clone();

                    // Pending lines are sent for the table before its stored record is read, using
                    // the same cloned database.
                    this.ENVIA(dbContext, boardNumber, employeeNumber, true, true, IniFile.Terminal, null);

                    SaleZoneAreaObjectProvider provider = new SaleZoneAreaObjectProvider(dbContext);

                    SaleZoneAreaObjectBE table = provider.Get(boardNumber);

                    // A missing table record is created with Id equal to the board number, sale
                    // zone area 1 and status 0, and saved first so the steps below have a record
                    // to work with.
                    if (table == null)
                    {
                        table = new SaleZoneAreaObjectBE();
                        table.Id = boardNumber;
                        table.SaleZoneAreaId = 1;
                        table.Status = 0;

                        DataOperationsManager.Save(provider, table);
                    }                    

                    if (table.Total != 0)
                    {
                        // The 100% discount is put in the globals before UpdateDiscounts applies
                        // it to the table. PCONSUMO then settles the table with the first
                        // configured payment type and 0 delivered.
                        GlobalVars.GlobalDiscountPercentage = 100;
                        GlobalVars.GlobalDiscountValue = 0;

                        UpdateDiscounts(boardNumber, dbContext);

                        PaymentTypeBE paymentType = GlobalVars.GlobalListPaymentType[0];
                        PConsumoAmounts amounts = new PConsumoAmounts { DeliveredValue = 0 };
                        this.PCONSUMO(dbContext, boardNumber, employeeNumber, paymentType.Id, true, amounts);
                    }
                    else
                    {
                        // A table with a zero total is closed without payment: its discount is
                        // cleared, its status set to Closed and its two linked ids reset before it
                        // is saved.
                        table.Discount = 0;
                        table.Status = (int)BoardStatus.Closed;
						// Desassociando os IDs de SaleZoneAreaObjectId1 e SaleZoneAreaObjectId2 dessa mesa.
						table.SaleZoneAreaObjectId1 = 0;
						table.SaleZoneAreaObjectId2 = 0;

						DataOperationsManager.Save(provider, table, false);

                        // The global discounts are cleared, and the board number goes back to 0
                        // after the table is closed.
                        GlobalVars.GlobalDiscountValue = 0;
                        GlobalVars.GlobalDiscountPercentage = 0;
                        SetTotalValue(Language.Translate(12292), 15, dbContext);
                        mainWindow.SetBoardNumber(0, false, true);
                    }
                }
                else
                {
                    MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, Language.Translate(57));
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        /// <summary>
        /// The accounting report defaults to the whole previous month. Example: when run in
        /// January, AddMonths(-1) gives December of the year before, so the range is 1 to 31
        /// December, with DaysInMonth giving the last day.
        /// </summary>
        public void CONTABILIDADE()
        {
            var monthOffset = DateTime.Now.AddMonths(-1);
            var lastMonth = DateTime.Now.AddMonths(-1);
            var startDate = new DateTime(monthOffset.Year, monthOffset.Month, 1);
            var endDate = new DateTime(lastMonth.Year, lastMonth.Month, DateTime.DaysInMonth(lastMonth.Year, lastMonth.Month));

            var dtReq = new DateRequestUI(mainWindow, ReportType.Accounting, startDate, endDate);
            dtReq.ShowAll();
        }

        /// <summary>
        /// Parks the current order as a temporary order. Normally only lines not yet sent are
        /// counted, but under XDPrint every line counts.
        /// </summary>
        public void GRAVATMP(string parameter = "", bool ignoreMessages = false)
        {
            int total = documentController.CountNew;

            if (SolroMex.XDProgram == RalnoRa.License.XDProg.XDPrint)
                total = documentController.Count;

            if (total <= 0)
            {
                // With nothing to park, message 8651 is shown unless ignoreMessages is set, and
                // the order is left untouched.
                if (!ignoreMessages)
                    MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, Language.Translate(8651));

                return;
            }

            try
            {
                // APAGAT runs only after a successful save, so a failed save keeps the lines on
                // screen.
                documentController.SaveNewToTemporaryOrders();
                APAGAT();
                SetTotalValue(Language.Translate(8652), 25);
            }
            catch (Exception ex)
            {
                try
                {
                    // On a save failure the temporary orders file is deleted and the save is
                    // retried once. If the retry fails too, both failures are logged and the
                    // failure message is written.
                    File.Delete(Constant.PathXml + "TemporaryOrders.xml");
                    documentController.SaveNewToTemporaryOrders();
                    APAGAT();
                    SetTotalValue(Language.Translate(8652), 25);
                    return;
                }
                catch (Exception ex2)
                {
                    Log.Write(ex2);
                }

                // If the retry also fails, the first failure is logged after the retry's, and
                // message 8653 replaces the total display.
                Log.Write(ex);
                SetTotalValue(Language.Translate(8653), 25);
            }
        }

        /// <summary>
        /// Brings a temporary order back onto the current board. The restore is refused while the
        /// terminal's TmpDocumentsBodys table still has records.
        /// </summary>
        public void REPOEMTMP(string parameter = "")
        {
            try
            {
                if (DocumentBodyBO.GetInstance().VerifyRecordsOnTable("TmpDocumentsBodys" + IniFile.Terminal))
                {
                    // Which refusal message appears depends on whether ApplicationName equals the
                    // brand's product prefix plus "Pos", or "XDPos" when no brand is set: 8664
                    // when it matches, 8650 when it does not.
                    if (!Constant.ApplicationName.Equals(Branding.CurrentBrand == null ? "XDPos" : Branding.CurrentBrand.ProductPrefix + "Pos"))
                    {
                        MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, Language.Translate(8650));
                    }
                    else
                    {
                        MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, Language.Translate(8664));
                    }
                }
                else
                {
                    // Except under XDPrint, a board must be open, because the order is loaded onto
                    // GlobalVars.GlobalBoardNumber.
                    if (GlobalVars.GlobalBoardNumber <= 0 && SolroMex.XDProgram != RalnoRa.License.XDProg.XDPrint)
                    {
                        MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(2003));
                        return;
                    }

                    TmpFilesUI tmpUI = new TmpFilesUI(mainWindow, Language.Translate(8659));
                    tmpUI.Modal = true;

                    if (tmpUI.Run() == -3)
                    {
                        // Discounts are zeroed before loading. A nonzero percentage afterwards can
                        // only come from the load or the customer change, and only then is
                        // UpdateDiscounts run.
                        GlobalVars.GlobalDiscountPercentage = 0;
                        GlobalVars.GlobalDiscountValue = 0;

                        documentController.LoadNewFromTemporaryOrders(tmpUI.SelectedTmpBody.Uid, GlobalVars.GlobalBoardNumber);

                        // The parked order's customer key is restored as the current customer.
                        MainWindow.SetCustomer(tmpUI.SelectedTmpBody.CustomerKeyId);

                        mainWindow.SetStartRequest(true);

                        dataGridListView.ModifyList(documentController.GetList());

                        MoveTableHeaders();

                        if (GlobalVars.GlobalDiscountPercentage != 0)
                        {
                            UpdateDiscounts(GlobalVars.GlobalBoardNumber, Db.CurrentDatabase);
                        }

                        // The grid information is refreshed after any discounts have been applied.
                        UpdateGridInformation(true);
                    }
                }
            }
            catch (Exception ex)
            {
                SetTotalValue(Language.Translate(8653), 25);
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Closes the shift (the shift button): the shift's report, printed even when it had no
        /// documents, and the terminal's shift counter moved on (FDIA with TipoFecho.Shift). A silent
        /// close asks for no logged-in employee and prints no empty report.
        /// </summary>
        public void TURNO(bool silent)
        {
            FDIA(Db.CurrentDatabase.Clone(), TipoFecho.Shift, !silent, !silent);
        }

        /// <summary>
        /// The partial report of a shift (the shift report button): the shift given, or the current
        /// one for 0, without closing it.
        /// </summary>
        public void CTURNO_CARTAO(int shift)
        {
            CDIA(Db.CurrentDatabase.Clone(), TipoFecho.Fecho_Parcial_Turno, shift);
        }

        /// <summary>
        /// Moves the configured shift counter forward by one and saves the terminal's configuration
        /// record through the context given.
        /// </summary>
        public void FTURNO(DbUniversal dbContext)
        {
            XConfigMemoryHelper xconfigProvider = new XConfigMemoryHelper(dbContext);
            XConfigBE xconfig = xconfigProvider.Get(IniFile.ConfigID);

            xconfig.Shift += 1;
            xconfigProvider.Save(xconfig, false);
        }

        /// <summary>
        /// Sets the configured shift counter back to 1 for the terminal's configuration record.
        /// </summary>
        public void ResetShift(DbUniversal dbContext)
        {
            XConfigMemoryHelper xconfigProvider = new XConfigMemoryHelper(dbContext);
            XConfigBE xconfig = xconfigProvider.Get(IniFile.ConfigID);

            xconfig.Shift = 1;
            xconfigProvider.Save(xconfig, false);
        }

        /// <summary>
        /// Toggles price-change mode. Switching it on takes an optional price number: 1 to 5
        /// selects that price, an empty parameter stores -1, and anything else is an error.
        /// </summary>
        public void ALTERPRECO(string parameter)
        {
            int price = -1;
            try
            {
                if (GlobalVars.GlobalUpdatePrice)
                {
                    GlobalVars.GlobalUpdatePrice = false;
                    SetTotalValue(Language.Translate(933).ToUpper() + " OFF", 22);
                }
                else
                {
                    bool error = false;

                    if (Int32.TryParse(parameter, out price))
                    {
                        // Example: "7" or "abc" shows error 44656, stores -1 in
                        // priceNumberToChange and leaves the mode off. "3" turns the mode on with
                        // price number 3.
                        if (price > 5 || price < 1)
                            error = true;
                    }
                    else if (parameter.Equals(""))
                        price = -1;
                    else
                    {
                        error = true;
                    }

                    if (error)
                    {
                        MessageDG.ShowError(mainWindow, "", Language.Translate(44656));
                        priceNumberToChange = -1;
                    }
                    else
                    {
                        GlobalVars.GlobalUpdatePrice = true;
                        priceNumberToChange = price;
                        SetTotalValue(Language.Translate(933).ToUpper() + " ON", 22);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Uses the price number stored by ALTERPRECO. On Accept (-3), the dialog's value becomes
        /// the global price.
        /// </summary>
        public void ALTERPRECO_WINDOW(Window window, ItemBE itemBE, int boardNumber)
        {
            try
            {
                AlterPriceItemUI frmAlterPrice = new AlterPriceItemUI(window, itemBE, boardNumber, priceNumberToChange);
                if (frmAlterPrice.Run() == -3)
                {
                    GlobalVars.SetGlobalPrice(frmAlterPrice.Value);
                }
            }
            catch (Exception ex)
            {
                MessageDG.ShowInfo(null, Constant.ApplicationName, ex.Message);
                Log.Write(ex.Message);
            }
        }

        /// <summary>
        /// Annuls a document with no edit mode. It only passes DocumentEdit.None to the overload
        /// below.
        /// </summary>
        public void ANULADOC(DocumentHeaderBE selectedDoc = null, Window parent = null, DbUniversal dbContext = null)
        {
            ANULADOC(DocumentEdit.None, selectedDoc, parent, dbContext);
        }

        public void ANULADOC(DocumentEdit editDoc, DocumentHeaderBE selectedDoc = null, Window parent = null, DbUniversal dbContext = null)
        {
            // In re-edit mode, no dialog opens. The re-edited zone object's rows are deleted from
            // TmpDocumentsTables, the order is cleared, message 13559 is shown and the series
            // display is refreshed, all on one database context, cloned if none was passed.
            if (MainWindow.GlobalReEditDocumentTypeId > 0)
            {
                if (dbContext == null)
                    dbContext = Db.CurrentDatabase.Clone();

                dbContext.ExecuteCommand("delete from TmpDocumentsTables where SaleZoneAreaObjectId = " + MainWindow.GlobalReEditSaleZoneAreaObjectId + ";");
                APAGAT(false, false, dbContext);
                SetTotalValue(Language.Translate(13559), 12, dbContext);
                SetDisplayTypeSerie(GlobalVars.GlobalBoardNumber, GlobalVars.GlobalEmployeeNumber, dbContext);
                return;
            }

           
            try
            {
                CancelDocumentsUI cancelUI;
                // The cancel dialog is owned by parent when one is given, and by the main window
                // otherwise.
                if (parent != null)
                {
                    cancelUI = new CancelDocumentsUI("", parent, DialogFlags.DestroyWithParent, editDoc, selectedDoc);
                }
                else
                {
                    cancelUI = new CancelDocumentsUI("", mainWindow, DialogFlags.DestroyWithParent, editDoc, selectedDoc);
                }
                cancelUI.Modal = true;
            }
            catch (Exception ex)
            {
                // A failure to build the dialog shows error 2083 under title 2081 and logs the
                // exception.
                MessageDG.ShowError(mainWindow, Language.Translate(2081), Language.Translate(2083));
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Deletes a parked temporary order chosen in a dialog. As with restoring, this is refused
        /// while the terminal's TmpDocumentsBodys table has records.
        /// </summary>
        public void DELTMP()
        {
            try
            {
                if (DocumentBodyBO.GetInstance().VerifyRecordsOnTable("TmpDocumentsBodys" + IniFile.Terminal))
                {
                    MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, Language.Translate(8650));
                }
                else
                {
                    TmpFilesUI tmpUI = new TmpFilesUI(mainWindow, Language.Translate(8660));
                    tmpUI.Modal = true;

                    // The order is removed only when the dialog returns Accept and a temporary
                    // order is actually selected.
                    if (tmpUI.Run() == -3 && tmpUI.SelectedTmpBody != null)
                        documentController.RemoveTemporaryOrder(tmpUI.SelectedTmpBody.Uid);
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }
    }
}
