/*
 * Fetches a list of tickets. The constructor fixes the request id to ReadTickets, and Function
 * exposes it. HandleResponse replaces ListTickets with the list parsed from the JSON in
 * ReturnData.
 */
using System.Collections.Generic;
using System.IO.Ports;
using Newtonsoft.Json;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Business.Maxima
{
    public class ScaleReadTickets : ScaleFunctionHandler
    {
        #region Fields

        private ScaleFunction _function;
        /// <summary>
        /// Starts as an empty list, so ListTickets is non-null before any reply is handled.
        /// </summary>
        private List<MaximaTicket> _listTickets = new List<MaximaTicket>();

        #endregion

        #region Constructor

        public ScaleReadTickets()
        {
            _function = new ScaleFunction();
            _function.Id = ScaleFunctionId.ReadTickets;
        }

        #endregion

        #region Properties

        public List<MaximaTicket> ListTickets
        {
            get { return _listTickets; }
            set { _listTickets = value; }
        }
        #endregion

        #region Base Class Override

        /// <summary>
        /// Gets the function.
        /// </summary>
        /// <value>
        /// The function.
        /// </value>
        public override ScaleFunction Function
        {
            get { return _function; }
        }

        /// <summary>
        /// Handles the response.
        /// </summary>
        /// <param name="response">The response.</param>
        /// <returns></returns>
        public override bool HandleResponse(ScaleResponse response)
        {
            if (response != null)
            {
                // ReturnValue 8 is accepted as well as 0. The whole list is replaced, and a
                // payload of null sets it to null while still returning true.
                if ((response.ReturnValue == 0 || response.ReturnValue==8) && !string.IsNullOrEmpty(response.ReturnData))
                {
                    _listTickets = JsonConvert.DeserializeObject<List<MaximaTicket>>(response.ReturnData);
                    return true;
                }
            }
            return false;
        }

        #endregion
    }
}
