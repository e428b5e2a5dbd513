/*
 * Converts an OpenDeliveryOrder into the POS records: a customer Entity, an EntityAddress, a list
 * of DocumentBodyBE lines and a DeliveryStatusBE header. Items are resolved by external code
 * through GlobalVars.GlobalDictionaryItems. Options go back through the same GetDocumentBodies
 * path and are attached under their parent line. The delivery status gathers times, totals, change
 * and payments, and each payment method is mapped to a POS payment id by a cascade of matches
 * against the configured PaymentsMatch list. GetDeliveryStatus takes the customer and address as
 * inputs, and for a DELIVERY order the address must already carry an Id of zero or more.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil.OpenDelivery;
using RalnoRa.Entities.Brazil.OpenDelivery.OpenDeliveryOrder;
using RalnoRa.Utils;

namespace RalnoRa.Business.Brazil.OpenDelivery
{
    public static class OpenDeliveryHelper
    {
        /// <summary>
        /// Builds the identity fields from order.Customer, then overwrites the location fields from
        /// the delivery address when one exists. An order with no delivery address, such as a
        /// takeout, keeps only the identity fields.
        /// </summary>
        public static Entity GetCustomer(OpenDeliveryOrder order)
        {
            Entity en = GetCustomer(order.Customer);
            if (order.Delivery?.DeliveryAddress != null)
            {
                en.City = order.Delivery.DeliveryAddress.City;
                en.State = order.Delivery.DeliveryAddress.State;
                en.PostalCode = order.Delivery.DeliveryAddress.PostalCode;
                en.Longitude = order.Delivery.DeliveryAddress.Coordinates?.Longitude;
                en.Latitude = order.Delivery.DeliveryAddress.Coordinates?.Latitude;
                en.PortNumber = order.Delivery.DeliveryAddress.Number;
                // FormattedAddress is preferred; when it is null or empty, Street is used and the
                // house number stays separately in PortNumber.
                en.Address = string.IsNullOrEmpty(order.Delivery.DeliveryAddress.FormattedAddress) 
                    ? order.Delivery.DeliveryAddress.Street 
                    : order.Delivery.DeliveryAddress.FormattedAddress;
                en.Neighborhood = order.Delivery.DeliveryAddress.District;
                en.Complement = order.Delivery.DeliveryAddress.Complement;
                en.Reference = order.Delivery.DeliveryAddress.Reference;
                // Every address built here gets the same fixed region, whatever the distance.
                en.DeliveryRegionId = 1; // Distance Zone 1KM
            }
            return en;
        }

        /// <summary>
        /// Fills identity fields only, and the one phone number fills both Phone1 and MobilePhone1.
        /// CustomerCard is the upper-cased Id, so a null Id throws here. Country comes from the
        /// configured client country code, not from the order.
        /// </summary>
        public static Entity GetCustomer(OpenDeliveryCustomer customer)
        {
            Entity en = new Entity
            {
                CustomerCard = customer.Id.ToUpper(),
                Name = customer.Name,
                Email1 = customer.Email,
                Phone1 = customer.Phone?.Number,
                MobilePhone1 = customer.Phone?.Number,
                Vat = customer.DocumentNumber,
                Country = Localization.GetCountryCode(SolroMex.ClientCountryCode)
            };

            return en;
        }

        /// <summary>
        /// Returns null rather than throwing when the order has no delivery address, so callers
        /// must allow null for non-delivery orders. EntityKeyId takes the customer Id as received,
        /// without the upper-casing GetCustomer applies to CustomerCard.
        /// </summary>
        public static EntityAddress GetAddress(DbUniversal dbContext, OpenDeliveryOrder order)
        {
            if (order == null) throw new ArgumentNullException("KeetaOrder cannot be null.");
            if (order.Customer == null) throw new ArgumentNullException("KeetaCustomer cannot be null.");
            if (order.Delivery?.DeliveryAddress == null) return null;

            EntityAddress address = new EntityAddress
            {
                EntityKeyId = order.Customer.Id,
                Address = string.IsNullOrEmpty(order.Delivery.DeliveryAddress.FormattedAddress) 
                    ? order.Delivery.DeliveryAddress.Street 
                    : order.Delivery.DeliveryAddress.FormattedAddress,

                PortNumber = order.Delivery.DeliveryAddress.Number,
                Neighborhood = order.Delivery.DeliveryAddress.District,
                Complement = order.Delivery.DeliveryAddress.Complement,
                City = order.Delivery.DeliveryAddress.City,
                State = order.Delivery.DeliveryAddress.State,
                Country = order.Delivery.DeliveryAddress.Country,
                PostalCode = order.Delivery.DeliveryAddress.PostalCode,
                Reference = order.Delivery.DeliveryAddress.Reference,
                DeliveryRegionId = 1 // Distance Zone 1KM
            };

            DeliveryProvider deliveryProvider = new DeliveryProvider(dbContext);
            // Reads delivery config 1 from the database on every call.
            DeliveryConfigBE deliveryConfig = deliveryProvider.DeliveryConfigSelect(1);
           
            // A configured IdAddressType of -1 is replaced by 99; any other value, including 0, is
            // used as is.
            address.AddressType = deliveryConfig.IdAddressType != -1 ? deliveryConfig.IdAddressType : 99;
            address.Latitude = order.Delivery.DeliveryAddress.Coordinates?.Latitude;
            address.Longitude = order.Delivery.DeliveryAddress.Coordinates?.Longitude;
            return address;
        }

        /// <summary>
        /// Turns order items into document lines in input order, each item followed at once by its
        /// option lines. Options call back into this method with ignoreEmptyList true, so an empty
        /// option list is not an error, while an empty top-level result throws unless the caller
        /// allows it. ProcessPizzaDocumentBodys runs at the end of every call, nested ones
        /// included, over the list built in that call.
        /// </summary>
        public static List<DocumentBodyBE> GetDocumentBodies(DbUniversal dbContext, OpenDeliveryOrder order, List<OpenDeliveryOrderItem> items, int tableNumber, bool ignoreEmptyList)
        {
            if (items == null) throw new ArgumentNullException("items cannot be null.");
            // Item lookup reads this shared dictionary, so it must be loaded before any order is
            // converted.
            if (GlobalVars.GlobalDictionaryItems == null) throw new NullReferenceException("GlobalDictionaryItems cannot be null.");

            var listBodys = new List<DocumentBodyBE>();

            var dbKeeta = new DocumentBodyBO(dbContext);
            var dbObjectProvider = new SaleZoneAreaObjectProvider(dbContext);

            for (int i = 0; i < items.Count; i++)
            {
                OpenDeliveryOrderItem item = items[i];

                // Throws for a missing external code, an unknown code or a discontinued item, so
                // one bad item aborts the whole order.
                ItemBE itemBe = GetItemFromExternalCode(item.ExternalCode, item.Name);
                // The unit price passed in is OriginalPrice, or 0 when the order gives none.
                DocumentBodyBE body = dbKeeta.GetDocumentBody(tableNumber, itemBe, item.Quantity, item.OriginalPrice?.Value ?? 0, GlobalVars.GlobalEmployeeNumber);

                // Only the Menu and Pizza item types get a SortLevel. The true flag for
                // Pizza is the only difference between them. Every other type gets
                // PaymentType 1 and no SortLevel.
                switch (itemBe.ItemType)
                {
                    case (int)ItemType.Menu:
                        body.SortLevel = dbObjectProvider.EnsureUniqueSortLevelInTempTables(false);
                        break;
                    case (int)ItemType.Pizza:
                        body.SortLevel = dbObjectProvider.EnsureUniqueSortLevelInTempTables(true);
                        body.ItemType = (int)ItemType.Pizza;
                        break;
                    default:
                        body.PaymentType = 1;
                        break;
                }

                body.OriginalRetailPrice = item.OriginalPrice?.Value ?? 0;
                body.Observation = item.SpecialInstructions.RemoveAllEmoji();
                // Stored as a percentage text with six decimals in invariant culture; a discount
                // of 10 on a TotalPrice of 40 gives "25.000000".
                body.Discount = GetItemDiscountPercentage(order, item)
                    .ToString("N6", CultureInfo.InvariantCulture);
                // The bar comes from the terminal configuration, not from the order.
                body.Bar = IniFile.TerminalConfiguration.Bar;
                listBodys.Add(body);

                if (item.Options != null && item.Options.Count > 0)
                {
                    // Option lines are linked to this body by ProcessItemOptions and appended
                    // straight after it, keeping parent and children together in the list.
                    listBodys.AddRange(ProcessItemOptions(dbKeeta, body, order, item, tableNumber));
                }
            }

            dbKeeta.ProcessPizzaDocumentBodys(listBodys);

            // Only the top-level call normally reaches this with ignoreEmptyList false; the
            // recursive option calls never throw here.
            if (listBodys.Count == 0 && !ignoreEmptyList) throw new Exception("Fail to build a body list");

            return listBodys;
        }

        /// <summary>
        /// The lookup is an exact key match. TryGetValue leaves item null on a miss, and that is
        /// turned into an exception that names the item.
        /// </summary>
        private static ItemBE GetItemFromExternalCode(string itemExternalCode, string itemName)
        {
            if (string.IsNullOrEmpty(itemExternalCode)) throw new ArgumentNullException("itemExternalCode", "Há itens sem ID externo");

            GlobalVars.GlobalDictionaryItems.TryGetValue(itemExternalCode, out ItemBE item);
            if (item == null) throw new ArgumentNullException($"O item \"{itemName}\" não pode ser encontrado pelo seu ID externo");

            if (item.Discontinued) throw new Exception("Product \"" + itemName + " " + item.Description + "\" is discontinued.");

            return item;
        }

        private static List<DocumentBodyBE> ProcessItemOptions(DocumentBodyBO documentBodyBO, DocumentBodyBE body, OpenDeliveryOrder order, OpenDeliveryOrderItem item, int tableNumber)
        {
            // Options may hold options of their own, so the recursion goes as deep as the data
            // does.
            var listOfOptions = GetDocumentBodies(documentBodyBO.CurrentDb, order, item.Options, tableNumber, true);

            // ProcessSubItems receives the option lines before they are returned, so they are tied
            // to the parent body before being added to the outer list.
            documentBodyBO.ProcessSubItems(listOfOptions, body);

            return listOfOptions;
        }

        /// <summary>
        /// Returns the percentage of the item's TotalPrice covered by the first order discount
        /// whose Target is ITEM and whose TargetId equals the item Id, both compared
        /// case-insensitively. Discounts with any other target are not spread over items here. Any
        /// missing or non-positive value gives 0, which also keeps the division below away from
        /// zero. The ratio uses TotalPrice, while the line price comes from OriginalPrice.
        /// </summary>
        private static decimal GetItemDiscountPercentage(OpenDeliveryOrder order, OpenDeliveryOrderItem item)
        {
            if (order == null || item == null) return 0m;
            if (order.Discounts == null || order.Discounts.Count == 0) return 0m;

            var itemPrice = item.TotalPrice?.Value ?? 0m;
            if (itemPrice <= 0) return 0m;

            var itemDiscount = order.Discounts
                .FirstOrDefault(d =>
                    string.Equals(d.Target, "ITEM", StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(d.TargetId, item.Id, StringComparison.OrdinalIgnoreCase));

            if(itemDiscount == null) return 0m;

            var discountValue = itemDiscount.Amount?.Value ?? 0m;
            if(discountValue <= 0) return 0m;

            // No rounding happens here; the six-decimal format in GetDocumentBodies rounds. A
            // discount of 5 on a price of 30 gives 16.666..., stored as "16.666667".
            return (discountValue / itemPrice) * 100m;
        }

        /// <summary>
        /// Builds the order header: identifiers, customer, employee, times, totals, change and
        /// payments. Customer and order must not be null, and the address only has to be present
        /// for DELIVERY orders.
        /// </summary>
        public static DeliveryStatusBE GetDeliveryStatus(OpenDeliveryOrder order, Entity customer, EntityAddress address, UserBE employee,
            int tableNumber, int deliveryOrder, OpenDeliveryConfig keetaConfig)
        {
            if (order == null) throw new ArgumentNullException("KeetaOrder cannot be null.");
            if (customer == null) throw new ArgumentNullException("Customer cannot be null.");
            if (address == null && order.Type == OpenDeliveryOrderType.DELIVERY) throw new ArgumentNullException("Address cannot be null.");

            DeliveryStatusBE deliveryStatus = new DeliveryStatusBE(order.DeliveryExtenderId, order.DeliveryType);
            deliveryStatus.TerminalId = IniFile.Terminal;

            deliveryStatus.BoardNumber = tableNumber;
            deliveryStatus.DocOrderNumber = deliveryOrder;
            deliveryStatus.ExternalOrderCorrelationId = order.Id;
            deliveryStatus.ExternalOrderDisplayId = order.DisplayOrderId;

            deliveryStatus.CustomerKeyId = customer.KeyId;
            deliveryStatus.CustomerName = customer.Name;
            deliveryStatus.CustomerPhone = customer.Phone1;
            deliveryStatus.CustomerVat = customer.Vat;
            if (order.Type == OpenDeliveryOrderType.DELIVERY)
            {
                // A negative address Id is rejected, so the address must have an Id before it is
                // linked here.
                if (address != null && address.Id < 0) throw new ArgumentException($"Address Id is not correctly defined \"{address.Id}\".");
                deliveryStatus.CustomerAddressId = address.Id;
                deliveryStatus.CustomerAddress = address.Address;
            }

            deliveryStatus.EmployeeId = employee.Id;
            deliveryStatus.EmployeeName = employee.Name;

            deliveryStatus.SessionDate = GlobalVars.SessionDate;

            // For a scheduled order, OrderDate is the start of the window and DeliveryDate its
            // end, or the start when no end is set. DeliveryTime is then the window length, so
            // 19:00 to 19:45 gives 45. A SCHEDULED timing without a Schedule object falls to the
            // immediate branch.
            if (order.Schedule != null && order.OrderTiming == OpenDeliveryOrderTiming.SCHEDULED)
            {
                deliveryStatus.OrderDate = order.Schedule.ScheduledDateTimeStart.ToLocalTime();
                deliveryStatus.DeliveryDate = (order.Schedule.ScheduledDateTimeEnd != default ? order.Schedule.ScheduledDateTimeEnd : order.Schedule.ScheduledDateTimeStart).ToLocalTime();
                deliveryStatus.IsSchedule = true;
                // The int cast drops fractional minutes, so a span of 44.9 minutes gives 44.
                deliveryStatus.DeliveryTime = (int)(deliveryStatus.DeliveryDate - deliveryStatus.OrderDate).TotalMinutes;
            }
            else
            {
                deliveryStatus.OrderDate = order.CreatedAt.ToLocalTime();
                deliveryStatus.DeliveryDate = GetDeliveryDateTime(order);
                deliveryStatus.IsSchedule = false;
                if (deliveryStatus.DeliveryDate != default)
                {
                    // Created at 12:00 with an estimate of 12:40, DeliveryTime is 40.
                    deliveryStatus.DeliveryTime = (int)(deliveryStatus.DeliveryDate - deliveryStatus.OrderDate).TotalMinutes;
                }
            }

            // Only TAKEOUT starts as TakeAway; DELIVERY, INDOOR and any other type start
            // OnProduction.
            deliveryStatus.DeliveryStatus = (int)GetOrderStatus(order.Type);
            deliveryStatus.IsDelivery = order.Type switch
            {
                OpenDeliveryOrderType.DELIVERY => 1,  
                OpenDeliveryOrderType.TAKEOUT => 0,  
                OpenDeliveryOrderType.INDOOR => 2,
                _ => -1,
            };
            // The prefix is written even when PickupCode is null, leaving the label with nothing
            // after it.
            deliveryStatus.PlatformExtraInfo = $"Código de retirada: " + order.Delivery?.PickupCode;

            // >> Values
            deliveryStatus.SubtotalValue = order.Total?.ItemsPrice?.Value ?? 0;
            // OtherFees is recorded as the delivery fee. IsDeliveryTax is 1 only when that value
            // is positive, and a null comparison counts as false, giving 0.
            deliveryStatus.DeliveryTaxValue = order.Total?.OtherFees?.Value ?? 0;
            deliveryStatus.IsDeliveryTax = order.Total?.OtherFees?.Value > 0 ? 1 : 0;
            deliveryStatus.DiscountValue = order.Total?.Discount?.Value ?? 0;
            deliveryStatus.IsDiscountValue = deliveryStatus.DiscountValue > 0;
            deliveryStatus.AnnulmentValue = 0;
            // The total is taken as received and is not recomputed from subtotal, fee and
            // discount.
            deliveryStatus.TotalValue = order.Total?.OrderAmount?.Value ?? 0;

            // >> Exchange
            if (order.Payments?.Methods != null && order.Payments.Methods.Count > 0)
            {
                // Only the first CASH method counts for change. With ChangeFor 100 and Value
                // 72.50, ExchangeValue is 27.50.
                OpenDeliveryPaymentMethod payment = order.Payments.Methods.FirstOrDefault(p => p.Method == OpenDeliveryPaymentMethodEnum.CASH);
                if (payment?.ChangeFor.HasValue == true && payment.Value > decimal.Zero)
                {
                    deliveryStatus.ExchangeValue = payment.ChangeFor.Value - payment.Value;
                }
                else
                {
                    deliveryStatus.ExchangeValue = 0;
                }
            }
            else
            {
                deliveryStatus.ExchangeValue = 0;
            }

            // >> Payments
            if (order.Payments?.Methods != null && order.Payments.Methods.Count > 0)
            {
                // With no payment methods this is skipped, and the payment fields stay unset.
                FillOrderPayment(deliveryStatus, order.Payments.Methods, keetaConfig);
            }

            return deliveryStatus;
        }

        /// <summary>
        /// Tries the delivery estimate, the takeout time, the indoor time and the schedule start in
        /// that order. The first value that is not default wins and is converted to local time.
        /// Otherwise it falls back to CreatedAt plus 30 minutes.
        /// </summary>
        private static DateTime GetDeliveryDateTime(OpenDeliveryOrder order)
        {
            if (order.Delivery != null && order.Delivery.EstimatedDeliveryDateTime != default(DateTime))
                return order.Delivery.EstimatedDeliveryDateTime.ToLocalTime();

            if (order.Takeout != null && order.Takeout.TakeoutDateTime != default(DateTime))
                return order.Takeout.TakeoutDateTime.ToLocalTime();

            if (order.Indoor != null && order.Indoor.IndoorDateTime != default(DateTime))
                return order.Indoor.IndoorDateTime.ToLocalTime();

            if (order.Schedule != null && order.Schedule.ScheduledDateTimeStart != default(DateTime))
                return order.Schedule.ScheduledDateTimeStart.ToLocalTime();

            return order.CreatedAt.AddMinutes(30).ToLocalTime();
        }

        /// <summary>
        /// Builds three parallel lists with one entry per method, in input order, and joins them;
        /// two methods could give ids "3;5" and values "50.00;22.50". Any method that cannot be
        /// mapped aborts the whole order.
        /// </summary>
        private static void FillOrderPayment(DeliveryStatusBE deliveryStatus, List<OpenDeliveryPaymentMethod> keetaPayments, OpenDeliveryConfig keetaConfig)
        {
            if (deliveryStatus == null) throw new ArgumentNullException("deliveryStatus", "DeliveryStatusBE cannot be null.");
            if (keetaPayments == null || keetaPayments.Count == 0) throw new ArgumentNullException("keetaPayments", "KeetaPaymentMethods cannot be null or empty.");
            if (keetaConfig?.PaymentsMatch == null || keetaConfig.PaymentsMatch.Count == 0) throw new ArgumentNullException("PaymentsMatch", "PaymentsMatch cannot be empty.");
            if (GlobalVars.GlobalListPaymentType == null) throw new ArgumentNullException("GlobalListPaymentType", "GlobalListPaymentType cannot be null.");

            List<string> paymentIds = new List<string>();
            List<string> paymentValue = new List<string>();
            List<string> paymentLabel = new List<string>();


            foreach (var keetaPayment in keetaPayments)
            {
                var paymentId = GetPaymentId(keetaPayment, keetaConfig);
                // An id from the config that the POS does not list is treated like no match.
                if (paymentId > 0 && GlobalVars.GlobalListPaymentType.Exists(x => x.Id == paymentId) == false)
                {
                    paymentId = 0; // Payment ID not exists in POS
                }
                // GetPaymentId falls back to 1, so this throw is reached when the mapped id is 0,
                // either configured as 0 or reset above because the POS lacks it.
                if (paymentId == 0)
                {
                    throw new Exception($"Payment not found \"{keetaPayment.Method}\" \"{keetaPayment.Brand}\".");
                }

                // For cash with change, the value recorded is the amount tendered, not the amount
                // due: if 72.50 is due with ChangeFor 100, "100.00" is stored. The change itself
                // goes to ExchangeValue.
                decimal value = keetaPayment.Method == OpenDeliveryPaymentMethodEnum.CASH && keetaPayment.ChangeFor.HasValue ? keetaPayment.ChangeFor.Value : keetaPayment.Value;

                string method = keetaPayment.Method.ToString() ?? "";
                string brand = keetaPayment.Brand.ToString();
                string label = method;
                // The label is the method name, then the brand name unless it is OTHER, then a
                // suffix: one for cash, one for PIX, and the card suffix for every other method.
                if (keetaPayment.Brand != OpenDeliveryPaymentBrand.OTHER)
                {
                    label += $" {brand}";
                }
                if (keetaPayment.Method == OpenDeliveryPaymentMethodEnum.CASH)
                {
                    label += " (DINHEIRO)";
                }
                else if (keetaPayment.Method == OpenDeliveryPaymentMethodEnum.PIX)
                {
                    label += " (PIX)";
                }
                else
                {
                    label += " (CARTAO)";
                }

                paymentIds.Add(paymentId.ToString());
                // The F2 format with invariant culture keeps a dot as the decimal mark whatever
                // the machine culture, so the semicolon list stays parseable.
                paymentValue.Add(value.ToString("F2", CultureInfo.InvariantCulture));
                paymentLabel.Add(label);
            }

            deliveryStatus.PaymentTypeId = string.Join(";", paymentIds);
            deliveryStatus.PaymentTypeValue = string.Join(";", paymentValue);
            // The leading newline puts each label on its own line, including the first.
            deliveryStatus.PaymentObs = "\n" + string.Join("\n", paymentLabel);
        }

        /// <summary>
        /// Returns the PaymentId of the first config entry in the most specific tier that matches,
        /// or 1 when nothing matches or the inputs are null. The order of tiers matters: an entry
        /// with a blank brand is only used when no entry matches the exact brand.
        /// </summary>
        private static int GetPaymentId(OpenDeliveryPaymentMethod keetaPayment, OpenDeliveryConfig keetaConfig)
        {
            if (keetaPayment == null || keetaConfig?.PaymentsMatch == null) return 1;

            // The enum names are lowercased, but the comparisons below ignore case anyway. A null
            // PaymentType or PaymentMethod in a config entry would throw in the Equals calls,
            // except where IsNullOrEmpty is tested.
            string type = keetaPayment.Type.ToString().ToLowerInvariant();
            string method = keetaPayment.Method.ToString().ToLowerInvariant();
            string brand = keetaPayment.Brand.ToString().ToLowerInvariant();

            // 1. Busca pelo match perfeito (Tipo + Método + Bandeira)
            var matched = keetaConfig.PaymentsMatch.FirstOrDefault(x =>
                x.PaymentType.Equals(type, StringComparison.OrdinalIgnoreCase) &&
                x.PaymentMethod.Equals(method, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(x.PaymentBrand, brand, StringComparison.OrdinalIgnoreCase));
            if (matched != null) return matched.PaymentId;

            // 2. Busca ignorando a Bandeira (Apenas Tipo + Método)
            matched = keetaConfig.PaymentsMatch.FirstOrDefault(x =>
                x.PaymentType.Equals(type, StringComparison.OrdinalIgnoreCase) &&
                x.PaymentMethod.Equals(method, StringComparison.OrdinalIgnoreCase) &&
                string.IsNullOrEmpty(x.PaymentBrand));
            if (matched != null) return matched.PaymentId;

            // 3. Busca ignorando o Método (Apenas Tipo + Bandeira)
            matched = keetaConfig.PaymentsMatch.FirstOrDefault(x =>
                x.PaymentType.Equals(type, StringComparison.OrdinalIgnoreCase) &&
                string.IsNullOrEmpty(x.PaymentMethod) &&
                string.Equals(x.PaymentBrand, brand, StringComparison.OrdinalIgnoreCase));
            if (matched != null) return matched.PaymentId;

            // 4. Busca Genérica pelo Tipo puro (ex: 'ONLINE', 'OFFLINE')
            matched = keetaConfig.PaymentsMatch.FirstOrDefault(x =>
                x.PaymentType.Equals(type, StringComparison.OrdinalIgnoreCase) &&
                string.IsNullOrEmpty(x.PaymentMethod) &&
                string.IsNullOrEmpty(x.PaymentBrand));
            if (matched != null) return matched.PaymentId;

            // 5. BUSCA FALLBACK: Se for PIX, tenta achar na config de qualquer forma
            if (keetaPayment.Method == OpenDeliveryPaymentMethodEnum.PIX)
            {
                // This tier ignores type and brand and takes the first entry whose method is
                // "pix".
                matched = keetaConfig.PaymentsMatch.FirstOrDefault(x => x.PaymentMethod.Equals("pix", StringComparison.OrdinalIgnoreCase));
                if (matched != null) return matched.PaymentId;
            }

            // 6. SeU FALLBACK: Carteiras Digitais (Nubank Pay, Apple Pay, etc.)
            // Caso a configuração tenha algo como "wallet" ou "nubank" e o item fique em "OTHER"
            if (method.Contains("nubank") || method.Contains("nupay"))
            {
                matched = keetaConfig.PaymentsMatch.FirstOrDefault(x => x.PaymentMethod.Equals("nubank", StringComparison.OrdinalIgnoreCase) || x.PaymentMethod.Equals("nupay", StringComparison.OrdinalIgnoreCase));
                if (matched != null) return matched.PaymentId;
            }

            if (method.Contains("carteira") || method.Contains("wallet"))
            {
                matched = keetaConfig.PaymentsMatch.FirstOrDefault(x => x.PaymentMethod.Equals("wallet", StringComparison.OrdinalIgnoreCase) || x.PaymentMethod.Equals("carteira", StringComparison.OrdinalIgnoreCase));
                if (matched != null) return matched.PaymentId;
            }

            // FillOrderPayment still checks this default 1 against the POS payment types.
            return 1;
        }


        /// <summary>
        /// Maps only TAKEOUT to TakeAway; every other type, including ones added later, gives
        /// OnProduction.
        /// </summary>
        public static DeliveryOrderStatus GetOrderStatus(OpenDeliveryOrderType keetaOrderType)
        {
            return keetaOrderType switch
            {
                OpenDeliveryOrderType.TAKEOUT => DeliveryOrderStatus.TakeAway,
                _ => DeliveryOrderStatus.OnProduction,
            };
        }

        /// <summary>
        /// Removes each "~_" pair and every carriage return, turns line feeds into spaces and trims
        /// the ends, so "a\r\nb~_ " becomes "a b". A null observation throws.
        /// </summary>
        public static string CleanObservation(string observation)
        {
            return observation.Replace(@"~_", "").Replace("\r", "").Replace("\n", " ").Trim();
        }
    }
}
