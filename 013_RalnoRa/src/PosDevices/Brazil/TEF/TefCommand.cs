namespace RalnoRa.PosDevices.Brazil.Tef
{
    /// <summary>
    /// A request of the TEF client (show a message, ask a value, print...) handed to the program's
    /// command processor while a transaction runs.
    /// </summary>
    public abstract class TefCommand
    {
        /// <summary>
        /// The client's code for what is asked.
        /// </summary>
        public string Command { get; set; }
    }
}
