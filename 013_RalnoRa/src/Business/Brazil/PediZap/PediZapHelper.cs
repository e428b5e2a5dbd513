/*
 * Turns an incoming PediZap order into the local records: a customer Entity and EntityAddress,
 * document body lines for a table, and a DeliveryStatusBE header. CreateOrRetrieveCustomer builds
 * the customer and address and hands them to DeliveryExtenderManager, which returns the stored
 * pair. GetDocumentBodies maps each order item to a catalogue item and then recurses into
 * sub-items. GetDeliveryStatus then fills the header, resolving the payment through the configured
 * match table. The methods share process-wide state in GlobalVars and IniFile: the item
 * dictionary, payment list, employee number, session date, discount fields and terminal settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil;
using RalnoRa.Entities.Brazil.PediZap;
using RalnoRa.Utils;

namespace RalnoRa.Business.Brazil.PediZap
{
    internal static class PediZapHelper
    {
        /// <summary>
        /// Copies the order's delivery address onto the customer entity itself, fixes the delivery
        /// region at 1 and converts the UF code to a state with BrazilFiscalConfigBE.GetState.
        /// Unlike GetAddress, this does not check order.Detail or Customer for null.
        /// </summary>
        public static Entity GetCustomer(PediZapOrder order)
        {
            Entity entity = GetCustomer(order.Detail.Customer);
            entity.Address = order.Detail.Address;
            entity.PortNumber = order.Detail.AddressNumber;
            entity.Complement = order.Detail.AddressComplement;
            entity.Neighborhood = order.Detail.AddressNeighborhood;
            entity.Reference = order.Detail.AddressReference;
            entity.PostalCode = order.Detail.AddressCep;
            entity.DeliveryRegionId = 1;
            entity.City = order.Detail.AddressCity;
            entity.State = BrazilFiscalConfigBE.GetState(order.Detail.AddressUf);
            return entity;
        }

        /// <summary>
        /// The customer Id is upper-cased into CustomerCard, and the single Celular number fills
        /// both Phone1 and MobilePhone1. The country comes from the client configuration, not from
        /// the order.
        /// </summary>
        public static Entity GetCustomer(PediZapCustomer customer)
        {
            return new Entity()
            {
                CustomerCard = customer.Id.ToUpper(),
                Name = customer.Name,
                Email1 = customer.Email,
                Phone1 = customer.Celular,
                MobilePhone1 = customer.Celular,
                Vat = customer.CpfCnpj,
                Country = Localization.GetCountryCode(SolroMex.ClientCountryCode)
            };
        }

        /// <summary>
        /// Throws ArgumentNullException for a missing order, detail or customer, and returns null
        /// when the street address is blank. CreateOrRetrieveCustomer replaces that null with an
        /// empty EntityAddress.
        /// </summary>
        public static EntityAddress GetAddress(DbUniversal dbContext, PediZapOrder order)
        {
            if (order == null) throw new ArgumentNullException("PediZapOrder cannot be null.");
            if (order.Detail == null) throw new ArgumentNullException("PediZapOrderDetail cannot be null.");
            if (order.Detail.Customer == null) throw new ArgumentNullException("PediZapCustomer cannot be null.");
            if (string.IsNullOrWhiteSpace(order.Detail.Address)) return null;
            var address = new EntityAddress
            {
                EntityKeyId = order.Detail.Customer.Id,
                Address = order.Detail.Address,
                PortNumber = order.Detail.AddressNumber,
                PostalCode = order.Detail.AddressCep,
                City = order.Detail.AddressCity,
                Neighborhood = order.Detail.AddressNeighborhood,
                Reference = order.Detail.AddressReference,
                DeliveryRegionId = 1,
                Complement = order.Detail.AddressComplement,
                Country = order.Detail.AddressCountry,
                State = BrazilFiscalConfigBE.GetState(order.Detail.AddressUf)
            };

            var deliveryProvider = new DeliveryProvider(dbContext);
            var deliveryConfigBE = deliveryProvider.DeliveryConfigSelect(1);

            // The address type comes from delivery configuration 1, where -1 marks no configured
            // type; in that case 99 is used.
            address.AddressType = deliveryConfigBE.IdAddressType != -1 ? deliveryConfigBE.IdAddressType : 99;

            return address;
        }

        /// <summary>
        /// The stored pair returned by ManageCustomerAndAddress is used from here on, so a local
        /// order's table gets the stored customer's KeyId and name rather than those of the freshly
        /// built entity.
        /// </summary>
        public static (Entity, EntityAddress) CreateOrRetrieveCustomer(DbUniversal dataContext, PediZapOrder pedizapOrder)
        {
            var customer = PediZapHelper.GetCustomer(pedizapOrder);
            var address = PediZapHelper.GetAddress(dataContext, pedizapOrder) ?? new EntityAddress();

            var (storedCustomer, customerAddress) = DeliveryExtenderManager.ManageCustomerAndAddress(dataContext, customer, address);

            if (pedizapOrder.IsLocalOrder)
            {
                new SaleZoneAreaObjectProvider(dataContext).UpdateTableCustomer(pedizapOrder.QrCodeId, storedCustomer.KeyId, storedCustomer.Name);
            }

            return (storedCustomer, customerAddress);
        }

        /// <summary>
        /// Sets the global discount before UpdateDiscounts runs for the table. For example, a
        /// discount of 5 on a subtotal of 40 gives 5 / 40 * 100 = 12.5, rounded away from zero to
        /// the currency's decimal places. A zero subTotal throws DivideByZeroException.
        /// </summary>
        public static void ApplyDiscountOnTable(DbUniversal dbContext, int tableNumber, decimal discountValue, decimal subTotal)
        {
            GlobalVars.GlobalDiscountPercentage = Math.Round(discountValue / subTotal * 100, GlobalVars.GlobalActualCurrency.DecimalPlaces, MidpointRounding.AwayFromZero);
            GlobalVars.GlobalDiscountValue = discountValue;
            new DocumentBodyBO(dbContext).UpdateDiscounts(tableNumber);
        }

        /// <summary>
        /// Returns each item's line followed by the lines of its sub-items, which ProcessSubItems
        /// builds by calling back into this method with ignoreEmptyList set to true. A top-level
        /// call with an empty list and ignoreEmptyList false throws ArgumentException.
        /// </summary>
        public static List<DocumentBodyBE> GetDocumentBodies(DbUniversal dbContext, List<PediZapOrderItem> items, int tableNumber, bool ignoreEmptyList)
        {
            if (items == null) throw new ArgumentNullException("items", "detail cannot be null.");
            var documentsBodysList = new List<DocumentBodyBE>();
            var documentBodyManager = new DocumentBodyBO(dbContext);
            var szaoProvider = new SaleZoneAreaObjectProvider(dbContext);
            items.ForEach(pedizapItem =>
            {
                // Throws before any line is built if the item has no external id, is unknown or is
                // discontinued, so one bad item aborts the whole list.
                var item = GetItemFromExternalId(pedizapItem);
                var body = documentBodyManager.GetDocumentBody(
                    tableNumber,
                    item,
                    pedizapItem.Quantity,
                    pedizapItem.RetailPrice,
                    GlobalVars.GlobalEmployeeNumber
                );
                // Services and pizzas get a sort level that is unique in the temporary tables,
                // with true passed for pizzas, and pizza lines are forced to the Pizza item type.
                // Every other type gets PaymentType 1 instead.
                switch ((ItemType)item.ItemType)
                {
                    case ItemType.Service:
                        body.SortLevel = szaoProvider.EnsureUniqueSortLevelInTempTables(false);
                        break;
                    case ItemType.Pizza:
                        body.SortLevel = szaoProvider.EnsureUniqueSortLevelInTempTables(true);
                        body.ItemType = (int)ItemType.Pizza;
                        break;
                    default:
                        body.PaymentType = 1;
                        break;
                }
                // The one-millisecond sleep that follows separates successive GetUniqueId calls
                // for consecutive lines.
                body.SortKey = StringUtils.GetUniqueId();
                Thread.Sleep(1);

                body.OriginalRetailPrice = pedizapItem.RetailPrice;
                body.Observation = StringUtils.RemoveAllEmoji(pedizapItem.Observations);
                // Stores the discount as a percentage string with six decimals, formatted in the
                // current culture. For example, Price 20, Quantity 2 and Discount 4 give 4 / 40 *
                // 100 = 10.
                body.Discount = GetItemDiscountPercentage(pedizapItem).ToString("N6");
                // The line takes its bar from the terminal configuration, not from the order.
                body.Bar = IniFile.TerminalConfiguration.Bar;

                if (item.ItemType == (int)ItemType.Pizza)
                {
                    // Sub-item prices are zeroed before the sub-items become lines, so the add-ons
                    // add nothing to a pizza line, whose price is taken from Price rather
                    // than RetailPrice.
                    if (pedizapItem.SubItems != null && pedizapItem.SubItems.Count > 0)
                    {
                        pedizapItem.SubItems.ForEach(subItem => { subItem.RetailPrice = 0; });
                    }
                    body.RetailPrice = pedizapItem.Price;
                    body.OriginalRetailPrice = pedizapItem.Price;
                }

                documentsBodysList.Add(body);

                // Sub-item lines follow their parent line in the list. For pizzas they are built
                // after their prices were zeroed above.
                if (pedizapItem.SubItems != null && pedizapItem.SubItems.Count > 0)
                {
                    documentsBodysList.AddRange(
                        ProcessSubItems(documentBodyManager, body, pedizapItem, tableNumber)
                    );
                }
            });
            if (documentsBodysList != null && documentsBodysList.Count == 0 && !ignoreEmptyList)
                throw new ArgumentException("Fail to build a body list");
            return documentsBodysList;
        }

        /// <summary>
        /// Resolves an order item to the catalogue item held in GlobalVars.GlobalDictionaryItems by
        /// its external key. The exceptions it throws carry user-facing messages that the caller
        /// surfaces.
        /// </summary>
        private static ItemBE GetItemFromExternalId(PediZapOrderItem pedizapItem)
        {
            if (string.IsNullOrEmpty(pedizapItem.ItemKeyId))
            {
                throw new ArgumentNullException(pedizapItem.ItemKeyId, $"Há itens sem ID externo, Dê um duplo clique no item para vinculá-lo temporariamente ao seu correspondente no sistema e continuar com o aceite do pedido");
            }

            // TryGetValue leaves item null when the key is absent, which the next check turns into
            // an exception.
            GlobalVars.GlobalDictionaryItems.TryGetValue(pedizapItem.ItemKeyId, out var item);

            if (item == null)
                throw new ArgumentNullException($"O item \"{pedizapItem.ItemDescription}\" não pode ser encontrado pelo seu ID externo. Dê um duplo clique no item para vinculá-lo temporariamente ao seu correspondente no sistema e continuar o aceite do pedido");
            if (item.Discontinued)
                throw new Exception($"Product \"{pedizapItem.ItemKeyId} {item.Description}\" is discontinued.");
            return item;
        }

        /// <summary>
        /// A custom delivery type requires an address, while the pickup types do not. Employee and
        /// config are not checked here: a null employee fails when its Id is read, and a null
        /// config is rejected inside FillOrderPayment.
        /// </summary>
        public static DeliveryStatusBE GetDeliveryStatus(PediZapOrder order, Entity customer, EntityAddress address, UserBE employee, int tableNumber, int deliveryOrder, PediZapConfig config)
        {
            if (order == null) throw new ArgumentNullException("PediZapOrder cannot be null.");
            if (order.Detail == null) throw new ArgumentNullException("PediZapOrderDetail cannot be null.");
            if (customer == null) throw new ArgumentNullException("Customer cannot be null.");
            if (order.Detail.DeliveryType.Equals(PediZapOrderDeliveryType.custom) && address == null) throw new ArgumentNullException("Address cannot be null.");
            var deliveryStatus = new DeliveryStatusBE($"PediZap", "PediZap")
            {
                TerminalId = IniFile.Terminal,
                BoardNumber = tableNumber,
                DocOrderNumber = deliveryOrder,
                CustomerPhone = customer.MobilePhone1,
                CustomerKeyId = customer.KeyId,
                IsCustomerVat = 1,
                CustomerName = customer.Name,
            };
            if (order.Detail.DeliveryType.Equals(PediZapOrderDeliveryType.custom))
            {
                // An address with a negative Id is rejected, so an address that was not stored
                // cannot be attached to a custom delivery.
                if (address != null && address.Id < 0) throw new ArgumentException($"Address Id is not correctly defined \"{address.Id}\".");
                deliveryStatus.CustomerAddressId = address.Id;
                deliveryStatus.CustomerAddress = address.Address;
            }
            deliveryStatus.CustomerObs = customer.Obs;
            deliveryStatus.DeliveryTaxValue = order.Detail.DeliveryFee;
            deliveryStatus.IsDeliveryTax = order.Detail.DeliveryFee > 0 ? 1 : 0;
            // IsDelivery is 0 for the two pickup types, 1 for custom delivery and -1 for any other
            // type.
            deliveryStatus.IsDelivery = (order.Detail.DeliveryType.Equals(PediZapOrderDeliveryType.retirar_loja) ||
                             order.Detail.DeliveryType.Equals(PediZapOrderDeliveryType.retirar_custom)) ? 0 :
                            (order.Detail.DeliveryType.Equals(PediZapOrderDeliveryType.custom) ? 1 : -1);
            // Can throw when no configured payment matches, which stops the header from being
            // built.
            FillOrderPayment(deliveryStatus, order, config);
            deliveryStatus.CustomerVat = customer.Vat;
            deliveryStatus.SubtotalValue = order.Detail.Subtotal;
            deliveryStatus.DiscountValue = order.Detail.Discount;
            deliveryStatus.AnnulmentValue = 0;
            deliveryStatus.TotalValue = order.Detail.Total;
            deliveryStatus.ExchangeValue = order.Exchange;
            deliveryStatus.EmployeeId = employee.Id;
            deliveryStatus.EmployeeName = employee.Name;
            // Pickup types map to TakeAway and every other type maps to OnProduction.
            deliveryStatus.DeliveryStatus = (int) GetDeliveryOrderStatus(order.Detail.DeliveryType);
            deliveryStatus.SessionDate = GlobalVars.SessionDate;
            // Scheduled orders take their order date from the formatted schedule date and set no
            // delivery time. For the others, DeliveryTime is the whole number of minutes from
            // creation to the order date: created 19:00 with an order date of 19:45 gives 45, and
            // fractional minutes are truncated by the cast.
            if (order.DeliveryScheduleDate.HasValue)
            {
                deliveryStatus.OrderDate = order.FormatedScheduleDate;
                deliveryStatus.IsSchedule = true;
            }
            else
            {
                deliveryStatus.DeliveryDate = order.OrderDate;
                deliveryStatus.OrderDate = order.CreatedDate;
                deliveryStatus.DeliveryTime = (int)order.OrderDate.Subtract(order.CreatedDate).TotalMinutes;
            }

            // The PediZap order Id serves as both the display id and the correlation id.
            deliveryStatus.ExternalOrderDisplayId = order.Id;
            deliveryStatus.ExternalOrderCorrelationId = order.Id;
            return deliveryStatus;
        }
        /// <summary>
        /// Builds the sub-item lines for the same table, allowing an empty result, and then lets
        /// DocumentBodyBO.ProcessSubItems tie them to the parent body before they are returned.
        /// </summary>
        private static List<DocumentBodyBE> ProcessSubItems(DocumentBodyBO documentBodyBO, DocumentBodyBE body, PediZapOrderItem pedizapItem, int tableNumber)
        {
            var subBodyList = GetDocumentBodies(documentBodyBO.CurrentDb, pedizapItem.SubItems, tableNumber, true);
            documentBodyBO.ProcessSubItems(subBodyList, body);
            return subBodyList;
        }

        /// <summary>
        /// Validates its inputs, then resolves the payment id. An id above zero that is missing
        /// from GlobalListPaymentType is reset to 0, so an unknown or unmatched payment ends in an
        /// exception.
        /// </summary>
        private static void FillOrderPayment(DeliveryStatusBE deliveryStatus, PediZapOrder order, PediZapConfig pedizapConfig)
        {
            if (deliveryStatus == null) throw new ArgumentNullException("DeliveryStatusBE cannot be null.");
            if (order.PaymentType == null) throw new ArgumentNullException("PediZapPayment cannot be null.");
            if (pedizapConfig == null || pedizapConfig.PaymentsMatch == null || pedizapConfig.PaymentsMatch.Count == 0) throw new ArgumentNullException("PaymentMatchs cannot be empty.");
            if (GlobalVars.GlobalListPaymentType == null) throw new ArgumentNullException("GlobalListPaymentType cannot be null.");
            var paymentId = GetPaymentId(order, pedizapConfig);
            if (paymentId > 0)
            {
                if (GlobalVars.GlobalListPaymentType.Exists(x => x.Id == paymentId) == false)
                    paymentId = 0;
            }
            if (paymentId <= 0)
                throw new Exception($"Payment not found \"{order.PaymentType}\" \"{order.PaymentMethod}\" \"{order.PaymentBrand}\".");
            deliveryStatus.PaymentTypeId = paymentId.ToString();
            // When change is due, the payment value is the delivered-amount description; otherwise
            // it is the order total description.
            if (order.Exchange > 0)
            {
                deliveryStatus.PaymentTypeValue = order.TotalDeliveredDescription;
            }
            else
            {
                deliveryStatus.PaymentTypeValue = order.Detail.TotalDescription;
            }

            // Produces text such as a newline followed by "type method brand: PAGO", with PAGO
            // when Paid is "S" and NAO PAGO for anything else. The order observation is appended
            // on its own line when present.
            deliveryStatus.PaymentObs = "\n" + order.PaymentType + " " + order.PaymentMethod + " " + order.PaymentBrand + ": " + (order.Paid == "S" ? "PAGO" : "NAO PAGO");
            if (!string.IsNullOrEmpty(order.Detail.Observation))
                deliveryStatus.PaymentObs += "\n" + order.Detail.Observation;
        }

        /// <summary>
        /// Converts the absolute item discount into a percentage of Price * Quantity and returns 0
        /// for a null item or a discount that is not positive.
        /// </summary>
        private static decimal GetItemDiscountPercentage(PediZapOrderItem pediZapItem)
        {
            if (pediZapItem != null)
            {
                if (pediZapItem.Discount > 0)
                {
                    var itemTotal = pediZapItem.Price * pediZapItem.Quantity;
                    return (pediZapItem.Discount / itemTotal) * 100;
                }
            }
            return 0;
        }

        private static DeliveryOrderStatus GetDeliveryOrderStatus(PediZapOrderDeliveryType pediZapOrderType)
        {
            if (pediZapOrderType == PediZapOrderDeliveryType.retirar_loja || pediZapOrderType == PediZapOrderDeliveryType.retirar_custom) return DeliveryOrderStatus.TakeAway;
            return DeliveryOrderStatus.OnProduction;
        }

        /// <summary>
        /// A non-blank brand selects the brand-aware lookup; otherwise a non-blank type selects the
        /// lookup without brand. With neither, 0 is returned, whatever the method is.
        /// </summary>
        private static int GetPaymentId(PediZapOrder order, PediZapConfig pedizapConfig)
        {
            string paymentType = order.PaymentType;
            string paymentMethod = order.PaymentMethod;
            if (!string.IsNullOrWhiteSpace(order.PaymentBrand))
            {
                string paymentBrand = order.PaymentBrand;
                return GetPaymentIdWithPaymentBrand(paymentType, paymentMethod, paymentBrand, pedizapConfig);
            }
            if (!string.IsNullOrWhiteSpace(paymentType))
            {
                return GetPaymentIdWhitoutPaymentBrand(paymentType, paymentMethod, pedizapConfig);
            }
            return 0;
        }

        /// <summary>
        /// Tries matches from most to least specific and returns the first hit. Type, method and
        /// brand must match exactly at first. Later tiers widen to an empty-string brand, then an
        /// empty-string method with a null brand, then an empty-string method with any brand.
        /// Because string.Equals against string.Empty does not match null, entries must hold an
        /// empty string exactly where these tiers expect one.
        /// </summary>
        private static int GetPaymentIdWithPaymentBrand(string type, string method, string brand, PediZapConfig pedizapConfig)
        {
            // type, method e brand
            var matched = pedizapConfig.PaymentsMatch.FirstOrDefault(x => x.PaymentType.Equals(type) && string.Equals(x.PaymentMethod, method) && string.Equals(x.PaymentBrand, brand));
            if (matched != null) return matched.PaymentId;

            // type, method e !brand
            matched = pedizapConfig.PaymentsMatch.FirstOrDefault(x => x.PaymentType.Equals(type) && string.Equals(x.PaymentMethod, method) && string.Equals(x.PaymentBrand, string.Empty));
            if (matched != null) return matched.PaymentId;

            // type, !method e !brand
            matched = pedizapConfig.PaymentsMatch.FirstOrDefault(x => x.PaymentType.Equals(type) && string.Equals(x.PaymentMethod, string.Empty) && x.PaymentBrand == null);
            if (matched != null) return matched.PaymentId;

            // type e !method
            matched = pedizapConfig.PaymentsMatch.FirstOrDefault(x => x.PaymentType.Equals(type) && string.Equals(x.PaymentMethod, string.Empty));
            if (matched != null) return matched.PaymentId;

            return 0;
        }

        /// <summary>
        /// Only type pagtoentrega with method dinheiro or pix is resolved here; every other
        /// combination returns 0. Each case first tries the same method with a blank brand, then an
        /// entry with both method and brand blank. Blank means null, empty or whitespace, which is
        /// looser than the brand-aware tiers.
        /// </summary>
        private static int GetPaymentIdWhitoutPaymentBrand(string type, string method, PediZapConfig pedizapConfig)
        {
            if ("pagtoentrega".Equals(type) && "dinheiro".Equals(method))
            {
                var paymentInCash = pedizapConfig.PaymentsMatch.FirstOrDefault(x => x.PaymentType.Equals("pagtoentrega") && "dinheiro".Equals(x.PaymentMethod) && string.IsNullOrWhiteSpace(x.PaymentBrand));
                if (paymentInCash != null) return paymentInCash.PaymentId;

                paymentInCash = pedizapConfig.PaymentsMatch.FirstOrDefault(x => x.PaymentType.Equals("pagtoentrega") && string.IsNullOrWhiteSpace(x.PaymentMethod) && string.IsNullOrWhiteSpace(x.PaymentBrand));
                if (paymentInCash != null) return paymentInCash.PaymentId;
            }
            else if ("pagtoentrega".Equals(type) && "pix".Equals(method))
            {
                var paymentWithPix = pedizapConfig.PaymentsMatch.FirstOrDefault(x => x.PaymentType.Equals("pagtoentrega") && "pix".Equals(x.PaymentMethod) && string.IsNullOrWhiteSpace(x.PaymentBrand));
                if (paymentWithPix != null) return paymentWithPix.PaymentId;

                paymentWithPix = pedizapConfig.PaymentsMatch.FirstOrDefault(x => x.PaymentType.Equals("pagtoentrega") && string.IsNullOrWhiteSpace(x.PaymentMethod) && string.IsNullOrWhiteSpace(x.PaymentBrand));
                if (paymentWithPix != null) return paymentWithPix.PaymentId;
            }
            return 0;
        }
    }
}
