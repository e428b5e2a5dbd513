/*
 * Wraps the scale's load-advertising function as a ScaleFunctionHandler. The constructor builds a
 * ScaleFunction tagged with the LoadAdvertising id, which the Function override exposes.
 * HandleResponse turns the scale's JSON reply into four advertising lines. Those lines can also be
 * set directly through the properties. A reply only overwrites them when it is accepted and parses
 * to a non-null object.
 */
using System;
using RalnoRa.Entities;
using RalnoRa.Utils;
using RestSharp;
using Retrofit.Net;
using Newtonsoft.Json;

namespace RalnoRa.Business.Maxima
{
    public class ScaleLoadAdvertising : ScaleFunctionHandler
    {
        private ScaleFunction   _function;
        private String          _advertisingLine1;
        private String          _advertisingLine2;
        private String          _advertisingLine3;
        private String          _advertisingLine4;

        public ScaleLoadAdvertising()
        {
            // The function object is built once per handler, and Function returns that same
            // instance each time.
            _function = new ScaleFunction();
            _function.Id = ScaleFunctionId.LoadAdvertising;
        }

        public String            AdvertisingLine1 { get { return _advertisingLine1; } set { _advertisingLine1 = value; } }
        public String            AdvertisingLine2 { get { return _advertisingLine2; } set { _advertisingLine2 = value; } }
        public String            AdvertisingLine3 { get { return _advertisingLine3; } set { _advertisingLine3 = value; } }
        public String            AdvertisingLine4 { get { return _advertisingLine4; } set { _advertisingLine4 = value; } }

        public override ScaleFunction       Function { get { return _function; } }

        public override bool                HandleResponse(ScaleResponse response)
        {
            // A reply is accepted only when it is present, its ReturnValue is 0 and its ReturnData
            // is non-empty. Anything else returns false and leaves the four lines untouched.
            if (response != null && response.ReturnValue == 0 && !String.IsNullOrEmpty(response.ReturnData))
            {
                MaximaAdvertising ma;

                ma = JsonConvert.DeserializeObject<MaximaAdvertising>(response.ReturnData);
                // JSON text that parses to null still counts as success. The previous lines are
                // kept, and an exception from malformed JSON reaches the caller.
                if (ma != null)
                {
                    _advertisingLine1 = ma.AdvertisingLine1;
                    _advertisingLine2 = ma.AdvertisingLine2;
                    _advertisingLine3 = ma.AdvertisingLine3;
                    _advertisingLine4 = ma.AdvertisingLine4;
                }
                return true;
            }

            return false;
        }
    }
}
