/*
 * Exposes a native SAT.dll library to managed code through two layers: extern P/Invoke
 * declarations that return raw IntPtr results, and static wrapper methods that call them and copy
 * the result into a managed string. Each wrapper makes one native call and converts its result
 * with Marshal.PtrToStringAnsi, adding no checking or state of its own. Managed string arguments
 * go to the native side as ANSI text, because DllImport's default CharSet is Ansi. The class keeps
 * no fields. Any session number must come from the caller, for example from GeraNumeroSessaoInt.
 */
using System;
using System.Runtime.InteropServices;
namespace RalnoRa
{
	/// <summary>
	/// Stateless static class, so its calls can be made from anywhere without creating an instance.
	/// </summary>
	public class SatDllCall
	{
        #region DLL
        /// <summary>
        /// Cdecl must match how the native export cleans up its stack. On 32-bit processes, a
        /// mismatch can corrupt the stack or fail with a PInvokeStackImbalance report.
        /// </summary>
        [DllImport("SAT.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr Base64ToAscii();

        [DllImport("SAT.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr TrocarCodigoDeAtivacao(int nSessao, string CodigoAtivacao, int opcao, string novoCodigo, string confNovoCodigo);

        /// <summary>
        /// Has no CallingConvention, so DllImport's default of Winapi applies. The int result comes
        /// back directly and needs no pointer conversion.
        /// </summary>
        [DllImport("SAT.dll")]
        public static extern int GeraNumeroSessao();

        /// <summary>
        /// Has no managed wrapper, so callers use this extern directly.
        /// </summary>
        [DllImport("SAT.dll")]
        public static extern void CloseSerial();

        [DllImport("SAT.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr AtivarSAT(int nSessao, int subComando, string codigoDeAtivacao, string CNPJ, int cUF);

        [DllImport("SAT.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr ComunicarCertificadoICPBRASIL(int nSessao, string codigoDeAtivacao, string Certificado);

        [DllImport("SAT.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr EnviarDadosVenda(int nSessao, string codigoDeAtivacao, string dadosVenda);

        /// <summary>
        /// Declared StdCall, unlike the Cdecl entries around it, so it uses a different stack
        /// cleanup convention.
        /// </summary>
        [DllImport("SAT.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr CancelarUltimaVenda(int sessao, String cod, String chave, String dadoscancel);

        /// <summary>
        /// Takes the port number and serial framing settings as plain ints and returns an int
        /// status instead of a string pointer. Like CloseSerial, it has no wrapper below.
        /// </summary>
        [DllImport("SAT.dll")]
        public static extern int AbreSerialSAT(int commPort, int baud, int nBits, int paridade, int nStops);

        [DllImport("SAT.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr ConsultarSAT(int sessao);

        [DllImport("SAT.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr TesteFimAFim(int nSessao, string codigoDeAtivacao, string dadosVenda);

        [DllImport("SAT.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr ConsultarStatusOperacional(int nSessao, string codigoDeAtivacao);

        [DllImport("SAT.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr ConsultarNumeroSessao(int nSessao, string CodAtivacao, int numeroSessao);

        [DllImport("SAT.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr ConfigurarInterfaceDeRede(int nSessao, string codigoDeAtivacao, string DadosConfiguracao);

        [DllImport("SAT.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr AssociarAssinatura(int nSessao, string codativacao, string CNPJvalue, string assinaturaCNPJs);

        [DllImport("SAT.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr AtualizarSoftwareSAT(int nSessao, string CodigoAtivacao);

        [DllImport("SAT.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr ExtrairLogs(int nSessao, string CodigoAtivacao);

        [DllImport("SAT.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr BloquearSAT(int nSessao, string CodigoAtivacao);

        [DllImport("SAT.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr DesbloquearSAT(int nSessao, string CodigoAtivacao);
        #endregion
        #region Métodos

        /// <summary>
        /// Each "Str" method below follows one pattern: it forwards its arguments unchanged to the
        /// matching extern and reads the returned pointer as a null-terminated ANSI string.
        /// </summary>
        public static string Base64ToAsciiStr()
        {
            IntPtr pt = Base64ToAscii();
            // PtrToStringAnsi returns null when the pointer is IntPtr.Zero, so callers must handle
            // a null result. Otherwise it copies the bytes up to the first zero into a new managed
            // string.
            return Marshal.PtrToStringAnsi(pt);
        }

        public static string TrocarCodigoDeAtivacaoStr(int nSessao, string CodigoAtivacao, int opcao, string novoCodigo, string confNovoCodigo)
        {
            IntPtr pt = TrocarCodigoDeAtivacao(nSessao, CodigoAtivacao, opcao, novoCodigo, confNovoCodigo);
            return Marshal.PtrToStringAnsi(pt);
        }

        /// <summary>
        /// Returns the native integer unchanged. Only an int comes back here, so no marshalling
        /// step is needed.
        /// </summary>
        public static int GeraNumeroSessaoInt()
        {
            int pt = GeraNumeroSessao();
            return pt;
        }

        public static string AtivarSatStr(int nSessao, int subComando, string codigoDeAtivacao, string CNPJ, int cUF)
        {
            IntPtr pt = AtivarSAT(nSessao, subComando, codigoDeAtivacao, CNPJ, cUF);
            return Marshal.PtrToStringAnsi(pt);
        }

        public static string ComunicarCertificadoICPBrasilStr(int nSessao, string codigoDeAtivacao, string Certificado)
        {
            IntPtr pt = ComunicarCertificadoICPBRASIL(nSessao, codigoDeAtivacao, Certificado);
            return Marshal.PtrToStringAnsi(pt);
        }

        public static string EnviarDadosVendaStr(int nSessao, string codigoDeAtivacao, string dadosVenda)
        {
            IntPtr pt = EnviarDadosVenda(nSessao, codigoDeAtivacao, dadosVenda);
            return Marshal.PtrToStringAnsi(pt);
        }

        /// <summary>
        /// Forwards to the StdCall-declared CancelarUltimaVenda, renaming the parameters only on
        /// the managed side.
        /// </summary>
        public static string CancelarUltimaVendaStr(int nSessao, String codigoDeAtivacao, String chave, String dadosCancelamento)
        {
            IntPtr pt = CancelarUltimaVenda(nSessao, codigoDeAtivacao, chave, dadosCancelamento);
            return Marshal.PtrToStringAnsi(pt);
        }

        public static string ConsultarSatStr(int sessao)
        {
            IntPtr pt = ConsultarSAT(sessao);
            return Marshal.PtrToStringAnsi(pt);
        }

        public static string TesteFimAFimStr(int nSessao, string codigoDeAtivacao, string dadosVenda)
        {
            IntPtr pt = TesteFimAFim(nSessao, codigoDeAtivacao, dadosVenda);
            return Marshal.PtrToStringAnsi(pt);
        }

        public static string ConsultarStatusOperacionalStr(int nSessao, string codigoDeAtivacao)
        {
            IntPtr pt = ConsultarStatusOperacional(nSessao, codigoDeAtivacao);
            return Marshal.PtrToStringAnsi(pt);
        }

        /// <summary>
        /// Takes two session numbers: nSessao, which identifies this call, and numeroSessao, which
        /// is passed as the value to look up.
        /// </summary>
        public static string ConsultarNumeroSessaoStr(int nSessao, string CodAtivacao, int numeroSessao)
        {
            IntPtr pt = ConsultarNumeroSessao(nSessao, CodAtivacao, numeroSessao);
            return Marshal.PtrToStringAnsi(pt);
        }

        public static string ConfigurarInterfaceDeRedeStr(int nSessao, string codigoDeAtivacao, string DadosConfiguracao)
        {
            IntPtr pt = ConfigurarInterfaceDeRede(nSessao, codigoDeAtivacao, DadosConfiguracao);
            return Marshal.PtrToStringAnsi(pt);
        }

        public static string AssociarAssinaturaStr(int nSessao, string codativacao, string CNPJvalue, string assinaturaCNPJs)
        {
            IntPtr pt = AssociarAssinatura(nSessao, codativacao, CNPJvalue, assinaturaCNPJs);
            return Marshal.PtrToStringAnsi(pt);
        }

        public static string AtualizarSoftwareSatStr(int nSessao, string CodigoAtivacao)
        {
            IntPtr pt = AtualizarSoftwareSAT(nSessao, CodigoAtivacao);
            return Marshal.PtrToStringAnsi(pt);
        }

        public static string ExtrairLogsStr(int nSessao, string CodigoAtivacao)
        {
            IntPtr pt = ExtrairLogs(nSessao, CodigoAtivacao);
            return Marshal.PtrToStringAnsi(pt);
        }

        public static string BloquearSatStr(int nSessao, string CodigoAtivacao)
        {
            IntPtr pt = BloquearSAT(nSessao, CodigoAtivacao);
            return Marshal.PtrToStringAnsi(pt);
        }

        public static string DesbloquearSatStr(int nSessao, string CodigoAtivacao)
        {
            IntPtr pt = DesbloquearSAT(nSessao, CodigoAtivacao);
            return Marshal.PtrToStringAnsi(pt);
        }
        #endregion
	}
}
