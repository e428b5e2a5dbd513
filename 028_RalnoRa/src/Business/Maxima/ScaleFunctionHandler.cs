/*
 * Defines a scale function as an identifier plus a list of string parameters, and the abstract
 * contract for handlers that expose one function and judge its ScaleResponse.
 */
using System.Collections.Generic;

namespace RalnoRa.Business.Maxima
{
    public class ScaleFunction
    {
        #region Properties

        public RalnoRa.Utils.ScaleFunctionId Id { get; set; }

        public List<string> Parameters { get; set; }

        #endregion
    }

    public abstract class ScaleFunctionHandler
    {
        #region Properties

        public abstract ScaleFunction Function { get; }

        #endregion

        #region Public Methods

        /// <summary>
        /// What a true or false result means is left to each subclass.
        /// </summary>
        public abstract bool HandleResponse(ScaleResponse response);

        #endregion
    }
}
