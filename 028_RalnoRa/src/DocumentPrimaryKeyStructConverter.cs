using System;
using Newtonsoft.Json;
using System.IO;
using RalnoRa.Entities;

namespace RalnoRa
{
    /// <summary>
    /// Reads and writes a DocumentPrimaryKey as Number, Series and Type integers.
    /// </summary>
    public class DocumentPrimaryKeyStructConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            // this converter will be used only for the CommonStructures.DocumentPrimaryKey types
            return objectType == typeof(CommonStructures.DocumentPrimaryKey) || objectType == typeof(Nullable<CommonStructures.DocumentPrimaryKey>);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // we know this method will be called only for CommonStructures.DocumentPrimaryKey types and not Nullable<CommonStructures.DocumentPrimaryKey>, so the cast should be safe
            var docpk = (CommonStructures.DocumentPrimaryKey)value;

            // start a new JSON object
            writer.WriteStartObject();

            // write the name of the property
            writer.WritePropertyName("Number");
            // write the value of the property and let the serializer do the work of serializing the value
            serializer.Serialize(writer, docpk.Number);

            // same as above for the remaining properties
            writer.WritePropertyName("Series");
            serializer.Serialize(writer, docpk.Series);

            // same as above for the remaining properties
            writer.WritePropertyName("Type");
            serializer.Serialize(writer, docpk.Type);

            // end the json object
            writer.WriteEndObject();
        }

        /// <summary>
        /// The three key fields are all required and matched by exact name. A non-integer value
        /// fails in the serializer, not in this check.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            // the below variables will hold the int values as we read the values from the JSON object
            int readNumber = 0;
            int readSeries = 0;
            int readType = 0;

            // these variables are used to keep track of which properties are we loading and which haven't been found yet in the JSON object
            bool foundNumber = false;
            bool foundSeries = false;
            bool foundType = false;


            // read while there's still information in the stream you're reading from
            while (reader.Read())
            {
                // if the current token type is not a property name, then you should exit from the loop and return a new CommonStructures.DocumentPrimaryKey object
                if (reader.TokenType != JsonToken.PropertyName)
                {
                    // Stops at the closing token of the object; any other property is read and
                    // ignored.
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

                if (propertyName == "Number")
                {
                    readNumber = serializer.Deserialize<int>(reader);
                    foundNumber = true;
                }

                if (propertyName == "Series")
                {
                    readSeries = serializer.Deserialize<int>(reader);
                    foundSeries = true;
                }
                if (propertyName == "Type")
                {
                    readType = serializer.Deserialize<int>(reader);
                    foundType = true;
                }
            }

            // if the JSON object didn't contain all the properties, throw an exception to inform the caller that the deserialization process failed
            if (!foundNumber || !foundSeries || !foundType)
            {
                // A partial key throws instead of defaulting the missing parts to zero, so it
                // cannot silently point to a different document.
                throw new InvalidDataException("An CommonStructures.DocumentPrimaryKey must contain Number, Series and Type properties.");
            }

            // if the deserialization was successful, return a new CommonStructures.DocumentPrimaryKey object
            return new CommonStructures.DocumentPrimaryKey
            {
                Number = readNumber,
                Series = readSeries,
                Type = readType,
            };
        }
    }
}
