using System;

namespace RalnoRa
{
    /// <summary>
    /// A cash machine driver (cash recycler) loaded through MEF: it takes or pays an amount and
    /// reports the outcome through its events; configuration, start-up, shut-down and
    /// cancellation are commands the screens run (null when the driver has none).
    /// </summary>
    public interface ICashMachine
    {
        string DriverDescription { get; }

        Framework.BasicCommand ShowConfigOperation { get; }

        Framework.BasicCommand CancellationOperation { get; }

        Framework.BasicCommand StartupOperation { get; }

        Framework.BasicCommand ShutdownOperation { get; }

        event EventHandler<PosDevices.ResponseArgs> ResponseReceived;
        event EventHandler<PosDevices.CROperationArgs> CashRegisterOperationReceived;

        /// <summary>Asks the machine to take <paramref name="value"/>; returns the operation's identification.</summary>
        string RequestSaleWithValue(decimal value, Data.DbUniversal dbContext = null);

        /// <summary>Asks the machine to pay out <paramref name="value"/>; returns the operation's identification.</summary>
        string RequestPaymentWithValue(decimal value);
    }
}
