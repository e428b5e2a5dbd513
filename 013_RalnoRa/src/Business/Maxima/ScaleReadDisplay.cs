/*
 * Reads what a reply reports for weight, price, import and PLU. The constructor fixes the request
 * id to ReadFromDisplay, and Function exposes it. HandleResponse parses the JSON in ReturnData
 * into the four string fields behind the matching properties, and they keep old values when no
 * reply is accepted.
 */
using System.IO.Ports;
using Newtonsoft.Json;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Business.Maxima
{
    public class ScaleReadDisplay : ScaleFunctionHandler
    {
        #region Fields

        private ScaleFunction _function;
        private string _weight;
        private string _price;
        private string _import;
        private string _plu;

        #endregion

        #region Constructor

        public ScaleReadDisplay()
        {
            _function = new ScaleFunction();
            _function.Id = ScaleFunctionId.ReadFromDisplay;
        }

        #endregion

        #region Properties

        public string Weight
        {
            get { return _weight; }
            set { _weight = value; }
        }
        public string Price
        {
            get { return _price; }
            set { _price = value; }
        }
        public string Import
        {
            get { return _import; }
            set { _import = value; }
        }
        public string Plu
        {
            get { return _plu; }
            set { _plu = value; }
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
                // Only ReturnValue 0 with non-empty ReturnData is accepted. Any other case,
                // including a null response, returns false.
                if (response.ReturnValue == 0 && !string.IsNullOrEmpty(response.ReturnData))
                {
                    MaximaDisplay maximaDysplay = JsonConvert.DeserializeObject<MaximaDisplay>(response.ReturnData);
                    if (maximaDysplay != null)
                    {
                        // Values are stored as the text received with no number parsing, so
                        // callers convert Weight, Price and Import themselves. A property absent
                        // from the JSON sets its field to null.
                        _weight = maximaDysplay.Weight;
                        _price = maximaDysplay.Price;
                        _import = maximaDysplay.Import;
                        _plu = maximaDysplay.Plu;
                    }
                    return true;
                }
            }
            return false;
        }

        #endregion
    }
}
