/*
 * Turns an AnotaAi order into local records: a customer Entity, an EntityAddress, a flat list of
 * document body lines and a DeliveryStatusBE header. Body lines are built recursively: sub-items
 * are first regrouped under their direct parent, each item is looked up by external id in
 * GlobalVars.GlobalDictionaryItems, and each parent body is followed at once by the bodies of its
 * sub-items. The header step maps every order payment to a local payment type through the
 * configured matches, with fallbacks. All of it relies on shared global state: GlobalVars lists,
 * dictionaries, session date and employee number, and the IniFile terminal settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil;
using RalnoRa.Entities.Brazil.AnotaAi;
using RalnoRa.Utils;
using RalnoRa.Utils.Brazil;
using System.Net.Http;
using RalnoRa.Business.Brazil.AnotaAi;

namespace RalnoRa.Business.Brazil.AnotaAI
{
    public static class AnotaAiHelper
    {

        #region Pedido Local
        /// <summary>
        /// Starts from GetCustomer and overlays the delivery address; with no delivery address only
        /// id, name and phones are filled. Missing coordinates leave latitude and longitude null,
        /// and the delivery region is fixed at 1.
        /// </summary>
        public static Entity GetCustomerWithAdress(AnotaAiOrder order)
        {
            var customer = GetCustomer(order.Detail.Customer);

            if (order.Detail.DeliveryAddress == null) { return customer;}
            customer.Country = order.Detail.DeliveryAddress.Country;
            customer.City = order.Detail.DeliveryAddress.City;
            customer.State = BrazilFiscalConfigBE.GetState(order.Detail.DeliveryAddress.State);
            customer.PostalCode = order.Detail.DeliveryAddress.PostalCode;
            customer.Longitude = order.Detail.DeliveryAddress.Coordinates?.Longitude ;
            customer.Latitude = order.Detail.DeliveryAddress.Coordinates?.Latitude;
            customer.PortNumber = order.Detail.DeliveryAddress.StreetNumber;
            customer.Address = order.Detail.DeliveryAddress.StreetName;
            customer.Neighborhood = order.Detail.DeliveryAddress.Neighborhood;
            customer.Complement = order.Detail.DeliveryAddress.Complement;
            customer.Reference = order.Detail.DeliveryAddress.Reference;
            customer.DeliveryRegionId = 1;
            return customer;
        }
        /// <summary>
        /// CustomerCard is the upper-cased AnotaAi customer id, and a null id stays null. The
        /// single phone number fills both Phone1 and MobilePhone1.
        /// </summary>
        public static Entity GetCustomer(AnotaAiCustomer customer)
        {
            return new Entity
            {
                CustomerCard = customer.Id?.ToUpper(),
                Name = customer.Name,
                Phone1 = customer.Phone,
                MobilePhone1 = customer.Phone
            };
        }
        /// <summary>
        /// Returns null for a non-delivery order without an address, and throws only when a
        /// DELIVERY order lacks one. The address type comes from delivery config 1.
        /// </summary>
        public static EntityAddress GetAddress(DbUniversal dbContext, AnotaAiOrder order)
        {
            if (order == null) { throw new ArgumentNullException("AnotaAiOrder cannot be null."); }
            if (order.Detail.DeliveryAddress == null)
            {
                if (order.Detail.Type == AnotaAiDeliveryType.DELIVERY)
                {
                    throw new ArgumentNullException("AnotaAiDeliveyAddress cannot be null.");
                }
                return null;
            }
            // The customer is checked only after the address test, so a pickup order with neither
            // address nor customer returns null without throwing.
            if (order.Detail.Customer == null) { throw new ArgumentNullException("AnotaAiCustomer cannot be null."); }
            var address = new EntityAddress
            {
                EntityKeyId = order.Detail.Customer.Id,
                Address = order.Detail.DeliveryAddress.StreetName,
                PortNumber = order.Detail.DeliveryAddress.StreetNumber,
                Neighborhood = order.Detail.DeliveryAddress.Neighborhood,
                Complement = order.Detail.DeliveryAddress.Complement,
                City = order.Detail.DeliveryAddress.City,
                State = BrazilFiscalConfigBE.GetState(order.Detail.DeliveryAddress.State),
                Country = order.Detail.DeliveryAddress.Country,
                PostalCode = order.Detail.DeliveryAddress.PostalCode,
                Reference = order.Detail.DeliveryAddress.Reference,
                DeliveryRegionId = 1
            };

            var deliveryProvider = new DeliveryProvider(dbContext);
            var deliveryConfig = deliveryProvider.DeliveryConfigSelect(1);
            // A config value of -1 means unset and maps to 99, so -1 gives 99 while 3 stays 3.
            address.AddressType = deliveryConfig.IdAddressType != -1 ? deliveryConfig.IdAddressType : 99;
            address.Latitude = order.Detail.DeliveryAddress.Coordinates?.Latitude;
            address.Longitude = order.Detail.DeliveryAddress.Coordinates?.Longitude;

            return address;
        }
        /// <summary>
        /// Produces a depth-first flat list in which each item's body is followed by its sub-items'
        /// bodies. It mutates the incoming items: it reorders sub-items and zeroes pizza sub-item
        /// prices. Top-level callers pass ignoreEmptyList false, so an empty result throws, while
        /// the recursive sub-item calls pass true.
        /// </summary>
        public static List<DocumentBodyBE> GetDeliveryBodys(DbUniversal dbContext, List<AnotaAiOrderItem> anotaAiItens, int tableNumber, bool ignoreEmptyList)
        {
            if (anotaAiItens == null) { throw new ArgumentNullException("Itens cannot be empty."); }

            if (GlobalVars.GlobalDictionaryItems == null) { throw new NullReferenceException("GlobalDictionaryItems cannot be null."); }

            var deliveryBodyItems = new List<DocumentBodyBE>();

            //contem o id do item pizza e sort level do item pizza
            Dictionary<int, int> dictItemPizza = new Dictionary<int, int>();

            var bodyBO = new DocumentBodyBO(dbContext);
            // This must run before the loop so each item's SubItems holds only its direct
            // children; otherwise deeper entries would be emitted as direct children of the top
            // item.
            ReorderSubItems(anotaAiItens);
            for (int i = 0; i < anotaAiItens.Count; i++)
            {
                var anotaAiItem = anotaAiItens[i];
                var item = GetItemFromExternalId(anotaAiItem);
                var itemBody = bodyBO.GetDocumentBody(tableNumber, item, anotaAiItem.Quantity, anotaAiItem.Price, GlobalVars.GlobalEmployeeNumber);
                var provider = new SaleZoneAreaObjectProvider(dbContext);
                // Combo and pizza bodies get a sort level from EnsureUniqueSortLevelInTempTables,
                // with the flag true only for pizza. Every other item type gets PaymentType 1
                // instead.
                switch (item.ItemType)
                {
                    case (short)ItemTypeExtendedSectionType.Combo: // Combo
                        itemBody.SortLevel = provider.EnsureUniqueSortLevelInTempTables(false);
                        break;
                    case (short)ItemTypeExtendedSectionType.Pizza: // Pizza
                        itemBody.SortLevel = provider.EnsureUniqueSortLevelInTempTables(true);
                        itemBody.ItemType = (short)ItemTypeExtendedSectionType.Pizza;
                        dictItemPizza.Add(i, itemBody.SortLevel);
                        break;
                    default:
                        itemBody.PaymentType = 1;
                        break;
                }
                // This is the order's unit price; for pizzas it is overwritten below by the item
                // total.
                itemBody.OriginalRetailPrice = anotaAiItem.Price;
                itemBody.Observation = StringUtils.RemoveAllEmoji(anotaAiItem.Observation);
                itemBody.Bar = IniFile.TerminalConfiguration.Bar;
                // The sub-item prices are zeroed before ProcessSubItems builds their bodies, so
                // the pizza total is carried only by the parent line. For example, a pizza with
                // Total 45 and two halves priced 20 and 25 gives a parent line at 45 and half
                // lines at 0.
                if (item.ItemType == (short)ItemTypeExtendedSectionType.Pizza)
                {
                    ClearPricePizzaSubItems(anotaAiItem);
                    // needed for pizzas, otherwise the price will be zero (since the sub items doesn't have price)
                    itemBody.RetailPrice = anotaAiItem.Total;
                    itemBody.OriginalRetailPrice = anotaAiItem.Total;
                }

                deliveryBodyItems.Add(itemBody);
                // Sub-item bodies are appended straight after their parent, which keeps each
                // parent and its children adjacent in the list.
                if (anotaAiItem.SubItems != null && anotaAiItem.SubItems.Count > 0)
                {
                    deliveryBodyItems.AddRange(ProcessSubItems(bodyBO, itemBody, anotaAiItem, tableNumber));
                }
            }
            if (deliveryBodyItems.Count == 0 && !ignoreEmptyList)
            {
                throw new Exception("Fail to build a body list");
            }
            return deliveryBodyItems;
        }
        /// <summary>
        /// Fails in three ways: the external id is empty, it is absent from the global item
        /// dictionary, or the item is discontinued. The first two messages ask the user to link the
        /// item manually before accepting the order.
        /// </summary>
        private static ItemBE GetItemFromExternalId(AnotaAiOrderItem anotaAiItem)
        {
            // if it's not registered as a valid product
            if (string.IsNullOrEmpty(anotaAiItem.ExternalId))
            {
                throw new ArgumentNullException(anotaAiItem.ExternalId, "Há itens sem ID externo, Dê um duplo clique no item para vinculá-lo temporariamente ao seu correspondente no sistema e continuar com o aceite do pedido");
            }



            // TryGetValue leaves item null for an unknown key, and the next check turns that into
            // an exception. A null key cannot reach here because empty ids were rejected above.
            RalnoRa.Utils.GlobalVars.GlobalDictionaryItems.TryGetValue(anotaAiItem.ExternalId, out ItemBE item);
            if (item == null)
            {
                throw new ArgumentNullException($"O item \"{anotaAiItem.Name}\" não pode ser encontrado pelo seu ID externo. Dê um duplo clique no item para vinculá-lo temporariamente ao seu correspondente no sistema e continuar o aceite do pedido");
            }
            if (item.Discontinued)
            {
                throw new Exception($"Product \"{anotaAiItem.ExternalId} {item.Description}\" is discontinued.");
            }
            return item;
        }
        /// <summary>
        /// AnotaAi sends nested sub-items flattened into the top item's list, with IdParent naming
        /// the real parent. For each top item, entries whose parent is not that item are set aside
        /// and then attached to the direct child whose ID matches. For example, pizza 10 with [A(ID
        /// 11, parent 10), B(parent 11)] becomes [A] and A gains B. Entries whose parent is no
        /// direct child are discarded at this level.
        /// </summary>
        private static void ReorderSubItems(List<AnotaAiOrderItem> items)
        {
            var interationGroup = new List<AnotaAiOrderItem>();
            foreach (var item in items)
            {
                // The buffer is reused for each item, so it must be cleared; otherwise one item's
                // leftovers would be attached to the next item's children.
                interationGroup.Clear();
                if (item.SubItems == null) { continue; }
                // The set-aside entries must be copied before RemoveAll drops them from SubItems.
                interationGroup.AddRange(item.SubItems.Where(x => x.IdParent != item.ID));
                item.SubItems.RemoveAll(x => x.IdParent != item.ID);
                foreach (var subItem in item.SubItems)
                {
                    if (subItem.SubItems == null) { subItem.SubItems = new List<AnotaAiOrderItem>(); }
                    subItem.SubItems.AddRange(interationGroup.Where(x => x.IdParent == subItem.ID));
                }
            }
        }
        /// <summary>
        /// Recursively zeroes the Price of every descendant, depth-first, but not the item's own
        /// price. A null item or a null SubItems list ends the recursion.
        /// </summary>
        private static void ClearPricePizzaSubItems(AnotaAiOrderItem item)
        {
            if (item?.SubItems == null) { return; }
            foreach (var subItem in item.SubItems)
            {
                ClearPricePizzaSubItems(subItem);
                subItem.Price = 0;
            }
        }
        /// <summary>
        /// Builds the sub-item bodies through the same recursive method on the BO's database
        /// context, with empty results allowed. It then lets DocumentBodyBO link them to the parent
        /// body before returning them for appending.
        /// </summary>
        private static List<DocumentBodyBE> ProcessSubItems(DocumentBodyBO documentBodyBO, DocumentBodyBE body, AnotaAiOrderItem anotaAiItem, int tableNumber)
        {
            var subItemBody = GetDeliveryBodys(documentBodyBO.CurrentDb, anotaAiItem.SubItems, tableNumber, true);
            documentBodyBO.ProcessSubItems(subItemBody, body);
            return subItemBody;
        }

        //STATIC
        public static DeliveryStatusBE GetDeliveryStatus(
            AnotaAiOrder order,
            AnotaAiConfig anotaAiConfig,
            Entity customer,
            EntityAddress address,
            UserBE employee,
            int tableNumber,
            int deliveryOrder
            )
        {
            // Builds the delivery header from the order, the already saved customer and address,
            // the employee, and the table and order numbers. Payments are filled before the
            // totals, and FillOrderPayment throws when there are no payments.
            if (order == null) { throw new ArgumentNullException("AnotaAiOrderDetails cannot be null."); }
            if (customer == null) { throw new ArgumentNullException("Customer cannot be null."); }
            // An address is required only for DELIVERY orders; pickup and local orders may pass
            // null.
            if (address == null && order.Detail.Type == AnotaAiDeliveryType.DELIVERY)
            {
                throw new ArgumentNullException("Address cannot be null.");
            }
            var deliveryStatus = new DeliveryStatusBE("AnotaAi", "AnotaAi")
            {
                TerminalId = IniFile.Terminal,
                BoardNumber = tableNumber,
                DocOrderNumber = deliveryOrder,
                CustomerPhone = customer.MobilePhone1,
                CustomerKeyId = customer.KeyId,
                IsCustomerVat = (sbyte)0,
                CustomerName = customer.Name
            };
            if (order.Detail.Type == AnotaAiDeliveryType.DELIVERY)
            {
                // A negative id means the address was not stored correctly, so it is rejected. A
                // null address still gives id 0 here.
                if (address != null && address.Id < 0) { throw new ArgumentException($"Address Id is not correctly defined \"{address.Id}\"."); }
                deliveryStatus.CustomerAddressId = address?.Id ?? 0;
                // For example, Address "Rua A", PortNumber "12" and Neighborhood "Centro" give
                // "Rua A, 12 - Centro".
                deliveryStatus.CustomerAddress = address?.Address + ", " + address?.PortNumber + " - " + address.Neighborhood;
            }
            deliveryStatus.CustomerObs = customer.Obs;
            deliveryStatus.DeliveryTaxValue = order.Detail.DeliveryFee;
            // The flag is 1 only for a positive fee, so a fee of 0 gives 0.
            deliveryStatus.IsDeliveryTax = (sbyte)(order.Detail.DeliveryFee > 0 ? 1 : 0);
            // TAKE and LOCAL are not deliveries (0), DELIVERY is 1, and UNKNOWN or any other value
            // gives -1.
            switch (order.Detail.Type)
            {
                case AnotaAiDeliveryType.TAKE:
                case AnotaAiDeliveryType.LOCAL:
                    deliveryStatus.IsDelivery = 0;
                    break;
                case AnotaAiDeliveryType.DELIVERY:
                    deliveryStatus.IsDelivery = 1;
                    break;
                case AnotaAiDeliveryType.UNKNOWN:
                    deliveryStatus.IsDelivery = -1;
                    break;
                default:
                    deliveryStatus.IsDelivery = -1;
                    break;
            }
            // This must run before ExchangeValue below, because it resets ChangeFor to 0 on every
            // non-money payment.
            FillOrderPayment(deliveryStatus, order.Detail, anotaAiConfig);
            deliveryStatus.CustomerVat = customer.Vat;
            deliveryStatus.SubtotalValue = order.Detail.SubTotal;
            deliveryStatus.AnnulmentValue = 0m;
            deliveryStatus.DiscountValue = order.Detail.Discounts.Sum(x => x.Amount);
            deliveryStatus.TotalValue = order.Detail.Total;
            // Change counts only money payments whose ChangeFor is positive. For example, 50
            // handed over for a value of 42 gives 8.
            deliveryStatus.ExchangeValue = order.Detail.Payments
                .Where(x => x.Code.Equals("money")).Sum(x => x.ChangeFor > 0 ? x.ChangeFor - x.Value : 0);
            deliveryStatus.EmployeeName = employee.Name;
            deliveryStatus.EmployeeId = employee.Id;
            // Only TAKE maps to TakeAway; every other type starts OnProduction.
            deliveryStatus.DeliveryStatus = (int)GetDeliveryOrderStatus(order.Detail.Type);
            deliveryStatus.SessionDate = GlobalVars.SessionDate;
            // A scheduled order uses its schedule date, converted to local time, as both order and
            // delivery date and leaves DeliveryTime unset. Otherwise DeliveryTime is the whole
            // minutes between the two dates, so 12:00 to 12:45:30 gives 45.
            if (order.ScheduleOrder != null)
            {
                deliveryStatus.OrderDate = order.ScheduleOrder.Date.ToLocalTime();
                deliveryStatus.DeliveryDate = order.ScheduleOrder.Date.ToLocalTime();
                deliveryStatus.IsSchedule = true;
            }
            else
            {
                deliveryStatus.DeliveryDate = order.DeliveryDate;
                deliveryStatus.OrderDate = order.OrderDate;
                deliveryStatus.DeliveryTime = (int)order.DeliveryDate.Subtract(order.OrderDate).TotalMinutes;
            }
            // The short reference is the id shown to staff, while order.Id links the record back
            // to the AnotaAi order.
            deliveryStatus.ExternalOrderDisplayId  = order.Detail.ShortReference;
            deliveryStatus.ExternalOrderCorrelationId = order.Id;
            
            return deliveryStatus;
        }
        /// <summary>
        /// Throws when the header, the payments, the configured matches or the global payment type
        /// list is missing or empty. It then writes the resolved ids, the amounts and a payment
        /// note into the header as parallel ';'-separated strings in payment order.
        /// </summary>
        private static void FillOrderPayment(DeliveryStatusBE deliveryStatus, AnotaAiOrderDetails details, AnotaAiConfig anotaAiConfig)
        {
            if (deliveryStatus == null)
            {
                throw new ArgumentNullException("DeliveryStatusBE");
            }
            if (!details.Payments.Any())
            {
                throw new Exception("AnotaAiPayments cannot be null.");
            }
            if (!anotaAiConfig.PaymentsMatch.Any())
            {
                throw new Exception("PaymentMatchs cannot be empty.");
            }
            if (GlobalVars.GlobalListPaymentType == null) { throw new ArgumentNullException("GlobalListPaymentType"); }


            var paymentTypeLst = new List<int>();
            foreach (var item in details.Payments)
            {

                var paymentId = GetPaymentId(item, anotaAiConfig);
                // A positive id that is not among the loaded payment types is zeroed, so the next
                // line rejects it with the code, holder and card in the message.
                if (paymentId > 0 && GlobalVars.GlobalListPaymentType.Exists(x => x.Id == paymentId) == false)
                {
                    paymentId = 0;
                }
                if (paymentId == 0){throw new Exception($"Payment not found \"{item.Code}\" \"{item.ExternalIdHolder}\" \"{item.CardSelected}\".");}
                paymentTypeLst.Add(paymentId);
            }

            // Clearing ChangeFor on non-money payments makes the amount string below use their
            // Value. Only cash keeps the sum handed over.
            foreach (var payment in details.Payments)
            {
                if (!payment.Code.Equals("money"))
                {
                    payment.ChangeFor = 0;
                }
            }
            deliveryStatus.PaymentTypeId = string.Join(";", paymentTypeLst);
            // For example, a cash payment of 42 with ChangeFor 50 plus a card payment of 30 gives
            // "50;30".
            deliveryStatus.PaymentTypeValue = string.Join(";", details.Payments.Select(x => x.ChangeFor > 0 ? x.ChangeFor : x.Value));
            deliveryStatus.PaymentObs = details.Observation ?? "";
            // The note is the order observation (or empty), then one line per payment: type,
            // translated method name, optional card brand, and "Pago" or "Não pago" from Prepaid.
            deliveryStatus.PaymentObs += "\n" + string.Join("\n", details.Payments.Select(anotaAiPayment =>
                $"{anotaAiPayment.Type} {AnotaAiPaymentMatchTranslation.GetMethods().FirstOrDefault(mothod=> mothod.Key.Equals(anotaAiPayment.Code)).Value}{(string.IsNullOrEmpty(anotaAiPayment.CardSelected)? "" : $" {anotaAiPayment.CardSelected}")}: {(anotaAiPayment.Prepaid ? "Pago" : "Não pago")}"));
        }
        /// <summary>
        /// Only TAKE returns TakeAway; DELIVERY, LOCAL and any other type return OnProduction.
        /// </summary>
        private static DeliveryOrderStatus GetDeliveryOrderStatus(AnotaAiDeliveryType orderType)
        {
            switch (orderType)
            {
                case AnotaAiDeliveryType.DELIVERY:
                    return DeliveryOrderStatus.OnProduction;
                case AnotaAiDeliveryType.TAKE:
                    return DeliveryOrderStatus.TakeAway;
                default:
                    return DeliveryOrderStatus.OnProduction;
            }
        }
        /// <summary>
        /// Tries three passes of decreasing precision, all case-insensitive: type, method and brand
        /// together; then type and method with an empty configured brand; then type with an empty
        /// configured method. For example, a credit card payment with brand visa falls to a
        /// (credit, card, empty brand) entry when no visa entry exists. With no match, the
        /// payment's own ExternalId is used.
        /// </summary>
        private static int GetPaymentId(AnotaAiPayment payment, AnotaAiConfig anotaAiConfig)
        {
            AnotaAiPaymentMatch paymentSelected = null;
            paymentSelected = anotaAiConfig.PaymentsMatch.FirstOrDefault(x =>
            {
                return x.PaymentType.Equals(payment.Type, StringComparison.OrdinalIgnoreCase)
                    && x.PaymentMethod.Equals(payment.Code, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(x.PaymentBrand, payment.CardSelected, StringComparison.OrdinalIgnoreCase);
            }) ?? anotaAiConfig.PaymentsMatch.FirstOrDefault(x =>
            {
                return x.PaymentType.Equals(payment.Type, StringComparison.OrdinalIgnoreCase)
                    && x.PaymentMethod.Equals(payment.Code, StringComparison.OrdinalIgnoreCase)
                    && string.IsNullOrEmpty(x.PaymentBrand);
            }) ?? anotaAiConfig.PaymentsMatch.FirstOrDefault(x =>
            {
                return x.PaymentType.Equals(payment.Type, StringComparison.OrdinalIgnoreCase)
                    && x.PaymentMethod.Equals(string.Empty);
            });


            if (paymentSelected == null)
            {
                return payment.ExternalId;
            }
            else
            {
                return paymentSelected.PaymentId;
            }
        }
        #endregion
    }
}
