using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    /// <summary>
    /// Builds, saves and voids a points discount document: the points a customer spends (or
    /// gets) outside a sale line, recorded in the points ledger. The document is numbered in its
    /// series when saved; its balance is the customer's ledger balance after the movement.
    /// </summary>
    public class PointsDiscountManager : BindableBase
    {
        private readonly DbUniversal _context;
        private PointsDiscountDocument _document;

        public PointsDiscountManager() : this(Db.CurrentDatabase)
        {
        }

        public PointsDiscountManager(DbUniversal context)
        {
            _context = context;
        }

        public PointsDiscountDocument CurrentDocument
        {
            get => _document;
            set => _document = value;
        }

        /// <summary>Points documents are for customers (entity type 0).</summary>
        public int DefaultEntityType => 0;

        /// <summary>The document types of points discounts (invoice type DCP).</summary>
        public List<XConfigDocumentsTypesBE> Documents => (GlobalVars.GlobalListXConfigDocumentsTypes ?? new List<XConfigDocumentsTypesBE>()).Where(x => x.InvoiceType == "DCP").ToList();

        /// <summary>Whether an entity has this key.</summary>
        public bool CheckAccountId(string keyId)
        {
            if (string.IsNullOrEmpty(keyId))
                return false;
            return (GlobalVars.GlobalDictionaryEntities != null && GlobalVars.GlobalDictionaryEntities.ContainsKey(keyId)) || new EntityProvider(_context).Get(keyId) != null;
        }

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

        public bool SetDocument(PointsDiscountDocument document)
        {
            _document = document;
            return true;
        }

        public bool SetType(int documentTypeId)
        {
            _document.Type = documentTypeId;
            _document.TypeEntity = GlobalVars.GlobalListXConfigDocumentsTypes?.FirstOrDefault(t => t.Id == documentTypeId);
            return true;
        }

        public bool SetSeries(int seriesId)
        {
            _document.Series = seriesId;
            _document.SeriesEntity = GlobalVars.GlobalListXConfigDocumentsSeries?.FirstOrDefault(s => s.Id == seriesId);
            return true;
        }

        public bool SetAccount(Account account)
        {
            _document.Account = account;
            return true;
        }

        public bool SetCustomer(Entity customer)
        {
            _document.Entity = customer;
            return true;
        }

        public bool SetSalesmanId(int salesmanId)
        {
            _document.SalesManId = salesmanId;
            return true;
        }

        public void SetPointsDiscountOrigin(Guid originDocumentGuid, DocumentIdentifier originDocument)
        {
            OriginDocumentGuid = originDocumentGuid;
            OriginDocument = originDocument;
            _document.Observations = originDocument?.ToString();
        }

        public bool SetDiscountType(PointsDiscountType discountType)
        {
            _document.DiscountType = discountType;
            return true;
        }

        /// <summary>The points the document takes from the customer's balance.</summary>
        public bool SetPointsMovement(decimal points)
        {
            _document.PointsMovement = points;
            return true;
        }

        public bool SetNumber(int number)
        {
            _document.Number = number;
            return true;
        }

        public bool SetObservation(string observation)
        {
            _document.Observations = observation;
            return true;
        }

        /// <summary>The item the points are given for (a points document may carry one line).</summary>
        public bool SetItem(ItemBE item)
        {
            _document.Item = item;
            _document.ItemKeyId = item?.KeyId;
            return true;
        }

        public bool SetItemKeyId(string itemKeyId)
        {
            _document.ItemKeyId = itemKeyId;
            _document.Item = itemKeyId != null && GlobalVars.GlobalDictionaryItems != null && GlobalVars.GlobalDictionaryItems.ContainsKey(itemKeyId)
                ? GlobalVars.GlobalDictionaryItems[itemKeyId]
                : null;
            return true;
        }

        public bool SetItemQuantity(decimal quantity)
        {
            _document.ItemQuantity = quantity;
            return true;
        }

        /// <summary>What the document is worth (its total).</summary>
        public bool SetTotalAmount(decimal value)
        {
            _document.TotalAmount = value;
            return true;
        }

        /// <summary>The value of the document's voucher (and so the document's total).</summary>
        public bool SetVoucherValue(decimal value)
        {
            _document.TotalAmount = value;
            if (_document.Voucher != null)
                _document.Voucher.TotalValue = value;
            return true;
        }

        /// <summary>The document type the voucher is issued under.</summary>
        public bool SetVoucherDocType(XConfigDocumentsTypesBE docType)
        {
            if (_document.Voucher == null || docType == null)
                return false;
            _document.Voucher.DocTypeId = docType.Id;
            _document.Voucher.TypeEntity = docType;
            return true;
        }

        public void SetSalesman(UserBE salesman)
        {
            _document.Salesman = salesman;
            _document.SalesManId = salesman?.Id ?? 0;
        }

        /// <summary>The day the voucher made of the points is spent (a voucher used at once in a sale).</summary>
        public void SetVoucherUsageDate(DateTime usageDate)
        {
            if (_document.Voucher != null)
                _document.Voucher.UsageDate = usageDate;
        }

        /// <summary>
        /// The customer's ledger balance, the balance left after the movement, and what the points
        /// are worth (the document's total): by the discount tiers of the point system, the tier of
        /// the most points the movement reaches. A voucher discount holds that value in its voucher.
        /// </summary>
        public void Calculate()
        {
            _document.LedgerPointsBalance = new EntityPointsLedgerProvider(_context).GetEntityPoints(_document.Account.KeyId);
            _document.PointsBalance = _document.LedgerPointsBalance - _document.PointsMovement;

            PointsConfigDiscount tier = GetTier(_document.PointsMovement);
            _document.TotalAmount = tier?.Value ?? 0;

            if (_document.DiscountType != PointsDiscountType.Voucher)
            {
                _document.Voucher = null;
                return;
            }

            if (_document.Voucher == null)
            {
                _document.Voucher = new Voucher
                {
                    Guid = Guid.NewGuid(),
                    CreationDate = _document.CreateDate,
                    CurrencyId = GlobalVars.GlobalActualCurrency?.Id ?? 0,
                    CurrencyRate = GlobalVars.GlobalActualCurrency?.EuroConvertionRate ?? 1,
                    IsNew = true
                };
            }

            _document.Voucher.DocTypeId = _document.Type;
            _document.Voucher.DocSerieId = _document.Series;
            _document.Voucher.TypeEntity = _document.TypeEntity;
            _document.Voucher.TotalValue = _document.TotalAmount;
            _document.VoucherGuid = _document.Voucher.Guid;
        }

        /// <summary>
        /// The points whose value covers the amount: those of the first discount tier worth at least
        /// the amount, or of the highest tier when none is (0 without tiers).
        /// </summary>
        public decimal GetPointsByValue(decimal value)
        {
            var tiers = Tiers();
            return (tiers.FirstOrDefault(t => t.Value >= value) ?? tiers.LastOrDefault())?.Points ?? 0;
        }

        /// <summary>
        /// The points of the movement that its tier does not use (105 points on a tier of 100 leave
        /// 5), which buy nothing.
        /// </summary>
        public decimal GetPointsRemainingValue()
        {
            return _document.PointsMovement - (GetTier(_document.PointsMovement)?.Points ?? 0);
        }

        /// <summary>
        /// A new document can be saved when it has its type and series, a customer, points to move
        /// that the customer's balance covers, and (for a voucher) a value.
        /// </summary>
        public bool Validate()
        {
            string error = null;
            if (_document.Type <= 0 || _document.Series <= 0)
                error = "Tipo de documento ou série inválidos.";
            else if (_document.Account == null || string.IsNullOrEmpty(_document.Account.KeyId) || _document.Account.KeyId == "0")
                error = "O documento tem de ter um cliente.";
            else if (_document.PointsMovement <= 0)
                error = "Indique os pontos a descontar.";
            else if (_document.PointsBalance < 0)
                error = "O cliente não tem pontos suficientes.";
            else if (_document.DiscountType == PointsDiscountType.Voucher && (_document.Voucher == null || _document.Voucher.TotalValue <= 0))
                error = "Os pontos indicados não dão direito a nenhum vale.";

            if (error == null)
                return true;

            MessageDispatcher.Show(error, Constant.ApplicationName, MessageButton.OK, MessageImage.Warning);
            return false;
        }

        private static List<PointsConfigDiscount> Tiers()
        {
            return (GlobalVars.GlobalPointSystemSettings?.ConfigDiscountList ?? new List<PointsConfigDiscount>())
                .Where(t => t.Points > 0).OrderBy(t => t.Points).ToList();
        }

        private static PointsConfigDiscount GetTier(decimal points)
        {
            return Tiers().LastOrDefault(t => t.Points <= points);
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

            if (_document.Voucher != null && _document.Voucher.IsNew)
            {
                _document.Voucher.DocGuid = _document.Guid;
                _document.Voucher.DocNumber = _document.Number;
                new VoucherProvider(_context).Save(_document.Voucher, true);
                _document.Voucher.IsNew = false;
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
