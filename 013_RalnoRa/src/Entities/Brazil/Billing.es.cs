namespace RalnoRa.Entities.Brazil
{
    /// <summary>
    /// Indica se a consulta do CNPJ foi tarifada e retorna a informação de se o CNPJ está cadastrado em nossa base de dados ou não 
    /// </summary>
    public class Billing
    {
        /// <summary>
        /// Both flags default to false when a response leaves them out.
        /// </summary>
        public bool free { get; set; }
        public bool database { get; set; }
    }
}
