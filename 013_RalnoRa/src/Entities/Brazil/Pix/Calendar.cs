/*
 * Carries a charge's nullable creation time and integer expiry, held by Charge.
 */
using System;

namespace RalnoRa.Entities.Brazil.Pix
{
    public class Calendar
    {
        public DateTime? Criacao { get; set; }
        public int Expiracao { get; set; }
    }

}
