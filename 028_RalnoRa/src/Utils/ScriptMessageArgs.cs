using System;

namespace RalnoRa.Utils
{
    public class ScriptMessageArgs : EventArgs
    {
        public ScriptMessageArgs()
        {
            
        }

        public MessageType Type { get; set; }

        public string Message { get; set; }

        public enum MessageType
        {
            Information,
            Warning,
            Error
        }
    }
}
