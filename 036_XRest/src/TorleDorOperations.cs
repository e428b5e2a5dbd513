/*
 * Handles card payments for TorleDor boards. It reads a card's state and balance, simulates a bill
 * with payment fees, checks an expected total, and then either charges a prepaid card or closes
 * the account. Each public operation takes an in-memory per-board lock from the shared controller
 * and releases it in a finally block. Database board exclusivity is marked and released separately
 * through TableManager. SCONTASimulation loads the table's lines, drops earlier fee lines,
 * recalculates the header and inserts fees again; its result is then mapped to
 * DocumentHeaderTorleDor. The board's state moves to Subtotal in GetCardData, to
 * BlockCardAndCheckSubtotal on a matching total, and back to None after ChargeOrCheckout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Entities.Constants;
using RalnoRa.Entities.TorleDor;
using RalnoRa.Entities.TorleDor.DataTypes;
using RalnoRa.Entities.TorleDor.Request;
using RalnoRa.License;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using XRest.LR_Business;
using XRest.Util.MobileOrders;

namespace XRest
{
    /// <summary>
    /// A process-wide singleton implementing IXDPayOperations; instances are only obtained through
    /// GetInstance because the constructor is private.
    /// </summary>
    public class TorleDorOperations : IXDPayOperations, IDisposable
    {
        /// <summary>
        /// The shared instance, created lazily by GetInstance.
        /// </summary>
        private static TorleDorOperations _instance;
        /// <summary>
        /// Hands out per-board locks together with the TorleDorTable that tracks each board's
        /// state; every public operation acquires through TableLockOn and releases with LockOff on
        /// the returned table.
        /// </summary>
        private TorleDorInMemoryTableLocksController _tableLocksController = new TorleDorInMemoryTableLocksController();
        /// <summary>
        /// Guards Dispose(bool) so the controller is disposed at most once.
        /// </summary>
        private bool _disposedValue = false;

        private TorleDorOperations()
        {
        }

        /// <summary>
        /// Creates the instance on the first call and returns that same instance on every later
        /// call.
        /// </summary>
        public static TorleDorOperations GetInstance()
        {
            if (TorleDorOperations._instance == null)
                TorleDorOperations._instance = new TorleDorOperations();

            return TorleDorOperations._instance;
        }

        /// <summary>
        /// Recomputes the board's subtotal with the given fee configuration and compares it with
        /// the amount the caller expects. On a match the state becomes BlockCardAndCheckSubtotal
        /// and board exclusivity stays marked for the later ChargeOrCheckout. On a mismatch it
        /// returns a default TotalWithFeesDataWithResult and releases exclusivity. For example, an
        /// expected 25.00 against a simulated 25.50 returns the default result.
        /// </summary>
        public TotalWithFeesDataWithResult BlockCardAndCheckSubtotal(int boardId, int virtualTerminalId, decimal torledorTotalValue, PaymentFeeConfiguration torledorFeeConfiguration)
        {
            // The out table is needed both to update the board state and to release this lock in
            // the outer finally block.
            Guid tableLock = _tableLocksController.TableLockOn(boardId, true, out TorleDorTable torledorTable);
            try
            {
                // Set when exclusivity must be dropped: on a total mismatch, or on any exception
                // after the simulation has succeeded.
                bool releaseBoardLock = false;
                // The same cloned context serves the simulation and the TableManager that releases
                // exclusivity in the finally block.
                DbUniversal context = Db.CurrentDatabase.Clone();

                // Fills ProductSku and CurrencyId on the configuration before Subtotal uses it to
                // insert fee lines.
                OverrideTorleDorCommodityValues(torledorFeeConfiguration);

                // Passing releaseBoardLock false keeps exclusivity marked on success. If Subtotal
                // throws, its own catch releases exclusivity, which is why this call sits outside
                // the inner try.
                DocumentHeaderTorleDor doc = Subtotal(
                    context,
                    boardId,
                    virtualTerminalId,
                    false,
                    true,
                    torledorFeeConfiguration);

                try
                {
                    // This is an exact decimal comparison, so any difference, even one cent,
                    // rejects the request.
                    if (doc.Total != torledorTotalValue)
                    {
                        releaseBoardLock = true;
                        return new TotalWithFeesDataWithResult();
                    }

                    // Records that the total was confirmed, so the board is ready for charge or
                    // checkout.
                    torledorTable.UpdateState(TorleDorTableState.BlockCardAndCheckSubtotal, false);

                    return new TotalWithFeesDataWithResult(
                        doc.Total,
                        doc.TorleDorFeeAmount,
                        doc.LocalFeeAmount,
                        doc.Currency,
                        true);
                }
                catch
                {
                    // The exception is rethrown after the flag is set, so the finally below
                    // releases exclusivity before the exception propagates.
                    releaseBoardLock = true;
                    throw;
                }
                finally
                {
                    // Runs after the return value is built, so exclusivity is released before the
                    // caller receives the empty result.
                    if (releaseBoardLock)
                        new TableManager(context).MarkBoardExclusivityReleaseLockIfLocksAreEnabled(boardId, true);
                }
            }
            finally
            {
                // This finally runs on every path, so the in-memory lock is dropped even when
                // Subtotal throws.
                torledorTable.LockOff(tableLock);
            }
        }

        /// <summary>
        /// Finalizes payment for a board. Series with prepaid cards go through ChargeCard and all
        /// others through Checkout. The series is read before the in-memory lock is taken. Whatever
        /// the outcome, the board state returns to None and the lock is released.
        /// </summary>
        public DocumentHeaderTorleDor ChargeOrCheckout(int boardId, int virtualTerminalId, PaymentData paymentResponse, Func<TorleDorEmailFile, Task> sendPDF)
        {
            DbUniversal context = Db.CurrentDatabase.Clone();
            TableManager tableManager = new TableManager(context);
            SeriesDiscountBE zoneSerie = tableManager.GetSeriesDiscountForTable(boardId);

            Guid tableLock = _tableLocksController.TableLockOn(boardId, true, out TorleDorTable torledorTable);
            try
            {
                // The series' PrepaidCards flag is the only thing that selects between a card
                // charge and an account close.
                if (zoneSerie.PrepaidCards)
                    return ChargeCard(boardId, paymentResponse, context, tableManager, sendPDF, virtualTerminalId);
                else
                    return Checkout(boardId, paymentResponse, context, tableManager, sendPDF, virtualTerminalId);
            }
            finally
            {
                // The state is reset even when the charge or checkout throws.
                torledorTable.UpdateState(TorleDorTableState.None, true);
                torledorTable.LockOff(tableLock);
            }
        }

        /// <summary>
        /// Records the board in the locked-cards table with a fixed description and a UTC
        /// timestamp, and returns the provider's insert result; GetCardData later reports such a
        /// board through CardIsLocked.
        /// </summary>
        public bool BlockCard(int boardId)
        {
            Guid tableLock = _tableLocksController.TableLockOn(boardId, true, out TorleDorTable torledorTable);
            try
            {
                return new LockedCardsProvider(Db.CurrentDatabase.Clone()).Insert(
                    new LockedCardsBE
                    {
                        KeyId = boardId.ToString(),
                        Description = "Checkout error for TorleDor",
                        LockedDate = DateTime.UtcNow
                    });
            }
            finally
            {
                torledorTable.LockOff(tableLock);
            }
        }

        /// <summary>
        /// Describes a card with its activation, lock, status and reuse flags. It then adds a
        /// simulated subtotal for non-prepaid cards or the balance for prepaid ones. The card id is
        /// used as the board id throughout.
        /// </summary>
        public TorleDorCard GetCardData(TorleDorCardRequest cardRequest, int virtualTerminalId)
        {
            Guid tableLock = _tableLocksController.TableLockOn(cardRequest.CardId, true, out TorleDorTable torledorTable);
            try
            {
                DbUniversal context = Db.CurrentDatabase.Clone();
                TorleDorCard torleDorCard = new TorleDorCard();

                TableManager tableManager = new TableManager(context);
                SeriesDiscountBE zoneSerie = tableManager.GetSeriesDiscountForTable(cardRequest.CardId);
                SaleZoneAreaObjectBE zoneTable = tableManager.Get(cardRequest.CardId);

                // CardStatus is -1 when no board object exists. CardIsLocked is true whenever the
                // locked-cards lookup returns a record.
                CardData card = new CardData
                {
                    CardId = cardRequest.CardId,
                    CardIsActive = tableManager.VerifyCardActivated(cardRequest.CardId),
                    CardIsLocked = new LockedCardsProvider(context).VerifyCardIsLocked(cardRequest.CardId.ToString()) != null,
                    CardStatus = zoneTable?.Status ?? -1,
                    CardType = (int)zoneSerie.SerieType,
                    CardHasAlreadyBeenUsed = !MobileOperationsCommon.ValidateDiscoCardsCanReuseCard(null, zoneTable, zoneSerie, false),
                };
                torleDorCard.Card = card;

                // Non-prepaid cards are billed from the board's open lines, so a subtotal is
                // simulated.
                if (!zoneSerie.PrepaidCards)
                {
                    // Used or locked cards return only the Card part, with no subtotal and no
                    // state change.
                    if (card.CardHasAlreadyBeenUsed || card.CardIsLocked)
                        return torleDorCard;

                    OverrideTorleDorCommodityValues(cardRequest.TorleDorCommodityTax);

                    // Passing releaseBoardLock true means the exclusivity marked inside Subtotal
                    // is released once the simulation finishes.
                    DocumentHeaderTorleDor doc = Subtotal(
                        context,
                        cardRequest.CardId,
                        virtualTerminalId,
                        true,
                        true,
                        cardRequest.TorleDorCommodityTax);

                    torleDorCard.Subtotal = doc;

                    // Moves the board to the Subtotal state only after a successful simulation.
                    torledorTable.UpdateState(TorleDorTableState.Subtotal, true);
                }
                else
                {
                    // Prepaid cards get their balance only; no simulation runs and the state is
                    // not changed.
                    ChargeData chargeData = GetCardBalance(context, cardRequest.CardId);
                    torleDorCard.Charge = chargeData;
                }

                return torleDorCard;
            }
            finally
            {
                torledorTable.LockOff(tableLock);
            }
        }

        /// <summary>
        /// Computes the fees for charging a value onto a card, using the checking-account fee
        /// configuration combined with the request's commodity fee. The total adds the fee line's
        /// amount to the requested value. For example, a value of 20.00 with a fee line of 0.60
        /// gives 20.60, and with no fee line it stays 20.00. The board state is not changed.
        /// </summary>
        public TotalWithFeesData CalculateChargeTotalWithFees(int virtualTerminalId, BlockCardData blockCardData)
        {
            Guid tableLock = _tableLocksController.TableLockOn(blockCardData.CardId, true, out TorleDorTable torledorTable);
            try
            {
                DbUniversal context = Db.CurrentDatabase.Clone();

                // The commodity fee must carry the SKU and currency id before CreatePaymentFee
                // reads it.
                OverrideTorleDorCommodityValues(blockCardData.TorleDorCommodityTax);

                (decimal localFeeAmount, decimal torleDorFeeAmount, DocumentBodyBE feeBody) = XDOperations.CreatePaymentFee(
                    context,
                    blockCardData.CardId,
                    GlobalVars.GlobalTorleDorSettings.EmployeeId,
                    new PaymentFeeConfigurations(GlobalVars.GlobalTorleDorSettings.PaymentFeesConfiguration.CheckingAccountPaymentFeeConfiguration, blockCardData.TorleDorCommodityTax),
                    blockCardData.TotalValue,
                    GlobalVars.GlobalActualCurrency,
                    GlobalVars.GlobalActualCurrency.EuroConvertionRate);


                return new TotalWithFeesData
                {
                    Total = (feeBody?.TotalAmount ?? 0) + blockCardData.TotalValue,
                    TorleDorFeeAmount = torleDorFeeAmount,
                    LocalFeeAmount = localFeeAmount,
                    CurrencyISO4217Code = GlobalVars.GlobalActualCurrency.KeyId,
                };
            }
            finally
            {
                torledorTable.LockOff(tableLock);
            }
        }

        /// <summary>
        /// Prepares a prepaid-card charge. It ensures the board object exists, builds a CloseOrder
        /// action, forces the checking-account payment type, marks exclusivity and patches the
        /// commodity fee, then delegates to the overload that performs the charge.
        /// </summary>
        private DocumentHeaderTorleDor ChargeCard(
            int boardId,
            PaymentData paymentResponse,
            DbUniversal dbContext,
            TableManager tableManager,
            Func<TorleDorEmailFile, Task> sendPDF,
            int virtualTerminalId)
        {
            SaleZoneAreaObjectBO tableObjectBO = new SaleZoneAreaObjectBO(dbContext);
            // A missing board object is created here, while Checkout rejects that case with code
            // 700.
            if (!tableObjectBO.Exists(boardId))
                tableObjectBO.TouchTable(boardId);

            MobileAction action = GetDefaultMobileAction(boardId);
            action.Action = MobileAction.ActionType.CloseOrder;

            // Overwrites any payment type sent by the caller; ProcessPaymentResponseAndAction then
            // looks up this id.
            paymentResponse.PaymentTypeId = GlobalVars.GlobalTorleDorSettings.CheckingAccountPaymentTypeId;

            // Exclusivity is marked here and released in the finally block of the overload below.
            MobileOperationsCommon.MarkBoardExclusivityIfLockAreEnabled(tableManager, boardId, virtualTerminalId, string.Empty, false, false);

            OverrideTorleDorCommodityValues(paymentResponse.TorleDorCommodityTax);

            return ChargeCard(
                boardId,
                paymentResponse,
                dbContext,
                tableManager,
                sendPDF,
                action,
                new PaymentFeeConfigurations(GlobalVars.GlobalTorleDorSettings.PaymentFeesConfiguration.CheckingAccountPaymentFeeConfiguration, paymentResponse.TorleDorCommodityTax));
        }

        /// <summary>
        /// Puts the payment on the action, charges the card with the given fee amount, sends the
        /// PDF and maps the charged document. Board exclusivity is released whether the charge
        /// succeeds or throws.
        /// </summary>
        private DocumentHeaderTorleDor ChargeCard(
            int boardId,
            PaymentData paymentResponse,
            DbUniversal dbContext,
            TableManager tableManager,
            Func<TorleDorEmailFile, Task> sendPDF,
            MobileAction action,
            PaymentFeeConfigurations paymentFeeConfiguration)
        {
            try
            {
                // Passing true requires a payment type that sends to the checking account; a
                // validation failure throws before anything is charged.
                ProcessPaymentResponseAndAction(paymentResponse, action, true);

                DocumentHeaderBE document = MobileOperationsCommon.ChargeCard(
                    dbContext,
                    action,
                    paymentFeeConfiguration,
                    paymentResponse.FeesAmount);

                // The returned Task is not awaited, so the export and send can still be running
                // when this method returns. Failures inside it are logged and do not propagate.
                ExportPDFAndSendIt(document, paymentResponse.UserEmail, sendPDF);

                // Bodies is null, so the charged document's lines are reloaded from storage, and
                // both fee amounts are reported as 0.
                return ConvertDocumentHeaderToHeaderTorleDor(dbContext, new SubTotalData(document, null, 0, 0), false);
            }
            finally
            {
                tableManager.MarkBoardExclusivityReleaseLockIfLocksAreEnabled(boardId, true);
            }
        }

        /// <summary>
        /// Closes the account of a non-prepaid board. It simulates the subtotal again and requires
        /// it to equal the paid TotalAmount exactly, throwing code 1203 with both values otherwise.
        /// It then closes the account with the standard fee configuration.
        /// </summary>
        private DocumentHeaderTorleDor Checkout(
            int boardId,
            PaymentData paymentResponse,
            DbUniversal dbContext,
            TableManager tableManager,
            Func<TorleDorEmailFile, Task> sendPDF,
            int virtualTerminalId)
        {
            SaleZoneAreaObjectBO tableObjectBO = new SaleZoneAreaObjectBO(dbContext);
            // Unlike ChargeCard and Subtotal, a board object that does not exist is an error here.
            if (!tableObjectBO.Exists(boardId))
                throw new MobileException(700, boardId);

            // Forces the standard payment type, which must not send to the checking account.
            paymentResponse.PaymentTypeId = GlobalVars.GlobalTorleDorSettings.StandardPaymentTypeId;

            MobileAction action = GetDefaultMobileAction(boardId);
            action.Action = MobileAction.ActionType.CloseOrder;

            // This call is outside the try, so if marking throws, the release in the finally block
            // is not reached.
            MobileOperationsCommon.MarkBoardExclusivityIfLockAreEnabled(tableManager, boardId, virtualTerminalId, string.Empty, false, true);

            try
            {
                OverrideTorleDorCommodityValues(paymentResponse.TorleDorCommodityTax);

                // Passing releaseBoardLock false leaves exclusivity to the finally below, except
                // when Subtotal throws and releases it itself.
                DocumentHeaderTorleDor doc = Subtotal(dbContext, boardId, virtualTerminalId, false, true, paymentResponse.TorleDorCommodityTax);

                // For example, a payment of 40.00 against a recomputed 40.10 throws and nothing is
                // closed.
                if (doc.Total != paymentResponse.TotalAmount)
                    throw new MobileException(1203, $"PaymentResponse.TotalAmount={paymentResponse.TotalAmount} ; Subtotal={doc.Total}", null, boardId);

                return Checkout(
                    paymentResponse,
                    dbContext,
                    sendPDF,
                    action,
                    new PaymentFeeConfigurations(GlobalVars.GlobalTorleDorSettings.PaymentFeesConfiguration.StandardPaymentFeeConfiguration, paymentResponse.TorleDorCommodityTax));
            }
            finally
            {
                tableManager.MarkBoardExclusivityReleaseLockIfLocksAreEnabled(boardId, true);
            }
        }

        /// <summary>
        /// Turns the payment into the action, closes the account through CloseAccount, sends the
        /// PDF and maps the billing document.
        /// </summary>
        private DocumentHeaderTorleDor Checkout(PaymentData paymentResponse, DbUniversal dbContext, Func<TorleDorEmailFile, Task> sendPDF, MobileAction action, PaymentFeeConfigurations standardPaymentFeeConfiguration)
        {
            // Passing false requires a payment type that does not send to the checking account.
            ProcessPaymentResponseAndAction(paymentResponse, action, false);

            DocumentHeaderBE billingDocHeader = MobileOperationsCommon.CloseAccount(
                dbContext,
                action,
                null,
                true,
                false,
                standardPaymentFeeConfiguration,
                60000);

            // A null billing document is treated as a failure and reported with code 800.
            if (billingDocHeader == null)
                throw new MobileException(800, string.Empty, action.Guid, action.Table);

            ExportPDFAndSendIt(billingDocHeader, paymentResponse.UserEmail, sendPDF);

            return ConvertDocumentHeaderToHeaderTorleDor(dbContext, new SubTotalData(billingDocHeader, null, 0, 0), false);
        }

        /// <summary>
        /// Reads the checking-account balance for the card and pairs it with the current currency
        /// key.
        /// </summary>
        private ChargeData GetCardBalance(DbUniversal context, int boardId)
        {
            CheckingAccountCardsBO checkingAccountBo = new CheckingAccountCardsBO(context);
            decimal balance = checkingAccountBo.GetBalance(boardId);

            return new ChargeData
            {
                CardValue = balance,
                Currency = GlobalVars.GlobalActualCurrency.KeyId
            };
        }

        /// <summary>
        /// Runs SCONTASimulation for a board and maps the result. Exclusivity is marked with the
        /// given reentrancy flag. It is released in the finally block when releaseBoardLock is true
        /// or when anything throws; otherwise it is left for the caller to release.
        /// </summary>
        private DocumentHeaderTorleDor Subtotal(DbUniversal dbContext, int boardId, int virtualTerminalId, bool releaseBoardLock, bool allowReentrantLock, PaymentFeeConfiguration torledorFeeConfiguration)
        {
            SaleZoneAreaObjectBO tableObjectBO = new SaleZoneAreaObjectBO(dbContext);
            TableManager zoneTableManager = new TableManager(dbContext);

            // A missing board object is created so the simulation has a table to read.
            if (!tableObjectBO.Exists(boardId))
                tableObjectBO.TouchTable(boardId);

            MobileAction action = GetDefaultMobileAction(boardId);

            // Exclusivity is marked before the try, so a failure here skips the release in the
            // finally block.
            MobileOperationsCommon.MarkBoardExclusivityIfLockAreEnabled(zoneTableManager, boardId, virtualTerminalId, string.Empty, false, allowReentrantLock);

            try
            {
                // The fee configuration combines the standard fee setup with the caller's
                // commodity fee. The simulation always returns its lines, so the mapping never
                // reloads them.
                return ConvertDocumentHeaderToHeaderTorleDor(
                    dbContext,
                    SCONTASimulation(
                        dbContext,
                        action,
                        GlobalVars.GlobalXConfigBE.UsingServiceTax,
                        new SContaExtraParameters
                        {
                            ExternalFunction = true,
                            HandleMinimumConsumptionAndEntryPrice = true,
                            PaymentFeeConfig = new PaymentFeeConfigurations(GlobalVars.GlobalTorleDorSettings.PaymentFeesConfiguration.StandardPaymentFeeConfiguration, torledorFeeConfiguration)
                        }),
                    true);
            }
            catch
            {
                // Reassigning the parameter makes the finally block release exclusivity on
                // failure; the caller's own value is not affected.
                releaseBoardLock = true;
                throw;
            }
            finally
            {
                // On success with releaseBoardLock false, exclusivity stays marked for the caller.
                if (releaseBoardLock)
                    zoneTableManager.MarkBoardExclusivityReleaseLockIfLocksAreEnabled(boardId, true);
            }
        }

        /// <summary>
        /// Builds a Read action with a fresh Guid and protocol version 2. The employee comes from
        /// the TorleDor settings, or from the first entry of the global employee list when those
        /// settings are null. Callers that close a bill switch Action to CloseOrder.
        /// </summary>
        private MobileAction GetDefaultMobileAction(int boardId)
        {
            return new MobileAction
            {
                Action = MobileAction.ActionType.Read,
                Id = 1,
                Table = boardId,
                Guid = Guid.NewGuid().ToString(),
                EmployeeId = GlobalVars.GlobalTorleDorSettings != null ? GlobalVars.GlobalTorleDorSettings.EmployeeId : GlobalVars.GlobalListEmployee[0].Id,
                ProtocolVersion = 2
            };
        }

        /// <summary>
        /// Maps a header and its lines to DocumentHeaderTorleDor, returning null when there is no
        /// header. When Bodies is null, the lines are loaded by document type, series and number.
        /// Deleted headers load from the canceled-lines table; otherwise the subtotal or regular
        /// body table is used, as IsSubTotalDocument selects.
        /// </summary>
        private DocumentHeaderTorleDor ConvertDocumentHeaderToHeaderTorleDor(DbUniversal dbContext, SubTotalData document, bool IsSubTotalDocument = false)
        {
            if (document.Header == null)
                return null;

            DocumentHeaderBE header = document.Header;
            string tableName = IsSubTotalDocument ? "DocumentsBodysSub" : "DocumentsBodys";
            List<DocumentBodyBE> documentBodies = document.Bodies;
            if (documentBodies == null)
            {
                documentBodies = new SalesDocumentProvider(dbContext).GetAllDocumentBodyOf(
                    header.DocumentTypeId,
                    header.SerieId,
                    header.Number,
                    header.Deleted ? "DocBodysCanceled" : tableName);
            }

            // Currency is null when the header's currency id is not in the global list. The fee
            // amounts come from the simulation, not from the header.
            DocumentHeaderTorleDor result = new DocumentHeaderTorleDor
            {
                BoardId = header.SaleZoneAreaObjectId,
                CreationDate = header.CreationDate,
                Content = ConvertDocumentBodyToBoardBody(documentBodies),
                Currency = GlobalVars.GlobalCurrencyList.Find(x => x.Id == header.CurrencyId)?.KeyId,
                DocumentKeyId = header.DocumentKeyId,
                DocumentSerieId = header.SerieId,
                DocumentNumber = header.Number,
                EntityKeyId = header.EntityKeyId,
                EntityDescription = header.EntityDescription,
                EntityVAT = header.EntityVat,
                GlobalDiscount = header.TotalDiscounts,
                ServiceTaxRatio = header.TotalServiceTax,
                Total = header.Total,
                TypeOfDocument = header.DocumentTypeDescriptionHolder,
                LocalFeeAmount = document.LocalFeeAmount,
                TorleDorFeeAmount = document.TorleDorFeeAmount
            };

            return result;
        }

        /// <summary>
        /// Copies each line one-to-one in the same order, storing the Guid in its string form.
        /// </summary>
        private List<DocumentBodyTorleDor> ConvertDocumentBodyToBoardBody(List<DocumentBodyBE> source)
        {
            List<DocumentBodyTorleDor> result = new List<DocumentBodyTorleDor>();

            foreach (DocumentBodyBE item in source)
            {
                result.Add(new DocumentBodyTorleDor()
                {
                    Employee = item.CloseUserId,
                    Guid = item.Guid.ToString(),
                    ItemId = item.ItemKeyId,
                    ItemType = item.ItemType,
                    ItemDescription = item.ItemDescription,
                    Quantity = item.Quantity,
                    Total = item.TotalAmount,
                    LineDiscount = item.TotalDiscounts,
                });
            }

            return result;
        }

        /// <summary>
        /// Resolves the payment type, validates the payment data, and writes a single payment
        /// detail plus customer data onto the action. A positive PaymentTypeId must exist in the
        /// global list. Otherwise the first type with mechanism OU and the matching
        /// checking-account flag is used. A missing type throws 1205 and invalid data throws 1203.
        /// </summary>
        private void ProcessPaymentResponseAndAction(PaymentData paymentResponse, MobileAction action, bool chargeCardOperation)
        {
            PaymentTypeBE paymentType;
            if (paymentResponse.PaymentTypeId > 0)
                paymentType = GlobalVars.GlobalListPaymentType.Find(x => x.Id == paymentResponse.PaymentTypeId);
            else
                paymentType = GetPaymentTypeByMechanism("OU", chargeCardOperation);

            if (paymentType == null)
                throw new MobileException(1205, string.Empty, action.Guid, action.Table);

            if (!ValidatePaymentData(paymentResponse, paymentType, chargeCardOperation))
                throw new MobileException(1203, string.Empty, action.Guid, action.Table);

            // The detail carries the full paid amount, with no tip and no change.
            MobilePaymentDetail paymentDetail = new MobilePaymentDetail
            {
                PaymentType = new MobilePaymentType
                {
                    Id = paymentType.Id,
                    Name = paymentType.Description,
                    PaymentMechanism = paymentType.PaymentMechanism,
                    SendToCheckingAccount = paymentType.SendToCheckingAccount,
                    RequiresExchange = paymentType.RequiresExchange
                },
                CustomerPhoneNumber = paymentResponse.MobilePhone,
                Amount = paymentResponse.TotalAmount,
                TipValue = 0,
                IsChange = false
            };

            action.AdditionalInfo = paymentResponse.MobilePhone;
            action.CustomerData = new MobileCustomerData
            {
                Address = string.Empty,
                City = string.Empty,
                Name = string.Empty,
                VATNumber = paymentResponse.UserVAT,
                ZipCode = string.Empty,
                Email = paymentResponse.UserEmail,
                MobilePhone = paymentResponse.MobilePhone
            };
            // Replaces any payment details already on the action with this single entry.
            action.PaymentDetails = new List<MobilePaymentDetail>(1) { paymentDetail };
        }

        /// <summary>
        /// Accepts only a positive total, a non-blank transaction id, and a type with mechanism OU
        /// whose SendToCheckingAccount equals chargeCardOperation. For example, a charge (true)
        /// with a type whose flag is false fails, and so does a TotalAmount of 0.
        /// </summary>
        private bool ValidatePaymentData(PaymentData paymentResponse, PaymentTypeBE paymentType, bool chargeCardOperation)
        {
            if (paymentResponse.TotalAmount <= 0)
                return false;

            // A null id stays null through the conditional Trim, so null, empty and
            // whitespace-only ids are all rejected.
            if (string.IsNullOrEmpty(paymentResponse.TransactionId?.Trim()))
                return false;

            // Only the mechanism string OU is accepted here, compared case-sensitively.
            if (paymentType.PaymentMechanism != "OU" || (chargeCardOperation != paymentType.SendToCheckingAccount))
                return false;

            return true;
        }

        /// <summary>
        /// Matches the mechanism case-insensitively and returns the first type that also has the
        /// requested checking-account flag, or null when none matches.
        /// </summary>
        private static PaymentTypeBE GetPaymentTypeByMechanism(string paymentMechanism, bool sendToCheckingAccount)
        {
            return GlobalVars.GlobalListPaymentType.Find(x => x.PaymentMechanism.Equals(paymentMechanism, StringComparison.InvariantCultureIgnoreCase) && x.SendToCheckingAccount == sendToCheckingAccount);
        }

        /// <summary>
        /// Exports the document to PDF and passes the recipient and file path to sendPDF. It does
        /// nothing without a callback, a document or a non-blank recipient. Any exception is
        /// written to the log and swallowed.
        /// </summary>
        private static async Task ExportPDFAndSendIt(DocumentHeaderBE billingDocHeader, string emailTo, Func<TorleDorEmailFile, Task> sendPDF)
        {
            try
            {
                if (sendPDF == null || billingDocHeader == null || string.IsNullOrWhiteSpace(emailTo))
                    return;

                string path = await MobileOperationsCommon.ExportToPDF(billingDocHeader);
                await sendPDF(new TorleDorEmailFile(emailTo, path));
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        /// <summary>
        /// SCONTASimulation.
        /// This function is only to simulate SCONTA and not to change any data in db.
        /// </summary>
        /// <exception cref="MobileException"></exception>
        private SubTotalData SCONTASimulation(DbUniversal dbContext, MobileAction action, bool calculateServiceTax, SContaExtraParameters extraParameters)
        {
            // A null argument is replaced with a new default instance, so the reads below never
            // dereference null.
            if (extraParameters == null)
                extraParameters = new SContaExtraParameters();

            bool handleMinimumConsumptionAndEntryPrice = extraParameters.HandleMinimumConsumptionAndEntryPrice;
            int employeeId = action.EmployeeId;

            SaleZoneAreaObjectProvider bwTables = new SaleZoneAreaObjectProvider(dbContext);
            SaleZoneAreaObjectBE table = bwTables.Get(action.Table);
            // A board with no stored object is rejected with code 700 before any lines are read.
            if (table == null)
                throw new MobileException(700, string.Empty, action.Guid, action.Table);
            // State, permission and card checks may throw before anything is loaded.
            MobileOperationsCommon.VerifyTableStateAndPermissions(dbContext, action, table, false);
            MobileOperationsCommon.ValidateDiscoCards(dbContext, action, table);

            List<DocumentBodyBE> docBodys = null;
            DocumentHeaderBE docHeader = null;
            DocumentBodyBO documentBodyBo = new DocumentBodyBO(dbContext);

            // The header is filled in by GetHeaderAndBodysFromTable through the ref argument.
            docHeader = new DocumentHeaderBE();
            // The bodies loaded here are filtered next. Any existing local-fee or TorleDor-fee lines
            // are dropped, so the fees inserted later by InsertPaymentFee are not counted twice
            // when a table is simulated again.
            documentBodyBo.GetHeaderAndBodysFromTable(action.Table, 1, 1, ref docHeader, out docBodys, null, null);

            // Remove items of type 3
            docBodys.RemoveAll(body => body.ItemType == (int)ItemType.Complement);

            // Remove LocalFees SKU
            if (!string.IsNullOrEmpty(extraParameters.PaymentFeeConfig?.LocalFees?.ProductSku))
                docBodys.RemoveAll(body => body.ItemKeyId == extraParameters.PaymentFeeConfig.LocalFees.ProductSku);

            // Remove TorleDorFees SKU
            if (!string.IsNullOrEmpty(extraParameters.PaymentFeeConfig?.TorleDorFees?.ProductSku))
                docBodys.RemoveAll(body => body.ItemKeyId == extraParameters.PaymentFeeConfig.TorleDorFees.ProductSku);

            // The currency and rate are set after loading, replacing whatever the loaded header
            // held.
            docHeader.CurrencyId = GlobalVars.GlobalActualCurrency.Id;
            docHeader.CurrencyRate = GlobalVars.GlobalActualCurrency.EuroConvertionRate;

            // Advanced discounts are applied before the technical-items check and the first header
            // calculation.
            ItemsSelectionWT.ApplyAdvancedDiscounts(action.Table, docHeader, docBodys);

            // Only technical items in the DocumentBody.
            bool onlyTechnicalItems =
                docBodys.Where(x =>
                               x.ItemKeyId != "9017" &&
                               x.ItemKeyId != "9011" &&
                               x.ItemKeyId != "9012" &&
                               GlobalVars.GlobalDictionaryItems.ContainsKey(x.ItemKeyId) &&
                               !GlobalVars.GlobalDictionaryItems[x.ItemKeyId].IsInformativeEcoTax() &&
                               !GlobalVars.GlobalDictionaryItems[x.ItemKeyId].IsUndeductableEcoTax()
                        ).ToList().Count == 0;

            // Minimum consumption and entry price lines are inserted after the technical-items
            // check, so they do not count toward it.
            if (handleMinimumConsumptionAndEntryPrice)
            {
                docHeader.SaleZoneAreaObjectId = action.Table;
                XDOperations.InsertMinimumConsumptionAndEntryPriceForExternalDevice(dbContext, action.Table, employeeId, docBodys);
            }

            DocumentHeaderBO documentHeaderBo = new DocumentHeaderBO(dbContext);
            // This first header calculation covers the filtered and extended lines; its Total
            // feeds PaidAmount and the fee calculation below.
            documentHeaderBo.CalculateHeader(docHeader, docBodys, false);

            // A table with no qualifying items can be billed only on the listed programs, when
            // minimum consumption handling is on and one of the two listed item keys is present.
            // Every other case throws 810 with a translated message.
            if (onlyTechnicalItems)
            {
                if (SolroMex.XDProgram == XDProg.S3 ||
                    SolroMex.XDProgram == XDProg.PC ||
                    SolroMex.XDProgram == XDProg.S2)
                {
                    if (handleMinimumConsumptionAndEntryPrice)
                    {
                        if (docBodys.Exists(body => body.ItemKeyId == "9002" || body.ItemKeyId == "9016"))
                        {
                            (decimal, decimal) TorleDorAmounts = (0, 0);

                            // Add TorleDor amount to the document
                            if (extraParameters.PaymentFeeConfig?.IsActive() == true)
                            {
                                // Temporary value assignment so that it can be correctly calculated
                                docHeader.PaidAmount = docHeader.Total - docHeader.TotalHoldingTaxes + docHeader.TotalServiceTax;

                                // The fee is inserted while PaidAmount holds the provisional
                                // value. The header is then recalculated with the fee line, and
                                // PaidAmount is recomputed from the new totals.
                                TorleDorAmounts = XDOperations.InsertPaymentFee(dbContext, action.Table, employeeId, docBodys, docHeader, extraParameters.PaymentFeeConfig, false);

                                documentHeaderBo.CalculateHeader(docHeader, docBodys, true);

                                docHeader.PaidAmount = docHeader.Total - docHeader.TotalHoldingTaxes + docHeader.TotalServiceTax;
                            }

                            // This path returns before the service-tax and header field setup
                            // below, so those fields keep their loaded values.
                            return new SubTotalData(docHeader, docBodys, TorleDorAmounts.Item1, TorleDorAmounts.Item2);
                        }
                    }

                    // Reached on the listed programs when minimum consumption handling is off or
                    // neither listed item key is present.
                    throw new MobileException(810, Language.Translate(2012), action.Guid, action.Table);
                }

                throw new MobileException(810, Language.Translate(11000), action.Guid, action.Table);
            }

            // Service tax is calculated only for Brazil and only when requested. Elsewhere ttl
            // stays 0 and TotalWithoutServiceTaxHolder equals Total.
            decimal ttl = 0;
            if (calculateServiceTax && GlobalVars.GlobalIsBrazil)
                ttl = documentBodyBo.CalculateServiceTax(docBodys, false, true, true);

            // Session dates and the service tax percentage come from the configuration loaded
            // here.
            XConfigBE xConfig = new XConfigMemoryHelper(dbContext).Get(IniFile.ConfigID);
            docHeader.Terminal = IniFile.Terminal;
            docHeader.ServiceTaxPercentageHolder = xConfig.ServiceTxtTax;
            docHeader.TotalWithoutServiceTaxHolder = docHeader.Total - ttl;
            docHeader.TotalServiceTax = ttl;
            docHeader.SaleZoneAreaObjectId = action.Table;
            docHeader.IdShop = IniFile.TerminalConfiguration.IdShop;

            docHeader.NumberPersons = table.NumberPersons;
            // Formatting to a time string and parsing it back gives today's date with the time cut
            // to whole seconds.
            docHeader.OsDate = Convert.ToDateTime(DateTime.Now.ToString("HH:mm:ss"));
            docHeader.CreationDate = Function.GetSessionDateTime(xConfig);
            docHeader.CreationUserId = employeeId;
            docHeader.CloseUserId = employeeId;
            docHeader.CloseDate = Function.GetSessionDateTime(xConfig);
            docHeader.Discount = "0";
            // For Total 50.00, holding taxes 2.00 and service tax 5.00, PaidAmount is 53.00.
            docHeader.PaidAmount = docHeader.Total - docHeader.TotalHoldingTaxes + docHeader.TotalServiceTax;
            docHeader.RoundValue = 0;
            docHeader.TotalCustomers = 1;
            docHeader.PaymentType = 0;
            docHeader.DocumentCopy = false;
            docHeader.Deleted = false;

            (decimal, decimal) TorleDorAmounts2 = (0, 0);
            // The fee is calculated with PaidAmount already set. The header is then recalculated
            // with the fee line and PaidAmount derived again.
            if (extraParameters.PaymentFeeConfig?.IsActive() == true)
            {
                TorleDorAmounts2 = XDOperations.InsertPaymentFee(dbContext, action.Table, employeeId, docBodys, docHeader, extraParameters.PaymentFeeConfig, false);
                documentHeaderBo.CalculateHeader(docHeader, docBodys, true);
                docHeader.PaidAmount = docHeader.Total - docHeader.TotalHoldingTaxes + docHeader.TotalServiceTax;
            }
            
            // Item1 and Item2 become LocalFeeAmount and TorleDorFeeAmount in that order, following
            // the SubTotalData constructor.
            return new SubTotalData(docHeader, docBodys, TorleDorAmounts2.Item1, TorleDorAmounts2.Item2);
        }

        /// <summary>
        /// Disposes the lock controller only on explicit disposal and swallows any exception from
        /// it. The reference is cleared in both paths, and repeated calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    try
                    {
                        _tableLocksController?.Dispose();
                    }
                    catch
                    {
                    }
                }

                _tableLocksController = null;

                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Não altere este código. Coloque o código de limpeza no método 'Dispose(bool disposing)'
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Mutates the caller's fee configuration: it sets the product SKU from the global TorleDor
        /// fee settings and maps the ISO 4217 code to a currency id. The id is 0 when the code is
        /// not in the global currency list. A null configuration is left untouched.
        /// </summary>
        private void OverrideTorleDorCommodityValues(PaymentFeeConfiguration torleDorCommodityFee)
        {
            if (torleDorCommodityFee is null)
                return;

            TorleDorPaymentFeesConfiguration torledorPaymentFeesConfiguration = GlobalVars.GlobalTorleDorSettings.PaymentFeesConfiguration;
            torleDorCommodityFee.ProductSku = torledorPaymentFeesConfiguration.ProductSku;
            // FirstOrDefault takes the first currency whose key matches, so duplicate keys resolve
            // to the earliest entry.
            torleDorCommodityFee.CurrencyId = GlobalVars.GlobalCurrencyList.FirstOrDefault(x => x.KeyId == torleDorCommodityFee.CurrencyISO4217Code)?.Id ?? 0;
        }

        /// <summary>
        /// The result of a simulation. When Bodies is null, ConvertDocumentHeaderToHeaderTorleDor
        /// reloads the lines from the database.
        /// </summary>
        private sealed class SubTotalData
        {
            public DocumentHeaderBE Header { get; }
            public List<DocumentBodyBE> Bodies { get; }
            public decimal LocalFeeAmount { get; }
            public decimal TorleDorFeeAmount { get; }

            public SubTotalData(DocumentHeaderBE header, List<DocumentBodyBE> bodies, decimal localFeeAmount, decimal torleDorFeeAmount)
            {
                Header = header;
                Bodies = bodies;
                LocalFeeAmount = localFeeAmount;
                TorleDorFeeAmount = torleDorFeeAmount;
            }
        }
    }
}
