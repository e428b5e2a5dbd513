namespace RalnoRa.Business.Maxima
{
    using Utils;
    using System.Collections.Generic;
	using RalnoRa.Data;

    /// <summary>
    /// Sends advertising data to the scale; success means a reply whose return value is 0.
    /// </summary>

    /// <summary>
    /// Sends barcode format settings; the parameter list is passed through unchanged.
    /// </summary>

    /// <summary>
    /// Sends family data; succeeds only on a return value of 0.
    /// </summary>

    /// <summary>
    /// Sends PLU records, such as strings built from MaximaPLU, as the parameter list.
    /// </summary>

    /// <summary>
    /// Sends PLU key records, such as strings built from MaximaPLUKey.
    /// </summary>

    /// <summary>
    /// Sends salesman data; succeeds only on a return value of 0.
    /// </summary>

    /// <summary>
    /// Sends tax groups; succeeds only on a return value of 0.
    /// </summary>

    /// <summary>
    /// Sends ticket headers; succeeds only on a return value of 0.
    /// </summary>

    /// <summary>
    /// Takes no parameters, so Parameters stays null in the serialized function.
    /// </summary>
    public class ScaleTestConnection : ScaleFunctionHandler
    {
        private ScaleFunction _function;

        /// <summary>
        /// Only the function id is set; the scale's reply decides whether the connection works.
        /// </summary>
        public ScaleTestConnection()
        {
            _function = new ScaleFunction();
            _function.Id = ScaleFunctionId.TestConnection;
        }

        public override ScaleFunction Function
        {
            get
            {
                return _function;
            }
        }

        public override bool HandleResponse(ScaleResponse response)
        {
            if (response != null
                && response.ReturnValue == 0)
            {
                return true;
            }

            return false;
        }
    }
}
