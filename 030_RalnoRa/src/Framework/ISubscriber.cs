using System;
using System.Collections.Generic;

namespace RalnoRa.Framework
{
    /// <summary>
    /// A Subscriber can subscribe to a defined data type and its corresponding IProvider's.
    /// It can take responses from subscribed IProvider's specifing this defined data type.
    /// </summary>
    public interface ISubscriber
    {
        /// <summary>
        /// Key for this Subscriber.
        /// </summary>
        String SubscriberKey { get; }

        /// <summary>
        /// Here are the Types listed which are taken to update and come from subscribed IProvider's.
        /// </summary>
        IEnumerable<Type> SubscribingTypes { get; }

        /// <summary>
        /// The Update() Method has to be defined. So it can update the Subscriber's view. Is called by the notify method.
        /// </summary>
        /// <param name="notifyingType">The indicated Type should only be one of the SubscribingTypes.</param>
        /// <param name="entity">Without the entity the Subscriber can't update its view.</param>
        /// <param name="action">Gets called back the to Subscriber to inform about what the Subscriber have to update with the entity inside its view (new entity => NotifyingAction.Create; old entity updated => NotifyingAction.Update; old entity deleted => NotifyingAction.Delete; refresh all entities => NotifyingAction.Reload)</param>
        void Update(Type notifyingType, Object entity, NotifyingAction action);
    }

    /// <summary>
    /// Enum for all possible NotifyAction of the IProvider's Notify() method.
    /// </summary>
    public enum NotifyingAction
    {
        /// <summary>
        /// Values start at 1, so a default of 0 is not a valid action.
        /// </summary>
        Create = 1,
        Update = 2,
        Delete = 3,
        Reload = 4,
        /// <summary>An entity edited: the same notice as Update (PreferencesView sends Update, the customer screen reads Edit).</summary>
        Edit = Update,
        /// <summary>An entity made: the same notice as Create.</summary>
        New = Create,
        Modified = 5,
        Reassign = 6
    }
}
