using System;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    /// <summary>
    /// Builds, saves and voids a points discount document: the points a customer spends (or
    /// gets) outside a sale line, recorded in the points ledger. The document is numbered in its
    /// series when saved; its balance is the customer's ledger balance after the movement.
    /// </summary>
    public class PointsDiscountManager
    {
        private readonly DbUniversal _context;
        private PointsDiscountDocument _document;

        public PointsDiscountManager(DbUniversal context)
        {
            _context = context;
        }

        public PointsDiscountDocument Document => _document;

        /// <summary>The sale the discount belongs to.</summary>
        public Guid OriginDocumentGuid { get; private set; }

        public DocumentIdentifier OriginDocument { get; private set; }

        /// <summary>Starts a new document dated now.</summary>
        public void Init()
        {
            _document = new PointsDiscountDocument
            {
                Guid = Guid.NewGuid(),
                CreateDate = DateTime.Now,
                OsDate = DateTime.Now,
                LastChange = DateTime.Now,
                IsNew = true
            };
            OriginDocumentGuid = Guid.Empty;
            OriginDocument = null;
        }

        public void SetDocument(PointsDiscountDocument document)
        {
            _document = document;
        }

        public void SetType(int documentTypeId)
        {
            _document.Type = documentTypeId;
            _document.TypeEntity = GlobalVars.GlobalListXConfigDocumentsTypes?.FirstOrDefault(t => t.Id == documentTypeId);
        }

        public void SetSeries(int seriesId)
        {
            _document.Series = seriesId;
        }

        public void SetAccount(Account account)
        {
            _document.Account = account;
        }

        public void SetCustomer(Entity customer)
        {
            _document.Entity = customer;
        }

        public void SetSalesmanId(int salesmanId)
        {
            _document.SalesManId = salesmanId;
        }

        public void SetPointsDiscountOrigin(Guid originDocumentGuid, DocumentIdentifier originDocument)
        {
            OriginDocumentGuid = originDocumentGuid;
            OriginDocument = originDocument;
            _document.Observations = originDocument?.ToString();
        }

        public void SetDiscountType(PointsDiscountType discountType)
        {
            _document.DiscountType = discountType;
        }

        /// <summary>The points the document takes from the customer's balance.</summary>
        public void SetPointsMovement(decimal points)
        {
            _document.PointsMovement = points;
        }

        /// <summary>The customer's ledger balance, and the balance left after the movement.</summary>
        public void Calculate()
        {
            _document.LedgerPointsBalance = new EntityPointsLedgerProvider(_context).GetEntityPoints(_document.Account.KeyId);
            _document.PointsBalance = _document.LedgerPointsBalance - _document.PointsMovement;
        }

        /// <summary>Numbers a new document in its series and stores it with its ledger movement.</summary>
        public bool Save()
        {
            var provider = new PointsDiscountDocumentProvider(_context);
            if (_document.IsNew)
            {
                DateTime createDate;
                _document.Number = provider.GetNextNumber(_document.Series, _document.Type, out createDate);
            }

            bool saved = provider.Save(_document, _document.IsNew);
            if (saved)
                _document.IsNew = false;
            return saved;
        }

        /// <summary>Voids the document and its ledger movement.</summary>
        public bool Void()
        {
            return new PointsDiscountDocumentProvider(_context).Delete(_document);
        }
    }
}
