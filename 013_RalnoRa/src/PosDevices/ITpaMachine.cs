using System;
using RalnoRa.Entities;
using RalnoRa.Framework;

namespace RalnoRa.PosDevices
{
    /// <summary>
    /// A card payment terminal driver (loaded through MEF). Operations run asynchronously: the
    /// driver reports progress, the final outcome and the receipts through its events.
    /// </summary>
    public interface ITpaMachine
    {
        /// <summary>Name shown when choosing the driver.</summary>
        string DriverDescription { get; }

        /// <summary>Opens the driver's settings; null when it has none.</summary>
        BasicCommand ShowConfigOperation { get; }

        /// <summary>Run when the application starts with this driver selected; null for none.</summary>
        BasicCommand StartupOperation { get; }

        /// <summary>Run when the application closes; null for none.</summary>
        BasicCommand ShutdownOperation { get; }

        ITpaConfig CurrentConfig { get; }

        event EventHandler<TpaMachineFinalCommunicationEventArgs> RequestFinalCommunication;

        event EventHandler<TpaMachineIntermediateCommunicationEventArgs> RequestIntermediateCommunication;

        event EventHandler<TpaMachineReceiptCommunicationEventArgs> RequestReceiptCommunication;

        void Purchase(decimal total);

        void Refund(decimal total, string operationIdentification);

        void TerminalStatus();

        void VerifyLastTransaction();
    }
}
