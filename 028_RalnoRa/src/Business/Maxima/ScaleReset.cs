/*
 * Wraps the scale's reset function, which carries no data. A reply succeeds only when it exists
 * and its ReturnValue is 0.
 */
using RalnoRa.Entities;
using RalnoRa.Utils;
using RestSharp;
using Retrofit.Net;
using Newtonsoft.Json;

namespace RalnoRa.Business.Maxima
{
    public class ScaleReset : ScaleFunctionHandler
    {
        private ScaleFunction   _function;

        public ScaleReset()
        {
            _function = new ScaleFunction();
            _function.Id = ScaleFunctionId.Reset;
        }

        public override ScaleFunction       Function { get { return _function; } }

        public override bool                HandleResponse(ScaleResponse response)
        {
            // ReturnData is not checked, so an empty reply with value 0 still counts as success.
            if (response != null && response.ReturnValue == 0)
            {
                return true;
            }
            return false;
        }
    }
}
