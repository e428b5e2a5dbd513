using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    /// <summary>
    /// The keyboard shortcuts of the delivery screen on this terminal (stored under DeliveryShortcut
    /// with the terminal number as the secondary id): whether they are on, and the key of each
    /// button, by the button's widget name.
    /// </summary>
    public class DeliveryShortcutConfig : IConfig
    {
        public bool IsActive { get; set; }

        public List<BindingKey> BindingKeys { get; set; } = new List<BindingKey>();

        public string Id => "DeliveryShortcut";

        public string SecondaryId => IniFile.Terminal.ToString();

        /// <summary>
        /// The keys a terminal starts with: function keys for the buttons of each tab of the screen,
        /// and one entry without a key for each delivery payment type and each delivery man, so
        /// that the shortcut screen can give them one.
        /// </summary>
        public static List<BindingKey> GetDefault()
        {
            var keys = new List<BindingKey>
            {
                new BindingKey("TabClientBtnT1FindByPhone", "Procurar por telefone", Gdk.Key.F2),
                new BindingKey("TabClientBtnT1FindById", "Procurar por código", Gdk.Key.F3),
                new BindingKey("TabClientBtnT1AddClient", "Novo cliente", Gdk.Key.F4),
                new BindingKey("TabClientBtnT1ModifyClient", "Alterar cliente", Gdk.Key.F5),
                new BindingKey("TabClientBtnT1DefaultCustomer", "Take away", Gdk.Key.F6),
                new BindingKey("TabClientBtnT1BlackList", "Lista negra", Gdk.Key.F7),
                new BindingKey("TabOrderBtnFind", "Procurar artigo", Gdk.Key.F2),
                new BindingKey("TabOrderBtnT2Quantity", "Quantidade", Gdk.Key.F3),
                new BindingKey("TabOrderBtnT2Increase", "Aumentar", Gdk.Key.KP_Add),
                new BindingKey("TabOrderBtnT2Decrease", "Diminuir", Gdk.Key.KP_Subtract),
                new BindingKey("TabOrderBtnT2Delete", "Apagar linha", Gdk.Key.Delete),
                new BindingKey("TabOrderBtnT2ClearProducts", "Limpar artigos", Gdk.Key.F8),
                new BindingKey("TabOrderBtnShowPrice", "Mostrar preços", Gdk.Key.F9),
                new BindingKey("TabOrderBtnClearObservations", "Limpar observações", Gdk.Key.F10),
                new BindingKey("TabOrderBtnT2CancelOrder", "Cancelar pedido", Gdk.Key.F11),
                new BindingKey("TabOrderBtnT2GoToPayment", "Pagamento", Gdk.Key.F12),
                new BindingKey("TabPaymentBtnT3IsDelivery", "Entrega / take away", Gdk.Key.F2),
                new BindingKey("TabPaymentBtnT3DeliveryTax", "Taxa de entrega", Gdk.Key.F3),
                new BindingKey("TabPaymentBtnT3Taxes", "Taxas", Gdk.Key.F4),
                new BindingKey("TabPaymentBtnT3DiscountType", "Tipo de desconto", Gdk.Key.F5),
                new BindingKey("TabPaymentBtnT3100Discount", "Desconto 100%", Gdk.Key.F6),
                new BindingKey("TabPaymentBtnT3CancelOrder", "Cancelar pedido", Gdk.Key.F11),
                new BindingKey("TabPaymentBtnT3SendOrder", "Enviar pedido", Gdk.Key.F12),
                new BindingKey("TabExpeditionBtnT4OnProduction", "Em produção", Gdk.Key.F1),
                new BindingKey("TabExpeditionBtnT4ReadyToDelivery", "Prontos", Gdk.Key.F2),
                new BindingKey("TabExpeditionBtnT4OnDelivery", "Em entrega", Gdk.Key.F3),
                new BindingKey("TabExpeditionBtnT4ReadyToClose", "Para fechar", Gdk.Key.F4),
                new BindingKey("TabExpeditionBtnT4Closed", "Fechados", Gdk.Key.F5),
                new BindingKey("TabExpeditionBtnT4Canceled", "Cancelados", Gdk.Key.F6),
                new BindingKey("TabExpeditionBtnT4TakeAway", "Take away", Gdk.Key.F7),
                new BindingKey("TabExpeditionBtnT4DeliveryMan", "Estafetas", Gdk.Key.F8),
                new BindingKey("TabFinalizationBtnT5Cancel", "Cancelar", Gdk.Key.F11),
                new BindingKey("TabFinalizationBtnT5Finish", "Finalizar", Gdk.Key.F12)
            };

            if (GlobalVars.GlobalListPaymentType != null)
            {
                keys.AddRange(GlobalVars.GlobalListPaymentType.Where(x => x.VisibleDelivery)
                    .Select(x => new BindingKey("Payment_" + x.Id, x.Description, Gdk.Key.VoidSymbol)));
            }
            if (GlobalVars.GlobalListEmployee != null)
            {
                keys.AddRange(GlobalVars.GlobalListEmployee.Where(x => x.DeliveryMan)
                    .Select(x => new BindingKey("DeliveryMan_" + x.Id, x.Name, Gdk.Key.VoidSymbol)));
            }
            return keys;
        }

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        public bool Deserialize(string objectString)
        {
            try
            {
                var obj = JsonConvert.DeserializeObject<DeliveryShortcutConfig>(objectString);
                if (obj == null)
                    return false;
                IsActive = obj.IsActive;
                BindingKeys = obj.BindingKeys ?? new List<BindingKey>();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
