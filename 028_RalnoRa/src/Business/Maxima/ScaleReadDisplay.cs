/*
 * Wraps the scale's read-display command. The constructor fixes the function id, a caller passes
 * Function to ScaleManager.Execute, and the reply then goes to HandleResponse, which fills the
 * four display values from the reply's JSON.
 */
using RalnoRa.Utils;
using RalnoRa.Entities;
using Newtonsoft.Json;

namespace RalnoRa.Business.Maxima
{
    public class ScaleReadDisplay : ScaleFunctionHandler
    {
        private ScaleFunction _function;
        private string _weight;
        private string _price;
        private string _import;
        private string _plu;

        public ScaleReadDisplay()
        {
            _function = new ScaleFunction();
            _function.Id = ScaleFunctionId.ReadFromDisplay;
        }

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

        public override ScaleFunction Function
        {
            get { return _function; }
        }

        /// <summary>
        /// Succeeds only for a non-null reply with ReturnValue 0 and non-empty ReturnData. If that
        /// data deserialises to null, the result is still true and the four fields keep their
        /// earlier values. Malformed JSON is not caught here and propagates to the caller.
        /// </summary>
        public override bool HandleResponse(ScaleResponse response)
        {
            if (response != null && response.ReturnValue == 0 && !string.IsNullOrEmpty(response.ReturnData))
            {
                MaximaDisplay display = JsonConvert.DeserializeObject<MaximaDisplay>(response.ReturnData);
                if(display != null)
                {
                    _weight = display.Weight;
                    _price = display.Price;
                    _import = display.Import;
                    _plu = display.Plu;
                }
                return true;
            }
            return false;
        }
    }
}
