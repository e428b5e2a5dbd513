// Stand-in for the Retrofit.Net library (not served anywhere): the attributes the core's service interfaces
// (XDSvcApi) are written with. Method attributes give the verb and the route, parameter attributes say where
// each argument goes. RestAdapter reads them.
using System;

namespace Retrofit.Net.Attributes
{
    /// <summary>
    /// The verb and route of a service method; "{name}" in the route takes the Path argument of that name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public abstract class RestMethodAttribute : Attribute
    {
        protected RestMethodAttribute(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }

        public abstract RestSharp.Method Method { get; }
    }
}

namespace Retrofit.Net.Attributes.Methods
{
    using Retrofit.Net.Attributes;

    public class GetAttribute : RestMethodAttribute
    {
        public GetAttribute(string path) : base(path) { }

        public override RestSharp.Method Method => RestSharp.Method.Get;
    }

    public class PostAttribute : RestMethodAttribute
    {
        public PostAttribute(string path) : base(path) { }

        public override RestSharp.Method Method => RestSharp.Method.Post;
    }

    public class PutAttribute : RestMethodAttribute
    {
        public PutAttribute(string path) : base(path) { }

        public override RestSharp.Method Method => RestSharp.Method.Put;
    }

    public class DeleteAttribute : RestMethodAttribute
    {
        public DeleteAttribute(string path) : base(path) { }

        public override RestSharp.Method Method => RestSharp.Method.Delete;
    }
}

namespace Retrofit.Net.Attributes.Parameters
{
    /// <summary>
    /// The argument fills the "{name}" segment of the route.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public class PathAttribute : Attribute
    {
        public PathAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    /// <summary>
    /// The argument is sent as the query parameter of that name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public class QueryAttribute : Attribute
    {
        public QueryAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    /// <summary>
    /// The argument is sent as the JSON body.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public class BodyAttribute : Attribute
    {
    }
}
