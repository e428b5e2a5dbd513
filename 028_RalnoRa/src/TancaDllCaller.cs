/*
 * Exposes the TANCADLL native SAT commands through the ISatDllCall members, so callers handle
 * managed strings and ints. Each reply method forwards its arguments in order to the extern import
 * of the same name and turns the returned ANSI pointer into a managed string with
 * Marshal.PtrToStringAnsi. The DLL path and CNPJ live in static fields behind read-only
 * properties, so instances share them and hold no state of their own. The session number taken as
 * the first parameter by most commands comes from GeraNumeroSessaoInt, which uses System.Random.
 * AbreSerialSATMInt instead passes the DLL's integer result straight back.
 */
using System;
using System.Runtime.InteropServices;

namespace RalnoRa
{
    // this class deals with the native calls
    public class TancaDllCaller : ISatDllCall
    {
        // dll name
        private static string _dllName = "../../dep/sat/TANCADLL.dll";
        /// <summary>
        /// Static and never reassigned in this class, so CompanyCnpj gives every instance the same
        /// value.
        /// </summary>
        private static string _softwareHouseCNPJ = "00000000000000";

        #region SAT

        /*
            [out,string,marshalas(unmanagedtype.lpstr)] MPCALL
            Base64ToAscii(void);
        */
        [DllImport ("../../dep/sat/TANCADLL.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint="Base64ToAscii")]
        private static extern IntPtr Base64ToAscii();

        /// <summary>
        /// Attribute arguments must be constants, so each import repeats the path literal instead
        /// of reading _dllName. A change of location has to be made in every attribute and in the
        /// field together.
        /// </summary>
        [DllImport ("../../dep/sat/TANCADLL.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint="TrocarCodigoDeAtivacao")]
        private static extern IntPtr TrocarCodigoDeAtivacao(Int32 nSessao, String CodigoAtivacao, Int32 opcao, String novoCodigo, String confNovoCodigo);

        // this one is diferent at Tanca hw
        [DllImport("../../dep/sat/TANCADLL.dll", EntryPoint = "GeraNumeroSessao")]
        private static extern int GeraNumeroSessao();

        /// <summary>
        /// Strings are marshaled as ANSI char pointers, the DllImport default when no CharSet is
        /// set. Text is therefore converted to the system code page before the DLL sees it.
        /// </summary>
        [DllImport ("../../dep/sat/TANCADLL.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint="AtivarSAT")]
        private static extern IntPtr AtivarSAT(int nSessao, int subComando, string codigoDeAtivacao, string CNPJ, int cUF);

        [DllImport ("../../dep/sat/TANCADLL.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint="ComunicarCertificadoICPBRASIL")]
        private static extern IntPtr ComunicarCertificadoICPBRASIL(int nSessao, string codigoDeAtivacao, string Certificado);

        [DllImport ("../../dep/sat/TANCADLL.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint="EnviarDadosVenda")]
        private static extern IntPtr EnviarDadosVenda(int nSessao, string codigoDeAtivacao, string dadosVenda);

        /// <summary>
        /// Like the imports around it, this one is declared Cdecl. The convention has to
        /// match the native export, or the stack is left unbalanced.
        /// </summary>
        [DllImport ("../../dep/sat/TANCADLL.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint="CancelarUltimaVenda")]
        private static extern IntPtr CancelarUltimaVenda(int sessao, string cod, string chave, string dadoscancel);

        /// <summary>
        /// With no CallingConvention given, the platform default (Winapi) applies, and the status
        /// comes back as a plain int.
        /// </summary>
        [DllImport ("../../dep/sat/TANCADLL.dll", EntryPoint="AbreSerialSAT")]
        extern static int AbreSerialSAT(int commPort, int baud, int nBits, int paridade, int nStops);

        /// <summary>
        /// Takes only a session number, unlike most commands here, which also need the activation
        /// code.
        /// </summary>
        [DllImport ("../../dep/sat/TANCADLL.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint="ConsultarSAT")]
        private static extern IntPtr ConsultarSAT(int sessao);

        [DllImport ("../../dep/sat/TANCADLL.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint="TesteFimAFim")]
        private static extern IntPtr TesteFimAFim(int nSessao, string codigoDeAtivacao, string dadosVenda);

        [DllImport ("../../dep/sat/TANCADLL.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint="ConsultarStatusOperacional")]
        private static extern IntPtr ConsultarStatusOperacional(int nSessao, string codigoDeAtivacao);

        /// <summary>
        /// The third int, numeroSessao, is a separate value from nSessao, which identifies this
        /// call.
        /// </summary>
        [DllImport ("../../dep/sat/TANCADLL.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint="ConsultarNumeroSessao")]
        private static extern IntPtr ConsultarNumeroSessao(int nSessao, String CodAtivacao, int numeroSessao);

        [DllImport ("../../dep/sat/TANCADLL.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint="ConfigurarInterfaceDeRede")]
        private static extern IntPtr ConfigurarInterfaceDeRede(int nSessao, string codigoDeAtivacao, string DadosConfiguracao);

        [DllImport ("../../dep/sat/TANCADLL.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint="AssociarAssinatura")]
        private static extern IntPtr AssociarAssinatura(int nSessao, String codativacao, String CNPJvalue, String assinaturaCNPJs);

        [DllImport ("../../dep/sat/TANCADLL.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint="AtualizarSoftwareSAT")]
        private static extern IntPtr AtualizarSoftwareSAT(int nSessao, String CodigoAtivacao);

        [DllImport ("../../dep/sat/TANCADLL.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint="ExtrairLogs")]
        private static extern IntPtr ExtrairLogs(int nSessao, String CodigoAtivacao);

        [DllImport ("../../dep/sat/TANCADLL.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint="BloquearSAT")]
        private static extern IntPtr BloquearSAT(int nSessao, String CodigoAtivacao);

        [DllImport ("../../dep/sat/TANCADLL.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint="DesbloquearSAT")]
        private static extern IntPtr DesbloquearSAT(int nSessao, String CodigoAtivacao);

        /// <summary>
        /// Declared Cdecl and returning an int directly, which AbreSerialSATMInt hands back without
        /// change.
        /// </summary>
        [DllImport ("../../dep/sat/TANCADLL.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint="AbreSerialSATM")]
        extern static int AbreSerialSATM(int commPort, int baud, int nBits, int paridade, int nStops);
        #endregion

        #region implementation of ISatDllCaller

        /// <summary>
        /// Returns the static field, so the value stays the same for the whole process.
        /// </summary>
        public string CompanyCnpj {
            get { return _softwareHouseCNPJ; }
        }

        /// <summary>
        /// Matches the path the imports load from only while the field and each attribute literal
        /// are kept in step.
        /// </summary>
        public string DllFileName {
            get { return _dllName; }
        }

        /// <summary>
        /// The import returns IntPtr instead of string, so the marshaler does not free the native
        /// reply buffer. PtrToStringAnsi then copies the text up to its null terminator. If the
        /// pointer is IntPtr.Zero, the method returns null rather than throwing.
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
        /// The upper bound of Random.Next is exclusive, so results fall between 1 and 99998. A call
        /// can yield 1 but never 0 or 99999.
        /// </summary>
        public int GeraNumeroSessaoInt()
        {
            Random random = new Random ();
            int result = random.Next (1, 99999);
            return result;
        }

        /// <summary>
        /// Same pattern as the other reply wrappers: forward the arguments, then copy the
        /// pointed-to ANSI text into a managed string.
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
        /// The sale data goes out as a single ANSI string, so characters outside the system code
        /// page are altered by marshaling.
        /// </summary>
        public string EnviarDadosVendaStr(int nSessao, string codigoDeAtivacao, string dadosVenda)
        {
            IntPtr tmp = EnviarDadosVenda (nSessao, codigoDeAtivacao, dadosVenda);
            return Marshal.PtrToStringAnsi (tmp);
        }

        /// <summary>
        /// Arguments bind by position, not by name. The wrapper's activation code and cancellation
        /// data land in the import's cod and dadoscancel, so this order must be kept.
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
            // Forwards the five serial settings as given and returns the DLL's int unchanged.
            return AbreSerialSATM (commPort, baud, nBits, paridade, nStops);
        }

        public void CloseSerialCall()
        {
        }

        #endregion


    }
}
