/*
 * Prints the store copy and the client copy of TEF transaction receipts, each according to its own
 * configured print option. Both public overloads fall back to Db.CurrentDatabase when no context
 * is given. The collection overload runs the single-transaction path once per transaction, which
 * handles the store copy before the client copy. A copy with empty text is skipped. Otherwise the
 * option prints it, skips it, or asks the user in a yes/no dialog that shows the amount and a
 * payment description.
 */
using NLog.LayoutRenderers.Wrappers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RalnoRa.Business;
using RalnoRa.Business.Brazil.NFe.Base.Enum;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil.Tef;
using RalnoRa.PosDevices.Brazil.Tef;
using RalnoRa.Utils;

namespace XRest.LR_Business.Tef
{
    public static class TefCouponPrintManager
    {
        public static void PrintCouponsIfNeeded(TefTransactionDetail transaction, DbUniversal dbContext = null)
        {
            if(transaction == null)
            {
                return;
            }

            if(dbContext == null)
            {
                dbContext = Db.CurrentDatabase;
            }

            PrintStoreCouponIfNeeded(transaction, dbContext);
            PrintClientCouponIfNeeded(transaction, dbContext);
        }

        public static void PrintCouponsIfNeeded(IReadOnlyCollection<TefTransactionDetail> transactions, DbUniversal dbContext = null)
        {
            if(transactions == null || transactions.Count <= 0)
            {
                return;
            }

            if(dbContext == null)
            {
                dbContext = Db.CurrentDatabase;
            }

            // The already resolved context is passed on, so the single-transaction overload does
            // not fall back to the current database for each item.
            foreach (var transaction in transactions)
            {
                PrintCouponsIfNeeded(transaction, dbContext);
            }
        }

        private static void PrintStoreCouponIfNeeded(TefTransactionDetail transaction, DbUniversal dbContext)
        {
            if(String.IsNullOrEmpty(transaction.StoreCoupon))
            {
                return;
            }

            // The stored option number is cast to PrintTefCouponOption. A value other than Yes, No
            // or AskToPrint falls to the default arm in ShouldPrint and the copy is not printed.
            if (ShouldPrint((PrintTefCouponOption)TefUtils.GetCurrentTefConfig(dbContext).PrintStoreCouponOption, $"Deseja imprimir a via do lojista {GetTransactionInfoMessage(transaction)}?") == false)
            {
                return;
            }

            XCPrintSystem.PrintFunctionTEF(("Via da Loja", transaction.StoreCoupon), transaction.TefOperation);
        }

        private static void PrintClientCouponIfNeeded(TefTransactionDetail transaction, DbUniversal dbContext)
        {
            if (String.IsNullOrEmpty(transaction.ClientCoupon))
            {
                return;

            }

            if (ShouldPrint((PrintTefCouponOption)TefUtils.GetCurrentTefConfig(dbContext).PrintClientCouponOption, $"Deseja imprimir a via do cliente {GetTransactionInfoMessage(transaction)}?") == false)
            {
                return;
            }

            XCPrintSystem.PrintFunctionTEF(("Via do Cliente", transaction.ClientCoupon), transaction.TefOperation);
        }

        /// <summary>
        /// Builds the text inserted into the confirmation question: the amount formatted as
        /// currency, followed by the payment detail in parentheses.
        /// </summary>
        private static string GetTransactionInfoMessage(TefTransactionDetail transaction)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"no valor de {transaction.Amount:C} (");

            // The brand is shown only when CardBrand parses as an int and the mechanism is not CC.
            // In that case the text is the FiscalCardBrand name for that code, a dash, and the
            // mechanism's display name. CC transactions, and empty or non-numeric brands, show the
            // payment type description instead, or nothing if it is null.
            if(!String.IsNullOrEmpty(transaction.CardBrand) && int.TryParse(transaction.CardBrand, out int cardBrandCode))
            {
                if(transaction.PaymentType.PaymentMechanism != PaymentMechanism.CC.ToString())
                {
                    // Parsing ignores case, but it throws if the stored mechanism text matches no
                    // PaymentMechanism member. If a brand code is not a defined FiscalCardBrand
                    // value, it is printed as the bare number.
                    var paymentMechanism = ((PaymentMechanism)Enum.Parse(typeof(PaymentMechanism), transaction.PaymentType.PaymentMechanism, true)).GetEnumDisplayName();

                    sb.Append($"{(FiscalCardBrand)cardBrandCode} - {paymentMechanism}");
                }
                else
                {
                    sb.Append(transaction.PaymentType.Description ?? "");
                }
            }
            else
            {
                sb.Append(transaction.PaymentType.Description ?? "");
            }

            sb.Append(")");

            return sb.ToString();
        }

        private static bool ShouldPrint(PrintTefCouponOption option, string confirmationMessage)
        {
            return option switch {
                PrintTefCouponOption.Yes => true,
                PrintTefCouponOption.No => false,
                PrintTefCouponOption.AskToPrint => AskUserConfirmation(confirmationMessage),
                _ => false,
            };
        }

        private static bool AskUserConfirmation(String message)
        {
            // Only an explicit Yes counts as consent; any other response skips the copy.
            return MessageDG.ShowQuestionYesNo(WidgetUtil.GetActiveWindow(), RalnoRa.Utils.Constant.ApplicationName, message) == MessageDG.MessageResponse.Yes;
        }
    }
}
