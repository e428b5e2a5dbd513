using System;
using System.Threading.Tasks;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.PosDevices;
using RalnoRa.ViewModel;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// The card terminal dialog of the back office (TPAIngenicoCommunicationViewModel, as the
    /// receipt and sales screens open it for a card payment line): the charge accepted by the
    /// terminal gives the line the terminal's identification and the dialog closes; a refused one
    /// closes cancelled with nothing kept.
    /// </summary>
    [Collection(Core.CoreSettingsCollection.Name)]
    public class CardTerminalDialogJobTests
    {
        /// <summary>Answers each charge at once, as a terminal does when it is done: accepted (with its identification) or refused.</summary>
        private sealed class AnsweringTerminal : ITpaMachine
        {
            public bool Accept;
            public bool AskVerify;
            public bool Unreachable;
            public string DriverDescription => "test terminal";
            public BasicCommand ShowConfigOperation => null;
            public BasicCommand StartupOperation => null;
            public BasicCommand ShutdownOperation => null;
            public ITpaConfig CurrentConfig { get; } = new TpaMyPosGo2Config { PrintMode = TPAPrintMode.Disabled };
            public event EventHandler<TpaMachineFinalCommunicationEventArgs> RequestFinalCommunication;
            public event EventHandler<TpaMachineIntermediateCommunicationEventArgs> RequestIntermediateCommunication;
            public event EventHandler<TpaMachineReceiptCommunicationEventArgs> RequestReceiptCommunication;
            public void Purchase(decimal total)
            {
                if (Unreachable)
                    throw new InvalidOperationException("terminal unreachable");
                RequestFinalCommunication?.Invoke(this, new TpaMachineFinalCommunicationEventArgs(Accept, Accept ? "ID-" + total : "refused") { AskVerifyOperation = AskVerify });
            }
            public void Refund(decimal total, string operationIdentification) => Purchase(total);
            public void TerminalStatus() { }
            public void VerifyLastTransaction() { }
        }

        [Fact]
        public void ACardPaymentIsChargedThroughTheTerminalOrRefused()
        {
            IMessageDispatcher previousDispatcher = MessageDispatcher.Dispatcher;
            ITpaMachine previousMachine = TpaMachine.Current;
            MessageDispatcher.Dispatcher = new PlainMessageDispatcher();
            try
            {
                using var database = new Core.SalesDatabase();
                var terminal = new AnsweringTerminal { Accept = true };
                TpaMachine.Current = terminal;
                var payment = new InvoicePaymentDetailsBE { PaymentTypeId = 3, Total = 12.50m };
                var dialog = new TPAIngenicoCommunicationViewModel(payment, null);
                bool? cancelled = null;
                dialog.CloseWindowRequest += (sender, e) => cancelled = e.Cancel;
                dialog.Purchase();
                Assert.False(cancelled);
                Assert.Equal("ID-12.50", dialog.TPAPaymentDetail.PaymentIdentification);
                Assert.Equal(dialog.TPAPaymentDetail.Guid, payment.ChildGuid);

                terminal.Accept = false;
                var refused = new TPAIngenicoCommunicationViewModel(new InvoicePaymentDetailsBE { Total = 5m }, null);
                refused.CloseWindowRequest += (sender, e) => cancelled = e.Cancel;
                refused.Purchase();
                Assert.True(cancelled);
                Assert.Null(refused.TPAPaymentDetail);
            }
            finally
            {
                TpaMachine.Current = previousMachine;
                MessageDispatcher.Dispatcher = previousDispatcher;
            }
        }

        /// <summary>
        /// A charge the terminal cannot answer (it throws, or it refuses and offers a check of the
        /// last transaction that the cashier declines) closes the dialog cancelled instead of
        /// waiting for ever.
        /// </summary>
        [Theory]
        [InlineData(true, false)]
        [InlineData(false, true)]
        public void AChargeThatEndsWithoutAnAnswerClosesTheDialogCancelled(bool unreachable, bool askVerify)
        {
            IMessageDispatcher previousDispatcher = MessageDispatcher.Dispatcher;
            ITpaMachine previousMachine = TpaMachine.Current;
            MessageDispatcher.Dispatcher = new PlainMessageDispatcher { Answer = MessageResult.No };
            try
            {
                using var database = new Core.SalesDatabase();
                TpaMachine.Current = new AnsweringTerminal { Unreachable = unreachable, AskVerify = askVerify };
                var dialog = new TPAIngenicoCommunicationViewModel(new InvoicePaymentDetailsBE { Total = 5m }, null);
                bool? cancelled = null;
                dialog.CloseWindowRequest += (sender, e) => cancelled = e.Cancel;
                Assert.True(Task.Run(dialog.Purchase).Wait(TimeSpan.FromSeconds(30)));
                Assert.True(cancelled);
            }
            finally
            {
                TpaMachine.Current = previousMachine;
                MessageDispatcher.Dispatcher = previousDispatcher;
            }
        }
    }
}
