/*
 * Holds the answer to a series consultation: an OperationResultInfo plus an array of SeriesInfo
 * records. The constructor creates an empty result object, so IsValidResponse only meets a null
 * result if a caller assigns one. InfoSerie stays null until it is set.
 */
namespace RalnoRa.Entities
{
    public class ConsultSeriesCommunicationResp
    {
        private OperationResultInfo _infoResultOperField;
        private SeriesInfo[] _infoSerieField;

        public ConsultSeriesCommunicationResp()
        {
            this._infoResultOperField = new OperationResultInfo();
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

        public SeriesInfo[] InfoSerie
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
                if (this._infoResultOperField != null)
                {
                    // Only the string "2002" counts as success here. A null code, any other code,
                    // or a null result object all give false.
                    if (this._infoResultOperField.CodResultOper == "2002")
                    {
                        return true;
                    }
                }
                return false;
            }
        }
    }
}
