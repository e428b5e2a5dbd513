/*
 * Holds what the scales executable reports back: an integer return value, a message and a data
 * string. ScaleManager fills it by deserializing the reply file and sets ReturnValue to -1 itself
 * when the call fails.
 */
namespace RalnoRa.Business.Maxima
{
    using Newtonsoft.Json;
    using Utils;

    public class ScaleResponse
    {
        #region Members

        private int _returnValue;
        private string _returnMessage;
        private string _returnData;

        #endregion

        #region Constructors

        public ScaleResponse()
        {

        }

        #endregion

        #region Properties

        public int ReturnValue
        {
            get
            {
                return _returnValue;
            }
            set
            {
                _returnValue = value;
            }
        }

        public string ReturnMessage
        {
            get
            {
                return _returnMessage;
            }

            set
            {
                _returnMessage = value;
            }
        }

        public string ReturnData {
            get
            {
                return _returnData;
            }

            set
            {
                _returnData = value;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Despite its name, the argument goes straight to JSON deserialization with no Base64
        /// step, and the parsed values are copied into this instance. When deserialization yields
        /// null, the existing fields are left as they were.
        /// </summary>
        public void FromBase64(string base64string)
        {
            var response = JsonConvert.DeserializeObject<ScaleResponse>(base64string);

            if (response != null)
            {
                _returnValue = response.ReturnValue;
                _returnMessage = response.ReturnMessage;
                _returnData = response.ReturnData;
            }
        }

        #endregion
    }
}
