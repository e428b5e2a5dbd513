/*
 * Turns requests from an external ordering client into the MobileAction objects used by the shared
 * MobileOrders code, then adds orders, voids them, transfers them between tables, or pays and
 * closes a table's bill. A single instance is reached through GetInstance, and
 * InitializeSobaOperations must supply the logger before any order request with items is
 * converted. Table requests flow from ProcessRequestSendToTableGeneric through a type-specific
 * converter that flattens nested items into one ordered list, then into ProcessRequest, which
 * validates the table, waits for the host to be idle and locks the board around the operation.
 * Billing takes a separate path that builds payment and customer data, closes the account and
 * hands the PDF to a caller-supplied callback.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using RalnoRa.Business;
using RalnoRa.Utils;
using RalnoRa.Entities;
using RalnoRa.Entities.XDSoba;
using RalnoRa.Entities.XDSoba.Dto;

namespace XRest.Util.XDSoba
{
    public class XDSobaOperations : IXDSobaOperations, IDisposable
    {
        /// <summary>
        /// Static, so every caller shares it; the converters log through it and fail if
        /// InitializeSobaOperations has not set it.
        /// </summary>
        private static XDLogger _logger;
        /// <summary>
        /// Created lazily by GetInstance on first use and kept for the life of the process.
        /// </summary>
        private static XDSobaOperations _instance;
        private bool _disposedValue;
        /// <summary>
        /// Shared counter behind MobileAction.Id; it is changed only through Interlocked.Increment,
        /// so concurrent requests each get a distinct value until the int wraps.
        /// </summary>
        private static int _orderSequenceId;

        /// <summary>
        /// Private, so GetInstance is the only way to get an instance.
        /// </summary>
        private XDSobaOperations() { }

        public static XDSobaOperations GetInstance()
        {
            if (_instance == null)
            {
                _instance = new XDSobaOperations();
            }

            return _instance;
        }

        /// <summary>
        /// Throws ArgumentNullException on null, so the logger field is never set to null through
        /// this method.
        /// </summary>
        public void InitializeSobaOperations(XDLogger logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public XDSobaBillResponseDto Bill(XDSobaBillRequestDto request, int virtualTerminalId, Func<XDEmailFileDto, Task> sendPDF)
        {
            // The default action is created as AddOrder and switched to PayBill here;
            // ProcessRequest has no PayBill case, which is why billing uses its own path.
            var mobileAction = GetDefaultMobileAction(request.TableId, request.EmployeeId);
            mobileAction.Action = MobileAction.ActionType.PayBill;

            return Bill(request, mobileAction, virtualTerminalId, sendPDF);
        }

        private XDSobaBillResponseDto Bill(XDSobaBillRequestDto request, MobileAction action, int virtualTerminalId, Func<XDEmailFileDto, Task> sendPDF)
        {
            // Works on a clone of the current database, unlike ProcessRequest, which uses the
            // NetworkSync context.
            var databaseUniversal = RalnoRa.Data.Db.CurrentDatabase.Clone();
            var tableManager = new TableManager(databaseUniversal);
            var saleZoneBO = new SaleZoneAreaObjectBO(databaseUniversal);

            // An unknown table is rejected with UNKNOWN_TABLE here, whereas ProcessRequest creates
            // a missing table with TouchTable.
            if (!saleZoneBO.Exists(action.Table))
            {
                throw new MobileException((int)MobileOrders.MobileOperationsCommon.RESULT_CODE.UNKNOWN_TABLE, action.Table);
            }

            // The board is locked for this terminal and action before the try, so the finally
            // block below releases it once payment, closing and PDF export have finished or
            // thrown.
            MobileOrders.MobileOperationsCommon.MarkBoardExclusivityIfLockAreEnabled(tableManager, action.Table, virtualTerminalId, action.Guid);

            try
            {
                // Fills PaymentDetails and CustomerData on the action; it must run before
                // CloseAccount, which receives the action.
                ProcessPaymentResponseAndAction(request, action);

                // A null result means nothing was closed and is reported as NO_ORDERS_TO_SEND.
                var billResult = MobileOrders.MobileOperationsCommon.CloseAccount(databaseUniversal, action)
                    ?? throw new MobileException((int)MobileOrders.MobileOperationsCommon.RESULT_CODE.NO_ORDERS_TO_SEND, string.Empty, action.Guid, action.Table);

                MobileOrders.MobileOperationsCommon.ExportPDFAndSendIt(billResult, request.CustomerEmail, sendPDF);

                // Only the document type, series and number of the closed document are returned to
                // the caller.
                return new XDSobaBillResponseDto(billResult.DocumentTypeId, billResult.SerieId, billResult.Number);
            }
            finally
            {
                // Releases the lock by table, while ProcessRequest clears the locks by virtual
                // terminal.
                tableManager.MarkBoardExclusivityReleaseLockIfLocksAreEnabled(action.Table);
            }
        }

        public bool ProcessRequestSendToTableGeneric(IXDSobaRequestDto request, int virtualTerminalId)
        {
            // The arms are tested in order, so if one listed DTO type derived from another, the
            // first arm that matches would win; any other type, including null, throws
            // INVALID_COMMAND.
            return request switch
            {
                XDSobaTableOrderRequestDto orderRequest => ProcessRequestSendToTable(orderRequest, virtualTerminalId),
                XDSobaTableOrderVoidRequestDto voidRequest => ProcessRequestSendToTableVoid(voidRequest, virtualTerminalId),
                XDSobaTableOrderTransferRequestDto transferRequest => ProcessRequestSendToTableTransfer(transferRequest, virtualTerminalId),
                _ => throw new MobileException((int)MobileOrders.MobileOperationsCommon.RESULT_CODE.INVALID_COMMAND, "Unsupported request type.", string.Empty, 0)
            };
        }

        private bool ProcessRequestSendToTable(XDSobaTableOrderRequestDto request, int virtualTerminalId)
        {
            // A null or item-less request makes the converter return null, which becomes
            // INVALID_COMMAND for that table.
            var mobileAction = ConvertToMobileAction(request)
                ?? throw new MobileException((int)MobileOrders.MobileOperationsCommon.RESULT_CODE.INVALID_COMMAND, string.Empty, string.Empty, request.TableId);

            return ProcessRequest(mobileAction, virtualTerminalId);
        }

        private bool ProcessRequestSendToTableVoid(XDSobaTableOrderVoidRequestDto request, int virtualTerminalId)
        {
            var mobileAction = ConvertToMobileAction(request)
                ?? throw new MobileException((int)MobileOrders.MobileOperationsCommon.RESULT_CODE.INVALID_COMMAND, string.Empty, string.Empty, request.TableId);

            // The action starts as AddOrder and is switched to VoidOrder so that ProcessRequest
            // dispatches it to VoidOrder.
            mobileAction.Action = MobileAction.ActionType.VoidOrder;

            return ProcessRequest(mobileAction, virtualTerminalId);
        }

        private bool ProcessRequestSendToTableTransfer(XDSobaTableOrderTransferRequestDto request, int virtualTerminalId)
        {
            // The source table is the table that gets locked and validated; the destination goes
            // in AdditionalInfo.
            var mobileAction = ConvertToMobileAction(request)
                ?? throw new MobileException((int)MobileOrders.MobileOperationsCommon.RESULT_CODE.INVALID_COMMAND, string.Empty, string.Empty, request.SourceTableId);

            // The action is switched to TransferAccount, which ProcessRequest rejects under the
            // POSCHEC program.
            mobileAction.Action = MobileAction.ActionType.TransferAccount;

            return ProcessRequest(mobileAction, virtualTerminalId);
        }

        private MobileAction ConvertToMobileAction(XDSobaTableOrderRequestDto request)
        {
            // Null, null items and an empty item list are all treated the same way, by returning
            // null.
            if (request is null || request.Items == null || request.Items.Count == 0)
            {
                return null;
            }

            _logger.Debug("request: {0}", request);

            var mobileAction = GetDefaultMobileAction(request.TableId, request.EmployeeId);
            // Top-level items get parent position -1, an empty parent guid and depth 1.
            ConvertToMobileOrderItems(request, mobileAction, request.Items, -1, string.Empty, 1);

            _logger.Debug("===============Converting XDSobaTableOrderRequestDto to MobileAction.======================");
            _logger.Debug("mobileaction: {0}", mobileAction);

            return mobileAction;
        }

        private MobileAction ConvertToMobileAction(XDSobaTableOrderVoidRequestDto request)
        {
            if (request is null || request.Items == null || request.Items.Count == 0)
            {
                return null;
            }

            _logger.Debug("request: {0}", request);

            // Because request has the void DTO type, this call binds to the void overload, which
            // keeps the client's UniqueId and looks up cancellation reasons.
            var mobileAction = GetDefaultMobileAction(request.TableId, request.EmployeeId);
            ConvertToMobileOrderItems(request, mobileAction, request.Items, -1, string.Empty, 1);

            _logger.Debug("===============Converting XDSobaTableOrderRequestDto to MobileAction.======================");
            _logger.Debug("mobileaction: {0}", mobileAction);

            return mobileAction;
        }

        private MobileAction ConvertToMobileAction(XDSobaTableOrderTransferRequestDto request)
        {
            if (request is null || request.Items == null || request.Items.Count == 0)
            {
                return null;
            }

            _logger.Debug("request: {0}", request);

            var mobileAction = GetDefaultMobileAction(request.SourceTableId, request.EmployeeId);
            // The destination table id is carried as text in AdditionalInfo, the only place the
            // transfer target is stored on the action.
            mobileAction.AdditionalInfo = request.DestinationTableId.ToString();
            ConvertToMobileOrderItems(request, mobileAction, request.Items, -1, string.Empty, 1);

            _logger.Debug("===============Converting XDSobaTableOrderRequestDto to MobileAction.======================");
            _logger.Debug("mobileaction: {0}", mobileAction);

            return mobileAction;
        }

        /// <summary>
        /// Flattens a nested item tree depth-first into action.Orders, with each parent placed just
        /// before its children. Depth 1 is the top level and nesting up to depth 10 is accepted; a
        /// list reached at depth 11 throws INVALID_COMMAND.
        /// </summary>
        private static void ConvertToMobileOrderItems(XDSobaTableOrderRequestDto request, MobileAction action, List<XDSobaOrderItemDto> list, int parentPosition, string parentGuid, int recursionCurrentDepth)
        {
            if (recursionCurrentDepth > 10)
            {
                throw new MobileException((int)MobileOrders.MobileOperationsCommon.RESULT_CODE.INVALID_COMMAND, "Maximum recursion depth exceeded.", action.Guid, action.Table);
            }

            foreach (var orderDto in list)
            {
                // Each line gets a new guid, so children link to this server-made guid and not to
                // any id from the request. Total is price times quantity, so a price of 2.5 and a
                // quantity of 3 give 7.5.
                var mobileOrder = new MobileOrder
                {
                    Guid = Guid.NewGuid().ToString(),
                    Employee = request.EmployeeId,
                    ItemId = orderDto.KeyId,
                    Quantity = orderDto.Quantity,
                    Price = orderDto.Price,
                    LineLevel = orderDto.OptionsLineId,
                    AdditionalInfo = string.Empty,
                    CancellationReason = null,
                    Total = orderDto.Price * orderDto.Quantity,
                    ParentPosition = parentPosition,
                    Ratio = 1,
                };

                // An empty or whitespace KeyId marks a free-text observation, whose text is taken
                // from Description.
                if (string.IsNullOrWhiteSpace(orderDto.KeyId))
                {
                    mobileOrder.ItemType = (int)ItemBE.ItemTypeEnum.Observation;
                    mobileOrder.AdditionalInfo = orderDto.Description;
                }
                else
                {
                    // A KeyId missing from the global item dictionary leaves item null, so
                    // ItemType falls back to 0.
                    RalnoRa.Utils.GlobalVars.GlobalDictionaryItems.TryGetValue(orderDto.KeyId, out ItemBE item);
                    mobileOrder.ItemType = item?.ItemType ?? 0;
                }

                // Only Modi and Observation lines get ParentGuid; every line still records
                // ParentPosition.
                if (mobileOrder.ItemType == (int)ItemBE.ItemTypeEnum.Modi
                    || mobileOrder.ItemType == (int)ItemBE.ItemTypeEnum.Observation)
                {
                    mobileOrder.ParentGuid = parentGuid;
                }

                action.Orders.Add(mobileOrder);

                var subItems = orderDto.SubItems;
                if (subItems != null && subItems.Count > 0)
                {
                    // The parent was just added, so Count - 1 is its index. With two top-level
                    // items already added, the second item's children get ParentPosition 1.
                    ConvertToMobileOrderItems(request, action, orderDto.SubItems, action.Orders.Count - 1, mobileOrder.Guid, recursionCurrentDepth + 1);
                }
            }
        }

        /// <summary>
        /// Same flattening and depth limit as the add overload, but the line guid and item type
        /// come from the request, so voids refer to lines that already exist.
        /// </summary>
        private static void ConvertToMobileOrderItems(XDSobaTableOrderVoidRequestDto request, MobileAction action, List<XDSobaOrderVoidItemDto> list, int parentPosition, string parentGuid, int recursionCurrentDepth)
        {
            if (recursionCurrentDepth > 10)
            {
                throw new MobileException((int)MobileOrders.MobileOperationsCommon.RESULT_CODE.INVALID_COMMAND, "Maximum recursion depth exceeded.", action.Guid, action.Table);
            }

            foreach (var orderDto in list)
            {
                // A reason id of zero or less gives no cancellation reason; otherwise the reason
                // is looked up in the global list.
                var cancellationReason = orderDto.CancellationReasonId > 0
                    ? GlobalVars.GlobalListReasonsCancellation.Find(x => x.Id == orderDto.CancellationReasonId)
                    : null;

                var mobileOrder = new MobileOrder
                {
                    Guid = orderDto.UniqueId,
                    Employee = request.EmployeeId,
                    ItemId = orderDto.KeyId,
                    Quantity = orderDto.Quantity,
                    AdditionalInfo = string.Empty,
                    CancellationReason = cancellationReason,
                    ParentPosition = parentPosition,
                    Ratio = 1,
                    ItemType = orderDto.ItemType
                };

                if (mobileOrder.ItemType == (int)ItemBE.ItemTypeEnum.Modi
                    || mobileOrder.ItemType == (int)ItemBE.ItemTypeEnum.Observation)
                {
                    mobileOrder.ParentGuid = parentGuid;
                }

                action.Orders.Add(mobileOrder);

                var subItems = orderDto.Items;
                if (subItems != null && subItems.Count > 0)
                {
                    ConvertToMobileOrderItems(request, action, orderDto.Items, action.Orders.Count - 1, mobileOrder.Guid, recursionCurrentDepth + 1);
                }
            }
        }

        /// <summary>
        /// Same flattening as the other overloads; lines are identified only by UniqueId and type,
        /// with ItemId left empty.
        /// </summary>
        private static void ConvertToMobileOrderItems(XDSobaTableOrderTransferRequestDto request, MobileAction action, List<XDSobaOrderTransferItemDto> list, int parentPosition, string parentGuid, int recursionCurrentDepth)
        {
            if (recursionCurrentDepth > 10)
            {
                throw new MobileException((int)MobileOrders.MobileOperationsCommon.RESULT_CODE.INVALID_COMMAND, "Maximum recursion depth exceeded.", action.Guid, action.Table);
            }

            foreach (var orderDto in list)
            {
                var mobileOrder = new MobileOrder
                {
                    Guid = orderDto.UniqueId,
                    Employee = request.EmployeeId,
                    ItemId = string.Empty,
                    Quantity = orderDto.Quantity,
                    AdditionalInfo = string.Empty,
                    ParentPosition = parentPosition,
                    Ratio = 1,
                    ItemType = orderDto.ItemType
                };

                if (mobileOrder.ItemType == (int)ItemBE.ItemTypeEnum.Modi
                    || mobileOrder.ItemType == (int)ItemBE.ItemTypeEnum.Observation)
                {
                    mobileOrder.ParentGuid = parentGuid;
                }

                action.Orders.Add(mobileOrder);

                var subItems = orderDto.Items;
                if (subItems != null && subItems.Count > 0)
                {
                    ConvertToMobileOrderItems(request, action, orderDto.Items, action.Orders.Count - 1, mobileOrder.Guid, recursionCurrentDepth + 1);
                }
            }
        }

        /// <summary>
        /// Every new action gets a process-wide increasing Id, a new guid, protocol version 2, a
        /// two-element TableLocation and empty order and payment lists that callers fill.
        /// </summary>
        private MobileAction GetDefaultMobileAction(int boardId, int employeeId)
        {
            var mobileAction = new MobileAction
            {
                Action = MobileAction.ActionType.AddOrder,
                Id = Interlocked.Increment(ref _orderSequenceId),
                Table = boardId,
                Guid = Guid.NewGuid().ToString(),
                EmployeeId = employeeId,
                ProtocolVersion = 2,
                TableLocation = new int[2],
                Orders = new List<MobileOrder>(),
                PaymentDetails = new List<MobilePaymentDetail>()
            };

            return mobileAction;
        }

        private bool ProcessRequest(MobileAction action, int virtualTerminalId)
        {
            // The POSCHEC program accepts only table 1 and never accepts transfers.
            if (SolroMex.XDProgram == RalnoRa.License.XDProg.POSCHEC)
            {
                if (action.Table != 1 || action.Action == MobileAction.ActionType.TransferAccount)
                {
                    throw new MobileException((int)MobileOrders.MobileOperationsCommon.RESULT_CODE.INVALID_COMMAND, string.Empty, action.Guid, action.Table);
                }
            }

            // Table numbers must lie between 1 and GlobalMaxBoardNumber, inclusive.
            if (action.Table <= 0 || action.Table > RalnoRa.Utils.GlobalVars.GlobalMaxBoardNumber)
            {
                throw new MobileException((int)MobileOrders.MobileOperationsCommon.RESULT_CODE.UNKNOWN_TABLE, string.Empty, action.Guid, action.Table);
            }

            var tableManager = new TableManager(RalnoRa.Data.DbContexts.NetworkSync);
            var saleZoneBO = new SaleZoneAreaObjectBO(RalnoRa.Data.DbContexts.NetworkSync);
            if (!saleZoneBO.Exists(action.Table))
            {
                // A table that is in range but does not yet exist is created here instead of being
                // rejected.
                saleZoneBO.TouchTable(action.Table);
            }

            // Gives up with SERVICE_IS_NOT_AVAILABLE_AT_THE_MOMENT if the host stays busy for the
            // whole wait of about two seconds.
            if (!WaitUntilXDIsNoLongerBusy())
            {
                throw new MobileException((int)MobileOrders.MobileOperationsCommon.RESULT_CODE.SERVICE_IS_NOT_AVAILABLE_AT_THE_MOMENT, string.Empty, action.Guid, action.Table);
            }

            MobileOrders.MobileOperationsCommon.MarkBoardExclusivityIfLockAreEnabled(tableManager, action.Table, virtualTerminalId, action.Guid);

            var result = false;
            var cancellationReason = string.Empty;

            try
            {
                switch (action.Action)
                {
                    case MobileAction.ActionType.AddOrder:
                        // ProcessOrder and VoidOrder report a problem by filling
                        // cancellationReason through ref; Transfer has no such argument, so it
                        // leaves the reason empty.
                        result = MobileOrders.MobileOperationsCommon.ProcessOrder(action, ref cancellationReason);
                        break;
                    case MobileAction.ActionType.VoidOrder:
                        result = MobileOrders.MobileOperationsCommon.VoidOrder(action, ref cancellationReason);
                        break;
                    case MobileAction.ActionType.TransferAccount:
                        result = MobileOrders.MobileOperationsCommon.Transfer(action, virtualTerminalId);
                        break;
                    default:
                        throw new MobileException((int)MobileOrders.MobileOperationsCommon.RESULT_CODE.INVALID_COMMAND, string.Empty, action.Guid, action.Table);
                }
            }
            finally
            {
                // Clears every lock held by this virtual terminal, even when the operation throws.
                tableManager.MarkBoardExclusivityClearLocksIfLocksAreEnabled(virtualTerminalId);
            }

            // Checked only after the locks are cleared, so a non-empty reason fails the request
            // with NOT_ENOUGH_STOCK and leaves the board unlocked.
            if (cancellationReason != string.Empty)
            {
                throw new MobileException((int)MobileOrders.MobileOperationsCommon.RESULT_CODE.NOT_ENOUGH_STOCK, cancellationReason, action.Guid, action.Table);
            }

            return result;
        }

        private static bool WaitUntilXDIsNoLongerBusy()
        {
            // If none of the seven MainWindow flags is set, the method returns true at once
            // without sleeping.
            if (MainWindow.X64_FLAG || MainWindow.ENVIA_FLAG || MainWindow.SCONTA_FLAG || MainWindow.FCONTA_FLAG || MainWindow.SEGVIA_FLAG || MainWindow.MABERTAS_FLAG || MainWindow.CDIA_FLAG)
            {
                // Checks up to ten times at 200 ms intervals. It leaves the loop as soon as all
                // flags are clear, and returns false if any flag is still set after the tenth
                // sleep, about 2 s in all.
                for (var i = 0; i < 10; i++)
                {
                    Thread.Sleep(200);

                    if (!MainWindow.X64_FLAG && !MainWindow.ENVIA_FLAG && !MainWindow.SCONTA_FLAG && !MainWindow.FCONTA_FLAG && !MainWindow.SEGVIA_FLAG && !MainWindow.MABERTAS_FLAG && !MainWindow.CDIA_FLAG)
                    {
                        break;
                    }

                    if (i == 9)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        private void ProcessPaymentResponseAndAction(XDSobaBillRequestDto paymentResponse, MobileAction action)
        {
            PaymentTypeBE paymentType;

            // A positive PaymentTypeId selects that exact type; zero or a negative id falls back
            // to the first "OU" type that does not send to the checking account.
            if (paymentResponse.PaymentTypeId > 0)
            {
                paymentType = GlobalVars.GlobalListPaymentType.Find(x => x.Id == paymentResponse.PaymentTypeId);
            }
            else
            {
                paymentType = GetPaymentTypeByMechanism("OU", false);
            }

            if (paymentType is null)
            {
                throw new MobileException((int)MobileOrders.MobileOperationsCommon.RESULT_CODE.NO_VALID_PAYMENT_METHOD, string.Empty, action.Guid, action.Table);
            }

            // ValidatePaymentData throws NO_VALID_PAYMENT_METHOD itself for a type it rejects; a
            // false result, meaning a non-positive amount, becomes INVALID_PAYMENT_INFO here.
            if (!ValidatePaymentData(paymentResponse, paymentType, action))
            {
                throw new MobileException((int)MobileOrders.MobileOperationsCommon.RESULT_CODE.INVALID_PAYMENT_INFO, string.Empty, action.Guid, action.Table);
            }

            // One payment line covers the whole TotalAmount, with no tip and no change.
            var paymentDetail = new MobilePaymentDetail
            {
                PaymentType = new MobilePaymentType
                {
                    Id = paymentType.Id,
                    Name = paymentType.Description,
                    PaymentMechanism = paymentType.PaymentMechanism,
                    SendToCheckingAccount = paymentType.SendToCheckingAccount,
                    RequiresExchange = paymentType.RequiresExchange,
                },

                CustomerPhoneNumber = paymentResponse.MobilePhone,
                Amount = paymentResponse.TotalAmount,
                TipValue = decimal.Zero,
                IsChange = false,
            };

            // The mobile phone is stored both in AdditionalInfo and in the customer data; only
            // VAT, email and phone come from the request, and the other customer fields are empty.
            action.AdditionalInfo = paymentResponse.MobilePhone;
            action.CustomerData = new MobileCustomerData
            {
                Address = string.Empty,
                City = string.Empty,
                Name = string.Empty,
                VATNumber = paymentResponse.CustomerVat,
                ZipCode = string.Empty,
                Email = paymentResponse.CustomerEmail,
                MobilePhone = paymentResponse.MobilePhone,
            };

            // Replaces the empty list from GetDefaultMobileAction, so the action carries exactly
            // this one payment.
            action.PaymentDetails = new List<MobilePaymentDetail>(1) { paymentDetail };
        }

        /// <summary>
        /// Rejects a type with SendToCheckingAccount set, and any mechanism other than the four
        /// listed, by throwing; returns false only when the amount is zero or negative.
        /// </summary>
        private bool ValidatePaymentData(XDSobaBillRequestDto paymentResponse, PaymentTypeBE paymentType, MobileAction action)
        {
            if (paymentType.SendToCheckingAccount)
            {
                throw new MobileException((int)MobileOrders.MobileOperationsCommon.RESULT_CODE.NO_VALID_PAYMENT_METHOD, string.Empty, action.Guid, action.Table);
            }

            switch (paymentType.PaymentMechanism)
            {
                case "OU":
                case "NU":
                case "CC":
                case "CD":
                    break;
                default:
                    throw new MobileException((int)MobileOrders.MobileOperationsCommon.RESULT_CODE.NO_VALID_PAYMENT_METHOD, string.Empty, action.Guid, action.Table);
            }

            if (paymentResponse.TotalAmount <= decimal.Zero)
            {
                return false;
            }

            return true;
        }

        private static PaymentTypeBE GetPaymentTypeByMechanism(string paymentMechanism, bool sendToCheckingAccount)
        {
            // Mechanism matching ignores case, and the first matching entry in the global list
            // wins.
            return GlobalVars.GlobalListPaymentType.Find(x => x.PaymentMechanism.Equals(paymentMechanism, StringComparison.InvariantCultureIgnoreCase) && x.SendToCheckingAccount == sendToCheckingAccount);
        }

        /// <summary>
        /// Only records that disposal happened, so later calls return at once; no other state is
        /// changed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposedValue)
            {
                return;
            }

            _disposedValue = true;
        }

        public void Dispose()
        {
            Dispose(true);
            // Stops the runtime from calling a finalizer for this object after disposal.
            GC.SuppressFinalize(this);
        }
    }
}
