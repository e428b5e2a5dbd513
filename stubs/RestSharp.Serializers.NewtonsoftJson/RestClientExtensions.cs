// Stand-in for the package RestSharp.Serializers.NewtonsoftJson, whose versions for RestSharp 110+ are not
// served here (only 108, built for the older API). It holds the one call the core makes, UseNewtonsoftJson,
// and hands the work on to the core's own Json.NET serializer for RestSharp (NewtonsoftForRestSharpSerializer).
using Newtonsoft.Json;
using RalnoRa.Utils;

namespace RestSharp.Serializers.NewtonsoftJson
{
    public static class RestClientExtensions
    {
        /// <summary>
        /// Makes the client write and read JSON bodies with Json.NET and the given settings.
        /// </summary>
        public static SerializerConfig UseNewtonsoftJson(this SerializerConfig config, JsonSerializerSettings settings = null)
        {
            JsonSerializer serializer = settings == null ? JsonSerializer.CreateDefault() : JsonSerializer.Create(settings);
            return config.UseSerializer(() => new NewtonsoftForRestSharpSerializer(serializer));
        }
    }
}
