/*
 * Binds the exported functions of SAT.dll through P/Invoke and exposes them through the
 * ISatDllCall interface, so callers can use it interchangeably with another implementation such as
 * SwedaDllCaller. Each wrapper forwards its arguments unchanged to the matching native function.
 * Where the native side returns a pointer, the wrapper copies the null-terminated text it points
 * to into a managed string with Marshal.PtrToStringAnsi. The class keeps no state between calls,
 * so the caller must supply any session number or activation code on each call.
 */
using System;
using System.Runtime.InteropServices;

namespace RalnoRa
{
	public class DefaultSatDllCaller : ISatDllCall
	{
		/// <summary>
		/// DllFileName reports this name, but the imports below repeat the same file name as a
		/// literal, so renaming the library means changing both places.
		/// </summary>
		private const string _dllName = "SAT.dll";
		/// <summary>
		/// CompanyCnpj returns this value as it stands; nothing in this class passes it to the
		/// native functions.
		/// </summary>
		const string _softwareHouseCNPJ = "00000000000000";

		#region SAT.dll
		/// <summary>
		/// Cdecl means the caller removes the arguments from the stack. The convention on each
		/// attribute has to match how the export was built, or calls leave the stack unbalanced.
		/// </summary>
		[DllImport("SAT.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr Base64ToAscii();
		[DllImport("SAT.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr TrocarCodigoDeAtivacao(int nSessao, string CodigoAtivacao, int opcao, string novoCodigo, string confNovoCodigo);
		/// <summary>
		/// No CallingConvention is given, so the DllImport default applies (Winapi, which is
		/// StdCall on Windows), unlike the Cdecl imports around it. It returns the session number
		/// directly as an int rather than as a pointer.
		/// </summary>
		[DllImport("SAT.dll")]
		static extern int GeraNumeroSessao();
		[DllImport("SAT.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr AtivarSAT(int nSessao, int subComando, string codigoDeAtivacao, string CNPJ, int cUF);
		[DllImport("SAT.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr ComunicarCertificadoICPBRASIL(int nSessao, string codigoDeAtivacao, string Certificado);
		[DllImport("SAT.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr EnviarDadosVenda(int nSessao, string codigoDeAtivacao, string dadosVenda);
		[DllImport("SAT.dll", CallingConvention = CallingConvention.StdCall)]
		static extern IntPtr CancelarUltimaVenda(int sessao, string cod, string chave, string dadoscancel);
		[DllImport("SAT.dll")]
		static extern int AbreSerialSAT(int commPort, int baud, int nBits, int paridade, int nStops);
		[DllImport("SAT.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr ConsultarSAT(int sessao);
		[DllImport("SAT.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr TesteFimAFim(int nSessao, string codigoDeAtivacao, string dadosVenda);
		[DllImport("SAT.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr ConsultarStatusOperacional(int nSessao, string codigoDeAtivacao);
		[DllImport("SAT.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr ConsultarNumeroSessao(int nSessao, string CodAtivacao, int numeroSessao);
		[DllImport("SAT.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr ConfigurarInterfaceDeRede(int nSessao, string codigoDeAtivacao, string DadosConfiguracao);
		[DllImport("SAT.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr AssociarAssinatura(int nSessao, string codativacao, string CNPJvalue, string assinaturaCNPJs);
		[DllImport("SAT.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr AtualizarSoftwareSAT(int nSessao, string CodigoAtivacao);
		[DllImport("SAT.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr ExtrairLogs(int nSessao, string CodigoAtivacao);
		[DllImport("SAT.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr BloquearSAT(int nSessao, string CodigoAtivacao);
		[DllImport("SAT.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr DesbloquearSAT(int nSessao, string CodigoAtivacao);
		/// <summary>
		/// Cdecl import taking the same serial parameters as AbreSerialSAT; AbreSerialSATMInt
		/// forwards to this one.
		/// </summary>
		[DllImport("SAT.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern int AbreSerialSATM(int commPort, int baud, int nBits, int paridade, int nStops);
		[DllImport("SAT.dll")]
		static extern void CloseSerial();
		#endregion

		public DefaultSatDllCaller ()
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
		/// PtrToStringAnsi reads bytes up to the first zero byte and decodes them with the system
		/// ANSI code page. A null pointer from the native side yields null rather than an
		/// exception.
		/// </summary>
		public string Base64ToAsciiStr()
		{
			IntPtr intPtr = DefaultSatDllCaller.Base64ToAscii ();
			return Marshal.PtrToStringAnsi (intPtr);
		}

		/// <summary>
		/// All five arguments are forwarded untouched, and the strings are converted to ANSI on the
		/// way in, as the DllImport default does.
		/// </summary>
		public string TrocarCodigoDeAtivacaoStr(int nSessao, string CodigoAtivacao, int opcao, string novoCodigo, string confNovoCodigo)
		{
			IntPtr intPtr = DefaultSatDllCaller.TrocarCodigoDeAtivacao (nSessao, CodigoAtivacao, opcao, novoCodigo, confNovoCodigo);
			return Marshal.PtrToStringAnsi (intPtr);
		}

		/// <summary>
		/// Unlike the string wrappers, this one needs no PtrToStringAnsi step because the import
		/// returns an int.
		/// </summary>
		public int GeraNumeroSessaoInt ()
		{
			return DefaultSatDllCaller.GeraNumeroSessao ();
		}

		/// <summary>
		/// subComando and cUF are plain ints copied across, and the CNPJ parameter goes through as
		/// given, not CompanyCnpj.
		/// </summary>
		public string AtivarSatStr(int nSessao, int subComando, string codigoDeAtivacao, string CNPJ, int cUF)
		{
			IntPtr intPtr = DefaultSatDllCaller.AtivarSAT (nSessao, subComando, codigoDeAtivacao, CNPJ, cUF);
			return Marshal.PtrToStringAnsi (intPtr);
		}

		public string ComunicarCertificadoICPBrasilStr(int nSessao, string codigoDeAtivacao, string Certificado)
		{
			IntPtr intPtr = DefaultSatDllCaller.ComunicarCertificadoICPBRASIL (nSessao, codigoDeAtivacao, Certificado);
			return Marshal.PtrToStringAnsi (intPtr);
		}

		/// <summary>
		/// The returned text is copied into a managed string at once, and the native buffer is not
		/// released here, so its lifetime stays with the library.
		/// </summary>
		public string EnviarDadosVendaStr(int nSessao, string codigoDeAtivacao, string dadosVenda)
		{
			IntPtr intPtr = DefaultSatDllCaller.EnviarDadosVenda (nSessao, codigoDeAtivacao, dadosVenda);
			return Marshal.PtrToStringAnsi (intPtr);
		}

		public string CancelarUltimaVendaStr(int nSessao, string codigoDeAtivacao, string chave, string dadosCancelamento)
		{
			IntPtr intPtr = DefaultSatDllCaller.CancelarUltimaVenda (nSessao, codigoDeAtivacao, chave, dadosCancelamento);
			return Marshal.PtrToStringAnsi (intPtr);
		}

		public string ConsultarSatStr(int sessao)
		{
			IntPtr intPtr = DefaultSatDllCaller.ConsultarSAT (sessao);
			return Marshal.PtrToStringAnsi (intPtr);
		}

		public string TesteFimAFimStr(int nSessao, string codigoDeAtivacao, string dadosVenda)
		{
			IntPtr intPtr = DefaultSatDllCaller.TesteFimAFim (nSessao, codigoDeAtivacao, dadosVenda);
			return Marshal.PtrToStringAnsi (intPtr);
		}

		public string ConsultarStatusOperacionalStr(int nSessao, string codigoDeAtivacao)
		{
			IntPtr intPtr = DefaultSatDllCaller.ConsultarStatusOperacional (nSessao, codigoDeAtivacao);
			return Marshal.PtrToStringAnsi (intPtr);
		}

		/// <summary>
		/// Two session numbers travel here: nSessao for this call and numeroSessao as a separate
		/// argument.
		/// </summary>
		public string ConsultarNumeroSessaoStr(int nSessao, string CodAtivacao, int numeroSessao)
		{
			IntPtr intPtr = DefaultSatDllCaller.ConsultarNumeroSessao (nSessao, CodAtivacao, numeroSessao);
			return Marshal.PtrToStringAnsi (intPtr);
		}

		public string ConfigurarInterfaceDeRedeStr(int nSessao, string codigoDeAtivacao, string DadosConfiguracao)
		{
			IntPtr intPtr = DefaultSatDllCaller.ConfigurarInterfaceDeRede (nSessao, codigoDeAtivacao, DadosConfiguracao);
			return Marshal.PtrToStringAnsi (intPtr);
		}

		public string AssociarAssinaturaStr(int nSessao, string codativacao, string CNPJvalue, string assinaturaCNPJs)
		{
			IntPtr intPtr = DefaultSatDllCaller.AssociarAssinatura (nSessao, codativacao, CNPJvalue, assinaturaCNPJs);
			return Marshal.PtrToStringAnsi (intPtr);
		}

		public string AtualizarSoftwareSatStr(int nSessao, string CodigoAtivacao)
		{
			IntPtr intPtr = DefaultSatDllCaller.AtualizarSoftwareSAT (nSessao, CodigoAtivacao);
			return Marshal.PtrToStringAnsi (intPtr);
		}

		public string ExtrairLogsStr(int nSessao, string CodigoAtivacao)
		{
			IntPtr intPtr = DefaultSatDllCaller.ExtrairLogs (nSessao, CodigoAtivacao);
			return Marshal.PtrToStringAnsi (intPtr);
		}

		public string BloquearSatStr(int nSessao, string CodigoAtivacao)
		{
			IntPtr intPtr = DefaultSatDllCaller.BloquearSAT (nSessao, CodigoAtivacao);
			return Marshal.PtrToStringAnsi (intPtr);
		}

		public string DesbloquearSatStr(int nSessao, string CodigoAtivacao)
		{
			IntPtr intPtr = DefaultSatDllCaller.DesbloquearSAT (nSessao, CodigoAtivacao);
			return Marshal.PtrToStringAnsi (intPtr);
		}

		/// <summary>
		/// Returns the native int unchanged, with no translation of its value.
		/// </summary>
		public int AbreSerialSATMInt(int commPort, int baud, int nBits, int paridade, int nStops)
		{
			return DefaultSatDllCaller.AbreSerialSATM (commPort, baud, nBits, paridade, nStops);
		}

		/// <summary>
		/// A void call, so any failure inside the library is not reported back to the caller.
		/// </summary>
		public void CloseSerialCall()
		{
			DefaultSatDllCaller.CloseSerial ();
		}
		#endregion
	}
}
