using System;
using System.Diagnostics;

namespace RalnoRa.Data {
    /// <summary>
    /// If contextCall throws, DisposeWithHint still runs and the pooled context is removed
    /// from its hint.
    /// </summary>
    public static class DbWrapper {
        public static T WrapWithContext<T>(Func<T> contextCall) {
            // GetFrame(1) is the direct caller, so the hint names the method that called this
            // wrapper; if the runtime inlines that caller, a different frame is taken.
            var method = new StackTrace(false).GetFrame(1).GetMethod();
            // Hint is "TypeName.MethodSignature", or "Base." plus the signature when there is no
            // declaring type; two overlapping calls from the same method would share one hint.
            var hint = $"{method.DeclaringType?.Name ?? "Base"}.{method.ToString()}";
            // make sure we have a dbContext
            DbContexts.AddToPoolWithHint(hint, Db.CurrentDatabase.Clone().GetUnderlyingConnection());
            // execute function
            try {
                return contextCall();
            } finally {
                // dispose
                DbContexts.DisposeWithHint(hint);
            }
        }
        public static void WrapWithContext(Action contextCall) {
            var method = new StackTrace(false).GetFrame(1).GetMethod();
            var hint = $"{method.DeclaringType?.Name ?? "Base"}.{method.ToString()}";
            // make sure we have a dbContext
            DbContexts.AddToPoolWithHint(hint, Db.CurrentDatabase.Clone().GetUnderlyingConnection());
            // execute function
            try {
                contextCall();
            } finally {
                // dispose
                DbContexts.DisposeWithHint(hint);
            }
        }
        /// <summary>
        /// If contextCall throws, no new transaction is started afterwards.
        /// </summary>
        public static T CommitBeforeExecute<T>(Func<T> contextCall) {
            // commit any started transaction
            Db.CurrentDatabase.CommitTransaction();
            // execute function
            var returnObj = contextCall();
            // reopen the transaction
            Db.CurrentDatabase.StartTransaction();
            return returnObj;
        }
        public static void CommitBeforeExecute(Action contextCall) {
            // commit any started transaction
            Db.CurrentDatabase.CommitTransaction();
            // execute function
            contextCall();
            // reopen the transaction
            Db.CurrentDatabase.StartTransaction();
        }
    }
}
