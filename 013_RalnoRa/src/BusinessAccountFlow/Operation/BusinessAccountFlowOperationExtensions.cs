using System;
using RalnoRa.Utils;

namespace RalnoRa.BusinessAccountFlow.Operation
{
    public static class BusinessAccountFlowOperationExtensions
    {
        /// <summary>
        /// The session date and shift the point of sale is working in; the back office keeps no
        /// session, so there the operation is left as it is.
        /// </summary>
        public static T WithPosApplicationData<T>(this T operation) where T : BusinessAccountFlowOperation
        {
            if (!SolroMex.IsGC && GlobalVars.GlobalXConfigBE != null)
            {
                operation.ApplicationSessionDate = GlobalVars.GlobalXConfigBE.SessionDate;
                operation.Shift = GlobalVars.GlobalXConfigBE.Shift;
            }
            return operation;
        }

        /// <summary>
        /// The movement takes the document's dates: it happens when the document was created and
        /// is paid on its due date (on the creation date when it has none).
        /// </summary>
        public static T WithDocumentDateRules<T>(this T operation, DateTime createDate, DateTime dueDate) where T : BusinessAccountFlowOperation
        {
            operation.OsDate = createDate;
            operation.PaymentDate = dueDate == default(DateTime) ? createDate : dueDate;
            return operation;
        }
    }
}
