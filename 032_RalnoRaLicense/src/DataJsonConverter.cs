/*
 * Fixes Json.NET's ISO date converter to millisecond precision with no time zone suffix.
 */
using Newtonsoft.Json.Converters;

namespace RalnoRa.License
{
    public class DataJsonConverter : IsoDateTimeConverter
    {
        public DataJsonConverter()
        {
            DateTimeFormat = "yyyy-MM-ddTHH:mm:ss.fff";
        }
    }
}
