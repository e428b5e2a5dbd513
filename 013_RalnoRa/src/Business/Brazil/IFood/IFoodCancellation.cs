using System.Collections.Generic;

namespace RalnoRa.Business.Brazil.IFood
{
    /// <summary>
    /// The cancellation codes iFood takes from a merchant, with their descriptions, for the
    /// cancellation request (IFoodAPI.RequestCancellationOrder).
    /// </summary>
    public static class IFoodCancellation
    {
        public static Dictionary<string, string> GetCancellationCodes()
        {
            return new Dictionary<string, string>
            {
                { "501", "Problemas de sistema" },
                { "502", "Pedido em duplicidade" },
                { "503", "Item indisponível" },
                { "504", "Restaurante sem motoboy" },
                { "505", "Cardápio desatualizado" },
                { "506", "Pedido fora da área de entrega" },
                { "507", "Cliente golpista / trote" },
                { "508", "Fora do horário do delivery" },
                { "509", "Dificuldades internas do restaurante" },
                { "511", "Área de risco" },
                { "512", "Restaurante abrirá mais tarde" },
                { "513", "Restaurante fechou mais cedo" }
            };
        }
    }
}
