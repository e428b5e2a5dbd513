/*
 * Holds one Pix record: end-to-end id, txid, amount as text, key, timestamp and payer information
 * text; ChargeComplete lists these.
 */
using System;

namespace RalnoRa.Entities.Brazil.Pix
{
    public class Pix
    {
        public string EndToEndId { get; set; }
        public string Txid { get; set; }
        public string Valor { get; set; }
        public string Chave { get; set; }
        public DateTime Horario { get; set; }
        public string InfoPagador { get; set; }
    }
}
