/*
 * Wraps the native SAT library's exported functions for .NET callers. Most extern imports return a
 * pointer to a native ANSI string, and the ...Str methods call those imports with the same
 * arguments and copy the text into a managed string. The class also implements ISatDllCall, hands
 * out random session numbers under a lock, and keeps a settable CNPJ string exposed through
 * CompanyCnpj. SatInstructionsBroker holds one shared instance and reaches these methods by name
 * from pipe requests, so the ...Str signatures set the argument order that clients must send.
 */
using System;
using System.Runtime.InteropServices;

namespace XDElgin2Bridge
{
    public class Elgin2DllCaller : ISatDllCall
    {
        /// <summary>
        /// Kept as a const because DllImport attribute arguments must be compile-time constants.
        /// DllFileName exposes the same name. The library is loaded on the first extern call, and a
        /// missing file surfaces then as DllNotFoundException.
        /// </summary>
        private const String _dllName = "dllsat.dll";
        /// <summary>
        /// Backing field for CompanyCnpj. SetSoftwareHouseCNPJ replaces it whole with no format
        /// check, so any string, including null, is later returned as is.
        /// </summary>
        private string _softwareHouseCNPJ = "00000000000000";
        public string CompanyCnpj { get {  return _softwareHouseCNPJ; } }

        public string DllFileName { get { return _dllName; } }

        #region Imports

        /// <summary>
        /// Every import uses StdCall, so the native exports must use the same convention or the
        /// stack is left unbalanced. With no CharSet given, string arguments are marshalled as
        /// ANSI, which pairs with the PtrToStringAnsi reads below.
        /// </summary>
        [DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr AtivarSAT(int sessao, int tipoCert, String cod_Ativacao, String cnpj, int uf);

        [DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr ComunicarCertificadoICPBRASIL(int sessao, String cod, String csr);

        [DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr EnviarDadosVenda(int sessao, String cod, String dados);

        [DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr CancelarUltimaVenda(int sessao, String cod, String chave, String dadoscancel);

        [DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr ConsultarSAT(int sessao);

        [DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr TesteFimAFim(int sessao, String cod, String dados);

        [DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr ConsultarStatusOperacional(int sessao, String cod);

        [DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr ConsultarNumeroSessao(int sessao, string cod, int sessao_a_ser_consultada);

        [DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr ConfigurarInterfaceDeRede(int sessao, string cod, string xmlConfig);

        [DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr AssociarAssinatura(int sessao, string cod, string cnpj, string sign_cnpj);

        [DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr AtualizarSoftwareSAT(int sessao, String cod_ativacao);

        [DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr ExtrairLogs(int sessao, string cod_ativacao);

        [DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr BloquearSAT(int sessao, string cod_ativacao);

        [DllImport("dllsat.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr DesbloquearSAT(int sessao, string cod_ativacao);

        [DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr TrocarCodigoDeAtivacao(int sessao, string cod_ativacao, int opcao, string nova_senha, string conf_senha);

        /*
         * Não há necessidade de informar o código de ativação
         */

        [DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr Base64ToAscii();

        /// <summary>
        /// Unlike the string-returning imports, this one returns the native Int32 directly.
        /// </summary>
        [DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
        public static extern Int32 AbreSerialSAT(Int32 commPort, Int32 baud, Int32 nBits, Int32 paridade, Int32 nStops);

        [DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
        public static extern void CloseSerial();

        [DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
        private static extern Int32 GeraNumeroSessao();

        #endregion

        public string Base64ToAsciiStr()
        {
            return String.Empty;
        }

        /// <summary>
        /// Forwards all five arguments unchanged. The broker fills them from Content[0] to
        /// Content[4], converting positions 0 and 2 to int.
        /// </summary>
        public string TrocarCodigoDeAtivacaoStr(int nSessao, string CodigoAtivacao, int opcao, string novoCodigo, string confNovoCodigo)
        {
            IntPtr ptr = Elgin2DllCaller.TrocarCodigoDeAtivacao(nSessao, CodigoAtivacao, opcao, novoCodigo, confNovoCodigo); 
            // PtrToStringAnsi copies the native bytes up to the first null terminator into a new
            // managed string, and returns null when the library hands back a zero pointer. Every
            // ...Str wrapper below follows this same call-then-copy pattern.
            return Marshal.PtrToStringAnsi(ptr);
        }
        
        /// <summary>
        /// Static, so one generator is shared by every instance. System.Random is not safe for
        /// concurrent use, which is why GeraNumeroSessaoInt locks on it before drawing.
        /// </summary>
        private static readonly Random _sessionRandom = new Random();

        public int GeraNumeroSessaoInt()
        {
            lock (_sessionRandom)
            {
                // Next's upper bound is exclusive, so session numbers fall between 1 and 99998
                // inclusive. Draws are independent, so two calls can return the same number.
                int nSessao = _sessionRandom.Next(1, 99999);
                return nSessao;
            }
        }

        /// <summary>
        /// subComando and cUF pass through as plain integers. The broker parses them from
        /// Content[1] and Content[4] of the request.
        /// </summary>
        public string AtivarSatStr(Int32 nSessao, Int32 subComando, string codigoDeAtivacao, string CNPJ , Int32 cUF)
        {

            IntPtr ptr = Elgin2DllCaller.AtivarSAT(nSessao, subComando, codigoDeAtivacao, CNPJ, cUF);
            return Marshal.PtrToStringAnsi(ptr);
        }

        public string ComunicarCertificadoICPBrasilStr(int nSessao, string codigoDeAtivacao, string Certificado)
        {
            IntPtr ptr = Elgin2DllCaller.ComunicarCertificadoICPBRASIL(nSessao, codigoDeAtivacao, Certificado);
            return Marshal.PtrToStringAnsi(ptr);
        }

        public string EnviarDadosVendaStr(int nSessao, string codigoDeAtivacao, string dadosVenda)
        {
            IntPtr ptr = Elgin2DllCaller.EnviarDadosVenda(nSessao, codigoDeAtivacao, dadosVenda);
            return Marshal.PtrToStringAnsi(ptr);
        }

        public string CancelarUltimaVendaStr(int nSessao, string codigoDeAtivacao, string chave, string dadosCancelamento)
        {
            IntPtr ptr = Elgin2DllCaller.CancelarUltimaVenda(nSessao, codigoDeAtivacao , chave , dadosCancelamento);
            return Marshal.PtrToStringAnsi(ptr);
        }

        /// <summary>
        /// The only string wrapper that takes no activation code; just the session number is passed
        /// on.
        /// </summary>
        public string ConsultarSatStr(int sessao)
        {
            IntPtr ptr = Elgin2DllCaller.ConsultarSAT(sessao);
            return Marshal.PtrToStringAnsi(ptr);
        }

        public string TesteFimAFimStr(int nSessao, string codigoDeAtivacao, string dadosVenda)
        {
            IntPtr ptr = Elgin2DllCaller.TesteFimAFim(nSessao, codigoDeAtivacao, dadosVenda);
            return Marshal.PtrToStringAnsi(ptr);
        }

        public string ConsultarStatusOperacionalStr(int nSessao, string codigoDeAtivacao)
        {
            IntPtr ptr = Elgin2DllCaller.ConsultarStatusOperacional(nSessao, codigoDeAtivacao);
            return Marshal.PtrToStringAnsi(ptr);
        }

        public string ConsultarNumeroSessaoStr(int nSessao, string CodAtivacao, int numeroSessao)
        {
            IntPtr ptr = Elgin2DllCaller.ConsultarNumeroSessao(nSessao, CodAtivacao, numeroSessao);
            return Marshal.PtrToStringAnsi(ptr);
        }

        public string ConfigurarInterfaceDeRedeStr(int nSessao, string codigoDeAtivacao, string DadosConfiguracao)
        {
            IntPtr ptr = Elgin2DllCaller.ConfigurarInterfaceDeRede(nSessao, codigoDeAtivacao, DadosConfiguracao);
            return Marshal.PtrToStringAnsi(ptr);
        }

        public string AssociarAssinaturaStr(int nSessao, string codativacao, string CNPJvalue, string assinaturaCNPJs)
        {
            IntPtr ptr = Elgin2DllCaller.AssociarAssinatura(nSessao, codativacao, CNPJvalue, assinaturaCNPJs);
            return Marshal.PtrToStringAnsi(ptr);
        }

        public string AtualizarSoftwareSatStr(int nSessao, string CodigoAtivacao)
        {
            IntPtr ptr = Elgin2DllCaller.AtualizarSoftwareSAT(nSessao, CodigoAtivacao);
            return Marshal.PtrToStringAnsi(ptr);
        }

        public string ExtrairLogsStr(int nSessao, string CodigoAtivacao)
        {
            IntPtr ptr = Elgin2DllCaller.ExtrairLogs(nSessao, CodigoAtivacao);
            return Marshal.PtrToStringAnsi(ptr);
        }

        public string BloquearSatStr(int nSessao, string CodigoAtivacao)
        {
            IntPtr ptr = Elgin2DllCaller.BloquearSAT(nSessao, CodigoAtivacao);
            return Marshal.PtrToStringAnsi(ptr);
        }
        public string DesbloquearSatStr(int nSessao, string CodigoAtivacao)
        {
            IntPtr ptr = Elgin2DllCaller.DesbloquearSAT(nSessao, CodigoAtivacao);
            return Marshal.PtrToStringAnsi(ptr);
        }

        public int AbreSerialSATMInt(int commPort, int baud, int nBits, int paridade, int nStops)
        {
            return 0;
        }

        public void CloseSerialCall()
        {
        }

        /// <summary>
        /// Not part of ISatDllCall, so callers reach it through the concrete type, as the broker's
        /// SetSoftwareHouseCNPJ entry does. Every later CompanyCnpj read on this instance sees the
        /// new value at once.
        /// </summary>
        public void SetSoftwareHouseCNPJ(String cnpj)
        {
            _softwareHouseCNPJ = cnpj; 
        }

    }
}
