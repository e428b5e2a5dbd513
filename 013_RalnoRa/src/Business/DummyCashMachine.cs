using System;
using RalnoRa.Data;
using RalnoRa.Framework;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Business
{
    /// <summary>
    /// The "no cash machine" choice: always first in the driver list, never counts as a configured
    /// machine, takes and pays nothing and raises no events.
    /// </summary>
    public class DummyCashMachine : ICashMachine
    {
        public string DriverDescription => $"({Language.Translate(35397)})";

        public BasicCommand ShowConfigOperation => null;

        public BasicCommand CancellationOperation => null;

        public BasicCommand StartupOperation => null;

        public BasicCommand ShutdownOperation => null;

#pragma warning disable 67
        public event EventHandler<PosDevices.ResponseArgs> ResponseReceived;
        public event EventHandler<PosDevices.CROperationArgs> CashRegisterOperationReceived;
#pragma warning restore 67

        public string RequestSaleWithValue(decimal value, DbUniversal dbContext = null)
        {
            return string.Empty;
        }

        public string RequestPaymentWithValue(decimal value)
        {
            return string.Empty;
        }
    }
}
