/*
 * Presents IfThenPay to the host as an IMBReferenceService by forwarding each call to one
 * IfThenPayService, created per instance. Entity and SubEntity read the service's current settings
 * on every access, so they follow any replacement made through ShowConfiguration. IsValid reports
 * whether the entity, sub-entity and back-office key are all filled in.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Business;
using RalnoRa.Plugins;

namespace RalnoRa.IfThenPay {
    public class IfThenPay : IMBReferenceService {
        private IfThenPayService _service;

        public IfThenPay() {
            this._service = new IfThenPayService();
        }

        public string ServiceId {
            get { return "IfThenPay"; }
        }

        public string Description {
            get { return "IfThenPay"; }
        }

        public string Entity {
            get { return this._service.Settings.Entidade; }
        }

        public string SubEntity {
            get { return this._service.Settings.Subentidade; }
        }

        public bool IsValid {
            get { return this._service.ConfigValidation(); }
        }

        public bool NeedsConfiguration {
            get { return true; }
        }

        public bool ServiceGeneratesReferences {
            get { return false; }
        }

        public bool CanSyncByDate {
            get { return true; }
        }

        public void ShowConfiguration(object parent) {
            this._service.ShowConfiguration(parent);
        }

        public void FillReferenceData(MBReference reference, DateTime expirationDate) { }

        public void AcknowledgeReference(MBReference reference) { }

        /// <summary>
        /// Passing null for every filter sends an empty date range, reference and amount. The
        /// result is null when the request or the reply parsing fails, rather than an empty list.
        /// </summary>
        public List<MBReference> GetPayments() {
            return this._service.GetPayments(null, null, null, null);
        }

        public List<MBReference> GetPayments(DateTime start, DateTime end) {
            return this._service.GetPayments(start, end, null, null);
        }

        public List<MBReference> GetPayments(DateTime start, DateTime end, string reference, decimal amount) {
            return this._service.GetPayments(start, end, reference, amount);
        }
    }
}
