using System;
using System.Runtime.InteropServices;

using RalnoRa.Entities.Brazil.SAT;
using RalnoRa.Entities.SyncServer.TransactionalOperations;


namespace RalnoRa
{
    /// <summary>
    /// Chamadas relativas a dll Dimep.
    /// </summary>
    public class DimepDllCaller : SatClientBase, ISatDllCall, ITransactionalOperationClient
    {
        /// <summary>
        /// The path must remain a const because it feeds the DllImport attributes. DllFileName
        /// returns it unchanged as a relative string.
        /// </summary>
        private const string _dllName = "..\\..\\dep\\sat\\DIMEPDLL.dll";

        #region Funcoes da dll

        [DllImport(_dllName, EntryPoint = "Base64ToAscii", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr Base64ToAscii();

        [DllImport(_dllName, EntryPoint = "TrocarCodigoDeAtivacao", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr TrocarCodigoDeAtivacao(int nSessao, string CodigoAtivacao, int opcao, string novoCodigo, string confNovoCodigo);

        /// <summary>
        /// No CallingConvention is set, so the Winapi default applies, which is StdCall on Windows.
        /// Unlike the other adapters, session numbers here come from the library instead of Random.
        /// </summary>
        [DllImport(_dllName, EntryPoint = "GeraNumeroSessao")]
        private static extern int GeraNumeroSessao();

        /// <summary>
        /// With no CharSet given, string arguments are marshaled as ANSI text. The library is
        /// loaded on the first call, where a missing file raises DllNotFoundException.
        /// </summary>
        [DllImport(_dllName, EntryPoint = "AtivarSAT", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AtivarSAT(int nSessao, int subComando, string codigoDeAtivacao, string CNPJ, int cUF);

        [DllImport(_dllName, EntryPoint = "ComunicarCertificadoICPBRASIL", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ComunicarCertificadoICPBRASIL(int nSessao, string codigoDeAtivacao, string Certificado);

        [DllImport(_dllName, EntryPoint = "EnviarDadosVenda", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr EnviarDadosVenda(int nSessao, string codigoDeAtivacao, string dadosVenda);

        /// <summary>
        /// This entry point is declared StdCall while its neighbours use Cdecl. The convention must
        /// match the native export, or the stack is left unbalanced after each cancel.
        /// </summary>
        [DllImport(_dllName, EntryPoint = "CancelarUltimaVenda", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr CancelarUltimaVenda(int sessao, string cod, string chave, string dadoscancel);

        /// <summary>
        /// Without a CallingConvention the Winapi default, StdCall on Windows, is used.
        /// </summary>
        [DllImport(_dllName, EntryPoint = "AbreSerialSAT")]
        private static extern int AbreSerialSAT(int commPort, int baud, int nBits, int paridade, int nStops);

        [DllImport(_dllName, EntryPoint = "ConsultarSAT", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ConsultarSAT(int sessao);

        [DllImport(_dllName, EntryPoint = "TesteFimAFim", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr TesteFimAFim(int nSessao, string codigoDeAtivacao, string dadosVenda);

        [DllImport(_dllName, EntryPoint = "ConsultarStatusOperacional", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ConsultarStatusOperacional(int nSessao, string codigoDeAtivacao);

        [DllImport(_dllName, EntryPoint = "ConsultarNumeroSessao", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ConsultarNumeroSessao(int nSessao, string CodAtivacao, int numeroSessao);

        [DllImport(_dllName, EntryPoint = "ConfigurarInterfaceDeRede", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ConfigurarInterfaceDeRede(int nSessao, string codigoDeAtivacao, string DadosConfiguracao);

        [DllImport(_dllName, EntryPoint = "AssociarAssinatura", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AssociarAssinatura(int nSessao, string codativacao, string CNPJvalue, string assinaturaCNPJs);

        [DllImport(_dllName, EntryPoint = "AtualizarSoftwareSAT", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AtualizarSoftwareSAT(int nSessao, string CodigoAtivacao);

        [DllImport(_dllName, EntryPoint = "ExtrairLogs", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ExtrairLogs(int nSessao, string CodigoAtivacao);

        [DllImport(_dllName, EntryPoint = "BloquearSAT", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr BloquearSAT(int nSessao, string CodigoAtivacao);

        [DllImport(_dllName, EntryPoint = "DesbloquearSAT", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr DesbloquearSAT(int nSessao, string CodigoAtivacao);

        /// <summary>
        /// Declared Cdecl, unlike AbreSerialSAT above, which takes the Winapi default.
        /// </summary>
        [DllImport(_dllName, EntryPoint = "AbreSerialSATM", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AbreSerialSATM(int commPort, int baud, int nBits, int paridade, int nStops);

        /// <summary>
        /// Returns void, so there is no result to inspect after closing.
        /// </summary>
        [DllImport(_dllName, EntryPoint = "CloseSerial")]
        private static extern void CloseSerial();
        #endregion Funcoes da dll

        /// <summary>
        /// Nome do arquivo da dll.
        /// </summary>
        public string DllFileName
        {
            get
            {
                return _dllName;
            }
        }

        #region Imp.Dimep Exclusive DLL Functions

        /// <summary>
        /// O retorno base 64 é convertido para Ascii
        /// </summary>
        /// <returns></returns>
        public string Base64ToAsciiStr()
        {
            // PtrToStringAnsi copies the native text up to its first NUL and returns null when the
            // library returns a null pointer. The native buffer is never freed here.
            return Marshal.PtrToStringAnsi(Base64ToAscii());
        }

        /// <summary>
        /// Este método irá trocar o código de ativação do equipamento SAT.A implementação deste método foi obrigatória a partir da versão dll02.01.00 conforme a Especificação Técnica
        /// ER SAT-CF-e-SAT período de referência 01/2015 a 12/2015
        /// </summary>
        /// <param name="nSessao"></param>
        /// <param name="CodigoAtivacao"></param>
        /// <param name="opcao"></param>
        /// <param name="novoCodigo"></param>
        /// <param name="confNovoCodigo"></param>
        /// <returns></returns>
        public string TrocarCodigoDeAtivacaoStr(int nSessao, string CodigoAtivacao, int opcao, string novoCodigo, string confNovoCodigo)
        {
            // opcao and both new codes are forwarded unchecked, so comparing the code with its
            // confirmation is left to the device.
            return Marshal.PtrToStringAnsi(TrocarCodigoDeAtivacao(nSessao, CodigoAtivacao, opcao, novoCodigo, confNovoCodigo));
        }

        #endregion Imp.Dimep Exclusive DLL Functions

        #region Generic DLL Functions

        /// <summary>
        /// Realiza a geração do número da sessão, este número será utilizado quando for chamado alguma função da dll.
        /// </summary>
        /// <returns></returns>
        public int GeraNumeroSessaoInt()
        {
            // The range and uniqueness of the number depend entirely on the library. Nothing here
            // rejects zero or a repeat.
            return GeraNumeroSessao();
        }

        /// <summary>
        /// Este comando realizará a ativação do equipamento SAT. Somente após a correta ativação que as funcionalidades do equipamento estarão desbloqueadas.
        /// </summary>
        /// <param name="nSessao">Número de sessão aleatório gerado a partir do método GeraNumeroSessao().</param>
        /// <param name="subComando">indica se a ativação está sendo feita com o certificado do desenvolvedor (subComando igual a 1) ou com o certificado da própria SEFAZ (subComando igual a 2), nesta versão, será suportado apenas a ativação com certificado de desenvolvedor.</param>
        /// <param name="codigoDeAtivacao">Código de Ativação - 32 Chars - Alfanumérico.</param>
        /// <param name="CNPJ">CNPJ da empresa desenvolvedore - Inteiros.</param>
        /// <param name="cUF">Código da UF.onde o equipamento está sendo ativado.</param>
        /// <returns></returns>
        public string AtivarSatStr(int nSessao, int subComando, string codigoDeAtivacao, string CNPJ, int cUF)
        {
            // The CNPJ stays a string so leading zeros survive. subComando and cUF go through as
            // plain ints without range checks.
            return Marshal.PtrToStringAnsi(AtivarSAT(nSessao, subComando, codigoDeAtivacao, CNPJ, cUF));
        }

        /// <summary>
        /// Envia solicitação de INSTALLSAT para a SEFAZ. Deve ser utilizado por autorizadores que exigem comunicação do certificado ICPBRASIL, assim necessitam da chamada da função.
        /// </summary>
        /// <param name="nSessao">>Número de sessão aleatório gerado a partir do método GeraNumeroSessao().</param>
        /// <param name="codigoDeAtivacao">Código de Ativação - 32 Chars - Alfanumérico.</param>
        /// <param name="Certificado">Caminho completo do Arquivo maquina- Alfanumérico.</param>
        /// <returns></returns>
        public string ComunicarCertificadoICPBrasilStr(int nSessao, string codigoDeAtivacao, string Certificado)
        {
            return Marshal.PtrToStringAnsi(ComunicarCertificadoICPBRASIL(nSessao, codigoDeAtivacao, Certificado));
        }

        /// <summary>
        /// Realiza a solicitação das informações de venda, se retornar sucesso, faz a impressão do extrato da venda.
        /// </summary>
        /// <param name="nSessao">Número de sessão aleatório gerado a partir do método GeraNumeroSessao().</param>
        /// <param name="codigoDeAtivacao">Código de Ativação - 32 Chars - Alfanumérico.</param>
        /// <param name="dadosVenda">Utilize o utils SATDataGenerator para gerar o XML a ser guardado na variável que será o parâmetro dadosVenda para esta função</param>
        /// <returns></returns>
        public string EnviarDadosVendaStr(int nSessao, string codigoDeAtivacao, string dadosVenda)
        {
            // The sale XML is forwarded as-is, and the reply is returned without inspection. A
            // rejected sale comes back as a normal string, not as an exception.
            return Marshal.PtrToStringAnsi(EnviarDadosVenda(nSessao, codigoDeAtivacao, dadosVenda));
        }

        /// <summary>
        /// Envia a solicitação do SAT para cancelar a última venda, essa função deve ser chamada somente se a última venda tiver sido confirmada e retornado código de sucesso.
        /// </summary>
        /// <param name="nSessao">Número de sessão aleatório gerado a partir do método GeraNumeroSessao().</param>
        /// <param name="codigoDeAtivacao">Código de Ativação - 32 Chars - Alfanumérico.</param>
        /// <param name="chave">O Conteúdo do campo CHAVE da venda que será cancelada - 47 Chars - Alfanumérico.</param>
        /// <param name="dadosCancelamento">Utilize o utils SATDataGenerator para gerar o XML a ser guardado na variável que será o parâmetro dadosCancelamento para esta função.</param>
        /// <returns></returns>
        public string CancelarUltimaVendaStr(int nSessao, string codigoDeAtivacao, string chave, string dadosCancelamento)
        {
            // This goes through the StdCall declaration above. chave is not checked for length
            // here.
            return Marshal.PtrToStringAnsi(CancelarUltimaVenda(nSessao, codigoDeAtivacao, chave, dadosCancelamento));
        }

        /// <summary>
        /// Realiza a consulta do SAT
        /// </summary>
        /// <param name="sessao">Número de sessão aleatório gerado a partir do método GeraNumeroSessao().</param>
        /// <returns></returns>
        public string ConsultarSatStr(int sessao)
        {
            // The session number is the only input, since no activation code is taken.
            return Marshal.PtrToStringAnsi(ConsultarSAT(sessao));
        }

        /// <summary>
        /// Realiza a solicitação de teste do Fim-a-Fim no SAT ativo, retorna Exception caso	ocorra erro.
        /// </summary>
        /// <param name="nSessao">Número de sessão aleatório gerado a partir do método GeraNumeroSessao().</param>
        /// <param name="codigoDeAtivacao">Código de Ativação - 32 Chars - Alfanumérico.</param>
        /// <param name="dadosVenda">Utilize o utils SATDataGenerator para gerar o XML a ser guardado na variável que será o parâmetro dadosVenda para esta função.</param>
        /// <returns></returns>
        public string TesteFimAFimStr(int nSessao, string codigoDeAtivacao, string dadosVenda)
        {
            return Marshal.PtrToStringAnsi(TesteFimAFim(nSessao, codigoDeAtivacao, dadosVenda));
        }

        /// <summary>
        /// Retorna o status operacional atual do SAT.
        /// </summary>
        /// <param name="nSessao">Número de sessão aleatório gerado a partir do método GeraNumeroSessao().</param>
        /// <param name="codigoDeAtivacao">Código de Ativação - 32 Chars - Alfanumérico.</param>
        /// <returns></returns>
        public string ConsultarStatusOperacionalStr(int nSessao, string codigoDeAtivacao)
        {
            return Marshal.PtrToStringAnsi(ConsultarStatusOperacional(nSessao, codigoDeAtivacao));
        }

        /// <summary>
        /// Recupera o status de uma sessão passada como parâmetro.
        /// </summary>
        /// <param name="nSessao">Número de sessão aleatório gerado a partir do método GeraNumeroSessao().</param>
        /// <param name="CodAtivacao">Código de Ativação - 32 Chars - Alfanumérico.</param>
        /// <param name="numeroSessao">Número da sessão. Esse número foi gerado quando a sessão foi enviada.</param>
        /// <returns></returns>
        public string ConsultarNumeroSessaoStr(int nSessao, string CodAtivacao, int numeroSessao)
        {
            // nSessao identifies this query, and numeroSessao is the earlier session being looked
            // up; both are required.
            return Marshal.PtrToStringAnsi(ConsultarNumeroSessao(nSessao, CodAtivacao, numeroSessao));
        }

        /// <summary>
        /// Configura os parâmetros de interface de rede do SAT..
        /// </summary>
        /// <param name="nSessao">Número de sessão aleatório gerado a partir do método GeraNumeroSessao().</param>
        /// <param name="codigoDeAtivacao">Código de Ativação - 32 Chars - Alfanumérico.</param>
        /// <param name="DadosConfiguracao">XML de configuração Utilize o utils SATDataGenerator para gerar o XML a ser guardado na variável que será o parâmetro dadosVenda para esta função.</param>
        /// <returns></returns>
        public string ConfigurarInterfaceDeRedeStr(int nSessao, string codigoDeAtivacao, string DadosConfiguracao)
        {
            // The configuration XML is passed through unchanged, with no validation on this side.
            return Marshal.PtrToStringAnsi(ConfigurarInterfaceDeRede(nSessao, codigoDeAtivacao, DadosConfiguracao));
        }

        /// <summary>
        /// Envia as informações do desenvolvedor para que o equipamento possa ser comercializado/utilizado.
        /// </summary>
        /// <param name="nSessao">Número de sessão aleatório gerado a partir do método GeraNumeroSessao().</param>
        /// <param name="codativacao">Código de Ativação - 32 Chars - Alfanumérico.</param>
        /// <param name="CNPJvalue">CNPJ da companhia desenvolvedora - 15 Chars - Numérico.</param>
        /// <param name="assinaturaCNPJs">Assinatura base64 do número do CNPJ da empresa comercial + CNPJ desenvolvedora (nessa ordem).</param>
        /// <returns></returns>
        public string AssociarAssinaturaStr(int nSessao, string codativacao, string CNPJvalue, string assinaturaCNPJs)
        {
            return Marshal.PtrToStringAnsi(AssociarAssinatura(nSessao, codativacao, CNPJvalue, assinaturaCNPJs));
        }

        /// <summary>
        /// Executa a atualização do firmware do SAT.
        /// </summary>
        /// <param name="nSessao">Número de sessão aleatório gerado a partir do método GeraNumeroSessao().</param>
        /// <param name="CodigoAtivacao">Código de Ativação - 32 Chars - Alfanumérico.</param>
        /// <returns></returns>
        public string AtualizarSoftwareSatStr(int nSessao, string CodigoAtivacao)
        {
            return Marshal.PtrToStringAnsi(AtualizarSoftwareSAT(nSessao, CodigoAtivacao));
        }

        /// <summary>
        /// Extrair os dados de log raw do SAT.
        /// </summary>
        /// <param name="nSessao">Número de sessão aleatório gerado a partir do método GeraNumeroSessao().</param>
        /// <param name="CodigoAtivacao">Código de Ativação - 32 Chars - Alfanumérico.</param>
        /// <returns></returns>
        public string ExtrairLogsStr(int nSessao, string CodigoAtivacao)
        {
            // The log text ends at the first NUL byte in the native buffer.
            return Marshal.PtrToStringAnsi(ExtrairLogs(nSessao, CodigoAtivacao));
        }

        /// <summary>
        /// Bloqueio do Equipamento SAT.
        /// </summary>
        /// <param name="nSessao">Número de sessão aleatório gerado a partir do método GeraNumeroSessao().</param>
        /// <param name="CodigoAtivacao">Código de Ativação - 32 Chars - Alfanumérico.</param>
        /// <returns></returns>
        public string BloquearSatStr(int nSessao, string CodigoAtivacao)
        {
            return Marshal.PtrToStringAnsi(BloquearSAT(nSessao, CodigoAtivacao));
        }

        /// <summary>
        /// Desbloqueio do Equipamento SAT.
        /// </summary>
        /// <param name="nSessao">Número de sessão aleatório gerado a partir do método GeraNumeroSessao().</param>
        /// <param name="CodigoAtivacao">Código de Ativação - 32 Chars - Alfanumérico.</param>
        /// <returns></returns>
        public string DesbloquearSatStr(int nSessao, string CodigoAtivacao)
        {
            return Marshal.PtrToStringAnsi(DesbloquearSAT(nSessao, CodigoAtivacao));
        }

        public int AbreSerialSATMInt(int commPort, int baud, int nBits, int paridade, int nStops)
        {
            // The int from the library is returned unchanged. This class gives no meaning to its
            // values.
            return AbreSerialSATM(commPort, baud, nBits, paridade, nStops);
        }

        #endregion Generic DLL Functions

        #region External DLL Calls

        public void CloseSerialCall()
        {
            // Closes through the library without tracking whether a port was opened first.
            CloseSerial();
        }
        #endregion External DLL Calls
    }
}
