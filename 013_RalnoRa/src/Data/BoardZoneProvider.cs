using System.Data;

namespace RalnoRa.Data
{
    /// <summary>
    /// Board (table) zones (table BoardZones): the ranges of board numbers of the sale areas.
    /// </summary>
    public class BoardZoneProvider
    {
        private readonly DbUniversal _currentDb;

        public BoardZoneProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        /// <summary>Whether a zone's range holds the board number.</summary>
        public bool VerifyIfExistInRange(int boardNumber)
        {
            return _currentDb.GetDataRow("SELECT Id FROM BoardZones WHERE @p_board BETWEEN InitialValue AND FinalValue LIMIT 1;",
                _currentDb.CreateParameter("@p_board", boardNumber)) != null;
        }
    }
}
