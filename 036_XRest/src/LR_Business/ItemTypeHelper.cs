/*
 * Builds the list of item-type choices, pairing each ItemTypeBE value with a display label and
 * passing -1 as every node's second argument.
 */
using System.Collections.Generic;
using static RalnoRa.Utils.Localization;

namespace XRest.LR_Business
{
    public class ItemTypeHelper
    {
        /// <summary>
        /// Returns a new list on each call, holding 19 nodes in the order they are added, so a
        /// caller can change it without affecting later calls. Labels go through Language.Translate
        /// at call time and so follow the language active when the method runs.
        /// </summary>
        public static List<Node> GetItemTypeNodes()
        {
            List<Node> itemTypeNodes = new List<Node>();

            itemTypeNodes.Add(new Node(RalnoRa.Entities.ItemTypeBE.Item, -1, Language.Translate(4188)));
            itemTypeNodes.Add(new Node(RalnoRa.Entities.ItemTypeBE.SetMenu, -1, Language.Translate(4191)));
            itemTypeNodes.Add(new Node(RalnoRa.Entities.ItemTypeBE.SetPromotion, -1, Language.Translate(4192)));
            itemTypeNodes.Add(new Node(RalnoRa.Entities.ItemTypeBE.Menu, -1, Language.Translate(4193)));
            itemTypeNodes.Add(new Node(RalnoRa.Entities.ItemTypeBE.Promotion, -1, Language.Translate(4194)));
            itemTypeNodes.Add(new Node(RalnoRa.Entities.ItemTypeBE.Service, -1, Language.Translate(13564)));
            // The Pizza label is a fixed string and is not translated, like the EcoFee label
            // below.
            itemTypeNodes.Add(new Node(RalnoRa.Entities.ItemTypeBE.Pizza, -1, "Pizza"));
            itemTypeNodes.Add(new Node(RalnoRa.Entities.ItemTypeBE.Portion, -1, Language.Translate(14075)));
            itemTypeNodes.Add(new Node(RalnoRa.Entities.ItemTypeBE.Booklet, -1, Language.Translate(14136)));
            itemTypeNodes.Add(new Node(RalnoRa.Entities.ItemTypeBE.Reserve, -1, Language.Translate(14428)));
            itemTypeNodes.Add(new Node(RalnoRa.Entities.ItemTypeBE.TourismTax, -1, Language.Translate(32161)));
            itemTypeNodes.Add(new Node(RalnoRa.Entities.ItemTypeBE.EcoFee, -1, "Eco Taxa"));
            itemTypeNodes.Add(new Node(RalnoRa.Entities.ItemTypeBE.Base, -1, Language.Translate(12368)));
            itemTypeNodes.Add(new Node(RalnoRa.Entities.ItemTypeBE.Kilogram, -1, Language.Translate(12369)));
            itemTypeNodes.Add(new Node(RalnoRa.Entities.ItemTypeBE.ParkingTicket, -1, Language.Translate(39717)));
            itemTypeNodes.Add(new Node(RalnoRa.Entities.ItemTypeBE.Entry, -1, Language.Translate(39985)));
            itemTypeNodes.Add(new Node(RalnoRa.Entities.ItemTypeBE.Exit, -1, Language.Translate(39984)));
            itemTypeNodes.Add(new Node(RalnoRa.Entities.ItemTypeBE.SubscriptionPeriod, -1, Language.Translate(46788)));
            itemTypeNodes.Add(new Node(RalnoRa.Entities.ItemTypeBE.PromotionPrice, -1, Language.Translate(47200)));

            // Nodes keep this fixed order; the list is not sorted by label or by enum value.
            return itemTypeNodes;
        }
    }   
}
