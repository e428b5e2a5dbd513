using System.Text;
using RalnoRa.Utils;

namespace RalnoRa.Entities.SyncServer
{
    /// <summary>
    /// Builds the text of a sync message: the identifier, then one "[NP]KEY[EQ]value" part per
    /// parameter (see NetworkMessageUtils, which reads them back).
    /// </summary>
    public class NetworkMessageBuilder
    {
        private readonly StringBuilder _message = new StringBuilder();

        public void IdentifyMessage(string identifier)
        {
            _message.IdentifyMessage(identifier);
        }

        public void AddMessageParameter(string key, string value)
        {
            _message.AddMessageParameter(key, value);
        }

        public void AddMessageParameter(string key, int value)
        {
            _message.AddMessageParameter(key, value);
        }

        public void AddMessageParameter(string key, bool value)
        {
            _message.AddMessageParameter(key, value);
        }

        /// <summary>
        /// Closes the message with the end-of-message mark the receiving side splits messages on.
        /// </summary>
        public void EndMessage()
        {
            _message.Append(NetworkLanguage.NEW_MESSAGE_END_OF_MESSAGE);
        }

        public override string ToString()
        {
            return _message.ToString();
        }
    }
}
