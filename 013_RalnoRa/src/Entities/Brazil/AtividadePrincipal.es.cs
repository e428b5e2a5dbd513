/*
 * Plain data holder pairing a text string with a code string.
 */
namespace RalnoRa.Entities.Brazil
{
    /// <summary>
    /// Atividade Principal
    /// </summary>
    public class AtividadePrincipal
    {
        public string text { get; set; }
        public string code { get; set; }
    }
}
