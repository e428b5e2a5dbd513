/*
 * Exposes the native SAT library GERSAT.dll through managed methods. Each wrapper calls one export
 * with its arguments untouched. When the export returns a pointer, the wrapper copies the ANSI
 * text it points to into a .NET string. A static Random, shared across instances, supplies session
 * numbers that callers feed back as nSessao. The runtime loads the DLL lazily on the first import
 * call, so a load failure appears at that call rather than when the object is constructed.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Net.Sockets;
using RalnoRa.Entities.Brazil.SAT;
using RalnoRa.Entities.SyncServer.TransactionalOperations;

namespace RalnoRa
{
    /// <summary>
    /// Holds no instance fields of its own. All behaviour comes from the static imports and the
    /// shared Random, so separate instances cannot hold different states here.
    /// </summary>
    public class GertecDllCaller : SatClientBase, ISatDllCall, ITransactionalOperationClient
    {
        /// <summary>
        /// The path is relative, so the runtime resolves it against the current directory when the
        /// library loads. A different working directory can make the load fail or pick up another
        /// file.
        /// </summary>
        private const String _dllName = @"..\..\dep\sat\GERSAT.dll";

        #region DLLImports

        /// <summary>
        /// Imports returning IntPtr hand back a null-terminated ANSI string. The two serial-open
        /// imports return an integer, and CloseSerial returns void. Without a CharSet, String
        /// parameters are marshalled as ANSI, which matches the PtrToStringAnsi reads in the
        /// wrappers.
        /// </summary>
        [DllImport(GertecDllCaller._dllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr Base64ToAscii();

        [DllImport(GertecDllCaller._dllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr TrocarCodigoDeAtivacao(Int32 nSessao, String CodigoAtivacao, Int32 opcao, String novoCodigo, String confNovoCodigo);

        [DllImport(GertecDllCaller._dllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AtivarSAT(Int32 nSessao, Int32 subComando, String codigoDeAtivacao, String CNPJ, Int32 cUF);

        [DllImport(GertecDllCaller._dllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ComunicarCertificadoICPBRASIL(Int32 nSessao, String codigoDeAtivacao, String Certificado);

        [DllImport(GertecDllCaller._dllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr EnviarDadosVenda(Int32 nSessao, String codigoDeAtivacao, String dadosVenda);

        /// <summary>
        /// Unlike the Cdecl declarations around it, this import is StdCall. The convention has to
        /// agree with how the export was built, or the stack is unbalanced when the call returns.
        /// </summary>
        [DllImport(GertecDllCaller._dllName, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr CancelarUltimaVenda(Int32 sessao, String cod, String chave, String dadoscancel);

        /// <summary>
        /// No CallingConvention is given here or on CloseSerial, so both take the platform default,
        /// which is StdCall on Windows x86.
        /// </summary>
        [DllImport(GertecDllCaller._dllName)]
        private static extern Int32 AbreSerialSAT(Int32 commPort, Int32 baud, Int32 nBits, Int32 paridade, Int32 nStops);

        [DllImport(GertecDllCaller._dllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ConsultarSAT(Int32 sessao);

        [DllImport(GertecDllCaller._dllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr TesteFimAFim(Int32 nSessao, String codigoDeAtivacao, String dadosVenda);

        [DllImport(GertecDllCaller._dllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ConsultarStatusOperacional(Int32 nSessao, String codigoDeAtivacao);

        [DllImport(GertecDllCaller._dllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ConsultarNumeroSessao(Int32 nSessao, String CodAtivacao, Int32 numeroSessao);

        [DllImport(GertecDllCaller._dllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ConfigurarInterfaceDeRede(Int32 nSessao, String codigoDeAtivacao, String DadosConfiguracao);

        [DllImport(GertecDllCaller._dllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AssociarAssinatura(Int32 nSessao, String codativacao, String CNPJvalue, String assinaturaCNPJs);

        [DllImport(GertecDllCaller._dllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AtualizarSoftwareSAT(Int32 nSessao, String CodigoAtivacao);

        [DllImport(GertecDllCaller._dllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ExtrairLogs(Int32 nSessao, String CodigoAtivacao);

        [DllImport(GertecDllCaller._dllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr BloquearSAT(Int32 nSessao, String CodigoAtivacao);

        [DllImport(GertecDllCaller._dllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr DesbloquearSAT(Int32 nSessao, String CodigoAtivacao);

        [DllImport(GertecDllCaller._dllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 AbreSerialSATM(Int32 commPort, Int32 baud, Int32 nBits, Int32 paridade, Int32 nStops);

        [DllImport(GertecDllCaller._dllName)]
        private static extern void CloseSerial();

        #endregion

        public GertecDllCaller() : base() { }

        /// <summary>
        /// Returns the relative path the imports load, so callers can show or log which library
        /// this caller is bound to.
        /// </summary>
        public String DllFileName { get { return GertecDllCaller._dllName; } }

        public String Base64ToAsciiStr()
        { return Marshal.PtrToStringAnsi(GertecDllCaller.Base64ToAscii()); }

        public String TrocarCodigoDeAtivacaoStr(Int32 nSessao, String CodigoAtivacao, Int32 opcao, String novoCodigo, String confNovoCodigo)
        {
            return Marshal.PtrToStringAnsi(GertecDllCaller.TrocarCodigoDeAtivacao(nSessao, CodigoAtivacao, opcao, novoCodigo, confNovoCodigo));
        }

        /// <summary>
        /// Static, so one generator serves every instance of this class. Random must not be used
        /// from several threads at once, hence the lock.
        /// </summary>
        private static readonly Random _sessionRandom = new Random();

        public Int32 GeraNumeroSessaoInt()
        {
            lock (_sessionRandom)
            {
                // Next's upper bound is exclusive, so values run from 1 to 99998 and never include
                // 0 or 99999. No record of issued numbers is kept, so repeats are possible.
                return _sessionRandom.Next(1, 99999);
            }
        }

        public String AtivarSatStr(Int32 nSessao, Int32 subComando, String codigoDeAtivacao, String CNPJ, Int32 cUF)
        {
            // subComando and cUF are forwarded as raw 32-bit integers, and no validation is done
            // before the call.
            return Marshal.PtrToStringAnsi(GertecDllCaller.AtivarSAT(nSessao, subComando, codigoDeAtivacao, CNPJ, cUF));
        }

        public String ComunicarCertificadoICPBrasilStr(Int32 nSessao, String codigoDeAtivacao, String Certificado)
        {
            return Marshal.PtrToStringAnsi(GertecDllCaller.ComunicarCertificadoICPBRASIL(nSessao, codigoDeAtivacao, Certificado));
        }

        public String EnviarDadosVendaStr(Int32 nSessao, String codigoDeAtivacao, String dadosVenda)
        {
            return Marshal.PtrToStringAnsi(GertecDllCaller.EnviarDadosVenda(nSessao, codigoDeAtivacao, dadosVenda));
        }

        public String CancelarUltimaVendaStr(Int32 nSessao, String codigoDeAtivacao, String chave, String dadosCancelamento)
        {
            // Calls the StdCall import, while the other sale operations go through Cdecl imports.
            return Marshal.PtrToStringAnsi(GertecDllCaller.CancelarUltimaVenda(nSessao, codigoDeAtivacao, chave, dadosCancelamento));
        }

        public String ConsultarSatStr(Int32 sessao)
        {
            return Marshal.PtrToStringAnsi(GertecDllCaller.ConsultarSAT(sessao));
        }

        public String TesteFimAFimStr(Int32 nSessao, String codigoDeAtivacao, String dadosVenda)
        {
            return Marshal.PtrToStringAnsi(GertecDllCaller.TesteFimAFim(nSessao, codigoDeAtivacao, dadosVenda));
        }

        public String ConsultarStatusOperacionalStr(Int32 nSessao, String codigoDeAtivacao)
        {
            return Marshal.PtrToStringAnsi(GertecDllCaller.ConsultarStatusOperacional(nSessao, codigoDeAtivacao));
        }

        public String ConsultarNumeroSessaoStr(Int32 nSessao, String CodAtivacao, Int32 numeroSessao)
        {
            // nSessao and numeroSessao are distinct arguments. Both go to the DLL as given, and
            // the wrapper does not check one against the other.
            return Marshal.PtrToStringAnsi(GertecDllCaller.ConsultarNumeroSessao(nSessao, CodAtivacao, numeroSessao));
        }

        public String ConfigurarInterfaceDeRedeStr(Int32 nSessao, String codigoDeAtivacao, String DadosConfiguracao)
        {
            return Marshal.PtrToStringAnsi(GertecDllCaller.ConfigurarInterfaceDeRede(nSessao, codigoDeAtivacao, DadosConfiguracao));
        }

        public String AssociarAssinaturaStr(Int32 nSessao, String codativacao, String CNPJvalue, String assinaturaCNPJs)
        {
            return Marshal.PtrToStringAnsi(GertecDllCaller.AssociarAssinatura(nSessao, codativacao, CNPJvalue, assinaturaCNPJs));
        }

        public String AtualizarSoftwareSatStr(Int32 nSessao, String CodigoAtivacao)
        {
            return Marshal.PtrToStringAnsi(GertecDllCaller.AtualizarSoftwareSAT(nSessao, CodigoAtivacao));
        }

        public String ExtrairLogsStr(Int32 nSessao, String CodigoAtivacao)
        {
            return Marshal.PtrToStringAnsi(GertecDllCaller.ExtrairLogs(nSessao, CodigoAtivacao));
        }

        public String BloquearSatStr(Int32 nSessao, String CodigoAtivacao)
        {
            return Marshal.PtrToStringAnsi(GertecDllCaller.BloquearSAT(nSessao, CodigoAtivacao));
        }

        public String DesbloquearSatStr(Int32 nSessao, String CodigoAtivacao)
        {
            return Marshal.PtrToStringAnsi(GertecDllCaller.DesbloquearSAT(nSessao, CodigoAtivacao));
        }

        public Int32 AbreSerialSATMInt(Int32 commPort, Int32 baud, Int32 nBits, Int32 paridade, Int32 nStops)
        {
            // Passes the integer result straight through. The wrapper does no interpretation,
            // leaving its meaning to the DLL.
            return GertecDllCaller.AbreSerialSATM(commPort, baud, nBits, paridade, nStops);
        }

        public void CloseSerialCall()
        {
            // No flag records an open port, so this reaches the DLL whether or not
            // AbreSerialSATMInt succeeded earlier.
            GertecDllCaller.CloseSerial();
        }
    }
}
