/*
 * Reads four advertising lines from a reply. The constructor fixes the request id to
 * LoadAdvertising, and Function hands that request out. HandleResponse then takes the reply and
 * copies the lines from the JSON in ReturnData into the fields behind AdvertisingLine1 to
 * AdvertisingLine4. The lines keep their earlier values, or those set through the properties,
 * until a reply is accepted.
 */
using System.IO.Ports;
using Newtonsoft.Json;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Business.Maxima
{
    public class ScaleLoadAdvertising : ScaleFunctionHandler
    {
        #region Fields

        private ScaleFunction _function;
        private string _advertisingLine1;
        private string _advertisingLine2;
        private string _advertisingLine3;
        private string _advertisingLine4;

        #endregion

        #region Constructor

        public ScaleLoadAdvertising()
        {
            // Parameters is never set here, so it stays null.
            _function = new ScaleFunction();
            _function.Id = ScaleFunctionId.LoadAdvertising;
        }

        #endregion

        #region Properties

        public string AdvertisingLine1
        {
            get { return _advertisingLine1; }
            set { _advertisingLine1 = value; }
        }
        public string AdvertisingLine2
        {
            get { return _advertisingLine2; }
            set { _advertisingLine2 = value; }
        }
        public string AdvertisingLine3
        {
            get { return _advertisingLine3; }
            set { _advertisingLine3 = value; }
        }
        public string AdvertisingLine4
        {
            get { return _advertisingLine4; }
            set { _advertisingLine4 = value; }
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
                // A reply counts only with ReturnValue 0 and non-empty ReturnData. A null response
                // or any other code returns false and leaves the lines untouched.
                if (response.ReturnValue == 0 && !string.IsNullOrEmpty(response.ReturnData))
                {
                    // Malformed JSON makes JsonConvert throw, and that exception leaves this
                    // method. The text null yields a null object, which leaves the lines as they
                    // were but still returns true.
                    MaximaAdvertising advertising = JsonConvert.DeserializeObject<MaximaAdvertising>(response.ReturnData);
                    if (advertising != null)
                    {
                        _advertisingLine1 = advertising.AdvertisingLine1;
                        _advertisingLine2 = advertising.AdvertisingLine2;
                        _advertisingLine3 = advertising.AdvertisingLine3;
                        _advertisingLine4 = advertising.AdvertisingLine4;
                    }
                    return true;
                }
            }
            return false;
        }

        #endregion
    }
}
