using System;
using System.Collections.Generic;
using RalnoRa.Entities;

namespace RalnoRa.DataSync
{
    /// <summary>
    /// The injectors of the synchronization messages, by the type of the object they carry: a
    /// message of a type the sync service does not apply itself is handed to its injector.
    /// </summary>
    public static class SyncMessageInjectors
    {
        private static readonly Dictionary<Type, ISyncInjector> _injectors = new Dictionary<Type, ISyncInjector>();

        /// <summary>Registers the injector of a type; a second one for the same type replaces the first.</summary>
        public static void AddInjector(Type objectType, ISyncInjector injector)
        {
            lock (_injectors) _injectors[objectType] = injector;
        }

        /// <summary>Hands the message to the injector of its object type; false when there is none.</summary>
        public static bool Inject(SyncMessage message)
        {
            ISyncInjector injector;
            lock (_injectors)
            {
                if (message == null || message.ObjectType == null || !_injectors.TryGetValue(message.ObjectType, out injector)) return false;
            }
            injector.Inject(message);
            return true;
        }
    }
}
