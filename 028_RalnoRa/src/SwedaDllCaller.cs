/*
 * Implements ISatDllCall on top of SWEDADLL.dll, loaded from a relative path, with every import
 * declared StdCall. Most wrappers forward their arguments and copy the returned native text with
 * Marshal.PtrToStringAnsi, as in DefaultSatDllCaller. Session numbers come from Random instead of
 * the library, and only the activation-code change re-encodes its strings through ConverterToUTF8
 * first. The imports are public, so other code can call them directly and bypass these wrappers.
 * No state is kept between calls.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace RalnoRa
{
	public class SwedaDllCaller : ISatDllCall
	{
		/// <summary>
		/// Both every DllImport below and DllFileName use this constant, so one edit here changes
		/// the loaded library and the reported name together.
		/// </summary>
		private const string _dllName = "../../dep/sat/SWEDADLL.dll";
		const string _softwareHouseCNPJ = "00000000000000";

		#region SwedaDLL.dll
		/// <summary>
		/// StdCall means the callee removes its arguments, so each signature here must match the
		/// export exactly or the stack is left unbalanced.
		/// </summary>
		[DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
		public static extern IntPtr AssociarAssinatura(Int32 sessao, string cod, string cnpj, string sign_cnpj);
		[DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
		public static extern IntPtr AtivarSAT(Int32 sessao, int tipoCert, string cod_Ativacao, string cnpj, int uf);
		[DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
		public static extern IntPtr AtualizarSoftwareSAT(Int32 sessao, string cod_ativacao);
		[DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
		public static extern IntPtr BloquearSAT(Int32 sessao, string cod_ativacao);
		[DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
		public static extern IntPtr CancelarUltimaVenda(Int32 sessao, string cod, string chave, string dadoscancel);
		[DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
		public static extern IntPtr ComunicarCertificadoICPBRASIL(Int32 sessao, string cod, string csr);
		[DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
		public static extern IntPtr ConfigurarInterfaceDeRede(Int32 sessao, string cod, string xmlConfig);
		[DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
		public static extern IntPtr ConsultarNumeroSessao(Int32 sessao, string cod, Int32 sessao_a_ser_consultada);
		[DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
		public static extern IntPtr ConsultarSAT(Int32 sessao);
		[DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
		public static extern IntPtr ConsultarStatusOperacional(Int32 sessao, string cod);
		[DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
		public static extern IntPtr DesbloquearSAT(Int32 sessao, string cod_ativacao);
		[DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
		public static extern IntPtr EnviarDadosVenda(Int32 sessao, string cod, string dados);
		[DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
		public static extern IntPtr ExtrairLogs(Int32 sessao, string cod_ativacao);
		[DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
		public static extern IntPtr TesteFimAFim(Int32 sessao, string cod, string dados);
		[DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
		public static extern IntPtr TrocarCodigoDeAtivacao(Int32 sessao, string cod_ativacao, Int32 opcao, string nova_senha, string conf_senha);
		#endregion

		public SwedaDllCaller ()
		{
		}

		#region ISatDllCall implementation

		public string CompanyCnpj {
			get {
				return _softwareHouseCNPJ;
			}
		}

		public string DllFileName {
			get {
				return _dllName;
			}
		}

		/// <summary>
		/// Re-encodes text so that the native side receives UTF-8 bytes even though strings are
		/// marshaled as ANSI: the UTF-16 bytes are converted to UTF-8, then decoded with
		/// Encoding.Default. With a single-byte code page such as Windows-1252, "é" becomes the
		/// bytes C3 A9, decoded as "Ã©", which ANSI marshaling turns back into C3 A9. ASCII-only
		/// input comes out unchanged. A null argument makes GetBytes throw ArgumentNullException.
		/// </summary>
		private string ConverterToUTF8(string dados)
		{
			var UnicodeToUTF8Bytes = Encoding.Convert(Encoding.Unicode, Encoding.UTF8, Encoding.Unicode.GetBytes (dados));
			return Encoding.Default.GetString(UnicodeToUTF8Bytes);

		}

		public string Base64ToAsciiStr()
		{
			return string.Empty;
		}
		public string TrocarCodigoDeAtivacaoStr(int nSessao, string CodigoAtivacao, int opcao, string novoCodigo, string confNovoCodigo)
		{
			// The current code, the new code and the confirmation all pass through
			// ConverterToUTF8.
			IntPtr intPtr = SwedaDllCaller.TrocarCodigoDeAtivacao (nSessao, ConverterToUTF8 (CodigoAtivacao), opcao, ConverterToUTF8 (novoCodigo), ConverterToUTF8(confNovoCodigo));
			// The result is read as ANSI text, so it is not decoded from UTF-8 the way the inputs
			// were encoded.
			return Marshal.PtrToStringAnsi (intPtr);
		}

		/// <summary>
		/// Next(1, 999999) excludes its upper bound, so results run from 1 to 999998. A new Random
		/// is created on each call.
		/// </summary>
		public int GeraNumeroSessaoInt ()
		{
			Random _R = new Random ();
			int r = _R.Next (1, 999999);
			return r;
		}

		/// <summary>
		/// Unlike TrocarCodigoDeAtivacaoStr, the activation code and CNPJ go to the library without
		/// ConverterToUTF8, and subComando fills the import's tipoCert position.
		/// </summary>
		public string AtivarSatStr(int nSessao, int subComando, string codigoDeAtivacao, string CNPJ, int cUF)
		{
			IntPtr intPtr = SwedaDllCaller.AtivarSAT (nSessao, subComando, codigoDeAtivacao, CNPJ, cUF);
			return Marshal.PtrToStringAnsi (intPtr);
		}

		public string ComunicarCertificadoICPBrasilStr(int nSessao, string codigoDeAtivacao, string Certificado)
		{
			IntPtr intPtr = SwedaDllCaller.ComunicarCertificadoICPBRASIL (nSessao, codigoDeAtivacao, Certificado);
			return Marshal.PtrToStringAnsi (intPtr);
		}

		/// <summary>
		/// Sale data is forwarded as given and marshaled as ANSI; the returned text is copied, and
		/// the native buffer is not released here.
		/// </summary>
		public string EnviarDadosVendaStr(int nSessao, string codigoDeAtivacao, string dadosVenda)
		{
			IntPtr intPtr = SwedaDllCaller.EnviarDadosVenda (nSessao, codigoDeAtivacao, dadosVenda);
			return Marshal.PtrToStringAnsi (intPtr);
		}

		/// <summary>
		/// chave and dadosCancelamento fill the import's chave and dadoscancel by position, and
		/// none of the four strings is re-encoded.
		/// </summary>
		public string CancelarUltimaVendaStr(int nSessao, string codigoDeAtivacao, string chave, string dadosCancelamento)
		{
			IntPtr intPtr = SwedaDllCaller.CancelarUltimaVenda (nSessao, codigoDeAtivacao, chave, dadosCancelamento);
			return Marshal.PtrToStringAnsi (intPtr);
		}

		public string ConsultarSatStr(int sessao)
		{
			IntPtr intPtr = SwedaDllCaller.ConsultarSAT (sessao);
			return Marshal.PtrToStringAnsi (intPtr);
		}

		public string TesteFimAFimStr(int nSessao, string codigoDeAtivacao, string dadosVenda)
		{
			IntPtr intPtr = SwedaDllCaller.TesteFimAFim (nSessao, codigoDeAtivacao, dadosVenda);
			return Marshal.PtrToStringAnsi (intPtr);
		}

		public string ConsultarStatusOperacionalStr(int nSessao, string codigoDeAtivacao)
		{
			IntPtr intPtr = SwedaDllCaller.ConsultarStatusOperacional (nSessao, codigoDeAtivacao);
			return Marshal.PtrToStringAnsi (intPtr);
		}

		public string ConsultarNumeroSessaoStr(int nSessao, string CodAtivacao, int numeroSessao)
		{
			IntPtr intPtr = SwedaDllCaller.ConsultarNumeroSessao (nSessao, CodAtivacao, numeroSessao);
			return Marshal.PtrToStringAnsi (intPtr);
		}

		public string ConfigurarInterfaceDeRedeStr(int nSessao, string codigoDeAtivacao, string DadosConfiguracao)
		{
			IntPtr intPtr = SwedaDllCaller.ConfigurarInterfaceDeRede (nSessao, codigoDeAtivacao, DadosConfiguracao);
			return Marshal.PtrToStringAnsi (intPtr);
		}

		public string AssociarAssinaturaStr(int nSessao, string codativacao, string CNPJvalue, string assinaturaCNPJs)
		{
			IntPtr intPtr = SwedaDllCaller.AssociarAssinatura (nSessao, codativacao, CNPJvalue, assinaturaCNPJs);
			return Marshal.PtrToStringAnsi (intPtr);
		}

		public string AtualizarSoftwareSatStr(int nSessao, string CodigoAtivacao)
		{
			IntPtr intPtr = SwedaDllCaller.AtualizarSoftwareSAT (nSessao, CodigoAtivacao);
			return Marshal.PtrToStringAnsi (intPtr);
		}

		public string ExtrairLogsStr(int nSessao, string CodigoAtivacao)
		{
			IntPtr intPtr = SwedaDllCaller.ExtrairLogs (nSessao, CodigoAtivacao);
			return Marshal.PtrToStringAnsi (intPtr);
		}

		public string BloquearSatStr(int nSessao, string CodigoAtivacao)
		{
			IntPtr intPtr = SwedaDllCaller.BloquearSAT (nSessao, CodigoAtivacao);
			return Marshal.PtrToStringAnsi (intPtr);
		}

		public string DesbloquearSatStr(int nSessao, string CodigoAtivacao)
		{
			IntPtr intPtr = SwedaDllCaller.DesbloquearSAT (nSessao, CodigoAtivacao);
			return Marshal.PtrToStringAnsi (intPtr);
		}

		public int AbreSerialSATMInt(int commPort, int baud, int nBits, int paridade, int nStops)
		{
			return 0;
		}

		public void CloseSerialCall()
		{
		}
			
		#endregion
	}
}
