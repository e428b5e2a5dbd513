using System.Collections.ObjectModel;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Entities.B2B;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The B2B console's subscriptions dialog: the suppliers whose documents this company receives (checked with
    /// the B2B service), a new one subscribed by its customer code and the code it shared, one cancelled.
    /// </summary>
    public class B2BSubscriptionsViewModel : BindableBase
    {
        private readonly ZENSALIAManager _manager;

        public B2BSubscriptionsViewModel() : this(new ZENSALIAManager())
        {
        }

        public B2BSubscriptionsViewModel(ZENSALIAManager manager)
        {
            _manager = manager;
            Load();
        }

        public ObservableCollection<B2BSubscription> Subscriptions { get; private set; } = new ObservableCollection<B2BSubscription>();

        public B2BSubscription SelectedSubscription { get; set; }

        /// <summary>The customer code of the business to subscribe.</summary>
        public string EntityKeyId { get; set; }

        /// <summary>The authorization code the business shared.</summary>
        public string SharedCode { get; set; }

        public void Load()
        {
            Subscriptions = new ObservableCollection<B2BSubscription>(_manager.GetSubscriptions(true));
            RaisePropertyChanged("Subscriptions");
        }

        public FunctionResponse Subscribe()
        {
            FunctionResponse response = _manager.SubscribeBusiness(EntityKeyId, SharedCode);
            if (response.Success)
                Load();
            return response;
        }

        public bool Unsubscribe()
        {
            if (!_manager.UnsubscribeBusiness(SelectedSubscription))
                return false;
            Load();
            return true;
        }
    }
}
