/*
 * Wraps the scale's load-headers function as a ScaleFunctionHandler. The constructor tags a new
 * ScaleFunction with the LoadHeaders id, and the Function override returns it. HandleResponse
 * fills four top lines and two bottom lines from the JSON in an accepted reply. The properties let
 * callers read those six values, or set them without a reply. The handler keeps whatever was last
 * stored, whether it came from a setter or from a parsed reply.
 */
using System;
using RalnoRa.Entities;
using RalnoRa.Utils;
using RestSharp;
using Retrofit.Net;
using Newtonsoft.Json;

namespace RalnoRa.Business.Maxima
{
    public class ScaleLoadTicketHeaders : ScaleFunctionHandler
    {
        private ScaleFunction   _function;
        private String          _headerTopLine1;
        private String          _headerTopLine2;
        private String          _headerTopLine3;
        private String          _headerTopLine4;
        private String          _headerBottomLine1;
        private String          _headerBottomLine2;

        public ScaleLoadTicketHeaders()
        {
            // The single ScaleFunction is created here. Its Id decides which scale function this
            // handler stands for.
            _function = new ScaleFunction();
            _function.Id = ScaleFunctionId.LoadHeaders;
        }

        public String            HeaderTopLine1  { get { return _headerTopLine1;     } set { _headerTopLine1 = value;    } }
        public String            HeaderTopLine2  { get { return _headerTopLine2;     } set { _headerTopLine2 = value;    } }
        public String            HeaderTopLine3  { get { return _headerTopLine3;     } set { _headerTopLine3 = value;    } }
        public String            HeaderTopLine4  { get { return _headerTopLine4;     } set { _headerTopLine4 = value;    } }
        public String            HeaderBottomLine1  { get { return _headerBottomLine1; } set { _headerBottomLine1 = value; } }
        public String            HeaderBottomLine2  { get { return _headerBottomLine2; } set { _headerBottomLine2 = value; } }

        public override ScaleFunction       Function { get { return _function; } }

        public override bool                HandleResponse(ScaleResponse response)
        {
            // The reply must be present, report ReturnValue 0 and carry non-empty ReturnData.
            // Otherwise the method returns false and no header line changes.
            if (response != null && response.ReturnValue == 0 && !String.IsNullOrEmpty(response.ReturnData))
            {
                MaximaHeader mh;

                // An exception from malformed JSON is not caught here and goes to the caller.
                mh = JsonConvert.DeserializeObject<MaximaHeader>(response.ReturnData);
                // If the data parses to null, the method still returns true, but all six lines
                // keep their earlier values. Otherwise every line is overwritten, including with
                // null where the JSON omits a field.
                if (mh != null)
                {
                    _headerTopLine1 = mh.HeaderTopLine1;
                    _headerTopLine2 = mh.HeaderTopLine2;
                    _headerTopLine3 = mh.HeaderTopLine3;
                    _headerTopLine4 = mh.HeaderTopLine4;
                    _headerBottomLine1 = mh.HeaderBottomLine1;
                    _headerBottomLine2 = mh.HeaderBottomLine2;
                }
                return true;
            }

            return false;
        }
    }
}
