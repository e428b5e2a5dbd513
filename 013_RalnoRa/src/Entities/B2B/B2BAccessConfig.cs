using Newtonsoft.Json;

namespace RalnoRa.Entities.B2B
{
    /// <summary>
    /// Access settings for a company in document exchange.
    /// </summary>
    public class B2BAccessConfig
    {
        public string Vat { get; set; }
        public string TorveVoCredentialId { get; set; }
        public bool PublicSearch { get; set; } //Empresa disponivel na pesquisa pública
        public string ShareableAuthCode { get; set; } //O código de autorização definido para esconder a empresa ou para acessa-la
    }
}
