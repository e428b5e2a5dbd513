namespace RalnoRa.PosDevices.Brazil.Tef
{
    /// <summary>
    /// The program's answer to a TEF command: how it ended and what goes back to the TEF server.
    /// </summary>
    public class TefCommandResponse
    {
        public TefCommandStatus Status { get; set; }
        public string ResponseToTefServer { get; set; }
        public string ErrorMessage { get; set; }
    }
}
