/*
 * Holds one page of an order listing as deserialised by Newtonsoft.Json. Paging counters sit at
 * the top level, and the orders themselves are nested under the pedidos object.
 */
using Newtonsoft.Json;
using RalnoRa.Entities.Brazil.PediZap;

namespace RalnoRa.Business.Brazil.PediZap
{
    public class PediZapOrderResponse
    {
        /// <summary>
        /// This is a public field rather than a property, and Newtonsoft.Json still fills it
        /// through the attribute.
        /// </summary>
        [JsonProperty("totalGeralRegistros")]
        public int TotalGeneralRecords;

        [JsonProperty("pagina")]
        public int Page { get; set; }

        [JsonProperty("totalPaginas")]
        public int TotalPages { get; set; }

        [JsonProperty("totalRegistros")]
        public int TotalRecords { get; set; }

        [JsonProperty("registroInicio")]
        public int FirtsRecord { get; set; }

        [JsonProperty("registroFim")]
        public int FinalRecord { get; set; }

        /// <summary>
        /// The order array sits one level down, in the "pedido" member of this object.
        /// </summary>
        [JsonProperty("pedidos")]
        public PediZapOrderData Data { get; set; }
    }

    public class PediZapOrderData
    {
        [JsonProperty("pedido")]
        public PediZapOrder[] Orders { get; set; }
    }
}
