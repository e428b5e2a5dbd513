/*
 * Keeps one voucher in memory and edits it field by field before a VoucherProvider writes it.
 * Changing the type or the series swaps in a fresh voucher built by Init. Changing the number
 * first asks the provider for a stored voucher with that type, series and number, and builds a new
 * one only when none is found. Init takes the day counts of the document type from GlobalVars to
 * set the usage and expiration dates. Every Set method returns true only when it changed
 * something, and false when no voucher is loaded or the value is unchanged.
 */
using System;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    public class VoucherManager
    {
        #region Attributes
        /// <summary>
        /// Null until SetVoucher, CurrentVoucher or an Init call fills it; while it is null, every
        /// Set method returns false.
        /// </summary>
        private Voucher _currentVoucher;
        private VoucherProvider _provider;
        #endregion

        #region CTOR
        public VoucherManager()
        {
            _provider = new VoucherProvider();
        }

        public VoucherManager(DbUniversal context)
        {
            _provider = new VoucherProvider(context);
        }
        #endregion

        #region Properties
        public int Number { get; set; }
        public int Series { get; set; }
        public int Type { get; set; }
        public Voucher CurrentVoucher { get { return _currentVoucher; } set { _currentVoucher = value; } }
        #endregion

        #region Methods
        public bool SetVoucher(Voucher voucher)
        {
            _currentVoucher = voucher;
            return true;
        }

        /// <summary>
        /// Rebuilds through Init with the new type and the old series and number. The result has a
        /// new Guid, no DocGuid or TotalValue, and IsNew set to true again.
        /// </summary>
        public bool SetType(int type)
        {
            if (_currentVoucher != null)
                if (_currentVoucher.DocTypeId != type)
                {
                    Init(type, _currentVoucher.DocSerieId, _currentVoucher.DocNumber);
                    return true;
                }
            return false;
        }

        /// <summary>
        /// Does the same rebuild as SetType but keeps the type and number; unlike SetNumber, it
        /// does not look up a stored voucher.
        /// </summary>
        public bool SetSeries(int series)
        {
            if (_currentVoucher != null)
                if (_currentVoucher.DocSerieId != series)
                {
                    Init(_currentVoucher.DocTypeId, series, _currentVoucher.DocNumber);

                    return true;
                }
            return false;
        }

        public bool SetNumber(int number)
        {
            if (_currentVoucher != null)
                if (_currentVoucher.DocNumber != number)
                {
                    // When a stored voucher matches, it becomes the current voucher as loaded and
                    // is flagged not new, so a later Save passes IsNew as false.
                    var exists = _provider.Get(_currentVoucher.DocTypeId, _currentVoucher.DocSerieId, number);
                    if (exists != null)
                    {
                        _currentVoucher = exists;
                        _currentVoucher.IsNew = false;
                    }
                    else
                        Init(_currentVoucher.DocTypeId, _currentVoucher.DocSerieId, number);

                    return true;
                }
            return false;
        }

        public bool SetCreationDate(DateTime creationDate)
        {
            if (_currentVoucher != null)
                if (_currentVoucher.CreationDate != creationDate)
                {
                    _currentVoucher.CreationDate = creationDate;
                    return true;
                }
            return false;
        }

        public bool SetDocumentGuid(Guid guid)
        {
            if (_currentVoucher != null)
                if (_currentVoucher.Guid != guid)
                {
                    _currentVoucher.DocGuid = guid;
                    return true;
                }
            return false;
        }

        public bool SetTotalValue(decimal totalValue)
        {
            if (_currentVoucher != null)
                if (_currentVoucher.TotalValue != totalValue)
                {
                    _currentVoucher.TotalValue = totalValue;
                    // Both dates are counted again from the moment of the change: with
                    // VoucherDeductibleAfter 5 and VoucherExpirationDays 30 they become now plus 5
                    // and now plus 30 days. Without a TypeEntity the dates stay as they were.
                    if (_currentVoucher.TypeEntity != null)
                    {
                        //recalc the expiration and the usage date
                        _currentVoucher.ExpirationDate = DateTime.Now.AddDays(_currentVoucher.TypeEntity.VoucherExpirationDays);
                        _currentVoucher.UsageDate = DateTime.Now.AddDays(_currentVoucher.TypeEntity.VoucherDeductibleAfter);
                    }
                    return true;
                }
            return false;
        }

        /// <summary>
        /// Uses the document's own TypeEntity, or else looks the type up by id in GlobalVars; a
        /// type must be found, because its day counts are read at once.
        /// </summary>
        public void Init(Entities.Document document)
        {
            XConfigDocumentsTypesBE type = null;
            if (document.TypeEntity != null)
            {
                type = document.TypeEntity;
            }
            else
                type = GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(x => x.Id == document.Type);

            _currentVoucher = new Voucher()
            {
                Guid = Guid.NewGuid(),
                DocGuid = document.Guid,
                TypeEntity = type,
                IsNew = true,
                DocTypeId = document.Type,
                DocSerieId = document.Series,
                DocNumber = document.Number,
                UsageDate = DateTime.Now.AddDays(type.VoucherDeductibleAfter),
                CreationDate = DateTime.Now,
                CurrencyId = GlobalVars.GlobalActualCurrency.Id,
                CurrencyRate = GlobalVars.GlobalCurrency.EuroConvertionRate
            };

            // Must follow the initializer because it reads UsageDate; expiration counts from the
            // usage date, so 5 and 30 days give an expiry at now plus 35 days.
            _currentVoucher.ExpirationDate = _currentVoucher.UsageDate.AddDays(type.VoucherExpirationDays);

        }
        /// <summary>
        /// Builds a voucher from ids alone, with no DocGuid. Here both dates count from now, so 5
        /// and 30 days give an expiry at now plus 30. The id must exist in
        /// GlobalListXConfigDocumentsTypes.
        /// </summary>
        public void Init(int docTypeId, int serieId, int number)
        {
            var type = GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(x => x.Id == docTypeId);

            _currentVoucher = new Voucher()
            {
                Guid = Guid.NewGuid(),
                TypeEntity = type,
                IsNew = true,
                DocTypeId = docTypeId,
                DocSerieId = serieId,
                DocNumber = number,
                ExpirationDate = DateTime.Now.AddDays(type.VoucherExpirationDays),
                UsageDate = DateTime.Now.AddDays(type.VoucherDeductibleAfter),
                CreationDate = DateTime.Now,
                CurrencyId = GlobalVars.GlobalActualCurrency.Id,
                CurrencyRate = GlobalVars.GlobalCurrency.EuroConvertionRate
            };
        }

        /// <summary>
        /// Needs a current voucher; passes it to the provider with its IsNew flag and returns the
        /// provider's result unchanged.
        /// </summary>
        public bool Save()
        {
            var result = _provider.Save(_currentVoucher, _currentVoucher.IsNew);
            if (result)
                return true;
            return false;
        }
        #endregion
    }
}
