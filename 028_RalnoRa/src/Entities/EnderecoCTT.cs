using System;

namespace RalnoRa.Entities
{
    /// <summary>
    /// Objecto para receber os dados de um endereço através de um código postal
    /// </summary>
    public class EnderecoCTT
    {
        public EnderecoCTT() { }

        /// <summary>
        /// Distrito de pertença
        /// </summary>
        public string Distrito { get; set; }

        /// <summary>
        /// Concelho de pertença
        /// </summary>
        public string Concelho { get; set; }

        /// <summary>
        /// Localidade de pertença
        /// </summary>
        public string Localidade { get; set; }

        /// <summary>
        /// Ruas com o código postal inserido
        /// </summary>
        public string[] Arruamentos { get; set; }

        /// <summary>
        /// Street names in Arruamentos are left unchanged; only the three single-value fields are
        /// uppercased, and null or empty ones are skipped.
        /// </summary>
        public void ToUpper()
        {
            if (string.IsNullOrEmpty(Distrito) == false)
                Distrito = Distrito.ToUpper();

            if (string.IsNullOrEmpty(Concelho) == false)
                Concelho = Concelho.ToUpper();

            if (string.IsNullOrEmpty(Localidade) == false)
                Localidade = Localidade.ToUpper();
        }
    }
}
