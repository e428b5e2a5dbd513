using System.Collections.ObjectModel;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Entities.B2B;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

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
            // Checked with the B2B service only when it is configured and active.
            Subscriptions = new ObservableCollection<B2BSubscription>(_manager.GetSubscriptions(_manager.CanBeExecute));
            RaisePropertyChanged("Subscriptions");
        }

        public FunctionResponse Subscribe()
        {
            if (!_manager.CanBeExecute)
            {
                var refused = new FunctionResponse(true);
                refused.AppendError(Language.Translate(46501));
                return refused;
            }
            FunctionResponse response = _manager.SubscribeBusiness(EntityKeyId, SharedCode);
            if (response.Success)
                Load();
            return response;
        }

        public bool Unsubscribe()
        {
            if (!_manager.CanBeExecute || !_manager.UnsubscribeBusiness(SelectedSubscription))
                return false;
            Load();
            return true;
        }
    }
}
