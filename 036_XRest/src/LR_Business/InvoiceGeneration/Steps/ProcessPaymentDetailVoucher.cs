/*
 * Saves voucher data linked to the invoice payment lines through the engine's database context.
 * Each non-change payment line first saves its voucher payment detail when that detail has a
 * non-empty Guid. It then creates or refreshes the document voucher when the invoice is an "NC"
 * paid with the issued-voucher mechanism, or when a voucher is already set. Any exception rolls
 * back the transaction, is logged, and is passed to LogAndThrowFcontaAnomaly.
 */
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;

using XRest.LR_Entity.InvoiceGeneration;
using System;

namespace XRest.LR_Business.InvoiceGeneration.Steps;

internal class ProcessPaymentDetailVoucher : IInvoiceStep
{
    private BoardInvoiceDetails _invoiceDetails;
    private XRestInvoiceProperties _properties;

    public string Identifier => "ProcessPaymentDetailVoucher";

    public void Setup(IInvoicingEngine context)
    {
        _properties = context.GetProperties<XRestInvoiceProperties>();
        _invoiceDetails = context.GetProperties<BoardInvoiceDetails>();
    }

    public FunctionResponse<InvoiceStepSummary> Execute()
    {
        FunctionResponse<InvoiceStepSummary> response = InvoicingEngineResponses.DefaultSuccess();

        try
        {
            foreach (InvoicePaymentDetailsBE paymentDetail in _invoiceDetails.InvoiceHeader.InvoicePaymentDetailsList)
            {
                // Change lines are skipped.
                if (paymentDetail.IsChange is false)
                {
                    Process(paymentDetail, _invoiceDetails.InvoiceHeader);
                }
            }
        }
        catch (Exception ex)
        {
            // Rollback happens before logging, so nothing saved earlier in the loop survives a
            // failure on a later line.
            _properties.DbContext.RollbackTransaction();
            Log.Write("ProcessPaymentDetailVoucher was rolled back. Reason below.");
            Log.Write(ex);
            InvoicingEngineExceptions.LogAndThrowFcontaAnomaly(_invoiceDetails.InvoiceHeader);
        }

        return response;
    }

    private void Process(InvoicePaymentDetailsBE paymentDetail, DocumentHeaderBE documentHeader)
    {
        if (paymentDetail.VoucherPaymentDetail is not null && paymentDetail.VoucherPaymentDetail.Guid != Guid.Empty)
        {
            UpdatePaymentDetailVoucher(paymentDetail);
        }

        // && binds tighter than ||, so a voucher that is already set triggers saving on its own,
        // whatever the type or mechanism. The first save sets _properties.Voucher, so each later
        // non-change line saves that same voucher again.
        if (documentHeader.InvoiceType.Equals("NC") && paymentDetail.PaymentMechanism.Equals(PaymentMechanism.ModeOfPaymentIssuedVoucher.ToString()) || _properties.Voucher is not null)
        {
            SavePaymentDetailVoucher(documentHeader, paymentDetail);
        }
    }

    private void SavePaymentDetailVoucher(DocumentHeaderBE documentHeader, InvoicePaymentDetailsBE paymentDetail)
    {
        VoucherProvider voucherProvider = new(_properties.DbContext);
        if (_properties.Voucher is null)
        {
            // On a creation day D, with VoucherDeductibleAfter 2 and VoucherExpirationDays 30,
            // UsageDate becomes D+2 and ExpirationDate D+32, both cut to midnight. TotalValue
            // comes from this payment line.
            _properties.Voucher = new()
            {
                Guid = Guid.NewGuid(),
                DocSerieId = documentHeader.SerieId,
                DocNumber = documentHeader.Number,
                CreationDate = documentHeader.CreationDate,
                CurrencyId = documentHeader.CurrencyId,
                CurrencyRate = documentHeader.CurrencyRate,
                DocGuid = documentHeader.Guid,
                TotalValue = paymentDetail.Total,
                TypeEntity = _properties.DocumentType,
                DocTypeId = documentHeader.DocumentTypeId,
                Deleted = documentHeader.Deleted,
                UsageDate = documentHeader.CreationDate.AddDays(_properties.DocumentType.VoucherDeductibleAfter).Date,
                IsNew = true
            };

            _properties.Voucher.ExpirationDate = _properties.Voucher.UsageDate.AddDays(_properties.DocumentType.VoucherExpirationDays).Date;
        }
        else
        {
            // An existing voucher keeps its Guid, value and dates; only the document links,
            // currency and type are refreshed.
            _properties.Voucher.DocSerieId = documentHeader.SerieId;
            _properties.Voucher.DocNumber = documentHeader.Number;
            _properties.Voucher.CreationDate = documentHeader.CreationDate;
            _properties.Voucher.CurrencyId = documentHeader.CurrencyId;
            _properties.Voucher.CurrencyRate = documentHeader.CurrencyRate;
            _properties.Voucher.TypeEntity = _properties.DocumentType;
            _properties.Voucher.DocTypeId = documentHeader.DocumentTypeId;
        }

        // The second argument to Save is true only when no stored voucher has this Guid.
        if (voucherProvider.Get(_properties.Voucher.Guid) is not null)
        {
            voucherProvider.Save(_properties.Voucher, false);
        }
        else
        {
            voucherProvider.Save(_properties.Voucher, true);
        }
    }

    private void UpdatePaymentDetailVoucher(InvoicePaymentDetailsBE paymentDetail)
    {
        // The payment detail is always saved with true; its voucher, when present, is then saved
        // with false.
        new VoucherPaymentDetailProvider(_properties.DbContext).Save(paymentDetail.VoucherPaymentDetail, true);

        if (paymentDetail.VoucherPaymentDetail.Voucher is not null)
        {
            new VoucherProvider(_properties.DbContext).Save(paymentDetail.VoucherPaymentDetail.Voucher, false);
        }
    }
}
