namespace RalnoRa.PosDevices
{
    /// <summary>
    /// Receives the call events of an IcBox caller-id device. <see cref="Flags"/> names the events
    /// the listener wants (several may be combined); IcBox calls the matching method for each.
    /// </summary>
    public interface IIcBoxListener
    {
        IcBoxConnectionInfo Flags { get; }

        void OnAnsweredCall(IcBoxEvent icBoxEvent);

        void OnClosedCall(IcBoxEvent icBoxEvent);

        void OnDialBufferCall(IcBoxEvent icBoxEvent);

        void OnIdentifiedCall(IcBoxEvent icBoxEvent);
    }
}
