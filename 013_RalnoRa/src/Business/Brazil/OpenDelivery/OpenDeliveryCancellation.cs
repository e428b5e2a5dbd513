using System.Collections.Generic;
using System.Linq;

namespace RalnoRa.Business.Brazil.OpenDelivery
{
    /// <summary>
    /// The reasons a merchant may give when it cancels an Open Delivery order: the reason screen shows
    /// them by a short id, and the cancellation request carries the protocol's code.
    /// </summary>
    public static class OpenDeliveryCancellation
    {
        private static readonly (string Id, string Code, string Text)[] Reasons =
        {
            ("1", "SYSTEMIC_ISSUES", "Problemas de sistema"),
            ("2", "DUPLICATE_APPLICATION", "Pedido duplicado"),
            ("3", "UNAVAILABLE_MENU_ITEM", "Item indisponível"),
            ("4", "RESTAURANT_WITHOUT_DELIVERY_MAN", "Restaurante sem entregador"),
            ("5", "OUTDATED_MENU", "Cardápio desatualizado"),
            ("6", "ORDER_OUTSIDE_THE_DELIVERY_AREA", "Pedido fora da área de entrega"),
            ("7", "BLOCKED_CUSTOMER", "Cliente bloqueado"),
            ("8", "OUTSIDE_DELIVERY_HOURS", "Fora do horário de entrega"),
            ("9", "INTERNAL_DIFFICULTIES_OF_THE_RESTAURANT", "Dificuldades internas do restaurante"),
            ("10", "RISK_AREA", "Área de risco")
        };

        /// <summary>
        /// The reasons as the reason screen lists them (Id is the short id).
        /// </summary>
        public static List<Reason> GetDisplayReasons()
        {
            return Reasons.Select(r => new Reason { Id = r.Id, Motive = r.Text, Description = r.Text }).ToList();
        }

        /// <summary>
        /// The protocol's code of a reason chosen by its short id; an id that names no reason is
        /// returned as it is.
        /// </summary>
        public static string MapFriendlyIdToApiId(string friendlyId)
        {
            foreach (var reason in Reasons)
            {
                if (reason.Id == friendlyId)
                    return reason.Code;
            }
            return friendlyId;
        }
    }
}
