/*
 * Exposes the native functions of a SAT library through P/Invoke and wraps each string-returning
 * one so callers get a managed string instead of a raw pointer. Every wrapper passes its arguments
 * straight to the import and hands the returned pointer to Marshal.PtrToStringAnsi, which copies
 * the null-terminated ANSI text into a .NET string, or gives null for a null pointer. String
 * arguments are marshalled as ANSI, the DllImport default character set, because no CharSet is
 * set. Alongside the wrappers, the class hands out random session numbers from a generator shared
 * by all instances.
 */
using System;
using System.Runtime.InteropServices;

namespace RalnoRa
{
    /// <summary>
    /// Besides the SAT wrapper interface, the class derives from SatClientBase and implements the
    /// transactional-operation client interface, so an instance can be used wherever either
    /// abstraction is expected.
    /// </summary>
    public class TancaDllCaller : RalnoRa.Entities.Brazil.SAT.SatClientBase, ISatDllCall, RalnoRa.Entities.SyncServer.TransactionalOperations.ITransactionalOperationClient
    {
        /// <summary>
        /// Kept as a constant because DllImport attributes need a compile-time value; every import
        /// below and DllFileName use this same relative path.
        /// </summary>
        private const string _dllName = @"..\..\dep\sat\TANCADLL.dll";

        // ================= DLL FUNCTIONS =================

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr Base64ToAscii();

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr TrocarCodigoDeAtivacao(int nSessao, string CodigoAtivacao, int opcao, string novoCodigo, string confNovoCodigo);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AtivarSAT(int nSessao, int subComando, string codigoDeAtivacao, string CNPJ, int cUF);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ComunicarCertificadoICPBRASIL(int nSessao, string codigoDeAtivacao, string Certificado);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr EnviarDadosVenda(int nSessao, string codigoDeAtivacao, string dadosVenda);

        /// <summary>
        /// Like the other string-returning imports, this one is declared Cdecl. The
        /// convention has to match how the library exports each function.
        /// </summary>
        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CancelarUltimaVenda(int sessao, string cod, string chave, string dadoscancel);

        /// <summary>
        /// Unlike its neighbours, this import sets no calling convention, so it uses the DllImport
        /// default, and it returns an int rather than a string pointer.
        /// </summary>
        [DllImport(_dllName)]
        private static extern int AbreSerialSAT(int commPort, int baud, int nBits, int paridade, int nStops);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ConsultarSAT(int sessao);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr TesteFimAFim(int nSessao, string codigoDeAtivacao, string dadosVenda);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ConsultarStatusOperacional(int nSessao, string codigoDeAtivacao);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ConsultarNumeroSessao(int nSessao, string CodAtivacao, int numeroSessao);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ConfigurarInterfaceDeRede(int nSessao, string codigoDeAtivacao, string DadosConfiguracao);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AssociarAssinatura(int nSessao, string codativacao, string CNPJvalue, string assinaturaCNPJs);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AtualizarSoftwareSAT(int nSessao, string CodigoAtivacao);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ExtrairLogs(int nSessao, string CodigoAtivacao);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr BloquearSAT(int nSessao, string CodigoAtivacao);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr DesbloquearSAT(int nSessao, string CodigoAtivacao);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern int AbreSerialSATM(int commPort, int baud, int nBits, int paridade, int nStops);


        // ================= ISatDllCall =================

        public string DllFileName => _dllName;

        public string Base64ToAsciiStr()
            => Marshal.PtrToStringAnsi(Base64ToAscii());

        /// <summary>
        /// The current code, the option and both copies of the new code are forwarded in that
        /// order; this wrapper does not compare the two new-code values itself.
        /// </summary>
        public string TrocarCodigoDeAtivacaoStr(int nSessao, string CodigoAtivacao, int opcao, string novoCodigo, string confNovoCodigo)
            => Marshal.PtrToStringAnsi(TrocarCodigoDeAtivacao(nSessao, CodigoAtivacao, opcao, novoCodigo, confNovoCodigo));

        /// <summary>
        /// Static, so all instances share one generator and therefore the one lock taken below.
        /// </summary>
        private static readonly Random _sessionRandom = new Random();

        /// <summary>
        /// The upper bound of Next is exclusive, so the session number ranges from 1 to 99998.
        /// </summary>
        public int GeraNumeroSessaoInt()
        {
            // System.Random is not thread-safe, and because the generator is shared across
            // instances, concurrent callers must serialize on it so its internal state is not
            // corrupted.
            lock (_sessionRandom)
            {
                return _sessionRandom.Next(1, 99999);
            }
        }

        /// <summary>
        /// CNPJ is forwarded as a string and cUF as an int, exactly as given, with no checks in
        /// this wrapper.
        /// </summary>
        public string AtivarSatStr(int nSessao, int subComando, string codigoDeAtivacao, string CNPJ, int cUF)
            => Marshal.PtrToStringAnsi(AtivarSAT(nSessao, subComando, codigoDeAtivacao, CNPJ, cUF));

        public string ComunicarCertificadoICPBrasilStr(int nSessao, string codigoDeAtivacao, string Certificado)
            => Marshal.PtrToStringAnsi(ComunicarCertificadoICPBRASIL(nSessao, codigoDeAtivacao, Certificado));

        public string EnviarDadosVendaStr(int nSessao, string codigoDeAtivacao, string dadosVenda)
            => Marshal.PtrToStringAnsi(EnviarDadosVenda(nSessao, codigoDeAtivacao, dadosVenda));

        public string CancelarUltimaVendaStr(int nSessao, string codigoDeAtivacao, string chave, string dadosCancelamento)
            => Marshal.PtrToStringAnsi(CancelarUltimaVenda(nSessao, codigoDeAtivacao, chave, dadosCancelamento));

        /// <summary>
        /// Takes only a session number; no activation code is sent for this query.
        /// </summary>
        public string ConsultarSatStr(int sessao)
            => Marshal.PtrToStringAnsi(ConsultarSAT(sessao));

        public string TesteFimAFimStr(int nSessao, string codigoDeAtivacao, string dadosVenda)
            => Marshal.PtrToStringAnsi(TesteFimAFim(nSessao, codigoDeAtivacao, dadosVenda));

        public string ConsultarStatusOperacionalStr(int nSessao, string codigoDeAtivacao)
            => Marshal.PtrToStringAnsi(ConsultarStatusOperacional(nSessao, codigoDeAtivacao));

        public string ConsultarNumeroSessaoStr(int nSessao, string CodAtivacao, int numeroSessao)
            => Marshal.PtrToStringAnsi(ConsultarNumeroSessao(nSessao, CodAtivacao, numeroSessao));

        public string ConfigurarInterfaceDeRedeStr(int nSessao, string codigoDeAtivacao, string DadosConfiguracao)
            => Marshal.PtrToStringAnsi(ConfigurarInterfaceDeRede(nSessao, codigoDeAtivacao, DadosConfiguracao));

        /// <summary>
        /// Forwards the CNPJ value and the signature text as separate strings, in the order the
        /// import declares them.
        /// </summary>
        public string AssociarAssinaturaStr(int nSessao, string codativacao, string CNPJvalue, string assinaturaCNPJs)
            => Marshal.PtrToStringAnsi(AssociarAssinatura(nSessao, codativacao, CNPJvalue, assinaturaCNPJs));

        public string AtualizarSoftwareSatStr(int nSessao, string CodigoAtivacao)
            => Marshal.PtrToStringAnsi(AtualizarSoftwareSAT(nSessao, CodigoAtivacao));

        public string ExtrairLogsStr(int nSessao, string CodigoAtivacao)
            => Marshal.PtrToStringAnsi(ExtrairLogs(nSessao, CodigoAtivacao));

        /// <summary>
        /// Blocking and the unblocking wrapper below take the same two arguments and differ only in
        /// the import they call.
        /// </summary>
        public string BloquearSatStr(int nSessao, string CodigoAtivacao)
            => Marshal.PtrToStringAnsi(BloquearSAT(nSessao, CodigoAtivacao));

        public string DesbloquearSatStr(int nSessao, string CodigoAtivacao)
            => Marshal.PtrToStringAnsi(DesbloquearSAT(nSessao, CodigoAtivacao));

        /// <summary>
        /// Returns the library's int result unchanged; no string conversion is involved.
        /// </summary>
        public int AbreSerialSATMInt(int commPort, int baud, int nBits, int paridade, int nStops)
            => AbreSerialSATM(commPort, baud, nBits, paridade, nStops);

        /// <summary>
        /// The body is empty, so calling it neither closes a port nor calls into the library.
        /// </summary>
        public void CloseSerialCall()
        {
        }
    }
}
