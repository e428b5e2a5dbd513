using System;
using Newtonsoft.Json;

namespace RalnoRa.License
{
    /// <summary>
    /// Reads and writes a DateTime as the number of microseconds since 1970-01-01 00:00 UTC.
    /// </summary>
    public class MicrosecondEpochConverter : JsonConverter
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(DateTime) || objectType == typeof(DateTime?);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                if (objectType == typeof(DateTime?)) return null;
                throw new JsonSerializationException("Null is not a valid DateTime.");
            }
            long microseconds = Convert.ToInt64(reader.Value, System.Globalization.CultureInfo.InvariantCulture);
            return Epoch.AddTicks(microseconds * 10);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }
            DateTime date = (DateTime)value;
            if (date.Kind == DateTimeKind.Local) date = date.ToUniversalTime();
            writer.WriteValue((date.Ticks - Epoch.Ticks) / 10);
        }
    }
}
