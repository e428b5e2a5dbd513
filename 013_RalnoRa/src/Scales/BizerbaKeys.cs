/*
 * Plain data record holding a status and integer key type, department, PLU, key number and scale
 * number.
 */
namespace RalnoRa.Scales
{
    public class BizerbaKeys
    {
        public BizerbaStatus Status { get; set; }
        public int KeyType { get; set; }
        public int Department { get; set; }
        public int PLUNumber { get; set; }
        public int KeyNumber { get; set; }
        public int ScaleNumber { get; set; }
    }
}
