using System;
using RalnoRa;
using Xunit;

namespace Enterprise.Tests.Core
{
    /// <summary>
    /// The core's SAT device callers (the ones SatDllCallFactory hands out per configured vendor)
    /// reaching the SAT device library, here the stand-in of stubs/dllsat through RalnoRa.dll.config.
    /// The callers are made directly: SatDllCallFactory itself waits in the pending list on the SAT
    /// server caller (SatClientDllCaller and the transactional operation manager it uses).
    /// </summary>
    public class BrazilSatTests
    {
        [Fact]
        public void SaleSentToTheSatDeviceIsAnsweredAndNeedsTheActivationCode()
        {
            ISatDllCall sat = new ElginDllCaller();
            const string code = "a1b2c3d4";

            int session = sat.GeraNumeroSessaoInt();
            string activation = sat.AtivarSatStr(session, 1, code, "11222333000181", 35);
            Assert.StartsWith(session + "|04000|", activation);

            session = sat.GeraNumeroSessaoInt();
            string sale = sat.EnviarDadosVendaStr(session, code, "<CFe><infCFe versaoDadosEnt=\"0.08\"/></CFe>");
            string[] fields = sale.Split('|');
            Assert.Equal(session.ToString(), fields[0]);
            Assert.Equal("06000", fields[1]);

            string refused = sat.EnviarDadosVendaStr(sat.GeraNumeroSessaoInt(), "wrong", "<CFe/>");
            Assert.Equal("06001", refused.Split('|')[1]);

            // The device answers again what it answered to the sale's session.
            Assert.Equal(sale, sat.ConsultarNumeroSessaoStr(sat.GeraNumeroSessaoInt(), code, session));
        }

        /// <summary>
        /// Every vendor's library path (each caller imports its own) is mapped to the device library.
        /// </summary>
        [Theory]
        [InlineData(typeof(BematechDllCaller))]
        [InlineData(typeof(ControlIdDllCaller))]
        [InlineData(typeof(DarumaDllCaller))]
        [InlineData(typeof(DefaultSatDllCaller))]
        [InlineData(typeof(DimepDllCaller))]
        [InlineData(typeof(EasySatDllCaller))]
        [InlineData(typeof(Elgin2DllCaller))]
        [InlineData(typeof(EpsonDllCaller))]
        [InlineData(typeof(GertecDllCaller))]
        [InlineData(typeof(NitereDllCaller))]
        [InlineData(typeof(SwedaDllCaller))]
        [InlineData(typeof(TancaDllCaller))]
        public void EveryVendorCallerReachesTheDeviceLibrary(Type caller)
        {
            var sat = (ISatDllCall)Activator.CreateInstance(caller);
            int session = sat.GeraNumeroSessaoInt();
            Assert.Equal(session + "|08000|SAT em operacao", sat.ConsultarSatStr(session));
        }
    }
}
