/*
 * Carries an entity's balance figures as plain settable values. Its pending documents and points
 * balance are fetched from data providers on every read, using the key given to the constructor.
 */
using System.Collections.Generic;
using RalnoRa.Data;
using RalnoRa.Entities;

namespace RalnoRa.Entities
{
    public partial class EntityBalance
    {
        private string _keyId = null;
        public EntityBalance()
        {
        }

        public EntityBalance(string keyId)
        {
            _keyId = keyId;
        }

        public decimal Balance { get; set; }

        public decimal Unexpired { get; set; }

        public decimal Period1 { get; set; }

        public decimal Period2 { get; set; }

        public decimal Period3 { get; set; }

        public decimal Period4 { get; set; }

        public List<PendingDocumentInfo> PendingDocuments
        {
            get
            {
                // A blank key or the key 0, including the null left by the parameterless
                // constructor, returns an empty list without a query; otherwise each read creates
                // a new provider and queries again.
                if(string.IsNullOrWhiteSpace(_keyId) || _keyId == "0") { return new List<PendingDocumentInfo>(); }
                EntityProvider provider = new EntityProvider();
                List<PendingDocumentInfo> list = provider.GetPendingDocuments(_keyId);
                return list;

            }
        }

        public decimal PointsBalance
        {
            get
            {
                // Uses the same guard as PendingDocuments: no key or the key 0 gives 0 points
                // without a query.
                if (string.IsNullOrWhiteSpace(_keyId) || _keyId == "0") { return 0; }
                EntityPointsLedgerProvider provider = new EntityPointsLedgerProvider();
                decimal result = provider.GetEntityPoints(_keyId);
                return result;
            }
        }
    }
}
