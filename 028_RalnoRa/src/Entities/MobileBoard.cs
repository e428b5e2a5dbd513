/*
 * Plain data holder for a board's Id, Name, LastUse value and ZoneId.
 */
namespace RalnoRa.Entities
{
    public class MobileBoard
    {
        public MobileBoard()
        {
        }
        public int Id { get; set; }
        public string Name { get; set; }
        public long LastUse { get; set; }
        public int ZoneId { get; set; }
    }
}
