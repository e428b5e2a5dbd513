/*
 * Wraps the native SAT library GEREPSONSAT.dll for managed callers. Each wrapper passes its
 * arguments unchanged to one imported export. For exports that return a pointer, the wrapper
 * copies the ANSI text behind it into a .NET string. The only shared state is a static Random that
 * draws session numbers, which callers then pass back in as nSessao. The runtime loads the library
 * on the first call into any import, so a missing or misplaced DLL fails at that call, not in the
 * constructor.
 */
using RalnoRa.Entities.Brazil.SAT;
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Net.Sockets;
using RalnoRa.Entities.SyncServer.TransactionalOperations;

namespace RalnoRa
{
    /// <summary>
    /// This class declares no instance fields, so every instance behaves the same and all of them
    /// share the static imports and the session Random.
    /// </summary>
    public class EpsonDllCaller : SatClientBase, ISatDllCall, ITransactionalOperationClient
    {
        /// <summary>
        /// The path is relative, so at load time it resolves against the process's current
        /// directory. Starting the program from another directory changes which file is found, if
        /// any.
        /// </summary>
        private const string _dllName = @"..\..\dep\sat\GEREPSONSAT.dll";

        #region DLLImports

        /// <summary>
        /// Most imports return a pointer to a null-terminated ANSI string. AbreSerialSAT and
        /// AbreSerialSATM return an integer, and CloseSerial returns nothing. No CharSet is given,
        /// so String arguments are marshalled as ANSI, which matches how the results are read back.
        /// </summary>
        [DllImport(EpsonDllCaller._dllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr Base64ToAscii();

        [DllImport(EpsonDllCaller._dllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr TrocarCodigoDeAtivacao(Int32 nSessao, String CodigoAtivacao, Int32 opcao, String novoCodigo, String confNovoCodigo);

        [DllImport(EpsonDllCaller._dllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AtivarSAT(Int32 nSessao, Int32 subComando, String codigoDeAtivacao, String CNPJ, Int32 cUF);

        [DllImport(EpsonDllCaller._dllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ComunicarCertificadoICPBRASIL(Int32 nSessao, String codigoDeAtivacao, String Certificado);

        [DllImport(EpsonDllCaller._dllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr EnviarDadosVenda(Int32 nSessao, String codigoDeAtivacao, String dadosVenda);

        /// <summary>
        /// This import is declared StdCall while its neighbours are Cdecl. The declared convention
        /// must match how the DLL exports the function, because a mismatch leaves the stack
        /// unbalanced after the call.
        /// </summary>
        [DllImport(EpsonDllCaller._dllName, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr CancelarUltimaVenda(Int32 sessao, String cod, String chave, String dadoscancel);

        /// <summary>
        /// With no CallingConvention set, this import and CloseSerial use the platform default,
        /// which is StdCall on Windows x86.
        /// </summary>
        [DllImport(EpsonDllCaller._dllName)]
        private static extern Int32 AbreSerialSAT(Int32 commPort, Int32 baud, Int32 nBits, Int32 paridade, Int32 nStops);

        [DllImport(EpsonDllCaller._dllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ConsultarSAT(Int32 sessao);

        [DllImport(EpsonDllCaller._dllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr TesteFimAFim(Int32 nSessao, String codigoDeAtivacao, String dadosVenda);

        [DllImport(EpsonDllCaller._dllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ConsultarStatusOperacional(Int32 nSessao, String codigoDeAtivacao);

        [DllImport(EpsonDllCaller._dllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ConsultarNumeroSessao(Int32 nSessao, String CodAtivacao, Int32 numeroSessao);

        [DllImport(EpsonDllCaller._dllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ConfigurarInterfaceDeRede(Int32 nSessao, String codigoDeAtivacao, String DadosConfiguracao);

        [DllImport(EpsonDllCaller._dllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AssociarAssinatura(Int32 nSessao, String codativacao, String CNPJvalue, String assinaturaCNPJs);

        [DllImport(EpsonDllCaller._dllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AtualizarSoftwareSAT(Int32 nSessao, String CodigoAtivacao);

        [DllImport(EpsonDllCaller._dllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ExtrairLogs(Int32 nSessao, String CodigoAtivacao);

        [DllImport(EpsonDllCaller._dllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr BloquearSAT(Int32 nSessao, String CodigoAtivacao);

        [DllImport(EpsonDllCaller._dllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr DesbloquearSAT(Int32 nSessao, String CodigoAtivacao);

        [DllImport(EpsonDllCaller._dllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 AbreSerialSATM(Int32 commPort, Int32 baud, Int32 nBits, Int32 paridade, Int32 nStops);

        [DllImport(EpsonDllCaller._dllName)]
        private static extern void CloseSerial();

        #endregion

        public EpsonDllCaller() : base() { }

        /// <summary>
        /// Returns the same relative path the imports bind to, so callers can report which library
        /// this caller uses.
        /// </summary>
        public String DllFileName { get { return EpsonDllCaller._dllName; } }

        public String Base64ToAsciiStr()
        {
            // PtrToStringAnsi reads up to the first null byte and returns null when the DLL
            // returns a null pointer, so every Str wrapper here can return null.
            return Marshal.PtrToStringAnsi(Base64ToAscii());
        }

        public String TrocarCodigoDeAtivacaoStr(Int32 nSessao, String CodigoAtivacao, Int32 opcao, String novoCodigo, String confNovoCodigo)
        {
            return Marshal.PtrToStringAnsi(TrocarCodigoDeAtivacao(nSessao, CodigoAtivacao, opcao, novoCodigo, confNovoCodigo));
        }

        /// <summary>
        /// A single Random is shared by all instances of this class. Random is not thread-safe,
        /// which is why the method below locks on it.
        /// </summary>
        private static readonly Random _sessionRandom = new Random();

        public Int32 GeraNumeroSessaoInt()
        {
            lock (_sessionRandom)
            {
                // The upper bound is exclusive, so results run from 1 to 99998; for example, zero
                // and 99999 are never produced. Issued numbers are not recorded, so two calls can
                // return the same value.
                return _sessionRandom.Next(1, 99999);
            }
        }

        public String AtivarSatStr(Int32 nSessao, Int32 subComando, String codigoDeAtivacao, String CNPJ, Int32 cUF)
        {
            // subComando and cUF reach the DLL as plain 32-bit integers, with no range check on
            // this side.
            return Marshal.PtrToStringAnsi(AtivarSAT(nSessao, subComando, codigoDeAtivacao, CNPJ, cUF));
        }

        public String ComunicarCertificadoICPBrasilStr(Int32 nSessao, String codigoDeAtivacao, String Certificado)
        {
            return Marshal.PtrToStringAnsi(ComunicarCertificadoICPBRASIL(nSessao, codigoDeAtivacao, Certificado));
        }

        public String EnviarDadosVendaStr(Int32 nSessao, String codigoDeAtivacao, String dadosVenda)
        {
            return Marshal.PtrToStringAnsi(EnviarDadosVenda(nSessao, codigoDeAtivacao, dadosVenda));
        }

        public String CancelarUltimaVendaStr(Int32 nSessao, String codigoDeAtivacao, String chave, String dadosCancelamento)
        {
            // This call goes through the StdCall import, unlike the sale-sending wrapper above it.
            return Marshal.PtrToStringAnsi(CancelarUltimaVenda(nSessao, codigoDeAtivacao, chave, dadosCancelamento));
        }

        public String ConsultarSatStr(Int32 sessao)
        {
            return Marshal.PtrToStringAnsi(ConsultarSAT(sessao));
        }

        public String TesteFimAFimStr(Int32 nSessao, String codigoDeAtivacao, String dadosVenda)
        {
            return Marshal.PtrToStringAnsi(TesteFimAFim(nSessao, codigoDeAtivacao, dadosVenda));
        }

        public String ConsultarStatusOperacionalStr(Int32 nSessao, String codigoDeAtivacao)
        {
            return Marshal.PtrToStringAnsi(ConsultarStatusOperacional(nSessao, codigoDeAtivacao));
        }

        public String ConsultarNumeroSessaoStr(Int32 nSessao, String CodAtivacao, Int32 numeroSessao)
        {
            // numeroSessao is a separate argument from nSessao. Both are forwarded unchanged, and
            // the wrapper does not compare them.
            return Marshal.PtrToStringAnsi(ConsultarNumeroSessao(nSessao, CodAtivacao, numeroSessao));
        }

        public String ConfigurarInterfaceDeRedeStr(Int32 nSessao, String codigoDeAtivacao, String DadosConfiguracao)
        {
            return Marshal.PtrToStringAnsi(ConfigurarInterfaceDeRede(nSessao, codigoDeAtivacao, DadosConfiguracao));
        }

        public String AssociarAssinaturaStr(Int32 nSessao, String codativacao, String CNPJvalue, String assinaturaCNPJs)
        {
            return Marshal.PtrToStringAnsi(AssociarAssinatura(nSessao, codativacao, CNPJvalue, assinaturaCNPJs));
        }

        public String AtualizarSoftwareSatStr(Int32 nSessao, String CodigoAtivacao)
        {
            return Marshal.PtrToStringAnsi(AtualizarSoftwareSAT(nSessao, CodigoAtivacao));
        }

        public String ExtrairLogsStr(Int32 nSessao, String CodigoAtivacao)
        {
            return Marshal.PtrToStringAnsi(ExtrairLogs(nSessao, CodigoAtivacao));
        }

        public String BloquearSatStr(Int32 nSessao, String CodigoAtivacao)
        {
            return Marshal.PtrToStringAnsi(BloquearSAT(nSessao, CodigoAtivacao));
        }

        public String DesbloquearSatStr(Int32 nSessao, String CodigoAtivacao)
        {
            return Marshal.PtrToStringAnsi(DesbloquearSAT(nSessao, CodigoAtivacao));
        }

        public Int32 AbreSerialSATMInt(Int32 commPort, Int32 baud, Int32 nBits, Int32 paridade, Int32 nStops)
        {
            // Returns the DLL's integer result without conversion. This wrapper leaves its meaning
            // to the library.
            return AbreSerialSATM(commPort, baud, nBits, paridade, nStops);
        }

        public void CloseSerialCall()
        {
            // This class does not track whether a port was opened, so the call reaches the DLL
            // even without an earlier AbreSerialSATMInt.
            EpsonDllCaller.CloseSerial();
        }
    }
}
