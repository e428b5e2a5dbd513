/*
 * Converts an order received from the delivery platform into local records: a customer entity, a
 * delivery address, document body lines and a delivery status record with its payments.
 * GetDocumentBodies looks up each order item in GlobalVars.GlobalDictionaryItems by its external
 * code and builds one body line per item. It goes through ProcessSubItems and calls itself again
 * for sub-items, so each parent line is followed by its sub-lines. GetDeliveryStatus copies
 * customer, address and order fields, works out discounts from the order's benefits, and maps each
 * payment to a local payment type through the configured match list. Shared state is read from
 * GlobalVars and IniFile. For delivery orders, the address passed to GetDeliveryStatus must carry
 * a non-negative Id.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil;
using RalnoRa.Entities.IFood;
using RalnoRa.Utils;

namespace RalnoRa.Business.Brazil.IFood
{
    public static class IFoodHelper
    {
        /// <summary>
        /// Starts from the customer built by the overload below, then overwrites Country and every
        /// location field from the delivery address when one exists. Without an address, Country
        /// stays the client country code set by that overload. DeliveryRegionId is fixed at 1 here,
        /// just as in GetAddress.
        /// </summary>
        public static Entity GetCustomer(IFoodOrder order)
        {
            Entity customer = GetCustomer(order.Detail.Customer);
            if (order.Detail.DeliveryAddress != null)
            {
                customer.Country = order.Detail.DeliveryAddress.Country;
                customer.City = order.Detail.DeliveryAddress.City;
                // "XX" is stored as an empty state, and any other value is converted through
                // BrazilFiscalConfigBE.GetState. State must be non-null here, because Equals is
                // called on it.
                customer.State = order.Detail.DeliveryAddress.State.Equals("XX") ? string.Empty : BrazilFiscalConfigBE.GetState(order.Detail.DeliveryAddress.State);
                customer.PostalCode = order.Detail.DeliveryAddress.PostalCode;
                customer.Longitude = order.Detail.DeliveryAddress.Coordinates?.Longitude;
                customer.Latitude = order.Detail.DeliveryAddress.Coordinates?.Latitude;
                customer.PortNumber = order.Detail.DeliveryAddress.StreetNumber;
                customer.Address = order.Detail.DeliveryAddress.StreetName;
                customer.Neighborhood = order.Detail.DeliveryAddress.Neighborhood;
                customer.Complement = order.Detail.DeliveryAddress.Complement;
                customer.Reference = order.Detail.DeliveryAddress.Reference;
                customer.DeliveryRegionId = 1;
            }
            return customer;
        }

        /// <summary>
        /// The platform customer id, upper-cased, becomes CustomerCard. The single platform phone
        /// fills both Phone1 and MobilePhone1, and GetDeliveryStatus later reads MobilePhone1 as
        /// the customer phone.
        /// </summary>
        public static Entity GetCustomer(IFoodCustomer customer)
        {
            return new Entity
            {
                CustomerCard = customer.Id.ToUpper(),
                Name = customer.Name,
                Email1 = customer.Email,
                Phone1 = customer.Phone,
                MobilePhone1 = customer.Phone,
                Vat = customer.TaxPayerIdentificationNumber,
                Country = Localization.GetCountryCode(SolroMex.ClientCountryCode)
            };
        }

        /// <summary>
        /// The checks run in a set order. If a non-delivery order has no delivery address, the
        /// method returns null before Customer is checked, so a missing customer goes unnoticed in
        /// that case. A delivery order with no address throws.
        /// </summary>
        public static EntityAddress GetAddress(DbUniversal dbContext,IFoodOrder order)
        {
            if (order == null)
            {
                throw new ArgumentNullException("IFoodOrder cannot be null.");
            }
            if (order.Detail == null)
            {
                throw new ArgumentNullException("IFoodOrderDetail cannot be null.");
            }
            if (order.Detail.DeliveryAddress == null)
            {
                if (order.Detail.OrderType == IFoodOrderType.DELIVERY)
                {
                    throw new ArgumentNullException("IFoodDeliveryAddress cannot be null.");
                }
                else
                {
                    return null;
                }
            }
            if (order.Detail.Customer == null)
            {
                throw new ArgumentNullException("IFoodCustomer cannot be null.");
            }
    
            EntityAddress address = new EntityAddress
            {
                EntityKeyId = order.Detail.Customer.Id,
                Address = order.Detail.DeliveryAddress.StreetName,
                PortNumber = order.Detail.DeliveryAddress.StreetNumber,
                Neighborhood = order.Detail.DeliveryAddress.Neighborhood,
                Complement = order.Detail.DeliveryAddress.Complement,
                City = order.Detail.DeliveryAddress.City,
            };

            address.State = order.Detail.DeliveryAddress.State.Equals("XX") ? string.Empty : BrazilFiscalConfigBE.GetState(order.Detail.DeliveryAddress.State);
            address.Country = order.Detail.DeliveryAddress.Country;
            address.PostalCode = order.Detail.DeliveryAddress.PostalCode;
            address.Reference = order.Detail.DeliveryAddress.Reference;
            address.DeliveryRegionId = 1;

            // The address type comes from delivery configuration 1. A configured value of -1 falls
            // back to 99.
            DeliveryProvider deliveryProvider = new DeliveryProvider(dbContext);
            DeliveryConfigBE deliveryConfig = deliveryProvider.DeliveryConfigSelect(1);

            address.AddressType = deliveryConfig.IdAddressType != -1 ? deliveryConfig.IdAddressType : 99;
            address.Latitude = order.Detail.DeliveryAddress.Coordinates?.Latitude;
            address.Longitude = order.Detail.DeliveryAddress.Coordinates?.Longitude;
            return address;
        }

        /// <summary>
        /// Throws if the item list or the global item dictionary is null. Top-level callers
        /// normally pass ignoreEmptyList false, so an order that yields no lines fails. Recursive
        /// calls for sub-items pass true, because an empty sub-list is acceptable there.
        /// </summary>
        public static List<DocumentBodyBE> GetDocumentBodies(DbUniversal dbContext,IFoodOrder ifoodOrder, List<IFoodOrderItem> ifoodItems,int tableNumber, bool ignoreEmptyList)
        {
            if (ifoodItems == null)
            {
                throw new ArgumentNullException("detail cannot be null.");
            }

            if (GlobalVars.GlobalDictionaryItems == null)
            {
                throw new NullReferenceException("GlobalDictionaryItems cannot be null.");
            }

            var bodyList = new List<DocumentBodyBE>();
            var virtualItems = new Dictionary<int, int>();

            DocumentBodyBO bodyBO = new DocumentBodyBO(dbContext);
            SaleZoneAreaObjectProvider saleZoneProvider = new SaleZoneAreaObjectProvider(dbContext);

            for (int i = 0; i < ifoodItems.Count; i++)
            {
                IFoodOrderItem ifoodItem = ifoodItems[i];
                // Throws when the item has no external code, is not in the dictionary, or is
                // discontinued. One bad item aborts the whole list.
                ItemBE itemBE = GetItemFromExternalCode(ifoodItem);

                DocumentBodyBE bodyBE = bodyBO.GetDocumentBody(tableNumber, itemBE, ifoodItem.Quantity, ifoodItem.RetailPrice, GlobalVars.GlobalEmployeeNumber);

                // Normal components get a unique sort level from the temp tables. Virtual
                // components get one through the true flag and are marked virtual. Every other
                // item type keeps the sort level from GetDocumentBody and gets PaymentType 1.
                switch (itemBE.ItemType)
                {
                    case (int)ItemTypeEnum.NormalComponent:
                        bodyBE.SortLevel = saleZoneProvider.EnsureUniqueSortLevelInTempTables(false);
                        break;
                    case (int)ItemTypeEnum.VirtualComponent:
                        bodyBE.SortLevel = saleZoneProvider.EnsureUniqueSortLevelInTempTables(true);
                        bodyBE.ItemType = (int)ItemTypeEnum.VirtualComponent;
                        virtualItems.Add(i, bodyBE.SortLevel);
                        break;
                    default:
                        bodyBE.PaymentType = 1;
                        break;
                }
                bodyBE.OriginalRetailPrice = ifoodItem.RetailPrice;
                bodyBE.Observation = StringUtils.RemoveAllEmoji(ifoodItem.Observations);
                // The percentage is stored as text with six decimals in invariant culture, so 12.5
                // becomes "12.500000".
                bodyBE.Discount = GetItemDiscountPercentage(ifoodOrder, ifoodItem).ToString("N6", CultureInfo.InvariantCulture);
                bodyBE.Bar = IniFile.TerminalConfiguration.Bar;
                bodyList.Add(bodyBE);

                // Sub-lines are appended right after their parent, which keeps each parent and its
                // components next to each other in bodyList.
                if (ifoodItem.SubItems != null && ifoodItem.SubItems.Count > 0)
                {
                    bodyList.AddRange(ProcessSubItems(bodyBO, bodyBE, ifoodOrder, ifoodItem, tableNumber));
                }
            }
            // Runs once over this call's full list, parents and sub-lines alike. Inside the
            // recursion it also runs on each sub-list before that sub-list is returned.
            bodyBO.ProcessPizzaDocumentBodys(bodyList);

            if (bodyList.Count == 0 && ignoreEmptyList == false)
            {
                throw new Exception("Fail to build a body list");
            }

            return bodyList;
        }

        private static ItemBE GetItemFromExternalCode(IFoodOrderItem ifoodItem)
        {
            if (string.IsNullOrEmpty(ifoodItem.ExternalCode))
            {
                throw new ArgumentNullException(ifoodItem.ExternalCode, "Há itens sem ID externo, " +
                    "Dê um duplo clique no item para vinculá-lo temporariamente ao seu correspondente no sistema e continuar com o aceite do pedido");
            }

            // TryGetValue leaves itemBE null on a miss, and the next check turns that into an
            // error telling the user to link the item by double-click.
            GlobalVars.GlobalDictionaryItems.TryGetValue(ifoodItem.ExternalCode, out ItemBE itemBE);

            if (itemBE == null)
            {
                throw new ArgumentNullException($"O item \"{ifoodItem.Name}\" não pode ser encontrado pelo seu ID externo. " +
                    $"Dê um duplo clique no item para vinculá-lo temporariamente ao seu correspondente no sistema e continuar o aceite do pedido");
            }

            if (itemBE.Discontinued)
            {
                throw new Exception($"Product \"{ifoodItem.Name} {itemBE.Description}\" is discontinued.");
            }

            return itemBE;
        }

        /// <summary>
        /// Recurses through GetDocumentBodies on the same database context, with ignoreEmptyList
        /// true. documentBodyBO.ProcessSubItems then ties the new sub-lines to the parent body
        /// before they are returned for appending.
        /// </summary>
        private static List<DocumentBodyBE> ProcessSubItems(DocumentBodyBO documentBodyBO, DocumentBodyBE body, IFoodOrder ifoodOrder, IFoodOrderItem ifoodItem, int tableNumber)
        {
            List<DocumentBodyBE> subItems = GetDocumentBodies(documentBodyBO.CurrentDb,ifoodOrder, ifoodItem.SubItems, tableNumber, ignoreEmptyList: true);
            documentBodyBO.ProcessSubItems(subItems, body);
            return subItems;
        }

        /// <summary>
        /// Validates in order: order, detail, customer, then address (only for delivery). Employee
        /// and order.Detail.Customer are used without checks, so both must be non-null. Payments
        /// must also be non-null, because it is enumerated for ExchangeValue before
        /// FillOrderPayment checks it.
        /// </summary>
        public static DeliveryStatusBE GetDeliveryStatus(IFoodOrder order, Entity customer, EntityAddress address, UserBE employee,int tableNumber, int deliveryOrder, IFoodConfig ifoodConfig)
        {
            if (order == null)
            {
                throw new ArgumentNullException("IFoodOrder cannot be null.");
            }
            if (order.Detail == null)
            {
                throw new ArgumentNullException("IFoodOrderDetail cannot be null.");
            }
            if (customer == null)
            {
                throw new ArgumentNullException("Customer cannot be null.");
            }
            if (address == null && order.Detail.OrderType == IFoodOrderType.DELIVERY)
            {
                throw new ArgumentNullException("Address cannot be null.");
            }

            DeliveryStatusBE deliveryStatusBE = new DeliveryStatusBE("IFood", "IFood");

            deliveryStatusBE.TerminalId = IniFile.Terminal;
            deliveryStatusBE.BoardNumber = tableNumber;
            deliveryStatusBE.DocOrderNumber = deliveryOrder;
            deliveryStatusBE.CustomerPhone = customer.MobilePhone1;
            deliveryStatusBE.CustomerKeyId = customer.KeyId;
            deliveryStatusBE.CustomerVat = customer.Vat;
            deliveryStatusBE.IsCustomerVat = 1;
            deliveryStatusBE.CustomerName = customer.Name;
            if (order.Detail.OrderType == IFoodOrderType.DELIVERY)
            {
                // A delivery address must carry a non-negative Id by this point, so a negative Id
                // throws rather than storing a link to no address.
                if (address != null && address.Id < 0)
                {
                    throw new ArgumentException($"Address Id is not correctly defined \"{address.Id}\".");
                }
                deliveryStatusBE.CustomerAddressId = address.Id;
                deliveryStatusBE.CustomerAddress = address.Address;
            }
            deliveryStatusBE.CustomerObs = customer.Obs;
            // Takeout maps to TakeAway. Delivery, indoor and every other type start as
            // OnProduction.
            deliveryStatusBE.DeliveryStatus = (int)GetDeliveryOrderStatus(order.Detail.OrderType);
            // Delivery maps to 1, takeout to 0, indoor to 2, and any other type to -1.
            deliveryStatusBE.IsDelivery = order.Detail.OrderType switch
            {
                IFoodOrderType.DELIVERY => 1,
                IFoodOrderType.TAKEOUT => 0,
                IFoodOrderType.INDOOR => 2,
                _ => -1,
            };
            deliveryStatusBE.EmployeeId = employee.Id;
            deliveryStatusBE.EmployeeName = employee.Name;
            deliveryStatusBE.OrderDate = order.CreatedAt;
            deliveryStatusBE.SessionDate = GlobalVars.SessionDate;
            deliveryStatusBE.DeliveryDate = order.Detail.DeliveryDateTime;
            // Whole minutes between creation and delivery, truncated toward zero. Created 12:00:00
            // with delivery at 12:45:40 gives 45.
            deliveryStatusBE.DeliveryTime = (int)order.Detail.DeliveryDateTime.Subtract(order.CreatedAt).TotalMinutes;
            deliveryStatusBE.ExternalOrderDisplayId = order.Detail.Reference;
            deliveryStatusBE.ExternalOrderCorrelationId = order.Id;
            // Only the codes that are present and non-empty are kept, each with its label, joined
            // by newlines. With just pickup code 1234, the result is "Código de Coleta: 1234".
            IEnumerable<string> platformExtraInfo = new KeyValuePair<string, string>[] {
                new KeyValuePair<string, string>("Código de Coleta: ", order.Detail.ApiDelivery?.pickupCode),
                new KeyValuePair<string, string>("Código de Localização: ", order.Detail.Customer.ApiPhone?.Localizer)
            }.Where(x => x.Value?.Length > 0).Select(x => x.Key + x.Value);
            deliveryStatusBE.PlatformExtraInfo = string.Join("\n", platformExtraInfo);
            deliveryStatusBE.SubtotalValue = order.Detail.SubTotal;
            // Additional fees count as delivery tax. IsDeliveryTax is 1 when either fee is
            // positive.
            deliveryStatusBE.DeliveryTaxValue = order.Detail.DeliveryFee + order.Detail.AdditionalFee;
            deliveryStatusBE.IsDeliveryTax = (order.Detail.DeliveryFee > 0 || order.Detail.AdditionalFee > 0) ? 1 : 0;
            // Must run after DeliveryTaxValue is set, because GetDiscountValue caps the fee
            // discount at that value.
            deliveryStatusBE.DiscountValue = GetDiscountValue(order, deliveryStatusBE);
            deliveryStatusBE.LineDiscountsValue = GetTotalLineDiscountValue(order);
            deliveryStatusBE.IsDiscountValue = deliveryStatusBE.DiscountValue > 0;
            deliveryStatusBE.AnnulmentValue = 0;
            deliveryStatusBE.TotalValue = order.Detail.TotalPrice;
            // Change owed is the sum over cash payments of ChangeFor minus Value; e.g. ChangeFor
            // 100 and Value 73.50 gives 26.50. A cash payment with ChangeFor 0 adds nothing.
            deliveryStatusBE.ExchangeValue = order.Detail.Payments.Where(x => x.Cash != null).Sum(x => x.ChangeFor > 0 ? x.ChangeFor - x.Value : 0);
            // Fills PaymentTypeId, PaymentTypeValue and PaymentObs, and throws if any payment has
            // no local match.
            FillOrderPayment(deliveryStatusBE, order.Detail.Payments, ifoodConfig);
            return deliveryStatusBE;
        }

        /// <summary>
        /// Adds all CART benefits to the DELIVERY_FEE benefits, with the fee part capped at the
        /// delivery tax already stored. Cart 5, fee discount 8 and delivery tax 6 give 5 + 6 = 11.
        /// Null benefits give 0.
        /// </summary>
        private static decimal GetDiscountValue(IFoodOrder order, DeliveryStatusBE deliveryStatus)
        {
            decimal discountValue = 0;

            List<IFoodOrderDetail.IFoodApiBenefit> benefits = order.Detail.Benefits;

            if (benefits == null) return 0;

            decimal discountCart = benefits.Where(x => x.TargetType == IFoodApiBenefitType.CART).Sum(x => x.value);
            decimal deliveryFeeDiscount = benefits.Where(x => x.TargetType == IFoodApiBenefitType.DELIVERY_FEE).Sum(x => x.value);

            // desconto no CART && DESCONTO NO FRETE
            discountValue += discountCart + (deliveryFeeDiscount > deliveryStatus.DeliveryTaxValue ? deliveryStatus.DeliveryTaxValue : deliveryFeeDiscount);

            return discountValue;
        }

        /// <summary>
        /// Totals every item-targeted benefit in the order, whichever item it points at.
        /// </summary>
        private static decimal GetTotalLineDiscountValue(IFoodOrder order)
        {
            var itemBenefits = GetItemBenefits(order);

            if (!itemBenefits.Any()) return 0;

            return itemBenefits.Sum(x => x.value);
        }

        /// <summary>
        /// Adds the benefits whose targetId equals the item's Index as text and divides by the
        /// item's TotalPrice. A discount of 3 on a total of 12 gives 25. When the discount is
        /// positive and TotalPrice is 0, decimal division throws. Sub-items get their percentage
        /// the same way through the recursion.
        /// </summary>
        private static decimal GetItemDiscountPercentage(IFoodOrder order, IFoodOrderItem ifoodItem)
        {
            decimal discount = 0m;

            var itemBenefits = GetItemBenefits(order);
            if (!itemBenefits.Any()) return 0;

            var iFoodItemBenefits = itemBenefits.Where(x => x.targetId == ifoodItem.Index.ToString());
            decimal itemDiscountValue = iFoodItemBenefits.Sum(x => x.value);
            if (itemDiscountValue > 0)
            {
                discount = (itemDiscountValue / ifoodItem.TotalPrice) * 100;
            }
            return discount;
        }

        /// <summary>
        /// Null benefit entries are skipped. Only ITEM and ITEM_CUSTOMER targets count as line
        /// discounts.
        /// </summary>
        private static IEnumerable<IFoodOrderDetail.IFoodApiBenefit> GetItemBenefits(IFoodOrder order)
        {
            var benefits = order.Detail.Benefits;

            if (benefits == null)
            {
                return Array.Empty<IFoodOrderDetail.IFoodApiBenefit>();
            }

            return benefits.Where(x => x != null && 
                (x.TargetType == IFoodApiBenefitType.ITEM_CUSTOMER || x.TargetType == IFoodApiBenefitType.ITEM));
        }

        private static void FillOrderPayment(DeliveryStatusBE deliveryStatus, List<IFoodPayment> ifoodPayments,IFoodConfig ifoodConfig)
        {
            if (deliveryStatus == null)
            {
                throw new ArgumentNullException("DeliveryStatusBE cannot be null.");
            }
            if (ifoodPayments == null)
            {
                throw new ArgumentNullException("IFoodPayment cannot be null.");
            }
            // A null or empty match list throws even before any payment is examined.
            if (ifoodConfig == null || ifoodConfig.PaymentsMatch == null || ifoodConfig.PaymentsMatch.Count <= 0)
            {
                throw new ArgumentNullException("PaymentMatchs cannot be empty.");
            }
            if (GlobalVars.GlobalListPaymentType == null)
            {
                throw new ArgumentNullException("GlobalListPaymentType cannot be null.");
            }

            var paymentIds = new List<int>();

            // Each id must be positive and present in GlobalListPaymentType. Otherwise it is reset
            // to 0 and the order fails, with the payment's type, code and brand in the message.
            foreach (var payment in ifoodPayments)
            {
                int paymentId = GetPaymentId(payment, ifoodConfig);
                if (paymentId > 0)
                {
                    if (!GlobalVars.GlobalListPaymentType.Exists(x => x.Id == paymentId))
                    {
                        paymentId = 0;
                    }
                }
                if (paymentId == 0)
                {
                    throw new Exception($"Payment not found \"{payment.Type}\" \"{payment.ExternalCode}\" \"{payment.Card?.brand}\".");
                }
                paymentIds.Add(paymentId);
            }

            // Ids and values are joined with ";" in payment order, so the same positions belong
            // together. Each value uses ChangeFor when it is positive, which is the cash handed
            // over. A card at 50 plus cash of 23.50 with ChangeFor 30 gives "50;30", with decimals
            // formatted in the current culture.
            deliveryStatus.PaymentTypeId = string.Join(";", paymentIds);
            deliveryStatus.PaymentTypeValue = string.Join(";", ifoodPayments.Select(x => x.ChangeFor > 0 ? x.ChangeFor : x.Value));
            // Starts with a newline and adds one line per payment, marked PAGO or NAO PAGO from
            // Prepaid.
            deliveryStatus.PaymentObs = "\n" + string.Join("\n", ifoodPayments.Select(x => $"{x.Type} {x.ExternalCode} {x.Issuer}: {(x.Prepaid ? "PAGO" : "NAO PAGO")}"));

        }


        private static DeliveryOrderStatus GetDeliveryOrderStatus(IFoodOrderType ifoodOrderType)
        {
            if (ifoodOrderType == IFoodOrderType.TAKEOUT)
            {
                return DeliveryOrderStatus.TakeAway;
            }
            else
            {
                return DeliveryOrderStatus.OnProduction;
            }
        }

        /// <summary>
        /// Returns the PaymentId of the first configured match, or 0 when none matches, which makes
        /// FillOrderPayment throw. A card payment that matches nothing can still match through the
        /// cash branch if Cash is also set.
        /// </summary>
        private static int GetPaymentId(IFoodPayment ifoodPayment,IFoodConfig ifoodConfig)
        {
            if (ifoodPayment.Card != null)
            {
                string cardBrand = ifoodPayment.Card.brand;

                // a ordem de prioridade de validação é a ordem dos if's abaixo
                var match = ifoodConfig.PaymentsMatch.FirstOrDefault(x => x.IFoodPaymentType.Equals(ifoodPayment.Type) && x.IFoodPaymentMethod.Equals(ifoodPayment.ExternalCode) && x.IFoodPaymentBrand.Equals(cardBrand));
                if (match != null) return match.PaymentId;

                // Second try: same type and method with an empty brand, so the rule covers every
                // brand of that method.
                match = ifoodConfig.PaymentsMatch.FirstOrDefault(x => x.IFoodPaymentType.Equals(ifoodPayment.Type) && x.IFoodPaymentMethod.Equals(ifoodPayment.ExternalCode) && x.IFoodPaymentBrand.Equals(string.Empty));
                if (match != null) return match.PaymentId;

                // Third try: same type, empty method and null brand. The fourth try below drops
                // the brand condition and accepts any brand with an empty method.
                match = ifoodConfig.PaymentsMatch.FirstOrDefault(x => x.IFoodPaymentType.Equals(ifoodPayment.Type) && x.IFoodPaymentMethod.Equals(string.Empty) && x.IFoodPaymentBrand == null);
                if (match != null) return match.PaymentId;

                match = ifoodConfig.PaymentsMatch.FirstOrDefault(x => x.IFoodPaymentType.Equals(ifoodPayment.Type) && x.IFoodPaymentMethod.Equals(string.Empty));
                if (match != null) return match.PaymentId;
            }
            // Cash needs the Cash object, type OFFLINE and code CASH together.
            if (ifoodPayment.Cash != null && "OFFLINE".Equals(ifoodPayment.Type) && "CASH".Equals(ifoodPayment.ExternalCode))
            {
                // A cash rule with a blank or null brand is preferred. Failing that, any
                // OFFLINE/CASH rule is taken.
                var match = ifoodConfig.PaymentsMatch.FirstOrDefault(x => 
                    x.IFoodPaymentType.Equals("OFFLINE")  && x.IFoodPaymentMethod.Equals("CASH") && string.IsNullOrWhiteSpace(x.IFoodPaymentBrand));
                if (match != null) return match.PaymentId;

                match = ifoodConfig.PaymentsMatch.FirstOrDefault(x =>
                    x.IFoodPaymentType.Equals("OFFLINE") && x.IFoodPaymentMethod.Equals("CASH"));
                if (match != null) return match.PaymentId;
            }

            return 0;
        }
    }
}
