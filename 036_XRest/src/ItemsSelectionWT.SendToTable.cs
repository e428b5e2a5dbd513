/*
 * Sends one table's (board's) pending order lines from the terminal's temporary bodies table into
 * the shared TmpDocumentsTables rows, then updates the board's status and total, sends the lines
 * to kitchen displays and printers, and resets the order screen. ENVIA first refuses to run in
 * consultation mode, when the document counter fails its checksum, or while a sale is being
 * re-edited. If nothing is pending, it only recomputes and saves the board. Otherwise it reads
 * per-line rows from DocumentBodyProvider.ENVIA and, for each row, builds the new, existing and
 * deleted line objects and applies the quantity changes, splitting rows by the sign of their new
 * quantity into two DataTables that feed the kitchen and print calls. MainWindow.ENVIA_FLAG and
 * flagEnvia mark a send in progress and are cleared in the finally block. Calls from an external
 * device or with fromFCONTA skip the screen updates, and external-device calls rethrow errors
 * instead of showing dialogs.
 */
using System;
using System.Linq;
using System.Web;
using System.Data;

using Gtk;
using Gdk;

using MySql.Data;
using MySql.Data.MySqlClient;

using RalnoRa.Data;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.License;
using RalnoRa.Entities;
using RalnoRa.Business;
using RalnoRa.Data.Providers;
using RalnoRa.PosDevices;



using Mono.Unix;
using Mono.Unix.Native;

using NLog;

namespace XRest
{
    public partial class ItemsSelectionWT : BinContainer
    {
        /// <summary>
        /// The reserved page numbers (1000 to 1100) the order screen checks: the page the sale starts
        /// on (1001, reloaded to reset the screen) and the family charge page (1003).
        /// </summary>
        private enum Pages
        {
            /// <summary>
            /// Compared with pageNumber after a send to decide whether the screen leaves the order
            /// page for the initial page or the tables.
            /// </summary>
            ItemSelectionWT = 1001,
            /// <summary>
            /// Checked against GlobalInitialPageNumber so print error dialogs are owned by famiXDG
            /// instead of the main window.
            /// </summary>
            FamixChargePage = 1003
        }

        #region Methods

        /// <summary>
        /// Sends board boardNumber's pending lines on behalf of employeeNumber. xconf may be null,
        /// in which case it is loaded for IniFile.ConfigID. deliveryPrint is only passed through to
        /// the kitchen and print calls. Returns without sending in consultation mode, on a failed
        /// counter checksum or during an active re-edit. For an external device the checksum
        /// failure throws LicenseMismatchException, and errors inside the send are rethrown, so
        /// such callers must catch them.
        /// </summary>
        public void ENVIA(DbUniversal dbContext, int boardNumber, int employeeNumber, Boolean fromFCONTA, Boolean fromExternalDevice, int terminal, XConfigBE xconf, DeliveryPrintBE deliveryPrint = null)
        {
            // Set once rows have been written to TmpDocumentsTables for an external device, so the
            // catch block knows it must remove that terminal's pending lines and complement rows
            // for the board.
            Boolean sentToTmpDocumentsTablesAsExternalDevice = false;

            // The auto-send timer is stopped before any check, and this method never restarts it.
            MainWindow.StopAutoSendTimer();

            // In consultation mode nothing is written: the message is shown even for
            // external-device calls, and the method returns without throwing.
            if (GlobalVars.ConsultationMode)
            {
                MessageDG.ShowError(this.mainWindow, Constant.ApplicationName, SolroMex.GetConsultationModeMessage());

                return;
            }

            // Checks the stored document counter against its checksum (SHA1, as the counters are
            // written) before anything is written. A counter with no checksum is let through.
            XConfigDocumentsCountersBE xCounter = new DocumentCounterProvider(dbContext).GetForLicenseValidation();

            if (xCounter is not null && !string.IsNullOrEmpty(xCounter.CheckSum))
            {
                // The hashed text is DocumentId, Counter and SerieId joined with no separator,
                // followed by SolroMex.ClientVat. For example, document 3, counter 120 and serie 1
                // give "31201" followed by the VAT number.
                if (!Hash.CheckHash(xCounter.DocumentId.ToString() + xCounter.Counter.ToString() + xCounter.SerieId.ToString() + SolroMex.ClientVat, xCounter.CheckSum, Hash.HashType.SHA1, System.Text.Encoding.UTF8))
                {
                    // Interactive callers get a dialog and a plain return, while an external
                    // device gets an exception so its caller sees the refusal.
                    if (!fromExternalDevice)
                    {
                        MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(33791));

                        return;
                    }

                    throw new LicenseMismatchException(Language.Translate(33791));
                }
            }

            // While a sale is being re-edited on the main window (GlobalReEditSaleZoneAreaObjectId
            // above 0), an interactive send is refused. External-device and fromFCONTA calls are
            // not blocked by this check.
            if (!fromExternalDevice && !fromFCONTA && MainWindow.GlobalReEditSaleZoneAreaObjectId > 0)
            {
                MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(13560));
                return;
            }

            Logger.Debug("{Method}: tableID:{tableID}.", nameof(ENVIA), boardNumber);

            // When the caller passes no configuration, it is read through XConfigMemoryHelper for
            // the terminal's IniFile.ConfigID. xconf is later passed by ref to
            // DocumentBodyProvider.ENVIA, which may replace it.
            if (xconf is null)
            {
                XConfigMemoryHelper xConfigHelper = new XConfigMemoryHelper(dbContext);
                xconf = xConfigHelper.Get(IniFile.ConfigID);
            }

            // The session auto-close check runs with the resolved configuration before anything is
            // sent. ENVIA_FLAG is then raised and stays true until the end of the try block, the
            // catch block or the finally block.
            AutoCloseSessionManager.AutoCloseSession(dbContext, xconf, Function.DeleteKitchenMessages);
            MainWindow.ENVIA_FLAG = true;

            if (!fromExternalDevice && !fromFCONTA)
            {
                if (!GlobalVars.GlobalCardSystem || GlobalVars.GlobalCardSystemIgnore)
                {
                    // The total field shows a translated text while sending, unless a card system
                    // is active and not being ignored for this send.
                    this.SetTotalValue(Language.Translate(12232).ToUpper(), 25, dbContext);
                }

                SetSubTotalAndServices(0, false, dbContext);

                // Pending GTK events are drained so the total and subtotal changes are painted
                // before the blocking database work starts.
                while (Application.EventsPending())
                {
                    Application.RunIteration();
                }
            }

            // flagEnvia is cleared only through Application.Invoke in the catch and finally
            // blocks, so it is reset later on the GTK main loop, not at the moment the method
            // exits.
            flagEnvia = true;

            // boBO handles document lines and table totals, and boBO1 reads board records. Boards
            // are saved through szaoProvider in the send branch, but through the field
            // _szaoProvider in the empty-table branch.
            DocumentBodyBO boBO = new DocumentBodyBO(dbContext);
            DataTable dt, dtdeleted, dtnotdeleted;
            SaleZoneAreaObjectBO boBO1 = new SaleZoneAreaObjectBO(dbContext);
            SaleZoneAreaObjectProvider szaoProvider = new SaleZoneAreaObjectProvider(dbContext);

            try
            {
                SalesDocumentProvider prov = new SalesDocumentProvider(dbContext);

                // Everything below runs only when ValidateBoardEmployeeException accepts the board
                // and employee. Otherwise control goes straight to the end of the try block with
                // nothing sent.
                if (ValidateBoardEmployeeException(boardNumber, employeeNumber))
                {
                    Logger.Debug("{Method}: tableID:{tableID}. Inside main block.", nameof(ENVIA), boardNumber);

                    if (!fromExternalDevice && !fromFCONTA)
                    {
                        // The table arrow and start-request state belong to the screen, so they
                        // are cleared only for interactive sends.
                        ClearTableArrow();
                        mainWindow.SetStartRequest(false);
                    }

                    int countDocument = 0;

                    // countDocument is the number of pending lines for this board in the
                    // terminal's own table, named TmpDocumentsBodys plus IniFile.Terminal (for
                    // example TmpDocumentsBodys3 for terminal 3). For fromFCONTA it is forced to
                    // 1, so that path always takes the send branch even with nothing pending.
                    if (!fromFCONTA)
                    {
                        countDocument = boBO.CountTableDocuments("TmpDocumentsBodys" + IniFile.Terminal, boardNumber);
                    }
                    else
                    {
                        countDocument = 1;
                    }

                    // The customer defaults to the one on screen. When an external device sends
                    // for a board other than the one open on screen, the board's stored customer
                    // is used instead, or an empty key if the board has no record.
                    string codCustomer = GlobalVars.GlobalCustomer.KeyId;
                    if (fromExternalDevice && GlobalVars.GlobalBoardNumber != boardNumber)
                    {
                        SaleZoneAreaObjectBE z = boBO1.DbSelect(boardNumber);
                        codCustomer = z is not null ? z.CustomerKeyId : "";
                    }

                    // With no pending lines nothing is sent: the board record is recomputed and
                    // saved with a new status and total, and the screen is reset.
                    if (countDocument == 0)
                    {
                        // A board with no stored record is built in memory with only its Id so it
                        // can still be saved.
                        SaleZoneAreaObjectBE szao = boBO1.DbSelect(boardNumber);

                        if (szao is null)
                        {
                            szao = new SaleZoneAreaObjectBE();

                            szao.Id = boardNumber;
                        }

                        // The total is recomputed from the table's lines with discounts, honouring
                        // the board's ServiceTxCanceled flag.
                        szao.Total = boBO.GetTableTotalWithDiscounts(szao.Id, false, szao.ServiceTxCanceled);

                        if (boBO.CountTableDocuments("TmpDocumentsTables", szao.Id) <= 0) // Fechou a mesa sem ter nenhum pedido, liberando a mesa
                        {
                            //Set open tables only if you has table service sell
                            SeriesDiscountBE seriesDiscountBE = new TableManager(dbContext).GetSeriesDiscountForTable(szao.Id);

                            // With no series found, or a series reserved to tables, the board is
                            // freed: total zero, status Available and both linked object ids
                            // cleared. A series not reserved to tables leaves the board WithSales,
                            // and a Disabled board keeps its status in both cases.
                            if (seriesDiscountBE is null || seriesDiscountBE.ReservedToTables)
                            {
                                szao.Total = 0.00M;
                                szao.Status = (int)BoardStatus.Available;
                                szao.SaleZoneAreaObjectId1 = 0;
                                szao.SaleZoneAreaObjectId2 = 0;
                            }
                            else if (szao.Status != (int)BoardStatus.Disabled)
                            {
                                szao.Status = (int)BoardStatus.WithSales;
                            }
                        }
                        else if (szao.Status != (int)BoardStatus.Disabled)
                        {
                            // The table still holds lines, so it stays WithSales unless it was
                            // disabled.
                            szao.Status = (int)BoardStatus.WithSales;
                        }

                        // Saved through the _szaoProvider field, not through the local
                        // szaoProvider created above.
                        DataOperationsManager.Save(_szaoProvider, szao);

                        // Running totals and the global discount are reset here for every caller,
                        // including external devices.
                        totalPriceValue = 0.00M;
                        totalTaxesValue = 0.00M;
                        GlobalVars.GlobalDiscountPercentage = 0.00M;
                        GlobalVars.GlobalDiscountValue = 0.00M;

                        if (!fromExternalDevice && !fromFCONTA)
                        {
                            // The displayed total becomes zero minus any non-fiscal advance held
                            // by documentController.
                            SetTotalValue(totalPriceValue - documentController.TotalNonFiscalAdvance);

                            // The screen moves to the terminal's default board; when
                            // DefaultObjectId is 0 this selects board 0.
                            mainWindow.SetBoardNumber(IniFile.TerminalConfiguration.DefaultObjectId, false, true, dbContext);

                            if (!GlobalVars.GlobalFixedEmployee) // Se nao tem funcionario fixo na configuracao do standpos, vai para o funcionario principal ao fechar a conta (standpos padrao)
                            {
                                // SingleOrDefault yields null when no employee has DefaultUserId
                                // and throws if more than one matches. The result is passed to
                                // SetEmployee as is.
                                var user = GlobalVars.GlobalListEmployee.SingleOrDefault(x => x.Id == IniFile.TerminalConfiguration.DefaultUserId);
                                mainWindow.SetEmployee(user, true, false, false, false, true, false, null);
                            }

                            // A default board has its grand values cleared and its lines reloaded.
                            // With no default board, a terminal configured to start with tables
                            // shows the tables screen.
                            if (IniFile.TerminalConfiguration.DefaultObjectId != 0)
                            {
                                documentController.ClearGrandValues();
                                GetBoardRequests(IniFile.TerminalConfiguration.DefaultObjectId, false, dbContext);
                            }
                            else if (IniFile.TerminalConfiguration.StartWithTables && !fromFCONTA) // Se tem configuracao padrao sem mesa, mas o standpos inicializa com mesas. Permanece na tela de mesas quando um pedido e enviado.
                            {
                                OpenTables();
                            }
                        }
                    }
                    else
                    {
                        // DocumentBodyProvider.ENVIA returns one row per line. The columns read
                        // below hold the new values (new*), an existing table line (ex*, used when
                        // HasExistent) and a previously deleted line (del*, used when HasDeleted).
                        DocumentBodyProvider validateProvider = new DocumentBodyProvider(dbContext);
                        DocumentBodyBE body = new DocumentBodyBE();

                        dt = validateProvider.ENVIA(boardNumber, employeeNumber, codCustomer, ref xconf, terminal);

                        // Clone copies only the schema, so both tables start empty and are filled
                        // row by row according to the sign of NewQuantity.
                        dtdeleted = dt.Clone();
                        dtnotdeleted = dt.Clone();

                        // Each row is applied in this order: first the deleted-line update, then
                        // the negative-quantity record, then the existing-line update or the
                        // removal of a mistaken negative line, then classification into dtdeleted
                        // or dtnotdeleted, and last the insert of a brand-new line.
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            // GroupOnOrders is read here as a boolean and again below as an
                            // integer for the negative-line cleanup.
                            Boolean hasExistent = DbUtil.GetBoolean(dt.Rows[i]["HasExistent"]);
                            Boolean hasDeleted = DbUtil.GetBoolean(dt.Rows[i]["HasDeleted"]);
                            Boolean groupOrder = DbUtil.GetBoolean(dt.Rows[i]["GroupOnOrders"]);

                            // Fresh objects are made for every row, so deleted and existent keep
                            // default values when their flags are false.
                            body = new DocumentBodyBE();
                            DocumentBodyBE deleted = new DocumentBodyBE();
                            DocumentBodyBE existent = new DocumentBodyBE();

                            // Integer and date fields are converted from the cell text, so an
                            // empty or non-numeric value throws and ends the whole send in the
                            // catch block. CreationDate is set from SessionDate here and replaced
                            // later if the line is recorded as deleted.
                            body.Id = Convert.ToInt32(dt.Rows[i]["newId"].ToString());
                            body.Session = Convert.ToInt32(dt.Rows[i]["Session"].ToString());
                            body.Shift = Convert.ToInt32(dt.Rows[i]["Shift"].ToString());
                            body.SaleZoneAreaObjectId = Convert.ToInt32(dt.Rows[i]["SaleZoneAreaObjectId"].ToString());
                            body.IdShop = IniFile.TerminalConfiguration.IdShop;
                            body.OriginWarehouse = IniFile.TerminalConfiguration.DefaultWarehouseId;
                            body.SerieId = Convert.ToInt32(dt.Rows[i]["SerieId"].ToString());
                            body.Terminal = Convert.ToInt32(dt.Rows[i]["Terminal"].ToString());
                            body.NumDocCX = Convert.ToInt32(dt.Rows[i]["NumDocCX"].ToString());
                            body.Number = Convert.ToInt32(dt.Rows[i]["Number"].ToString());
                            body.OrderNumber = Convert.ToInt32(dt.Rows[i]["OrderNumber"].ToString());
                            body.SessionDate = Convert.ToDateTime(dt.Rows[i]["SessionDate"].ToString());
                            body.CreationUserId = Convert.ToInt32(dt.Rows[i]["CreationUserId"].ToString());
                            body.CreationDate = Convert.ToDateTime(dt.Rows[i]["SessionDate"].ToString());
                            body.SortNumber = Convert.ToInt32(dt.Rows[i]["SortNumber"].ToString());
                            body.SortLevel = Convert.ToInt32(dt.Rows[i]["SortLevel"].ToString());
                            body.EntityKeyId = Convert.ToString(dt.Rows[i]["EntityKeyId"].ToString());
                            body.ItemKeyId = Convert.ToString(dt.Rows[i]["ItemKeyId"].ToString());
                            body.ItemGroupId = Convert.ToInt32(dt.Rows[i]["ItemGroupId"].ToString());
                            body.ItemDescription = Convert.ToString(dt.Rows[i]["ItemDescription"].ToString());
                            body.ItemType = Convert.ToInt32(dt.Rows[i]["ItemType"].ToString());
                            // Quantities and money values go through StringUtils.StringToDecimal.
                            // The new line takes newQuantity and the new* totals, while prices,
                            // taxes and discounts are shared with the other two line objects.
                            body.Quantity = StringUtils.StringToDecimal(dt.Rows[i]["newQuantity"].ToString());
                            body.RetailPrice = StringUtils.StringToDecimal(dt.Rows[i]["RetailPrice"].ToString());
                            body.TaxId = Convert.ToInt32(dt.Rows[i]["TaxId"].ToString());
                            body.TaxValue = StringUtils.StringToDecimal(dt.Rows[i]["TaxValue"].ToString());
                            body.SecondTaxId = Convert.ToInt32(dt.Rows[i]["SecondTaxId"].ToString());
                            body.SecondTaxValue = StringUtils.StringToDecimal(dt.Rows[i]["SecondTaxValue"].ToString());
                            body.Discount = dt.Rows[i]["Discount"].ToString();
                            body.DiscountValue = StringUtils.StringToDecimal(dt.Rows[i]["DiscountValue"].ToString());
                            body.TotalIncome = StringUtils.StringToDecimal(dt.Rows[i]["newTotalIncome"].ToString());
                            body.TotalTaxes = StringUtils.StringToDecimal(dt.Rows[i]["newTotalTaxes"].ToString());
                            body.TotalDiscounts = StringUtils.StringToDecimal(dt.Rows[i]["newTotalDiscounts"].ToString());
                            body.Total = StringUtils.StringToDecimal(dt.Rows[i]["newTotal"].ToString());
                            body.ServiceTaxValue = StringUtils.StringToDecimal(dt.Rows[i]["ServiceTaxValue"].ToString());
                            body.ServiceTaxUserId = Convert.ToInt32(dt.Rows[i]["ServiceTaxUserId"].ToString());
                            body.CurrencyId = Convert.ToInt32(dt.Rows[i]["CurrencyId"].ToString());
                            body.CurrencyRate = StringUtils.StringToDecimal(dt.Rows[i]["CurrencyRate"].ToString());
                            // Guid.Parse throws on an unparsable ParentGuid, which also ends the
                            // send in the catch block.
                            body.ParentGuid = Guid.Parse(dt.Rows[i]["ParentGuid"].ToString());
                            body.LastCostPrice = StringUtils.StringToDecimal(dt.Rows[i]["LastCostPrice"].ToString());
                            body.AverageCostPrice = StringUtils.StringToDecimal(dt.Rows[i]["AverageCostPrice"].ToString());

                            // CalculateBody runs before PaymentType, Deleted, the offer mode and
                            // the remaining fields are set, so it sees their default values. The
                            // existing and deleted copies are calculated with true as the second
                            // argument.
                            boBO.CalculateBody(body, false);

                            body.PaymentType = Convert.ToInt32(dt.Rows[i]["PaymentType"].ToString());
                            body.Deleted = Convert.ToBoolean(dt.Rows[i]["newDeleted"]);
                            body.Bar = Convert.ToInt32(dt.Rows[i]["Bar"]);
                            body.ReasonsCancellation = Convert.ToInt32(dt.Rows[i]["ReasonsCancellation"]);
                            body.Observation = dt.Rows[i]["Observation"].ToString();
                            body.Commission = StringUtils.StringToDecimal(dt.Rows[i]["Commission"].ToString());

                            // IsOffer is read as text: "2" maps to FullOffer, "1" to
                            // ModifierOffer, and any other value to NoOffer.
                            string modifierOrder = dt.Rows[i]["IsOffer"].ToString();

                            if (modifierOrder == "2")
                            {
                                body.IsOffer = OfferMethod.FullOffer;
                            }
                            else if (modifierOrder == "1")
                            {
                                body.IsOffer = OfferMethod.ModifierOffer;
                            }
                            else
                            {
                                body.IsOffer = OfferMethod.NoOffer;
                            }

                            body.SortKey = Convert.ToInt32(dt.Rows[i]["SortKey"].ToString());
                            // This Guid is the key later passed to DeleteComplementItems when the
                            // line is recorded as deleted.
                            body.Guid = new Guid(dt.Rows[i]["Guid"].ToString());
                            body.TaxPointDate = Convert.ToDateTime(dt.Rows[i]["TaxPointDate"].ToString());

                            // The existing table line reuses the row's shared columns, but takes
                            // its id, creator, quantity, totals and deleted flag from the ex*
                            // columns.
                            if (hasExistent)
                            {
                                existent.Id = Convert.ToInt32(dt.Rows[i]["exId"].ToString());
                                existent.Session = Convert.ToInt32(dt.Rows[i]["Session"].ToString());
                                existent.Shift = Convert.ToInt32(dt.Rows[i]["Shift"].ToString());
                                existent.SaleZoneAreaObjectId = Convert.ToInt32(dt.Rows[i]["SaleZoneAreaObjectId"].ToString());
                                existent.IdShop = IniFile.TerminalConfiguration.IdShop;
                                existent.OriginWarehouse = IniFile.TerminalConfiguration.DefaultWarehouseId;
                                existent.SerieId = Convert.ToInt32(dt.Rows[i]["SerieId"].ToString());
                                existent.Terminal = Convert.ToInt32(dt.Rows[i]["Terminal"].ToString());
                                existent.NumDocCX = Convert.ToInt32(dt.Rows[i]["NumDocCX"].ToString());
                                existent.Number = Convert.ToInt32(dt.Rows[i]["Number"].ToString());
                                existent.OrderNumber = Convert.ToInt32(dt.Rows[i]["OrderNumber"].ToString());
                                existent.SessionDate = Convert.ToDateTime(dt.Rows[i]["SessionDate"].ToString());
                                existent.CreationUserId = Convert.ToInt32(dt.Rows[i]["exCreationUserId"].ToString());
                                existent.CreationDate = Convert.ToDateTime(dt.Rows[i]["SessionDate"].ToString());
                                existent.SortNumber = Convert.ToInt32(dt.Rows[i]["SortNumber"].ToString());
                                existent.SortLevel = Convert.ToInt32(dt.Rows[i]["SortLevel"].ToString());
                                existent.EntityKeyId = Convert.ToString(dt.Rows[i]["EntityKeyId"].ToString());
                                existent.ItemKeyId = Convert.ToString(dt.Rows[i]["ItemKeyId"].ToString());
                                existent.ItemGroupId = Convert.ToInt32(dt.Rows[i]["ItemGroupId"].ToString());
                                existent.ItemDescription = Convert.ToString(dt.Rows[i]["ItemDescription"].ToString());
                                existent.ItemType = Convert.ToInt32(dt.Rows[i]["ItemType"].ToString());
                                existent.Quantity = StringUtils.StringToDecimal(dt.Rows[i]["exQuantity"].ToString());
                                existent.RetailPrice = StringUtils.StringToDecimal(dt.Rows[i]["RetailPrice"].ToString());
                                existent.TaxId = Convert.ToInt32(dt.Rows[i]["TaxId"].ToString());
                                existent.TaxValue = StringUtils.StringToDecimal(dt.Rows[i]["TaxValue"].ToString());
                                existent.SecondTaxId = Convert.ToInt32(dt.Rows[i]["SecondTaxId"].ToString());
                                existent.SecondTaxValue = StringUtils.StringToDecimal(dt.Rows[i]["SecondTaxValue"].ToString());
                                existent.Discount = dt.Rows[i]["Discount"].ToString();
                                existent.DiscountValue = StringUtils.StringToDecimal(dt.Rows[i]["DiscountValue"].ToString());
                                existent.TotalIncome = StringUtils.StringToDecimal(dt.Rows[i]["exTotalIncome"].ToString());
                                existent.TotalTaxes = StringUtils.StringToDecimal(dt.Rows[i]["exTotalTaxes"].ToString());
                                existent.TotalDiscounts = StringUtils.StringToDecimal(dt.Rows[i]["exTotalDiscounts"].ToString());
                                existent.Total = StringUtils.StringToDecimal(dt.Rows[i]["exTotal"].ToString());
                                existent.CurrencyId = Convert.ToInt32(dt.Rows[i]["CurrencyId"].ToString());
                                existent.CurrencyRate = StringUtils.StringToDecimal(dt.Rows[i]["CurrencyRate"].ToString());

                                // As for the new line, the calculation runs before the remaining
                                // fields are filled.
                                boBO.CalculateBody(existent, true);
                                existent.PaymentType = Convert.ToInt32(dt.Rows[i]["PaymentType"].ToString());
                                existent.Deleted = Convert.ToBoolean(dt.Rows[i]["exDeleted"]);
                                existent.Bar = Convert.ToInt32(dt.Rows[i]["Bar"]);
                                existent.ReasonsCancellation = Convert.ToInt32(dt.Rows[i]["ReasonsCancellation"]);
                                existent.Observation = dt.Rows[i]["Observation"].ToString();

                                modifierOrder = dt.Rows[i]["IsOffer"].ToString();

                                if (modifierOrder == "2")
                                {
                                    existent.IsOffer = OfferMethod.FullOffer;
                                }
                                else if (modifierOrder == "1")
                                {
                                    existent.IsOffer = OfferMethod.ModifierOffer;
                                }
                                else
                                {
                                    existent.IsOffer = OfferMethod.NoOffer;
                                }

                                existent.SortKey = Convert.ToInt32(dt.Rows[i]["SortKey"].ToString());
                                existent.Guid = new Guid(dt.Rows[i]["Guid"].ToString());
                                existent.TaxPointDate = Convert.ToDateTime(dt.Rows[i]["TaxPointDate"].ToString());
                                existent.Commission = StringUtils.StringToDecimal(dt.Rows[i]["Commission"].ToString());
                                existent.LastCostPrice = StringUtils.StringToDecimal(dt.Rows[i]["LastCostPrice"].ToString());
                                existent.AverageCostPrice = StringUtils.StringToDecimal(dt.Rows[i]["AverageCostPrice"].ToString());
                            }

                            // The deleted line takes its id, quantity, totals and deleted flag
                            // from the del* columns, and its CreationDate from exOrderEntryDate.
                            if (hasDeleted)
                            {
                                deleted.Id = Convert.ToInt32(dt.Rows[i]["delId"].ToString());
                                deleted.Session = Convert.ToInt32(dt.Rows[i]["Session"].ToString());
                                deleted.Shift = Convert.ToInt32(dt.Rows[i]["Shift"].ToString());
                                deleted.SaleZoneAreaObjectId = Convert.ToInt32(dt.Rows[i]["SaleZoneAreaObjectId"].ToString());
                                deleted.OriginWarehouse = IniFile.TerminalConfiguration.DefaultWarehouseId;
                                deleted.IdShop = IniFile.TerminalConfiguration.IdShop;
                                deleted.SerieId = Convert.ToInt32(dt.Rows[i]["SerieId"].ToString());
                                deleted.Terminal = Convert.ToInt32(dt.Rows[i]["Terminal"].ToString());
                                deleted.NumDocCX = Convert.ToInt32(dt.Rows[i]["NumDocCX"].ToString());
                                deleted.Number = Convert.ToInt32(dt.Rows[i]["Number"].ToString());
                                deleted.OrderNumber = Convert.ToInt32(dt.Rows[i]["OrderNumber"].ToString());
                                deleted.SessionDate = Convert.ToDateTime(dt.Rows[i]["SessionDate"].ToString());
                                deleted.CreationUserId = Convert.ToInt32(dt.Rows[i]["CreationUserId"].ToString());
                                deleted.CreationDate = Convert.ToDateTime(dt.Rows[i]["exOrderEntryDate"].ToString());
                                deleted.SortNumber = Convert.ToInt32(dt.Rows[i]["SortNumber"].ToString());
                                deleted.SortLevel = Convert.ToInt32(dt.Rows[i]["SortLevel"].ToString());
                                deleted.EntityKeyId = Convert.ToString(dt.Rows[i]["EntityKeyId"].ToString());
                                deleted.ItemKeyId = Convert.ToString(dt.Rows[i]["ItemKeyId"].ToString());
                                deleted.ItemGroupId = Convert.ToInt32(dt.Rows[i]["ItemGroupId"].ToString());
                                deleted.ItemDescription = Convert.ToString(dt.Rows[i]["ItemDescription"].ToString());
                                deleted.ItemType = Convert.ToInt32(dt.Rows[i]["ItemType"].ToString());
                                deleted.Quantity = StringUtils.StringToDecimal(dt.Rows[i]["delQuantity"].ToString());
                                deleted.RetailPrice = StringUtils.StringToDecimal(dt.Rows[i]["RetailPrice"].ToString());
                                deleted.TaxId = Convert.ToInt32(dt.Rows[i]["TaxId"].ToString());
                                deleted.TaxValue = StringUtils.StringToDecimal(dt.Rows[i]["TaxValue"].ToString());
                                deleted.SecondTaxId = Convert.ToInt32(dt.Rows[i]["SecondTaxId"].ToString());
                                deleted.SecondTaxValue = StringUtils.StringToDecimal(dt.Rows[i]["SecondTaxValue"].ToString());
                                deleted.Discount = dt.Rows[i]["Discount"].ToString();
                                deleted.DiscountValue = StringUtils.StringToDecimal(dt.Rows[i]["DiscountValue"].ToString());
                                deleted.TotalIncome = StringUtils.StringToDecimal(dt.Rows[i]["delTotalIncome"].ToString());
                                deleted.TotalTaxes = StringUtils.StringToDecimal(dt.Rows[i]["delTotalTaxes"].ToString());
                                deleted.TotalDiscounts = StringUtils.StringToDecimal(dt.Rows[i]["delTotalDiscounts"].ToString());
                                deleted.Total = StringUtils.StringToDecimal(dt.Rows[i]["delTotal"].ToString());
                                deleted.CurrencyId = Convert.ToInt32(dt.Rows[i]["CurrencyId"].ToString());
                                deleted.CurrencyRate = StringUtils.StringToDecimal(dt.Rows[i]["CurrencyRate"].ToString());

                                boBO.CalculateBody(deleted, true);
                                deleted.PaymentType = Convert.ToInt32(dt.Rows[i]["PaymentType"].ToString());
                                deleted.Deleted = Convert.ToBoolean(dt.Rows[i]["delDeleted"]);
                                deleted.Bar = Convert.ToInt32(dt.Rows[i]["Bar"]);
                                deleted.ReasonsCancellation = Convert.ToInt32(dt.Rows[i]["ReasonsCancellation"]);
                                deleted.Observation = dt.Rows[i]["Observation"].ToString();

                                modifierOrder = dt.Rows[i]["IsOffer"].ToString();

                                if (modifierOrder == "2")
                                {
                                    deleted.IsOffer = OfferMethod.FullOffer;
                                }
                                else if (modifierOrder == "1")
                                {
                                    deleted.IsOffer = OfferMethod.ModifierOffer;
                                }
                                else
                                {
                                    deleted.IsOffer = OfferMethod.NoOffer;
                                }

                                deleted.SortKey = Convert.ToInt32(dt.Rows[i]["SortKey"].ToString());
                                deleted.Guid = new Guid(dt.Rows[i]["Guid"].ToString());
                                deleted.TaxPointDate = Convert.ToDateTime(dt.Rows[i]["TaxPointDate"].ToString());
                                deleted.Commission = StringUtils.StringToDecimal(dt.Rows[i]["Commission"].ToString());
                            }

                            // A previously deleted line absorbs the new quantity only when the
                            // table line also exists; for example, 2 plus 1 gives 3, which is
                            // recalculated and written back. Without an existing line, hasDeleted
                            // is reset to false, so the negative-line cleanup and the final insert
                            // below can still apply to this row.
                            if (hasDeleted) // updatebody deleted
                            {
                                if (hasExistent)
                                {
                                    deleted.Quantity = deleted.Quantity + body.Quantity; // body here is the new body
                                    boBO.CalculateBody(deleted, true);
                                    boBO.UpdateDocumentsBodysDeleted(deleted);
                                }
                                else
                                {
                                    hasDeleted = false; // Para o codigo de baixo nao cair na condição de update total pois no envia passado foi feito o cancelamento do item
                                }
                            }
                            else if (body.Quantity < 0 && hasExistent || body.Quantity < 0) // Adiciona linha de quantidade negativa em documentsBodysDeleted envia a cima do zero
                            {
                                // A negative new quantity with no deleted record is written to
                                // DocumentsBodysDeleted. It carries the original entry date, a
                                // deletion time built from the session date plus the current clock
                                // time, and the sending employee as closer. DeleteComplementItems
                                // then removes that line's complement items by its Guid.
                                body.CreationDate = Convert.ToDateTime(dt.Rows[i]["exOrderEntryDate"].ToString());
                                body.DeletedDate = Convert.ToDateTime(string.Format("{0:yyyy-MM-dd} {1:HH: mm:ss}", xconf.SessionDate, DateTime.Now));
                                body.CloseUserId = employeeNumber;

                                prov.DocumentBodyInsert(body, "DocumentsBodysDeleted");

                                DeleteComplementItems(prov, boardNumber, body.Guid);
                            }

                            // The existing table line is updated in place with the summed
                            // quantity. For example, existing 3 plus new -1 leaves 2, with the
                            // totals recalculated by CalculateBody.
                            if (hasExistent)
                            {
                                existent.Quantity = existent.Quantity + body.Quantity; // body here is the new body
                                boBO.CalculateBody(existent, true);

                                // Decimals are formatted with the current culture and any comma is
                                // replaced by a dot, so 12,50 becomes 12.50 in the SQL. The same
                                // command then deletes every TmpDocumentsTables row whose quantity
                                // is zero or below, so a line reduced to 0 disappears.
                                string qry = "update TmpDocumentsTables Set Quantity = " + existent.Quantity.ToString().Replace(",", ".") + ", " +
                                             "TotalIncome = " + existent.TotalIncome.ToString().Replace(",", ".") + ", " +
                                             "TotalTaxes = " + existent.TotalTaxes.ToString().Replace(",", ".") + ", " +
                                             "TotalDiscounts = " + existent.TotalDiscounts.ToString().Replace(",", ".") + ", " +
                                             "Total = " + existent.Total.ToString().Replace(",", ".") + ", " +
                                             "TotalAmount = " + existent.TotalAmount.ToString().Replace(",", ".") + ", " +
                                             "TotalNetAmount = " + existent.TotalNetAmount.ToString().Replace(",", ".") + ", " +
                                             "TotalTaxAmount = " + existent.TotalTaxAmount.ToString().Replace(",", ".") + ", " +
                                             "HeaderDiscountAmount = " + existent.HeaderDiscountAmount.ToString().Replace(",", ".") + " " +

                                             "Where Id = " + existent.Id.ToString()
                                             + ";Delete from TmpDocumentsTables where Quantity <= 0; ";

                                // When ExecuteCommand returns 0 and the new quantity is positive,
                                // the line is inserted as a new table line instead.
                                if (dbContext.ExecuteCommand(qry) == 0 && body.Quantity > 0)
                                {
                                    prov.DocumentBodyInsert(body, "TmpDocumentsTables");
                                }
                            }
                            else if (!hasDeleted && Convert.ToInt32(dt.Rows[i]["GroupOnOrders"].ToString()) == 0 && body.Quantity < 0) // Envia > 0 e o pedido foi colocado por engano e a quantidade estah negativa. Apaga o pedido do TmpDocumentsBodys e TmpDocumentsTables se agrupados nao funciona
                            {
                                // A negative line with no existing or deleted record, on an item
                                // not grouped on orders, is matched against a positive line with
                                // the same board, item, absolute quantity and absolute price. The
                                // terminal's pending table is searched first; a match there is
                                // deleted and the row is skipped entirely. Otherwise the first
                                // match in TmpDocumentsTables is deleted and the row continues.
                                string qry = "select id from <<TABLE>> where " +
                                             "	SalezoneAreaObjectId = <<SZAO>> and " +
                                             "	ItemKeyId = '<<KEYID>>' and " +
                                             "	Quantity = <<QUANTITY>> and " +
                                             "	RetailPrice = <<RETAILPRICE>> LIMIT 1; ";

                                qry = qry.Replace("<<SZAO>>", body.SaleZoneAreaObjectId.ToString());
                                // Single quotes in the item key are doubled so the key stays
                                // inside the SQL literal.
                                qry = qry.Replace("<<KEYID>>", body.ItemKeyId.Replace("'", "''"));
                                // Math.Abs turns, for example, -2 into 2 so the search finds the
                                // positive line with the same quantity and price.
                                qry = qry.Replace("<<QUANTITY>>", Math.Abs(body.Quantity).ToString().Replace(",", "."));
                                qry = qry.Replace("<<RETAILPRICE>>", Math.Abs(body.RetailPrice).ToString().Replace(",", "."));

                                string qry1 = qry;
                                // The same query text is aimed at two tables: qry1 at the
                                // terminal's pending table and qry at TmpDocumentsTables.
                                qry1 = qry1.Replace("<<TABLE>>", "TmpDocumentsBodys" + IniFile.Terminal);

                                qry = qry.Replace("<<TABLE>>", "TmpDocumentsTables");

                                DataRow dr = dbContext.GetDataRow(qry1);

                                if (dr is not null)
                                {
                                    dbContext.ExecuteCommand("delete from TmpDocumentsBodys" + IniFile.Terminal + " where id = " + dr[0].ToString());
                                    // continue skips the import into dtdeleted or dtnotdeleted and
                                    // the final insert, so this row is not sent to kitchens or
                                    // printers.
                                    continue;
                                }

                                dr = dbContext.GetDataRow(qry);

                                if (dr is not null)
                                {
                                    dbContext.ExecuteCommand("delete from TmpDocumentsTables where id = " + dr[0].ToString());
                                }
                            }

                            // A negative NewQuantity flags the row Deleted and imports it into
                            // dtdeleted; zero or positive goes to dtnotdeleted. ImportRow copies
                            // the row into the cloned schema.
                            if (StringUtils.StringToDecimal(dt.Rows[i]["NewQuantity"]) < 0)
                            {
                                dt.Rows[i]["Deleted"] = true;

                                dtdeleted.ImportRow(dt.Rows[i]);
                            }
                            else
                            {
                                dt.Rows[i]["Deleted"] = false;

                                dtnotdeleted.ImportRow(dt.Rows[i]);
                            }

                            // A row with neither an existing nor a deleted line is inserted as a
                            // new table line when its item groups on orders or its quantity,
                            // rounded to 6 places, is above zero. For example, 0.0000004 rounds to
                            // 0 and is not inserted.
                            if ((!hasExistent) && (!hasDeleted))

                                if (groupOrder || Math.Round(body.Quantity, 6) > 0)
                                {
                                    prov.DocumentBodyInsert(body, "TmpDocumentsTables");
                                }
                        }

                        // From here on, a failure during an external-device send makes the catch
                        // block remove what was written for this board.
                        if (fromExternalDevice)
                        {
                            sentToTmpDocumentsTablesAsExternalDevice = true;
                        }

                        // The board record is re-read after the lines are written. It is null when
                        // the board has no stored record, which is handled further down.
                        SaleZoneAreaObjectBE boardBE = boBO1.DbSelect(boardNumber);
                        BoardStatus status = BoardStatus.WithSales;

                        // The service tax is left out of the total when the board has it
                        // cancelled, and taxes receives the tax part from the same call.
                        bool ignoreServiceTaxOption = boardBE is not null && boardBE.ServiceTxCanceled;
                        var taxes = 0M;

                        totalPriceValue = boBO.GetTableTotalWithDiscounts(boardNumber, out taxes, false, ignoreServiceTaxOption: ignoreServiceTaxOption);

                        // Only when SolroMex.XDProgram is XDProg._1REST: a board on a prepaid card
                        // series is charged directly instead of following the normal table flow.
                        if (SolroMex.XDProgram == XDProg._1REST)
                        {
                            SeriesDiscountProvider serieProvider = new SeriesDiscountProvider(dbContext);
                            SeriesDiscountBE serie;
                            // The series comes from the board's CardSerieId when that is set.
                            // Otherwise it is the last series whose StartSerie to EndSerie range
                            // contains the board number, for example board 150 in a 100 to 199
                            // series.
                            if (boardBE is not null && boardBE.CardSerieId > 0)
                            {
                                serie = serieProvider.GetAll().LastOrDefault(o => o.Id == boardBE.CardSerieId);
                            }
                            else
                            {
                                serie = serieProvider.GetAll().LastOrDefault(o => boardNumber >= o.StartSerie && boardNumber <= o.EndSerie);
                            }
                            // Verificamos se no momento do envia carregamos um cartao, caso tenhamos pagamos a conta do cartao.
                            if (serie is not null && serie.PrepaidCards && serie.SerieType != SeriesDiscountType.Tables)
                            {
                                //Debit Values, must receive totalPriceValue because in the moment of pay the values are set to 0, must be positive value, because methods handles it.
                                new CheckingAccountCardsBO(dbContext).RegisterConsumption(xconf, employeeNumber, boardNumber, totalPriceValue, fromExternalDevice);
                                //Delete all documents of this table/terminal to ser ready for next operation
                                boBO.DeleteAllDocumentsOfTerminal("TmpDocumentsBodys" + IniFile.Terminal, boardNumber, terminal);
                                // The card path prints and then returns, skipping the board save,
                                // the kitchen displays and the screen reset. The finally block
                                // still clears both flags.
                                GlobalVars.GlobalCardSystemIgnore = false;
                                try
                                {
                                    // With no delivery dialog open, printing depends on the
                                    // print-on-close settings. With one open, the delivery print
                                    // uses only the non-deleted lines and the delivery customer.
                                    if (DeliveryModuleDG is null)
                                    {
                                        // A table with no stored record is treated as not printing on close.
                                        if ((boardBE is null || !boardBE.PrintOrderOnCloseAccount) && !IniFile.TerminalConfiguration.TerminalMisc.PrintOrderOnCloseAccount)
                                        {
                                            // Deleted lines print first, then the new ones, with
                                            // deliveryPrint passed on.
                                            XCPrintSystem.PrintFunctionENVIA(IniFile.Terminal, dtdeleted, boardBE, employeeNumber, deliveryPrint);
                                            XCPrintSystem.PrintFunctionENVIA(IniFile.Terminal, dtnotdeleted, boardBE, employeeNumber, deliveryPrint);
                                        }
                                    }
                                    else
                                    {
                                        XCPrintSystem.PrintFunctionENVIA_DELIVERY(IniFile.Terminal, dtnotdeleted, boardBE, employeeNumber, DeliveryModuleDG.DeliveryCustomer);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A print error aborts an external-device send but only
                                    // produces a logged error dialog for an interactive send.
                                    if (fromExternalDevice)
                                    {
                                        throw;
                                    }
                                    else
                                    {
                                        Log.Write(ex);
                                        // The dialog's owner is famiXDG when the initial page is
                                        // the family charge page or that dialog is showing. &&
                                        // binds tighter than ||, so famiXDG is null-checked before
                                        // Visible is read.
                                        if (GlobalVars.GlobalInitialPageNumber == (int)Pages.FamixChargePage || famiXDG is not null && famiXDG.Visible)
                                        {
                                            MessageDG.ShowError(this.famiXDG, Constant.ApplicationName, Language.Translate(5013) + ".\n" + ex.Message.ToString());
                                        }
                                        else
                                        {
                                            MessageDG.ShowError(this.mainWindow, Constant.ApplicationName, Language.Translate(5013) + ".\n" + ex.Message.ToString());
                                        }
                                    }
                                }
                                return;
                            }
                        }

                        // A board with no record is created with sale zone area 1, its number as
                        // description, WithSales status, the computed total, this terminal and a
                        // login time of now.
                        if (boardBE is null)
                        {
                            boardBE = new SaleZoneAreaObjectBE();
                            boardBE.Id = boardNumber;
                            boardBE.SaleZoneAreaId = 1;
                            boardBE.Description = boardNumber.ToString();
                            boardBE.Status = Convert.ToInt32(BoardStatus.WithSales);
                            boardBE.Total = totalPriceValue;
                            boardBE.Terminal = IniFile.Terminal;
                            boardBE.LoginDate = DateTime.Now;
                            boardBE.LogoutDate = DateTime.MinValue;

                            // true is passed to Save only for this newly created record.
                            DataOperationsManager.Save(szaoProvider, boardBE, true);
                        }
                        else if (totalPriceValue > 0) // Quando a mesa nao teve nenhum documento, nao limpa o total digitado pelo garcom
                        {
                            // Only a board coming from Available or None gets a new login time; a
                            // board already in use keeps its original one.
                            if (boardBE.Status == Convert.ToInt32(BoardStatus.Available) || boardBE.Status == Convert.ToInt32(BoardStatus.None))
                            {
                                boardBE.LoginDate = DateTime.Now;
                                boardBE.LogoutDate = DateTime.MinValue;
                            }

                            // status is still WithSales here, so a board with a positive total is
                            // always saved as WithSales.
                            boardBE.Status = Convert.ToInt32(status);
                            boardBE.Total = totalPriceValue;
                            boardBE.Terminal = IniFile.Terminal;

                            DataOperationsManager.Save(szaoProvider, boardBE);
                        }
                        else if (!IniFile.TerminalConfiguration.UnlimitedNumberTables) // Mesa com valor zerado
                        {
                            // Zero total with a limited number of tables: the board stays
                            // WithSales when an external device sent lines carrying taxes, or when
                            // the on-screen list still holds non-complement lines. Otherwise it is
                            // freed, its customer set to "0" and its linked objects cleared.
                            if (fromExternalDevice && taxes > 0)
                            {
                                status = BoardStatus.WithSales;
                            }
                            else if (documentController.CountVirtualList(excludeComplements: true) > 0)
                            {
                                status = BoardStatus.WithSales;
                            }
                            else
                            {
                                status = BoardStatus.Available;
                                boardBE.CustomerKeyId = "0";
                                boardBE.SaleZoneAreaObjectId1 = 0;
                                boardBE.SaleZoneAreaObjectId2 = 0;
                            }

                            boardBE.Status = Convert.ToInt32(status);
                            boardBE.Total = 0.00M;
                            boardBE.Terminal = IniFile.Terminal;

                            // A board that stays busy keeps its login time, or gets now if none
                            // was set. A freed board has both login and logout times reset to
                            // DateTime.MinValue.
                            if (boardBE.Status == (int)BoardStatus.WithSales)
                            {
                                if (boardBE.LoginDate.CompareTo(DateTime.MinValue) == 0)
                                {
                                    boardBE.LoginDate = DateTime.Now;
                                }
                                boardBE.LogoutDate = DateTime.MinValue;
                            }
                            else
                            {
                                boardBE.LoginDate = DateTime.MinValue;
                                boardBE.LogoutDate = DateTime.MinValue;
                            }

                            // When the AirMenu export is on and has a zone, a freed board inside
                            // that zone's InitialValue to FinalValue range gets its description
                            // reset to its number; for example, board 12 in zone 10 to 20 is
                            // described "12".
                            if (boardBE.Status == (int)BoardStatus.Available && GlobalVars.GlobalAirMenuConfig is not null && GlobalVars.GlobalAirMenuConfig.ExportMode != ExportModes.None && GlobalVars.GlobalAirMenuConfig.ZoneId > 0)
                            {
                                BoardZoneBE z = GlobalVars.GlobalListBoardZone.Find(x => x.Id == GlobalVars.GlobalAirMenuConfig.ZoneId);

                                if (z is not null && boardBE.Id >= z.InitialValue && boardBE.Id <= z.FinalValue)
                                {
                                    boardBE.Description = boardBE.Id.ToString();
                                }
                            }

                            DataOperationsManager.Save(szaoProvider, boardBE);
                        }
                        else
                        {
                            // Zero total with unlimited tables: the board stays WithSales when any
                            // non-deleted line was sent. Otherwise it is set to Closed only when
                            // taxes is zero, and in any other case its status is left unchanged.
                            boardBE.Total = totalPriceValue;

                            if (dtnotdeleted is not null && dtnotdeleted.Rows.Count > 0)
                            {
                                boardBE.Status = Convert.ToInt32(status);
                            }
                            else
                            {
                                if (taxes == 0M) // mesa sem pedidos nao virtuais, libera a mesa
                                {
                                    boardBE.Status = (int)BoardStatus.Closed;
                                }
                            }

                            DataOperationsManager.Save(szaoProvider, boardBE);
                        }

                        // Scale tickets collected during the sale are marked processed and the
                        // shared list is emptied, so the next send does not process them again.
                        if (MainWindow.GlobalListScaleTickets is not null && MainWindow.GlobalListScaleTickets.Count > 0)
                        {
                            ScaleTicketProvider scheckTicket = new ScaleTicketProvider(dbContext);

                            foreach (Guid id in MainWindow.GlobalListScaleTickets)
                            {
                                scheckTicket.SetProcessed(id);
                            }

                            MainWindow.GlobalListScaleTickets.Clear();
                        }

                        Boolean goToTheKitchen = true;

                        // For fromFCONTA, when the selected document type's InvoiceType is "NC",
                        // nothing is sent to kitchens, scales or printers.
                        if (fromFCONTA)
                        {
                            var documentTypeFc = GlobalVars.GlobalListXConfigDocumentsTypes.Find(o => o.Id == GlobalVars.GlobalSelectedDocumentTypeId);

                            if (documentTypeFc is not null && documentTypeFc.InvoiceType == "NC")
                            {
                                goToTheKitchen = false;
                            }
                        }

                        if (goToTheKitchen)
                        {
                            // Deleted lines go out before new ones on both the kitchen displays
                            // and the printers, and the weight manager gets only the non-deleted
                            // lines.
                            RalnoRa.PosDevices.KitchenDisplay.SendOrders(dtdeleted, deliveryPrint);
                            RalnoRa.PosDevices.KitchenDisplay.SendOrders(dtnotdeleted, deliveryPrint);
                            KitchenWeightManager.SendOrders(dtnotdeleted);

                            try
                            {
                                if (DeliveryModuleDG is null)
                                {
                                    // boardBE cannot be null here, because a board with no stored
                                    // record was created above.
                                    if (!boardBE.PrintOrderOnCloseAccount && !IniFile.TerminalConfiguration.TerminalMisc.PrintOrderOnCloseAccount)
                                    {
                                        Entity customer = GlobalVars.GlobalCustomer;

                                        // For an external device sending for a board not open on
                                        // screen, the printed customer is looked up by
                                        // codCustomer; the on-screen customer is kept when the key
                                        // is not found.
                                        if (fromExternalDevice && GlobalVars.GlobalBoardNumber != boardNumber && GlobalVars.GlobalDictionaryEntities.ContainsKey(codCustomer))
                                        {
                                            customer = GlobalVars.GlobalDictionaryEntities[codCustomer];
                                        }

                                        XCPrintSystem.PrintFunctionENVIA(IniFile.Terminal, dtdeleted, boardBE, employeeNumber, customer, deliveryPrint, false);
                                        XCPrintSystem.PrintFunctionENVIA(IniFile.Terminal, dtnotdeleted, boardBE, employeeNumber, customer, deliveryPrint, false);
                                    }
                                }
                                else
                                {
                                    XCPrintSystem.PrintFunctionENVIA_DELIVERY(IniFile.Terminal, dtnotdeleted, boardBE, employeeNumber, DeliveryModuleDG.DeliveryCustomer); // Impressão um Envia centralizado, considerando o que foi enviado as cozinhas.
                                }
                            }
                            catch (Exception ex)
                            {
                                // Handled the same way as on the card path: rethrown for external
                                // devices, otherwise logged and shown. The board record has
                                // already been saved by this point.
                                if (fromExternalDevice)
                                {
                                    throw;
                                }
                                else
                                {
                                    Log.Write(ex);
                                    if (GlobalVars.GlobalInitialPageNumber == (int)Pages.FamixChargePage || famiXDG is not null && famiXDG.Visible)
                                    {
                                        MessageDG.ShowError(this.famiXDG, Constant.ApplicationName, Language.Translate(5013) + ".\n" + ex.Message.ToString());
                                    }
                                    else
                                    {
                                        MessageDG.ShowError(this.mainWindow, Constant.ApplicationName, Language.Translate(5013) + ".\n" + ex.Message.ToString());
                                    }
                                }
                            }
                        }

                        // UpdateBoards receives decimal.MinValue when the board has no positive
                        // total and is not WithSales; otherwise it receives the board's total.
                        decimal updateBoard = decimal.MinValue;

                        if (boardBE.Total > 0 || status == BoardStatus.WithSales)
                        {
                            updateBoard = boardBE.Total;
                        }

                        if (!fromExternalDevice)
                        {
                            // The board map on screen is updated only for interactive sends.
                            mainWindow.UpdateBoards(boardNumber, updateBoard, status);
                        }

                        // Totals are reset for every caller, but the global discount is kept when
                        // fromFCONTA is set.
                        totalPriceValue = 0.00M;
                        totalTaxesValue = 0.00M;

                        if (!fromFCONTA)
                        {
                            GlobalVars.GlobalDiscountPercentage = 0.00M;
                            GlobalVars.GlobalDiscountValue = 0.00M;
                        }

                        // The terminal's pending lines for this board are removed only after the
                        // table rows, the board, the kitchens and the prints are done.
                        boBO.DeleteAllDocumentsOfTerminal("TmpDocumentsBodys" + IniFile.Terminal, boardNumber, terminal);

                        if (!fromExternalDevice && !fromFCONTA)
                        {
                            // totalPriceValue was just set to zero, so this clears the displayed
                            // total.
                            if (!GlobalVars.GlobalCardSystem || GlobalVars.GlobalCardSystemIgnore)
                            {
                                SetTotalValue(totalPriceValue);
                            }

                            if (!GlobalVars.GlobalFixedEmployee) // Se nao tem funcionario fixo na configuracao do standpos, vai para o funcionario principal ao fechar a conta (standpos padrao)
                            {
                                // Same employee reset as in the empty-table branch.
                                var user = GlobalVars.GlobalListEmployee.SingleOrDefault(x => x.Id == IniFile.TerminalConfiguration.DefaultUserId);
                                mainWindow.SetEmployee(user, true, false, false, false, true, false, null);
                            }

                            // Non touch : apenas modo avançado continua nas mesas
                            // Touch: mesmo apenas a configuracao padrao permanece na mesas
                            var test = pageNumber != (int)Pages.ItemSelectionWT || pageNumber == (int)Pages.ItemSelectionWT && IniFile.TerminalConfiguration.BoardType.Equals("simple", StringComparison.CurrentCultureIgnoreCase);

                            // test is true when the current page is not 1001, or when it is 1001
                            // and the board type is "simple" (compared case-insensitively). Only
                            // then does the screen leave the order page for the initial page and,
                            // when configured, the tables screen.
                            if (test)
                            {
                                if (IniFile.TerminalConfiguration.StartWithTables)
                                {
                                    if (mainWindow.GetPageNumber() != GlobalVars.GlobalInitialPageNumber)
                                    {
                                        // The initial page is reloaded only when the window is not
                                        // already showing it.
                                        this.LoadPage(GlobalVars.GlobalInitialPageNumber);
                                    }

                                    OpenTables();
                                }
                                else if (mainWindow.GetPageNumber() != GlobalVars.GlobalInitialPageNumber)
                                {
                                    this.LoadPage(GlobalVars.GlobalInitialPageNumber);
                                }
                            }

                            // The price range returns to 0 unless the terminal fixes it.
                            if (!GlobalVars.GlobalPriceRangeFixed)
                            {
                                GlobalVars.GlobalPriceRange = 0;
                            }

                            // A default board is selected and its lines reloaded, with fromFCONTA
                            // passed on. Without one, the board, the information text and the
                            // customer are cleared to 0 or empty.
                            if (IniFile.TerminalConfiguration.DefaultObjectId != 0)
                            {
                                documentController.ClearGrandValues();

                                mainWindow.SetBoardNumber(IniFile.TerminalConfiguration.DefaultObjectId, false, true, dbContext); // Coloca o default de mesa.
                                GetBoardRequests(IniFile.TerminalConfiguration.DefaultObjectId, fromFCONTA, dbContext);  // Exibicao no topo a mesa atual.
                            }
                            else
                            {
                                mainWindow.SetBoardNumber(0, false, true, dbContext);
                                Function.SetInformation("");
                                MainWindow.SetCustomer("0", dbContext);
                                MainWindow.SetCustomerLabel("");
                            }

                            // On the FamixPlus page, the item buttons are refreshed when they
                            // display prices, provided _famixContent exists.
                            if (GlobalVars.GlobalPageNumber == GlobalVars.FamixPlus_PageNumber)
                            {
                                if (IniFile.TerminalConfiguration.TerminalMisc.ShowPriceInItemsButtons || IniFile.TerminalConfiguration.TerminalMisc.ShowCurrencyPriceInItemsButtons)
                                {
                                    if (_famixContent is not null)
                                    {
                                        _famixContent.RefreshPrices();
                                    }
                                }
                            }
                        }
                    }
                }

                // Also reached when the board and employee check fails, so the flag drops either
                // way.
                MainWindow.ENVIA_FLAG = false;
            }
            catch (Exception ex)
            {
                // On any error the flag is dropped and the error is logged. The screen work is
                // queued through Application.Invoke rather than run directly.
                MainWindow.ENVIA_FLAG = false;
                Logger.Error(ex, "{Method}: tableID:{tableID}.", nameof(ENVIA), boardNumber);

                Application.Invoke(delegate
                {
                    flagEnvia = false;
                    if (!fromExternalDevice)
                    {
                        SetTotalValue(0.00M);
                        MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, ex.Message);
                    }
                    else
                    {
                        // An external-device send that had already written table rows removes the
                        // terminal's pending lines and the board's complement items from
                        // TmpDocumentsTables. Board saves and prints done before the failure are
                        // not undone here.
                        if (sentToTmpDocumentsTablesAsExternalDevice)
                        {
                            boBO.DeleteAllDocumentsOfTerminal("TmpDocumentsBodys" + IniFile.Terminal, boardNumber, terminal);
                            boBO.DeleteAllComplementItemsOfTerminal("TmpDocumentsTables", boardNumber, terminal);
                        }
                    }

                    Log.Write(ex.Message);
                });

                // The exception is rethrown for external devices after the cleanup has been
                // queued; interactive callers only see the dialog.
                if (fromExternalDevice)
                {
                    throw;
                }
            }
            finally
            {
                MainWindow.ENVIA_FLAG = false;
                // GlobalCardSystemIgnore is reset after every run of the try block, so an ignore
                // applies to one send only.
                GlobalVars.GlobalCardSystemIgnore = false;

                Application.Invoke(delegate
                {
                    flagEnvia = false;
                });

                Logger.Debug("{Method}: tableID:{tableID}. Completed", nameof(ENVIA), boardNumber);
            }
        }

        #endregion
    }
}
