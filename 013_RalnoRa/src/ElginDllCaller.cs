/*
 * Wraps a third native SAT library, importing its exports with StdCall. Unlike the other caller
 * classes, it declares the imports private, so only the public wrapper methods reach the DLL. Each
 * wrapper forwards its arguments and turns the returned pointer into a managed string with
 * Marshal.PtrToStringAnsi. This library also supplies Base64ToAscii and the serial functions:
 * Base64ToAsciiStr, AbreSerialSATMInt and CloseSerialCall call into native code here instead of
 * returning constants. Session numbers still come from a lock-guarded static Random.
 */
using System;
using System.Runtime.InteropServices;
using RalnoRa.Entities.Brazil.SAT;


namespace RalnoRa
{
    /// <summary>
    /// Derives from SatClientBase through the imported RalnoRa.Entities.Brazil.SAT namespace and
    /// implements ISatDllCall and ITransactionalOperationClient. All imports and the Random are
    /// static, so instances carry no state of their own.
    /// </summary>
    public class ElginDllCaller :SatClientBase, ISatDllCall, Entities.SyncServer.TransactionalOperations.ITransactionalOperationClient
    {

        /// <summary>
        /// Shared by every import below and by DllFileName. The DLL is loaded on the first import
        /// call, so a bad path or missing export only fails at that moment.
        /// </summary>
        private const string _dllName = @"..\..\dep\sat\ELGINSAT.dll";

        /// <summary>
        /// Takes no arguments and returns a pointer to ANSI text. Like all imports in this class it
        /// is private, so callers reach it only through Base64ToAsciiStr.
        /// </summary>
        [DllImport(_dllName, EntryPoint = "Base64ToAscii", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr Base64ToAscii();

        [DllImport(_dllName, EntryPoint = "TrocarCodigoDeAtivacao", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr TrocarCodigoDeAtivacao(int nSessao, string CodigoAtivacao, int opcao, string novoCodigo, string confNovoCodigo);

        /// <summary>
        /// Returns a plain int directly, so no string conversion applies. GeraNumeroSessaoInt
        /// produces its numbers from the managed Random instead.
        /// </summary>
        [DllImport(_dllName, EntryPoint = "GeraNumeroSessao", CallingConvention = CallingConvention.StdCall)]
        private static extern int GeraNumeroSessao();

        /// <summary>
        /// StdCall must match the DLL's export convention, or 32-bit calls unbalance the stack. The
        /// string parameters use default ANSI marshalling as null-terminated buffers.
        /// </summary>
        [DllImport(_dllName, EntryPoint = "AtivarSAT", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr AtivarSAT(int nSessao, int subComando, string codigoDeAtivacao, string CNPJ, int cUF);

        [DllImport(_dllName, EntryPoint = "ComunicarCertificadoICPBRASIL", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr ComunicarCertificadoICPBRASIL(int nSessao, string codigoDeAtivacao, string Certificado);

        [DllImport(_dllName, EntryPoint = "EnviarDadosVenda", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr EnviarDadosVenda(int nSessao, string codigoDeAtivacao, string dadosVenda);

        [DllImport(_dllName, EntryPoint = "CancelarUltimaVenda", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr CancelarUltimaVenda(int sessao, string cod, string chave, string dadoscancel);

        /// <summary>
        /// AbreSerialSAT and AbreSerialSATM below share the same five int parameters.
        /// AbreSerialSATMInt calls AbreSerialSATM.
        /// </summary>
        [DllImport(_dllName, EntryPoint = "AbreSerialSAT", CallingConvention = CallingConvention.StdCall)]
        private static extern int AbreSerialSAT(int commPort, int baud, int nBits, int paridade, int nStops);

        [DllImport(_dllName, EntryPoint = "ConsultarSAT", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr ConsultarSAT(int sessao);

        [DllImport(_dllName, EntryPoint = "TesteFimAFim", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr TesteFimAFim(int nSessao, string codigoDeAtivacao, string dadosVenda);

        [DllImport(_dllName, EntryPoint = "ConsultarStatusOperacional", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr ConsultarStatusOperacional(int nSessao, string codigoDeAtivacao);

        /// <summary>
        /// Parameters bind to the export by position: nSessao numbers this call, and numeroSessao
        /// is a second, separate session value.
        /// </summary>
        [DllImport(_dllName, EntryPoint = "ConsultarNumeroSessao", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr ConsultarNumeroSessao(int nSessao, string CodAtivacao, int numeroSessao);

        [DllImport(_dllName, EntryPoint = "ConfigurarInterfaceDeRede", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr ConfigurarInterfaceDeRede(int nSessao, string codigoDeAtivacao, string DadosConfiguracao);

        [DllImport(_dllName, EntryPoint = "AssociarAssinatura", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr AssociarAssinatura(int nSessao, string codativacao, string CNPJvalue, string assinaturaCNPJs);

        [DllImport(_dllName, EntryPoint = "AtualizarSoftwareSAT", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr AtualizarSoftwareSAT(int nSessao, string CodigoAtivacao);

        [DllImport(_dllName, EntryPoint = "ExtrairLogs", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr ExtrairLogs(int nSessao, string CodigoAtivacao);

        [DllImport(_dllName, EntryPoint = "BloquearSAT", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr BloquearSAT(int nSessao, string CodigoAtivacao);

        [DllImport(_dllName, EntryPoint = "DesbloquearSAT", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr DesbloquearSAT(int nSessao, string CodigoAtivacao);

        [DllImport(_dllName, EntryPoint = "AbreSerialSATM", CallingConvention = CallingConvention.StdCall)]
        private static extern int AbreSerialSATM(int commPort, int baud, int nBits, int paridade, int nStops);

        /// <summary>
        /// Takes and returns nothing, so CloseSerialCall has no result to pass back.
        /// </summary>
        [DllImport(_dllName, EntryPoint = "CloseSerial", CallingConvention = CallingConvention.StdCall)]
        private static extern void CloseSerial();

        /// <summary>
        /// Returns the relative path constant as written, not a resolved location.
        /// </summary>
        public string DllFileName { get { return _dllName; } }


        /// <summary>
        /// Calls the argument-less native Base64ToAscii and copies the ANSI text at the returned
        /// pointer into a managed string. A zero pointer gives null.
        /// </summary>
        public string Base64ToAsciiStr()
        {
            return Marshal.PtrToStringAnsi(Base64ToAscii());
        }

        /// <summary>
        /// The native call runs first, then PtrToStringAnsi reads from the returned pointer up to
        /// the first null byte into a new string. A zero pointer yields null rather than an
        /// exception.
        /// </summary>
        public string TrocarCodigoDeAtivacaoStr(int nSessao, string CodigoAtivacao, int opcao, string novoCodigo, string confNovoCodigo)
        {
            return Marshal.PtrToStringAnsi(TrocarCodigoDeAtivacao(nSessao, CodigoAtivacao, opcao, novoCodigo, confNovoCodigo));
        }

        /// <summary>
        /// Static and seeded once, so it is shared by every ElginDllCaller instance but separate
        /// from the Random fields in the other caller classes.
        /// </summary>
        private static readonly Random _sessionRandom = new Random();

        public int GeraNumeroSessaoInt()
        {
            // Random is not thread-safe; the lock keeps concurrent session requests from
            // corrupting its state.
            lock (_sessionRandom)
            {
                // The exclusive upper bound gives values 1 through 99998: never 0, at most five
                // digits, and repeats are possible.
                return _sessionRandom.Next(1, 99999);
            }
        }

        /// <summary>
        /// subComando and cUF are passed straight through to the import's parameters of the same
        /// names and positions.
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
        /// <summary>
        /// Forwards the activation code, key and cancellation data by position to the import's cod,
        /// chave and dadoscancel.
        /// </summary>
        public string CancelarUltimaVendaStr(int nSessao, string codigoDeAtivacao, string chave, string dadosCancelamento)
        {
            return Marshal.PtrToStringAnsi(CancelarUltimaVenda(nSessao, codigoDeAtivacao, chave,dadosCancelamento));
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
        /// Unlike the other caller classes, this does open a port through the native
        /// AbreSerialSATM. Its int result comes back unchanged, with no mapping of error codes.
        /// </summary>
        public int AbreSerialSATMInt(int commPort, int baud, int nBits, int paridade, int nStops)
        {

            return AbreSerialSATM(commPort, baud, nBits, paridade, nStops);
        }

        /// <summary>
        /// Forwards to the native CloseSerial. It returns nothing, so a failure inside the library
        /// cannot be reported through this method.
        /// </summary>
        public void CloseSerialCall()
        {

            CloseSerial();
        }
    }
}
