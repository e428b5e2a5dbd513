namespace RalnoRa.Entities
{
    public class MobileBoardZone
    {
        public MobileBoardZone()
        {
        }
        public int Id { get; set; }
        public string Name { get; set; }
        public string AuthorizedEmployees { get; set; }
    }
}
