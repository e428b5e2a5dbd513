/*
 * Publisher side of a publish-subscribe pair. Subscribers are attached and detached, and Notify
 * carries the same type, entity and action arguments that ISubscriber.Update receives.
 */
using System;
using System.Collections.Generic;

namespace RalnoRa.Framework {

    public interface IProvider {

        string ProviderKey { get; }
        IEnumerable<Type> ProvidingTypes { get; }

        IList<ISubscriber> Subscribers { get; set; }

        void Notify(Type notifyingType, object entity, NotifyingAction action);
        void Attach(ISubscriber subscriber);
        void Detach(ISubscriber subscriber);
    }






}
