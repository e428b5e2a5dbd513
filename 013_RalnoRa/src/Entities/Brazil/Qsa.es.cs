/*
 * Holds two settable strings, qual and nome, with no logic.
 */
namespace RalnoRa.Entities.Brazil
{
    public class Qsa
    {
        public string qual { get; set; }
        public string nome { get; set; }
    }
}
