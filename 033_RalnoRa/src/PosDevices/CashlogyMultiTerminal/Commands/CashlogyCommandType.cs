namespace RalnoRa.PosDevices.CashlogyMultiTerminal.Commands
{
    /// <summary>The kinds of request a POS terminal sends to the multi-terminal server.</summary>
    internal enum CashlogyCommandType
    {
        RawCommand,
        Initialize,
        Exit,
        ChargeTransaction,
        DispenseTransaction,
        CancelTransaction,
        GetServerConfiguration,
        SaveServerConfiguration
    }
}
