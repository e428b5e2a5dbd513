/*
 * Holds one latitude and longitude pair as double values.
 */
namespace RalnoRa.Entities
{
    public class GPSCoordinates
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}
