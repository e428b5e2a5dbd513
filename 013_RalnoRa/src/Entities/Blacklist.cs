/*
 * Plain data record describing one blacklist entry keyed by license number.
 */
using System;

namespace RalnoRa.Entities
{
    public class Blacklist
    {
        public String LicenseNumber { get; set; }
        public int BlacklistType { get; set; }
        public DateTime Date { get; set; }
        public String Reason { get; set; }
    }
}
