/*
 * Turns an AirMenu orders response into Order objects, each with merged customer extra info and an
 * AmTable tree of families, menus and items. GetOrders parses the whole JSON once. For each entry
 * under orders, it looks up that entry's value using the entry's first token. The first element of
 * that value supplies the header and extra-info fields, and every element's childs are walked
 * recursively to build the product tree. Tree nodes are attached under a parent relation or, at
 * top level, into a per-element list that is then added to the table.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Entities.AirMenu;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    using NLog;

    public static class AirMenuOrderMapper
    {
        /// <summary>
        /// An empty orders token gives an empty list; a response without an orders token leaves
        /// ordersJToken null, and the loop then throws.
        /// </summary>
        public static List<Order> GetOrders(string responseOrder)
        {
            List<Order> orderList = new List<Order>();
            var ordersJToken = GetJObjectFromResponse(responseOrder)["orders"];

            foreach (var orderJToken in ordersJToken)
            {
                // The first value token read from the entry's text (for a property, its name) is
                // used as a key back into orders, so table is the entry's value; table[0] supplies
                // the header, customer and order-type fields.
                var table = GetOrderTables(ordersJToken, orderJToken);
                var tableBase = table[0];
                var amTable = GetAmTableBase(orderJToken);
                var order = GetHeaderOrderDetails(tableBase);
                order.ExtraInfo = GetExtraInfoOrder(tableBase);
                // Runs after GetAmTableBase so that an order type in extraInfo can replace the
                // key-based Name with Delivery or TakeAway; Number keeps the value parsed from the
                // key.
                BuildAmTableOrder(tableBase, amTable);
                // Gets the whole table rather than only the first element, so families from every
                // element are added.
                BuildAmTableFamilyList(table, amTable);
                order.Table = amTable;
                orderList.Add(order);
            }
            return orderList;
        }

        private static Order GetHeaderOrderDetails(JToken table)
        {            
            // OrderDate is the local time at mapping, not a value read from the response.
            Order order = new Order()
            {
                OrderDate = DateTime.Now,
                Title = table.Value<string>("title"),
                MenuRelation = table.Value<string>("menuRelation"),
                UserName = table.Value<string>("username"),
                OrderId = table.Value<int>("orderId"),
                OrderCounter = table.Value<int>("orderCounter"),
                EmployeeId = table.Value<string>("employee"),
                PaymentMethod = table.Value<string>("paymentMethod"),
                UserId = table.Value<string>("userId"),
            };

            
            if (table.Contains("activeFlags"))
            {
                // The flags are written back to text and deserialized as a List<ActiveFlags>, so
                // their JSON shape must match that type.
                order.activeFlags = JsonConvert.DeserializeObject<List<ActiveFlags>>(table["activeFlags"].ToString());
            }
            return order;
        }

        private static ExtraInfo GetExtraInfoOrder(JToken table)
        {
            // Name is firstName, with a space and lastName appended when lastName is present;
            // Country comes from the client country setting, not from the response.
            ExtraInfo extraInfo = new ExtraInfo()
            {
                Name = table.Value<string>("firstName"),
                Country = Localization.GetCountryCode(SolroMex.ClientCountryCode)
            };
            if (table.Contains("lastName"))
            {
                extraInfo.Name += " " + table.Value<string>("lastName");
            }
            if (!table.Contains("extraInfo"))
            {
                return extraInfo;
            }

            // Every extraInfo entry is merged into the same ExtraInfo in array order, so later
            // entries only fill what earlier ones left empty, except where BuildExtraInfoData lets
            // a later value override.
            foreach (var info in table["extraInfo"])
            {
                BuildExtraInfoData(info, extraInfo);
                AirMenuManager.AirMenuDebug(info.ToString());
            }

            return extraInfo;
        }

        private static void BuildExtraInfoData(JToken extraInfoJToken, ExtraInfo currentExtraInfo)
        {
            // Fields assigned with ?? keep the first non-null value across entries; a later entry
            // cannot replace them.
            currentExtraInfo.MobilePhone1 = currentExtraInfo.MobilePhone1 ?? extraInfoJToken.Value<string>("phone");
            currentExtraInfo.MobilePhone2 = currentExtraInfo.MobilePhone2 ?? extraInfoJToken.Value<string>("phone2");
            currentExtraInfo.PostalCode = currentExtraInfo.PostalCode ?? extraInfoJToken.Value<string>("postalCode");
            currentExtraInfo.Address = currentExtraInfo.Address ?? extraInfoJToken.Value<string>("address");
            // A missing or non-numeric number parses to 0, which GetExpectedValue treats as unset,
            // so entries with number "A" and then "5" give DoorNumber 5.
            int.TryParse(extraInfoJToken.Value<string>("number"), out int doorNumber);
            currentExtraInfo.DoorNumber = GetExpectedValue(currentExtraInfo.DoorNumber, doorNumber);
            currentExtraInfo.complement = currentExtraInfo.complement ?? extraInfoJToken.Value<string>("complement");
            currentExtraInfo.City = currentExtraInfo.City ?? extraInfoJToken.Value<string>("city");
            currentExtraInfo.Neighborhood = currentExtraInfo.Neighborhood ?? extraInfoJToken.Value<string>("neighborhood");
            currentExtraInfo.ReferencePoint = currentExtraInfo.ReferencePoint ?? extraInfoJToken.Value<string>("referencePoint");
            // Vat precedence within one entry is AM_TAX_PAYER_NUMBER if not blank, else vat if
            // present, else the earlier value, else nif; because vat and AM_TAX_PAYER_NUMBER
            // override, a later entry carrying them replaces an earlier Vat.
            currentExtraInfo.Vat = currentExtraInfo.Vat ?? extraInfoJToken.Value<string>("nif");
            var vat = extraInfoJToken.Value<string>("vat");
            currentExtraInfo.Vat = vat ?? currentExtraInfo.Vat;
            var vatIdentifier = extraInfoJToken.Value<string>("AM_TAX_PAYER_NUMBER");
            currentExtraInfo.Vat = !string.IsNullOrWhiteSpace(vatIdentifier) ? vatIdentifier : currentExtraInfo.Vat;            
            var obs = extraInfoJToken.Value<string>("obs");
            // obs only fills an empty note, while a non-blank AM_NOTE always replaces it, even one
            // set by an earlier entry.
            currentExtraInfo.Obs = string.IsNullOrEmpty(currentExtraInfo.Obs) ? obs : currentExtraInfo.Obs;            
            var obsDralano = extraInfoJToken.Value<string>("AM_NOTE");
            currentExtraInfo.Obs = !string.IsNullOrWhiteSpace(obsDralano) ? obsDralano : currentExtraInfo.Obs;            
            // A missing or unparsable date yields DateTime.MinValue, the default, so the first
            // entry with a valid date fixes the date part.
            DateTime.TryParse(extraInfoJToken.Value<string>("date"), out DateTime deliveryDate);
            currentExtraInfo.DeliveryDate = GetExpectedValue(currentExtraInfo.DeliveryDate, deliveryDate);
            bool dateParse = DateTime.TryParse(extraInfoJToken.Value<string>("time"), out DateTime deliveryTime);
            // A parsed time is applied to the date already held, so a date entry followed by time
            // 20:30 gives that date at 20:30. With no date yet, the parsed value is used whole,
            // and DateTime.TryParse gives a time-only string the current date. Each later valid
            // time replaces the time of day.
            currentExtraInfo.DeliveryDate = dateParse ? (currentExtraInfo.DeliveryDate == DateTime.MinValue ? deliveryTime : currentExtraInfo.DeliveryDate.Date.Add(deliveryTime.TimeOfDay)) : currentExtraInfo.DeliveryDate;
            currentExtraInfo.AM_PROVIDER_ORDER_ID = currentExtraInfo.AM_PROVIDER_ORDER_ID ?? extraInfoJToken.Value<string>("AM_PROVIDER_ORDER_ID");
            currentExtraInfo.AM_PROVIDER_NAME = currentExtraInfo.AM_PROVIDER_NAME ?? extraInfoJToken.Value<string>("AM_PROVIDER_NAME");
            currentExtraInfo.Payment = currentExtraInfo.Payment ?? extraInfoJToken.Value<string>("pagamento");

            // The key's presence alone turns on IssueBillingDocument; NotifyPOS takes its text, or
            // an empty string when blank, and a later entry with the key overwrites it.
            if (extraInfoJToken.Contains("AM_CALL_NotifyPOS"))
            {
                currentExtraInfo.IssueBillingDocument = true;
                var dralanoNotifyPOS = extraInfoJToken.Value<string>("AM_CALL_NotifyPOS");
                currentExtraInfo.NotifyPOS = (!string.IsNullOrWhiteSpace(dralanoNotifyPOS) ? dralanoNotifyPOS : string.Empty);
            }

            // These three flags depend only on key presence; through GetExpectedValue a false is
            // replaced but a true is kept, so any entry carrying the key sets the flag for the
            // order.
            var amLockTable = extraInfoJToken.Contains("AM_LOCK_TABLE");
            currentExtraInfo.LockTable = GetExpectedValue(currentExtraInfo.LockTable, amLockTable);

            var amDoNotUpdtDescrTable = extraInfoJToken.Contains("AM_DO_NOT_UPDATE_TABLE_DESCRIPTION");
            currentExtraInfo.DoNotUpdateTableDescription = GetExpectedValue(currentExtraInfo.DoNotUpdateTableDescription, amDoNotUpdtDescrTable);
            
            var amPrintOnBackEnd = extraInfoJToken.Contains("AM_CALL_NotifyPOS_PRINT_ON_BACKEND");
            currentExtraInfo.IssueBillingDocumentPrintOnBackend = GetExpectedValue(currentExtraInfo.IssueBillingDocumentPrintOnBackend, amPrintOnBackEnd);
        }

        private static AmTable GetAmTableBase(JToken table)
        {
            string tableIdentifier = GetTableNumber(table);

            AmTable amTable = new AmTable() { Name = tableIdentifier };
            // Number is set only when the identifier is an integer, so a key of 12 gives Name "12"
            // and Number 12, while a non-numeric key sets only Name.
            if (int.TryParse(tableIdentifier, out int tableNumber))
            {
                amTable.Number = tableNumber;                
            }
            return amTable;
        }

        /// <summary>
        /// Each extraInfo entry can reassign Name, so the last matching entry decides. A non-blank
        /// AM_PROVIDER_NAME means Delivery, AM_ORDER_TYPE PICK_UP means TakeAway, and any other
        /// AM_ORDER_TYPE means Delivery; without these keys the key-based name stays.
        /// </summary>
        private static void BuildAmTableOrder(JToken table, AmTable currentAmTable)
        {
            if (!table.Contains("extraInfo"))
            {
                return;
            }

            foreach (var extraInfo in table["extraInfo"])
            {
                if (extraInfo.Contains("AM_PROVIDER_NAME") && !string.IsNullOrWhiteSpace(extraInfo.Value<string>("AM_PROVIDER_NAME")))
                {
                    currentAmTable.Name = AirMenuAPI.DralanoEnterpriseType.Delivery.ToString();
                }
                else if ( extraInfo.Contains("AM_ORDER_TYPE") ) 
                {
                    currentAmTable.Name = extraInfo.Value<string>("AM_ORDER_TYPE") == "PICK_UP"
                        ? AirMenuAPI.DralanoEnterpriseType.TakeAway.ToString() : AirMenuAPI.DralanoEnterpriseType.Delivery.ToString();
                }
            }
        }

        private static void BuildAmTableFamilyList(JToken tables, AmTable currentAmTable)
        {
            foreach (var tableBase in tables)
            {
                List<AmRelation> familyList = new List<AmRelation>();
                AmFamily rootAmFamily = null;

                // Each element is reparsed into its own JObject; an element whose menuRelation is
                // family gets a root AmFamily, and the others have a null root, so their children
                // go straight into familyList.
                var tableBaseParse = JObject.Parse(tableBase.ToString());
                if (tableBaseParse.AreSame("menuRelation", "family"))
                {
                    rootAmFamily = new AmFamily() { Title = tableBase.Value<string>("title"), MenuRelation = tableBase.Value<string>("menuRelation") };
                    familyList.Add(rootAmFamily);
                }

                // Starts at multiplier 1; the collected list, with the root when there is one, is
                // appended to the table once per element.
                RecursiveFamily(rootAmFamily, familyList, tableBaseParse, 1);
                currentAmTable.AddRange(familyList);
            }
        }

        /// <summary>
        /// Walks the childs array of family, which must be present, and chooses a handling by
        /// menuRelation; quantityMultiplier carries the product of enclosing menu counts down to
        /// nested items, and menuRelation values not matched below are skipped.
        /// </summary>
        private static void RecursiveFamily(AmRelation root, List<AmRelation> familyList, JObject family, decimal quantityMultiplier)
        {
            foreach (var childs in family["childs"])
            {
                // An enterprise level adds no node: its children attach to the same root with the
                // same multiplier.
                if (childs.AreSame("menuRelation", "enterprise"))
                {
                    RecursiveFamily(root, familyList, JObject.Parse(childs.ToString()), quantityMultiplier);
                }
                else if (childs.AreSame("menuRelation", "complexItem") && childs.ValueStartsWith("plu", "M"))
                {
                    // A complexItem whose PLU starts with M is a menu that keeps its own count,
                    // while its children get that count times the current multiplier; a menu of
                    // count 2 at multiplier 1 gives its count-1 items Count 2.
                    var amRelationItem = BuildAmRelationItem<AmMenu>(childs);
                    ManageRecursiveFamily(familyList, root, amRelationItem, childs, true, amRelationItem.Plu, amRelationItem.Count * quantityMultiplier);
                }
                else if (childs.AreSame("menuRelation", "complexItem") && childs.ValueStartsWith("plu", "T"))
                {
                    // A PLU starting with T is a plain item: its count is scaled and its children
                    // are not walked.
                    var amRelationItem = BuildAmRelationItem<AmItem>(childs);
                    amRelationItem.Count *= quantityMultiplier;
                    ManageRecursiveFamily(familyList, root, amRelationItem, childs, false, amRelationItem.Plu, quantityMultiplier);
                }
                else if (childs.AreSame("menuRelation", "complexItem"))
                {
                    var plu = childs.Value<string>("plu");
                    // The remaining complexItems are looked up by PLU; a PLU that is neither in
                    // the item dictionary nor reserved is handled as a family.
                    bool pluIsReservedOrHasItem = GlobalVars.GlobalDictionaryItems.TryGetValue(plu, out ItemBE plusDictionaryItem) || ItemBE.Reserved.ReservedItems.Contains(plu);
                    if (pluIsReservedOrHasItem)
                    {
                        // The reserved check comes first, so a reserved PLU wins over a dictionary
                        // entry.
                        if (ItemBE.Reserved.ReservedItems.Contains(plu))
                        {
                            var amItem = BuildAmRelationItem<AmItem>(childs);
                            amItem.AuxPrice = childs.Value<decimal>("auxPrice");

                            if (amItem.Plu == "9019" && amItem.Price == 0m)
                            {
                                // continue moves on to the next sibling, so a zero-priced 9019
                                // adds no node and logs nothing.
                                continue;
                            }

                            ManageRecursiveFamily(familyList, root, amItem, childs, false, amItem.Plu, quantityMultiplier);
                        }
                        else if (plusDictionaryItem.ItemType == (int)ItAllTypes.ItemType)
                        {
                            var menu = BuildAmRelationItem<AmMenu>(childs);
                            ManageRecursiveFamily(familyList, root, menu, childs, true, menu.Plu, menu.Count * quantityMultiplier);
                        }
                        else
                        {
                            var amItem = BuildAmRelationItem<AmItem>(childs);
                            amItem.AuxPrice = childs.Value<decimal>("auxPrice");
                            amItem.Count *= quantityMultiplier;
                            ManageRecursiveFamily(familyList, root, amItem, childs, false, amItem.Plu, quantityMultiplier);
                        }
                    }
                    else
                    {
                        var amFamily = GetAmFamily(childs);
                        // The forcePLU placeholder passes the PLU check in ManageRecursiveFamily,
                        // so the family is always attached and walked.
                        ManageRecursiveFamily(familyList, root, amFamily, childs, true, "forcePLU", quantityMultiplier);
                    }
                }
                else if (childs.AreSame("menuRelation", "family") || childs.AreSame("menuRelation", "complexItem"))
                {
                    // Only family nodes reach this branch, since every complexItem is taken by the
                    // branches above.
                    var amFamily = GetAmFamily(childs);
                    ManageRecursiveFamily(familyList, root, amFamily, childs, true, "forcePLU", quantityMultiplier);
                }
                else if (childs.AreSame("menuRelation", "item"))
                {
                    var amRelationItem = BuildAmRelationItem<AmItem>(childs);
                    amRelationItem.AuxPrice = childs.Value<decimal>("auxPrice");
                    amRelationItem.Count *= quantityMultiplier;
                    ManageRecursiveFamily(familyList, root, amRelationItem, childs, false, amRelationItem.Plu, quantityMultiplier);

                    // Each entry under the item's childs is reparsed and its own childs are walked
                    // with the item as root, so the entry itself adds no node; the item must carry
                    // a childs array.
                    foreach (var childItem in childs["childs"])
                    {
                        RecursiveFamily(amRelationItem, familyList, JObject.Parse(childItem.ToString()), quantityMultiplier);
                    }

                    var extraInfo = childs["extraInfo"];
                    if (extraInfo != null)
                    {
                        // Cast<JObject> requires every extraInfo entry to be an object, or the
                        // enumeration throws InvalidCastException.
                        IEnumerable<JObject> extrasInfo = extraInfo.Cast<JObject>();
                        foreach (var extraInfoItem in extrasInfo)
                        {
                            amRelationItem.ExtraInfo.Add(extraInfoItem);
                        }
                    }
                }
                else if (childs.AreSame("menuRelation", "complementItem"))
                {
                    var amComplementItem = BuildAmRelationItem<AmComplementItem>(childs);

                    amComplementItem.Count *= quantityMultiplier;
                    // Complement items are attached directly, skipping the PLU check in
                    // ManageRecursiveFamily, and are not walked further.
                    SetupCurrentAmRelation(familyList, root, amComplementItem);
                }
                else if (childs.AreSame("menuRelation", "complement"))
                {
                    // A complement becomes a titled AmFamily and, through forcePLU, is always
                    // attached and walked.
                    AmFamily amFamily = new AmFamily() { Title = childs.Value<string>("title"), MenuRelation = childs.Value<string>("menuRelation") };
                    ManageRecursiveFamily(familyList, root, amFamily, childs, true, "forcePLU", quantityMultiplier);
                }
            }
        }

        /// <summary>
        /// A null or empty PLU logs the relation and returns, so neither the node nor anything
        /// below it enters the tree; otherwise the node is attached and, when callRecursiveFamily
        /// is set, its childs are walked with the node as root.
        /// </summary>
        private static void ManageRecursiveFamily(List<AmRelation> familyList, AmRelation root,
            AmRelation currentAmRelation, JToken currentFamily, bool callRecursiveFamily, string plu = "forcePLU", decimal quantityMultiplier = 1)
        {
            if (string.IsNullOrEmpty(plu))
            {
                AirMenuManager.LogIMenuRelation(currentAmRelation, GetPLUMessageByAmRelation(currentAmRelation));
                return;
            }

            SetupCurrentAmRelation(familyList, root, currentAmRelation);

            if (callRecursiveFamily)
            {
                RecursiveFamily(currentAmRelation, familyList, JObject.Parse(currentFamily.ToString()), quantityMultiplier);
            }
        }

        private static AmFamily GetAmFamily(JToken currentFamily)
        {
            AmFamily amFamily = new AmFamily();
            const string airMenu = "Airmenu";
            // A PLU starting with XD gives the fixed title Airmenu instead of the JSON title.
            if (currentFamily.Contains("plu") && currentFamily.ValueStartsWith("plu", "XD"))
            {
                amFamily.Title = airMenu;
            }
            else
            {
                amFamily.Title = currentFamily.Value<string>("title");
            }
            amFamily.MenuRelation = currentFamily.Value<string>("menuRelation");

            return amFamily;
        }

        private static string GetPLUMessageByAmRelation(AmRelation amRelation)
        {
            // Menus get a longer log message than other relations.
            return amRelation is AmMenu ? "Sem PLU indicado! Tipo menu ignora niveis superiores!" : "Sem PLU indicado!";
        }

        /// <summary>
        /// A null root means top level, so the relation goes into familyList; otherwise it becomes
        /// a child of root.
        /// </summary>
        private static void SetupCurrentAmRelation(List<AmRelation> familyList, AmRelation root, AmRelation currentAmRelation)
        {
            if (root != null)
            {
                root.Add(currentAmRelation);
            }
            else
            {
                familyList.Add(currentAmRelation);
            }            
        }

        /// <summary>
        /// Count falls back to 1 and Tax to -1 through GetValueOrDefault; callers scale Count
        /// afterwards where they need to.
        /// </summary>
        private static T BuildAmRelationItem<T>(JToken family)
            where T : AmRelationItemBase, new()
        {
            T amRelationItem = new T();
            amRelationItem.MenuRelation = family.Value<string>("menuRelation");
            amRelationItem.Title = family.Value<string>("title");
            amRelationItem.Price = family.Value<decimal>("price");
            amRelationItem.Count = family.GetValueOrDefault("count", 1);
            amRelationItem.Plu = family.Value<string>("plu");
            amRelationItem.Tax = family.GetValueOrDefault("tax", -1);
            return amRelationItem;
        }

        /// <summary>
        /// Returns the first non-null token value read from the token's text, or an empty string if
        /// there is none; for a property this is its name.
        /// </summary>
        private static string GetTableNumber(JToken tableBase)
        {
            var reader = new JsonTextReader(new StringReader(tableBase.ToString()));
            string table = string.Empty;
            while (reader.Read())
            {
                if (reader.Value != null)
                {
                    table = (string)reader.Value;
                    break;
                }
            }
            return table;
        }

        /// <summary>
        /// Carriage returns and line feeds are stripped everywhere, including inside string values,
        /// before parsing; the text must then be a JSON object.
        /// </summary>
        private static JObject GetJObjectFromResponse(string responseOrder)
        {
            responseOrder = responseOrder.Replace("\n", "").Replace("\r", "");

            return JObject.Parse(responseOrder);
        }

        /// <summary>
        /// Reads the same leading value as GetTableNumber and uses it as the key into orders.
        /// </summary>
        private static JToken GetOrderTables(JToken orders, JToken tableBase)
        {
            var reader = new JsonTextReader(new StringReader(tableBase.ToString()));

            while (reader.Read())
            {
                if (reader.Value != null)
                {
                    break;
                }
            }
            return orders[reader.Value];
        }

        /// <summary>
        /// Keeps currentValue unless it equals default(T): current 0 with expected 7 gives 7, and
        /// current 3 with expected 7 gives 3; for bool this means a true is never reset to false.
        /// </summary>
        private static T GetExpectedValue<T>(T currentValue, T expectedValue)
        {
            if ((currentValue ?? default(T)).Equals(default(T)))
            {
                currentValue = expectedValue;
            }

            return currentValue;
        }
    }
}
