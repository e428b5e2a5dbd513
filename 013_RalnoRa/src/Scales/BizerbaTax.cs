/*
 * Tax record with a status, a numeric id and value, and a description.
 */
namespace RalnoRa.Scales
{
    public class BizerbaTax
    {
        public BizerbaStatus Status { get; set; }
        public int Id { get; set; }
        public int Value { get; set; }
        public string Description { get; set; }
    }
}
