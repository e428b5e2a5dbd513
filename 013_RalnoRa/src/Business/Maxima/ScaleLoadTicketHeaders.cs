/*
 * Reads ticket header text from a reply: four top lines and two bottom lines. The constructor
 * fixes the request id to LoadHeaders with no parameters, and Function hands that request out.
 * HandleResponse copies the six lines from the JSON in ReturnData into the fields behind the
 * HeaderTop and HeaderBottom properties. Until a reply is accepted, the properties return null or
 * whatever a caller set.
 */
using System.IO.Ports;
using Newtonsoft.Json;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Business.Maxima
{
    public class ScaleLoadTicketHeaders : ScaleFunctionHandler
    {
        #region Fields

        private ScaleFunction _function;
        private string _headerTopLine1;
        private string _headerTopLine2;
        private string _headerTopLine3;
        private string _headerTopLine4;
        private string _headerBottomLine1;
        private string _headerBottomLine2;
        #endregion

        #region Constructor

        public ScaleLoadTicketHeaders()
        {
            _function = new ScaleFunction();
            // Parameters stays null, as nothing assigns it.
            _function.Id = ScaleFunctionId.LoadHeaders;
        }

        #endregion

        #region Properties

        public string HeaderTopLine1
        {
            get { return _headerTopLine1; }
            set { _headerTopLine1 = value; }
        }
        public string HeaderTopLine2
        {
            get { return _headerTopLine2; }
            set { _headerTopLine2 = value; }
        }
        public string HeaderTopLine3
        {
            get { return _headerTopLine3; }
            set { _headerTopLine3 = value; }
        }
        public string HeaderTopLine4
        {
            get { return _headerTopLine4; }
            set { _headerTopLine4 = value; }
        }

        public string HeaderBottomLine1
        {
            get { return _headerBottomLine1; }
            set { _headerBottomLine1 = value; }
        }
        public string HeaderBottomLine2
        {
            get { return _headerBottomLine2; }
            set { _headerBottomLine2 = value; }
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
                // Success needs both ReturnValue 0 and a non-empty ReturnData. A null response,
                // another code or an empty payload gives false with no field changed.
                if (response.ReturnValue == 0 && !string.IsNullOrEmpty(response.ReturnData))
                {
                    // Invalid JSON throws out of JsonConvert and out of this method. A payload of
                    // null gives a null object, so no field changes yet true is returned.
                    MaximaHeader maximaHeader = JsonConvert.DeserializeObject<MaximaHeader>(response.ReturnData);
                    if (maximaHeader != null)
                    {
                        // All six fields are overwritten together. A property missing from the
                        // JSON leaves its MaximaHeader value at null, so that line becomes null
                        // here.
                        _headerTopLine1 = maximaHeader.HeaderTopLine1;
                        _headerTopLine2 = maximaHeader.HeaderTopLine2;
                        _headerTopLine3 = maximaHeader.HeaderTopLine3;
                        _headerTopLine4 = maximaHeader.HeaderTopLine4;
                        _headerBottomLine1 = maximaHeader.HeaderBottomLine1;
                        _headerBottomLine2 = maximaHeader.HeaderBottomLine2;
                    }
                    return true;
                }
            }
            return false;
        }

        #endregion
    }
}
