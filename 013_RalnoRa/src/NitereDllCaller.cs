/*
 * Wraps a vendor SAT native library behind the ISatDllCall methods. Each public ...Str method
 * passes its arguments unchanged to one P/Invoke entry point and copies the returned native
 * pointer into a managed string with Marshal.PtrToStringAnsi. Strings go out as ANSI because none
 * of the imports set a CharSet. The runtime loads the library lazily, on the first call into any
 * import, so a missing or unloadable file shows up as an exception at that call and not when the
 * object is created. Session numbers come from a managed random generator that all instances
 * share, not from the library.
 */
using System;
using System.Runtime.InteropServices;

namespace RalnoRa
{
    public class NitereDllCaller : RalnoRa.Entities.Brazil.SAT.SatClientBase, ISatDllCall, RalnoRa.Entities.SyncServer.TransactionalOperations.ITransactionalOperationClient
    {
        /// <summary>
        /// This is a relative path, so where the file is found depends on the directory the process
        /// resolves relative paths against when the first import is called. Changing the working
        /// directory or the deployment layout affects every import here at once.
        /// </summary>
        private const string _dllName = "..\\..\\dep\\sat\\NITEREDLL.dll";

        /// <summary>
        /// Takes no arguments. The pointer it returns is read as an ANSI string by
        /// Base64ToAsciiStr.
        /// </summary>
        [DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr Base64ToAscii();

        /// <summary>
        /// Every IntPtr-returning import hands back a pointer to a null-terminated native string.
        /// The wrappers below copy that string and never give the raw pointer to callers.
        /// </summary>
        [DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr TrocarCodigoDeAtivacao(int nSessao, string CodigoAtivacao, int opcao, string novoCodigo, string confNovoCodigo);

        [DllImport(_dllName)]
        private static extern int GeraNumeroSessao();

        [DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr AtivarSAT(int nSessao, int subComando, string codigoDeAtivacao, string CNPJ, int cUF);

        [DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr ComunicarCertificadoICPBRASIL(int nSessao, string codigoDeAtivacao, string Certificado);

        [DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr EnviarDadosVenda(int nSessao, string codigoDeAtivacao, string dadosVenda);

        [DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr CancelarUltimaVenda(int sessao, string cod, string chave, string dadoscancel);

        [DllImport(_dllName)]
        private static extern int AbreSerialSAT(int commPort, int baud, int nBits, int paridade, int nStops);

        [DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr ConsultarSAT(int sessao);

        [DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr TesteFimAFim(int nSessao, string codigoDeAtivacao, string dadosVenda);

        [DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr ConsultarStatusOperacional(int nSessao, string codigoDeAtivacao);

        [DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr ConsultarNumeroSessao(int nSessao, string CodAtivacao, int numeroSessao);

        [DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr ConfigurarInterfaceDeRede(int nSessao, string codigoDeAtivacao, string DadosConfiguracao);

        [DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr AssociarAssinatura(int nSessao, string codativacao, string CNPJvalue, string assinaturaCNPJs);

        [DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr AtualizarSoftwareSAT(int nSessao, string CodigoAtivacao);

        [DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr ExtrairLogs(int nSessao, string CodigoAtivacao);

        [DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr BloquearSAT(int nSessao, string CodigoAtivacao);

        [DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr DesbloquearSAT(int nSessao, string CodigoAtivacao);

        [DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
        private static extern int AbreSerialSATM(int commPort, int baud, int nBits, int paridade, int nStops);

        public string DllFileName => _dllName;

        public string Base64ToAsciiStr()
        {
            // PtrToStringAnsi copies bytes up to the first null. A zero pointer yields null rather
            // than an exception, so every ...Str method here can return null and callers must
            // handle it.
            return Marshal.PtrToStringAnsi(Base64ToAscii());
        }

        /// <summary>
        /// opcao and both new-code strings are forwarded exactly as given. This layer does not
        /// check that novoCodigo equals confNovoCodigo.
        /// </summary>
        public string TrocarCodigoDeAtivacaoStr(int nSessao, string CodigoAtivacao, int opcao, string novoCodigo, string confNovoCodigo)
        {
            return Marshal.PtrToStringAnsi(TrocarCodigoDeAtivacao(nSessao, CodigoAtivacao, opcao, novoCodigo, confNovoCodigo));
        }

        /// <summary>
        /// The field is static, so every instance draws from one generator. On .NET Framework,
        /// separately built Random objects created close together can share a time-based seed and
        /// produce identical sequences.
        /// </summary>
        private static readonly Random _sessionRandom = new Random();

        public int GeraNumeroSessaoInt()
        {
            // Random is not thread-safe, so concurrent callers are serialised on the generator
            // itself. Unsynchronised calls can corrupt its internal state.
            lock (_sessionRandom)
            {
                // The upper bound is exclusive, so the result runs from 1 to 99998 and is never 0
                // or 99999. Values can repeat across calls, so nothing here makes a session number
                // unique.
                return _sessionRandom.Next(1, 99999);
            }
        }

        public string AtivarSatStr(int nSessao, int subComando, string codigoDeAtivacao, string CNPJ, int cUF)
        {
            // subComando and cUF go by value. codigoDeAtivacao and CNPJ are marshalled as ANSI
            // copies that exist only for the duration of the call.
            return Marshal.PtrToStringAnsi(AtivarSAT(nSessao, subComando, codigoDeAtivacao, CNPJ, cUF));
        }

        public string ComunicarCertificadoICPBrasilStr(int nSessao, string codigoDeAtivacao, string Certificado)
        {
            return Marshal.PtrToStringAnsi(ComunicarCertificadoICPBRASIL(nSessao, codigoDeAtivacao, Certificado));
        }

        /// <summary>
        /// dadosVenda is converted to the system ANSI code page during marshalling, so characters
        /// that page cannot represent may arrive altered.
        /// </summary>
        public string EnviarDadosVendaStr(int nSessao, string codigoDeAtivacao, string dadosVenda)
        {
            return Marshal.PtrToStringAnsi(EnviarDadosVenda(nSessao, codigoDeAtivacao, dadosVenda));
        }

        public string CancelarUltimaVendaStr(int nSessao, string codigoDeAtivacao, string chave, string dadosCancelamento)
        {
            // The wrapper's parameter names differ from the import's, but the positional order
            // matches, and marshalling relies only on position.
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
            // nSessao numbers this call, and numeroSessao is the earlier session being queried.
            // Swapping them still compiles but asks about the wrong session.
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

        public int AbreSerialSATMInt(int commPort, int baud, int nBits, int paridade, int nStops)
        {
            // Returns the library's int result unchanged. This class gives that value no meaning
            // of its own.
            return AbreSerialSATM(commPort, baud, nBits, paridade, nStops);
        }

        public void CloseSerialCall()
        {
            
        }
    }
}
