using RalnoRa.Entities;

namespace XRest.Util.MobileOrders
{
    internal partial class MobileOperationsCommon
    {
        /// <summary>
        /// Why an action of a waiter's handheld failed, as the MobileException code the handheld
        /// receives (MobileException.CodeId); the card payment failures (MB WAY) are 1201 to 1204.
        /// </summary>
        internal enum ErrorCode
        {
            TableDoesNotExist = MobileException.CodeId.NONEXISTENT_TABLE,
            OrderProcessingError = MobileException.CodeId.ACTION_FAILED,
            UserReportPermissionDenied = MobileException.CodeId.ACTION_FAILED_NO_PERMISSION,
            OrderCardBalanceInsufficient = MobileException.CodeId.ACTION_FAILED_INSUFFICIENT_BALANCE,
            OrderCardMaxConsumptionLimitReached = MobileException.CodeId.ACTION_FAILED_LIMIT_EXCEEDED,
            OrderCardHasNoBalance = MobileException.CodeId.ACTION_FAILED_NO_BALANCE,
            TableDoesNotHaveItems = MobileException.CodeId.TABLE_IS_EMPTY,
            TableLocked = MobileException.CodeId.TABLE_IS_IN_USE,
            OrderCardOrTableIsBusy = MobileException.CodeId.TABLE_IS_IN_USE,
            OrderCardOrTableIsInactive = MobileException.CodeId.TABLE_IS_INACTIVE,
            OrderCardIsLocked = MobileException.CodeId.TABLE_IS_INACTIVE,
            AmountBelowOne = 1201,
            TransactionExpired = 1202,
            NullResponse = 1203,
            GenericError = 1204
        }

        /// <summary>
        /// The answers of the self-service terminals' requests (XDSoba) that fail, as
        /// MobileException codes in the same ranges.
        /// </summary>
        internal enum RESULT_CODE
        {
            SERVICE_IS_NOT_AVAILABLE_AT_THE_MOMENT = MobileException.CodeId.SERVER_IS_BUSY,
            UNKNOWN_TABLE = MobileException.CodeId.NONEXISTENT_TABLE,
            INVALID_COMMAND = MobileException.CodeId.ACTION_FAILED,
            NOT_ENOUGH_STOCK = 805,
            NO_VALID_PAYMENT_METHOD = 806,
            INVALID_PAYMENT_INFO = 807,
            NO_ORDERS_TO_SEND = MobileException.CodeId.TABLE_IS_EMPTY
        }
    }
}
