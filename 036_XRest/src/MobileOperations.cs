/*
 * Handles handheld requests. ProcessQueue looks up credentials and print-job settings for the
 * token, skips actions already seen under the same token and id, waits for busy flags on the main
 * window, locks the table to a web-service virtual terminal, dispatches by action type and
 * releases the lock in a finally block. Bill and PartialPay run through CloseAccounts, which
 * records certain failure codes so that a repeat of the same action raises the same error again.
 * The Update overloads write edits to items, employees and tables, and Token checks the module
 * licence and the token and fetches credentials. The processed-action dictionary and the warning
 * text are static and shared by every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Data.DeviceAuth;
using RalnoRa.Entities;
using RalnoRa.Entities.DeviceAuth;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using XRest.Util;
using XRest.Util.MobileOrders;
using Log = RalnoRa.Utils.Log;

namespace XRest
{
    partial class MobileOperations
    {
        /// <summary>
        /// Keyed by (token, Guid or Id). Entries are added when an action returns true, or when a
        /// close fails with code 1201 to 1204.
        /// </summary>
        private static Dictionary<Tuple<string, string>, MobileActionProcessingStatus> _processedOrdersList = new Dictionary<Tuple<string, string>, MobileActionProcessingStatus>();
        /// <summary>
        /// Filled by reference from ProcessOrder and VoidOrder; a non-empty value after dispatch
        /// becomes MobileException 100.
        /// </summary>
        private static string _warningMessages;
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        #region Action Processing
        /// <summary>
        /// Returns true on success or on a repeat of a recorded action, and false when the busy
        /// flags stay set or the handler reports failure; errors surface as MobileException.
        /// </summary>
        public static bool ProcessQueue(PostActionMessage message)
        {
            // Cleared first because the field is static and would otherwise carry text from the
            // previous call.
            _warningMessages = "";

            MobileAction action = null;
            Dictionary<PrintJobDocumentType, MobileDevicePrintJobConfiguration> mobilePrintJobs = null;
            if (message != null)
            {
                action = message.Action;

                // GetCredentials returns null on any exception, which leaves mobilePrintJobs null
                // and sends the print-based actions on with a null configuration.
                TorveVoCredentials credential = Token.GetCredentials(message.Token);
                if (credential != null)
                    mobilePrintJobs = new TorveVoMobileDevicePrintJobProvider(DbContexts.NetworkSync).SetTokenAndDeviceInfoForAllPrintJobs(credential.CredentialId, message.Token, credential.Device);
            }

            // A null message also ends here, since action then stays null.
            if (action == null)
                throw new MobileException(800);

            // message is non-null here, because a non-null action could only come from it.
            var actionStatus = new MobileActionProcessingStatus(message.Token, action);

            // A repeat is never run again: ProcessQueueActionStatusReact throws if a code 1201 to
            // 1204 was stored for it, and otherwise true is returned.
            if (_processedOrdersList.ContainsKey(actionStatus.Key))
            {
                Log.Write($"[XDORDERS] - Action already processed (Guid/Id:{actionStatus.Key})");
                actionStatus = _processedOrdersList[actionStatus.Key];
                ProcessQueueActionStatusReact(actionStatus, action);
                return true;
            }

            // Table numbers above the configured maximum are rejected with 700, the same code
            // Discount uses for a table that does not exist.
            if (action.Table > GlobalVars.GlobalMaxBoardNumber)
            {
                throw new MobileException(700, string.Empty, action.Guid, action.Table);
            }

            var tableManager = new TableManager(DbContexts.NetworkSync);
            var saleZoneAreaObjectBO = new SaleZoneAreaObjectBO(DbContexts.NetworkSync);

            // Creates the table record when it is missing, so the lock and the handlers find a row
            // to work on.
            if(!saleZoneAreaObjectBO.Exists(action.Table))
                saleZoneAreaObjectBO.TouchTable(action.Table);

            // Polls up to 10 times at 200 ms, about 2 seconds in all. If the flags clear on the
            // third poll, the loop breaks after about 600 ms. If they are still set after the
            // tenth poll, false is returned before any lock is taken and nothing is recorded.
            if (MainWindow.X64_FLAG || MainWindow.ENVIA_FLAG || MainWindow.SCONTA_FLAG || MainWindow.FCONTA_FLAG || MainWindow.SEGVIA_FLAG || MainWindow.MABERTAS_FLAG || MainWindow.CDIA_FLAG)
            {
                for (int i = 0; i < 10; i++)
                {
                    System.Threading.Thread.Sleep(200);
                    if (!(MainWindow.X64_FLAG || MainWindow.ENVIA_FLAG || MainWindow.SCONTA_FLAG || MainWindow.FCONTA_FLAG || MainWindow.SEGVIA_FLAG || MainWindow.MABERTAS_FLAG || MainWindow.CDIA_FLAG))
                    {
                        break;
                    }
                    else if (i == 9)
                    {
                        return false;
                    }
                }
            }


            // The virtual terminal identifies this request as the lock owner; the same id is
            // passed to the release in the finally block.
            int vTerminalID = VirtualTerminalBO.GetInstance().RequestVirtualTerminal(EnumVirtualTerminalType.WebService);

            MobileOperationsCommon.MarkBoardExclusivityIfLockAreEnabled(tableManager, action.Table, vTerminalID, action.Guid);

            MobileDevicePrintJobConfiguration mobilePrintJob = null;

            bool result;
            try
            {
                // Any action type without a case here raises 800.
                switch (action.Action)
                {
                    case MobileAction.ActionType.Order:

                        result = MobileOperationsCommon.ProcessOrder(action, ref _warningMessages);
                        break;

                    case MobileAction.ActionType.Annul:
                        result = MobileOperationsCommon.VoidOrder(action, ref _warningMessages);
                        break;

                    case MobileAction.ActionType.SubTotal:
                        // When no SubTotal print job is configured, mobilePrintJob stays null and
                        // is passed on as null.
                        if (mobilePrintJobs != null)
                            mobilePrintJobs.TryGetValue(PrintJobDocumentType.SubTotal, out mobilePrintJob);

                        result = SubTotal(action, mobilePrintJob);
                        break;

                    case MobileAction.ActionType.Bill:
                        if (mobilePrintJobs != null)
                            mobilePrintJobs.TryGetValue(PrintJobDocumentType.FiscalDocument1, out mobilePrintJob);

                        // Bill and PartialPay share CloseAccounts so both record the same failure
                        // codes against actionStatus.
                        result = CloseAccounts(action, mobilePrintJob, actionStatus, CloseAccount);
                        break;

                    case MobileAction.ActionType.PartialPay:
                        if (mobilePrintJobs != null)
                            mobilePrintJobs.TryGetValue(PrintJobDocumentType.FiscalDocument1, out mobilePrintJob);

                        result = CloseAccounts(action, mobilePrintJob, actionStatus, PartialPay);
                        break;

                    case MobileAction.ActionType.Transfer:
                        result = MobileOperationsCommon.Transfer(action, vTerminalID);
                        break;

                    case MobileAction.ActionType.Discount:
                        result = Discount(action);
                        break;

                    default:
                        throw new MobileException(800, string.Empty, action.Guid, action.Table);
                }
            }
            finally
            {
                // Runs whether dispatch returned or threw, so a failed action does not leave the
                // table locked.
                tableManager.MarkBoardExclusivityClearLocksIfLocksAreEnabled(vTerminalID, false);
            }

            // Only true results are recorded, so a false result can be retried under the same key
            // and will run again.
            if (result)
                _processedOrdersList.Add(actionStatus.Key, actionStatus);

            // Checked after recording, so an action that returned true but left warnings is stored
            // yet still reported as error 100; a retry then takes the repeat path and returns
            // true.
            if (_warningMessages != string.Empty)
                throw new MobileException(100, _warningMessages, action.Guid, action.Table);

            return result;
        }

        #region Action CloseAccounts delegate call

        /// <summary>
        /// Signature shared by CloseAccount and PartialPay, so CloseAccounts can wrap either one.
        /// </summary>
        delegate bool CreateInvoice(MobileAction action, MobileDevicePrintJobConfiguration mobilePrintJob);

        /// <summary>
        /// Returns the handler's result unchanged. A MobileException, thrown directly or as the
        /// inner exception of an AggregateException, is tagged and possibly recorded, then rethrown
        /// with throw so the original stack is kept.
        /// </summary>
        private static bool CloseAccounts(MobileAction action, MobileDevicePrintJobConfiguration mobilePrintJob, MobileActionProcessingStatus actionStatus, CreateInvoice functionCall)
        {
            try
            {
                return functionCall(action, mobilePrintJob);
            }
            catch (MobileException e)
            {
                CloseAccountsParseException(e, action, actionStatus);
                throw;
            }
            catch (AggregateException ae)
            {
                // Only the InnerException property is examined, not every exception inside the
                // aggregate.
                if (ae.InnerException is MobileException)
                    CloseAccountsParseException(ae.InnerException as MobileException, action, actionStatus);
                throw;
            }
        }

        /// <summary>
        /// Stamps the action's Guid and table on the exception, so the caller sees which action
        /// failed. Codes 1201 to 1204 are stored under the action's key, either by updating an
        /// existing entry or by adding this one. Any other code is left unrecorded, so a retry of
        /// that action runs again.
        /// </summary>
        private static void CloseAccountsParseException(MobileException ex, MobileAction action, MobileActionProcessingStatus actionStatus)
        {
            ex.ActionGuid = action.Guid;
            ex.TableId = action.Table;
            switch(ex.Code)
            {
                case 1201:
                case 1202:
                case 1203:
                case 1204:
                    MobileActionProcessingStatus actionRegistered;
                    if (_processedOrdersList.TryGetValue(actionStatus.Key, out actionRegistered))
                        actionRegistered.CodeId = ex.Code;
                    else
                    {
                        actionStatus.CodeId = ex.Code;
                        _processedOrdersList.Add(actionStatus.Key, actionStatus);
                    }
                    break;
            }
        }

        private static void ProcessQueueActionStatusReact(MobileActionProcessingStatus actionStatus, MobileAction action)
        {
            // Maps each stored code to a text id for Language.Translate. Any other CodeId,
            // including 0 on an action recorded after success, yields 0 and no exception.
            int value = actionStatus.CodeId == 1201 ? 46434 :
                        actionStatus.CodeId == 1202 ? 46213 :
                        actionStatus.CodeId == 1203 ? 46426 :
                        actionStatus.CodeId == 1204 ? 46083 : 
                        0;
            if (value != 0)
            {
                throw new MobileException(actionStatus.CodeId, Language.Translate(value), action.Guid, action.Table);
            }
        }

        #endregion

        /// <summary>
        /// Success means the first element of the returned tuple is non-null. The work runs on a
        /// cloned context.
        /// </summary>
        private static bool SubTotal(MobileAction action, MobileDevicePrintJobConfiguration mobilePrintJob)
        {
            var grillPrints = MobileOperationsCommon.SubTotal(DbContexts.NetworkSync.Clone(), action, mobilePrintJob);
            return grillPrints.Item1 != null;
        }

        /// <summary>
        /// Success means CloseAccount returned a non-null result.
        /// </summary>
        private static bool CloseAccount(MobileAction action, MobileDevicePrintJobConfiguration mobilePrintJob)
        {
            return MobileOperationsCommon.CloseAccount(DbContexts.NetworkSync.Clone(), action, mobilePrintJob) != null;
        }

        /// <summary>
        /// Unlike SubTotal and CloseAccount, no cloned context is passed here.
        /// </summary>
        private static bool PartialPay(MobileAction action, MobileDevicePrintJobConfiguration mobilePrintJob)
        {
            return MobileOperationsCommon.PartialPay(action, mobilePrintJob) != null;
        }

        /// <summary>
        /// Checks the discount permission (801) and that the table exists (700) before touching
        /// anything. When AdditionalInfo is null or empty, nothing is changed and true is returned.
        /// </summary>
        private static bool Discount(MobileAction action)
        {
            if (!Function.ValidatePermission(action.EmployeeId, Permission.DiscountsInTable))
                throw new MobileException(801, string.Empty, action.Guid, action.Table);
            
            var dbContext = DbContexts.NetworkSync.Clone();
            var sap = new SaleZoneAreaObjectProvider(dbContext);
            var table = sap.Get(action.Table);
            if (table != null)
                MobileOperationsCommon.VerifyTableStateAndPermissions(dbContext, action, table);
            else
                throw new MobileException(700, string.Empty, action.Guid, action.Table);
            
            Logger.Debug("{Method}: tableID:{tableID}.", "Discount", action.Table);
            var dp = new SalesDocumentProvider(dbContext);
            var bbo = new DocumentBodyBO(dbContext);

            decimal discountPercent = 0;

            if (!string.IsNullOrEmpty(action.AdditionalInfo))
            {
                // Only the first '|' field is read. If it does not parse as a decimal, a plain
                // Exception with translated text is thrown rather than a MobileException.
                var additionalInfo = action.AdditionalInfo.Split('|');
                if (additionalInfo.Length > 0 && !StringUtils.TryGetDecimal(additionalInfo[0], out discountPercent))
                    throw new Exception(Language.Translate(14481));

                // A table whose current total is 0 is rejected with 810 before any line is
                // changed.
                if (bbo.GetCurrentTotal(action.Table) == 0)
                    throw new MobileException(810, string.Empty, action.Guid, action.Table);

                decimal tableTotal = 0;
                decimal nonDiscountableTotal = 0;

                // The first pass covers the shared TmpDocumentsTables store. Each discountable
                // line gets the percentage, is recalculated and saved, and its Total is added to
                // tableTotal. Every other line adds to nonDiscountableTotal.
                var items = dp.GetAllTableDocuments("TmpDocumentsTables", action.Table, false);
                if (items != null)
                for (int i = 0; i < items.Count; i++)
                {
                    if (((ItemType)items[i].ItemType).CanApplyDiscount())
                    {
                        items[i].DiscountValue = discountPercent;
                        bbo.CalculateBody(items[i], true);
                        dp.DocumentBodyUpdate(items[i], "TmpDocumentsTables");
                        tableTotal += items[i].Total;
                    }
                    else
                        nonDiscountableTotal += items[i].Total;
                }

                // The second pass repeats the same steps on this terminal's own TmpDocumentsBodys
                // table.
                items = dp.GetAllTableDocuments("TmpDocumentsBodys" + IniFile.Terminal, action.Table, false);
                if (items != null)
                for (int i = 0; i < items.Count; i++)
                {
                    if (((ItemType)items[i].ItemType).CanApplyDiscount())
                    {
                        items[i].DiscountValue = discountPercent;
                        bbo.CalculateBody(items[i], true);
                        dp.DocumentBodyUpdate(items[i], "TmpDocumentsBodys" + IniFile.Terminal);
                        tableTotal += items[i].Total;
                    }
                    else
                        nonDiscountableTotal += items[i].Total;
                }

                // Worked example: discountable lines summing to 100, a 10 percent discount and 20
                // of non-discountable lines give 100 - 10 + 20 = 110. The result is rounded to the
                // currency's decimal places, with halves rounded away from zero.
                tableTotal = Math.Round(tableTotal - (tableTotal * (discountPercent / 100)) + nonDiscountableTotal, GlobalVars.GlobalActualCurrency.DecimalPlaces, MidpointRounding.AwayFromZero);

                table.Total = tableTotal;

                // Persists the table row with its new total.
                DataOperationsManager.Save(sap, table, false);
            }

            Logger.Debug("{Method}: tableID:{tableID}. Completed", "Discount", action.Table);
            return true;
        }

        #endregion

        /// <summary>
        /// Dispatches on the runtime type. A null object or any other type throws
        /// NotImplementedException.
        /// </summary>
        public static bool Update(object obj)
        {
            if (obj is MobileItem)
                return Update((MobileItem)obj);
            else if (obj is MobileUser)
                return Update((MobileUser)obj);
            else if (obj is MobileBoard)
                return Update((MobileBoard)obj);
            else
                throw new NotImplementedException("MobileOperations > Update. This object can't be updated");
        }

        private static bool Update(MobileItem mobileItem)
        {
            // Looks the item up in the global in-memory list, not the database. An unknown Id
            // returns false without saving.
            var itemBe = GlobalVars.GlobalListItemBE.FirstOrDefault(x => x.KeyId == mobileItem.Id);

            if (itemBe == null)
                return false;

            itemBe.Description = mobileItem.Name;
            itemBe.ShortName1 = mobileItem.ShortName;
            itemBe.AskingPrice = mobileItem.AskPrice;
            itemBe.RetailPrice1 = (decimal)mobileItem.RetailPrice1;
            itemBe.RetailPrice2 = (decimal)mobileItem.RetailPrice2;
            itemBe.RetailPrice3 = (decimal)mobileItem.RetailPrice3;
            itemBe.RetailPrice4 = (decimal)mobileItem.RetailPrice4;
            itemBe.RetailPrice5 = (decimal)mobileItem.RetailPrice5;

            var success = new ItemProvider(DbContexts.NetworkSync.Clone()).Save(itemBe, false);

            // OnUpdate runs only after a successful save.
            if (success)
                DataOperationsManager.OnUpdate(itemBe);

            return success;
        }

        private static bool Update(MobileUser mobileUser)
        {
            // Employees are found the same way in the global employee list. Only the name and the
            // two phone fields are copied.
            var userBe = GlobalVars.GlobalListEmployee.FirstOrDefault(x => x.Id == mobileUser.Id);

            if (userBe == null)
                return false;

            userBe.Name = mobileUser.Name;
            userBe.Phone = mobileUser.Phone;
            userBe.MobilePhone = mobileUser.MobilePhone;

            var success = new UserProvider(DbContexts.NetworkSync.Clone()).Save(userBe, false);

            if (success)
                DataOperationsManager.OnUpdate(userBe);

            return success;
        }

        /// <summary>
        /// A table not found by DbSelect is created as free, with total 0, on this terminal,
        /// without taking a lock, and true is returned whatever Save reports. An existing table is
        /// renamed under the same lock-and-release pattern as ProcessQueue.
        /// </summary>
        private static bool Update(MobileBoard mobileBoard)
        {
            var dbContext = DbContexts.NetworkSync.Clone();
            var sap = new SaleZoneAreaObjectProvider(dbContext);
            var sbo = new SaleZoneAreaObjectBO(dbContext);
            var tableManager = new TableManager(dbContext);

            var saleZoneAreaObjectBe = sbo.DbSelect(mobileBoard.Id);

            if (saleZoneAreaObjectBe == null)
            {
                saleZoneAreaObjectBe = new SaleZoneAreaObjectBE
                {
                    Id = mobileBoard.Id,
                    Status = Convert.ToInt32(BoardStatus.Free),
                    Total = 0m,
                    Terminal = IniFile.Terminal,
                    Description = mobileBoard.Name
                };

                DataOperationsManager.Save(sap, saleZoneAreaObjectBe, true);

                return true;
            }

            int vTerminalID = VirtualTerminalBO.GetInstance().RequestVirtualTerminal(EnumVirtualTerminalType.WebService);

            MobileOperationsCommon.MarkBoardExclusivityIfLockAreEnabled(tableManager, mobileBoard.Id, vTerminalID, string.Empty);

            try
            {
                saleZoneAreaObjectBe.Description = mobileBoard.Name;

                return DataOperationsManager.Save(sap, saleZoneAreaObjectBe, false);
            }
            finally
            {
                tableManager.MarkBoardExclusivityClearLocksIfLocksAreEnabled(vTerminalID, false);
            }
        }

        public static class Token
        {
            /// <summary>
            /// Checks the module licence first (900), then the token (600).
            /// </summary>
            public static void Validate(string token)
            {
                if (!FunctionValidation.CanUseXDOrdersModule())
                    throw new MobileException(900);

                if (!IsValid(token))
                    throw new MobileException(600);
            }

            private static bool IsValid(string token)
            {
                return DeviceAuthenticationProvider.IsValid(token);
            }

            /// <summary>
            /// Any exception, including a token with no device record, returns null, so callers
            /// must handle null.
            /// </summary>
            public static TorveVoCredentials GetCredentials(string token)
            {
                try
                {
                    var torvevo_deviceauth = new DeviceAuthenticationProvider(DbContexts.NetworkSync);
                    var torvevo_credentials = new TorveVoCredentialsProvider(DbContexts.NetworkSync);

                    return torvevo_credentials.Get(torvevo_deviceauth.Get(token).CredentialId);
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }
    }
}
