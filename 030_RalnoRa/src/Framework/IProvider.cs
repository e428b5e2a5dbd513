using System;
using System.Collections.Generic;

namespace RalnoRa.Framework
{
    /// <summary>
    /// A IProvider can take requests of a defined datatype from Subscribers in providingTypes
    /// and can serve responses to them.
    /// A IProvider can inform Subscribers to update their view by calling Notify().
    /// </summary>
    public interface IProvider
    {
        /// <summary>
        /// Key for these IProvider.
        /// </summary>
        String ProviderKey { get; }

        /// <summary>
        /// Here are the Types listed which are taken, provided by this IProvider.
        /// </summary>
        IEnumerable<Type> ProvidingTypes { get; }

        /// <summary>
        /// Here is a list of all Subscribers at this IProvider.
        /// Gets bound to the subscriptions of this IProvider.
        /// Warning: You can Attach() a Subscriber to all Subscribers or detach all Subscribers invidually.
        /// To use the Notify() Method you have to subscribe to the IProvider by using the SubscribersManager.
        /// </summary>
        IList<ISubscriber> Subscribers { get; set; }

        /// <summary>
        /// Notify is used to inform all Subscribers to the entity and the NotifyingAction of the indicated notifyingType to update their view's.
        /// Normally you call it at the end of a CRUD Operation (create, update, delete, reload). But it is also possible to use it after browsing outside of the IProvider's class.
        /// </summary>
        /// <param name="notifyingType">The Type Subscribers should be subscribed to to be informed.</param>
        /// <param name="entity">The Entity Object it gets notified about, without the entity Subscribers can't update their view.</param>
        /// <param name="action">The NotifyingAction what happens to the entity (new entity => NotifyingAction.Create; old entity updated => NotifyingAction.Update; old entity deleted => NotifyingAction.Delete; refresh all entities => NotifyingAction.Reload)</param>
        void Notify(Type notifyingType, Object entity, NotifyingAction action);

        /// <summary>
        /// Usually you don't call Attach() yourself it gets called by the SubscribersManager.
        /// Attach() will subscribe a Subscriber to the IProvider's Subscribers.
        /// </summary>
        /// <param name="subscriber">The Object which will be subscribed to this IProvider.</param>
        void Attach(ISubscriber subscriber);

        /// <summary>
        /// Usually you don't call Detach() yourself it gets called by the SubscribersManager.
        /// Detach() will remove a Subscriber from the IProvider's Subscribers.
        /// </summary>
        /// <param name="subscriber">The Object which will be removed from the IProvider's Subscribers.</param>
        void Detach(ISubscriber subscriber);
    }
}
