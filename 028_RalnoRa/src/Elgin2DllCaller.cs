/*
 * Implements ISatDllCall over a second native SAT library, declaring its externs with the StdCall
 * convention. Apart from Base64ToAsciiStr, each method ending in Str forwards its arguments to the
 * matching extern and reads the returned pointer as an ANSI string. The session number,
 * Base64ToAsciiStr and the serial-port members return fixed or locally made values and make no
 * native call. A DllImport target is bound at the first call of its extern, so those members and
 * the two properties still work when the DLL cannot be loaded.
 */
using System;
using System.Runtime.InteropServices;

namespace RalnoRa
{
	
	public class Elgin2DllCaller: ISatDllCall
	{
		/// <summary>
		/// Kept const because attribute arguments must be compile-time constants. It names a
		/// different file from the Daruma caller, and DllFileName reports this same value. Being
		/// relative, it resolves only if the DLL sits at that path from where the process looks.
		/// </summary>
		const string _dllName = "../../dep/sat/ELGIN2SAT.dll";
		const string _softwareHouseCNPJ = "00000000000000";

		/// <summary>
		/// Both properties hand back compile-time constants, so they never vary by instance.
		/// </summary>
		public string CompanyCnpj
		{ 
			get { return _softwareHouseCNPJ; }
		}

		public string DllFileName
		{
			get { return _dllName; }
		}

		#region Dll Methods

		/// <summary>
		/// Returns an empty string and never reaches native code.
		/// </summary>
		public string Base64ToAsciiStr()
		{
			// Not supported in Elgin dll
			return string.Empty;
		}

		public string TrocarCodigoDeAtivacaoStr(int nSessao, string CodigoAtivacao, int opcao, string novoCodigo, string confNovoCodigo)
		{
			// TrocarCodigoDeAtivacao is declared further down; member order inside a C# class does
			// not affect this call.
			IntPtr ptrStr = TrocarCodigoDeAtivacao(nSessao, CodigoAtivacao, opcao, novoCodigo, confNovoCodigo);
			return Marshal.PtrToStringAnsi(ptrStr);
		}

		/// <summary>
		/// StdCall here differs from the Cdecl used in the Daruma caller. Whichever is used must
		/// match how this DLL exports the function, or the stack is left unbalanced. Strings cross
		/// with the default ANSI marshaling.
		/// </summary>
		[DllImportAttribute(_dllName, EntryPoint = "AtivarSAT", CallingConvention = CallingConvention.StdCall)]
		public static extern System.IntPtr AtivarSAT(int sessao, int tipoCert, string cod_Ativacao, string cnpj, int uf);

		public int GeraNumeroSessaoInt()
		{
			Random random = new Random();
			// Produces 1 to 99998, since Next excludes its upper bound, from a fresh Random on
			// each call; the value never comes from the DLL.
			int number = random.Next(1, 99999);
			return number;
		}

		[DllImportAttribute(_dllName, EntryPoint = "GeraNumeroSessao", CallingConvention = CallingConvention.StdCall)] 
		private static extern int GeraNumeroSessao();

		public string AtivarSatStr(int nSessao, int subComando, string codigoDeAtivacao, string CNPJ, int cUF)
		{
			// The wrapper's subComando fills the extern's tipoCert slot and cUF fills its uf slot.
			IntPtr ptrStr = AtivarSAT(nSessao, subComando, codigoDeAtivacao, CNPJ, cUF);
			return Marshal.PtrToStringAnsi(ptrStr);
		}

		[DllImportAttribute(_dllName, EntryPoint = "ComunicarCertificadoICPBRASIL", CallingConvention = CallingConvention.StdCall)] 
		public static extern IntPtr ComunicarCertificadoICPBRASIL(int sessao, string cod, string csr);

		public string ComunicarCertificadoICPBrasilStr(int nSessao, string codigoDeAtivacao, string Certificado)
		{
			IntPtr ptrStr = ComunicarCertificadoICPBRASIL(nSessao, codigoDeAtivacao, Certificado);
			return Marshal.PtrToStringAnsi(ptrStr);
		}

		[DllImportAttribute(_dllName, EntryPoint = "EnviarDadosVenda", CallingConvention = CallingConvention.StdCall)] 
		public static extern System.IntPtr EnviarDadosVenda(int sessao, string cod, string dados);

		public string EnviarDadosVendaStr(int nSessao, string codigoDeAtivacao, string dadosVenda)
		{
			IntPtr ptrStr = EnviarDadosVenda(nSessao, codigoDeAtivacao, dadosVenda);
			// PtrToStringAnsi copies the reply up to its first null byte into a managed string, or
			// yields null for IntPtr.Zero, and the native memory is left as it is. The other Str
			// wrappers read their replies the same way.
			return Marshal.PtrToStringAnsi(ptrStr);
		}

		[DllImportAttribute(_dllName, EntryPoint = "CancelarUltimaVenda", CallingConvention = CallingConvention.StdCall)] 
		public static extern System.IntPtr CancelarUltimaVenda(int sessao, string cod, string chave, string dadoscancel);

		public string CancelarUltimaVendaStr(int nSessao, string codigoDeAtivacao, string chave, string dadosCancelamento)
		{
			IntPtr ptrStr = CancelarUltimaVenda(nSessao, codigoDeAtivacao, chave, dadosCancelamento);
			return Marshal.PtrToStringAnsi(ptrStr);
		}

		[DllImportAttribute(_dllName, EntryPoint = "ConsultarSAT", CallingConvention = CallingConvention.StdCall)] 
		public static extern IntPtr ConsultarSAT(int sessao);

		public string ConsultarSatStr(int sessao)
		{
			IntPtr ptrStr = ConsultarSAT(sessao);
			return Marshal.PtrToStringAnsi(ptrStr);
		}

		[DllImportAttribute(_dllName, EntryPoint = "TesteFimAFim", CallingConvention = CallingConvention.StdCall)] 
		public static extern IntPtr TesteFimAFim(int sessao, string cod, string dados);

		public string TesteFimAFimStr(int nSessao, string codigoDeAtivacao, string dadosVenda)
		{
			IntPtr ptrStr = TesteFimAFim(nSessao, codigoDeAtivacao, dadosVenda);
			return Marshal.PtrToStringAnsi(ptrStr);
		}

		[DllImportAttribute(_dllName, EntryPoint = "ConsultarStatusOperacional", CallingConvention = CallingConvention.StdCall)] 
		public static extern IntPtr ConsultarStatusOperacional(int sessao, string cod);

		public string ConsultarStatusOperacionalStr(int nSessao, string codigoDeAtivacao)
		{
			IntPtr ptrStr = ConsultarStatusOperacional(nSessao, codigoDeAtivacao);
			return Marshal.PtrToStringAnsi(ptrStr);
		}

		[DllImportAttribute(_dllName, EntryPoint = "ConsultarNumeroSessao", CallingConvention = CallingConvention.StdCall)]
		public static extern IntPtr ConsultarNumeroSessao(int sessao, string cod, int sessao_a_ser_consultada);

		public string ConsultarNumeroSessaoStr(int nSessao, string CodAtivacao, int numeroSessao)
		{
			// Two session numbers are involved: nSessao identifies this call, and numeroSessao
			// identifies the earlier one being asked about.
			IntPtr ptrStr = ConsultarNumeroSessao(nSessao, CodAtivacao, numeroSessao);
			return Marshal.PtrToStringAnsi(ptrStr);
		}

		[DllImportAttribute(_dllName, EntryPoint = "ConfigurarInterfaceDeRede", CallingConvention = CallingConvention.StdCall)] 
		public static extern IntPtr ConfigurarInterfaceDeRede(int sessao, string cod, string xmlConfig);

		public string ConfigurarInterfaceDeRedeStr(int nSessao, string codigoDeAtivacao, string DadosConfiguracao)
		{
			IntPtr ptrStr = ConfigurarInterfaceDeRede(nSessao, codigoDeAtivacao, DadosConfiguracao);
			return Marshal.PtrToStringAnsi(ptrStr);
		}

		[DllImportAttribute(_dllName, EntryPoint = "AssociarAssinatura", CallingConvention = CallingConvention.StdCall)] 
		public static extern System.IntPtr AssociarAssinatura(int sessao, string cod, string cnpj, string sign_cnpj);

		public string AssociarAssinaturaStr(int nSessao, string codativacao, string CNPJvalue, string assinaturaCNPJs)
		{
			IntPtr ptrStr = AssociarAssinatura(nSessao, codativacao, CNPJvalue, assinaturaCNPJs);
			return Marshal.PtrToStringAnsi(ptrStr);
		}

		[DllImportAttribute(_dllName, EntryPoint = "AtualizarSoftwareSAT", CallingConvention = CallingConvention.StdCall)]
		public static extern System.IntPtr AtualizarSoftwareSAT(int sessao, string cod_ativacao);

		public string AtualizarSoftwareSatStr(int nSessao, string CodigoAtivacao)
		{
			IntPtr ptrStr = AtualizarSoftwareSAT(nSessao, CodigoAtivacao);
			return Marshal.PtrToStringAnsi(ptrStr);
		}

		[DllImportAttribute(_dllName, EntryPoint = "ExtrairLogs", CallingConvention = CallingConvention.StdCall)]
		public static extern System.IntPtr ExtrairLogs(int sessao, string cod_ativacao);

		public string ExtrairLogsStr(int nSessao, string CodigoAtivacao)
		{
			IntPtr ptrStr = ExtrairLogs(nSessao, CodigoAtivacao);
			return Marshal.PtrToStringAnsi(ptrStr);
		}

		[DllImportAttribute(_dllName, EntryPoint = "BloquearSAT", CallingConvention = CallingConvention.StdCall)]
		public static extern System.IntPtr BloquearSAT(int sessao, string cod_ativacao);

		public string BloquearSatStr(int nSessao, string CodigoAtivacao)
		{
			IntPtr ptrStr = BloquearSAT(nSessao, CodigoAtivacao);
			return Marshal.PtrToStringAnsi(ptrStr);
		}

		[DllImportAttribute(_dllName, EntryPoint = "DesbloquearSAT", CallingConvention = CallingConvention.StdCall)]
		public static extern System.IntPtr DesbloquearSAT(int sessao, string cod_ativacao);

		public string DesbloquearSatStr(int nSessao, string CodigoAtivacao)
		{
			IntPtr ptrStr = DesbloquearSAT(nSessao, CodigoAtivacao);
			return Marshal.PtrToStringAnsi(ptrStr);
		}

		[DllImportAttribute(_dllName, EntryPoint = "TrocarCodigoDeAtivacao", CallingConvention = CallingConvention.StdCall)]
		public static extern System.IntPtr TrocarCodigoDeAtivacao(int sessao, string cod_ativacao, int opcao, string nova_senha, string conf_senha);

		[DllImportAttribute(_dllName, EntryPoint = "Base64ToAscii", CallingConvention = CallingConvention.StdCall)]
		public static extern IntPtr Base64ToAscii();
		[DllImportAttribute(_dllName, EntryPoint = "AbreSerialSAT", CallingConvention = CallingConvention.StdCall)] 
		public static extern int AbreSerialSAT(int commPort, int baud, int nBits, int paridade, int nStops);
		[DllImportAttribute(_dllName, EntryPoint = "CloseSerial", CallingConvention = CallingConvention.StdCall)] 
		public static extern void CloseSerial();

		#endregion // Dll Methods

		#region Call Methods
		/// <summary>
		/// Always returns 0 without opening a port, whereas the Daruma caller returns -1 from the
		/// same method.
		/// </summary>
		public int AbreSerialSATMInt(int commPort, int baud, int nBits, int paridade, int nStops)
		{
			// Not supported in Elgin dll
			return 0;
		}
		/// <summary>
		/// Does nothing, because this class never opens a serial port itself.
		/// </summary>
		public void CloseSerialCall()
		{
			// Not supported in Elgin dll
		}
		#endregion // Call Methods
	}
}
