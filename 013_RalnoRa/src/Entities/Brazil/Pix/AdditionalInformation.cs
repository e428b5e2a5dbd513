/*
 * Holds one name and value pair, listed in Charge.InfoAdicionais.
 */
namespace RalnoRa.Entities.Brazil.Pix
{
    public class AdditionalInformation
    {
        public string Nome { get; set; }
        public string Valor { get; set; }
    }
}
