using Newtonsoft.Json;
using RestSharp;
using RestSharp.Deserializers;
using RestSharp.Serializers;
using System.IO;

namespace RalnoRa.Utils
{
    /// <summary>
    /// Lets RestSharp write and read bodies through a Json.NET serializer supplied by the caller,
    /// so that serializer's settings apply in both directions.
    /// </summary>
    public class NewtonsoftForRestSharpSerializer : ISerializer, IDeserializer
    {
        private Newtonsoft.Json.JsonSerializer serializer;

        public NewtonsoftForRestSharpSerializer(Newtonsoft.Json.JsonSerializer serializer)
        {
            this.serializer = serializer;
        }

        /// <summary>
        /// Always reports JSON, and any value assigned is discarded.
        /// </summary>
        public string ContentType
        {
            get { return "application/json"; }
            set { }
        }

        /// <summary>
        /// DateFormat, Namespace and RootElement are only stored to satisfy the interfaces; nothing
        /// in this class reads them.
        /// </summary>
        public string DateFormat { get; set; }

        public string Namespace { get; set; }

        public string RootElement { get; set; }

        public string Serialize(object obj)
        {
            using (var stringWriter = new StringWriter())
            {
                using (var jsonTextWriter = new JsonTextWriter(stringWriter))
                {
                    serializer.Serialize(jsonTextWriter, obj);
                    return stringWriter.ToString();
                }
            }
        }

        public T Deserialize<T>(IRestResponse response)
        {
            var content = response.Content;
            // Content must not be null, because StringReader throws on null.
            using (var stringReader = new StringReader(content))
            {
                using (var jsonTextReader = new JsonTextReader(stringReader))
                {
                    return serializer.Deserialize<T>(jsonTextReader);
                }
            }
        }

        /// <summary>
        /// Builds a new instance on every access, and null properties are left out of the
        /// serialized output.
        /// </summary>
        public static NewtonsoftForRestSharpSerializer Default
        {
            get
            {
                return new NewtonsoftForRestSharpSerializer(new Newtonsoft.Json.JsonSerializer
                {
                    NullValueHandling = NullValueHandling.Ignore,
                });
            }
        }
    }
}
