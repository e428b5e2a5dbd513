using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.PosDevices;
using RalnoRa.Utils;
using ICashMachine = RalnoRa.ICashMachine;
using ResponseArgs = RalnoRa.PosDevices.ResponseArgs;
using CROperationArgs = RalnoRa.PosDevices.CROperationArgs;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// The cash machine at the back office's point of sale (CashMachineHandlers, as PointOfSaleView
    /// and ReceiptDocumentView answer the screens' CashDroRequest): the cash part of the sale (cash
    /// lines less the change) is asked of the machine, which takes the money and gives the change;
    /// a machine that refuses stops the save.
    /// </summary>
    [Collection(Core.CoreSettingsCollection.Name)]
    public class PointOfSaleCashMachineJobTests
    {
        /// <summary>Answers each request a moment after it is made, as a machine does: accepted or refused.</summary>
        private sealed class AnsweringMachine : ICashMachine
        {
            public bool Accept = true;
            public bool Fails;
            public decimal Requested;
            public string DriverDescription => "test machine";
            public BasicCommand ShowConfigOperation => null;
            public BasicCommand CancellationOperation => null;
            public BasicCommand StartupOperation => null;
            public BasicCommand ShutdownOperation => null;
            public event EventHandler<ResponseArgs> ResponseReceived;
            public event EventHandler<CROperationArgs> CashRegisterOperationReceived;

            public string RequestSaleWithValue(decimal value, RalnoRa.Data.DbUniversal dbContext = null)
            {
                Requested = value;
                if (Fails)
                    throw new InvalidOperationException("no answer from the machine");
                string id = Guid.NewGuid().ToString();
                Task.Delay(100).ContinueWith(t => ResponseReceived?.Invoke(this, new ResponseArgs
                {
                    SuccessfullOperation = Accept, OperationIdentifier = id, TotalInserted = 50m, TotalChange = 50m - value,
                    ExtraData = new ExtraData { Data = "refused" }
                }));
                return id;
            }

            public string RequestPaymentWithValue(decimal value) => RequestSaleWithValue(value);
        }

        [Fact]
        public void TheCashOfASaleGoesThroughTheMachineWhichGivesTheChange()
        {
            ICashMachine previous = CashMachine.Current;
            List<PaymentTypeBE> previousTypes = GlobalVars.GlobalListPaymentType;
            try
            {
                using var database = new Core.SalesDatabase();
                var machine = new AnsweringMachine();
                CashMachine.Current = machine;
                GlobalVars.GlobalListPaymentType = new List<PaymentTypeBE>
                {
                    new PaymentTypeBE { Id = 1, Description = "Cash", RequiresExchange = true, PaymentMechanism = "NU" },
                    new PaymentTypeBE { Id = 3, Description = "Card", PaymentMechanism = "CD" },
                };
                var sale = new SalesDocument { TypeEntity = new XConfigDocumentsTypesBE { CashierFlow = (int)CashierFlow.Credit } };
                sale.PaymentDetails.Add(new InvoicePaymentDetailsBE { PaymentTypeId = 3, Total = 10m });
                sale.PaymentDetails.Add(new InvoicePaymentDetailsBE { PaymentTypeId = 1, Total = 50m });
                sale.PaymentDetails.Add(new InvoicePaymentDetailsBE { PaymentTypeId = 1, Total = -12.70m, IsChange = true });

                var args = new CashMachineReturnArgs();
                CashMachineHandlers.CashMachineTransactionRequest(null, args, sale);
                Assert.Equal(37.30m, machine.Requested);
                Assert.True(args.WentThroughCashMachine);
                Assert.True(args.Handled);
                Assert.Equal(50m, args.TotalInserted);
                Assert.Equal(12.70m, args.TotalChange);

                machine.Accept = false;
                var refused = new CashMachineReturnArgs();
                CashMachineHandlers.CashMachineTransactionRequest(null, refused, sale);
                Assert.True(refused.WentThroughCashMachine);
                Assert.False(refused.Handled);
            }
            finally
            {
                CashMachine.Current = previous;
                GlobalVars.GlobalListPaymentType = previousTypes;
            }
        }

        /// <summary>A machine whose driver fails on the request stops the save as a refusal does.</summary>
        [Fact]
        public void AMachineThatFailsOnTheRequestStopsTheSave()
        {
            ICashMachine previous = CashMachine.Current;
            try
            {
                using var database = new Core.SalesDatabase();
                CashMachine.Current = new AnsweringMachine { Fails = true };
                var manager = new CashMachineTransactionManager(database.Context);
                manager.Sale(10m);
                Assert.False(manager.WaitForCompletion());
            }
            finally
            {
                CashMachine.Current = previous;
            }
        }
    }
}
