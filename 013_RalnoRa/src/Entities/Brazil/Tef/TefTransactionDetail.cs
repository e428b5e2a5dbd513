/*
 * Holds one TEF card transaction tied to a fiscal document: its amount, NSU values, acquirer, card
 * and coupon text. The acquirer CNPJ is normalized when it is assigned, and the payment type is
 * looked up lazily from the global payment type list by its id.
 */
using System;
using System.Linq;
using RalnoRa.Business.Brazil;

namespace RalnoRa.Entities.Brazil.Tef
{
     public class TefTransactionDetail
     {
          #region Public Properties

          /// <summary>
          /// Each new instance gets its own Guid, which a deserialized value replaces.
          /// </summary>
          public Guid Guid { get; set; } = Guid.NewGuid();

          public Guid DocumentGuid { get; set; }

          public DateTime CreatedAt { get; set; }

          public decimal Amount { get; set; }

          public string InvoiceIdentification { get; set; }

          public string Nsu { get; set; }

          public string HostNsu { get; set; }

          public TefTransactionStatus Status { get; set; }

          public TefOperation TefOperation { get; set; }

          public string AcquirerCnpj
          {
               get => _acquirerCnpj;
               // Stores whatever FiscalFormatHelper.NormalizeCpfOrCnpj returns, so the getter
               // gives the normalized text rather than the raw input.
               set => _acquirerCnpj = FiscalFormatHelper.NormalizeCpfOrCnpj(value);
          }

          public string CardBrand { get; set; }

          public string AuthorizationCode { get; set; }

          public int PaymentTypeId { get; set; }

          public decimal TotalServiceTax { get; set; }

          public int UserId { get; set; }

          public int TefCounter { get; set; }

          public PaymentTypeBE PaymentType
          {
               get
               {
                    // The lookup runs only while nothing is cached and the id is not zero. A miss
                    // leaves null and is retried on the next read.
                    if (_paymentType == null && PaymentTypeId != 0)
                    {
                         _paymentType = Utils.GlobalVars.GlobalListPaymentType.FirstOrDefault(p => p.Id == PaymentTypeId);
                    }

                    return _paymentType;
               }
               set
               {
                    _paymentType = value;
                    // Keeps PaymentTypeId in step with the assigned object.
                    PaymentTypeId = value.Id;
               }
          }

          public string StoreCoupon { get; set; }
          
          public string ClientCoupon { get; set; }

          #endregion

          #region Private Fields

          private string _acquirerCnpj;

          private PaymentTypeBE _paymentType;

          #endregion
     }
}
