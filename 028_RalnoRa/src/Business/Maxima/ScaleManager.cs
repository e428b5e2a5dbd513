namespace RalnoRa.Business.Maxima
{
    using Utils;
    using System.Collections.Generic;
	using RalnoRa.Data;

    /// <summary>
    /// Sends advertising data to the scale; success means a reply whose return value is 0.
    /// </summary>
    public class ScaleSaveAdvertising : ScaleFunctionHandler
    {
        private ScaleFunction _function;

        public ScaleSaveAdvertising(List<string> parameters)
        {
            _function = new ScaleFunction();
            _function.Id = ScaleFunctionId.SaveAdvertising;
            _function.Parameters = parameters;
        }

        public override ScaleFunction Function
        {
            get
            {
                return _function;
            }
        }

        /// <summary>
        /// A null reply and any nonzero return value, including the -1 used for failures, both
        /// count as failure.
        /// </summary>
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

    /// <summary>
    /// Sends barcode format settings; the parameter list is passed through unchanged.
    /// </summary>
    public class ScaleSaveBarcodeFormat : ScaleFunctionHandler
    {
        private ScaleFunction _function;

        public ScaleSaveBarcodeFormat(List<string> parameters)
        {
            _function = new ScaleFunction();
            _function.Id = ScaleFunctionId.SaveBarcode;
            _function.Parameters = parameters;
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

    /// <summary>
    /// Sends family data; succeeds only on a return value of 0.
    /// </summary>
    public class ScaleSaveFamilies : ScaleFunctionHandler
    {
        private ScaleFunction _function;

        public ScaleSaveFamilies(List<string> parameters)
        {
            _function = new ScaleFunction();
            _function.Id = ScaleFunctionId.SaveFamilies;
            _function.Parameters = parameters;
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

    /// <summary>
    /// Sends PLU records, such as strings built from MaximaPLU, as the parameter list.
    /// </summary>
    public class ScaleSavePLU : ScaleFunctionHandler
    {
        private ScaleFunction _function;

        public ScaleSavePLU(List<string> parameters)
        {
            _function = new ScaleFunction();
            _function.Id = ScaleFunctionId.SavePLU;
            _function.Parameters = parameters;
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

    /// <summary>
    /// Sends PLU key records, such as strings built from MaximaPLUKey.
    /// </summary>
    public class ScaleSavePLUKeys : ScaleFunctionHandler
    {
        private ScaleFunction _function;

        public ScaleSavePLUKeys(List<string> parameters)
        {
            _function = new ScaleFunction();
            _function.Id = ScaleFunctionId.SavePLUKey;
            _function.Parameters = parameters;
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

    /// <summary>
    /// Sends salesman data; succeeds only on a return value of 0.
    /// </summary>
    public class ScaleSaveSalesman : ScaleFunctionHandler
    {
        private ScaleFunction _function;

        public ScaleSaveSalesman(List<string> parameters)
        {
            _function = new ScaleFunction();
            _function.Id = ScaleFunctionId.SaveSalesman;
            _function.Parameters = parameters;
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

    /// <summary>
    /// Sends tax groups; succeeds only on a return value of 0.
    /// </summary>
    public class ScaleSaveTaxGroup : ScaleFunctionHandler
    {
        private ScaleFunction _function;

        public ScaleSaveTaxGroup(List<string> parameters)
        {
            _function = new ScaleFunction();
            _function.Id = ScaleFunctionId.SaveTaxGroup;
            _function.Parameters = parameters;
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

    /// <summary>
    /// Sends ticket headers; succeeds only on a return value of 0.
    /// </summary>
    public class ScaleSaveTicketHeaders : ScaleFunctionHandler
    {
        private ScaleFunction _function;

        public ScaleSaveTicketHeaders(List<string> parameters)
        {
            _function = new ScaleFunction();
            _function.Id = ScaleFunctionId.SaveHeaders;
            _function.Parameters = parameters;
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
