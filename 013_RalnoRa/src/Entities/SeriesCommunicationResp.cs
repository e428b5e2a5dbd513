/*
 * Result of a single series operation: it records which operation was performed, the
 * OperationResultInfo and one SeriesInfo. IsValidResponse picks the expected success code from the
 * operation: "2001" for Register, "2003" for Cancel and "2004" for Finish. The consultation
 * response class uses "2002" instead. Operation must match the call that actually produced the
 * response, or a real success reads as invalid.
 */
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    public class SeriesCommunicationResp
    {
        private SeriesCommunicationOperation _operation;
        private OperationResultInfo _infoResultOperField;
        private SeriesInfo _infoSerieField;

        /// <summary>
        /// The operation is fixed here, but the Operation setter can change it later, and that also
        /// changes which result code IsValidResponse accepts.
        /// </summary>
        public SeriesCommunicationResp(SeriesCommunicationOperation operation)
        {
            this._operation = operation;
            this._infoResultOperField = new OperationResultInfo();
        }

        public SeriesCommunicationOperation Operation
        {
            get
            {
                return this._operation;
            }
            set
            {
                this._operation = value;
            }
        }

        public OperationResultInfo InfoResultOper
        {
            get
            {
                return this._infoResultOperField;
            }
            set
            {
                this._infoResultOperField = value;
            }
        }

        public SeriesInfo InfoSerie
        {
            get
            {
                return this._infoSerieField;
            }
            set
            {
                this._infoSerieField = value;
            }
        }

        public bool IsValidResponse
        {
            get
            {
                // The result is null only if a caller assigned null, because the constructor
                // always creates one.
                if (this._infoResultOperField == null)
                {
                    return false;
                }
                else
                {
                    // For example, Operation=Cancel with code "2001" returns false even though
                    // "2001" is the Register success code. Any operation value not listed falls
                    // through to false.
                    switch (this._operation)
                    {
                        case SeriesCommunicationOperation.Register:
                            if (this._infoResultOperField.CodResultOper == "2001")
                            {
                                return true;
                            }
                            break;

                        case SeriesCommunicationOperation.Cancel:
                            if (this._infoResultOperField.CodResultOper == "2003")
                            {
                                return true;
                            }
                            break;

                        case SeriesCommunicationOperation.Finish:
                            if (this._infoResultOperField.CodResultOper == "2004")
                            {
                                return true;
                            }
                            break;
                    }
                    return false;
                }
            }
        }
    }
}
