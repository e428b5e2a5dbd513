using Newtonsoft.Json;
using RestSharp;
using RestSharp.Serializers;
using System.IO;

namespace RalnoRa.Utils
{
    /// <summary>
    /// Lets RestSharp write and read bodies through a Json.NET serializer supplied by the caller,
    /// so that serializer's settings apply in both directions. It is also the whole serializer a
    /// RestClient is configured with (IRestSerializer), which UseNewtonsoftJson installs.
    /// </summary>
    public class NewtonsoftForRestSharpSerializer : IRestSerializer, ISerializer, IDeserializer
    {
        private Newtonsoft.Json.JsonSerializer serializer;

        public NewtonsoftForRestSharpSerializer(Newtonsoft.Json.JsonSerializer serializer)
        {
            this.serializer = serializer;
        }

        /// <summary>
        /// Always reports JSON, and any value assigned is discarded.
        /// </summary>
        public ContentType ContentType
        {
            get { return ContentType.Json; }
            set { }
        }

        /// <summary>
        /// DateFormat, Namespace and RootElement are kept from the older RestSharp interfaces; nothing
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

        public T Deserialize<T>(RestResponse response)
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

        public string Serialize(Parameter parameter)
        {
            return Serialize(parameter.Value);
        }

        public string[] AcceptedContentTypes
        {
            get { return ContentType.JsonAccept; }
        }

        public DataFormat DataFormat
        {
            get { return DataFormat.Json; }
        }

        public ISerializer Serializer
        {
            get { return this; }
        }

        public IDeserializer Deserializer
        {
            get { return this; }
        }

        public SupportsContentType SupportsContentType
        {
            get { return contentType => contentType.Value.EndsWith("json", System.StringComparison.OrdinalIgnoreCase) || contentType.Value.Contains("+json"); }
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
