/*
 * Holds a licence number and the licence file text stored for it.
 */
using RalnoRa.Entities;

namespace RalnoRa.Entities
{
    public class LicenceDescriptor
    {
        public LicenceDescriptor()
        {
        }

        public string LicenceNumber { get; set; }

        public string Data { get; set; }
    }
}
