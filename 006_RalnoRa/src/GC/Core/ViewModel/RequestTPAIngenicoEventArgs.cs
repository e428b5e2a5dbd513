using System;
using RalnoRa.Entities;
using System.ComponentModel;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// Event arguments para um evento que pede ao view para fazer uma operação via Ingenico
    /// TPA
    /// </summary>
    public class RequestTPAIngenicoEventArgs : HandledEventArgs
    {
        private TerminalBE _terminal;

        public RequestTPAIngenicoEventArgs(TerminalBE terminal)
        {
            _terminal = terminal;
        }

        /// <summary>
        /// Settable, so a handler can replace the terminal. Handled comes from HandledEventArgs and
        /// starts as false.
        /// </summary>
        public TerminalBE Terminal
        {
            get { return _terminal; }
            set { _terminal = value; }
        }
    }
}
