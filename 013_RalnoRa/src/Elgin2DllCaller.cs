/*
 * Wraps a second native SAT library with the same managed surface as the other caller classes, but
 * imports its functions with the StdCall convention. Each Str method passes its arguments to the
 * matching import and converts the returned pointer to a managed string through
 * Marshal.PtrToStringAnsi. Session numbers come from a lock-guarded static Random.
 * Base64ToAsciiStr, AbreSerialSATMInt and CloseSerialCall do not reach the library and return
 * fixed values; the serial method returns 0, not the -1 of EasySatDllCaller.
 */
using System;
using System.Runtime.InteropServices;

namespace RalnoRa
{
    /// <summary>
    /// Implements ISatDllCall and ITransactionalOperationClient over SatClientBase. All imports and
    /// the session Random are static, so instances hold no per-object state.
    /// </summary>
    public class Elgin2DllCaller : Entities.Brazil.SAT.SatClientBase, ISatDllCall, Entities.SyncServer.TransactionalOperations.ITransactionalOperationClient
    {
        /// <summary>
        /// Relative path shared by every import and DllFileName. Loading happens lazily on the
        /// first import call, where a missing file raises DllNotFoundException and a missing export
        /// raises EntryPointNotFoundException.
        /// </summary>
        private const string _dllName = @"..\..\dep\sat\ELGIN2SAT.dll";

        /// <summary>
        /// StdCall must match how this DLL exports its functions; a mismatch leaves the stack
        /// unbalanced on 32-bit builds. Strings go out as null-terminated ANSI buffers under the
        /// default marshalling.
        /// </summary>
        [DllImport(_dllName, EntryPoint = "AtivarSAT", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr AtivarSAT(int sessao, int tipoCert, string cod_Ativacao, string cnpj, int uf);

        [DllImport(_dllName, EntryPoint = "ComunicarCertificadoICPBRASIL", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr ComunicarCertificadoICPBRASIL(int sessao, string cod, string csr);

        [DllImport(_dllName, EntryPoint = "EnviarDadosVenda", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr EnviarDadosVenda(int sessao, string cod, string dados);

        [DllImport(_dllName, EntryPoint = "CancelarUltimaVenda", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr CancelarUltimaVenda(int sessao, string cod, string chave, string dadoscancel);

        [DllImport(_dllName, EntryPoint = "ConsultarSAT", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr ConsultarSAT(int sessao);

        [DllImport(_dllName, EntryPoint = "TesteFimAFim", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr TesteFimAFim(int sessao, string cod, string dados);

        [DllImport(_dllName, EntryPoint = "ConsultarStatusOperacional", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr ConsultarStatusOperacional(int sessao, string cod);

        /// <summary>
        /// Both ints are session numbers: the first numbers this call, the third is the one passed
        /// in from ConsultarNumeroSessaoStr's numeroSessao.
        /// </summary>
        [DllImport(_dllName, EntryPoint = "ConsultarNumeroSessao", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr ConsultarNumeroSessao(int sessao, string cod, int sessao_a_ser_consultada);

        [DllImport(_dllName, EntryPoint = "ConfigurarInterfaceDeRede", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr ConfigurarInterfaceDeRede(int sessao, string cod, string xmlConfig);

        [DllImport(_dllName, EntryPoint = "AssociarAssinatura", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr AssociarAssinatura(int sessao, string cod, string cnpj, string sign_cnpj);

        [DllImport(_dllName, EntryPoint = "AtualizarSoftwareSAT", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr AtualizarSoftwareSAT(int sessao, string cod_ativacao);

        [DllImport(_dllName, EntryPoint = "ExtrairLogs", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr ExtrairLogs(int sessao, string cod_ativacao);

        [DllImport(_dllName, EntryPoint = "BloquearSAT", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr BloquearSAT(int sessao, string cod_ativacao);

        [DllImport(_dllName, EntryPoint = "DesbloquearSAT", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr DesbloquearSAT(int sessao, string cod_ativacao);

        /// <summary>
        /// Arguments bind to the export by position, so this order must mirror the native
        /// signature; the C# parameter names do not affect the call.
        /// </summary>
        [DllImport(_dllName, EntryPoint = "TrocarCodigoDeAtivacao", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr TrocarCodigoDeAtivacao(int sessao, string cod_ativacao, int opcao, string nova_senha, string conf_senha);

        /// <summary>
        /// Returns the relative path constant itself, not the location the loader actually
        /// resolved.
        /// </summary>
        public string DllFileName { get { return _dllName; } }

        /// <summary>
        /// Returns an empty string; no Base64ToAscii import exists in this class, so nothing native
        /// is called.
        /// </summary>
        public string Base64ToAsciiStr()
        {
            return string.Empty;
        }

        /// <summary>
        /// The native reply pointer is read up to its first null byte and copied into a new managed
        /// string. If the library returns a zero pointer, the wrapper returns null.
        /// </summary>
        public string TrocarCodigoDeAtivacaoStr(int nSessao, string CodigoAtivacao, int opcao, string novoCodigo, string confNovoCodigo)
        {
            return Marshal.PtrToStringAnsi(TrocarCodigoDeAtivacao(nSessao, CodigoAtivacao, opcao, novoCodigo, confNovoCodigo));
        }

        /// <summary>
        /// One instance per class, seeded once at type initialization and shared by every
        /// Elgin2DllCaller. It is independent of the Random fields in the sibling caller classes.
        /// </summary>
        private static readonly Random _sessionRandom = new Random();

        public int GeraNumeroSessaoInt()
        {
            // The lock serializes access because Random is not thread-safe; without it, concurrent
            // calls could corrupt its state.
            lock (_sessionRandom)
            {
                // With an exclusive upper bound the result is 1 through 99998: never 0, at most
                // five digits, and not guaranteed unique.
                return _sessionRandom.Next(1, 99999);
            }
        }

        /// <summary>
        /// subComando fills the import's tipoCert position and cUF its uf position.
        /// </summary>
        public string AtivarSatStr(int nSessao, int subComando, string codigoDeAtivacao, string CNPJ, int cUF)
        {
            return Marshal.PtrToStringAnsi(AtivarSAT(nSessao, subComando, codigoDeAtivacao, CNPJ, cUF));
        }

        public string ComunicarCertificadoICPBrasilStr(int nSessao, string codigoDeAtivacao, string Certificado)
        {
            return Marshal.PtrToStringAnsi(ComunicarCertificadoICPBRASIL(nSessao, codigoDeAtivacao, Certificado));
        }

        public string EnviarDadosVendaStr(int nSessao, string codigoDeAtivacao, string dadosVenda)
        {
            return Marshal.PtrToStringAnsi(EnviarDadosVenda(nSessao, codigoDeAtivacao, dadosVenda));
        }

        public string CancelarUltimaVendaStr(int nSessao, string codigoDeAtivacao, string chave, string dadosCancelamento)
        {
            // Passes the activation code, the key and the cancellation data as the second, third
            // and fourth native arguments, in that order.
            return Marshal.PtrToStringAnsi(CancelarUltimaVenda(nSessao, codigoDeAtivacao, chave, dadosCancelamento));
        }

        public string ConsultarSatStr(int sessao)
        {
            return Marshal.PtrToStringAnsi(ConsultarSAT(sessao));
        }

        public string TesteFimAFimStr(int nSessao, string codigoDeAtivacao, string dadosVenda)
        {
            return Marshal.PtrToStringAnsi(TesteFimAFim(nSessao, codigoDeAtivacao, dadosVenda));
        }

        public string ConsultarStatusOperacionalStr(int nSessao, string codigoDeAtivacao)
        {
            return Marshal.PtrToStringAnsi(ConsultarStatusOperacional(nSessao, codigoDeAtivacao));
        }

        public string ConsultarNumeroSessaoStr(int nSessao, string CodAtivacao, int numeroSessao)
        {
            // nSessao numbers this request; numeroSessao travels separately as the third native
            // argument.
            return Marshal.PtrToStringAnsi(ConsultarNumeroSessao(nSessao, CodAtivacao, numeroSessao));
        }

        public string ConfigurarInterfaceDeRedeStr(int nSessao, string codigoDeAtivacao, string DadosConfiguracao)
        {
            return Marshal.PtrToStringAnsi(ConfigurarInterfaceDeRede(nSessao, codigoDeAtivacao, DadosConfiguracao));
        }

        public string AssociarAssinaturaStr(int nSessao, string codativacao, string CNPJvalue, string assinaturaCNPJs)
        {
            return Marshal.PtrToStringAnsi(AssociarAssinatura(nSessao, codativacao, CNPJvalue, assinaturaCNPJs));
        }

        public string AtualizarSoftwareSatStr(int nSessao, string CodigoAtivacao)
        {
            return Marshal.PtrToStringAnsi(AtualizarSoftwareSAT(nSessao, CodigoAtivacao));
        }

        public string ExtrairLogsStr(int nSessao, string CodigoAtivacao)
        {
            return Marshal.PtrToStringAnsi(ExtrairLogs(nSessao, CodigoAtivacao));
        }

        public string BloquearSatStr(int nSessao, string CodigoAtivacao)
        {
            return Marshal.PtrToStringAnsi(BloquearSAT(nSessao, CodigoAtivacao));
        }

        public string DesbloquearSatStr(int nSessao, string CodigoAtivacao)
        {
            return Marshal.PtrToStringAnsi(DesbloquearSAT(nSessao, CodigoAtivacao));
        }

        /// <summary>
        /// Returns 0 without any native call, since no serial import is declared here. That differs
        /// from the -1 returned by EasySatDllCaller.
        /// </summary>
        public int AbreSerialSATMInt(int commPort, int baud, int nBits, int paridade, int nStops)
        {
            return 0;
        }

        /// <summary>
        /// Returns immediately; nothing is opened by this class that would need closing.
        /// </summary>
        public void CloseSerialCall()
        {
            return;
        }
    }
}
