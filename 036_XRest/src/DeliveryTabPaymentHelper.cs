/*
 * Drives the payment tab of a delivery order: one shared instance holds the order's subtotal,
 * delivery fee, discounts, VAT choice and payment selections, and mirrors each value into the
 * tab's widgets. UI handlers for clicks and key releases call private setters that update a
 * property and its widget together. They then call SetTotalValueT3, which recomputes Total and,
 * through GetExchangeValue, the change and repique figures. LoadDataPaymentDetails fills the tab
 * from the current customer and address for a new order, or from the saved delivery status when an
 * order is edited. ButtonSendOrderClicked runs the checks in ValidateFieldsT3, including
 * permission prompts and entity credit limits, before handing the order to production.
 */
using Gtk;
using System;
using RalnoRa;
using RalnoRa.Data;
using System.Linq;
using System.Data;
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Business.EntityCreditLimit;

namespace XRest
{
    public class DeliveryTabPaymentHelper
    {
        /// <summary>
        /// Lazily created by Get, so every caller of Get shares the same totals, flags and payment
        /// list.
        /// </summary>
        private static DeliveryTabPaymentHelper _instance;

        public bool UseVat { get; set; }
        public bool UseTaxes { get; set; }
        public bool IsDelivery { get; set; }
        /// <summary>
        /// True means the discount entry holds a currency amount; false means it holds a
        /// percentage. SetDiscountType keeps this in step with the discount type button.
        /// </summary>
        public bool IsDiscountValue { get; set; }

        /// <summary>
        /// Holds the customer VAT number only while UseVat is on; SetCpf stores an empty string
        /// otherwise.
        /// </summary>
        public string Cpf { get; set; }
        public string Observation { get; set; }
        public string Address { get; set; }

        public decimal Subtotal { get; set; }
        public decimal DeliveryTax { get; set; }
        public decimal Discount { get; set; }
        public decimal LineDiscountsValue { get; set; }
        public decimal Total { get; set; }
        /// <summary>
        /// Exchange and Repique can be changed only through SetExchange and SetRepique, so the
        /// stored value and its coloured label stay matched.
        /// </summary>
        public decimal Exchange { get; private set; }
        public decimal Repique { get; private set; }
        public decimal Canceled { get; set; }

        public decimal ProductionTime { get; set; }
        public decimal DeliveryTime { get; set; }
        public decimal TotalTime { get; set; }

        public List<DeliveryPaymentTypeBE> ListPayment { get; set; }

        public DeliveryTabPaymentHelper()
        {
            ClearVariables();
        }

        /// <summary>
        /// Resets the flags, texts, money values and times to their starting state and starts a new
        /// empty payment list. The discount type starts as a currency amount.
        /// </summary>
        public void ClearVariables()
        {
            UseVat = false;
            UseTaxes = false;
            IsDelivery = false;
            IsDiscountValue = true;

            Cpf = "";
            Observation = "";
            Address = "";

            Subtotal = 0;
            DeliveryTax = 0;
            Discount = 0;
            Total = 0;
            Exchange = 0;
            Canceled = 0;

            ProductionTime = 0;
            DeliveryTime = 0;
            TotalTime = 0;

            ListPayment = new List<DeliveryPaymentTypeBE>();
        }

        public static DeliveryTabPaymentHelper Get()
        {
            // Creates the instance on the first call and returns that same instance on every later
            // call.
            return _instance ?? (_instance = new DeliveryTabPaymentHelper());
        }

        public void ButtonIsDeliveryClicked(uscDeliveryTabPayment win)
        {
            // The validation result is not checked here, so a warning is shown for a missing
            // customer or address and the delivery flag is still flipped and the total
            // recalculated.
            ValidadeClienteAndAddress(win);
            ChangeColorButtonIsDelivery(win);
            SetTotalValueT3(win);
        }

        /// <summary>
        /// Checks the customer first, then the address. It shows a warning for the first one
        /// missing and returns false. Only when both are set does it return true.
        /// </summary>
        public bool ValidadeClienteAndAddress(uscDeliveryTabPayment win)
        {
            if (DeliveryHelper.Get().CurrentCustomer == null)
            {
                MessageDG.ShowExclamation(win.parent, Language.Translate(20272), Language.Translate(20268));
                return false;
            }

            if (DeliveryHelper.Get().CurrentAddress == null)
            {
                MessageDG.ShowExclamation(win.parent, Language.Translate(20272), Language.Translate(20269));
                return false;
            }
            return true;
        }

        public void EntryDeliveryTaxKeyRelease(uscDeliveryTabPayment win)
        {
            // The fee button label can hold a caption and the value on separate lines. In that
            // case only the text after the first line break is parsed.
            var value = win.btnT3DeliveryTax.Label;

            if (value.Contains("\n"))
                value = value.Split(new string[] { "\n" }, StringSplitOptions.None)[1];

            if (!string.IsNullOrEmpty(value))
            {
                decimal d;
                // An unparsable value drops its last character, which undoes the last keystroke.
                // The method then returns without recalculating the total, so Total keeps its
                // previous value.
                if (!StringUtils.TryGetDecimal(value, out d))
                {
                    win.btnT3DeliveryTax.Label = value.Substring(0, value.Length - 1);
                    return;
                }
                else
                    SetDeliveryTaxes(win, StringUtils.StringToDecimal(value));
            }
            else SetDeliveryTaxes(win, 0);

            SetTotalValueT3(win);
        }

        public void ButtonTaxesClicked(uscDeliveryTabPayment win)
        {
            // Nothing happens while the fee button label is empty.
            if (string.IsNullOrEmpty(win.btnT3DeliveryTax.Label))
                return;

            // Asks for a permitted user's password only when permission groups are enabled and the
            // current employee lacks the delivery-fee permission. If the prompt fails, the toggle
            // is abandoned.
            if (GlobalVars.GlobalXConfigBE.OtherConfigurations.PosUsesPermissionGroups &&
                !Function.ValidatePermission(DeliveryHelper.Get().NumberEmployeeUser, "xdpos_operations_delivery_deliveryfee"))
            {
                if (!VerifyPasswordForUsersThatHavePermission(win, "xdpos_operations_delivery_deliveryfee"))
                    return;
            }

            // The button text is the state: SetUseTaxes(true) writes translation 20280 in upper
            // case, so finding that text means taxes are on and this click turns them off.
            if (win.btnT3Taxes.Text.Trim().Contains(Language.Translate(20280).ToUpper()))
                SetUseTaxes(win, false);
            else SetUseTaxes(win, true);

            SetTotalValueT3(win);
        }

        public List<DeliveryPaymentTypeBE> GetListPayments()
        {
            var list = new List<DeliveryPaymentTypeBE>();
            // Takes every global payment type visible for delivery, except the CA mechanism. Each
            // copy starts with Price 0 and unselected, and the list is sorted by Description.
            foreach (var payment in GlobalVars.GlobalListPaymentType.FindAll(l =>
              l.VisibleDelivery && !l.PaymentMechanism.Equals(PaymentMechanism.CA.ToString())))
            {
                var paymentBE = new DeliveryPaymentTypeBE();
                paymentBE.Id = payment.Id.ToString();
                paymentBE.Description = payment.Description;
                paymentBE.Type = payment.PaymentMechanism;
                paymentBE.Price = 0;
                paymentBE.Selected = false;
                list.Add(paymentBE);
            }
            list.Sort((X, Y) => X.Description.CompareTo(Y.Description));
            return list;
        }

        public void ButtonUseVatClicked(uscDeliveryTabPayment win)
        {
            // Flips the VAT flag and restyles the button only. Cpf is not refreshed until SetCpf
            // runs again.
            SetUseVat(win, UseVat == false);
        }

        public void EntryDiscountKeyRelease(uscDeliveryTabPayment win)
        {
            // An empty entry clears the discount instead of parsing it.
            if (!string.IsNullOrEmpty(win.entryT3Discount.Text))
                DiscountAction(win);
            else SetDiscount(win, 0);
            SetTotalValueT3(win);
        }

        public void ButtonDiscountTypeClicked(uscDeliveryTabPayment win)
        {
            // The type is read from the button's current text. DiscountAction then recalculates
            // the discount against the current entry under that type.
            SetDiscountType(win, win.btnT3DiscountType.Text);
            DiscountAction(win);
            SetTotalValueT3(win);
        }

        public void ButtonDiscount100Clicked(uscDeliveryTabPayment win)
        {
            // A password prompt is shown only when the current employee lacks APPLY_DISCOUNT. If
            // both checks fail, an info message is shown and nothing changes.
            if (Function.ValidatePermission(DeliveryHelper.Get().NumberEmployeeUser, Permission.APPLY_DISCOUNT) ||
                VerifyPasswordForUsersThatHavePermission(win, "xdpos_operations_discount", Permission.APPLY_DISCOUNT))
            {
                // Clears the fee, taxes and discount first, so the middle recalculation gives
                // Total = Subtotal - LineDiscountsValue. Example: Subtotal 30 and line discounts 5
                // give Total 25. The entry and Discount are set to 25, and the final recalculation
                // brings Total to 0.
                SetDeliveryTaxes(win, 0);
                SetUseTaxes(win, false);
                SetDiscount(win, 0);
                SetTotalValueT3(win);
                win.entryT3Discount.Text = Total.ToString("0.00");
                SetDiscount(win, Total);
                SetTotalValueT3(win);
            }
            else
            {
                MessageDG.ShowInfo(win.parent, Language.Translate(42511), Language.Translate(42512));
            }
        }

        public void ButtonDiscountFocusGrabbed(uscDeliveryTabPayment win)
        {
            // Users with the discount permission, or who pass the password prompt, keep focus.
            // Everyone else has focus moved to the observation view so the discount cannot be
            // typed.
            if (Function.ValidatePermission(DeliveryHelper.Get().NumberEmployeeUser, Permission.APPLY_DISCOUNT) ||
                VerifyPasswordForUsersThatHavePermission(win, "xdpos_operations_discount", Permission.APPLY_DISCOUNT))
            {
                return;
            }

            win.textviewT3Observation.GrabFocus();
        }

        public void ButtonSendOrderClicked(uscDeliveryTabPayment win)
        {
            // The field checks run only after both a customer and an address are present.
            if (ValidadeClienteAndAddress(win))
                ValidateFieldsT3(win);
        }

        /// <summary>
        /// A new order is filled from the arguments and the current customer and address. An edited
        /// order with a saved status is filled from that status. Any exception is logged by message
        /// only and the method returns, leaving the tab partly filled.
        /// </summary>
        public void LoadDataPaymentDetails(uscDeliveryTabPayment win, decimal subtotal, decimal deliveryTax, decimal lineDiscountValue)
        {
            try
            {
                var dstatus = DeliveryHelper.Get().CurrentDeliveryStatusBE;

                // Resets the observation, discount and cancelled amount before either path runs,
                // so values from a previous order do not carry over.
                SetObservation(win, DeliveryTabClientHelper.Get().TakeAwayInfo != null ? DeliveryTabClientHelper.Get().TakeAwayInfo.Observation : string.Empty);
                SetDiscount(win, 0);
                SetCanceled(win);

                if (!DeliveryHelper.Get().EditOrder)
                {
                    SetSubTotal(win, subtotal);

                    if (DeliveryHelper.Get().CurrentCustomer != null)
                    {
                        // A customer whose KeyId is "0" gets the take-away setup: no delivery
                        // flag, no taxes and a zero fee. Any other customer is marked as a
                        // delivery with the given fee.
                        if (DeliveryHelper.Get().CurrentCustomer.KeyId == "0")
                            SetConfigToTakeAway(win);
                        else
                        {
                            SetDeliveryTaxes(win, deliveryTax);
                            SetIsDelivery(win, true);
                        }

                        if (!string.IsNullOrEmpty(DeliveryHelper.Get().CurrentCustomer.Vat))
                        {
                            // This specific VAT value, like an empty one, is handled as having no
                            // VAT. SetConfigToNullVat also clears it on the shared customer
                            // object.
                            if (DeliveryHelper.Get().CurrentCustomer.Vat == "999999990")
                                SetConfigToNullVat(win);
                            else
                            {
                                SetCpf(win, DeliveryHelper.Get().CurrentCustomer.Vat);
                                SetUseVat(win, true);
                            }
                        }
                        else
                        {
                            SetConfigToNullVat(win);
                        }

                        // A positive customer discount is applied as a percentage. DiscountAction
                        // then recomputes the money amount from the entry and the subtotal that
                        // was already set.
                        if (DeliveryHelper.Get().CurrentCustomer.Discount > 0)
                        {
                            SetDiscountEntry(win, DeliveryHelper.Get().CurrentCustomer.Discount);
                            SetDiscount(win, DeliveryHelper.Get().CurrentCustomer.Discount);
                            SetDiscountType(win, "%");
                            DiscountAction(win);
                        }
                    }
                    else
                        Log.Write("[Delivery-LoadDataPaymentDetails] DeliveryHelper.Get().CurrentCustomer = NULL");

                    if (DeliveryHelper.Get().CurrentAddress != null)
                    {
                        // The fee is written again whenever an address exists, even for a
                        // take-away customer whose fee was just zeroed.
                        SetDeliveryTaxes(win, deliveryTax);
                        SetAddress(win, DeliveryHelper.Get().CurrentAddress);
                    }
                    else
                        Log.Write("[Delivery-LoadDataPaymentDetails] DeliveryHelper.Get().CurrentAddress = NULL");

                    if (DeliveryTabClientHelper.Get().TakeAwayInfo != null)
                    {
                        SetObservation(win, DeliveryTabClientHelper.Get().TakeAwayInfo.Observation);
                    }

                    // Replaces ListPayment with a fresh list, so payment prices and selections
                    // from before are dropped.
                    LoadPaymentList(win);
                    SetLineDiscountsValue(win, lineDiscountValue);
                }

                if (DeliveryHelper.Get().EditOrder && dstatus != null)
                {
                    // Order matters here. The fee is stored first because SetIsDelivery(true)
                    // reads it back from the fee label. SetIsDelivery forces taxes on, so
                    // SetUseTaxes must follow to restore the saved flag.
                    SetDeliveryTaxes(win, dstatus.DeliveryTaxValue);
                    SetIsDelivery(win, dstatus.IsDelivery == 1);
                    SetUseTaxes(win, dstatus.IsDeliveryTax == 1);
                    SetLineDiscountsValue(win, dstatus.LineDiscountsValue);
                    // The entry shows the money amount with two decimals, or the raw percentage,
                    // depending on the saved discount type.
                    win.entryT3Discount.Text = dstatus.IsDiscountValue ? dstatus.DiscountValue.ToString("0.00") : dstatus.DiscountPercentageValue.ToString();
                    SetSubTotal(win, dstatus.SubtotalValue);

                    string discountType = !dstatus.IsDiscountValue ? "%" : GlobalVars.GlobalActualCurrency.Symbol;
                    SetDiscountType(win, discountType);
                    // Runs after SetSubTotal and the fee setters because the percentage path reads
                    // the subtotal and fee labels and the amount path reads Subtotal.
                    CalculateDiscountByType(win, discountType);

                    SetCpf(win, dstatus.CustomerVat);
                    SetUseVat(win, dstatus.IsCustomerVat == 1);
                    SetObservation(win, dstatus.PaymentObs);

                    // If no current address exists, the address is looked up by Id among all of
                    // the customer's addresses.
                    if (dstatus.CustomerAddressId >= 0)
                    {
                        EntityAddress address = null;
                        if (DeliveryHelper.Get().CurrentAddress != null)
                            address = DeliveryHelper.Get().CurrentAddress;
                        else
                            address = DeliveryHelper.Get().CurrentCustomer.AllAddressList.FirstOrDefault(x => x.Id == dstatus.CustomerAddressId);

                        SetAddress(win, address);
                    }

                    // The saved exchange is shown coloured as positive when above zero and as
                    // neutral otherwise. It is recalculated by SetTotalValueT3 at the end.
                    SetExchange(win, dstatus.ExchangeValue, dstatus.ExchangeValue > 0 ? "POSITIVO" : "NEUTRO");

                    // Repique is restored only for this client country code, matching the first
                    // pass in GetExchangeValue.
                    if (SolroMex.ClientCountryCode == 55)
                    {
                        SetRepique(win, dstatus.RepiqueValue, dstatus.RepiqueValue > 0 ? "POSITIVO" : "NEUTRO");
                    }

                    SetCanceled(win);
                }

                var provider = new DeliveryProvider();
                // Times are rounded to whole minutes with banker's rounding, so 12.5 becomes 12
                // and 13.5 becomes 14.
                var productionTime = Math.Round(provider.GetProductionTime(), 0, MidpointRounding.ToEven);
                var deliveryTime = Math.Round(provider.GetDeliveryTime(), 0, MidpointRounding.ToEven);

                win.labelT3ProductionTime.Text = productionTime.ToString() + " min";
                win.labelT3DeliveryTime.Text = deliveryTime.ToString() + " min";
                win.labelT3TotalTime.Text = (productionTime + deliveryTime).ToString() + " min";

                SetTotalValueT3(win);
            }
            catch (Exception ex)
            {
                Log.Write("[DeliveryTabPaymentHelper - LoadPaymentDetails] " + ex.Message);
            }
        }

        public void SetObservation(uscDeliveryTabPayment win, string value)
        {
            // A null value leaves both Observation and the text view unchanged.
            if (value != null)
            {
                Observation = value;
                win.textviewT3Observation.Buffer.Text = value;
            }
        }

        public void CalculateExchange(uscDeliveryTabPayment win)
        {
            // A positive result gets the "POSITIVO" colour, zero gets "NEUTRO" and a negative one
            // gets "NEGATIVO". A negative exchange later blocks sending in ValidateFieldsT3.
            decimal exchange = GetExchangeValue(this.ListPayment, this.Total, out decimal repique);
            if (repique > 0)
            {
                SetRepique(win, repique, "POSITIVO");
            }
            else
            {
                SetRepique(win, repique, repique < 0 ? "NEGATIVO" : "NEUTRO");
            }

            if (exchange > 0)
            {
                SetExchange(win, exchange, "POSITIVO");
            }
            else
            {
                SetExchange(win, exchange, exchange < 0 ? "NEGATIVO" : "NEUTRO");
            }
        }

        /// <summary>
        /// Calculates exchange value for this combination of payment types and documentTotal
        /// </summary>
        /// <param name="deliveryPaymentList">List of payment types selected from this combination</param>
        /// <param name="documentTotal">the total value of the document</param>
        /// <param name="repique">set repique value </param>
        /// <returns>exchange value from this combination of payment types and document total</returns>
        /// <exception cref="Exception">When Language.Translate(42513) = Erro on getting exchange value</exception>
        public static decimal GetExchangeValue(List<DeliveryPaymentTypeBE> deliveryPaymentList, decimal documentTotal, out decimal repique)
        {
            // Payment types that do not require exchange are ordered first, so they fill the total
            // before any type that can give change. Worked example with the first pass skipped and
            // GlobalIsBrazil false: total 50, a selected 20 that needs no exchange, then a
            // selected 40 that does. The 20 brings partialEarning to 20, and the 40 overshoots by
            // 10, so 10 is returned.
            repique = 0;

            decimal exchange = 0;
            decimal partialEarning = 0;

            try
            {
                // OrderBy is stable, so payments with the same exchange flag keep their original
                // order. Convert.ToInt32 throws on a non-numeric Id, and that error surfaces
                // through the catch below.
                List<DeliveryPaymentTypeBE> listResult = deliveryPaymentList.OrderBy(x => GlobalVars.GlobalListPaymentType.Any(y => y.Id == Convert.ToInt32(x.Id) && y.RequiresExchange)).ToList();

                Dictionary<string, decimal> repiqueInfoByDeliveryPaymentId = new Dictionary<string, decimal>();
                // First pass, for this country code only. When a CC or CD payment that requires
                // exchange overshoots the total, the excess is added to repique and recorded per
                // payment Id. Only the part that fits is counted toward partialEarning.
                if (SolroMex.ClientCountryCode == 55)
                {
                    partialEarning = 0;
                    foreach (var deliveryPayment in listResult)
                    {
                        if (deliveryPayment.Selected)
                        {
                            var paymentType = GlobalVars.GlobalListPaymentType.FirstOrDefault(pm => pm.Id == Convert.ToInt32(deliveryPayment.Id));
                            if (paymentType != null)
                            {
                                if (((partialEarning + deliveryPayment.Price) > documentTotal) && paymentType.RequiresExchange)
                                {
                                    if ((paymentType.PaymentMechanism == PaymentMechanism.CC.ToString()) || (paymentType.PaymentMechanism == PaymentMechanism.CD.ToString()))
                                    {
                                        var amount = partialEarning + deliveryPayment.Price - documentTotal;

                                        if (!repiqueInfoByDeliveryPaymentId.ContainsKey(deliveryPayment.Id))
                                        {
                                            repiqueInfoByDeliveryPaymentId.Add(deliveryPayment.Id, amount);
                                        }
                                        else
                                        {
                                            repiqueInfoByDeliveryPaymentId[deliveryPayment.Id] += amount;
                                        }

                                        repique += amount;
                                        // After this step partialEarning equals documentTotal,
                                        // because the price minus the excess is exactly what was
                                        // missing.
                                        partialEarning += (deliveryPayment.Price - amount);
                                        continue;
                                    }
                                }
                                // Payment types that require exchange but do not overshoot add
                                // nothing in this pass.
                                if (!paymentType.RequiresExchange)
                                {
                                    partialEarning += deliveryPayment.Price;
                                }
                            }
                        }
                    }
                    // Reset so the second pass counts earnings again from zero.
                    partialEarning = 0;
                }

                foreach (var deliveryPayment in listResult)
                {
                    if (deliveryPayment.Selected)
                    {
                        var paymentType = GlobalVars.GlobalListPaymentType.FirstOrDefault(pm => pm.Id == Convert.ToInt32(deliveryPayment.Id));
                        if (paymentType != null)
                        {
                            if (((partialEarning + deliveryPayment.Price) > documentTotal) && paymentType.RequiresExchange)
                            {
                                // When GlobalIsBrazil is set, only the NU mechanism can produce
                                // change. Otherwise any type that requires exchange can. The
                                // excess becomes exchange and partialEarning is capped at
                                // documentTotal.
                                if ((GlobalVars.GlobalIsBrazil && paymentType.PaymentMechanism == PaymentMechanism.NU.ToString()) || (!GlobalVars.GlobalIsBrazil))
                                {
                                    exchange += (partialEarning + deliveryPayment.Price - documentTotal);
                                    partialEarning += (deliveryPayment.Price - (partialEarning + deliveryPayment.Price - documentTotal));
                                    continue;
                                }
                            }

                            // Payments that arrive once the total is already covered add nothing.
                            // Repique recorded for a payment in the first pass is subtracted from
                            // its price here.
                            if (partialEarning < documentTotal)
                            {
                                partialEarning += deliveryPayment.Price - (repiqueInfoByDeliveryPaymentId.ContainsKey(deliveryPayment.Id) ? repiqueInfoByDeliveryPaymentId[deliveryPayment.Id] : 0);
                            }
                        }
                    }
                }

                // With no change, the result becomes the sum of Price over every entry, selected
                // or not, minus the total. It is capped at zero, so only a shortfall is returned.
                // Example: a total of 50 with payments summing to 30 gives -20.
                if (exchange <= 0)
                {
                    partialEarning = deliveryPaymentList.Sum(l => l.Price);

                    exchange = (partialEarning - documentTotal);

                    if (exchange > 0)
                        exchange = 0;
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);

                // The original exception is logged, and callers receive a new exception carrying
                // only the translated message.
                throw new Exception(Language.Translate(42513));
            }
            return exchange;
        }

        public void LoadPaymentList(uscDeliveryTabPayment win)
        {
            ListPayment = Get().GetListPayments();
            // Draws the fresh payment list into the payment table, passing 3 as the last argument.
            win.deliveryUI.FillPaymentTable(win.tableT3Payment, ListPayment, 3);
        }

        private void ChangeColorButtonIsDelivery(uscDeliveryTabPayment win)
        {
            // Flips the current delivery flag through SetIsDelivery, which also resets the fee and
            // taxes.
            SetIsDelivery(win, !IsDelivery);
        }

        private void SetIsDelivery(uscDeliveryTabPayment win, bool value)
        {
            IsDelivery = value;
            // Turning delivery on re-reads the fee from its label and turns taxes on. Turning it
            // off zeroes the fee and turns taxes off. Both fee and taxes buttons are enabled or
            // disabled to match.
            if (IsDelivery)
            {
                win.btnT3IsDelivery.Text = Language.Translate(20276);
                win.btnT3IsDelivery.LabelBackground = new Gdk.Color(62, 145, 0);

                var deliveryTax = string.IsNullOrEmpty(win.labelT3DeliveryTax.Text) ? 0 : StringUtils.StringToDecimal(win.labelT3DeliveryTax.Text);
                SetDeliveryTaxes(win, deliveryTax);
                win.btnT3DeliveryTax.Sensitive = true;

                SetUseTaxes(win, true);
                win.btnT3Taxes.Sensitive = true;
            }
            else
            {
                win.btnT3IsDelivery.Text = Language.Translate(20277);
                win.btnT3IsDelivery.LabelBackground = new Gdk.Color(206, 98, 0);
                SetDeliveryTaxes(win, 0);
                win.btnT3DeliveryTax.Sensitive = false;

                SetUseTaxes(win, false);
                win.btnT3Taxes.Sensitive = false;
            }
        }

        private void SetUseTaxes(uscDeliveryTabPayment win, bool value)
        {
            UseTaxes = value;
            // Turning taxes off zeroes DeliveryTax and both fee displays. Turning them back on
            // shows 0.00 until a fee is entered again.
            if (UseTaxes)
            {
                win.labelT3DeliveryTax.Text = DeliveryTax.ToString("0.00");
                win.btnT3DeliveryTax.Sensitive = true;
                SetDeliveryTaxes(win, DeliveryTax);

                win.btnT3Taxes.Text = Language.Translate(20280).ToUpper();
                win.btnT3Taxes.LabelBackground = new Gdk.Color(62, 145, 0);
            }
            else
            {
                win.btnT3DeliveryTax.Sensitive = false;
                SetDeliveryTaxes(win, 0);

                win.btnT3Taxes.Text = Language.Translate(20279).ToUpper();
                win.btnT3Taxes.LabelBackground = new Gdk.Color(206, 98, 0);
            }
        }

        /// <summary>
        /// Keeps DeliveryTax, the fee button label and the fee label in step, always formatted with
        /// two decimals.
        /// </summary>
        private void SetDeliveryTaxes(uscDeliveryTabPayment win, decimal value)
        {
            if (value == 0)
            {
                DeliveryTax = 0;
                win.btnT3DeliveryTax.Label = "0.00";
                win.labelT3DeliveryTax.Text = "0.00";
            }
            else
            {
                DeliveryTax = value;
                win.btnT3DeliveryTax.Label = DeliveryTax.ToString("0.00");
                win.labelT3DeliveryTax.Text = DeliveryTax.ToString("0.00");
            }
        }

        private void SetSubTotal(uscDeliveryTabPayment win, decimal subTotal)
        {
            Subtotal = subTotal;
            win.labelT3Subtotal.Text = Subtotal.ToString("0.00");
        }

        private void SetLineDiscountsValue(uscDeliveryTabPayment win, decimal lineDiscountsValue)
        {
            LineDiscountsValue = lineDiscountsValue;
            win.labelT3LineDiscounts.Text = lineDiscountsValue.ToString("0.00");
        }

        /// <summary>
        /// Show password dialog and dialog result return false if there is no/none of these parameter
        /// </summary>
        /// <param name="win"></param>
        /// <param name="permissionKeyId"></param>
        /// <param name="permission"></param>
        /// <returns>Dialog result return false if there is no/none of these parameter</returns>
        /// <exception cref="ArgumentException"></exception>
        public static bool VerifyPasswordForUsersThatHavePermission(uscDeliveryTabPayment win, string permissionKeyId = null, Permission? permission = null)
        {
            // At least one of the two identifiers is required. Only one of them is used, chosen by
            // whether permission groups are enabled.
            if (string.IsNullOrEmpty(permissionKeyId) && permission == null)
                throw new ArgumentException("The permissionKeyId and permission can't be null here");

            var user = GlobalVars.GlobalListEmployee.Find(l => l.Id == DeliveryHelper.Get().NumberEmployeeUser);

            // Returns false without any message when the current employee is not in the global
            // employee list.
            if (user == null)
            {
                return false;
            }

            // With permission groups off, permission.Value is read. A caller passing only a key
            // must therefore call this only when groups are on, as ButtonTaxesClicked does.
            var list = GlobalVars.GlobalXConfigBE.OtherConfigurations.PosUsesPermissionGroups ?
                DeliveryTabPaymentHelper.GetListPasswordFromUsersWithPermission(permissionKeyId) :
                DeliveryTabPaymentHelper.GetListPasswordFromUsersWithPermission(permission.Value);

            // No user with the permission means nothing can authorise the action, so a warning is
            // shown and false is returned.
            if (list == null || list.Count <= 0)
            {
                MessageDG.ShowExclamation(win.parent, Language.Translate(32284), Language.Translate(46976));
                return false;
            }

            var ui = new PasswordUI(win.parent, list);
            var response = ui.Run();
            // Returns true only when the password dialog's Run result equals -3.
            return response == -3;
        }

        /// <summary>
        /// Returns a list of all passwords from users with the required permission
        /// </summary>
        /// <param name="permissionKeyId"></param>
        private static List<string> GetListPasswordFromUsersWithPermission(string permissionKeyId)
        {
            // Collects the password of every employee who holds the permission key, skipping null
            // passwords. The PasswordUI dialog checks the entered password against this list.
            List<string> list = GlobalVars.GlobalListEmployee
                .Where(u => Function.ValidatePermission(u, permissionKeyId) && u.Password != null)
                .Select(u => u.Password).ToList();

            return list;
        }

        /// <summary>
        /// Returns a list of all passwords from users with the required permission
        /// </summary>
        /// <param name="permission"></param>
        private static List<string> GetListPasswordFromUsersWithPermission(Permission permission)
        {
            List<string> list = GlobalVars.GlobalListEmployee
                .Where(u => Function.ValidatePermission(u, permission) && u.Password != null)
            .Select(u => u.Password).ToList();

            return list;
        }

        /// <summary>
        /// The VAT button uses the same text and colour pair as the taxes button to show on or off.
        /// </summary>
        private void SetUseVat(uscDeliveryTabPayment win, bool value)
        {
            UseVat = value;
            if (UseVat)
            {
                win.btnT3Vat.Text = Language.Translate(20280).ToUpper();
                win.btnT3Vat.LabelBackground = new Gdk.Color(62, 145, 0);
            }
            else
            {
                win.btnT3Vat.Text = Language.Translate(20279).ToUpper();
                win.btnT3Vat.LabelBackground = new Gdk.Color(206, 98, 0);
            }
        }

        private void SetDiscount(uscDeliveryTabPayment win, decimal value)
        {
            if (value == 0)
            {
                Discount = 0;
                win.labelT3Discount.Text = "0.00";
            }
            else
            {
                Discount = value;
                win.labelT3Discount.Text = Discount.ToString("0.00");
            }
        }

        private void SetCpf(uscDeliveryTabPayment win, string value)
        {
            win.entryT3Vat.Text = string.IsNullOrEmpty(value) ? string.Empty : value;
            // Cpf depends on UseVat at the moment of the call, so the flag must already be set
            // when this runs.
            Cpf = UseVat ? value : string.Empty;
        }

        private void CalculateDiscountPercent(uscDeliveryTabPayment win)
        {
            // Reads the subtotal and fee from their labels rather than from the properties. The
            // formula reduces to subtotal × percent / 100, so a subtotal of 80 with entry 10 gives
            // a discount of 8.00.
            var discount = string.IsNullOrEmpty(win.entryT3Discount.Text) ? 0 : StringUtils.StringToDecimal(win.entryT3Discount.Text);
            var subtotal = StringUtils.StringToDecimal(win.labelT3Subtotal.Text);
            string discountValue = (subtotal * (1.0m + discount / 100.0m + 0.000000m) - subtotal).ToString("0.00");
            decimal totalWithDeliveryTax = StringUtils.StringToDecimal(win.labelT3Subtotal.Text) + StringUtils.StringToDecimal(win.labelT3DeliveryTax.Text);

            // The discount is capped at subtotal plus fee. Example: 150% of 80 is 120, which
            // exceeds 80 + 5, so Discount becomes 85 and the entry is rewritten as "100".
            if (StringUtils.StringToDecimal(discountValue) > totalWithDeliveryTax)
            {
                Discount = totalWithDeliveryTax;
                win.entryT3Discount.Text = "100";
                win.labelT3Discount.Text = totalWithDeliveryTax.ToString("0.00");
            }
            else
            {
                SetDiscount(win, Convert.ToDecimal(discountValue));
            }
        }

        private void CalculateDiscountValue(uscDeliveryTabPayment win)
        {
            // A fixed amount is capped at Subtotal alone, without the delivery fee.
            if (Convert.ToDecimal(win.entryT3Discount.Text) > Subtotal)
                SetDiscount(win, Subtotal);
            else
                SetDiscount(win, Convert.ToDecimal(win.entryT3Discount.Text));
        }

        private void SetDiscountType(uscDeliveryTabPayment win, string status)
        {
            // Any text containing "%" selects percentage mode. All other text selects a currency
            // amount and shows the current currency symbol.
            if (status.Contains("%"))
            {
                IsDiscountValue = false;
                win.btnT3DiscountType.Text = "%";
                win.btnT3DiscountType.LabelBackground = new Gdk.Color(206, 98, 0);
            }
            else
            {
                IsDiscountValue = true;
                win.btnT3DiscountType.Text = GlobalVars.GlobalActualCurrency.Symbol;
                win.btnT3DiscountType.LabelBackground = new Gdk.Color(62, 145, 0);
            }
        }

        private void DiscountAction(uscDeliveryTabPayment win)
        {
            try
            {
                decimal dOld;

                // An unparsable entry loses its last character, undoing the keystroke, and the
                // discount is not recalculated. Any exception is logged and swallowed.
                if (!StringUtils.TryGetDecimal(win.entryT3Discount.Text, out dOld))
                    win.entryT3Discount.Text = win.entryT3Discount.Text.Substring(0, win.entryT3Discount.Text.Length - 1);
                else
                    CalculateDiscountByType(win, win.btnT3DiscountType.Text);
            }
            catch (Exception ex)
            {
                Log.Write("[DeliveryTabPaymentHelper - DiscountAction] " + ex.Message);
            }
        }

        private void CalculateDiscountByType(uscDeliveryTabPayment win, string discountType)
        {
            // Percentage mode is chosen whenever the type text contains "%".
            if (discountType.Contains("%"))
                CalculateDiscountPercent(win);
            else
                CalculateDiscountValue(win);
        }

        private void SetDiscountEntry(uscDeliveryTabPayment win, decimal discount)
        {
            // Sets Discount directly and shows it with two decimals in the entry. It does not
            // update the discount label.
            Discount = discount;
            win.entryT3Discount.Text = Discount.ToString("0.00");
        }

        private void SetCanceled(uscDeliveryTabPayment win)
        {
            // Sums the prices of products in the product list whose status is P_CANCELAR or
            // P_CANCELADO. The result is shown but does not enter the total.
            decimal canceled = (from i in win.deliveryUI.listT2Products.FindAll(l => (l.Status == "P_CANCELAR" || l.Status == "P_CANCELADO")) select i.PriceDecimal).Sum();

            Canceled = canceled;
            win.labelT3Canceled.Text = Canceled.ToString("0.00");
        }

        private void SetConfigToTakeAway(uscDeliveryTabPayment win)
        {
            SetIsDelivery(win, false);
            SetUseTaxes(win, false);
            SetDeliveryTaxes(win, 0);
            win.btnT3DeliveryTax.Sensitive = false;
        }

        private void SetConfigToNullVat(uscDeliveryTabPayment win)
        {
            // Changes the shared current customer object, not just this tab.
            DeliveryHelper.Get().CurrentCustomer.Vat = "";
            SetCpf(win, "");
            SetUseVat(win, false);
        }

        private void SetAddress(uscDeliveryTabPayment win, EntityAddress currentAddress)
        {
            TextBuffer buffer = win.textviewT3Address.Buffer;
            buffer.Text = currentAddress.ToString();
            // Address is taken back from the buffer after assignment, so it always matches what
            // the view shows.
            Address = buffer.Text;
        }

        private void SetTotalValueT3(uscDeliveryTabPayment win)
        {
            // Empty widgets are treated as zero before computing the total.
            if (string.IsNullOrEmpty(win.btnT3DeliveryTax.Label))
                this.SetDeliveryTaxes(win, 0);

            if (string.IsNullOrEmpty(win.entryT3Discount.Text))
                this.SetDiscount(win, 0);

            // Example: subtotal 80, fee 5 with taxes on, line discounts 3 and discount 8 give a
            // total of 74. The fee is left out when taxes are off.
            decimal total = Subtotal + (UseTaxes ? DeliveryTax : 0) - LineDiscountsValue - Discount;

            SetTotal(win, total);

            // Exchange and repique always follow a total change, because payments are measured
            // against the new total.
            CalculateExchange(win);
        }

        private void SetTotal(uscDeliveryTabPayment win, decimal total)
        {
            Total = total;
            win.labelT3Total.Text = Total.ToString("0.00") + " " + GlobalVars.GlobalActualCurrency.Symbol;
            // Only a positive total gets the highlight colour. Zero or negative totals are shown
            // in black.
            if (Total > 0)
                win.labelT3Total.ModifyFg(StateType.Normal, new Gdk.Color(0, 109, 151));
            else
                win.labelT3Total.ModifyFg(StateType.Normal, new Gdk.Color(0, 0, 0));
        }

        private void ValidateFieldsT3(uscDeliveryTabPayment win)
        {
            // A zero total may be sent with no payment selected. Each check below stops at the
            // first failure and shows its own message.
            if (ListPayment.FindAll(l => l.Selected).Count == 0 && Total != 0)
            {
                MessageDG.ShowExclamation(win.parent, Language.Translate(20272), Language.Translate(20281));
                return;
            }

            // The VAT number is checked only when the VAT button shows the "on" text, and it must
            // pass either the CPF or the CNPJ check.
            if (win.btnT3Vat.Text.Trim() == Language.Translate(20280).ToUpper() && !FunctionValidation.ValidateCPF(win.entryT3Vat.Text) && !FunctionValidation.ValidateCNPJ(win.entryT3Vat.Text))
            {
                MessageDG.ShowExclamation(win.parent, Language.Translate(20272), Language.Translate(20282));
                return;
            }

            decimal number;
            if (!string.IsNullOrEmpty(win.entryT3Discount.Text) && !StringUtils.TryGetDecimal(win.entryT3Discount.Text, out number))
            {
                MessageDG.ShowExclamation(win.parent, Language.Translate(83), Language.Translate(20283));
                return;
            }

            if (win.deliveryUI.gridT2Products.DocumentList == null)
            {
                MessageDG.ShowExclamation(win.parent, Language.Translate(20272), Language.Translate(20284));
                return;
            }

            if (win.deliveryUI.gridT2Products.DocumentList.Count == 0)
            {
                MessageDG.ShowExclamation(win.parent, Language.Translate(20272), Language.Translate(20284));
                return;
            }

            // A negative exchange means the payments do not cover the total.
            if (Exchange < 0)
            {
                MessageDG.ShowExclamation(win.parent, Language.Translate(20272), Language.Translate(42514));
                return;
            }

            // Payments may exceed the total only by the computed repique and change. Otherwise the
            // message lists every payment's description and price.
            if (ListPayment.Sum(l => l.Price) > (Total + Repique + Exchange))
            {
                var messageError = string.Join("\n", ListPayment.Select(x => string.Format("{0} [{1}]", x.Description, x.Price)));
                MessageDG.ShowExclamation(win.parent, Language.Translate(20272), Language.Translate(45533, messageError));
                return;
            }

            if (!ValidateEntityCreditLimitOptions())
                return;

            // Cpf and Observation are written from the widgets just before SendOrderToProduction,
            // so they hold the final entries at that point.
            if (UseVat && !string.IsNullOrEmpty(win.entryT3Vat.Text))
                SetCpf(win, win.entryT3Vat.Text);

            SetObservation(win, win.textviewT3Observation.Buffer.Text);
            win.deliveryUI.SendOrderToProduction();
        }

        /// <summary>
        /// If it's not valid, stop the Delivery
        /// Shows the message already, so if it's not valid just return
        /// </summary>
        private bool ValidateEntityCreditLimitOptions()
        {
            PaymentTypeProvider provider = new PaymentTypeProvider();

            // Payment types are looked up by Id. The check covers every entry in ListPayment,
            // selected or not, and the amount checked is the sum of those entries' prices.
            var isSendToCheckingAccountPaymentType = new Predicate<DeliveryPaymentTypeBE>(p => provider.Get(p.Id).SendToCheckingAccount);

            if (!ListPayment.Exists(isSendToCheckingAccountPaymentType))
            {
                return true;
            }

            var entity = DeliveryHelper.Get().CurrentCustomer;
            var value = ListPayment.Where(l => isSendToCheckingAccountPaymentType(l)).Sum(p => p.Price);

            EntityCreditLimitValidator entityCreditLimitValidator = new EntityCreditLimitValidator(Db.CurrentDatabase);

            EntityCreditLimitResponse limitResponse = entityCreditLimitValidator.ValidateEntityCreditLimit(entity, value);
            if (!limitResponse.Success)
            {
                // Adds the generic credit-limit error unless the response already carries the None
                // error type. The message dialog's result then decides whether sending continues.
                if (limitResponse.ErrorResponseType == null || limitResponse.ErrorResponseType != ErrorLimitCreditResponseType.None)
                    limitResponse.AppendError(Language.Translate(40954), ErrorLimitCreditResponseType.None);
                return (bool)limitResponse.ShowMessageByCurrentResponseType(false);
            }

            // A failed alert only shows an information message, and sending continues.
            EntityCreditLimitResponse alertResponse = entityCreditLimitValidator.ValidateEntityCreditAlert(entity, value);
            if (!alertResponse.Success)
            {
                MessageDG.ShowInfo(WidgetUtil.GetActiveWindow(), Constant.ApplicationName, alertResponse.GetErrorMessage());
            }
            return true;
        }

        private void SetExchange(uscDeliveryTabPayment win, decimal exchange, string status)
        {
            this.Exchange = exchange;
            win.labelT3Exchange.Text = this.Exchange.ToString("0.00") + " " + GlobalVars.GlobalActualCurrency.Symbol;

            var par3 = new Gdk.Color(0, 109, 151);
            var par4 = new Gdk.Color(62, 145, 0);
            var par5 = new Gdk.Color(206, 98, 0);

            // "POSITIVO" and "NEUTRO" each have their own colour. Any other status, such as
            // "NEGATIVO", gets the third colour.
            switch (status)
            {
                case "POSITIVO":
                    (win.labelT3Exchange).ModifyFg(StateType.Normal, par3);
                    break;
                case "NEUTRO":
                    (win.labelT3Exchange).ModifyFg(StateType.Normal, par4);
                    break;
                default:
                    (win.labelT3Exchange).ModifyFg(StateType.Normal, par5);
                    break;
            }
        }

        private void SetRepique(uscDeliveryTabPayment win, decimal repique, string status)
        {
            // Mirrors SetExchange: stores the value, shows it with the currency symbol and colours
            // the label by the same three statuses.
            Repique = repique;
            win.labelT3Repique.Text = Repique.ToString("0.00") + " " + GlobalVars.GlobalActualCurrency.Symbol;

            var par3 = new Gdk.Color(0, 109, 151);
            var par4 = new Gdk.Color(62, 145, 0);
            var par5 = new Gdk.Color(206, 98, 0);

            switch (status)
            {
                case "POSITIVO":
                    (win.labelT3Repique).ModifyFg(StateType.Normal, par3);
                    break;
                case "NEUTRO":
                    (win.labelT3Repique).ModifyFg(StateType.Normal, par4);
                    break;
                default:
                    (win.labelT3Repique).ModifyFg(StateType.Normal, par5);
                    break;
            }
        }
    }
}
