using System.Collections.Generic;

namespace RalnoRa.Entities.Brazil.Pix
{
    public class Charge
    {
        // Data de criação da cobrança e prazo de validade
        public Calendar Calendario { get; set; }

        // Informações do devedor
        public Payer Devedor { get; set; }

        // Valor da cobrança
        public ChargeAmount Valor { get; set; }

        // Chave Pix do recebedor
        public string Chave { get; set; }

        // Texto livre para o pagador
        public string SolicitacaoPagador { get; set; }

        // Lista de informações adicionais
        public List<AdditionalInformation> InfoAdicionais { get; set; }
    }


}
