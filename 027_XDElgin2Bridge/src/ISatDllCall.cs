/*
 * Declares the string-in, string-out surface that the bridge needs from a SAT library, so callers
 * can be written against it rather than a particular wrapper. Elgin2DllCaller implements every
 * member. Session numbers and numeric options are ints; everything else, including the device
 * replies, travels as strings.
 */
namespace XDElgin2Bridge
{
    public interface ISatDllCall
    {
        #region MethodDefinition
        string Base64ToAsciiStr();

        string TrocarCodigoDeAtivacaoStr(int nSessao, string CodigoAtivacao, int opcao, string novoCodigo, string confNovoCodigo);
        /// <summary>
        /// Returns the session number as an int; the broker turns it into text with ToString before
        /// replying.
        /// </summary>
        int GeraNumeroSessaoInt();

        string AtivarSatStr(int nSessao, int subComando, string codigoDeAtivacao, string CNPJ, int cUF);

        string ComunicarCertificadoICPBrasilStr(int nSessao, string codigoDeAtivacao, string Certificado);

        string EnviarDadosVendaStr(int nSessao, string codigoDeAtivacao, string dadosVenda);

        string CancelarUltimaVendaStr(int nSessao, string codigoDeAtivacao, string chave, string dadosCancelamento);

        string ConsultarSatStr(int sessao);

        string TesteFimAFimStr(int nSessao, string codigoDeAtivacao, string dadosVenda);

        string ConsultarStatusOperacionalStr(int nSessao, string codigoDeAtivacao);

        string ConsultarNumeroSessaoStr(int nSessao, string CodAtivacao, int numeroSessao);

        string ConfigurarInterfaceDeRedeStr(int nSessao, string codigoDeAtivacao, string DadosConfiguracao);

        string AssociarAssinaturaStr(int nSessao, string codativacao, string CNPJvalue, string assinaturaCNPJs);

        string AtualizarSoftwareSatStr(int nSessao, string CodigoAtivacao);

        string ExtrairLogsStr(int nSessao, string CodigoAtivacao);

        string BloquearSatStr(int nSessao, string CodigoAtivacao);

        string DesbloquearSatStr(int nSessao, string CodigoAtivacao);

        int AbreSerialSATMInt(int commPort, int baud, int nBits, int paridade, int nStops);

        void CloseSerialCall();


        #endregion

        #region PropertyDefinition

        /// <summary>
        /// Read-only here; changing it needs the implementing class's own setter method.
        /// </summary>
        string CompanyCnpj { get; }

        string DllFileName { get; }

        #endregion
    }
}
