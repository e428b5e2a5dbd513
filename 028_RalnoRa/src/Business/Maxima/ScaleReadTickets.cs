/*
 * Wraps the scale's read-tickets function. HandleResponse replaces the ticket list with the JSON
 * array from an accepted reply, and ListTickets exposes that list.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Utils;
using RestSharp;
using Retrofit.Net;
using Newtonsoft.Json;

namespace RalnoRa.Business.Maxima
{
    public class ScaleReadTickets : ScaleFunctionHandler
    {
        private ScaleFunction                   _function;
        /// <summary>
        /// The list starts empty, so ListTickets is non-null before any reply is handled.
        /// </summary>
        private List<MaximaTicket>              _listTickets = new List<MaximaTicket>();

        public ScaleReadTickets()
        {
            _function = new ScaleFunction();
            _function.Id = ScaleFunctionId.ReadTickets;
        }

        public List<MaximaTicket>                   ListTickets { get { return _listTickets; } set { _listTickets = value; } }
        public override ScaleFunction               Function    { get { return _function; } }

        public override bool                        HandleResponse(ScaleResponse response)
        {
            if (response != null)
            {
                // Both return values 0 and 8 are accepted here. Any other value returns false and
                // keeps the old list.
                if (response.ReturnValue == 0 || response.ReturnValue == 8)
                {
                    if (!String.IsNullOrEmpty(response.ReturnData))
                    {
                        // The old list is replaced, not appended to. JSON "null" leaves
                        // ListTickets null while the method still returns true.
                        _listTickets = JsonConvert.DeserializeObject<List<MaximaTicket>>(response.ReturnData);
                        return true;
                    }
                }
            }          
            return false;
        }
    }
}
