using System.Collections.Generic;
using System.IO.Ports;
using Newtonsoft.Json;
using RalnoRa.Utils;

namespace RalnoRa.Business.Maxima
{
    public class ScaleFunction
    {
        #region Properties

        public ScaleFunctionId Id { get; set; }

        public List<string> Parameters { get; set; }

        #endregion
    }

    public abstract class ScaleFunctionHandler
    {
        #region Properties

        /// <summary>
        /// Gets the function.
        /// </summary>
        /// <value>
        /// The function.
        /// </value>
        public abstract ScaleFunction Function { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Handles the response.
        /// </summary>
        /// <param name="response">The response.</param>
        /// <returns></returns>
        public abstract bool HandleResponse(ScaleResponse response);

        #endregion
    }
}
