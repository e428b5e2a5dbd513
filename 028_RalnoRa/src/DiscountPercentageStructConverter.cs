using System;
using Newtonsoft.Json;
using System.IO;
using RalnoRa.Entities;

namespace RalnoRa
{
    /// <summary>
    /// Reads and writes a DiscountPercentage. The written object also carries TotalPercentage, but
    /// it is ignored on read.
    /// </summary>
    public class DiscountPercentageStructConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            // this converter will be used only for the CommonStructures.DiscountPercentage types
            return objectType == typeof(CommonStructures.DiscountPercentage) || objectType == typeof(Nullable<CommonStructures.DiscountPercentage>);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // we know this method will be called only for CommonStructures.DiscountPercentage types and not Nullable<CommonStructures.DiscountPercentage>, so the cast should be safe
            var dp = (CommonStructures.DiscountPercentage)value;

            // start a new JSON object
            writer.WriteStartObject();

            // Written only for readers of the JSON. The value is not read back, because the total
            // is taken from the three parts.
            writer.WritePropertyName("TotalPercentage");
            serializer.Serialize(writer, dp.TotalPercentage);

            // write the name of the property
            writer.WritePropertyName("Percentage1");
            // write the value of the property and let the serializer do the work of serializing the value
            serializer.Serialize(writer, dp.Percentage1);

            // same as above for the remaining properties
            writer.WritePropertyName("Percentage2");
            serializer.Serialize(writer, dp.Percentage2);

            // same as above for the remaining properties
            writer.WritePropertyName("Percentage3");
            serializer.Serialize(writer, dp.Percentage3);

            // end the json object
            writer.WriteEndObject();
        }

        /// <summary>
        /// All three percentages must be present, and names are matched with exact case. An object
        /// with only TotalPercentage is rejected.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            // the below variables will hold the decimal values as we read the values from the JSON object
            decimal readPercentage1 = 0;
            decimal readPercentage2 = 0;
            decimal readPercentage3 = 0;

            // these variables are used to keep track of which properties are we loading and which haven't been found yet in the JSON object
            bool foundPercentage1 = false;
            bool foundPercentage2 = false;
            bool foundPercentage3 = false;
           

            // read while there's still information in the stream you're reading from
            while (reader.Read())
            {
                // if the current token type is not a property name, then you should exit from the loop and return a new CommonStructures.DiscountPercentage object
                if (reader.TokenType != JsonToken.PropertyName)
                {
                    break;
                }

                // just a convenience step to avoid doing a cast when reading the property name
                string propertyName = (string)reader.Value;

                // read the value associated with this property
                if (!reader.Read())
                {
                    continue;
                }

                // what we do with the associated value depends on the property name 

                if (propertyName == "Percentage1")
                {
                    readPercentage1 = serializer.Deserialize<decimal>(reader);
                    foundPercentage1 = true;
                }

                if (propertyName == "Percentage2")
                {
                    readPercentage2 = serializer.Deserialize<decimal>(reader);
                    foundPercentage2 = true;
                }
                if (propertyName == "Percentage3")
                {
                    readPercentage3 = serializer.Deserialize<decimal>(reader);
                    foundPercentage3 = true;
                }
            }

            // if the JSON object didn't contain all the properties, throw an exception to inform the caller that the deserialization process failed
            if (!foundPercentage1 || !foundPercentage2 || !foundPercentage3)
            {
                // A document written without one of the parts cannot be read back, even if the
                // missing part is zero.
                throw new InvalidDataException("An CommonStructures.DiscountPercentage must contain Percentage1, Percentage2 and Percentage3 properties.");
            }

            // if the deserialization was successful, return a new CommonStructures.DiscountPercentage object
            return new CommonStructures.DiscountPercentage
            {
                Percentage1 = readPercentage1,
                Percentage2 = readPercentage2,
                Percentage3 = readPercentage3,
            };
        }
    }
}
