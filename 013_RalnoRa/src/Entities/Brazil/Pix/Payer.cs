/*
 * Identifies a charge's debtor by CNPJ or CPF and a name.
 */
namespace RalnoRa.Entities.Brazil.Pix
{
    public class Payer
    {
        public string Cnpj { get; set; }
        public string Cpf { get; set; }
        public string Nome { get; set; }
    }
}
