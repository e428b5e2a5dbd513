/*
 * Connects providers and subscribers by data type through two static dictionaries keyed by the
 * exact Type. Attaching a provider hands it every subscriber already waiting on the types it
 * provides. Attaching a subscriber hands it to every provider already registered for the types it
 * subscribes to, so the two can be attached in either order. Notify bypasses providers and calls
 * Update directly on the subscribers registered for a type.
 */
using System;
using System.Collections.Generic;

namespace RalnoRa.Framework
{
    public static class SubscriberManager
    {

        /// <summary>
        /// Subscribers keyed by each type they subscribe to; an entry stays even after its last
        /// subscriber is removed.
        /// </summary>
        static Dictionary<Type, List<ISubscriber>> _waitingSubscribers = new Dictionary<Type, List<ISubscriber>>();
        static Dictionary<Type, List<IProvider>> _currentProviders = new Dictionary<Type, List<IProvider>>();


        public static void Notify(Type type, object entity, NotifyingAction action)
        {
            // Only an exact key match is found, so notifying with a base type does not reach
            // subscribers of a derived type; an unknown type does nothing. An Update that attaches
            // or detaches a subscriber of the same type changes the list being enumerated, and the
            // foreach then throws.
            if (_waitingSubscribers.ContainsKey(type))
                foreach (var subscriber in _waitingSubscribers[type])
                    subscriber.Update(type, entity, action);

        }


        public static void Attach(IProvider iProvider)
        {
            foreach (var iType in iProvider.ProvidingTypes)
            {
                if (_waitingSubscribers.ContainsKey(iType))
                    foreach (var subscriber in _waitingSubscribers[iType])
                        iProvider.Attach(subscriber);

                if (_currentProviders.ContainsKey(iType))
                {
                    // Duplicates are detected by ProviderKey, not by reference. A second provider
                    // with an existing key is not listed, but it still receives the waiting
                    // subscribers.
                    if (!_currentProviders[iType].Exists(x => x.ProviderKey == iProvider.ProviderKey))
                        _currentProviders[iType].Add(iProvider);
                }
                else
                {
                    _currentProviders.Add(iType, new List<IProvider> { iProvider });
                }
            }

        }

        public static void Attach(ISubscriber subscriber)
        {
            foreach (var iType in subscriber.SubscribingTypes)
            {
                if (_currentProviders.ContainsKey(iType))
                    foreach (var iProvider in _currentProviders[iType])
                        iProvider.Attach(subscriber);

                // There is no duplicate check here: attaching the same subscriber twice lists it
                // twice, and Notify then calls its Update twice.
                if (_waitingSubscribers.ContainsKey(iType))
                    _waitingSubscribers[iType].Add(subscriber);
                else
                    _waitingSubscribers.Add(iType, new List<ISubscriber> { subscriber });
            }
        }

        /// <summary>
        /// This removes the provider from the registry by List.Remove equality. The subscribers it
        /// already holds are not detached from it here.
        /// </summary>
        public static void Detach(IProvider iProvider)
        {
            foreach (var iType in iProvider.ProvidingTypes)
                if (_currentProviders.ContainsKey(iType))
                    _currentProviders[iType].Remove(iProvider);
        }

        /// <summary>
        /// A view model's presenter, typed as its base class: detached when it is a provider.
        /// </summary>
        public static void Detach(object presenter)
        {
            // An object that is not an IProvider, including null, is ignored.
            if (presenter is IProvider provider)
                Detach(provider);
        }

        public static void Detach(ISubscriber subscriber)
        {
            foreach (var iType in subscriber.SubscribingTypes)
            {
                // Remove takes out only the first occurrence, so a subscriber attached twice stays
                // listed once.
                if (_waitingSubscribers.ContainsKey(iType))
                    _waitingSubscribers[iType].Remove(subscriber);
                if (_currentProviders.ContainsKey(iType))
                    foreach (var iProvider in _currentProviders[iType])
                        iProvider.Detach(subscriber);
            }
        }
    }
}
