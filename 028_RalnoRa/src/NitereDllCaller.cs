using System;
using System.Runtime.InteropServices;

namespace RalnoRa
{
	/// <summary>
	/// Wraps the native SAT library so that callers see managed strings and ints instead of raw
	/// pointers. Each public method passes its arguments to the matching native export unchanged
	/// and converts the result. No state is kept between calls apart from the constants below.
	/// </summary>
	public class NitereDllCaller : ISatDllCall
	{
		/// <summary>
		/// This is a relative path, so where the library is found depends on where the process is
		/// run from. The library is loaded lazily on the first call to any extern below. If it
		/// cannot be found, that first call throws DllNotFoundException rather than the
		/// constructor.
		/// </summary>
		const string _dllName = "../../dep/sat/NITEREDLL.dll";
		const string _finalPath = "../../dep/sat/NITEREDLL.dll";
		const string _softwareHouseCNPJ = "00000000000000";

		/// <summary>
		/// The native exports return a pointer to a null-terminated char buffer rather than a
		/// managed string. The wrapper methods convert that pointer after each call. String
		/// arguments use the default ANSI marshalling of DllImport.
		/// </summary>
		[DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
		private static extern IntPtr Base64ToAscii();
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

		public NitereDllCaller() {}

		/// <summary>
		/// Returns the fixed constant, not a value read from the library or configuration.
		/// </summary>
		public string CompanyCnpj { get { return _softwareHouseCNPJ; } }

		/// <summary>
		/// Exposes the same relative path string used by every DllImport, so changing the constant
		/// changes both what is loaded and what is reported here.
		/// </summary>
		public string DllFileName { get { return _dllName; } }

		public string Base64ToAsciiStr()
		{
			IntPtr p = Base64ToAscii();
			// PtrToStringAnsi copies characters up to the first null byte and returns null if the
			// pointer is zero. The pointer is only read here, never freed, so the buffer stays
			// owned by the native library.
			return Marshal.PtrToStringAnsi (p);
		}

		public string TrocarCodigoDeAtivacaoStr( int nSessao, string CodigoAtivacao, int opcao, string novoCodigo, string confNovoCodigo)
		{
			IntPtr p = TrocarCodigoDeAtivacao (nSessao, CodigoAtivacao, opcao, novoCodigo, confNovoCodigo);
			return Marshal.PtrToStringAnsi (p);
		}

		/// <summary>
		/// The session number is generated in managed code, and no native call is made. Next has an
		/// exclusive upper bound, so the result is between 1 and 99998 inclusive. A new Random is
		/// built on every call rather than shared.
		/// </summary>
		public int GeraNumeroSessaoInt()
		{
			Random rnd = new Random();
			int sessao = rnd.Next(1,99999);
			return sessao;
		}

		public string AtivarSatStr( int nSessao, int subComando, string codigoDeAtivacao, string CNPJ, int cUF )
		{
			// The integer arguments (subcommand and state code) are passed as plain ints with no
			// range checking on this side. Any validation is left to the library's reply string.
			IntPtr p = AtivarSAT (nSessao, subComando, codigoDeAtivacao, CNPJ, cUF);
			return Marshal.PtrToStringAnsi (p);
		}

		public string ComunicarCertificadoICPBrasilStr(int nSessao, string codigoDeAtivacao, string Certificado )
		{
			IntPtr p = ComunicarCertificadoICPBRASIL (nSessao, codigoDeAtivacao, Certificado);
			return Marshal.PtrToStringAnsi (p);
		}

		public string EnviarDadosVendaStr( int nSessao, string codigoDeAtivacao, string dadosVenda )
		{
			IntPtr p = EnviarDadosVenda (nSessao, codigoDeAtivacao, dadosVenda);
			return Marshal.PtrToStringAnsi (p);
		}

		public string CancelarUltimaVendaStr( int nSessao, string codigoDeAtivacao, string chave, string dadosCancelamento )
		{
			IntPtr p = CancelarUltimaVenda (nSessao, codigoDeAtivacao, chave, dadosCancelamento);
			return Marshal.PtrToStringAnsi (p);
		}

		/// <summary>
		/// This is the only query that needs no activation code. The session number is the only
		/// argument passed.
		/// </summary>
		public string ConsultarSatStr( int sessao )
		{
			IntPtr p = ConsultarSAT (sessao);
			return Marshal.PtrToStringAnsi (p);
		}

		public string TesteFimAFimStr( int nSessao, string codigoDeAtivacao, string dadosVenda )
		{
			
			IntPtr p = TesteFimAFim (nSessao, codigoDeAtivacao, dadosVenda);
			return Marshal.PtrToStringAnsi (p);
		}

		public string ConsultarStatusOperacionalStr( int nSessao, string codigoDeAtivacao )
		{
			IntPtr p = ConsultarStatusOperacional (nSessao, codigoDeAtivacao);
			return Marshal.PtrToStringAnsi (p);
		}

		public string ConsultarNumeroSessaoStr( int nSessao, string CodAtivacao, int numeroSessao )
		{
			// The first argument is the session for this call, and the third is a separate session
			// number being looked up. Both are forwarded unchanged, so callers must not swap them.
			IntPtr p = ConsultarNumeroSessao (nSessao, CodAtivacao, numeroSessao);
			return Marshal.PtrToStringAnsi (p);
		}

		public string ConfigurarInterfaceDeRedeStr( int nSessao, string codigoDeAtivacao, string DadosConfiguracao)
		{
			IntPtr p = ConfigurarInterfaceDeRede (nSessao, codigoDeAtivacao, DadosConfiguracao);
			return Marshal.PtrToStringAnsi (p);
		}

		public string AssociarAssinaturaStr( int nSessao, string codativacao, string CNPJvalue, string assinaturaCNPJs)
		{
			IntPtr p = AssociarAssinatura (nSessao, codativacao, CNPJvalue, assinaturaCNPJs);
			return Marshal.PtrToStringAnsi (p);
		}

		public string AtualizarSoftwareSatStr( int nSessao, string CodigoAtivacao )
		{
			IntPtr p = AtualizarSoftwareSAT (nSessao, CodigoAtivacao);
			return Marshal.PtrToStringAnsi (p);
		}

		public string ExtrairLogsStr( int nSessao, string CodigoAtivacao )
		{
			IntPtr p = ExtrairLogs (nSessao, CodigoAtivacao);
			return Marshal.PtrToStringAnsi (p);
		}

		public string BloquearSatStr( int nSessao, string CodigoAtivacao )
		{
			IntPtr p = BloquearSAT (nSessao, CodigoAtivacao);
			return Marshal.PtrToStringAnsi (p);
		}

		public string DesbloquearSatStr( int nSessao, string CodigoAtivacao )
		{
			IntPtr p = DesbloquearSAT (nSessao, CodigoAtivacao);
			return Marshal.PtrToStringAnsi (p);
		}

		public int AbreSerialSATMInt( int commPort, int baud, int nBits, int paridade, int nStops )
		{
			// Unlike the other wrappers, this returns the native int directly, with no pointer
			// conversion. Its meaning comes entirely from the library.
			return AbreSerialSATM (commPort, baud, nBits, paridade, nStops);
		}

		/// <summary>
		/// Kept so callers can follow an open/close pattern even though the serial opener above
		/// needs no matching release here.
		/// </summary>
		public void CloseSerialCall()
		{
			//Does nothing, as there's no need to close the serial.
		}
	}
}
