/*
 * Builds the NFe payment (detPag) entries for a sales document. GetPayments turns each paid,
 * non-change payment detail into one Payment. The fiscal payment method comes from the payment
 * type's BrPaymentTypeId when one is set, and otherwise from the detail's payment mechanism code.
 * GetPaymentByFiscalPaymentMethod fills the amount and type, zeroes both for returns of goods, and
 * attaches card data. That card data is tried in order from a TEF transaction, then a SmartPOS
 * external payment record, then a Pix or payment-provider fallback. Both record lookups use the
 * detail's ChildGuid, through providers built on the same database context.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RalnoRa.Business.Brazil.NFe.Base.Enum;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil.NFCe.Elements.v4;
using RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4;
using RalnoRa.Entities.Brazil.Tef;
using RalnoRa.Entities.SyncServer.MobileEntities;
using RalnoRa.PosDevices.Brazil.Tef;
using RalnoRa.Utils;
using RalnoRa.Utils.Brazil;

namespace RalnoRa.Business.Brazil.NFe.Base.Builders
{
    public class NFePaymentsBuilder
    {
        /// <summary>
        /// Kept only to read the current TEF configuration when building the TEF terminal id.
        /// </summary>
        private readonly DbUniversal _dbContext;
        private readonly SalesDocument _salesDocument;
        private readonly TefTransactionDetailProvider _tefTransactionDetailProvider;
        private readonly MobileExternalPaymentDetailProvider _mobileExternalPaymentDetailProvider;

        public NFePaymentsBuilder(DbUniversal dbContext, SalesDocument salesDocument)
        {
            _dbContext = dbContext;
            _salesDocument = salesDocument;
            // Both providers share the builder's database context and are created once per
            // builder, then reused for every payment detail.
            _tefTransactionDetailProvider = new TefTransactionDetailProvider(dbContext);
            _mobileExternalPaymentDetailProvider = new MobileExternalPaymentDetailProvider(dbContext);
        }

        /// <summary>
        /// Seta os pagamentos com as informações do documento de venda.
        /// </summary>
        public List<Payment> GetPayments()
        {
            // An exact zero paid amount short-circuits to one zero-value entry built from the
            // document-level payment type, so PaymentDetails is not read at all on this path.
            if (_salesDocument.PaidAmount == 0)
            {
                return new List<Payment> { CreateZeroAmountPayment() };
            }

            List<Payment> payments = new List<Payment>();

            foreach (InvoicePaymentDetailsBE invoicePaymentDetail in _salesDocument.PaymentDetails)
            {
                // Non-positive amounts and change entries produce no detPag. If every detail is
                // skipped, the result is an empty list rather than a zero payment.
                if (invoicePaymentDetail.Total <= 0 || invoicePaymentDetail.IsChange) { continue; }

                Payment payment = GetPaymentByBrPaymentTypeId(invoicePaymentDetail);

                // The mechanism-based mapping always builds a Payment, so nothing added to the
                // list is ever null.
                payment ??= GetPaymentByPaymentMechanism(invoicePaymentDetail);

                payments.Add(payment);
            }

            return payments;
        }

        private Payment GetPaymentByBrPaymentTypeId(InvoicePaymentDetailsBE invoicePaymentDetail)
        {
            PaymentTypeBE PaymentType = invoicePaymentDetail.PaymentType();

            // A missing payment type is treated like one without a BrPaymentTypeId, so the
            // mechanism-based mapping is used instead.
            if ((PaymentType?.BrPaymentTypeId ?? 0) == 0)
            {
                return null;
            }

            // The stored id is cast straight to the enum's underlying value, with no lookup table
            // in between.
            FiscalPaymentMethod fiscalPaymentMethod = (FiscalPaymentMethod)PaymentType.BrPaymentTypeId;

            return GetPaymentByFiscalPaymentMethod(fiscalPaymentMethod, invoicePaymentDetail);
        }

        /// <summary>
        /// Tenta fazer a conversão dos meios de pagamentos do RalnoRa para o meio de pagamento válido da NFe.
        /// Caso não encontre, devolve o meio de pagamento como <c>FiscalPaymentMethod.Others</c>
        /// </summary>
        /// <remarks>
        /// Se tiver o Entity BrPaymentTypeId preenchido, utiliza ele para fazer a conversão direta entre os meios de pagamento.
        /// Caso não tenha o BrPaymentTypeId preenchido, usa o FiscalPaymentMethod atrelado ao PaymentMechanism para a convesão.
        /// </remarks>
        private Payment GetPaymentByPaymentMechanism(InvoicePaymentDetailsBE invoicePaymentDetail)
        {
            // The match is exact and case-sensitive. "CD" and "MB" both become DebitCard, and any
            // other code, such as "nu" or an empty string, becomes Others.
            FiscalPaymentMethod fiscalPaymentMethod = invoicePaymentDetail.PaymentMechanism switch
            {
                "NU" => FiscalPaymentMethod.Cash,
                "CH" => FiscalPaymentMethod.Check,
                "CC" => FiscalPaymentMethod.CreditCard,
                "CO" => FiscalPaymentMethod.StoreCard,
                "CD" or "MB" => FiscalPaymentMethod.DebitCard,
                _ => FiscalPaymentMethod.Others
            };

            return GetPaymentByFiscalPaymentMethod(fiscalPaymentMethod, invoicePaymentDetail);
        }

        private Payment GetPaymentByFiscalPaymentMethod(FiscalPaymentMethod fiscalPaymentMethod, InvoicePaymentDetailsBE invoicePaymentDetail)
        {
            PaymentTypeBE PaymentType = invoicePaymentDetail.PaymentType();

            // The fiscal method is turned into its code string and then parsed into the schema
            // enum, so the code and the schema value must agree.
            Payment payment = new()
            {
                vPag = GetFormatedVPag(invoicePaymentDetail),
                tPag = fiscalPaymentMethod.ToCode().FromXmlValue<TNFeInfNFePagDetPagTPag>()
            };

            // A return of goods forces vPag to zero and tPag to WithoutPayment. Card data is still
            // attached afterward. Because tPag is no longer Others, xPag is never set on a return,
            // even when the mapped method was Others.
            if (_salesDocument.IsReturnOfGoods)
            {
                payment.vPag = FiscalFormatHelper.ToXmlDecimal(0);
                payment.tPag = FiscalPaymentMethod.WithoutPayment.ToCode().FromXmlValue<TNFeInfNFePagDetPagTPag>();
            }

            TNFeInfNFePagDetPagCard cardPayment = GetCardPayment(fiscalPaymentMethod, invoicePaymentDetail);

            // Any card data, whether from TEF, SmartPOS or the fallback, also marks indPag as
            // specified with Item0.
            if (cardPayment != null)
            {
                payment.indPagSpecified = true;
                payment.indPag = TNFeInfNFePagDetPagIndPag.Item0;
                payment.card = cardPayment;
            }

            // The check compares the final schema value, so it only holds when the mapped method
            // was Others and no return override replaced it. The description comes from the
            // payment type and is null when the detail has none.
            if (payment.tPag == FiscalPaymentMethod.Others.ToCode().FromXmlValue<TNFeInfNFePagDetPagTPag>())
            {
                payment.xPag = PaymentType?.BrPaymentTypeDescription;
                payment.xPagSpecified = true;
            }

            return payment;
        }

        /// <summary>
        /// The first source that yields card data wins. TEF beats SmartPOS, and both beat the
        /// fallback built from the payment type.
        /// </summary>
        private TNFeInfNFePagDetPagCard GetCardPayment(FiscalPaymentMethod fiscalPaymentMethod, InvoicePaymentDetailsBE invoicePaymentDetail)
        {
            TNFeInfNFePagDetPagCard tefCardPayment = GetTefCardPayment(invoicePaymentDetail);
            if (tefCardPayment != null)
            {
                return tefCardPayment;
            }

            TNFeInfNFePagDetPagCard smartPOSCardPayment = GetSmartPOSCardPayment(invoicePaymentDetail);
            if (smartPOSCardPayment != null)
            {
                return smartPOSCardPayment;
            }

            PaymentTypeBE PaymentType = invoicePaymentDetail.PaymentType();

            bool isPixPayment = fiscalPaymentMethod == FiscalPaymentMethod.PixAutomatic || fiscalPaymentMethod == FiscalPaymentMethod.PixStatic || fiscalPaymentMethod == FiscalPaymentMethod.PixDynamic;
            bool hasPaymentTypeProviderSet = (PaymentType?.BrPaymentTypeProviderId ?? 0) != 0;

            // A payment that is neither Pix nor has a provider id gets no card element at all. A
            // Pix payment with no provider gets a card with tBand left unspecified.
            if (!isPixPayment && !hasPaymentTypeProviderSet)
            {
                return null;
            }

            return new TNFeInfNFePagDetPagCard()
            {
                tpIntegra = TNFeInfNFePagDetPagCardTpIntegra.Item2,
                tBandSpecified = hasPaymentTypeProviderSet,
                tBand = hasPaymentTypeProviderSet
                    ? FiscalFormatHelper.ToXmlCardBrand(PaymentType.BrPaymentTypeProviderId)
                    : null
            };
        }

        /// <summary>
        /// Monta o card baseado no TefTransactionDetail.
        /// Caso o pagamento tenha sido feito via TEF.
        /// </summary>
        private TNFeInfNFePagDetPagCard GetTefCardPayment(InvoicePaymentDetailsBE invoicePaymentDetail)
        {
            // No TEF record for the ChildGuid means the payment did not go through TEF, so the
            // SmartPOS lookup is tried next.
            TefTransactionDetail tefTransactionDetails = _tefTransactionDetailProvider.Get(invoicePaymentDetail.ChildGuid);
            if (tefTransactionDetails is null)
            {
                return null;
            }

            // CardBrand is stored as text. Only a numeric value such as "2" becomes tBand, and Pix
            // operations never carry a tBand even with a numeric brand.
            bool isCardIdValid = int.TryParse(tefTransactionDetails.CardBrand, out int cardBrandId);
            bool isPixPayment = tefTransactionDetails.TefOperation == TefOperation.Pix;

            return new TNFeInfNFePagDetPagCard()
            {
                tpIntegra = TNFeInfNFePagDetPagCardTpIntegra.Item1,
                tBandSpecified = isCardIdValid && !isPixPayment,
                tBand = isCardIdValid && !isPixPayment
                    ? FiscalFormatHelper.ToXmlCardBrand(cardBrandId)
                    : null,
                CNPJ = tefTransactionDetails.AcquirerCnpj,
                CNPJReceb = GlobalVars.GlobalBrazilFiscalConfig.CPFOrCNPJ,
                cAut = tefTransactionDetails.AuthorizationCode,
                idTermPag = GetTefTerminalPaymentId()
            };
        }

        /// <summary>
        /// Monta o card baseado no MobileExternalPaymentDetail.
        /// Caso o pagamento tenha sido feito de maquininha SmartPOS.
        /// </summary>
        private TNFeInfNFePagDetPagCard GetSmartPOSCardPayment(InvoicePaymentDetailsBE invoicePaymentDetail)
        {
            // A failed lookup is logged and reported as null, so the flow falls through to the
            // Pix/provider fallback instead of aborting.
            MobileExternalPaymentDetail externalPaymentDetail = GetExternalPaymentDetail(invoicePaymentDetail);

            if (externalPaymentDetail is null)
            {
                return null;
            }

            // Null when the device sent no brand name or the name matches no known brand, which
            // leaves tBand unspecified.
            string cardBrandId = GetCardBrandId(externalPaymentDetail);
            string CNPJRecebAdqRede = FiscalFormatHelper.NormalizeCpfOrCnpj(externalPaymentDetail.AcquirerDocumentNumber);

            return new TNFeInfNFePagDetPagCard()
            {
                tpIntegra = TNFeInfNFePagDetPagCardTpIntegra.Item1,
                cAut = externalPaymentDetail.AuthorizationCode,                                                  //AuthenticationCode
                CNPJ = CNPJRecebAdqRede,                                                                         //AcquirerDocumentNumber
                CNPJReceb = GetPOSMerchantDocumentNumber(externalPaymentDetail),                                 //MerchantDocumentNumber
                idTermPag = GetSmartPOSTerminalId(externalPaymentDetail),                                        //TerminalId
                tBandSpecified = !string.IsNullOrEmpty(cardBrandId),                                             //Se Specified atributo True, significa que o pagamento da Nota Fiscal foi feita com cartão.
                tBand = cardBrandId                                                                              //CardBrandName
            };
        }

        private MobileExternalPaymentDetail GetExternalPaymentDetail(InvoicePaymentDetailsBE invoicePaymentDetail)
        {
            try
            {
                return _mobileExternalPaymentDetailProvider.Get(invoicePaymentDetail.ChildGuid);
            }
            catch
            {
                // Every exception from the provider is caught here; only a generic message is
                // logged, not the exception itself.
                Log.Write("Unexpected error while fetching MobileExternalPaymentDetail from Guid.");

                return null;
            }
        }

        private string GetPOSMerchantDocumentNumber(MobileExternalPaymentDetail externalPaymentDetail)
        {
            string merchantDocumentNumberPosDevice = externalPaymentDetail.MerchantDocumentNumber;

            // An empty device value falls back to the configured fiscal CPF/CNPJ, which is used as
            // it stands. Only a device-provided value is normalized.
            if (string.IsNullOrEmpty(merchantDocumentNumberPosDevice))
            {
                return GlobalVars.GlobalBrazilFiscalConfig.CPFOrCNPJ;
            }

            return FiscalFormatHelper.NormalizeCpfOrCnpj(merchantDocumentNumberPosDevice);
        }

        //Examples of TerminalIds: M4050033427, esPOS000000.
        private string GetSmartPOSTerminalId(MobileExternalPaymentDetail externalPaymentDetail)
        {
            string terminalIdPosDevice = externalPaymentDetail.TerminalId;

            // The device's own terminal id is preferred. Only an empty one falls back to this
            // station's configured terminal number.
            if (!string.IsNullOrEmpty(terminalIdPosDevice))
            {
                return terminalIdPosDevice;
            }

            return IniFile.Terminal.ToString();
        }

        private bool IsPOSCardBrandNameSpecified(MobileExternalPaymentDetail externalPaymentDetail)
        {
            return !string.IsNullOrEmpty(externalPaymentDetail.CardBrandName);
        }

        private string GetCardBrandId(MobileExternalPaymentDetail externalPaymentDetail)
        {
            if (!IsPOSCardBrandNameSpecified(externalPaymentDetail))
            {
                return null;
            }

            int? cardBrandId = GetPOSCardBrandId(externalPaymentDetail.CardBrandName);

            if (cardBrandId == null)
            {
                return null;
            }

            // The numeric id is formatted into the schema's card-brand string before it reaches
            // tBand.
            return FiscalFormatHelper.ToXmlCardBrand(cardBrandId.Value);
        }

        /// <summary>
        /// Converte o nome (bandeira/provedora do pagamento) do POS para seu API/Fiscal ID.
        /// </summary>
        /// <param name="cardBrandName">Bandeira do cartão/Provedora do pagamento, como MASTERCARD.</param>
        /// <returns>ID do CardBrand/Provedora do pagamento.</returns>
        /// <remarks>
        /// VISA -> 1.
        /// MASTERCARD -> 2.
        /// MAESTRO -> 2.
        /// </remarks>
        private static int? GetPOSCardBrandId(string cardBrandName)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(cardBrandName))
                {
                    return null;
                }

                //A api trata tudo como MasterCard, então converte os outros para MasterCard antes de procurar o ID.
                //Ex: MAESTRO -> MASTERCARD.
                if (cardBrandName.Contains("MAESTRO", StringComparison.OrdinalIgnoreCase))
                {
                    cardBrandName = "MASTERCARD";
                }

                // The first entry whose display name appears anywhere inside the received name
                // wins, compared case-insensitively. When several display names are contained, the
                // dictionary's order decides.
                KeyValuePair<string, int> cardBrand = StringUtils.GetEnumDisplayNameValueDictionary<Business.Brazil.NFe.Base.Enum.FiscalCardBrand>().FirstOrDefault(kvp => cardBrandName.Contains(kvp.Key, StringComparison.OrdinalIgnoreCase));

                // FirstOrDefault on KeyValuePair yields a default pair with a null Key when
                // nothing matched, which is turned into null here.
                return cardBrand.Key == null ? null : cardBrand.Value;
            }
            catch (Exception ex)
            {
                // Any failure in the lookup is logged together with the received name and treated
                // as an unknown brand.
                Log.Write($"Unexpected error while fetching card brand id from it's name. Received card brand name: '{cardBrandName}'.");
                Log.Write(ex);

                return null;
            }
        }

        private string GetFormatedVPag(InvoicePaymentDetailsBE invoicePaymentDetails)
        {
            decimal total = invoicePaymentDetails.Total;

            // Math.Round on decimal rounds half to even, so 0.004 and 0.005 both become 0.00 and
            // give vPag 0. Any other amount is passed unrounded to ToXmlDecimal.
            if (Math.Round(invoicePaymentDetails.Total, 2) == 0)
            {
                total = default;
            }

            return FiscalFormatHelper.ToXmlDecimal(total);
        }

        private Payment CreateZeroAmountPayment()
        {
            return new Payment()
            {
                vPag = FiscalFormatHelper.ToXmlDecimal(0),
                tPag = ((FiscalPaymentMethod)_salesDocument.PaymentType.BrPaymentTypeId).ToCode().FromXmlValue<TNFeInfNFePagDetPagTPag>()
            };
        }
        
        /// <summary>
        /// Pega o Id do terminal do SiTef para ser Tag indIdTermPag
        /// </summary>
        private string GetTefTerminalPaymentId()
        {
            // The as-cast yields null when the active TEF configuration is not a SiTefConfig, and
            // then idTermPag is null.
            SiTefConfig siTefConfig = TefUtils.GetCurrentTefConfig(_dbContext) as SiTefConfig;
            return siTefConfig?.TerminalId;;
        }
    }
}
