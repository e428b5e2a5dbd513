using System;
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The covenants of one customer (the customer's CRM panel, 022 CovenantsAgreementView; the
    /// extra fields of covenants are configured on it): the covenant screen of
    /// CovenantsAgreementGenericViewModel bound to the customer, whose agreements it lists and whose
    /// own (not global) agreement a new one is.
    /// </summary>
    public class CovenantsAgreementViewModel : CovenantsAgreementGenericViewModel, ICRMView
    {
        private Entity _currentEntity;

        public CovenantsAgreementViewModel(Entity entity) : base(false)
        {
            CurrentEntity = entity;
        }

        /// <summary>Asks the screen to clear its grid's selection (the customer changed).</summary>
        public event EventHandler RemoveSelectedItemRequest;

        /// <summary>Off while the screen takes in the agreement selected in its grid.</summary>
        public bool CalcNextDate { get; set; } = true;

        public Entity CurrentEntity
        {
            get { return _currentEntity; }
            set
            {
                _currentEntity = value;
                ((CovenantsAgreementPresenter)Presenter).CurrentCustomerKeyId = value?.KeyId;
                RemoveSelectedItemRequest?.Invoke(this, EventArgs.Empty);
                RaisePropertyChanged("CustomerCovenantAgreements");
            }
        }

        public List<CovenantsAgreement> CustomerCovenantAgreements => ((CovenantsAgreementPresenter)Presenter).GetCustomerCovenantAgreements();

        public bool CreateReportsMenu => false;

        public bool IsDefaultView => false;

        public bool Hide => false;

        public override void NewEntity(CommandParameter param)
        {
            base.NewEntity(param);
            if (_currentEntity == null)
                return;
            CovenantsAgreement.EntityKeyId = _currentEntity.KeyId;
            CovenantsAgreement.EntityName = _currentEntity.Name;
            CovenantsAgreement.IsGlobal = false;
        }
    }
}
