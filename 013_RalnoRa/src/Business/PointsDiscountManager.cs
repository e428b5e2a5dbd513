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
    public class PointsDiscountManager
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

        /// <summary>The document types a points discount is saved as (nature DCP).</summary>
        public List<XConfigDocumentsTypesBE> Documents
        {
            get { return (GlobalVars.GlobalListXConfigDocumentsTypes ?? new List<XConfigDocumentsTypesBE>()).Where(t => t.InvoiceType == "DCP").ToList(); }
        }

        public PointsDiscountDocument CurrentDocument => _document;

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

        public void SetNumber(int number)
        {
            _document.Number = number;
        }

        public void SetObservation(string observation)
        {
            _document.Observations = observation;
        }

        /// <summary>The item the points are given for (a points document may carry one line).</summary>
        public void SetItem(ItemBE item)
        {
            _document.Item = item;
            _document.ItemKeyId = item?.KeyId;
        }

        public void SetItemKeyId(string itemKeyId)
        {
            _document.ItemKeyId = itemKeyId;
            _document.Item = itemKeyId != null && GlobalVars.GlobalDictionaryItems != null && GlobalVars.GlobalDictionaryItems.ContainsKey(itemKeyId)
                ? GlobalVars.GlobalDictionaryItems[itemKeyId]
                : null;
        }

        public void SetItemQuantity(decimal quantity)
        {
            _document.ItemQuantity = quantity;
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
