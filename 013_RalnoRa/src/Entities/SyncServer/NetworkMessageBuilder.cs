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
        /// Closes the message. The text form has no closing mark, so the parts written so far are
        /// the whole message.
        /// </summary>
        public void EndMessage()
        {
        }

        public override string ToString()
        {
            return _message.ToString();
        }
    }
}
