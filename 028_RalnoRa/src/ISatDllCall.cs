/*
 * Declares the calls of a native SAT library, whose file name DllFileName gives, under the
 * library's Portuguese names. The Str methods take a session number first, most also an activation
 * code, and return the device's reply as a string. GeraNumeroSessaoInt yields an int of the kind
 * they take as nSessao. AbreSerialSATMInt opens a serial link from port, baud rate, data bits,
 * parity and stop bits, and CloseSerialCall closes it.
 */
namespace RalnoRa
{
	public interface ISatDllCall
	{
		string Base64ToAsciiStr();
		string TrocarCodigoDeAtivacaoStr(int nSessao, string CodigoAtivacao, int opcao, string novoCodigo, string confNovoCodigo);
		int GeraNumeroSessaoInt();
		string AtivarSatStr(int nSessao, int subComando, string codigoDeAtivacao, string CNPJ, int cUF);
		string ComunicarCertificadoICPBrasilStr(int nSessao, string codigoDeAtivacao, string Certificado);
		string EnviarDadosVendaStr(int nSessao, string codigoDeAtivacao, string dadosVenda);
		string CancelarUltimaVendaStr(int nSessao, string codigoDeAtivacao, string chave, string dadosCancelamento);
		/// <summary>
		/// Takes only the session number, with no activation code.
		/// </summary>
		string ConsultarSatStr(int sessao);
		string TesteFimAFimStr(int nSessao, string codigoDeAtivacao, string dadosVenda);
		string ConsultarStatusOperacionalStr(int nSessao, string codigoDeAtivacao);
		/// <summary>
		/// Takes a second session number, numeroSessao, besides the one for this call.
		/// </summary>
		string ConsultarNumeroSessaoStr(int nSessao, string CodAtivacao, int numeroSessao);
		string ConfigurarInterfaceDeRedeStr(int nSessao, string codigoDeAtivacao, string DadosConfiguracao);
		string AssociarAssinaturaStr(int nSessao, string codativacao, string CNPJvalue, string assinaturaCNPJs);
		string AtualizarSoftwareSatStr(int nSessao, string CodigoAtivacao);
		string ExtrairLogsStr(int nSessao, string CodigoAtivacao);
		string BloquearSatStr(int nSessao, string CodigoAtivacao);
		string DesbloquearSatStr(int nSessao, string CodigoAtivacao);
		int AbreSerialSATMInt(int commPort, int baud, int nBits, int paridade, int nStops);
		void CloseSerialCall();

		string DllFileName
		{
			get;
		}
	}
}
