/*
 * Routes the application's database work through two shared DbUniversal instances held in static
 * fields: one for the main store and one for a temporary store. Configure builds both from IniFile
 * settings and has to run before any other member, because every wrapper dereferences one of those
 * fields. Most wrappers make a single DbUniversal call inside try/catch and turn the outcome into
 * a status, logging failures through Log.Write. Four static events are subscribed without locks
 * and are raised through the public On* methods.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Threading;
using RalnoRa.Entities;
using RalnoRa.Utils;
using RalnoRa.Exceptions;
using RalnoRa.Data;


namespace RalnoRa.Data
{
    public static partial class Db
    {

        /// <summary>
        /// Main connection target, shared by every wrapper below. It stays null until Configure
        /// runs, so calling a wrapper earlier throws NullReferenceException inside its try. For
        /// example, Connect then returns 9000 and XConfigInsert returns 1.
        /// </summary>
        public static DbUniversal CurrentDatabase;
        /// <summary>
        /// Second connection target, used only by ConnectTemporary and InitializeTemporaryDatabase.
        /// Configure sets its type and database name and nothing else.
        /// </summary>
        public static DbUniversal TemporaryDatabase;

        /// <summary>
        /// Backing delegate for IncrementedSplash. It is null while nobody is subscribed, which is
        /// why OnIncrementedSplash checks it before invoking.
        /// </summary>
        private static EventHandler<IncrementSplashArgs> incrementedSplashHandler;
        public static event EventHandler<IncrementSplashArgs> IncrementedSplash
        {
            // Lock-free subscribe. The loop snapshots the current delegate, builds the combined
            // delegate, and swaps it in only if the field still holds the snapshot. If another
            // thread changed the field in between, CompareExchange returns that newer value, the
            // comparison fails, and the loop retries with it, so neither subscription is lost.
            add
            {
                EventHandler<IncrementSplashArgs> eventHandler = incrementedSplashHandler;
                EventHandler<IncrementSplashArgs> eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    // CompareExchange writes only when the field still equals eventHandler, and it
                    // always returns the value it found. That return value is what the while
                    // condition tests.
                    eventHandler = Interlocked.CompareExchange<EventHandler<IncrementSplashArgs>>(ref incrementedSplashHandler, (EventHandler<IncrementSplashArgs>)Delegate.Combine(eventHandler2, value), eventHandler);
                }
                while (eventHandler != eventHandler2);
            }
            // Unsubscribing uses the same compare-and-swap retry as add. Delegate.Remove yields
            // null when the last handler goes, which returns the field to its unsubscribed state.
            remove
            {
                EventHandler<IncrementSplashArgs> eventHandler = incrementedSplashHandler;
                EventHandler<IncrementSplashArgs> eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    eventHandler = Interlocked.CompareExchange<EventHandler<IncrementSplashArgs>>(ref incrementedSplashHandler, (EventHandler<IncrementSplashArgs>)Delegate.Remove(eventHandler2, value), eventHandler);
                }
                while (eventHandler != eventHandler2);
            }
        }
        /// <summary>
        /// Backing delegate for SetSplashCounter. It is null when no handler is attached and is
        /// replaced atomically by the accessors below.
        /// </summary>
        private static EventHandler<SetSplashCounterArgs> setSplashCounterHandler;
        public static event EventHandler<SetSplashCounterArgs> SetSplashCounter
        {
            // Same retry-until-unchanged pattern as the IncrementedSplash accessor, so concurrent
            // subscribers cannot overwrite each other.
            add
            {
                EventHandler<SetSplashCounterArgs> eventHandler = setSplashCounterHandler;
                EventHandler<SetSplashCounterArgs> eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    eventHandler = Interlocked.CompareExchange<EventHandler<SetSplashCounterArgs>>(ref setSplashCounterHandler, (EventHandler<SetSplashCounterArgs>)Delegate.Combine(eventHandler2, value), eventHandler);
                }
                while (eventHandler != eventHandler2);
            }
            remove
            {
                EventHandler<SetSplashCounterArgs> eventHandler = setSplashCounterHandler;
                EventHandler<SetSplashCounterArgs> eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    eventHandler = Interlocked.CompareExchange<EventHandler<SetSplashCounterArgs>>(ref setSplashCounterHandler, (EventHandler<SetSplashCounterArgs>)Delegate.Remove(eventHandler2, value), eventHandler);
                }
                while (eventHandler != eventHandler2);
            }
        }
        /// <summary>
        /// Backing delegate for ResetSplashCounter. It carries the same SetSplashCounterArgs type
        /// as SetSplashCounter but is a separate invocation list, so subscribers of one event are
        /// not called for the other.
        /// </summary>
        private static EventHandler<SetSplashCounterArgs> resetSplashCounterHandler;
        public static event EventHandler<SetSplashCounterArgs> ResetSplashCounter
        {
            // Atomic subscribe; a retry happens only when another thread modified the field
            // between the read and the swap.
            add
            {
                EventHandler<SetSplashCounterArgs> eventHandler = resetSplashCounterHandler;
                EventHandler<SetSplashCounterArgs> eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    eventHandler = Interlocked.CompareExchange<EventHandler<SetSplashCounterArgs>>(ref resetSplashCounterHandler, (EventHandler<SetSplashCounterArgs>)Delegate.Combine(eventHandler2, value), eventHandler);
                }
                while (eventHandler != eventHandler2);
            }
            remove
            {
                EventHandler<SetSplashCounterArgs> eventHandler = resetSplashCounterHandler;
                EventHandler<SetSplashCounterArgs> eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    eventHandler = Interlocked.CompareExchange<EventHandler<SetSplashCounterArgs>>(ref resetSplashCounterHandler, (EventHandler<SetSplashCounterArgs>)Delegate.Remove(eventHandler2, value), eventHandler);
                }
                while (eventHandler != eventHandler2);
            }
        }

        /// <summary>
        /// Backing delegate for ConnectionRetriesExceeded. It uses plain EventHandler, so raising
        /// it carries no payload beyond the sender and EventArgs passed to
        /// OnConnectionRetriesExceeded.
        /// </summary>
        private static EventHandler connectionRetriesExceededHandler;
        public static event EventHandler ConnectionRetriesExceeded
        {
            // Same compare-and-swap loop as the other events. Removing a handler that was never
            // added leaves the list unchanged, because Delegate.Remove returns the source delegate
            // as is.
            add
            {
                EventHandler eventHandler = connectionRetriesExceededHandler;
                EventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    eventHandler = Interlocked.CompareExchange<EventHandler>(ref connectionRetriesExceededHandler, (EventHandler)Delegate.Combine(eventHandler2, value), eventHandler);
                }
                while (eventHandler != eventHandler2);
            }
            remove
            {
                EventHandler eventHandler = connectionRetriesExceededHandler;
                EventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    eventHandler = Interlocked.CompareExchange<EventHandler>(ref connectionRetriesExceededHandler, (EventHandler)Delegate.Remove(eventHandler2, value), eventHandler);
                }
                while (eventHandler != eventHandler2);
            }
        }

        /// <summary>
        /// Rebuilds both DbUniversal instances from the IniFile values each time it is called,
        /// replacing any earlier objects. Existing references to the old instances are not updated.
        /// </summary>
        public static void Configure()
        {
            // The connection settings copied here come straight from the ini file. The offline
            // branch below may overwrite server, port, credentials and database name before the
            // object is used.
            CurrentDatabase = new DbUniversal();
            CurrentDatabase.DbType = IniFile.DbType;
            CurrentDatabase.Server = IniFile.DbServer;
            CurrentDatabase.Port = IniFile.DbPort;
            CurrentDatabase.UserName = IniFile.DbUser;
            CurrentDatabase.Password = IniFile.DbPassword;
            CurrentDatabase.Database = IniFile.DbName;

            // The offline switch applies only when the configured type is MYSQL and the ini flag
            // is set. With any other type, IsOffline is left untouched and the online settings
            // stand.
            if (IniFile.DbType == DbTypes.MYSQL && IniFile.IsOffline)
            {
                // The flag is cleared and saved before the check below. So even when the check
                // throws, the next Configure call reads IsOffline as false and uses the online
                // settings.
                IniFile.IsOffline = false;
                IniFile.Save();
                System.Console.WriteLine(SolroMex.IsActiveProtectionExpired);
                // The offline settings are used only when SolroMex.IsActiveProtectionExpired is
                // false. Otherwise Configure throws, CurrentDatabase keeps its online values, and
                // TemporaryDatabase is not rebuilt on that call.
                if (!SolroMex.IsActiveProtectionExpired)
                {
                    // Offline mode always points at the local host, whatever DbServer says, and
                    // takes port and credentials from the separate offline ini entries.
                    CurrentDatabase.Server = "localhost";
                    CurrentDatabase.Port = IniFile.OfflineDbPort;
                    CurrentDatabase.UserName = IniFile.OfflineDbUser;
                    CurrentDatabase.Password = IniFile.OfflineDbPassword;
                    // The offline schema name is the online name plus a suffix. For example,
                    // DbName "shop" becomes "shop_offline".
                    CurrentDatabase.Database = IniFile.DbName + "_offline";
                    // This global flag is set only on the successful offline path. Configure never
                    // resets it to false.
                    GlobalVars.IsOffline = true;
                }
                else
                {
                    // The plain Exception carries the message built for the "POWERON" key and
                    // propagates out of Configure to its caller.
                    throw new Exception(SolroMex.GetActiveProtectionRestrictionMessage("POWERON"));
                }
            }

            // These two settings are applied after the offline branch, so they hold for both
            // online and offline connections.
            CurrentDatabase.ExtraOptions = IniFile.DbExtraOptions;
            CurrentDatabase.Driver = IniFile.DbDriver;

            // The temporary instance takes no server, port or credentials from the ini file, only
            // a database name, so those properties keep whatever DbUniversal sets by default.
            TemporaryDatabase = new DbUniversal();
            // The temporary store uses the fixed type value 2 rather than IniFile.DbType, so its
            // engine does not follow the main database's configured type.
            TemporaryDatabase.DbType = 2;
            TemporaryDatabase.Database = IniFile.TempDb;
        }

        /// <summary>
        /// Raises ConnectionRetriesExceeded with the sender and args supplied by the caller. The
        /// field is copied into a local first, so a concurrent unsubscribe that sets it to null
        /// between the check and the call cannot cause a NullReferenceException.
        /// </summary>
        public static void OnConnectionRetriesExceeded(object sender, EventArgs args)
        {
            EventHandler eventHandler = connectionRetriesExceededHandler;
            if (eventHandler != null)
            {
                eventHandler(sender, args);
            }
        }

        /// <summary>
        /// Raises SetSplashCounter. As with the other raisers, it reads the field once into a local
        /// and does nothing when no handler is attached.
        /// </summary>
        public static void OnSetSplashCounter(object sender, SetSplashCounterArgs args)
        {
            EventHandler<SetSplashCounterArgs> eventHandler = setSplashCounterHandler;
            if (eventHandler != null)
            {
                eventHandler(sender, args);
            }
        }

        /// <summary>
        /// Raises IncrementedSplash through a single snapshot of the handler list. Handlers run
        /// synchronously on the calling thread, in subscription order.
        /// </summary>
        public static void OnIncrementedSplash(object sender, IncrementSplashArgs args)
        {
            EventHandler<IncrementSplashArgs> eventHandler = incrementedSplashHandler;
            if (eventHandler != null)
            {
                eventHandler(sender, args);
            }
        }

        /// <summary>
        /// Raises ResetSplashCounter. It uses its own backing field, so SetSplashCounter handlers
        /// are not invoked.
        /// </summary>
        public static void OnResetSplashCounter(object sender, SetSplashCounterArgs args)
        {
            EventHandler<SetSplashCounterArgs> eventHandler = resetSplashCounterHandler;
            if (eventHandler != null)
            {
                eventHandler(sender, args);
            }
        }

        /// <summary>
        /// Opens the main connection and returns 0 on success. A DbException maps to 9000 plus its
        /// ErrorCode, and any other failure maps to 9000.
        /// </summary>
        public static int Connect()
        {
            int returnCode = 0;

            try
            {
                CurrentDatabase.Open();
                returnCode = 0;
            }
            catch (ConnectionRetriesExceeded e)
            {
                throw e;
            }
            catch (System.Data.Common.DbException e)
            {
                // The code is 9000 plus the driver's ErrorCode; for example, an ErrorCode of 5
                // yields 9005. The addition runs in the default unchecked context, so a large
                // negative ErrorCode such as -2147467259 gives -2147458259.
                returnCode = 9000 + Convert.ToInt32(e.ErrorCode);
            }
            catch (Exception e)
            {
                // Any non-database failure lands here, including the NullReferenceException raised
                // when Configure has not run yet.
                returnCode = 9000;
            }

            return returnCode;
        }

        /// <summary>
        /// Opens the temporary connection with the same code scheme as Connect. It has no
        /// ConnectionRetriesExceeded clause, so that exception would be mapped to a numeric code
        /// here.
        /// </summary>
        public static int ConnectTemporary()
        {
            int returnCode = 0;

            try
            {
                TemporaryDatabase.Open();
                returnCode = 0;
            }
            catch (System.Data.Common.DbException e)
            {
                returnCode = 9000 + Convert.ToInt32(e.ErrorCode);
            }
            catch (Exception e)
            {
                returnCode = 9000;
            }

            return returnCode;
        }

        /// <summary>
        /// Convenience overload that passes skipWindows as false. Unlike most wrappers, it lets
        /// every exception reach the caller, so its only return value is 0.
        /// </summary>
        public static int InitializeDatabase(ILogicUI logic)
        {
            try
            {
                return InitializeDatabase(logic, false);
            }
            catch (Exception e)
            {
                throw;
            }
        }
        /// <summary>
        /// Runs the main database initialisation with the caller's UI logic object. The catch
        /// rethrows with throw, which keeps the original stack trace, so failures surface as
        /// exceptions rather than status codes.
        /// </summary>
        public static int InitializeDatabase(ILogicUI logic, bool skipWindows)
        {
            try
            {
                CurrentDatabase.InitializeDatabase(logic, skipWindows);
                return 0;
            }
            catch (Exception e)
            {
                throw;
            }
        }

        /// <summary>
        /// Reports verification as a bool: true when VerifyDatabase returns normally, false when it
        /// throws, with the exception logged.
        /// </summary>
        public static bool VerifyDatabase()
        {
            try
            {
                CurrentDatabase.VerifyDatabase();
                return true;
            }
            catch (Exception e)
            {
                Log.Write(e);
                return false;
            }
        }

        /// <summary>
        /// Returns true when ClearAllData completes and false on any exception, after logging it. A
        /// false result gives no indication of how much data was removed before the failure.
        /// </summary>
        public static bool ClearAllData()
        {
            try
            {
                CurrentDatabase.ClearAllData();
                return true;
            }
            catch (Exception e)
            {
                Log.Write(e);
                return false;
            }
        }

        /// <summary>
        /// Initialises the temporary store. Database errors return 9000 plus ErrorCode, and any
        /// other exception returns 9999 rather than the 1 used by the CRUD wrappers.
        /// </summary>
        public static int InitializeTemporaryDatabase(ILogicUI logic)
        {
            try
            {
                TemporaryDatabase.InitializeTemporaryDatabase(logic);
                return 0;
            }
            catch (System.Data.Common.DbException e)
            {
                Log.Write(e);
                return 9000 + Convert.ToInt32(e.ErrorCode);
            }
            catch (Exception e)
            {
                Log.Write(e);
                return 9999;
            }
        }

        /// <summary>
        /// Checks whether the named database exists on the main connection. Exceptions are not
        /// converted here and reach the caller.
        /// </summary>
        public static bool DatabaseExists(string databaseName)
        {
            try
            {
                return CurrentDatabase.DatabaseExists(databaseName);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// CRUD wrappers from here on share one scheme: 0 on success, 9000 plus ErrorCode for a
        /// DbException, and 1 for any other exception, with both failures logged. Because the
        /// DbException catch comes first, a driver error never falls through to the code 1.
        /// </summary>
        public static int XConfigInsert(XConfigBE xconf)
        {
            try
            {
                CurrentDatabase.XConfigInsert(xconf);
                return 0;
            }
            catch (System.Data.Common.DbException e)
            {
                Log.Write(e);
                return 9000 + Convert.ToInt32(e.ErrorCode);
            }
            catch (Exception e)
            {
                Log.Write(e);
                // Non-database failures, such as a null argument rejected inside DbUniversal or an
                // unconfigured CurrentDatabase, return 1.
                return 1;
            }
        }

        /// <summary>
        /// Updates the given XConfigBE on the main connection and reports the outcome with the
        /// shared 0 / 9000+ErrorCode / 1 codes.
        /// </summary>
        public static int XConfigUpdate(XConfigBE xconf)
        {
            try
            {
                CurrentDatabase.XConfigUpdate(xconf);
                return 0;
            }
            catch (System.Data.Common.DbException e)
            {
                Log.Write(e);
                return 9000 + Convert.ToInt32(e.ErrorCode);
            }
            catch (Exception e)
            {
                Log.Write(e);
                return 1;
            }
        }

        /// <summary>
        /// Deletes the given XConfigBE; the status codes match the insert and update wrappers.
        /// </summary>
        public static int XConfigDelete(XConfigBE xconf)
        {
            try
            {
                CurrentDatabase.XConfigDelete(xconf);
                return 0;
            }
            catch (System.Data.Common.DbException e)
            {
                Log.Write(e);
                return 9000 + Convert.ToInt32(e.ErrorCode);
            }
            catch (Exception e)
            {
                Log.Write(e);
                return 1;
            }
        }

        /// <summary>
        /// Returns the loaded record, or null after logging when the call throws. A null can
        /// therefore also mean a failed query, not only a missing id.
        /// </summary>
        public static XConfigBE XConfigSelect(int xconfId)
        {
            try
            {
                return CurrentDatabase.XConfigSelect(xconfId);
            }
            catch (Exception e)
            {
                Log.Write(e);
                return null;
            }
        }

        /// <summary>
        /// Passes the record and counter type to DbUniversal and returns whatever object it
        /// produces. On any exception it logs and returns null, so callers must null-check before
        /// using the counter.
        /// </summary>
        public static XConfigBE XConfigIncrementCounter(XConfigBE xconf, CounterType counterType)
        {
            try
            {
                return CurrentDatabase.XConfigIncrementCounter(xconf, counterType);
            }
            catch (Exception e)
            {
                Log.Write(e);
                return null;
            }
        }

        /// <summary>
        /// Inserts any IConfig implementation on the main connection, using the shared 0 /
        /// 9000+ErrorCode / 1 status scheme.
        /// </summary>
        public static int ConfigInsert(IConfig config)
        {
            try
            {
                CurrentDatabase.ConfigInsert(config);
                return 0;
            }
            catch (System.Data.Common.DbException e)
            {
                Log.Write(e);
                return 9000 + Convert.ToInt32(e.ErrorCode);
            }
            catch (Exception e)
            {
                Log.Write(e);
                return 1;
            }
        }

        /// <summary>
        /// Updates an IConfig record; a DbException yields 9000 plus ErrorCode and anything else
        /// yields 1.
        /// </summary>
        public static int ConfigUpdate(IConfig config)
        {
            try
            {
                CurrentDatabase.ConfigUpdate(config);
                return 0;
            }
            catch (System.Data.Common.DbException e)
            {
                Log.Write(e);
                return 9000 + Convert.ToInt32(e.ErrorCode);
            }
            catch (Exception e) 
            {
                Log.Write(e);
                return 1;
            }
        }

        /// <summary>
        /// Deletes an IConfig record with the same status codes as ConfigInsert.
        /// </summary>
        public static int ConfigDelete(IConfig config)
        {
            try
            {
                CurrentDatabase.ConfigDelete(config);
                return 0;
            }
            catch (System.Data.Common.DbException e)
            {
                Log.Write(e);
                return 9000 + Convert.ToInt32(e.ErrorCode);
            }
            catch (Exception e)
            {
                Log.Write(e);
                return 1;
            }
        }

        /// <summary>
        /// Returns DbUniversal's bool result, or false after logging an exception, so false covers
        /// both a negative result and a failure.
        /// </summary>
        public static bool ConfigSelect(IConfig config)
        {
            try    
            { 
                return CurrentDatabase.ConfigSelect(config);
            }
            catch (Exception e)
            {
                Log.Write(e);
                return false;
            }
        }

        /// <summary>
        /// Existence check that maps every exception to false after logging. A query failure
        /// therefore reads the same as "does not exist".
        /// </summary>
        public static bool ConfigExists(IConfig config)
        {
            try
            {
                return CurrentDatabase.ConfigExists(config);
            }
            catch (Exception e)
            {
                Log.Write(e);
                return false;
            }
        }

        /// <summary>
        /// Generic list fetch for any IConfig type with a parameterless constructor, filtered by
        /// the given user as DbUniversal decides. It returns null, not an empty list, on failure.
        /// </summary>
        public static List<T> GetAll<T>(UserBE userToFilter) where T : IConfig, new()
        {
            try
            {
                return CurrentDatabase.GetAll<T>(userToFilter);
            }           
            catch (Exception e)
            {
                Log.Write(e);
                return null;
            }
        }

        /// <summary>
        /// Inserts a user group; the status is 0, 9000 plus ErrorCode for driver errors, or 1.
        /// </summary>
        public static int UserGroupInsert(UserGroupBE userGroup)
        {
            try
            {
                CurrentDatabase.UserGroupInsert(userGroup);
                return 0;
            }
            catch (System.Data.Common.DbException e)
            {
                Log.Write(e);
                return 9000 + Convert.ToInt32(e.ErrorCode);
            }
            catch (Exception e)
            {
                Log.Write(e);
                return 1;
            }
        }

        /// <summary>
        /// Updates a user group with the shared status codes and logging.
        /// </summary>
        public static int UserGroupUpdate(UserGroupBE userGroup)
        {
            try
            {
                CurrentDatabase.UserGroupUpdate(userGroup);
                return 0;
            }
            catch (System.Data.Common.DbException e)
            {
                Log.Write(e);
                return 9000 + Convert.ToInt32(e.ErrorCode);
            }
            catch (Exception e)
            {
                Log.Write(e);
                return 1;
            }
        }

        /// <summary>
        /// Deletes a user group; the status codes are as for the insert.
        /// </summary>
        public static int UserGroupDelete(UserGroupBE userGroup)
        {
            try
            {
                CurrentDatabase.UserGroupDelete(userGroup);
                return 0;
            }
            catch (System.Data.Common.DbException e)
            {
                Log.Write(e);
                return 9000 + Convert.ToInt32(e.ErrorCode);
            }
            catch (Exception e)
            {
                Log.Write(e);
                return 1;
            }
        }

        /// <summary>
        /// Loads a user group by id, returning null after logging when the call throws.
        /// </summary>
        public static UserGroupBE UserGroupSelect(int userGroupId)
        {
            try
            {
                return CurrentDatabase.UserGroupSelect(userGroupId);
            }
            catch (Exception e)
            {
                Log.Write(e);
                return null;
            }
        }

        /// <summary>
        /// Inserts an item type with the shared 0 / 9000+ErrorCode / 1 codes.
        /// </summary>
        public static int ItemTypeInsert(ItemTypeBE itemType)
        {
            try
            {
                CurrentDatabase.ItemTypeInsert(itemType);
                return 0;
            }
            catch (System.Data.Common.DbException e)
            {
                Log.Write(e);
                return 9000 + Convert.ToInt32(e.ErrorCode);
            }
            catch (Exception e)
            {
                Log.Write(e);
                return 1;
            }
        }

        /// <summary>
        /// Updates an item type; a DbException maps to 9000 plus its ErrorCode.
        /// </summary>
        public static int ItemTypeUpdate(ItemTypeBE itemType)
        {
            try
            {
                CurrentDatabase.ItemTypeUpdate(itemType);
                return 0;
            }
            catch (System.Data.Common.DbException e)
            {
                Log.Write(e);
                return 9000 + Convert.ToInt32(e.ErrorCode);
            }
            catch (Exception e)
            {
                Log.Write(e);
                return 1;
            }
        }

        /// <summary>
        /// Deletes an item type, using the same status scheme as the other CRUD wrappers.
        /// </summary>
        public static int ItemTypeDelete(ItemTypeBE itemType)
        {
            try
            {
                CurrentDatabase.ItemTypeDelete(itemType);
                return 0;
            }
            catch (System.Data.Common.DbException e)
            {
                Log.Write(e);
                return 9000 + Convert.ToInt32(e.ErrorCode);
            }
            catch (Exception e)
            {
                Log.Write(e);
                return 1;
            }
        }

        /// <summary>
        /// Loads an item type by id, or returns null after logging a failure.
        /// </summary>
        public static ItemTypeBE ItemTypeSelect(int itemTypeId)
        {
            try
            {
                return CurrentDatabase.ItemTypeSelect(itemTypeId);
            }
            catch (Exception e)
            {
                Log.Write(e);
                return null;
            }
        }

        /// <summary>
        /// Inserts a warehouse; failures are logged and returned as 9000+ErrorCode or 1.
        /// </summary>
        public static int WarehouseInsert(WarehouseBE warehouse)
        {
            try
            {
                CurrentDatabase.WarehouseInsert(warehouse);
                return 0;
            }
            catch (System.Data.Common.DbException e)
            {
                Log.Write(e);
                return 9000 + Convert.ToInt32(e.ErrorCode);
            }
            catch (Exception e)
            {
                Log.Write(e);
                return 1;
            }
        }

        /// <summary>
        /// Updates a warehouse with the shared status codes.
        /// </summary>
        public static int WarehouseUpdate(WarehouseBE warehouse)
        {
            try
            {
                CurrentDatabase.WarehouseUpdate(warehouse);
                return 0;
            }
            catch (System.Data.Common.DbException e)
            {
                Log.Write(e);
                return 9000 + Convert.ToInt32(e.ErrorCode);
            }
            catch (Exception e)
            {
                Log.Write(e);
                return 1;
            }
        }

        /// <summary>
        /// Deletes a warehouse; the return value is 0 on success.
        /// </summary>
        public static int WarehouseDelete(WarehouseBE warehouse)
        {
            try
            {
                CurrentDatabase.WarehouseDelete(warehouse);
                return 0;
            }
            catch (System.Data.Common.DbException e)
            {
                Log.Write(e);
                return 9000 + Convert.ToInt32(e.ErrorCode);
            }
            catch (Exception e)
            {
                Log.Write(e);
                return 1;
            }
        }

        /// <summary>
        /// Loads a warehouse by id, or returns null when the call throws.
        /// </summary>
        public static WarehouseBE WarehouseSelect(int warehouseId)
        {
            try
            {
                return CurrentDatabase.WarehouseSelect(warehouseId);
            }
            catch (Exception e)
            {
                Log.Write(e);
                return null;
            }
        }

        /// <summary>
        /// Sale points have a single combined insert-or-update call instead of separate insert and
        /// update wrappers. The result uses the shared status codes.
        /// </summary>
        public static int SalePointInsertOrUpdate(SalePointBE salePoint)
        {
            try
            {
                CurrentDatabase.SalePointInsertOrUpdate(salePoint);
                return 0;
            }
            catch (System.Data.Common.DbException e)
            {
                Log.Write(e);
                return 9000 + Convert.ToInt32(e.ErrorCode);
            }
            catch (Exception e)
            {
                Log.Write(e);
                return 1;
            }
        }

        /// <summary>
        /// Deletes a sale point with the same 0 / 9000+ErrorCode / 1 scheme.
        /// </summary>
        public static int SalePointDelete(SalePointBE salePoint)
        {
            try
            {
                CurrentDatabase.SalePointDelete(salePoint);
                return 0;
            }
            catch (System.Data.Common.DbException e)
            {
                Log.Write(e);
                return 9000 + Convert.ToInt32(e.ErrorCode);
            }
            catch (Exception e)
            {
                Log.Write(e);
                return 1;
            }
        }

        /// <summary>
        /// A sale point is looked up by two keys, its own id and a config id, both passed through
        /// unchanged. It returns null on failure.
        /// </summary>
        public static SalePointBE SalePointSelect(int salePointId, int configId)
        {
            try
            {
                return CurrentDatabase.SalePointSelect(salePointId, configId);
            }
            catch (Exception e)
            {
                Log.Write(e);
                return null;
            }
        }

        /// <summary>
        /// Inserts a user; driver errors return 9000 plus ErrorCode and other failures return 1.
        /// </summary>
        public static int UserInsert(UserBE user)
        {
            try
            {
                CurrentDatabase.UserInsert(user);
                return 0;
            }
            catch (System.Data.Common.DbException e)
            {
                Log.Write(e);
                return 9000 + Convert.ToInt32(e.ErrorCode);
            }
            catch (Exception e)
            {
                Log.Write(e);
                return 1;
            }
        }

        /// <summary>
        /// Updates a user with the shared status codes.
        /// </summary>
        public static int UserUpdate(UserBE user)
        {
            try
            {
                CurrentDatabase.UserUpdate(user);
                return 0;
            }
            catch (System.Data.Common.DbException e)
            {
                Log.Write(e);
                return 9000 + Convert.ToInt32(e.ErrorCode);
            }
            catch (Exception e)
            {
                Log.Write(e);
                return 1;
            }
        }

        /// <summary>
        /// Deletes a user; the status codes match UserInsert.
        /// </summary>
        public static int UserDelete(UserBE user)
        {
            try
            {
                CurrentDatabase.UserDelete(user);
                return 0;
            }
            catch (System.Data.Common.DbException e)
            {
                Log.Write(e);
                return 9000 + Convert.ToInt32(e.ErrorCode);
            }
            catch (Exception e)
            {
                Log.Write(e);
                return 1;
            }
        }

        /// <summary>
        /// Loads a user by id, returning null after logging an exception.
        /// </summary>
        public static UserBE UserSelect(int userId)
        {
            try
            {
                return CurrentDatabase.UserSelect(userId);
            }
            catch (Exception e)
            {
                Log.Write(e);
                return null;
            }
        }

        /// <summary>
        /// Returns all users as a DataTable, or null on failure rather than an empty table.
        /// </summary>
        public static DataTable UserSelectAll()
        {
            try
            {
                return CurrentDatabase.UserSelectAll();
            }
            catch (Exception e)
            {
                Log.Write(e);
                return null;
            }
        }

        /// <summary>
        /// Returns the action strings for the given group id as a HashSet, or null after logging a
        /// failure. A null result is therefore distinct from a group with no actions, which
        /// DbUniversal can return as an empty set.
        /// </summary>
        public static HashSet<string> SelectUserActions(int groupId)
        {
            try
            {
                return CurrentDatabase.SelectUserActions(groupId);
            }
            catch (Exception e)
            {
                Log.Write(e);
                return null;
            }
        }

        /// <summary>
        /// Returns the DataRow produced by DbUniversal for the next free user id, or null when the
        /// call throws. The caller reads the id from the row's columns.
        /// </summary>
        public static DataRow GetNextFreeUserId()
        {
            try
            {
                return CurrentDatabase.GetNextFreeUserId();
            }
            catch (Exception e)
            {
                Log.Write(e);
                return null;
            }
        }

        /// <summary>
        /// Unlike the other wrappers, this catch does not log, and any exception yields false, the
        /// same value as a negative answer.
        /// </summary>
        public static bool UserAlreadyExists(int userId)
        {
            try
            {
                return CurrentDatabase.UserAlreadyExists(userId);
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Inserts a tax entry for the extended config; the status is 0, 9000 plus ErrorCode, or 1.
        /// </summary>
        public static int XConfigTaxesInsert(XConfigTaxesBE xconfigTaxes)
        {
            try
            {
                CurrentDatabase.XConfigTaxesInsert(xconfigTaxes);
                return 0;
            }
            catch (System.Data.Common.DbException e)
            {
                Log.Write(e);
                return 9000 + Convert.ToInt32(e.ErrorCode);
            }
            catch (Exception e)
            {
                Log.Write(e);
                return 1;
            }
        }

        /// <summary>
        /// Updates a tax entry with the shared status codes and logging.
        /// </summary>
        public static int XConfigTaxesUpdate(XConfigTaxesBE xconfigTaxes)
        {
            try
            {
                CurrentDatabase.XConfigTaxesUpdate(xconfigTaxes);
                return 0;
            }
            catch (System.Data.Common.DbException e)
            {
                Log.Write(e);
                return 9000 + Convert.ToInt32(e.ErrorCode);
            }
            catch (Exception e)
            {
                Log.Write(e);
                return 1;
            }
        }

        /// <summary>
        /// Deletes a tax entry; driver errors map to 9000 plus ErrorCode.
        /// </summary>
        public static int XConfigTaxesDelete(XConfigTaxesBE xconfigTaxes)
        {
            try
            {
                CurrentDatabase.XConfigTaxesDelete(xconfigTaxes);
                return 0;
            }
            catch (System.Data.Common.DbException e)
            {
                Log.Write(e);
                return 9000 + Convert.ToInt32(e.ErrorCode);
            }
            catch (Exception e)
            {
                Log.Write(e);
                return 1;
            }
        }

        /// <summary>
        /// Loads one tax entry by id, or returns null after logging.
        /// </summary>
        public static XConfigTaxesBE XConfigTaxesSelect(int xconfigTaxesId)
        {
            try
            {
                return CurrentDatabase.XConfigTaxesSelect(xconfigTaxesId);
            }
            catch (Exception e)
            {
                Log.Write(e);
                return null;
            }
        }

        /// <summary>
        /// Returns every tax entry as a DataTable, or null on failure.
        /// </summary>
        public static DataTable XConfigTaxesSelectAll()
        {
            try
            {
                return CurrentDatabase.XConfigTaxesSelectAll();
            }
            catch (Exception e)
            {
                Log.Write(e);
                return null;
            }
        }

        /// <summary>
        /// Returns the DataTable that DbUniversal builds for available tax entries, or null when
        /// the call throws.
        /// </summary>
        public static DataTable XConfigTaxesSelectAvailable()
        {
            try
            {
                return CurrentDatabase.XConfigTaxesSelectAvailable();
            }
            catch (Exception e)
            {
                Log.Write(e);
                return null;
            }
        }

        /// <summary>
        /// Inserts a user-action configuration using the shared 0 / 9000+ErrorCode / 1 codes.
        /// </summary>
        public static int UserActionConfigInsert(UserActionConfigBE userActionConfig)
        {
            try
            {
                CurrentDatabase.UserActionConfigInsert(userActionConfig);
                return 0;
            }
            catch (System.Data.Common.DbException e)
            {
                Log.Write(e);
                return 9000 + Convert.ToInt32(e.ErrorCode);
            }
            catch (Exception e)
            {
                Log.Write(e);
                return 1;
            }
        }

        /// <summary>
        /// Updates a user-action configuration; the status codes are as for the insert.
        /// </summary>
        public static int UserActionConfigUpdate(UserActionConfigBE userActionConfig)
        {
            try
            {
                CurrentDatabase.UserActionConfigUpdate(userActionConfig);
                return 0;
            }
            catch (System.Data.Common.DbException e)
            {
                Log.Write(e);
                return 9000 + Convert.ToInt32(e.ErrorCode);
            }
            catch (Exception e)
            {
                Log.Write(e);
                return 1;
            }
        }

        /// <summary>
        /// Deletes a user-action configuration, logging any failure before returning its code.
        /// </summary>
        public static int UserActionConfigDelete(UserActionConfigBE userActionConfig)
        {
            try
            {
                CurrentDatabase.UserActionConfigDelete(userActionConfig);
                return 0;
            }
            catch (System.Data.Common.DbException e)
            {
                Log.Write(e);
                return 9000 + Convert.ToInt32(e.ErrorCode);
            }
            catch (Exception e)
            {
                Log.Write(e);
                return 1;
            }
        }

        /// <summary>
        /// Loads a user-action configuration by id, or returns null on failure.
        /// </summary>
        public static UserActionConfigBE UserActionConfigSelect(int userActionConfigId)
        {
            try
            {
                return CurrentDatabase.UserActionConfigSelect(userActionConfigId);
            }
            catch (Exception e)
            {
                Log.Write(e);
                return null;
            }
        }

        /// <summary>
        /// Inserts a sale zone; the status is 0, 9000 plus ErrorCode, or 1.
        /// </summary>
        public static int SaleZoneInsert(SaleZoneBE saleZone)
        {
            try
            {
                CurrentDatabase.SaleZoneInsert(saleZone);
                return 0;
            }
            catch (System.Data.Common.DbException e)
            {
                Log.Write(e);
                return 9000 + Convert.ToInt32(e.ErrorCode);
            }
            catch (Exception e)
            {
                Log.Write(e);
                return 1;
            }
        }

        /// <summary>
        /// Updates a sale zone with the shared status codes.
        /// </summary>
        public static int SaleZoneUpdate(SaleZoneBE saleZone)
        {
            try
            {
                CurrentDatabase.SaleZoneUpdate(saleZone);
                return 0;
            }
            catch (System.Data.Common.DbException e)
            {
                Log.Write(e);
                return 9000 + Convert.ToInt32(e.ErrorCode);
            }
            catch (Exception e)
            {
                Log.Write(e);
                return 1;
            }
        }

        /// <summary>
        /// Deletes a sale zone; other exceptions return 1 after logging.
        /// </summary>
        public static int SaleZoneDelete(SaleZoneBE saleZone)
        {
            try
            {
                CurrentDatabase.SaleZoneDelete(saleZone);
                return 0;
            }
            catch (System.Data.Common.DbException e)
            {
                Log.Write(e);
                return 9000 + Convert.ToInt32(e.ErrorCode);
            }
            catch (Exception e)
            {
                Log.Write(e);
                return 1;
            }
        }

        /// <summary>
        /// Loads a sale zone by id, returning null when the call throws.
        /// </summary>
        public static SaleZoneBE SaleZoneSelect(int saleZoneId)
        {
            try
            {
                return CurrentDatabase.SaleZoneSelect(saleZoneId);
            }
            catch (Exception e)
            {
                Log.Write(e);
                return null;
            }
        }

        /// <summary>
        /// Inserts a sale zone area; database errors return 9000 plus ErrorCode.
        /// </summary>
        public static int SaleZoneAreaInsert(SaleZoneAreaBE saleZoneArea)
        {
            try
            {
                CurrentDatabase.SaleZoneAreaInsert(saleZoneArea);
                return 0;
            }
            catch (System.Data.Common.DbException e)
            {
                Log.Write(e);
                return 9000 + Convert.ToInt32(e.ErrorCode);
            }
            catch (Exception e)
            {
                Log.Write(e);
                return 1;
            }
        }

        /// <summary>
        /// Updates a sale zone area with the same status scheme as the zone wrappers.
        /// </summary>
        public static int SaleZoneAreaUpdate(SaleZoneAreaBE saleZoneArea)
        {
            try
            {
                CurrentDatabase.SaleZoneAreaUpdate(saleZoneArea);
                return 0;
            }
            catch (System.Data.Common.DbException e)
            {
                Log.Write(e);
                return 9000 + Convert.ToInt32(e.ErrorCode);
            }
            catch (Exception e)
            {
                Log.Write(e);
                return 1;
            }
        }

        /// <summary>
        /// Deletes a sale zone area. Like every CRUD wrapper in this class, it returns 0 only when
        /// the underlying call completes without throwing.
        /// </summary>
        public static int SaleZoneAreaDelete(SaleZoneAreaBE saleZoneArea)
        {
            try
            {
                CurrentDatabase.SaleZoneAreaDelete(saleZoneArea);
                return 0;
            }
            catch (System.Data.Common.DbException e)
            {
                Log.Write(e);
                return 9000 + Convert.ToInt32(e.ErrorCode);
            }
            catch (Exception e)
            {
                Log.Write(e);
                return 1;
            }
        }
    }
}
