using System;

namespace RalnoRa.PosDevices
{
    /// <summary>
    /// What a caller-id box reported about a call (stored with the call's event). One bit each, so
    /// a listener's <see cref="IIcBoxListener.Flags"/> can name several; the older names
    /// (Incoming, Answered, Disconnected) are kept for the screens that use them.
    /// </summary>
    [Flags]
    public enum IcBoxConnectionInfo
    {
        None = 0,
        IdentifiedCall = 1,
        AnsweredCall = 2,
        ClosedCall = 4,
        DialBufferCall = 8,

        Incoming = IdentifiedCall,
        Answered = AnsweredCall,
        Disconnected = ClosedCall
    }
}
