/*
 * Pairs a terminal number with the licence number assigned to it.
 */
using RalnoRa.Entities;

namespace RalnoRa.Entities
{
    public class LicenceUsage
    {
        public LicenceUsage()
        {
        }

        public string LicenceNumber { get; set; }

        public int Terminal { get; set; }

    }

}
