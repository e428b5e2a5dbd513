/*
 * Same text-and-code string pair as AtividadePrincipal, as its own type.
 */
namespace RalnoRa.Entities.Brazil
{
    /// <summary>
    /// Atividades Secundarias
    /// </summary>
    public class AtividadesSecundaria
    {
        public string text { get; set; }
        public string code { get; set; }
    }
}
