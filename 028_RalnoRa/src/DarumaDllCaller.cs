/*
 * Wraps the functions of a native SAT library, loaded from a relative path, behind the ISatDllCall
 * interface. Each native function is declared as a public static extern with the Cdecl convention
 * and returns a pointer to a text reply. The matching instance method ending in Str passes its
 * arguments through in the same order and turns that pointer into a managed string. A few
 * interface members do no native work and return fixed values, and the session number comes from
 * System.Random. The class holds no instance state, only constants, so any instance behaves like
 * any other.
 */
using System;
using System.Runtime.InteropServices;
using RalnoRa.Data;

namespace RalnoRa
{
	public class DarumaDllCaller: ISatDllCall
	{
		/// <summary>
		/// This must be const because DllImportAttribute arguments have to be compile-time
		/// constants. DllFileName returns this same constant, so the path it reports is the one
		/// every extern below binds to. Being relative, the path resolves only if the DLL sits at
		/// that location from where the process looks.
		/// </summary>
		const string _dllName = "../../dep/sat/DARUMASAT.dll";
		const string _softwareHouseCNPJ = "00000000000000";
		
		/// <summary>
		/// Both properties return compile-time constants, so their values never differ between
		/// instances.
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
		/// Cdecl must match the convention the DLL exports with, or the stack is left unbalanced
		/// after each call. String arguments use the default ANSI marshaling, and the raw IntPtr is
		/// returned so that the Str wrappers decide how to read it.
		/// </summary>
		[DllImportAttribute(_dllName, EntryPoint = "AssociarAssinatura", CallingConvention = CallingConvention.Cdecl)]
		public static extern System.IntPtr AssociarAssinatura(int sessao, string cod, string cnpj, string sign_cnpj);

		[DllImportAttribute(_dllName, EntryPoint = "AtivarSAT", CallingConvention = CallingConvention.Cdecl)]
		public static extern System.IntPtr AtivarSAT(int sessao, int tipoCert, string cod_Ativacao, string cnpj, int uf);

		[DllImportAttribute(_dllName, EntryPoint = "AtualizarSoftwareSAT", CallingConvention = CallingConvention.Cdecl)]
		public static extern System.IntPtr AtualizarSoftwareSAT(int sessao, string cod_ativacao);

		[DllImportAttribute(_dllName, EntryPoint = "BloquearSAT", CallingConvention = CallingConvention.Cdecl)]
		public static extern System.IntPtr BloquearSAT(int sessao, string cod_ativacao);

		[DllImportAttribute(_dllName, EntryPoint = "CancelarUltimaVenda", CallingConvention = CallingConvention.Cdecl)]
		public static extern System.IntPtr CancelarUltimaVenda(int sessao, string cod, string chave, string dadoscancel);

		[DllImportAttribute(_dllName, EntryPoint = "ComunicarCertificadoICPBRASIL", CallingConvention = CallingConvention.Cdecl)]
		public static extern System.IntPtr ComunicarCertificadoICPBRASIL(int sessao, string cod, string csr);

		[DllImportAttribute(_dllName, EntryPoint = "ConfigurarInterfaceDeRede", CallingConvention = CallingConvention.Cdecl)]
		public static extern System.IntPtr ConfigurarInterfaceDeRede(int sessao, string cod, string xmlConfig);

		[DllImportAttribute(_dllName, EntryPoint = "ConsultarNumeroSessao", CallingConvention = CallingConvention.Cdecl)]
		public static extern System.IntPtr ConsultarNumeroSessao(int sessao, string cod, int sessao_a_ser_consultada);

		[DllImportAttribute(_dllName, EntryPoint = "ConsultarSAT", CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr ConsultarSAT(int sessao);

		[DllImportAttribute(_dllName, EntryPoint = "ConsultarStatusOperacional", CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr ConsultarStatusOperacional(int sessao, string cod);

		[DllImportAttribute(_dllName, EntryPoint = "DesbloquearSAT", CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr DesbloquearSAT(int sessao, string cod_ativacao);

		[DllImportAttribute(_dllName, EntryPoint = "EnviarDadosVenda", CallingConvention = CallingConvention.Cdecl)] 
		public static extern IntPtr EnviarDadosVenda(int sessao, string cod, string dados);

		[DllImportAttribute(_dllName, EntryPoint = "ExtrairLogs", CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr ExtrairLogs(int sessao, string cod_ativacao);

		[DllImportAttribute(_dllName, EntryPoint = "TesteFimAFim", CallingConvention = CallingConvention.Cdecl)] 
		public static extern IntPtr TesteFimAFim(int sessao, string cod, string dados);

		[DllImportAttribute(_dllName, EntryPoint = "TrocarCodigoDeAtivacao", CallingConvention = CallingConvention.Cdecl)]
		public static extern System.IntPtr TrocarCodigoDeAtivacao(int sessao, string cod_ativacao, int opcao, string nova_senha, string conf_senha);

		#endregion // Dll Methods

		#region Helper/Call Methods

		/// <summary>
		/// Returns an empty string without any native call, so it runs even when the DLL cannot be
		/// loaded.
		/// </summary>
		public string Base64ToAsciiStr()
		{
			// Not supported in Daruma dll
			return string.Empty;
		}
		public string TrocarCodigoDeAtivacaoStr(int nSessao, string CodigoAtivacao, int opcao, string novoCodigo, string confNovoCodigo)
		{
			IntPtr ptrStr = TrocarCodigoDeAtivacao(nSessao, CodigoAtivacao, opcao, novoCodigo, confNovoCodigo);
			// PtrToStringAnsi copies the ANSI text up to its first null byte into a new managed
			// string, and returns null if the DLL handed back IntPtr.Zero. The native buffer
			// itself is not released here. Every Str method below reads its reply the same way.
			return Marshal.PtrToStringAnsi(ptrStr);
		}
		public int GeraNumeroSessaoInt()
		{
			Random random = new Random();
			// The upper bound of Next is exclusive, so the number lies from 1 to 99998. A new
			// Random is built on each call, and no native function is involved.
			int number = random.Next(1, 99999);
			return number;
		}
		public string AtivarSatStr(int nSessao, int subComando, string codigoDeAtivacao, string CNPJ, int cUF)
		{
			// subComando goes into the tipoCert position and cUF into uf; the other arguments keep
			// their order.
			IntPtr ptrStr = AtivarSAT(nSessao, subComando, codigoDeAtivacao, CNPJ, cUF);
			return Marshal.PtrToStringAnsi(ptrStr);
		}
		public string ComunicarCertificadoICPBrasilStr(int nSessao, string codigoDeAtivacao, string Certificado)
		{
			IntPtr ptrStr = ComunicarCertificadoICPBRASIL(nSessao, codigoDeAtivacao, Certificado);
			return Marshal.PtrToStringAnsi(ptrStr);
		}
		public string EnviarDadosVendaStr(int nSessao, string codigoDeAtivacao, string dadosVenda)
		{
			IntPtr ptrStr = EnviarDadosVenda(nSessao, codigoDeAtivacao, dadosVenda);
			return Marshal.PtrToStringAnsi(ptrStr);
		}
		public string CancelarUltimaVendaStr(int nSessao, string codigoDeAtivacao, string chave, string dadosCancelamento)
		{
			IntPtr ptrStr = CancelarUltimaVenda(nSessao, codigoDeAtivacao, chave, dadosCancelamento);
			return Marshal.PtrToStringAnsi(ptrStr);
		}
		public string ConsultarSatStr(int sessao)
		{
			IntPtr ptrStr = ConsultarSAT(sessao);
			return Marshal.PtrToStringAnsi(ptrStr);
		}
		public string TesteFimAFimStr(int nSessao, string codigoDeAtivacao, string dadosVenda)
		{
			IntPtr ptrStr = TesteFimAFim(nSessao, codigoDeAtivacao, dadosVenda);
			return Marshal.PtrToStringAnsi(ptrStr);
		}
		public string ConsultarStatusOperacionalStr(int nSessao, string codigoDeAtivacao)
		{
			IntPtr ptrStr = ConsultarStatusOperacional(nSessao, codigoDeAtivacao);
			return Marshal.PtrToStringAnsi(ptrStr);
		}
		public string ConsultarNumeroSessaoStr(int nSessao, string CodAtivacao, int numeroSessao)
		{
			// nSessao numbers this call itself, while numeroSessao is the earlier session being
			// asked about, matching the extern's sessao_a_ser_consultada.
			IntPtr ptrStr = ConsultarNumeroSessao(nSessao, CodAtivacao, numeroSessao);
			return Marshal.PtrToStringAnsi(ptrStr);
		}
		public string ConfigurarInterfaceDeRedeStr(int nSessao, string codigoDeAtivacao, string DadosConfiguracao)
		{
			IntPtr ptrStr = ConfigurarInterfaceDeRede(nSessao, codigoDeAtivacao, DadosConfiguracao);
			return Marshal.PtrToStringAnsi(ptrStr);
		}
		public string AssociarAssinaturaStr(int nSessao, string codativacao, string CNPJvalue, string assinaturaCNPJs)
		{
			IntPtr ptrStr = AssociarAssinatura(nSessao, codativacao, CNPJvalue, assinaturaCNPJs);
			return Marshal.PtrToStringAnsi(ptrStr);
		}
		public string AtualizarSoftwareSatStr(int nSessao, string CodigoAtivacao)
		{
			IntPtr ptrStr = AtualizarSoftwareSAT(nSessao, CodigoAtivacao);
			return Marshal.PtrToStringAnsi(ptrStr);
		}
		public string ExtrairLogsStr(int nSessao, string CodigoAtivacao)
		{
			IntPtr ptrStr = ExtrairLogs(nSessao, CodigoAtivacao);
			return Marshal.PtrToStringAnsi(ptrStr);
		}
		public string BloquearSatStr(int nSessao, string CodigoAtivacao)
		{
			IntPtr ptrStr = BloquearSAT(nSessao, CodigoAtivacao);
			return Marshal.PtrToStringAnsi(ptrStr);
		}
		public string DesbloquearSatStr(int nSessao, string CodigoAtivacao)
		{
			IntPtr ptrStr = DesbloquearSAT(nSessao, CodigoAtivacao);
			return Marshal.PtrToStringAnsi(ptrStr);
		}
		
		/// <summary>
		/// Returns a fixed -1 without opening any port; the Elgin2 caller returns 0 from the same
		/// method.
		/// </summary>
		public int AbreSerialSATMInt(int commPort, int baud, int nBits, int paridade, int nStops)
		{
			// Not supported in Daruma dll
			return -1;
		}
		/// <summary>
		/// Does nothing, because this class never opens a serial port.
		/// </summary>
		public void CloseSerialCall()
		{
			// Not supported in Daruma dll
		}
		#endregion // Helper Methods
	}
}
