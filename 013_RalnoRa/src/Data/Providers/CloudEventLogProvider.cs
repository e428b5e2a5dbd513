using System.Data;
using RalnoRa.Entities;

namespace RalnoRa.Data.Providers
{
    /// <summary>
    /// Writes the cloud synchronization events (table CloudEventLog).
    /// </summary>
    public class CloudEventLogProvider
    {
        /// <summary>The column's width; longer messages are cut.</summary>
        private const int MaxMessageLength = 1000;

        private readonly DbUniversal _currentDb;

        public CloudEventLogProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        public bool Insert(CloudEventLog log)
        {
            string message = log.Message ?? string.Empty;
            if (message.Length > MaxMessageLength)
                message = message.Substring(0, MaxMessageLength);

            return _currentDb.ExecuteCommand(
                "INSERT INTO CloudEventLog (EventType, EventCategory, Date, Message) VALUES (@p_eventType, @p_eventCategory, @p_date, @p_message);",
                new IDbDataParameter[]
                {
                    _currentDb.CreateParameter("@p_eventType", log.EventType ?? string.Empty),
                    _currentDb.CreateParameter("@p_eventCategory", log.EventCategory ?? string.Empty),
                    _currentDb.CreateParameter("@p_date", log.Date),
                    _currentDb.CreateParameter("@p_message", message)
                }) > 0;
        }
    }
}
