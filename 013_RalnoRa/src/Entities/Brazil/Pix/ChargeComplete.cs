/*
 * Extends ChargeCreated with a PixCopiaECola string and a list of Pix records.
 */
using System.Collections.Generic;

namespace RalnoRa.Entities.Brazil.Pix
{
    public class ChargeComplete : ChargeCreated
    {
        public string PixCopiaECola { get; set; }

        public List<Pix> Pix { get; set; }

        public ChargeComplete()
        {

        }
    }
}
