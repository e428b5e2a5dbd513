// Stand-in for the Retrofit.Net library (not served anywhere): RestAdapter.Create<T> gives an object that
// implements a service interface whose methods carry Retrofit attributes; each call becomes one RestSharp
// request to the adapter's base address and the reply comes back as the method's RestResponse<T>.
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Newtonsoft.Json.Linq;
using RestSharp;
using Retrofit.Net.Attributes;
using Retrofit.Net.Attributes.Parameters;
using Retrofit.Net.OAuth;

namespace Retrofit.Net
{
    public class RestAdapter
    {
        private readonly string _baseUrl;

        public RestAdapter(string baseUrl)
        {
            _baseUrl = baseUrl;
        }

        /// <summary>
        /// The service for interface T; with a configuration the calls carry an OAuth2 bearer token
        /// obtained with its password grant.
        /// </summary>
        public T Create<T>(OAuth2Configuration configuration = null) where T : class
        {
            if (!typeof(T).IsInterface)
            {
                throw new ArgumentException(typeof(T).FullName + " is not an interface.");
            }

            return (T)new ServiceProxy(typeof(T), _baseUrl, configuration).GetTransparentProxy();
        }

        private sealed class ServiceProxy : RealProxy
        {
            private static readonly MethodInfo DeserializeMethod = typeof(RestClientExtensions).GetMethods()
                .First(m => m.Name == "Deserialize" && m.IsGenericMethodDefinition && m.GetParameters().Length == 2);

            private readonly RestClient _client;
            private readonly OAuth2Configuration _configuration;
            private string _accessToken;

            public ServiceProxy(Type serviceType, string baseUrl, OAuth2Configuration configuration) : base(serviceType)
            {
                _client = new RestClient(baseUrl);
                _configuration = configuration;
            }

            public override IMessage Invoke(IMessage msg)
            {
                IMethodCallMessage call = (IMethodCallMessage)msg;
                try
                {
                    return new ReturnMessage(Call((MethodInfo)call.MethodBase, call.Args), null, 0, call.LogicalCallContext, call);
                }
                catch (Exception ex)
                {
                    return new ReturnMessage(ex, call);
                }
            }

            private object Call(MethodInfo method, object[] args)
            {
                RestMethodAttribute route = method.GetCustomAttribute<RestMethodAttribute>();
                if (route == null)
                {
                    throw new NotSupportedException(method.Name + " has no route.");
                }

                string path = route.Path;
                ParameterInfo[] parameters = method.GetParameters();
                RestRequest request = new RestRequest(string.Empty, route.Method);
                for (int i = 0; i < parameters.Length; i++)
                {
                    PathAttribute pathParameter = parameters[i].GetCustomAttribute<PathAttribute>();
                    QueryAttribute queryParameter = parameters[i].GetCustomAttribute<QueryAttribute>();
                    if (pathParameter != null)
                    {
                        path = path.Replace("{" + pathParameter.Name + "}", Uri.EscapeDataString(Convert.ToString(args[i])));
                    }
                    else if (queryParameter != null)
                    {
                        request.AddQueryParameter(queryParameter.Name, Convert.ToString(args[i]));
                    }
                    else if (parameters[i].GetCustomAttribute<BodyAttribute>() != null && args[i] != null)
                    {
                        request.AddJsonBody(args[i]);
                    }
                }

                request.Resource = path;
                if (_configuration != null)
                {
                    request.AddHeader("Authorization", "Bearer " + GetAccessToken());
                }

                RestResponse response = _client.Execute(request);
                Type dataType = method.ReturnType.IsGenericType ? method.ReturnType.GetGenericArguments()[0] : typeof(object);
                return DeserializeMethod.MakeGenericMethod(dataType).Invoke(null, new object[] { _client, response });
            }

            private string GetAccessToken()
            {
                if (_accessToken != null)
                {
                    return _accessToken;
                }

                RestRequest tokenRequest = new RestRequest(_configuration.TokenResource, Method.Post);
                tokenRequest.AddParameter("grant_type", "password");
                tokenRequest.AddParameter("username", _configuration.Username);
                tokenRequest.AddParameter("password", _configuration.Password);
                tokenRequest.AddParameter("client_id", _configuration.ClientId);
                tokenRequest.AddParameter("client_secret", _configuration.ClientSecret);
                RestResponse tokenResponse = _client.Execute(tokenRequest);
                if (!tokenResponse.IsSuccessful || string.IsNullOrEmpty(tokenResponse.Content))
                {
                    throw new InvalidOperationException("No access token: " + (tokenResponse.ErrorMessage ?? tokenResponse.StatusCode.ToString()));
                }

                _accessToken = (string)JObject.Parse(tokenResponse.Content)["access_token"];
                return _accessToken;
            }
        }
    }
}
