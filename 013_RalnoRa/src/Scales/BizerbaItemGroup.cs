/*
 * Item group record with status, id and description; GAP is always 1.
 */
namespace RalnoRa.Scales
{
    public class BizerbaItemGroup
    {
        public BizerbaStatus Status { get; set; }
        public int Id { get; set; }
        public string Description { get; set; }
        public int GAP => 1;
    }
}
