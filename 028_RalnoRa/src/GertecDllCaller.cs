/*
 * Wraps the native commands of the GERSAT library behind the ISatDllCall members, so callers deal
 * only in managed strings and ints. Each wrapper method passes its arguments unchanged, in the
 * same order, to the matching extern import. It then copies the ANSI text reply the DLL points to
 * into a managed string with Marshal.PtrToStringAnsi. The class keeps no per-instance state: the
 * DLL path and CNPJ are static fields read through two properties. Most commands take a session
 * number as their first argument, and GeraNumeroSessaoInt draws one from System.Random rather than
 * asking the DLL.
 */
using System;
using System.Runtime.InteropServices;

namespace RalnoRa
{
    // this class deals with the native calls
    public class GertecDllCaller : ISatDllCall
    {
        // dll name
        private static string _dllName = "../../dep/sat/GERSAT.dll";
        /// <summary>
        /// Static and assigned nowhere else in this class, so every instance reports the same value
        /// through CompanyCnpj.
        /// </summary>
        private static string _softwareHouseCNPJ = "00000000000000";

        #region SAT

        /*
            [out,string,marshalas(unmanagedtype.lpstr)] MPCALL
            Base64ToAscii(void);
        */
        [DllImport ("../../dep/sat/GERSAT.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint="Base64ToAscii")]
        private static extern IntPtr Base64ToAscii();

        /// <summary>
        /// The DLL path is written out as a literal in every attribute because attribute arguments
        /// must be compile-time constants, and _dllName is a non-const static field. Moving the DLL
        /// therefore means editing each attribute as well as that field. Int32 and String are the
        /// same types as int and string.
        /// </summary>
        [DllImport ("../../dep/sat/GERSAT.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint="TrocarCodigoDeAtivacao")]
        private static extern IntPtr TrocarCodigoDeAtivacao(Int32 nSessao, String CodigoAtivacao, Int32 opcao, String novoCodigo, String confNovoCodigo);

		/// <summary>
		/// Without a CharSet setting, DllImport marshals each string parameter as a null-terminated
		/// ANSI char pointer. The int arguments, cUF included, go across as plain 32-bit values.
		/// </summary>
		[DllImport("../../dep/sat/GERSAT.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "AtivarSAT")]
		private static extern IntPtr AtivarSAT(int nSessao, int subComando, string codigoDeAtivacao, string CNPJ, int cUF);

		[DllImport ("../../dep/sat/GERSAT.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint="ComunicarCertificadoICPBRASIL")]
		private static extern IntPtr ComunicarCertificadoICPBRASIL(int nSessao, string codigoDeAtivacao, string Certificado);

		[DllImport ("../../dep/sat/GERSAT.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint="EnviarDadosVenda")]
		private static extern IntPtr EnviarDadosVenda(int nSessao, string codigoDeAtivacao, string dadosVenda);

		[DllImport ("../../dep/sat/GERSAT.dll", CallingConvention = CallingConvention.StdCall, EntryPoint="CancelarUltimaVenda")]
		private static extern IntPtr CancelarUltimaVenda(int sessao, string cod, string chave, string dadoscancel);

		/// <summary>
		/// No CallingConvention is given, so the platform default (Winapi, which is stdcall on
		/// 32-bit Windows) applies. The int result comes back directly instead of through a string
		/// pointer.
		/// </summary>
		[DllImport ("../../dep/sat/GERSAT.dll", EntryPoint="AbreSerialSAT")]
		extern static int AbreSerialSAT(int commPort, int baud, int nBits, int paridade, int nStops);

		[DllImport ("../../dep/sat/GERSAT.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint="ConsultarSAT")]
		private static extern IntPtr ConsultarSAT(int sessao);

		[DllImport ("../../dep/sat/GERSAT.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint="TesteFimAFim")]
		private static extern IntPtr TesteFimAFim(int nSessao, string codigoDeAtivacao, string dadosVenda);

		[DllImport ("../../dep/sat/GERSAT.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint="ConsultarStatusOperacional")]
		private static extern IntPtr ConsultarStatusOperacional(int nSessao, string codigoDeAtivacao);

		[DllImport ("../../dep/sat/GERSAT.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint="ConsultarNumeroSessao")]
		private static extern IntPtr ConsultarNumeroSessao(int nSessao, String CodAtivacao, int numeroSessao);

		[DllImport ("../../dep/sat/GERSAT.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint="ConfigurarInterfaceDeRede")]
		private static extern IntPtr ConfigurarInterfaceDeRede(int nSessao, string codigoDeAtivacao, string DadosConfiguracao);

		[DllImport ("../../dep/sat/GERSAT.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint="AssociarAssinatura")]
		private static extern IntPtr AssociarAssinatura(int nSessao, String codativacao, String CNPJvalue, String assinaturaCNPJs);

		[DllImport ("../../dep/sat/GERSAT.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint="AtualizarSoftwareSAT")]
		private static extern IntPtr AtualizarSoftwareSAT(int nSessao, String CodigoAtivacao);

		[DllImport ("../../dep/sat/GERSAT.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint="ExtrairLogs")]
		private static extern IntPtr ExtrairLogs(int nSessao, String CodigoAtivacao);

		[DllImport ("../../dep/sat/GERSAT.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint="BloquearSAT")]
		private static extern IntPtr BloquearSAT(int nSessao, String CodigoAtivacao);

		[DllImport ("../../dep/sat/GERSAT.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint="DesbloquearSAT")]
		private static extern IntPtr DesbloquearSAT(int nSessao, String CodigoAtivacao);

		[DllImport ("../../dep/sat/GERSAT.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint="AbreSerialSATM")]
		extern static int AbreSerialSATM(int commPort, int baud, int nBits, int paridade, int nStops);

		/// <summary>
		/// Uses the default calling convention and returns nothing, so no status from closing the
		/// port can reach managed code.
		/// </summary>
		[DllImport ("../../dep/sat/GERSAT.dll", EntryPoint="CloseSerial")]
		extern static void CloseSerial();

        #endregion

        #region implementation of ISatDllCaller

        /// <summary>
        /// Reads the static field directly, so the value is fixed for the life of the process.
        /// </summary>
        public string CompanyCnpj {
            get { return _softwareHouseCNPJ; }
        }

        /// <summary>
        /// Reports the same path the attributes load from only while the field and every DllImport
        /// literal are kept identical.
        /// </summary>
        public string DllFileName {
            get { return _dllName; }
        }

        /// <summary>
        /// The import returns IntPtr rather than string, so the interop marshaler does not try to
        /// free the returned buffer itself. PtrToStringAnsi copies up to the first null byte and
        /// gives null when the pointer is IntPtr.Zero, so callers should expect a null reply
        /// instead of an exception.
        /// </summary>
        public string Base64ToAsciiStr()
        {
            IntPtr tmp = Base64ToAscii(); 
            return Marshal.PtrToStringAnsi(tmp);
        }

        public string TrocarCodigoDeAtivacaoStr(int nSessao, string CodigoAtivacao, int opcao, string novoCodigo, string confNovoCodigo)
        {
            IntPtr tmp = TrocarCodigoDeAtivacao (nSessao, CodigoAtivacao, opcao, novoCodigo, confNovoCodigo);
            return Marshal.PtrToStringAnsi (tmp);
        }

        /// <summary>
        /// Random.Next excludes its upper bound, so results run from 1 to 99998. For example, 1 can
        /// be returned but 99999 and 0 never are.
        /// </summary>
        public int GeraNumeroSessaoInt()
        {
            Random random = new Random ();
            int result = random.Next (1, 99999);
            return result;
        }

        /// <summary>
        /// Every reply wrapper follows the same two steps: call the import, then copy the
        /// pointed-to text into a managed string.
        /// </summary>
        public string AtivarSatStr(int nSessao, int subComando, string codigoDeAtivacao, string CNPJ, int cUF)
        {
            IntPtr tmp = AtivarSAT (nSessao, subComando, codigoDeAtivacao, CNPJ, cUF);
            return Marshal.PtrToStringAnsi (tmp);
        }

        public string ComunicarCertificadoICPBrasilStr(int nSessao, string codigoDeAtivacao, string Certificado)
        {
            IntPtr tmp = ComunicarCertificadoICPBRASIL (nSessao, codigoDeAtivacao, Certificado);
            return Marshal.PtrToStringAnsi (tmp);
        }

        /// <summary>
        /// dadosVenda is converted to the system ANSI code page during marshaling, so characters
        /// outside that code page do not reach the DLL unchanged.
        /// </summary>
        public string EnviarDadosVendaStr(int nSessao, string codigoDeAtivacao, string dadosVenda)
        {
            IntPtr tmp = EnviarDadosVenda (nSessao, codigoDeAtivacao, dadosVenda);
            return Marshal.PtrToStringAnsi (tmp);
        }

        /// <summary>
        /// The import names its parameters cod and dadoscancel, but arguments bind by position. The
        /// order session, activation code, chave, cancellation data must stay as written here.
        /// </summary>
        public string CancelarUltimaVendaStr(int nSessao, string codigoDeAtivacao, string chave, string dadosCancelamento)
        {
            IntPtr tmp = CancelarUltimaVenda (nSessao, codigoDeAtivacao, chave, dadosCancelamento);
            return Marshal.PtrToStringAnsi (tmp);
        }

        public string ConsultarSatStr(int sessao)
        {
            IntPtr tmp = ConsultarSAT (sessao);
            return Marshal.PtrToStringAnsi (tmp);
        }

        public string TesteFimAFimStr(int nSessao, string codigoDeAtivacao, string dadosVenda)
        {
            IntPtr tmp = TesteFimAFim (nSessao, codigoDeAtivacao, dadosVenda);
            return Marshal.PtrToStringAnsi (tmp);
        }

        public string ConsultarStatusOperacionalStr(int nSessao, string codigoDeAtivacao)
        {
            IntPtr tmp = ConsultarStatusOperacional (nSessao, codigoDeAtivacao);
            return Marshal.PtrToStringAnsi (tmp);
        }

        /// <summary>
        /// Two session values go through this call. nSessao identifies the call itself, and
        /// numeroSessao is forwarded as the separate third argument.
        /// </summary>
        public string ConsultarNumeroSessaoStr(int nSessao, string CodAtivacao, int numeroSessao)
        {
            IntPtr tmp = ConsultarNumeroSessao (nSessao, CodAtivacao, numeroSessao);
            return Marshal.PtrToStringAnsi (tmp);
        }

        public string ConfigurarInterfaceDeRedeStr(int nSessao, string codigoDeAtivacao, string DadosConfiguracao)
        {
            IntPtr tmp = ConfigurarInterfaceDeRede (nSessao, codigoDeAtivacao, DadosConfiguracao);
            return Marshal.PtrToStringAnsi (tmp);
        }

        public string AssociarAssinaturaStr(int nSessao, string codativacao, string CNPJvalue, string assinaturaCNPJs)
        {
            IntPtr tmp = AssociarAssinatura (nSessao, codativacao, CNPJvalue, assinaturaCNPJs);
            return Marshal.PtrToStringAnsi (tmp);
        }

        public string AtualizarSoftwareSatStr(int nSessao, string CodigoAtivacao)
        {
            IntPtr tmp = AtualizarSoftwareSAT (nSessao, CodigoAtivacao);
            return Marshal.PtrToStringAnsi (tmp);
        }

        public string ExtrairLogsStr(int nSessao, string CodigoAtivacao)
        {
            IntPtr tmp = ExtrairLogs (nSessao, CodigoAtivacao);
            return Marshal.PtrToStringAnsi (tmp);
        }

        public string BloquearSatStr(int nSessao, string CodigoAtivacao)
        {
            IntPtr tmp = BloquearSAT (nSessao, CodigoAtivacao);
            return Marshal.PtrToStringAnsi (tmp);
        }

        public string DesbloquearSatStr(int nSessao, string CodigoAtivacao)
        {
            IntPtr tmp = DesbloquearSAT (nSessao, CodigoAtivacao);
            return Marshal.PtrToStringAnsi (tmp);
        }
        // test only in real device
        public int AbreSerialSATMInt(int commPort, int baud, int nBits, int paridade, int nStops)
        {
            // The native int is returned unchanged, and the five serial settings are forwarded
            // exactly as given.
            return AbreSerialSATM (commPort, baud, nBits, paridade, nStops);
        }

        /// <summary>
        /// Has no return value to pass on, matching the void CloseSerial import it calls.
        /// </summary>
        public void CloseSerialCall()
        {
            CloseSerial ();
        }

        #endregion
    }
}
