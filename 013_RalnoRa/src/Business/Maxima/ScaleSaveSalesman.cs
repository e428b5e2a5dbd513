/*
 * Represents a SaveSalesman request made from the caller's parameter list, plus a check of the
 * reply. Function hands out the request created in the constructor, and HandleResponse reports
 * whether ReturnValue was 0.
 */
using System.Collections.Generic;
using System.IO.Ports;
using Newtonsoft.Json;
using RalnoRa.Utils;

namespace RalnoRa.Business.Maxima
{
    public class ScaleSaveSalesman : ScaleFunctionHandler
    {
        #region Fields

        private ScaleFunction _function;

        #endregion

        #region Constructor

        public ScaleSaveSalesman(List<string> parameters)
        {
            _function = new ScaleFunction();
            _function.Id = ScaleFunctionId.SaveSalesman;
            // The list is shared with the caller, not copied, so mutating it later alters the
            // request; null passes through.
            _function.Parameters = parameters;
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
                // Any response other than a non-null one with ReturnValue 0 returns false; the
                // payload is ignored.
                if (response.ReturnValue == 0)
                {
                    return true;
                }
            }
            return false;
        }

        #endregion
    }
}
