using System;
using System.Runtime.InteropServices;
using RalnoRa;

using RalnoRa.Entities.Brazil.SAT;
using RalnoRa.Entities.SyncServer.TransactionalOperations;

namespace RalnoRa
{
    /// <summary>
    /// Somente o caller da dll default do sicweb
    /// </summary>
    public class DefaultSatDllCaller : SatClientBase, ISatDllCall, ITransactionalOperationClient
    {
        /// <summary>
        /// Each adapter binds to its own file in the same folder through this const. Attribute
        /// arguments must be compile-time constants, which is why this cannot be a field or a
        /// setting.
        /// </summary>
        private const string _dllName = "..\\..\\dep\\sat\\SAT.dll";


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
        [DllImport(_dllName, EntryPoint = "TrocarCodigoDeAtivacao", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr TrocarCodigoDeAtivacao(int nSessao, string CodigoAtivacao, int opcao, string novoCodigo, string confNovoCodigo);

        /// <summary>
        /// Este comando realizará a ativação do equipamento SAT. Somente após a correta ativação que as funcionalidades do equipamento estarão desbloqueadas.
        /// </summary>
        /// <param name="nSessao">Número de sessão aleatório gerado a partir do método GeraNumeroSessao().</param>
        /// <param name="subComando">indica se a ativação está sendo feita com o certificado do desenvolvedor (subComando igual a 1) ou com o certificado da própria SEFAZ (subComando igual a 2), nesta versão, será suportado apenas a ativação com certificado de desenvolvedor.</param>
        /// <param name="codigoDeAtivacao">Código de Ativação - 32 Chars - Alfanumérico.</param>
        /// <param name="CNPJ">CNPJ da empresa desenvolvedore - Inteiros.</param>
        /// <param name="cUF">Código da UF.onde o equipamento está sendo ativado.</param>
        /// <returns></returns>
        [DllImport(_dllName, EntryPoint = "AtivarSAT", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AtivarSAT(int nSessao, int subComando, string codigoDeAtivacao, string CNPJ, int cUF);

        /// <summary>
        /// Envia solicitação de INSTALLSAT para a SEFAZ. Deve ser utilizado por autorizadores que exigem comunicação do certificado ICPBRASIL, assim necessitam da chamada da função.
        /// </summary>
        /// <param name="nSessao">Número de sessão aleatório gerado a partir do método GeraNumeroSessao().</param>
        /// <param name="codigoDeAtivacao">Código de Ativação - 32 Chars - Alfanumérico.</param>
        /// <param name="Certificado">Caminho completo do Arquivo maquina- Alfanumérico.</param>
        /// <returns></returns>
        [DllImport(_dllName, EntryPoint = "ComunicarCertificadoICPBRASIL", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ComunicarCertificadoICPBRASIL(int nSessao, string codigoDeAtivacao, string Certificado);

        /// <summary>
        /// Realiza a solicitação das informações de venda, se retornar sucesso, faz a impressão do extrato da venda.
        /// </summary>
        /// <param name="nSessao">Número de sessão aleatório gerado a partir do método GeraNumeroSessao().</param>
        /// <param name="codigoDeAtivacao">Código de Ativação - 32 Chars - Alfanumérico.</param>
        /// <param name="dadosVenda">Utilize o utils SATDataGenerator para gerar o XML a ser guardado na variável que será o parâmetro dadosVenda para esta função</param>
        /// <returns></returns>
        [DllImport(_dllName, EntryPoint = "EnviarDadosVenda", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr EnviarDadosVenda(int nSessao, string codigoDeAtivacao, string dadosVenda);

        /// <summary>
        /// Envia a solicitação do SAT para cancelar a última venda, essa função deve ser chamada somente se a última venda tiver sido confirmada e retornado código de sucesso.
        /// </summary>
        /// <param name="nSessao">Número de sessão aleatório gerado a partir do método GeraNumeroSessao().</param>
        /// <param name="codigoDeAtivacao">Código de Ativação - 32 Chars - Alfanumérico.</param>
        /// <param name="chave">O Conteúdo do campo CHAVE da venda que será cancelada - 47 Chars - Alfanumérico.</param>
        /// <param name="dadosCancelamento">Utilize o utils SATDataGenerator para gerar o XML a ser guardado na variável que será o parâmetro dadosCancelamento para esta função.</param>
        /// <returns></returns>
        [DllImport(_dllName, EntryPoint = "CancelarUltimaVenda", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CancelarUltimaVenda(int sessao, string cod, string chave, string dadoscancel);


        /// <summary>
        /// Realiza a consulta do SAT
        /// </summary>
        /// <param name="sessao">Número de sessão aleatório gerado a partir do método GeraNumeroSessao().</param>
        /// <returns></returns>
        [DllImport(_dllName, EntryPoint = "ConsultarSAT", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ConsultarSAT(int sessao);

        /// <summary>
        /// Realiza a solicitação de teste do Fim-a-Fim no SAT ativo, retorna Exception caso	ocorra erro.
        /// </summary>
        /// <param name="nSessao">Número de sessão aleatório gerado a partir do método GeraNumeroSessao().</param>
        /// <param name="codigoDeAtivacao">Código de Ativação - 32 Chars - Alfanumérico.</param>
        /// <param name="dadosVenda">Utilize o utils SATDataGenerator para gerar o XML a ser guardado na variável que será o parâmetro dadosVenda para esta função.</param>
        /// <returns></returns>
        [DllImport(_dllName, EntryPoint = "TesteFimAFim", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr TesteFimAFim(int nSessao, string codigoDeAtivacao, string dadosVenda);

        /// <summary>
        /// Retorna o status operacional atual do SAT.
        /// </summary>
        /// <param name="nSessao">Número de sessão aleatório gerado a partir do método GeraNumeroSessao().</param>
        /// <param name="codigoDeAtivacao">Código de Ativação - 32 Chars - Alfanumérico.</param>
        /// <returns></returns>
        [DllImport(_dllName, EntryPoint = "ConsultarStatusOperacional", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ConsultarStatusOperacional(int nSessao, string codigoDeAtivacao);

        /// <summary>
        /// Recupera o status de uma sessão passada como parâmetro.
        /// </summary>
        /// <param name="nSessao">Número de sessão aleatório gerado a partir do método GeraNumeroSessao().</param>
        /// <param name="CodAtivacao">Código de Ativação - 32 Chars - Alfanumérico.</param>
        /// <param name="numeroSessao">Número da sessão. Esse número foi gerado quando a sessão foi enviada.</param>
        /// <returns></returns>
        [DllImport(_dllName, EntryPoint = "ConsultarNumeroSessao", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ConsultarNumeroSessao(int nSessao, string CodAtivacao, int numeroSessao);

        /// <summary>
        /// Configura os parâmetros de interface de rede do SAT..
        /// </summary>
        /// <param name="nSessao">Número de sessão aleatório gerado a partir do método GeraNumeroSessao().</param>
        /// <param name="codigoDeAtivacao">Código de Ativação - 32 Chars - Alfanumérico.</param>
        /// <param name="DadosConfiguracao">XML de configuração Utilize o utils SATDataGenerator para gerar o XML a ser guardado na variável que será o parâmetro dadosVenda para esta função.</param>
        /// <returns></returns>
        [DllImport(_dllName, EntryPoint = "ConfigurarInterfaceDeRede", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ConfigurarInterfaceDeRede(int nSessao, string codigoDeAtivacao, string DadosConfiguracao);

        /// <summary>
        /// Envia as informações do desenvolvedor para que o equipamento possa ser comercializado/utilizado.
        /// </summary>
        /// <param name="nSessao">Número de sessão aleatório gerado a partir do método GeraNumeroSessao().</param>
        /// <param name="codativacao">Código de Ativação - 32 Chars - Alfanumérico.</param>
        /// <param name="CNPJvalue">CNPJ da companhia desenvolvedora - 15 Chars - Numérico.</param>
        /// <param name="assinaturaCNPJs">Assinatura base64 do número do CNPJ da empresa comercial + CNPJ desenvolvedora (nessa ordem).</param>
        /// <returns></returns>
        [DllImport(_dllName, EntryPoint = "AssociarAssinatura", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AssociarAssinatura(int nSessao, string codativacao, string CNPJvalue, string assinaturaCNPJs);

        /// <summary>
        /// Executa a atualização do firmware do SAT.
        /// </summary>
        /// <param name="nSessao">Número de sessão aleatório gerado a partir do método GeraNumeroSessao().</param>
        /// <param name="CodigoAtivacao">Código de Ativação - 32 Chars - Alfanumérico.</param>
        /// <returns></returns>
        [DllImport(_dllName, EntryPoint = "AtualizarSoftwareSAT", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AtualizarSoftwareSAT(int nSessao, string CodigoAtivacao);

        /// <summary>
        /// Extrair os dados de log raw do SAT.
        /// </summary>
        /// <param name="nSessao">Número de sessão aleatório gerado a partir do método GeraNumeroSessao().</param>
        /// <param name="CodigoAtivacao">Código de Ativação - 32 Chars - Alfanumérico.</param>
        /// <returns></returns>
        [DllImport(_dllName, EntryPoint = "ExtrairLogs", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ExtrairLogs(int nSessao, string CodigoAtivacao);

        /// <summary>
        /// Bloqueio do Equipamento SAT.
        /// </summary>
        /// <param name="nSessao">Número de sessão aleatório gerado a partir do método GeraNumeroSessao().</param>
        /// <param name="CodigoAtivacao">Código de Ativação - 32 Chars - Alfanumérico.</param>
        /// <returns></returns>
        [DllImport(_dllName, EntryPoint = "BloquearSAT", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr BloquearSAT(int nSessao, string CodigoAtivacao);

        /// <summary>
        /// Desbloqueio do Equipamento SAT.
        /// </summary>
        /// <param name="nSessao">Número de sessão aleatório gerado a partir do método GeraNumeroSessao().</param>
        /// <param name="CodigoAtivacao">Código de Ativação - 32 Chars - Alfanumérico.</param>
        /// <returns></returns>
        [DllImport(_dllName, EntryPoint = "DesbloquearSAT", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr DesbloquearSAT(int nSessao, string CodigoAtivacao);

        /// <summary>
        /// Nome do arquivo da dll.
        /// </summary>
        public string DllFileName
        {
            // Returns the relative path as written, not where the loader actually found the file.
            get
            {
                return _dllName;
            }
        }


        /// <summary>
        /// O retorno base 64 é convertido para Ascii
        /// </summary>
        /// <returns></returns>
        public string Base64ToAsciiStr()
        {
            // This adapter imports no Base64ToAscii entry point. The result is therefore always an
            // empty string and no native code runs.
            return string.Empty;
        }

        /// <summary>
        /// The externs in this class are private, so these wrappers are the only route into the
        /// library. Every result is converted to managed text before it leaves the class.
        /// </summary>
        public string TrocarCodigoDeAtivacaoStr(int nSessao, string CodigoAtivacao, int opcao, string novoCodigo, string confNovoCodigo)
        {
            // PtrToStringAnsi copies up to the first NUL using the ANSI code page and yields null
            // for a null pointer. opcao, the new code and its confirmation are passed unchecked,
            // so any mismatch is left to the device.
            return Marshal.PtrToStringAnsi(TrocarCodigoDeAtivacao(nSessao, CodigoAtivacao, opcao, novoCodigo, confNovoCodigo));
        }

        private static readonly Random _sessionRandom = new Random();

        /// <summary>
        /// Realiza a geração do número da sessão, este número será utilizado quando for chamado alguma função da dll.
        /// </summary>
        /// <returns></returns>
        public int GeraNumeroSessaoInt()
        {
            lock (_sessionRandom)
            {
                // The upper bound of Next is exclusive, so numbers fall in 1 to 99998; zero and 99999
                // are never produced.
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
            // The CNPJ remains text so leading zeros are kept. subComando and cUF reach the
            // library as plain ints without range checks.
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
            // Certificado is passed as the text given. Nothing here opens or reads the file it
            // names.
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
            // The sale XML goes through unchanged and the reply text is returned without
            // inspection. A device-side rejection comes back as a normal string, not as an
            // exception.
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
            // The native CancelarUltimaVenda entry point is declared Cdecl in this class, and the
            // key is passed without any length check.
            return Marshal.PtrToStringAnsi(CancelarUltimaVenda(nSessao, codigoDeAtivacao, chave, dadosCancelamento));
        }

        /// <summary>
        /// Realiza a consulta do SAT
        /// </summary>
        /// <param name="sessao">Número de sessão aleatório gerado a partir do método GeraNumeroSessao().</param>
        /// <returns></returns>
        public string ConsultarSatStr(int sessao)
        {
            // The only call in this adapter without an activation code argument. The session
            // number is its sole input.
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
            // The library receives the test XML exactly as supplied. No parsing or validation
            // occurs on this side.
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
            // The result is the library's text, copied before returning. A null pointer from the
            // library becomes null here, not an empty string.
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
            // Two distinct session numbers are involved. nSessao labels this query, and
            // numeroSessao names the earlier operation being examined.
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
            // The configuration XML is forwarded untouched. Any formatting error is reported only
            // through the returned text.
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
            // The signature travels as base64 text. Its order and content are not checked before
            // the native call.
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
            // The calling thread waits for the native call to finish. The returned text is the
            // only sign of success or failure.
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
            // The log text is copied only up to the first NUL byte, so anything after an embedded
            // NUL is not seen.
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
            // Lock and unlock take the same inputs. Which one runs depends solely on the method
            // called, not on any state kept by this class.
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
            // No state about the device being locked is kept here, so calling unlock twice reaches
            // the library twice.
            return Marshal.PtrToStringAnsi(DesbloquearSAT(nSessao, CodigoAtivacao));
        }

        /// <summary>
        /// No serial port is opened by this adapter. The method returns 0 for any arguments,
        /// without calling native code.
        /// </summary>
        public int AbreSerialSATMInt(int commPort, int baud, int nBits, int paridade, int nStops)
        {
            return 0;
        }

        #region External DLL Calls

        /// <summary>
        /// The body is empty because this adapter never opens a serial port.
        /// </summary>
        public void CloseSerialCall()
        {
        }


        #endregion External DLL Calls
    }
}
