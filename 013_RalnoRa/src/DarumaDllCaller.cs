using System;
using System.Runtime.InteropServices;

using RalnoRa.Entities.Brazil.SAT;
using RalnoRa.Entities.SyncServer.TransactionalOperations;

namespace RalnoRa
{
    /// <summary>
    /// Chamadas relativas a dll Daruma.
    /// </summary>
    public class DarumaDllCaller : SatClientBase, ISatDllCall, ITransactionalOperationClient
    {
        /// <summary>
        /// The path must stay a const because DllImport attribute arguments have to be compile-time
        /// constants. DllFileName hands out this same relative string, not a resolved location on
        /// disk.
        /// </summary>
        private const string _dllName = "..\\..\\dep\\sat\\DARUMASAT.dll";

        #region Funcoes da dll

        /// <summary>
        /// The library is loaded on the first call into any of these entry points, not when the
        /// class is created. A missing file therefore surfaces at that first call as
        /// DllNotFoundException, and a missing export as EntryPointNotFoundException.
        /// </summary>
        [DllImport(_dllName, EntryPoint = "AssociarAssinatura", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr AssociarAssinatura(int sessao, string cod, string cnpj, string sign_cnpj);

        /// <summary>
        /// These externs are public, so outside code can call them directly and gets the raw
        /// pointer back. That code then has to do its own conversion, as the Str wrappers below do.
        /// </summary>
        [DllImport(_dllName, EntryPoint = "AtivarSAT", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr AtivarSAT(int sessao, int tipoCert, string cod_Ativacao, string cnpj, int uf);

        /// <summary>
        /// No CharSet is given, so every string argument in this region is marshaled as ANSI text
        /// in the system code page.
        /// </summary>
        [DllImport(_dllName, EntryPoint = "AtualizarSoftwareSAT", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr AtualizarSoftwareSAT(int sessao, string cod_ativacao);

        [DllImport(_dllName, EntryPoint = "BloquearSAT", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr BloquearSAT(int sessao, string cod_ativacao);

        /// <summary>
        /// Cdecl must match how the native library exports each function. If it does not, the stack
        /// is left unbalanced after the call returns.
        /// </summary>
        [DllImport(_dllName, EntryPoint = "CancelarUltimaVenda", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CancelarUltimaVenda(int sessao, string cod, string chave, string dadoscancel);

        [DllImport(_dllName, EntryPoint = "ComunicarCertificadoICPBRASIL", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr ComunicarCertificadoICPBRASIL(int sessao, string cod, string csr);

        [DllImport(_dllName, EntryPoint = "ConfigurarInterfaceDeRede", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr ConfigurarInterfaceDeRede(int sessao, string cod, string xmlConfig);

        /// <summary>
        /// Two session numbers travel here. The first identifies this query itself; the third is
        /// the earlier session being looked up.
        /// </summary>
        [DllImport(_dllName, EntryPoint = "ConsultarNumeroSessao", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr ConsultarNumeroSessao(int sessao, string cod, int sessao_a_ser_consultada);

        /// <summary>
        /// This is the only entry point in the class that takes no activation code.
        /// </summary>
        [DllImport(_dllName, EntryPoint = "ConsultarSAT", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr ConsultarSAT(int sessao);

        [DllImport(_dllName, EntryPoint = "ConsultarStatusOperacional", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr ConsultarStatusOperacional(int sessao, string cod);

        [DllImport(_dllName, EntryPoint = "DesbloquearSAT", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr DesbloquearSAT(int sessao, string cod_ativacao);

        [DllImport(_dllName, EntryPoint = "EnviarDadosVenda", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr EnviarDadosVenda(int sessao, string cod, string dados);

        [DllImport(_dllName, EntryPoint = "ExtrairLogs", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr ExtrairLogs(int sessao, string cod_ativacao);

        [DllImport(_dllName, EntryPoint = "TesteFimAFim", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr TesteFimAFim(int sessao, string cod, string dados);

        /// <summary>
        /// opcao goes through as a raw int, and the new code and its confirmation are passed
        /// unchecked, so comparing them is left to the device.
        /// </summary>
        [DllImport(_dllName, EntryPoint = "TrocarCodigoDeAtivacao", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr TrocarCodigoDeAtivacao(int sessao, string cod_ativacao, int opcao, string nova_senha, string conf_senha);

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

        #region Daruma-exclusive DLL Functions

        /// <summary>
        /// O retorno base 64 é convertido para Ascii
        /// </summary>
        /// <returns></returns>
        public string Base64ToAsciiStr()
        {
            return string.Empty;
        }

        /// <summary>
        /// Este método irá trocar o código de ativação do equipamento SAT.
        /// A implementação deste método foi obrigatória a partir da versão dll02.01.00 conforme a Especificação Técnica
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
            // PtrToStringAnsi copies the native text up to its first NUL and returns null when the
            // library returns a null pointer. The native buffer is never freed here.
            return Marshal.PtrToStringAnsi(TrocarCodigoDeAtivacao(nSessao, CodigoAtivacao, opcao, novoCodigo, confNovoCodigo));
        }

        #endregion Daruma-exclusive DLL Functions

        #region Generic DLL Functions

        private static readonly Random _sessionRandom = new Random();

        /// <summary>
        /// Realiza a geração do número da sessão, este número será utilizado quando for chamado alguma função da dll.
        /// </summary>
        /// <returns></returns>
        public int GeraNumeroSessaoInt()
        {
            lock (_sessionRandom)
            {
                // Next excludes its upper bound, so results run from 1 to 99998 and zero never occurs.
                return _sessionRandom.Next(1, 99999);
            }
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
            // plain ints with no range check on this side.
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
            // The sale XML is handed over unchanged. This method does not inspect the returned
            // text, so a rejected sale comes back as an ordinary string, not as an exception.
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
            // chave is not checked for length or format here; the device receives exactly what the
            // caller passes.
            return Marshal.PtrToStringAnsi(CancelarUltimaVenda(nSessao, codigoDeAtivacao, chave, dadosCancelamento));
        }

        /// <summary>
        /// Realiza a consulta do SAT
        /// </summary>
        /// <param name="sessao">Número de sessão aleatório gerado a partir do método GeraNumeroSessao().</param>
        /// <returns></returns>
        public string ConsultarSatStr(int sessao)
        {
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
            // numeroSessao is a separate value from nSessao. The lookup needs its own session
            // number besides the one being queried.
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
            // DadosConfiguracao is passed as-is, and no XML validation happens on this side.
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
            // assinaturaCNPJs is passed as its base64 text, not as decoded bytes.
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
            // The calling thread blocks until the native call returns. The only outcome reported
            // is the returned text.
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

        /// <summary>
        /// Abre a porta usb serial
        /// </summary>
        /// <param name="commPort">Define qual é a porta serial aberta</param>
        /// <param name="baud">Define a taxa de transferência</param>
        /// <param name="nBits">Número de bits utilizados na execução das funções</param>
        /// <param name="paridade">Define a paridade</param>
        /// <param name="nStops">Número de Stop Bits</param>
        /// <returns></returns>
        public int AbreSerialSATMInt(int commPort, int baud, int nBits, int paridade, int nStops)
        {
            // No native call is made here. The result is always -1 whatever the arguments, while
            // the other adapters report 0 or the library's own value.
            return -1;
        }
        #endregion Generic DLL Functions


        #region External DLL Calls

        public void CloseSerialCall()
        {
        }

        #endregion External DLL Calls
    }
}
