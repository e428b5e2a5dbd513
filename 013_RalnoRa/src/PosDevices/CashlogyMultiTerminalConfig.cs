using RalnoRa.Entities;

namespace RalnoRa.PosDevices
{
    /// <summary>
    /// Where this terminal reaches the shared Cashlogy server (several terminals, one machine), and whether the machine may start from the back office. Stored per terminal.
    /// </summary>
    public class CashlogyMultiTerminalConfig : CashlogyConfig
    {
        public CashlogyMultiTerminalConfig()
        {
            IP = "127.0.0.1";
            Port = 8092;
        }

        public override string Id => "CashlogyMultiTerminalConfig";
    }
}
