/*
 * Carries the parts of one address as plain strings and can upper-case some of them in place.
 */
using System;

namespace RalnoRa.Entities
{
    public class EnderecoCTT
    {
        public string Distrito { get; set; }
        public string Concelho { get; set; }
        public string Localidade { get; set; }
        public string Arruamento { get; set; }

        /// <summary>
        /// All the streets an online postal code lookup returned.
        /// </summary>
        public string[] Arruamentos { get; set; }

        /// <summary>
        /// Upper-cases Distrito, Concelho and Localidade with the current culture, skipping null or
        /// empty ones. Arruamento and Arruamentos keep their case.
        /// </summary>
        public void ToUpper()
        {
            if (!String.IsNullOrEmpty(this.Distrito))
            {
                this.Distrito = Distrito.ToUpper();
            }
            if (!String.IsNullOrEmpty(this.Concelho))
            {
                this.Concelho = Concelho.ToUpper();
            }
            if (!String.IsNullOrEmpty(this.Localidade))
            {
                this.Localidade = Localidade.ToUpper();
            }
        }
    }
}
