/*
 * Holds the header-level edits of the sales document manager. Each setter changes one field of the
 * document held in _document and raises a property-changed notification named after that field.
 * Setters that affect totals also call Calculate. Tax point, load place and unload place dates are
 * taken from the clock, and "original" copies are kept so the Check methods overwrite them only
 * while the user has not edited them. Header discounts arrive as an amount, a compound amount, a
 * paid amount or one of three percentages; all of them pass the salesperson's maximum-discount
 * check unless told to skip it, and end in ApplyDiscount or the Update helpers. The Init overloads
 * choose the document type and series, then hand over to the three-argument Init.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using RalnoRa.Utils;
using RalnoRa.Entities;
using RalnoRa.Framework;
using static RalnoRa.Utils.Localization;
using RalnoRa.Data;
using static RalnoRa.Entities.CommonStructures;

namespace RalnoRa.Business
{
    /// <summary>
    /// Classe de Gestão
    /// </summary>
    public partial class SalesDocumentManager : DocumentManager, IDisposable
    {
        #region custom methods

        /// <summary>
        /// Rebuilds the value from its parts, which drops fractional seconds and leaves the Kind as
        /// Unspecified. For example, 10:20:30.750 becomes 10:20:30. The result is always true.
        /// </summary>
        public bool SetTaxPointDate(DateTime taxPointDate)
        {
            DefaultTaxPointDate = new DateTime(taxPointDate.Year, taxPointDate.Month, taxPointDate.Day, taxPointDate.Hour, taxPointDate.Minute, taxPointDate.Second);
            return true;
        }

        /// <summary>
        /// Stores the same truncated value in _originalTaxPointDate. CheckTaxPointDate compares
        /// that copy with the first line's tax point date to tell whether the line still holds the
        /// automatic value.
        /// </summary>
        public void SetOriginalTaxPointDate(DateTime taxPointDate)
        {
            SetTaxPointDate(taxPointDate);
            _originalTaxPointDate = new DateTime(taxPointDate.Year, taxPointDate.Month, taxPointDate.Day, taxPointDate.Hour, taxPointDate.Minute, taxPointDate.Second);
        }

        /// <summary>
        /// Returns true only when the value really differs, so a caller knows a notification was
        /// raised. An equal date leaves the document untouched and returns false.
        /// </summary>
        public bool SetDueDate(DateTime dueDate)
        {
            if (!_document.DueDate.Equals(dueDate))
            {
                _document.DueDate = dueDate;
                RaisePropertyChanged("CurrentDocument.DueDate");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Method to set the createDate and updates LoadPlaceDate and UnloadPlaceDate
        /// </summary>
        /// <param name="createDate"></param>
        /// <returns>boolean</returns>
        public bool SetCreateDate(DateTime createDate)
        {
            // Keeps the previous value so an unchanged create date skips the notification and
            // leaves the load and unload dates alone.
            DateTime lastDate = _document.CreateDate;
            if (!lastDate.Equals(createDate))
            {
                _document.CreateDate = createDate;
                RaisePropertyChanged("CurrentDocument.CreateDate");

                DateTime currentDate = _document.CreateDate;
                // A configured addition of zero or less becomes 15 minutes inside
                // CalculateLoadAndUnloadDates.
                int loadAdditionMinutes = GlobalVars.GlobalXConfigBE.OtherConfigurations.LoadDateAdditionMinutes;
                // Only the day is taken from the new create date; the time comes from the clock.
                // With an addition of 30 and a clock of 09:00:10, the load date is that day at
                // 09:30:11 and the unload date is the next day at 23:59:00.
                var (loadDate, unloadDate, _) = CalculateLoadAndUnloadDates(currentDate, loadAdditionMinutes);

                // Uses the same setter as CheckLoadPlaceDateTime, whose guard compares
                // _originalLoadPlaceDate with the document's load place date.
                SetOriginalLoadPlaceDate(loadDate);
                SetUnloadPlaceDate(unloadDate);

                return true;
            }
            return false;
        }

        /// <summary>
        /// Refreshes the load and unload place dates of a new document from the current clock, but
        /// only while they still hold the values that were set automatically.
        /// </summary>
        private void CheckLoadPlaceDateTime()
        {
            if (!_document.IsNew)
                return;

            // If the load place date no longer equals the stored original, the user changed it,
            // and it must not be overwritten.
            if (_originalLoadPlaceDate != _document.LoadPlaceDate)
                return;

            // Only document types that ship goods or have a load or unload place carry these
            // dates, so other types are skipped.
            if (_document.TypeEntity.IsShipmentDocument() || _document.TypeEntity.HasLoadPlace()
                || _document.TypeEntity.HasUnloadPlace())
            {
                // Passing _originalLoadPlaceDate makes currentUnload the day after that original
                // load date at 23:59, which is the value an untouched unload date would hold.
                var (loadDate, unloadDate, currentUnload) = CalculateLoadAndUnloadDates(_document.CreateDate,
                    GlobalVars.GlobalXConfigBE.OtherConfigurations.LoadDateAdditionMinutes, _originalLoadPlaceDate);

                SetOriginalLoadPlaceDate(loadDate);

                // For example, if the original load date fell on day D, an unload date of D+1 at
                // 23:59 is still automatic and is replaced; any other unload date was typed by the
                // user and is kept.
                if (currentUnload == _document.UnloadPlaceDate)
                {
                    SetUnloadPlaceDate(unloadDate);
                }
            }
        }

        // Novo metodo para atualizar a taxPointDate e fiscalDate
        public void CheckTaxPointDate()
        {
            // Acts only on a new document with at least one line, because the first line's tax
            // point date is what it compares.
            if (!_document.IsNew || _document.Details == null || _document.Details.Count <= 0)
                return;

            // A first-line tax point date that differs from the stored original was edited, so it
            // is left alone.
            if (_originalTaxPointDate != _document.Details[0].TaxPointDate)
                return;

            // When the TaxPointDate column is editable, the value belongs to the user and is not
            // refreshed.
            if (IsColumnEditable("TaxPointDate"))
                return;

            // Sets both the default and the original copy to the current time, truncated to whole
            // seconds.
            SetOriginalTaxPointDate(DateTime.Now);
            UpdateDetailsTaxPointDate(false);
        }

        /// <summary>
        /// Returns the load date, the unload date and the automatic unload date for a given
        /// original load date. The load date is the create date's day at the current clock time
        /// plus the addition. The unload date is the day after at 23:59.
        /// </summary>
        public static (DateTime InitialDate, DateTime FinalDate, DateTime CurrentFinalDate) CalculateLoadAndUnloadDates(DateTime createDate,
            int loadMinute, DateTime originalUnload = default)
        {
            // Zero or negative additions fall back to 15 minutes. For example, a clock of 10:20:30
            // with loadMinute 0 gives a load date of 10:35:31.
            int loadAdditionMinutes = loadMinute > 0 ? loadMinute : 15;

            // Adds one second before taking the time of day, so the load time is never earlier
            // than the clock. Only hours, minutes and seconds are kept.
            var nowTime = (DateTime.Now.AddSeconds(1)).TimeOfDay;
            var currentDate = new DateTime(createDate.Year, createDate.Month, createDate.Day,
                nowTime.Hours, nowTime.Minutes, nowTime.Seconds, DateTimeKind.Local);
            var loadDate = currentDate.AddMinutes(loadAdditionMinutes);
            // Independent of the clock time: the create date's day plus one, at 23:59:00.
            var unloadDate = currentDate.Date.AddDays(1).AddHours(23).AddMinutes(59);
            // With the default argument this is the day after DateTime.MinValue at 23:59, which
            // CheckLoadPlaceDateTime never passes.
            var currentUnload = originalUnload.Date.AddDays(1).AddHours(23).AddMinutes(59);

            return (loadDate, unloadDate, currentUnload);
        }

        /// <summary>
        /// Method to set the headerDiscount
        /// </summary>
        /// <param name="discountAmount"></param>
        /// <returns>boolean</returns>
        public bool SetHeaderDiscountAmount(decimal discountAmount)
        {
            decimal discountPercent;
            // Passes 0 as the other amount, so the percentage covers only this header amount. A
            // non-positive gross total or base returns false with nothing changed.
            if (!GetDiscountPercent(discountAmount, 0, out discountPercent))
                return false;

            // If the salesperson's limit is 10 and the amount works out to 12 percent, a warning
            // is shown and the document is not changed.
            if (!CanApplyDiscount(discountPercent))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning,
                    Language.Translate(38489),
                    Language.Translate(38488)); // A sua percentagem máxima de desconto é de
                return false;
            }

            // The && stops early: if the amount equals the current header amount, the percentage
            // is not updated and the method returns false.
            if (UpdateHeaderDiscountAmount(discountAmount) && UpdateHeaderDiscountPercentage(discountPercent))
            {
                // A header discount set by amount clears any loyalty discount before totals are
                // recalculated.
                _document.LoyaltyDiscountAmount = 0;
                Calculate();
                return true;
            }

            return false;
        }

        public bool SetLoyaltyDiscountAmount(decimal discountAmount)
        {
            decimal discountPercent;
            // The existing header discount is added in, so the limit is checked on the combined
            // discount. With a base of 100, a header discount of 10 and loyalty of 5, the checked
            // percentage is 15.
            if (!GetDiscountPercent(discountAmount, _document.HeaderDiscountAmount, out discountPercent))
                return false;

            if (!CanApplyDiscount(discountPercent))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning,
                    Language.Translate(38489),
                    Language.Translate(38488)); // A sua percentagem máxima de desconto é de
                return false;
            }

            // The header percentage is replaced by the combined percentage, and the header amount
            // itself is kept.
            if (UpdateLoyaltyDiscountAmount(discountAmount) && UpdateHeaderDiscountPercentage(discountPercent))
            {
                Calculate();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Turns an amount into a percentage of the discount base: gross total minus shipment costs
        /// minus line discounts plus advancements. Returns false when the gross total or that base
        /// is not positive.
        /// </summary>
        private bool GetDiscountPercent(decimal discountAmount, decimal valueDiscountAmount, out decimal discountPercent)
        {
            discountPercent = 0;
            if (_document.GrossTotal <= 0)
                return false;

            var grossTotalAmount = _document.GrossTotal - _document.ShipmentCostsTotal - _document.LineDiscountAmount + _document.AdvancementAmount;
            if (grossTotalAmount <= 0)
                return false;

            // With a base of 100 and a total discount of 20, percent is (100 − 20) × 100 / 100 =
            // 80. The next line turns it into 20.
            decimal percent = ((grossTotalAmount - (discountAmount + valueDiscountAmount)) * 100) / grossTotalAmount;
            discountPercent = 100 - percent;
            return true;
        }

        public bool SetHeaderPaidAmount(decimal paidAmount)
        {
            if (_document.GrossTotal <= 0)
                return false;

            // With tax-included prices the paid amount becomes a header discount amount; otherwise
            // it becomes the first header percentage.
            if (_document.HasTaxIncludedPrices)
            {
                decimal discount = 0;
                decimal grossTotal = _document.GrossTotal - _document.ShipmentCosts - _document.LineDiscountAmount + _document.AdvancementAmount;
                // With a base of 100 and a paid amount of 90, the discount is 10 and is applied
                // through SetHeaderDiscountAmount.
                discount = grossTotal - paidAmount;

                // A paid amount above the base, which makes the discount negative, is ignored. The
                // method still returns true.
                if (discount <= grossTotal && discount >= 0)
                {
                    SetHeaderDiscountAmount(discount);
                }
                return true;
            }
            // With a GrossTotalAmount of 200, no shipment or line discount and a paid amount of
            // 150, percent is 50 × 100 / 200 = 25. If the denominator is zero, decimal division
            // throws DivideByZeroException.
            decimal percent = ((_document.GrossTotalAmount - _document.ShipmentCosts - _document.LineDiscountAmount - paidAmount) * 100) / (_document.GrossTotalAmount - _document.ShipmentCosts - _document.LineDiscountAmount);
            if (percent <= 100 && percent >= 0)
                SetHeaderDiscountPercentage1(percent);
            // This path returns false whether or not the percentage was applied.
            return false;
        }

        /// <summary>
        /// Method to set the headerDiscount
        /// </summary>
        /// <param name="discountPercentage"></param>
        /// <returns>boolean</returns>
        public bool SetHeaderDiscountPercentage(decimal discountPercentage)
        {
            // The public entry always enforces the salesperson's maximum discount.
            return this.SetHeaderDiscountPercentage(discountPercentage, true);
        }

        private bool SetHeaderDiscountPercentage(decimal discountPercentage, bool verifySalespersonMaxDiscount)
        {
            DiscountPercentage headerDiscountPercentage = _document.HeaderDiscountPercentage;
            // The single value becomes the whole header discount; percentages 2 and 3 are zeroed.
            headerDiscountPercentage.Percentage1 = discountPercentage;
            headerDiscountPercentage.Percentage2 = 0;
            headerDiscountPercentage.Percentage3 = 0;

            return ApplyDiscount(headerDiscountPercentage, verifySalespersonMaxDiscount);
        }

        public bool SetHeaderDiscountAmountCompound(decimal discountAmount)
        {
            // The base subtracts advancements; GetDiscountPercent adds them.
            decimal grossTotalAmount = _document.GrossTotal - _document.ShipmentCostsTotal - _document.LineDiscountAmount - _document.AdvancementAmount;
            if (grossTotalAmount == 0)
            { return false; }
            // Caps the new amount at what is left after the existing header discount. With a base
            // of 200, a header discount of 20 and a request of 300, it is capped at 180.
            if (discountAmount > (grossTotalAmount - _document.HeaderDiscountAmount))
            { discountAmount = (grossTotalAmount - _document.HeaderDiscountAmount); }
            if (discountAmount < 0)
            { return false; }

            // Continuing the example, (180 + 20) × 100 / 200 = 100 percent, rounded to six
            // decimals. The salesperson check is skipped on this path.
            return SetHeaderDiscountPercentage(Math.Round(((discountAmount + _document.HeaderDiscountAmount) * 100) / grossTotalAmount, 6), false);
        }

        /// <summary>
        /// Method to set the headerDiscount 1
        /// </summary>
        /// <param name="discountPercentage"></param>
        /// <returns>boolean</returns>
        public bool SetHeaderDiscountPercentage1(decimal discountPercentage)
        {
            // Changes only the first of the three percentages and keeps the other two. The limit
            // is checked against their TotalPercentage in ApplyDiscount.
            DiscountPercentage headerDiscountPercentage = _document.HeaderDiscountPercentage;
            headerDiscountPercentage.Percentage1 = discountPercentage;
            return ApplyDiscount(headerDiscountPercentage);
        }
        /// <summary>
        /// Method to set the headerDiscount 2
        /// </summary>
        /// <param name="discountPercentage"></param>
        /// <returns>boolean</returns>
        public bool SetHeaderDiscountPercentage2(decimal discountPercentage)
        {
            DiscountPercentage headerDiscountPercentage = _document.HeaderDiscountPercentage;
            headerDiscountPercentage.Percentage2 = discountPercentage;
            return ApplyDiscount(headerDiscountPercentage);
        }
        /// <summary>
        /// Method to set the headerDiscount 3
        /// </summary>
        /// <param name="discountPercentage"></param>
        /// <returns>boolean</returns>
        public bool SetHeaderDiscountPercentage3(decimal discountPercentage)
        {
            DiscountPercentage headerDiscountPercentage = _document.HeaderDiscountPercentage;
            headerDiscountPercentage.Percentage3 = discountPercentage;
            return ApplyDiscount(headerDiscountPercentage);
        }

        /// <summary>
        /// Stores the percentages on the document, derives the header amount from the discount
        /// base, clears any loyalty discount and recalculates totals.
        /// </summary>
        private bool ApplyDiscount(DiscountPercentage headerDiscountPercentage, bool verifySalespersonMaxDiscount = true)
        {
            // Callers that pass false, such as SetHeaderDiscountAmountCompound, bypass the limit
            // check.
            if (verifySalespersonMaxDiscount && !CanApplyDiscount(headerDiscountPercentage.TotalPercentage))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning,
                    Language.Translate(38489),
                    Language.Translate(38488)); // A sua percentagem máxima de desconto é de
                return false;
            }

            // O cálculo do desconto global é feito com base no Total
            _document.HeaderDiscountPercentage = headerDiscountPercentage;
            // With a base of 200 and a TotalPercentage of 12.5, the amount is 25.00. Midpoints
            // round away from zero, so 0.125 becomes 0.13.
            decimal discountAmount = Math.Round(CalculateGlobalDiscountBaseAmount() *
                                                (_document.HeaderDiscountPercentage.TotalPercentage / 100), 2, MidpointRounding.AwayFromZero);
            // If the derived amount equals the current one, no recalculation happens and false is
            // returned, even though the percentages were already stored.
            if (UpdateHeaderDiscountAmount(discountAmount))
            {
                _document.LoyaltyDiscountAmount = 0;
                Calculate();
                RaisePropertyChanged("CurrentDocument.HeaderDiscountPercentage.TotalPercentage");
                return true;
            }

            return false;
        }

        private decimal CalculateGlobalDiscountBaseAmount()
        {
            return _document.GrossTotal - _document.ShipmentCostsTotal - _document.LineDiscountAmount - _document.AdvancementAmount;
        }

        /// <summary>
        /// True when there is no salesperson, when the salesperson has no positive limit, when the
        /// document is a purchase, or when the percentage is within the limit. A limit of 10 allows
        /// exactly 10.
        /// </summary>
        private bool CanApplyDiscount(decimal discountPercent)
        {
            return (_document.SalesMan == null ||
                    discountPercent <= _document.SalesMan.MaxDiscount ||
                    _document.SalesMan.MaxDiscount <= 0 ||
                    IsPurchase);
        }

        /// <summary>
        /// Method to set the payment mode
        /// </summary>
        /// <param name="paymentMode"></param>
        /// <returns>boolean</returns>
        public bool SetPaymentMode(PaymentModeBE paymentMode)
        {
            PaymentModeBE previousPaymentMode = _document.PaymentMode;
            // A false result from SetProperty means nothing changes and no notification is raised.
            if (SetProperty(ref previousPaymentMode, paymentMode))
            {
                _document.PaymentMode = paymentMode;

                // The list of payment types is rebuilt for the new mode before listeners hear
                // about the change.
                BuildPaymentTypeList(true);

                RaisePropertyChanged("CurrentDocument.PaymentMode");
                if (previousPaymentMode != null)
                {
                    // The due date is derived from the document's create date by the payment mode
                    // held in the local, and it is set only when that local is not null.
                    DateTime dueDate = previousPaymentMode.CalculateDueDate(_document.CreateDate);
                    SetDueDate(dueDate);
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Method to set the payment type
        /// </summary>
        /// <param name="paymenttype"></param>
        /// <returns>boolean</returns>
        public bool SetPaymentType(PaymentTypeBE paymenttype)
        {
            PaymentTypeBE previousPaymentType = _document.PaymentType;
            // The local passed by reference to SetProperty is what gets stored on the document and
            // used for the payment detail.
            if (SetProperty(ref previousPaymentType, paymenttype))
            {
                _document.PaymentType = previousPaymentType;

                RaisePropertyChanged("CurrentDocument.PaymentType");

                // Um documento so pode ter um tipo de pagamento subjacente
                _document.PaymentDetails = new List<InvoicePaymentDetailsBE>()
                {
                    new InvoicePaymentDetailsBE
                    {
                        // The payment detail copies the document number, series, type and currency
                        // as they are now, and PaidAmount at the time of the call. The document
                        // must have a currency, because its Id is read.
                        InvoiceNumber = _document.Number,
                        SerieId = _document.Series,
                        DocumentTypeId = _document.Type,
                        PaymentMechanism = previousPaymentType.PaymentMechanism,
                        
                        IsChange = false,
                        CurrencyId = _document.Currency.Id,
                        CurrencyRate = _document.Currency.EuroConvertionRate,
                        PaymentTypeId = previousPaymentType.Id,
                        Total = _document.PaidAmount
                    }
                };

                return true;
            }

            return false;
        }

        public bool SetForcePaymentType(PaymentTypeBE paymenttype)
        {
            // Unlike SetPaymentType, this skips the change check and rewrites the single payment
            // detail even when the type is the same. A null type returns false.
            if (paymenttype != null)
            {

                _document.PaymentType = paymenttype;

                RaisePropertyChanged("CurrentDocument.PaymentType");

                // Um documento so pode ter um tipo de pagamento subjacente
                _document.PaymentDetails = new List<InvoicePaymentDetailsBE>()
                {
                    new InvoicePaymentDetailsBE
                    {
                        InvoiceNumber = _document.Number,
                        SerieId = _document.Series,
                        DocumentTypeId = _document.Type,
                        PaymentMechanism = paymenttype.PaymentMechanism,

                        IsChange = false,
                        CurrencyId = _document.Currency.Id,
                        CurrencyRate = _document.Currency.EuroConvertionRate,
                        PaymentTypeId = paymenttype.Id,
                        Total = _document.PaidAmount
                    }
                };

                return true;
            }
            return false;
        }

        public bool SetCarrierDescription(string carrierDecription)
        {
            string previousCarrierDescription = _document.CarrierDescription;
            // Notifies and returns true only when the description differs.
            if (SetProperty(ref previousCarrierDescription, carrierDecription))
            {
                _document.CarrierDescription = previousCarrierDescription;
                RaisePropertyChanged("CurrentDocument.CarrierDescription");
                return true;
            }
            return false;
        }

        public bool SetObservation(string obs)
        {
            string previousObs = _document.Observation;
            // The notification name is "CurrentDocument.Observations", so listeners must use that
            // name.
            if (SetProperty(ref previousObs, obs))
            {
                _document.Observation = previousObs;
                RaisePropertyChanged("CurrentDocument.Observations");
                return true;
            }
            return false;
        }

        public bool SetTaxRegion(Entity customer)
        {
            if (customer != null)
            {
                // Uses the first region whose Id matches the customer's region. A customer
                // RegionId of 0 falls back to the configured default region.
                foreach (XConfigRegionBE region in GlobalVars.GlobalListRegions)
                {
                    if (region.Id == (customer.RegionId == 0 ? GlobalVars.GlobalXConfigBE.RegionId : customer.RegionId))
                    {
                        XConfigRegionBE previousRegion = _document.TaxRegion;
                        // If the matching region is already set, SetProperty reports no change and
                        // the loop goes on. With unique Ids that ends in false.
                        if (SetProperty(ref previousRegion, region))
                        {
                            _document.TaxRegion = region;
                            RaisePropertyChanged("CurrentDocument.Region");
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        public bool SetTaxRegion(XConfigRegionBE taxRegion)
        {
            // Proceeds only when the document has no region or has one with a different Id. If the
            // document already has a region, taxRegion must not be null, because its Id is read.
            if ((_document.TaxRegion == null) || (_document.TaxRegion != null && _document.TaxRegion.Id != taxRegion.Id))
            {
                XConfigRegionBE previousRegion = _document.TaxRegion;
                if (SetProperty(ref previousRegion, taxRegion))
                {
                    _document.TaxRegion = taxRegion;
                    RaisePropertyChanged("CurrentDocument.Region");
                    return true;
                }
            }
            return false;
        }

        public void UseTaxIncludedPrices(bool value, bool flipPrices = false)
        {
            // Calling with the current setting does nothing: no recalculation and no
            // notifications.
            if (value != _document.HasTaxIncludedPrices)
            {
                // Without flipping, only the flag changes and line prices keep their meaning.
                // Flipping re-enters every line price in the other mode.
                if (!flipPrices)
                {
                    _document.HasTaxIncludedPrices = value;
                }
                else
                {
                    FlipHasTaxIncludedPrices(value);
                }
                // Totals are recalculated before the notification so listeners read updated
                // values.
                Calculate();
                RaisePropertyChanged("CurrentDocument.HasTaxIncludedPrices");
                OnRefreshDetails();
            }
        }

        /// <summary>
        /// Switches the document mode, then re-enters each line's price through a separate detail
        /// manager.
        /// </summary>
        private void FlipHasTaxIncludedPrices(bool value)
        {
            _document.UseTaxIncludedPrices(value);

            // A fresh detail manager is used so the shared DetailManager is left where it was.
            SalesDocumentDetailManager salesDocumentDetailManager = new SalesDocumentDetailManager(this, false, _context);

            foreach (SalesDocumentDetail detail in _document.Details)
            {
                detail.IsTaxIncluded = value;
                salesDocumentDetailManager.Init(detail, false, true);

                // The old number is reused in the new role. A line with a net price of 10 gets a
                // tax-included price of 10 when switching on, and the reverse when switching off.
                if (value)
                {
                    salesDocumentDetailManager.SetTaxIncludedPrice(detail.Price.NetPrice);
                }
                else
                {
                    salesDocumentDetailManager.SetNetPrice(detail.Price.TaxIncludedPrice);
                }
            }
        }

        /// <summary>
        /// Method to check if the sales document can change the tax calculation
        /// </summary>
        /// <returns>boolean</returns>
        public bool CanChangeTaxCalculationType()
        {
            // Allowed only for a new document with no lines, or with one line that is not in the
            // Edit state. Saved documents and documents with two or more lines always return
            // false.
            if (_document.IsNew)
            {
                if (_document.Details.Count > 1)
                    return false;

                if (_document.Details.Count == 1 && _document.Details[0].State == DetailStateType.Edit)
                    return false;

                return true;
            }
            return false;
        }

        /// <summary>
        /// Method to set the external document invoice type
        /// </summary>
        /// <param name="documentInvoiceType"></param>
        /// <returns>boolean</returns>
        public bool SetExternalDocumentInvoiceType(string documentInvoiceType)
        {
            // The key is read into a local, changed and assigned back as a whole; the other key
            // setters follow the same pattern.
            ExternalDocumentPrimaryKey value = _document.ExternalDocumentPrimaryKey;
            value.InvoiceType = documentInvoiceType;
            _document.ExternalDocumentPrimaryKey = value;
            RaisePropertyChanged("CurrentDocument.ExternalDocumentPrimaryKey");

            return true;
        }

        public bool SetExternalDocumentKeyId(string documentKeyId)
        {
            ExternalDocumentPrimaryKey value = _document.ExternalDocumentPrimaryKey;
            value.KeyId = documentKeyId;
            _document.ExternalDocumentPrimaryKey = value;
            RaisePropertyChanged("CurrentDocument.ExternalDocumentPrimaryKey");

            return true;
        }

        public bool SetExternalDocumentSeries(string documentSeries)
        {
            ExternalDocumentPrimaryKey value = _document.ExternalDocumentPrimaryKey;
            value.Series = documentSeries;
            _document.ExternalDocumentPrimaryKey = value;
            RaisePropertyChanged("CurrentDocument.ExternalDocumentPrimaryKey");

            return true;
        }

        public bool SetExternalDocumentNumber(int documentNumber)
        {
            ExternalDocumentPrimaryKey value = _document.ExternalDocumentPrimaryKey;
            value.Number = documentNumber;
            _document.ExternalDocumentPrimaryKey = value;
            RaisePropertyChanged("CurrentDocument.ExternalDocumentPrimaryKey");

            return true;
        }

        public bool SetExternalDocumentSourceBilling()
        {
            // Returns false without touching the key when there is no current document or it has
            // no series.
            if (CurrentDocument == null || CurrentDocument.SeriesEntity == null)
            {
                return false;
            }

            ExternalDocumentPrimaryKey value = _document.ExternalDocumentPrimaryKey;

            // For Db and MultiSistema series the key gets a source code, "D" or "M", and the
            // document type's invoice type. The other key fields are kept.
            if (CurrentDocument.SeriesEntity.SourceBilling == (int)ESourceBillingType.Db)
            {
                value.SourceBilling = "D";
                value.InvoiceType = CurrentDocument.TypeEntity.InvoiceType;
            }
            else if (CurrentDocument.SeriesEntity.SourceBilling == (int)ESourceBillingType.MultiSistema)
            {
                value.SourceBilling = "M";
                value.InvoiceType = CurrentDocument.TypeEntity.InvoiceType;

            }
            else
            {
                // Any other billing source clears the whole key: empty strings and number 0.
                value.InvoiceType = string.Empty;
                value.KeyId = string.Empty;
                value.Series = string.Empty;
                value.Number = 0;
                value.SourceBilling = string.Empty;
            }



            _document.ExternalDocumentPrimaryKey = value;
            RaisePropertyChanged("CurrentDocument.ExternalDocumentPrimaryKey");

            return true;
        }


        public bool SetExternalDocumentSourceCreationDate(DateTime creationDate)
        {
            ExternalDocumentPrimaryKey value = _document.ExternalDocumentPrimaryKey;
            // Stores only the date as text with a four-digit year, then month and day. Unlike the
            // other key setters it raises no notification.
            value.CreationDate = creationDate.Date.ToString("yyyy-MM-dd");
            _document.ExternalDocumentPrimaryKey = value;

            return true;
        }

        #endregion

        #region provider overriden methods

        /// <summary>
        /// Returns the provider's next number for the series and type, with createDate set by the
        /// provider.
        /// </summary>
        public override int GetNextNumber(int DocType, int Series, out DateTime createDate)
        {
            int nextNumber = 0;
            // The default is today at midnight; it applies if the provider fails before it sets
            // the value.
            createDate = DateTime.Now.Date; // Day, Month, Year
            try
            {
                SalesDocumentProvider salesDocumentProvider = new SalesDocumentProvider(_context);
                
                // The provider receives the series first and the type second.
                nextNumber = salesDocumentProvider.GetNextNumber(Series, DocType, out createDate);
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so a failure comes back as number 0.
                Log.Write(ex);
            }
            return nextNumber;
        }
        #endregion

        #region private methods

        private bool UpdateHeaderDiscountPercentage(decimal discountPercentage)
        {
            decimal previousHeaderPercentage = _document.HeaderDiscountPercentage.TotalPercentage;
            // Notifies only on a real change of the total percentage. The false result lets
            // callers chain with &&.
            if (SetProperty(ref previousHeaderPercentage, discountPercentage))
            {
                // Replaces the percentages with a new object that sets only TotalPercentage, so
                // the three single percentages are not carried over.
                _document.HeaderDiscountPercentage = new DiscountPercentage { TotalPercentage = previousHeaderPercentage };
                // Raises the names of the three percentages and the amount, so bound views reread
                // them.
                RaisePropertyChanged("HeaderDiscountPercentage1");
                RaisePropertyChanged("HeaderDiscountPercentage2");
                RaisePropertyChanged("HeaderDiscountPercentage3");
                RaisePropertyChanged("HeaderDiscountAmount");
                return true;
            }
            return false;
        }

        private bool UpdateHeaderDiscountAmount(decimal discountAmount)
        {
            decimal previousHeaderDiscountAmount = _document.HeaderDiscountAmount;
            // Same change-or-false pattern as UpdateHeaderDiscountPercentage. An equal amount
            // returns false, so callers skip Calculate.
            if (SetProperty(ref previousHeaderDiscountAmount, discountAmount))
            {
                _document.HeaderDiscountAmount = previousHeaderDiscountAmount;
                RaisePropertyChanged("CurrentDocument.HeaderDiscountAmount");
                return true;
            }
            return false;
        }

        private bool UpdateLoyaltyDiscountAmount(decimal discountAmount)
        {
            decimal previousHeaderDiscountAmount = _document.LoyaltyDiscountAmount;
            // Only changes and notifies the loyalty amount. SetLoyaltyDiscountAmount is the caller
            // that recalculates.
            if (SetProperty(ref previousHeaderDiscountAmount, discountAmount))
            {
                _document.LoyaltyDiscountAmount = previousHeaderDiscountAmount;
                RaisePropertyChanged("CurrentDocument.LoyaltyDiscountAmount");
                return true;
            }
            return false;
        }

        private bool UpdateHeaderPaidAmount(decimal paidAmount)
        {
            decimal previousHeaderPaidAmount = _document.PaidAmount;
            // Same pattern for the paid amount: an equal value returns false and raises nothing.
            if (SetProperty(ref previousHeaderPaidAmount, paidAmount))
            {
                _document.PaidAmount = previousHeaderPaidAmount;
                RaisePropertyChanged("CurrentDocument.PaidAmount");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Method to update the details acording with Customer
        /// </summary>
        private void UpdateDetailsForCustomer(bool ForceRecalculation, bool taxRegionChanged)
        {
            // With no lines nothing happens, not even Calculate.
            if (CurrentDocument.Details != null && CurrentDocument.Details.Count > 0)
            {
                // A full re-pricing runs when forced or when the terminal is set to recalculate
                // automatically. Otherwise only taxes are reapplied, and only when the tax region
                // changed.
                if (ForceRecalculation ||
                    (Utils.IniFile.TerminalConfiguration != null && Utils.IniFile.TerminalConfiguration.AutoRecalculateDocument))
                {
                    // Clones the details list
                    ObservableCollection<SalesDocumentDetail> cloneSalesDocumentDetails = new ObservableCollection<SalesDocumentDetail>();
                    // Copies the line references, not the lines, into a separate collection, so
                    // the loop walks a fixed list even if the manager calls change
                    // CurrentDocument.Details.
                    foreach (var itemTransactionDetail in CurrentDocument.Details)
                    {
                        var salesDocumentDetail = itemTransactionDetail;

                        cloneSalesDocumentDetails.Add(salesDocumentDetail);
                    }

                    foreach (SalesDocumentDetail detail in cloneSalesDocumentDetails)
                    {
                        var salesDocumentDetail = detail;

                        // Skips lines still in the New state and service items. Each remaining
                        // line is loaded into DetailManager, and its later calls act on it.
                        if (salesDocumentDetail.State != DetailStateType.New && salesDocumentDetail.Item.ItemType != (int)ItemTypeEnum.Service)
                        {
                            // Recalculation of the documen, ignores LOT stock validations.
                            DetailManager.Init(salesDocumentDetail, false, true);

                            if (taxRegionChanged)
                            {
                                // Reapplies the line's own tax Id, so its rate is resolved again
                                // for the new region.
                                DetailManager.SetTaxId(salesDocumentDetail.TaxValue.Id);
                            }

                            // Reads the current price value
                            Price recalcPrice = salesDocumentDetail.Price;

                            if (!IsPurchase)
                            {
                                // Sales reset the price from the item. If that gives 0, the price
                                // read before the reset is restored in the document's price mode.
                                // Purchases keep their price.
                                DetailManager.ResetPrice(salesDocumentDetail);
                                if (salesDocumentDetail.UnitPrice == 0)
                                {
                                    if (CurrentDocument.HasTaxIncludedPrices)
                                    {
                                        DetailManager.SetPrice(recalcPrice.TaxIncludedPrice);
                                    }
                                    else
                                    {
                                        DetailManager.SetPrice(recalcPrice.NetPrice);
                                    }
                                }
                            }


                            //senao aplica campanha se aplica um desconto de linha ao que o cliente tem associado
                            if (!IsSale || !DetailManager.ApplyCampaign(salesDocumentDetail.Item, salesDocumentDetail, true))
                            {
                                // When no campaign applied (or the document is not a sale) and
                                // customer line discounts are on, a positive customer discount
                                // replaces all three line percentages.
                                if (GlobalVars.GlobalXConfigBE.CustomerLineDiscount)
                                {
                                    if (CurrentDocument.Entity.Discount > 0)
                                    {
                                        //aplica os descontos ao customer no documento
                                        DetailManager.SetDiscountPercentage1(CurrentDocument.Entity.Discount);
                                        // Clears percentages 2 and 3 so the customer discount is
                                        // the only line discount.
                                        DetailManager.SetDiscountPercentage2(0);
                                        DetailManager.SetDiscountPercentage3(0);
                                    }
                                }
                            }

                            // Applied to every recalculated line, whether a campaign or the
                            // customer discount was used.
                            DetailManager.SetAdvancedDiscountLineSetting(salesDocumentDetail);
                            // Lines with child lines have their quantity set again.
                            if (salesDocumentDetail.ChildDetails.Count > 0)
                            {
                                DetailManager.SetQuantity(salesDocumentDetail.Quantity, false, true);
                            }
                        }
                    }

                    // Leaves DetailManager on the last line if it is still New, so a line being
                    // entered keeps its edit state; otherwise DetailManager is reinitialized.
                    if (CurrentDocument.Details.Count > 0)
                    {
                        SalesDocumentDetail detail = CurrentDocument.Details[CurrentDocument.Details.Count - 1];
                        if (detail != null && detail.State == DetailStateType.New)
                        {
                            DetailManager.Init(detail, false, true);
                        }
                        else
                        {
                            DetailManager.Init(true, true);
                        }
                    }
                    else
                    {
                        DetailManager.Init(true, true);
                    }
                }
                else
                {
                    // Não recalcula o documento, apenas reaplica os impostos
                    if (taxRegionChanged)
                    {
                        foreach (SalesDocumentDetail detail in CurrentDocument.Details)
                        {
                            // Only lines with a known item that is not an Article and that carry
                            // an item key get their tax Id reapplied.
                            if (detail.Item != null && detail.Item.ItemType != (int)ItemTypeEnum.Article && !string.IsNullOrEmpty(detail.ItemKeyId))
                            {
                                DetailManager.Init(detail, false, true);
                                DetailManager.SetTaxId(detail.TaxValue.Id);
                            }
                        }
                    }
                }

                // Totals are recalculated and the lines refreshed on both paths, forced re-pricing
                // or tax-only.
                Calculate();
                OnRefreshDetails();
            }
        }

        public void UpdateDetailsForTaxRegion()
        {
            if (CurrentDocument.Details != null && CurrentDocument.Details.Count > 0)
            {
                foreach (SalesDocumentDetail detail in CurrentDocument.Details)
                {
                    // Reassigns the tax code from the item's Tax1 on every line whose item is not
                    // an Article, then recalculates totals once.
                    if (detail.Item != null && detail.Item.ItemType != (int)ItemTypeEnum.Article)
                    {
                        DetailManager.Init(detail, false, true);
                        DetailManager.SetTaxCodeId(detail.Item.Tax1);
                    }
                }
                Calculate();
                OnRefreshDetails();
            }
        }

        #endregion

        #region inits

        /// <summary>
        /// Initializes the current document
        /// </summary>
        public override bool Init()
        {
            // Keeps the current type and series when a document exists. Init(bool) passes true as
            // the third argument, unlike Init(int, int).
            return Init(false);
        }

        public bool Init(bool resetDocument)
        {
            // Starts from the default key and is then overwritten in this order: current document
            // or configured default, then split type, then the user's last type and series. A
            // later step wins.
            DocumentPrimaryKey currentDocumentKey = default(DocumentPrimaryKey);

            int tempLastType = 0, tempLastSeries = 0;

            //Only used for POSDocuments
            if (_document != null && RalnoRa.Framework.SystemSettings.CurrentUser.Preferences.KeepLastDocumentAndSeries)
            {
                // Remembered only when the user's preference asks for it and a document exists.
                tempLastType = _document.Type;
                tempLastSeries = _document.Series;
            }

            // Without a reset, the current document's number, type and series are reused.
            if (!resetDocument && _document != null)
            {
                currentDocumentKey.Number = _document.Number;
                currentDocumentKey.Type = _document.Type;
                currentDocumentKey.Series = _document.Series; 
            }
            else
            {
                //Only used for StockDocuments
                if (this.DocType == EDocumentType.Stock)
                {
                    // Stock documents take their default key from _stockFlow; all others take it
                    // from _saleNature.
                    currentDocumentKey = GetDefaultDocumentKey(_stockFlow);
                }
                else
                {
                    currentDocumentKey = GetDefaultDocumentKey(_saleNature);
                }          
            }

            //Only used for SplitDocuments
            if (_tempDefaultType != 0)
            {
                // A pending split type overrides the type and is cleared right away, so it affects
                // one Init only.
                currentDocumentKey.Type = _tempDefaultType;
            }

            _tempDefaultType = 0;

            //Only used for POSDocuments
            if (tempLastType != 0 && tempLastSeries != 0)
            {
                // Applied last, so the remembered type and series win over the split type. They
                // apply only when both are non-zero.
                currentDocumentKey.Type = tempLastType;
                currentDocumentKey.Series = tempLastSeries;
            }

            return Init(currentDocumentKey.Type, currentDocumentKey.Series, true);
        }

        public bool Init(string documentKeyId, int seriesId)
        {
            // Finds the document type by KeyId, ignoring case. An unknown key returns false
            // without initializing anything.
            XConfigDocumentsTypesBE documentType = GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(x => x.KeyId.Equals(documentKeyId, StringComparison.InvariantCultureIgnoreCase));

            return documentType != null && Init(documentType.Id, seriesId);
        }

        public bool Init(int typeId, int seriesId)
        {
            // Passes false as the third argument, where Init(bool) passes true.
            return Init(typeId, seriesId, false);
        }
        #endregion

    }
}
