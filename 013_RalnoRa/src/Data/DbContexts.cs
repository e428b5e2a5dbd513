using System;
using System.Collections.Generic;

namespace RalnoRa.Data
{
    public static class DbContexts
    {
        /// <summary>
        /// You can set your own db => Inbox.cs not use the actuall connection
        /// </summary>
        public static DbUniversal Inbox = null;
        public static DbUniversal PrinterOrder = null;
        public static DbUniversal KitchenDisplay = null;

        public static DbUniversal ConfigHelper = null;
        
        private static DbUniversal _networkSync = null;
        /// <summary>
        /// You can use a custom DB for backup/networksieze located in different place
        /// </summary>
        public static DbUniversal NetworkSync { 
            get
            {
                // Setting null restores this fallback, so a null comes back only when
                // Db.CurrentDatabase is null.
                if(_networkSync != null)
                    return _networkSync;
                else
                    return Db.CurrentDatabase;
            }
            set { _networkSync = value; }
        }

        /// <summary>
        /// Keys are the declaring type's short name, a dot, and MethodBase.ToString(), e.g.
        /// "OrderForm.Void Save(Int32)". Hints passed to AddToPoolWithHint must match this format
        /// to be found.
        /// </summary>
        private static readonly Dictionary<string, ISqlDA> ScopePool = new Dictionary<string, ISqlDA>();

        /// <summary>
        /// Check to see if the pool contains an DB with the current Scope definition active
        /// </summary>
        public static bool HasActiveScopes()
        {
            if (ScopePool != null && ScopePool.Count > 0)
            {
                //Check stacktrace if a known calling class with scope is held in the pool
                System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace(false); //Skip File info
                var frames = st.GetFrames();

                // Any exception while walking the frames ends the search and reports no scope.
                try
                {
                    // Frames run from the innermost outward, so the nearest registered caller
                    // wins.
                    foreach (System.Diagnostics.StackFrame m in frames)
                    {
                        var scopeHierarchy = m.GetMethod().DeclaringType.Name ?? "Base";
                        var scopeHint = scopeHierarchy + "." + m.GetMethod().ToString();

                        if (ScopePool.ContainsKey(scopeHint))
                            return true;
                    }
                }
                catch { }
            }

            return false;

        }

        /// <summary>
        /// Retrives an active DB connection with scope given by the calling function
        /// </summary>
        public static ISqlDA GetScoped()
        {
            if (ScopePool != null && ScopePool.Count > 0)
            {
                //Check stacktrace if a known calling class with scope is held in the pool
                System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace(false); //Skip File info
                var frames = st.GetFrames();

                // An exception while walking the frames falls through to the throw below.
                try
                {
                    foreach (System.Diagnostics.StackFrame m in frames)
                    {
                        var scopeHierarchy = m.GetMethod().DeclaringType.Name ?? "Base";
                        var scopeHint = scopeHierarchy + "." + m.GetMethod().ToString();

                        if (ScopePool.ContainsKey(scopeHint))
                        {
                            return ScopePool[scopeHint];
                        }
                    }
                }
                catch { }
            }

            throw new Exception("DbUniversal not Initialized");
        }

        /// <summary>
        /// Adds a new Connection to the pool with the given sting.
        /// </summary>
        public static void AddToPoolWithHint(string scopeHint, ISqlDA connection)
        {
            // A duplicate hint keeps the first connection; the new one is neither stored nor
            // closed.
            if (ScopePool.ContainsKey(scopeHint) == false)
            {
                ScopePool.Add(scopeHint, connection);
            }
        }

        /// <summary>
        /// Calls close on connection with scopeHint
        /// </summary>
        public static void DisposeWithHint(string scopeHint)
        {
            // Unknown hints are ignored.
            if (ScopePool.ContainsKey(scopeHint) == false)
                return;

            // The connection is closed before its entry is removed.
            ScopePool[scopeHint].Close();
            ScopePool[scopeHint] = null;
            ScopePool.Remove(scopeHint);
        }

    }
}
