using System.Collections.Generic;
using System.Globalization;
using RalnoRa.Entities;

namespace RalnoRa.Business
{
    /// <summary>
    /// Turns the lines of a delivery order into the delivery's item list (what the delivery screen
    /// and the kitchen ticket show).
    /// </summary>
    public class DeliveryItemManager
    {
        public List<DeliveryItemBE> GetDeliveryItems(List<DocumentBodyBE> bodies, int deliveryNumber, int deliveryStatusId)
        {
            List<DeliveryItemBE> result = new List<DeliveryItemBE>();
            if (bodies == null)
            {
                return result;
            }

            int orderNumber = 1;
            foreach (DocumentBodyBE body in bodies)
            {
                bool isChild = body.ParentGuid != System.Guid.Empty && body.ParentGuid != body.Guid;
                result.Add(new DeliveryItemBE
                {
                    ItemKeyId = body.ItemKeyId,
                    Description = isChild ? "  " + body.ItemDescription : body.ItemDescription,
                    QuantityDecimal = body.Quantity,
                    Quantity = body.Quantity.ToString("0.###", CultureInfo.InvariantCulture),
                    PriceDecimal = body.Total,
                    Price = body.Total.ToString("0.00", CultureInfo.InvariantCulture),
                    Type = GetDeliveryItemType(body),
                    Status = string.Empty,
                    OrderNumber = orderNumber++,
                    GroupNumber = deliveryNumber,
                    DeliveryStatusId = deliveryStatusId,
                    ProductionOrder = body.SortLevel
                });
            }

            return result;
        }

        /// <summary>
        /// The row's type as the delivery screen writes it from a line ("[P]" for a plain item).
        /// </summary>
        public static string GetDeliveryItemType(DocumentBodyBE body)
        {
            switch ((RalnoRa.Utils.ItemType)body.ItemType)
            {
                case RalnoRa.Utils.ItemType.Complement:
                    return "[C]";
                case RalnoRa.Utils.ItemType.Menu:
                    return "[M]";
                case RalnoRa.Utils.ItemType.Pizza:
                    return "[PZ]";
                case RalnoRa.Utils.ItemType.Fractionated:
                    return "[F]";
                default:
                    return "[P]";
            }
        }
    }
}
