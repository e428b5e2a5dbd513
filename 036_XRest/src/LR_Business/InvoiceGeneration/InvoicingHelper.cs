/*
 * Static invoicing support: shared discount and points managers, a factory that assembles
 * XRestInvoiceProperties from payment and sale arguments, and an extension that copies loyalty
 * flags and the discount amount onto those properties. The managers and the dictionary are static
 * fields and stay null until the matching Setup method runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.License;
using RalnoRa.Utils;

namespace XRest.LR_Business.InvoiceGeneration
{
    public static class InvoicingHelper
    {
        /// <summary>
        /// Stays null unless the promotions engine module is active and IniFile.DbType is 1 at
        /// setup time.
        /// </summary>
        public static AdvancedDiscountManager DiscountManager;
        /// <summary>
        /// Guid-to-Guid map that is recreated empty on every SetupDiscountManager call, whether or
        /// not the discount manager is created.
        /// </summary>
        public static Dictionary<Guid, Guid> BodiesWithDiscountsApplied;
        public static PointSystemManager PointsManager;

        public static void SetupDiscountManager()
        {
            // When this check fails, an instance created by an earlier call is left in place
            // rather than cleared.
            if (SolroMex.IsModuleActive(LicenseModules.PromotionsEngine) && IniFile.DbType == 1)
            {
                DiscountManager = new AdvancedDiscountManager();
            }

            BodiesWithDiscountsApplied = new Dictionary<Guid, Guid>();
        }

        public static void SetupPointsManager()
        {
            // Each call replaces the shared instance with a new one.
            PointsManager = new PointSystemManager();
        }

        public static XRestInvoiceProperties GenerateBillingProperties(int boardNumber, int employeeNumber,
            PaymentTypeBE paymentTypeBE, bool fromExternalDevice, int terminal, int paymentModeId,
            List<InvoicePaymentDetailsBE> invoicePaymentDetailsList,
            bool prepayment, bool prepaymentConsumption, bool externalFunction, decimal exchangeValue,
            decimal deliveredValue, decimal tipValue, Entity customer, string originalDisplayValue, BusinessAccount cashier = null,
            DeliveryPrintBE deliveryPrinter = null, Gtk.Window contextWindow = null, XConfigDocumentsTypesBE documentType = null,
            XConfigDocumentsSeriesBE documentSerie = null, bool allowContractValidation = true, bool allowVatRequest = true)
        {

            // If DbSelect returns null, an empty SaleZoneAreaObjectBE is used, so Board is never
            // null.
            var board = new SaleZoneAreaObjectBO(DbContexts.NetworkSync).DbSelect(boardNumber) ?? new SaleZoneAreaObjectBE();

            // User comes from LINQ Single, which throws InvalidOperationException unless exactly
            // one global employee has the given id. DbContext is read from the current database at
            // call time.
            return new XRestInvoiceProperties
            {
                AllowContractValidation = allowContractValidation,
                Board = board,
                ContextWindow = contextWindow,
                Customer = customer,
                DeliveredValue = deliveredValue,
                DeliveryPrinter = deliveryPrinter,
                DocumentSeries = documentSerie,
                DocumentType = documentType,
                User = GlobalVars.GlobalListEmployee.Single(l => l.Id == employeeNumber),
                ExchangeValue = exchangeValue,
                ExternalFunction = externalFunction,
                FromExternalDevice = fromExternalDevice,
                InvoicePaymentDetailsList = invoicePaymentDetailsList,
                PaymentModeId = paymentModeId,
                PaymentTypeBE = paymentTypeBE,
                PrePayment = prepayment,
                PrePaymentConsumption = prepaymentConsumption,
                Terminal = terminal,
                TipValue = tipValue,
                OriginalDisplayValue = originalDisplayValue,
                AllowVatRequest = allowVatRequest,
                DbContext = Db.CurrentDatabase,
                SelectedCashier = cashier
            };
        }

        /// <summary>
        /// Extension method that mutates the given properties in place.
        /// </summary>
        public static void FillLoyaltyRelatedData(this XRestInvoiceProperties properties, DocumentHeaderBE documentHeader,
                                                            bool requestLoyaltySubscriberData, bool requestLoyaltyDiscount)
        {
            properties.RequestLoyaltyProcessorSubscriberData = requestLoyaltySubscriberData;
            properties.RequestLoyaltyPointsDiscount = requestLoyaltyDiscount;
            // A null header gives a loyalty discount amount of 0.
            properties.LoyaltyDiscountAmount = documentHeader?.LoyaltyDiscountAmount ?? 0;
        }
    }
}
