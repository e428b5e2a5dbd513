using System;
using Newtonsoft.Json;
using System.IO;
using RalnoRa.Entities;

namespace RalnoRa
{
    /// <summary>
    /// Reads and writes a Price as a JSON object with NetPrice and TaxIncludedPrice.
    /// </summary>
    public class PriceStructConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            // this converter will be used only for the CommonStructures.Price types
            return objectType == typeof(CommonStructures.Price) || objectType == typeof(Nullable<CommonStructures.Price>);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // we know this method will be called only for CommonStructures.Price types and not Nullable<CommonStructures.Price>, so the cast should be safe
            var price = (CommonStructures.Price)value;

            // start a new JSON object
            writer.WriteStartObject();

            // write the name of the property
            writer.WritePropertyName("NetPrice");
            // write the value of the property and let the serializer do the work of serializing the value
            serializer.Serialize(writer, price.NetPrice);

            // same as above for the remaining properties
            writer.WritePropertyName("TaxIncludedPrice");
            serializer.Serialize(writer, price.TaxIncludedPrice);

            // end the json object
            writer.WriteEndObject();
        }

        /// <summary>
        /// Property names are matched exactly, including case. Unknown properties are read and
        /// ignored, and a missing property makes the read fail.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // the below variables will hold the decimal values as we read the values from the JSON object
            decimal readNetPrice = 0;
            decimal readTaxIncludedPrice = 0;

            // these variables are used to keep track of which properties are we loading and which haven't been found yet in the JSON object
            bool foundNetPrice = false;
            bool foundTaxIncludedPrice = false;

            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            // read while there's still information in the stream you're reading from
            while (reader.Read())
            {
                // if the current token type is not a property name, then you should exit from the loop and return a new CommonStructures.Price object
                if (reader.TokenType !=JsonToken.PropertyName)
                {
                    // The first token that is not a property name, normally the closing brace,
                    // ends the object.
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
                if (propertyName == "NetPrice")
                {
                    readNetPrice = serializer.Deserialize<decimal>(reader);
                    foundNetPrice = true;
                }

                if (propertyName == "TaxIncludedPrice")
                {
                    readTaxIncludedPrice = serializer.Deserialize<decimal>(reader);
                    foundTaxIncludedPrice = true;
                }
            }

            // if the JSON object didn't contain all the properties, throw an exception to inform the caller that the deserialization process failed
            if (!foundNetPrice || !foundTaxIncludedPrice)
            {
                // Both fields are required; a zero price has to be written out explicitly, not
                // left out.
                throw new InvalidDataException("An CommonStructures.Price must contain NetPrice and TaxIncludedPrice properties.");
            }

            // if the deserialization was successful, return a new CommonStructures.Price object
            return new CommonStructures.Price
            {
                NetPrice = readNetPrice,
                TaxIncludedPrice = readTaxIncludedPrice,
            };
        }
    }
}
