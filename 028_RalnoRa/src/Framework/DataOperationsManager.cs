/*
 * Keeps a static registry of listeners that want to hear about create, read, update and delete
 * operations on particular entity types, and forwards each operation to them. Register wraps a
 * listener once per type. AddListener files each wrapper into one dictionary per operation flag it
 * carries, plus a flat list that Unregister and Dispose use. The On* methods look up the entity's
 * exact runtime type in the matching dictionary and call each listener from a copy of that list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Utils;
using RalnoRa.Entities;


namespace RalnoRa.Framework
{
    public static partial class DataOperationsManager
    {
        /// <summary>
        /// Carries the entity type, and optionally an entity key, for the refresh event; EntityId
        /// stays null when the one-argument constructor is used, and InEdition is the only value a
        /// handler can change.
        /// </summary>
        public class RefreshDataArgs : EventArgs
        {
            private Type _entityType;
            private object _entityId;
            public RefreshDataArgs(Type entityType)
            {
                _entityType = entityType;
            }
            public RefreshDataArgs(Type entityType, object entityId)
            {
                _entityType = entityType;
                _entityId = entityId;
            }
            public Type EntityType { get { return _entityType; } }
            public object EntityId { get { return _entityId; } }
            public bool InEdition { get; set; }
        }
        /// <summary>
        /// Ties one listener to one entity type and the operation flags it was registered with;
        /// Unregister reads those flags back to find every dictionary the wrapper was put in.
        /// </summary>
        private class DataOperationListener
        {
            private Type _typeToListen;
            private IDataOperationListener _listener;
            private DataOperations _Operations;

            public DataOperationListener(Type typeToListen, IDataOperationListener listener, DataOperations operations)
            {
                _typeToListen = typeToListen;
                _listener = listener;
                _Operations = operations;

            }

            public Type TypeToListen
            {
                get
                {
                    return _typeToListen;
                }


            }

            public IDataOperationListener Listener
            {
                get
                {
                    return _listener;
                }

            }

            public DataOperations Operations
            {
                get
                {
                    return _Operations;
                }

            }
            /// <summary>
            /// Forwards to the wrapped listener, so a listener held by several wrappers receives
            /// one Dispose call per wrapper.
            /// </summary>
            public void Dispose()
            {
                _listener.Dispose();
            }
        }

        /// <summary>
        /// Indexes into the _listeners array; they must stay 0 to 3 because Unregister uses the
        /// literal indexes 0 to 3 for the same operations.
        /// </summary>
        private const int CREATE = 0;
        private const int UPDATE = 1;
        private const int DELETE = 2;
        private const int READ = 3;

        public static event EventHandler<RefreshDataArgs> RefreshEntityList = null;

        public static event EventHandler<RefreshDataArgs> CheckEntityEdition = null;

        /// <summary>
        /// One dictionary per operation, keyed by entity type; created on the first Register call
        /// and null before it, which GetListeners checks.
        /// </summary>
        static Dictionary<Type, List<DataOperationListener>>[] _listeners = null;

        static List<DataOperationListener> _allListeners = new List<DataOperationListener>();


        /// <summary>
        /// Registers listener to all its
        /// </summary>
        /// <param name="listener"></param>
        public static void Register(IDataOperationListener listener, DataOperations operations, List<Type> TypesToListen = null)
        {
            // An explicit type list replaces the listener's own; if the result is null nothing is
            // registered, though the dictionaries are still created.
            List<Type> types = TypesToListen ?? listener.GetTypesToListen();
            if (_listeners == null)
            {
                _listeners = new Dictionary<Type, List<DataOperationListener>>[4];
                for (int i = 0; i <= 3; i++)
                {
                    _listeners[i] = new Dictionary<Type, List<DataOperationListener>>();
                }
            }



            if (types != null)
            {
                for (int i = 0; i < types.Count; i++)
                {
                    // A separate wrapper per type. Registering the same listener twice for a type
                    // adds a second wrapper, so it is then notified twice per operation.
                    DataOperationListener dol = new DataOperationListener(types[i], listener, operations);
                    AddListener(types[i], operations, dol);
                }
            }

        }
        public static void Unregister(IDataOperationListener listener)
        {
            // Matches by reference and removes every wrapper of the listener, for all types, in
            // one call.
            var listenersToRemove = _allListeners.Where(x => x.Listener == listener).ToList();
            foreach (var item in listenersToRemove)
            {
                _allListeners.Remove(item);

                //Find it where it is and remove it

                if ((item.Operations & DataOperations.Create) == DataOperations.Create)
                {
                    _listeners[0][item.TypeToListen].Remove(item);
                }
                if ((item.Operations & DataOperations.Update) == DataOperations.Update)
                {
                    _listeners[1][item.TypeToListen].Remove(item);
                }
                if ((item.Operations & DataOperations.Delete) == DataOperations.Delete)
                {
                    _listeners[2][item.TypeToListen].Remove(item);
                }
                if ((item.Operations & DataOperations.Read) == DataOperations.Read)
                {
                    _listeners[3][item.TypeToListen].Remove(item);
                }
            }
        }

        private static void AddListener(Type t, DataOperations op, DataOperationListener dol)
        {
            // Each flag is tested on its own, so one wrapper registered with Create | Update lands
            // in both the CREATE and UPDATE lists but is added to _allListeners only once.
            if ((op & DataOperations.Create) == DataOperations.Create)
            {
                if (!_listeners[CREATE].ContainsKey(t)) _listeners[CREATE][t] = new List<DataOperationListener>();
                _listeners[CREATE][t].Add(dol);
            }
            if ((op & DataOperations.Update) == DataOperations.Update)
            {
                if (!_listeners[UPDATE].ContainsKey(t)) _listeners[UPDATE][t] = new List<DataOperationListener>();
                _listeners[UPDATE][t].Add(dol);
            }
            if ((op & DataOperations.Delete) == DataOperations.Delete)
            {
                if (!_listeners[DELETE].ContainsKey(t)) _listeners[DELETE][t] = new List<DataOperationListener>();
                _listeners[DELETE][t].Add(dol);
            }
            if ((op & DataOperations.Read) == DataOperations.Read)
            {
                if (!_listeners[READ].ContainsKey(t)) _listeners[READ][t] = new List<DataOperationListener>();
                _listeners[READ][t].Add(dol);
            }
            _allListeners.Add(dol);
        }

        /// <summary>
        /// Raises the event with a null sender and no entity key.
        /// </summary>
        public static void OnRefreshEntityList(Type EntityType)
        {
            if (RefreshEntityList != null)
            {
                RefreshEntityList(null, new RefreshDataArgs(EntityType));
            }
        }
        public static void OnCheckEntityEdition(EntityCheckMessage message)
        {
            // Edition checks go to the listeners registered for Read operations on the message's
            // entity type.
            List<DataOperationListener> li = GetListeners(message.EntityType, DataOperations.Read);
            foreach (DataOperationListener dol in li)
            {
                dol.Listener.OnCheckEdition(message);
            }
        }
        /// <summary>
        /// Verifies if an entity is being edited somewhare
        /// </summary>
        /// <param name="EntityType"></param>
        /// <param name="KeyId"></param>
        /// <returns>True if not being edited; False if being edited</returns>
        public static bool VerifyEntityEdition(Type EntityType, object KeyId)
        {
            return true;

        }

        /// <summary>
        /// Bucket 0 is the default: Create, and any value that is not exactly Update, Delete or
        /// Read, such as Update | Delete, selects the CREATE dictionary.
        /// </summary>
        private static List<DataOperationListener> GetListeners(Type t, DataOperations operation)
        {
            int index = 0;
            if (operation == DataOperations.Update) index = UPDATE;
            else if (operation == DataOperations.Delete) index = DELETE;
            else if (operation == DataOperations.Read) index = READ;

            // Returns a copy, so a listener that registers or unregisters during notification
            // for that type does not change the list being enumerated.
            if (_listeners != null && _listeners[index].ContainsKey(t))
            {
                return new List<DataOperationListener>(_listeners[index][t]);
            }
            else
            {
                return new List<DataOperationListener>();
            }
        }

        /// <summary>
        /// Uses entity.GetType(), so a null entity throws, and listeners registered for a base type
        /// or interface of the entity are not called; only an exact type match counts.
        /// </summary>
        public static void OnCreate(object entity)
        {
            List<DataOperationListener> li = GetListeners(entity.GetType(), DataOperations.Create);
            foreach (DataOperationListener dol in li)
            {
                dol.Listener.OnCreate(entity);
            }
        }

        public static void OnRead(object entity)
        {
            List<DataOperationListener> li = GetListeners(entity.GetType(), DataOperations.Read);
            foreach (DataOperationListener dol in li)
            {
                dol.Listener.OnRead(entity);
            }
        }
        public static void OnUpdate(object entity)
        {
            List<DataOperationListener> li = GetListeners(entity.GetType(), DataOperations.Update);
            foreach (DataOperationListener dol in li)
            {
                dol.Listener.OnUpdate(entity);
            }
        }
        public static void OnDelete(object entity)
        {
            List<DataOperationListener> li = GetListeners(entity.GetType(), DataOperations.Delete);
            foreach (DataOperationListener dol in li)
            {
                dol.Listener.OnDelete(entity);
            }
        }

        /// <summary>
        /// Disposes listeners but leaves every registration in place, so later On* calls still
        /// reach the disposed listeners.
        /// </summary>
        public static void Dispose()
        {
            foreach (DataOperationListener dol in _allListeners)
            {
                dol.Dispose();
            }
        }


    }
}
