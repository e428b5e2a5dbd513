/*
 * Exposes the functions of a native SAT DLL to managed code through the ISatDllCall members. Each
 * Str wrapper calls one imported export, receives a pointer to a null-terminated ANSI string and
 * copies it into a managed string with Marshal.PtrToStringAnsi; the Int wrappers pass the native
 * integer straight back. The class keeps no state of its own: session numbers, activation codes
 * and payloads all come from the caller on every call, and the only fixed values are the two
 * constants exposed as CompanyCnpj and DllFileName.
 */
using System;
using System.Runtime.InteropServices;

namespace RalnoRa
{
    public class DimepDllCaller: ISatDllCall
    {
        /// <summary>
        /// Returned unchanged by CompanyCnpj; nothing else in this class reads it.
        /// </summary>
        private const string _softwareHouseCNPJ = "00000000000000";
        /// <summary>
        /// Used both as the DllImport target and by DllFileName. The path is relative, so whether
        /// the DLL loads depends on the directory the process resolves it against. The load happens
        /// on the first call to any import, and a missing file surfaces there as
        /// DllNotFoundException.
        /// </summary>
        private const string _dllName = @"../../dep/sat/DIMEPDLL.dll";

        #region DLL Imports
        /// <summary>
        /// Most imports use Cdecl. The calling convention on each declaration must match how the
        /// native function was exported, otherwise the stack is left unbalanced on 32-bit
        /// processes. Unmarked string parameters are marshaled as ANSI by default, matching the
        /// ANSI decoding of the results.
        /// </summary>
        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr Base64ToAscii();

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr TrocarCodigoDeAtivacao(int nSessao, string CodigoAtivacao, int opcao, string novoCodigo, string confNovoCodigo);

        /// <summary>
        /// No CallingConvention is given, so the platform default (Winapi) applies here and on
        /// AbreSerialSAT.
        /// </summary>
        [DllImport(_dllName)]
        static extern int GeraNumeroSessao();

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr AtivarSAT(int nSessao, int subComando, string codigoDeAtivacao, string CNPJ, int cUF);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr ComunicarCertificadoICPBRASIL(int nSessao, string codigoDeAtivacao, string Certificado);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr EnviarDadosVenda(int nSessao, string codigoDeAtivacao, string dadosVenda);

        /// <summary>
        /// Declared StdCall, unlike the Cdecl imports around it; changing either side alone breaks
        /// the call.
        /// </summary>
        [DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr CancelarUltimaVenda(int sessao, string cod, string chave, string dadoscancel);

        [DllImport(_dllName)]
        static extern int AbreSerialSAT(int commPort, int baud, int nBits, int paridade, int nStops);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr ConsultarSAT(int sessao);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr TesteFimAFim(int nSessao, string codigoDeAtivacao, string dadosVenda);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr ConsultarStatusOperacional(int nSessao, string codigoDeAtivacao);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr ConsultarNumeroSessao(int nSessao, string CodAtivacao, int numeroSessao);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr ConfigurarInterfaceDeRede(int nSessao, string codigoDeAtivacao, string DadosConfiguracao);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr AssociarAssinatura(int nSessao, string codativacao, string CNPJvalue, string assinaturaCNPJs);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr AtualizarSoftwareSAT(int nSessao, string CodigoAtivacao);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr ExtrairLogs(int nSessao, string CodigoAtivacao);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr BloquearSAT(int nSessao, string CodigoAtivacao);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr DesbloquearSAT(int nSessao, string CodigoAtivacao);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        static extern int AbreSerialSATM(int commPort, int baud, int nBits, int paridade, int nStops);

        /// <summary>
        /// Returns nothing, so CloseSerialCall has no result to report.
        /// </summary>
        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        static extern void CloseSerial();

        #endregion

        public string CompanyCnpj
        {
            get { return _softwareHouseCNPJ; }
        }

        /// <summary>
        /// Returns the same relative path the imports load from, not a resolved absolute path.
        /// </summary>
        public string DllFileName
        {
            get { return _dllName; }
        }

        public string Base64ToAsciiStr()
        {
            IntPtr retrievedValue = Base64ToAscii();
            // PtrToStringAnsi copies bytes up to the first null into a new managed string, and
            // returns null when the DLL hands back a zero pointer. The native buffer is not
            // released here, so its lifetime stays with the DLL. The same conversion ends every
            // Str wrapper below.
            return System.Runtime.InteropServices.Marshal.PtrToStringAnsi(retrievedValue);
        }

        public string TrocarCodigoDeAtivacaoStr(int nSessao, string CodigoAtivacao, int opcao, string novoCodigo, string confNovoCodigo)
        {
            IntPtr retrievedValue = TrocarCodigoDeAtivacao(nSessao, CodigoAtivacao, opcao, novoCodigo, confNovoCodigo);
            return System.Runtime.InteropServices.Marshal.PtrToStringAnsi(retrievedValue);
        }

        /// <summary>
        /// Returns the native integer as is; no range or uniqueness check is made here.
        /// </summary>
        public int GeraNumeroSessaoInt()
        {
            int retrievedValue = GeraNumeroSessao();
            return retrievedValue;
        }

        /// <summary>
        /// cUF is passed as an integer and the CNPJ as a string; neither is checked before the
        /// call.
        /// </summary>
        public string AtivarSatStr(int nSessao, int subComando, string codigoDeAtivacao, string CNPJ, int cUF)
        {
            IntPtr retrievedValue = AtivarSAT(nSessao, subComando, codigoDeAtivacao, CNPJ, cUF);
            return System.Runtime.InteropServices.Marshal.PtrToStringAnsi(retrievedValue);
        }

        public string ComunicarCertificadoICPBrasilStr(int nSessao, string codigoDeAtivacao, string Certificado)
        {
            IntPtr retrievedValue = ComunicarCertificadoICPBRASIL(nSessao, codigoDeAtivacao, Certificado);
            return System.Runtime.InteropServices.Marshal.PtrToStringAnsi(retrievedValue);
        }

        public string EnviarDadosVendaStr(int nSessao, string codigoDeAtivacao, string dadosVenda)
        {
            IntPtr retrievedValue = EnviarDadosVenda(nSessao, codigoDeAtivacao, dadosVenda);
            return System.Runtime.InteropServices.Marshal.PtrToStringAnsi(retrievedValue);
        }

        /// <summary>
        /// The managed parameter names differ from the import's, but values are passed by position:
        /// session, activation code, key, then cancellation data.
        /// </summary>
        public string CancelarUltimaVendaStr(int nSessao, string codigoDeAtivacao, string chave, string dadosCancelamento)
        {
            IntPtr retrievedValue = CancelarUltimaVenda(nSessao, codigoDeAtivacao, chave, dadosCancelamento);
            return System.Runtime.InteropServices.Marshal.PtrToStringAnsi(retrievedValue);
        }

        /// <summary>
        /// Takes only a session number; no activation code is sent.
        /// </summary>
        public string ConsultarSatStr(int sessao)
        {
            IntPtr retrievedValue = ConsultarSAT(sessao);
            return System.Runtime.InteropServices.Marshal.PtrToStringAnsi(retrievedValue);
        }

        public string TesteFimAFimStr(int nSessao, string codigoDeAtivacao, string dadosVenda)
        {
            IntPtr retrievedValue = TesteFimAFim(nSessao, codigoDeAtivacao, dadosVenda);
            return System.Runtime.InteropServices.Marshal.PtrToStringAnsi(retrievedValue);
        }

        public string ConsultarStatusOperacionalStr(int nSessao, string codigoDeAtivacao)
        {
            IntPtr retrievedValue = ConsultarStatusOperacional(nSessao, codigoDeAtivacao);
            return System.Runtime.InteropServices.Marshal.PtrToStringAnsi(retrievedValue);
        }

        /// <summary>
        /// Passes two integers, nSessao first and numeroSessao last, in the import's order;
        /// swapping them still compiles because both are int.
        /// </summary>
        public string ConsultarNumeroSessaoStr(int nSessao, string CodAtivacao, int numeroSessao)
        {
            IntPtr retrievedValue = ConsultarNumeroSessao(nSessao, CodAtivacao, numeroSessao);
            return System.Runtime.InteropServices.Marshal.PtrToStringAnsi(retrievedValue);
        }

        public string ConfigurarInterfaceDeRedeStr(int nSessao, string codigoDeAtivacao, string DadosConfiguracao)
        {
            IntPtr retrievedValue = ConfigurarInterfaceDeRede(nSessao, codigoDeAtivacao, DadosConfiguracao);
            return System.Runtime.InteropServices.Marshal.PtrToStringAnsi(retrievedValue);
        }

        public string AssociarAssinaturaStr(int nSessao, string codativacao, string CNPJvalue, string assinaturaCNPJs)
        {
            IntPtr retrievedValue = AssociarAssinatura(nSessao, codativacao, CNPJvalue, assinaturaCNPJs);
            return System.Runtime.InteropServices.Marshal.PtrToStringAnsi(retrievedValue);
        }

        public string AtualizarSoftwareSatStr(int nSessao, string CodigoAtivacao)
        {
            IntPtr retrievedValue = AtualizarSoftwareSAT(nSessao, CodigoAtivacao);
            return System.Runtime.InteropServices.Marshal.PtrToStringAnsi(retrievedValue);
        }

        public string ExtrairLogsStr(int nSessao, string CodigoAtivacao)
        {
            IntPtr retrievedValue = ExtrairLogs(nSessao, CodigoAtivacao);
            return System.Runtime.InteropServices.Marshal.PtrToStringAnsi(retrievedValue);
        }

        public string BloquearSatStr(int nSessao, string CodigoAtivacao)
        {
            IntPtr retrievedValue = BloquearSAT(nSessao, CodigoAtivacao);
            return System.Runtime.InteropServices.Marshal.PtrToStringAnsi(retrievedValue);
        }

        public string DesbloquearSatStr(int nSessao, string CodigoAtivacao)
        {
            IntPtr retrievedValue = DesbloquearSAT(nSessao, CodigoAtivacao);
            return System.Runtime.InteropServices.Marshal.PtrToStringAnsi(retrievedValue);
        }

        /// <summary>
        /// Forwards commPort, baud, nBits, paridade and nStops in that order to AbreSerialSATM and
        /// returns its integer result unchanged, with no validation of any value.
        /// </summary>
        public int AbreSerialSATMInt(int commPort, int baud, int nBits, int paridade, int nStops)
        {
            int retrievedValue = AbreSerialSATM(commPort, baud, nBits, paridade, nStops);
            return retrievedValue;
        }

        /// <summary>
        /// Calls the native CloseSerial with no arguments; any failure inside it is not reported
        /// back.
        /// </summary>
        public void CloseSerialCall()
        {
            CloseSerial();
        }

    }
}
