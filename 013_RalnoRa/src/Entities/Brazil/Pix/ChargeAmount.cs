/*
 * Holds a charge's original amount as text and an integer alteration mode.
 */
namespace RalnoRa.Entities.Brazil.Pix
{
    public class ChargeAmount
    {
        public string Original { get; set; }
        public int ModalidadeAlteracao { get; set; }
    }
}
