using System;
using System.Collections.Generic;

namespace RalnoRa.Framework {

    /// <summary>
    /// Receiver side of change notifications, keyed by SubscriberKey while attached.
    /// </summary>
    public interface ISubscriber {
        /// <summary>
        /// Registry key on subscriber list at the provider while this subscriber is attached
        /// </summary>
        string SubscriberKey { get; }


        /// <summary>
        /// Only notifications for these types are expected in Update.
        /// </summary>
        IEnumerable<Type> SubscribingTypes { get; }

        void Update(Type notifyingType, object entity, NotifyingAction action);
    }
}
