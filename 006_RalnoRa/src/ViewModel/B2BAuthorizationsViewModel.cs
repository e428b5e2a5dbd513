using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Entities.B2B;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.ViewModel
{
    /// <summary>
    /// The B2B console's authorizations dialog: the businesses asking to send this company documents (the pending
    /// requests, each a VAT number with the customers that have it, one of them chosen) and those already authorized.
    /// Authorizing or revoking goes through ZENSALIAManager.
    /// </summary>
    public class B2BAuthorizationsViewModel : BindableBase
    {
        private readonly ZENSALIAManager _manager;

        public B2BAuthorizationsViewModel() : this(new ZENSALIAManager())
        {
        }

        public B2BAuthorizationsViewModel(ZENSALIAManager manager)
        {
            _manager = manager;
            Load();
        }

        public ObservableCollection<B2BAuthorizationRequest> Requests { get; private set; } = new ObservableCollection<B2BAuthorizationRequest>();

        public ObservableCollection<B2BAuthorization> Authorizations { get; private set; } = new ObservableCollection<B2BAuthorization>();

        /// <summary>Reads the pending requests and the authorizations again.</summary>
        public void Load()
        {
            // Without the B2B service configured and active, only the stored authorizations are shown.
            List<Entity> entities = GlobalVars.GlobalListEntity ?? new List<Entity>();
            HashSet<string> pending = _manager.CanBeExecute ? _manager.GetPendingRequests() : null;
            Requests = new ObservableCollection<B2BAuthorizationRequest>((pending ?? new HashSet<string>())
                .Select(vat => new B2BAuthorizationRequest(vat, entities.Where(x => x.Vat != null && x.Vat.GetAlphaNumeric() == vat.GetAlphaNumeric()).ToList())));
            Authorizations = new ObservableCollection<B2BAuthorization>(_manager.GetAuthorizations(_manager.CanBeExecute));
            RaisePropertyChanged("Requests");
            RaisePropertyChanged("Authorizations");
        }

        /// <summary>Authorizes the request's business under its chosen customer (its VAT number when it has none).</summary>
        public bool Authorize(B2BAuthorizationRequest request)
        {
            if (request == null || !_manager.CanBeExecute)
                return false;
            var authorization = new B2BAuthorization { Vat = request.Vat, KeyId = request.SelectedEntity?.KeyId ?? request.Vat, CreationDate = DateTime.Now };
            if (!_manager.AuthorizeBussiness(authorization))
                return false;
            Load();
            return true;
        }

        public bool Revoke(B2BAuthorization authorization)
        {
            if (!_manager.CanBeExecute || !_manager.RevokeBusinessAuthorization(authorization))
                return false;
            Load();
            return true;
        }
    }

    /// <summary>A business asking for authorization: its VAT number and the customers with it (the first chosen).</summary>
    public class B2BAuthorizationRequest : BindableBase
    {
        private Entity _selectedEntity;

        public B2BAuthorizationRequest(string vat, List<Entity> entities)
        {
            Vat = vat;
            Entities = entities ?? new List<Entity>();
            _selectedEntity = Entities.FirstOrDefault();
        }

        public string Vat { get; private set; }

        public List<Entity> Entities { get; private set; }

        public Entity SelectedEntity
        {
            get { return _selectedEntity; }
            set { _selectedEntity = value; RaisePropertyChanged("SelectedEntity"); }
        }
    }
}
