using System;
using System.Threading;
using RalnoRa;
using RalnoRa.Entities.SyncServer.TransactionalOperations;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.Core
{
    /// <summary>
    /// The core's SAT device callers, as SatDllCallFactory hands them out per configured vendor,
    /// reaching the SAT device library, here the stand-in of stubs/dllsat through RalnoRa.dll.config.
    /// </summary>
    public class BrazilSatTests
    {
        /// <summary>
        /// A sale as SatFiscalBO sends it: inside the caller's transaction (a device of this
        /// terminal needs none), a new session, the sale data, and the device's answer read back.
        /// </summary>
        [Fact]
        public void SaleSentToTheSatDeviceIsAnsweredAndNeedsTheActivationCode()
        {
            ISatDllCall sat = SatDllCallFactory.GetInstance(SatDllEnum.Elgin);
            const string code = "a1b2c3d4";

            int session = sat.GeraNumeroSessaoInt();
            string activation = sat.AtivarSatStr(session, 1, code, "11222333000181", 35);
            Assert.StartsWith(session + "|04000|", activation);

            Assert.True(sat.StartTransaction());
            session = sat.GeraNumeroSessaoInt();
            string sale = sat.EnviarDadosVendaStr(session, code, "<CFe><infCFe versaoDadosEnt=\"0.08\"/></CFe>");
            Assert.True(sat.Commit());
            string[] fields = sale.Split('|');
            Assert.Equal(session.ToString(), fields[0]);
            Assert.Equal("06000", fields[1]);

            string refused = sat.EnviarDadosVendaStr(sat.GeraNumeroSessaoInt(), "wrong", "<CFe/>");
            Assert.Equal("06001", refused.Split('|')[1]);

            // The device answers again what it answered to the sale's session.
            Assert.Equal(sale, sat.ConsultarNumeroSessaoStr(sat.GeraNumeroSessaoInt(), code, session));
        }

        /// <summary>
        /// The SAT server's queue of transactions (ConcurrentTimedQueue, as TransactionOperationManagerBase keeps the
        /// terminals' transactions): a transaction committed before its time runs out and started again under its id
        /// stays queued when the first start's time runs out, and no timeout is raised for it.
        /// </summary>
        [Fact]
        public void ATransactionStartedAgainAfterItsCommitOutlivesItsFirstStartsTime()
        {
            var queue = new ConcurrentTimedQueue<QueuedTransaction>();
            int timeouts = 0;
            queue.TimeoutHandler += (sender, transaction) => Interlocked.Increment(ref timeouts);
            Guid id = Guid.NewGuid();

            Assert.True(queue.TryEnqueue(new QueuedTransaction { TransactionId = id }, TimeSpan.FromMilliseconds(200)));
            Assert.True(queue.TryDequeue(out _));
            Assert.True(queue.TryEnqueue(new QueuedTransaction { TransactionId = id }, TimeSpan.FromMinutes(1)));
            Thread.Sleep(600);

            Assert.Equal(0, timeouts);
            Assert.Equal(id, queue.First().TransactionId);
        }

        /// <summary>
        /// Every vendor's library path (each caller imports its own) is mapped to the device library;
        /// a vendor without a caller of its own gets the default one.
        /// </summary>
        [Theory]
        [InlineData(SatDllEnum.Bematech)]
        [InlineData(SatDllEnum.ControlId)]
        [InlineData(SatDllEnum.Daruma)]
        [InlineData(SatDllEnum.Outros)]
        [InlineData(SatDllEnum.Dimep)]
        [InlineData(SatDllEnum.EasySat)]
        [InlineData(SatDllEnum.ElginII)]
        [InlineData(SatDllEnum.Epson)]
        [InlineData(SatDllEnum.Gertec)]
        [InlineData(SatDllEnum.Nitere)]
        [InlineData(SatDllEnum.Sweda)]
        [InlineData(SatDllEnum.Tanca)]
        public void EveryVendorCallerReachesTheDeviceLibrary(SatDllEnum vendor)
        {
            ISatDllCall sat = SatDllCallFactory.GetInstance(vendor);
            int session = sat.GeraNumeroSessaoInt();
            Assert.Equal(session + "|08000|SAT em operacao", sat.ConsultarSatStr(session));
        }

        private class QueuedTransaction : IOperationDetail
        {
            public Guid TransactionId { get; set; }
        }
    }
}
