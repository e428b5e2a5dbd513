using System;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// Event arguments para um evento que pede para se mostrar os shortcuts configurados para um terminal
    /// </summary>
    public class RequestShortcutKeysEventArgs : EventArgs
    {
        private Int32 _terminalId;

        public RequestShortcutKeysEventArgs(Int32 terminalId)
        {
            _terminalId = terminalId;
        }

        /// <summary>
        /// Set by the handler to report that it served the request. This class never sets it.
        /// </summary>
        public Boolean Handled { get; set; }

        public Int32 TerminalId { get { return _terminalId; } }
    }
}
