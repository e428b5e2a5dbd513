using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RalnoRa.Utils
{
    /// <summary>
    /// Reads a filter tree written as plain JSON (no type names): an object with "Criterias" or
    /// "LogicOperator" is a group, any other object is an operator. Writing is left to the default
    /// serializer.
    /// </summary>
    public class FilterCriteriaGroupConverter : JsonConverter
    {
        public override bool CanWrite
        {
            get { return false; }
        }

        public override bool CanConvert(Type objectType)
        {
            return typeof(FilterCriteria).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;

            JObject json = JObject.Load(reader);
            FilterCriteria criteria = json["Criterias"] != null || json["LogicOperator"] != null
                ? (FilterCriteria)new FilterCriteriaGroup()
                : new FilterCriteriaOperator();

            serializer.Populate(json.CreateReader(), criteria);
            return criteria;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
