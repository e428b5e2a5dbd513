/*
 * Runs a payment transaction against the static CTFClientDll entry points. InitClient opens the
 * client from GlobalVars.GlobalAuttarConfig, and InitTransaction starts an operation and writes a
 * JSON snapshot of the transaction to disk. ResumeTransaction then calls continuaTransacaoCTF
 * again and again while the status is "99", routing receipts and messages to events, and
 * EndTransaction confirms or rejects the result and deletes the snapshot. EndTransaction confirms
 * only when ResumeTransaction left Status as Successful, so the three calls belong in that order
 * on one transaction object. Printing is coordinated through the static TEFGeneric.PrintingStatus
 * flag: the resume loop sets it and polls it, and ConfirmPrintSuccess or ConfirmPrintFailure
 * release it. Two static tables turn library status codes and four-character error codes into
 * Portuguese text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using System.IO;
using RalnoRa.Utils;
using RalnoRa.Entities.Brazil;
using Transaction = RalnoRa.Entities.Brazil.TEF.TefGeneric.Transaction;
using TransactionStatus = RalnoRa.Entities.Brazil.TEF.TefGeneric.TransactionStatus;
using PendingTransactionData = RalnoRa.Entities.Brazil.TEF.TefGeneric.PendingTransactionData;
using ResponseArgs = RalnoRa.Entities.Brazil.TEF.TefGeneric.ResponseArgs;
using Operation = RalnoRa.Entities.Brazil.TEF.TefGeneric.Operation;

namespace RalnoRa.PosDevices
{
    /// <summary>
    /// Apart from its two events, the class keeps no per-instance state. Everything that lasts
    /// across calls lives in the Transaction objects passed in, in the static
    /// TEFGeneric.PrintingStatus flag and in the snapshot file.
    /// </summary>
    public class AuttarCTF : ITefClient
    {
        /// <summary>
        /// This is a relative path, so it resolves against the process's current directory at call
        /// time. InitTransaction writes the snapshot here and EndTransaction deletes it, so a file
        /// still present means a transaction was started and never reached EndTransaction. The
        /// field is public, static and not readonly, so both methods use whatever value it holds
        /// when they run.
        /// </summary>
        public static string FailedTransactionFilePath = "FailedTEFTransaction.bin";

        /// <summary>
        /// Continue a transaction confirming the eventual printing succeed.
        /// </summary>
        public void ConfirmPrintSuccess()
        {
            // Setting Success releases ResumeTransaction, which polls while the flag is Printing
            // or Checking. The loop then resets the flag to NotPrinting, or, once a second receipt
            // copy exists and IniFile.ConfirmTEFPrinting is on, moves it to Checking and waits for
            // one more confirmation. The flag is static, so calling this on any instance affects
            // the running loop.
            TEFGeneric.PrintingStatus = TEFGeneric.PrintingFlags.Success;
        }

        /// <summary>
        /// Continue a transaction confirming the eventual printing failure.
        /// </summary>
        public void ConfirmPrintFailure()
        {
            // Setting Failed ends the current wait in ResumeTransaction. The loop then resets the
            // flag to NotPrinting, puts "9001" in SubFieldData, marks the transaction Error and
            // stops calling the library, so EndTransaction later sends confirmar "0".
            TEFGeneric.PrintingStatus = TEFGeneric.PrintingFlags.Failed;
        }

        #region message return codes

        /// <summary>
        /// Keys are the two-character status strings that the CTFClientDll calls leave in their
        /// status buffer, and only GetMessageForReturnCode reads this table. Keys run from "00" to
        /// "99" with gaps, for example "01" to "03", "40" to "49", "94", "96" and "97", and a
        /// missing key gets the generic fallback text.
        /// </summary>
        private static readonly Dictionary<string, string> returnMessages =
            new Dictionary<string, string>()
            {
                {"00", "Execução bem sucedida da função."}, {"04","Erro no parâmetro comando da função continuaTransacaoCTF"}, {"05","Erro no parâmetro num_sc da função continuaTransacaoCTF"}, {"06","Erro no parâmetro p_sc da função continuaTransacaoCTF"},
	{"07","Erro no parâmetro tam_sc da função continuaTransacaoCTF"}, {"08","Erro no parâmetro aux da função continuaTransacaoCTF"}, {"09","Parâmetro comando da função continuaTransacaoCTF não numérico"}, {"10","Parâmetro comando inválido - deveria ser '00'"},
	{"11","Parâmetro tam_sc do comando ‘04’ inválido"}, {"12","Parâmetro tam_sc do comando ‘05’ inválido"}, {"13","Parâmetro tam_sc do comando ‘07’ inválido"}, {"14","Parâmetro comando inválido"}, {"15","Parâmetro comando inválido – deveria ser ‘00’ na primeira chamada"},
	{"16","Resposta do CTFClient invalida"}, {"17","Erro no parâmetro confirmar da função finalizaTransacaoCTF"}, {"18","Erro no parâmetro num_trans da função finalizaTransacaoCTF"}, {"19","Erro no parâmetro data_cli da função finalizaTransacaoCTF"},
	{"20","Parâmetro confirmar inválido – deveria ser ‘0’ ou ‘1’"}, {"21","Parâmetro num_trans inválido – deveria ser numérico"}, {"22","Parâmetro data_cli inválido – deveria ser numérico"}, {"23","Parâmetro invalido em iniciaClientCTF"},
            {"24","Parâmetro criptografia inválido da função iniciaClientCTF"}, {"25","Parâmetro log inválido da função iniciaClientCTF"}, {"26","Parâmetro interativo inválido da função iniciaClientCTF"}, {"27","Parâmetro 23 - parâmetros inválido da função iniciaClientCTF"},
	{"28","Parâmetro 23 - lista_ips inválido da função iniciaClientCTF"}, {"29","Parâmetro 24 - lista_ips inválido da função iniciaClientCTF – porta inválida"}, {"30","Parâmetro 24 - operacao inválido da função iniciaTransacaoCTF"}, {"31","Parâmetro 24 - valor inválido da função iniciaTransacaoCTF"},
	{"32","Parâmetro 24 - num_doc inválido da função iniciaTransacaoCTF"}, {"33","Parâmetro 24 - data_cli inválido da função iniciaTransacaoCTF"}, {"34","Parâmetro 24 - num_trans inválido da função iniciaTransacaoCTF"}, {"35","Parâmetro 24 - dados inválido da função iniciaTransacaoCTF"},
	{"36","Parâmetro 24 - operacao não numérico da função iniciaTransacaoCTF"}, {"37","Parâmetro 24 - valor não numérico da função iniciaTransacaoCTF"}, {"38","Parâmetro 24 - data_cli não numérico da função iniciaTransacaoCTF"}, {"39","Parâmetro 24 - num_trans não numérico da função iniciaTransacaoCTF"},
	{"50","Biblioteca não foi inicializada"}, {"51","Erro parâmetro inválido na função finalizaTransacaoCTF"}, {"52","Erro carregando a biblioteca CTFClientC"}, {"53","Erro carregando bibliotecas de criptografia"},
	{"54","Erro ao estabelecer conexão na iniciaClientCTF."}, {"55","Erro no envio do comando ‘01’"}, {"56","Erro ao receber resposta da finalizaTransacaoCTF"}, {"57","Erro ao receber o comando ‘01’"},
	{"58","Erro interno na função continuaTransacaoCTF"}, {"59","Variável de ambiente CTFCLIENT_HOME não está configurada."}, {"60","Porta de conexao com o CTFClient nao definida"}, {"61","Erro configurando CTFClient através da operação ‘005’"},
	{"62","Erro ao receber o comando ‘02’"}, {"63","Erro ao receber o comando ‘03’"}, {"64","Erro ao receber o comando ‘04’"}, {"65","Erro ao receber o comando ‘05’"},
	{"66","Erro ao receber o comando ‘06’"}, {"67","Erro ao receber o comando ‘07’"}, {"68","Erro ao receber o comando ‘08’"}, {"69","Erro ao receber um comando inválido"},
	{"70","Erro ao receber os dados finais da transação em continuaTransacaoCTF"}, {"71","Erro ao receber dados inválidos do CTFClient em continuaTransacaoCTF"}, {"72","Erro ao receber dados inválidos do CTFClient em finalizaTransacaoCTF"}, {"73","Erro ao receber os dados finais do CTFClient em finalizaTransacaoCTF"}, {"74","Erro ao enviar o comando ‘02’"},
	{"75","Erro ao enviar o comando ‘03’"}, {"76","Erro ao enviar o comando ‘04’"}, {"77","Erro ao enviar o comando ‘05’"}, {"78","Erro ao enviar o comando ‘06’"},
	{"79","Erro ao enviar o comando ‘07’"}, {"80","Erro ao enviar o comando ‘08’"}, {"81","Erro ao enviar o comando ‘00’"}, {"82","Erro ao enviar os dados em finalizaTransacaoCTF"},
	{"83","Erro ao enviar os dados em iniciaTransacaoCTF"}, {"84","Biblioteca não inicializada ao executar a finalizaTransacaoCTF"}, {"85","Biblioteca não inicializada ao executar a iniciaTransacaoCTF"}, {"86","Erro de alocação de memória em iniciaClientCTF"},
	{"87","Erro ao formatar dados de entrada na iniciaTransacaoCTF"}, {"88","Erro ao estabelecer conexão na iniciaTransacaoCTF"}, {"89","Erro interno na continuaTransacaoCTF"}, {"90","Estado da biblioteca incorreto"},
	{"91","Estado da biblioteca inconsistente"}, {"92","Não existe uma conexão estabelecida"}, {"93","Erro interno na função continuaTransacaoCTF"}, {"95","Não foi possível iniciar a biblioteca CTFClientC"},
	{"98","Erro interno desconhecido"}, {"99","O comando devolvido pela função continuaTransacaoCTF deve ser executado pela AC, e o resultado deve ser enviado em nova chamada da rotina continuaTransacaoCTF"}
            };
        #endregion message return codes

        #region error codes

        /// <summary>
        /// Each tuple holds a code, a short message, an optional detail and an optional remedy,
        /// with empty strings marking absent parts. Codes are compared as strings, so leading zeros
        /// matter: "0200" matches but "200" does not. The lookup is a linear FirstOrDefault, so if
        /// a code appeared twice the first entry would win. "9001" is the code ResumeTransaction
        /// itself writes into SubFieldData after a print failure.
        /// </summary>
        private static List<Tuple<string, string, string, string>> ErrorCodes =
            new List<Tuple<string, string, string, string>>()
            {
                new Tuple<string, string, string, string>("4999","Arquivo POSENTRA não existe","CTFClient foi executado e não encontrou o arquivo POSENTRA no diretório onde está instalado","Verificar se o arquivo POSENTRA encontra-se no diretório onde está instalado o CTFClient."),
                new Tuple<string, string, string, string>("5000","Código do terminal do POSENTRA difere do terminal do CTFClient","O código do terminal do POSENTRA deve ser igual ao cadastrado no CTFClient. Opcionalmente pode conter brancos.","Ajustar a identificação do terminal no POSENTRA ou na janela Preferências."),
                new Tuple<string, string, string, string>("5001","Erro de abertura do arquivo POSENTRA","Arquivo existe mas não pode ser aberto","Verificar permissões e atributos do arquivo."),
                new Tuple<string, string, string, string>("5002","Erro de leitura da primeira linha do POSENTRA","Primeira linha não pode ser lida","Verificar problemas no Sistema Operacional e atributos do arquivo."),
                new Tuple<string, string, string, string>("5003","Primeira linha do POSENTRA não possui avanço de linha (‘\n’).","","Verificar layout do arquivo"),
                new Tuple<string, string, string, string>("5004","Tamanho inválido da primeira linha","O tamanho deve ser igual a 35 ou 74 posições.","Verificar layout do arquivo"),
                new Tuple<string, string, string, string>("5005","Erro de leitura da segunda linha do POSENTRA","","Verificar problemas no Sistema Operacional e atributos do arquivo."),
                new Tuple<string, string, string, string>("5006","Segunda linha do POSENTRA não possui avanço de linha (‘\n’).","","Verificar layout do arquivo"),
                new Tuple<string, string, string, string>("5007","Tamanho inválido da segunda linha do POSENTRA","O tamanho deve ser igual a 128 posições.","Verificar layout do arquivo"),
                new Tuple<string, string, string, string>("5008","Erro de leitura da terceira linha do POSENTRA","","Verificar problemas no Sistema Operacional e atributos do arquivo."),
                new Tuple<string, string, string, string>("5009","Terceira linha do POSENTRA não possui avanço de linha (‘\n’).","","Verificar layout do arquivo"),
                new Tuple<string, string, string, string>("5010","Tamanho inválido da terceira linha do POSENTRA","O tamanho deve ser igual à soma dos tamanhos dos campos informados na segunda linha do POSENTRA.",""),
                new Tuple<string, string, string, string>("5011","POSENTRA contém número do cartão - criptograr POSENTRA","Arquivo POSENTRA não pode conter dados de seguranças abertos","Criptografar o POSENTRA conforme seção 4.3 – Criptografia do arquivo POSENTRA"),
                new Tuple<string, string, string, string>("5012","POSENTRA contém vencimento do cartão - criptograr POSENTRA","Arquivo POSENTRA não pode conter dados de seguranças abertos","Criptografar o POSENTRA conforme seção 4.3 – Criptografia do arquivo POSENTRA"),
                new Tuple<string, string, string, string>("5013","POSENTRA contém código de segurança - criptograr POSENTRA","Arquivo POSENTRA não pode conter dados de seguranças abertos","Criptografar o POSENTRA conforme seção 4.3 – Criptografia do arquivo POSENTRA"),
                new Tuple<string, string, string, string>("5014","POSENTRA contém DDD - criptograr POSENTRA","Arquivo POSENTRA não pode conter dados de seguranças abertos","Criptografar o POSENTRA conforme seção 4.3 – Criptografia do arquivo POSENTRA"),
                new Tuple<string, string, string, string>("5015","POSENTRA contém telefone - criptograr POSENTRA","Arquivo POSENTRA não pode conter dados de seguranças abertos","Criptografar o POSENTRA conforme seção 4.3 – Criptografia do arquivo POSENTRA"),
                new Tuple<string, string, string, string>("5100","Arquivo de configuração do CTFClient (confClientCTF.xml) não foi encontrado","Provavelmente o arquivo de configuração do CTFClient não existe ou está em um diretório diferente do CTFClient","Disponibilizar o arquivo de configuração no diretório correto"),
                new Tuple<string, string, string, string>("5101","Erro na abertura do arquivo de configuração do CTFClient (confClientCTF.xml)","",""),
                new Tuple<string, string, string, string>("5102","Erro lendo arquivo de configuração do CTFClient (confClientCTF.xml)","",""),
                new Tuple<string, string, string, string>("5103","Campo “portClient” não encontrado na configuração do CTFClient (confClientCTF.xml)","","Rever arquivo de configuração e incluir o campo “portaClientCTF” com o número da porta de serviço TCP/IP do CTFClient"),
                new Tuple<string, string, string, string>("5104","Erro conectando-se com CTFClient","Erro ao abrir conexão de rede com o serviço CTFClient","O CTFClient pode não estar em execução no momento. Nesse caso, colocar o CTFClient em execução.Verificar se o campo “portaClientCTF” está com o valor correto no arquivo de configuração (confClientCTF.xml). Configurar o valor correto para o parâmetro e reiniciar o CTFClient.Verificar se a rede e protocolo TCP/IP estão configurados de forma correta no computador em questão."),
                new Tuple<string, string, string, string>("5105","Erro comunicando-se com o CTFClient","","Possivelmente, ocorreu um erro fatal durante a comunicação com o CTFClient. Verificar se o serviço ainda está em execução e se a rede está funcionando a contento."),
                new Tuple<string, string, string, string>("5106","Erro no conteúdo do arquivo de configuração CONFIG.INI do CLIENTCTF.EXE","","Deve-se observar no arquivo config.ini a existência e o conteúdo dos campos obrigatórios : ”diretorioWrapper”, “operacoesClientWindows”, “diretorioClientWindows” , “executavelClientWindows” e “porta”"),
                new Tuple<string, string, string, string>("5107","Diretórios indicados no arquivo de configuração config.ini não encontrados","","Criar ou assegurar os diretórios onde residirão o client Windows e o wrapper."),
                new Tuple<string, string, string, string>("5108","Executável do client Windows não encontrado.","","Verificar o nome do client Windows indicado no config.ini."),
                new Tuple<string, string, string, string>("5109","Erro na conversão de formatos entre as versões antiga e nova do POSENTRA e o POSSAIDA","","Verificar a existência e atributos dos arquivos POSENTRA e POSSAIDA, bem como de seus diretórios."),
                new Tuple<string, string, string, string>("5110","Erro para obter o código da operação no arquivo POSENTRA","","Verificar a existência e atributos do arquivo POSENTRA, bem como os 3 primeiros bytes que representam a operação."),
                new Tuple<string, string, string, string>("5120","Erro para obter o delay de resposta da rede","","Verificar a existência e atributos do parâmetro no arquivo CONFIG.INI do ClientCTF"),
                new Tuple<string, string, string, string>("5121","Erro para obter o time out padrão de resposta da transação","","Verificar a existência e atributos do parâmetro no arquivo CONFIG.INI do ClientCTF"),
                new Tuple<string, string, string, string>("5122","Erro para obter o número de vias de comprovantes","","Verificar a existência e atributos do parâmetro no arquivo CONFIG.INI do ClientCTF"),
                new Tuple<string, string, string, string>("5123","Erro para obter o tipo do pinpad","","Verificar a existência e atributos do parâmetro no arquivo CONFIG.INI do ClientCTF"),
                new Tuple<string, string, string, string>("5126","Erro para obter a lista de endereços IPs","","Verificar a existência e atributos do parâmetro no arquivo CONFIG.INI do ClientCTF"),
                new Tuple<string, string, string, string>("5127","Erro para obter o nome do teclado","","Verificar a existência e atributos do parâmetro no arquivo CONFIG.INI do ClientCTF"),
                new Tuple<string, string, string, string>("5128","Erro para obter o flag de transações digitadas","","Verificar a existência e atributos do parâmetro no arquivo CONFIG.INI do ClientCTF"),
                new Tuple<string, string, string, string>("5129","Erro para obter os valores das teclas especiais","Para os Client's não ficarem disconexos","Verificar a existência e atributos do parâmetro no arquivo CONFIG.INI do ClientCTF"),
                new Tuple<string, string, string, string>("5130","Erro para obter o nome do display","","Verificar a existência e atributos do parâmetro no arquivo CONFIG.INI do ClientCTF"),
                new Tuple<string, string, string, string>("5131","Leitura de cartão desabilitada","","Verificar a configuração do tipo do pinpad e a habilitação de transações digitadas do ClientCTF"),
                new Tuple<string, string, string, string>("5132","Erro no parâmetro flag stand alone","O parâmetro flag stand alone possui valor inválido","Rever o parâmetro flag stand alone do arquivo de configuração (valor default = ‘0’: integração via arquivo)"),
                new Tuple<string, string, string, string>("5133","Erro no parâmetro flag criptografia do POSENTRA","O parâmetro flag criptografia do POSENTRA possui valor inválido","Rever o parâmetro flag criptografia do POSENTRA do arquivo de configuração (valor default = ‘0’: não criptografado)"),
                new Tuple<string, string, string, string>("5200","Erro de timeout. Erro de conexão socket com a AC.","",""),
                new Tuple<string, string, string, string>("5220","Erro não tratado pela camada de integração com o CTFClient","",""),
                new Tuple<string, string, string, string>("5300","Valor não informado","",""),
                new Tuple<string, string, string, string>("5301","Cartão inválido","",""),
                new Tuple<string, string, string, string>("5302","Cartão vencido","",""),
                new Tuple<string, string, string, string>("5303","Data de vencimento inválida","",""),
                new Tuple<string, string, string, string>("5304","Código de segurança inválido","",""),
                new Tuple<string, string, string, string>("5305","Taxa de serviço excede limite","",""),
                new Tuple<string, string, string, string>("5306","Operação não permitida","",""),
                new Tuple<string, string, string, string>("5307","Dados inválidos","",""),
                new Tuple<string, string, string, string>("5308","Valor mínimo da parcela","",""),
                new Tuple<string, string, string, string>("5309","Número de parcelas inválido","",""),
                new Tuple<string, string, string, string>("5310","Número de parcelas excede limite","",""),
                new Tuple<string, string, string, string>("5311","Valor da entrada maior ou igual ao valor da transação","",""),
                new Tuple<string, string, string, string>("5312","Valor da parcela inválido","",""),
                new Tuple<string, string, string, string>("5313","Data inválida","",""),
                new Tuple<string, string, string, string>("5314","Prazo excede limite","",""),
                new Tuple<string, string, string, string>("5315","Transação inválida para o tipo de garantia","",""),
                new Tuple<string, string, string, string>("5316","NSU inválido","",""),
                new Tuple<string, string, string, string>("5317","Operação cancelada pelo usuário","",""),
                new Tuple<string, string, string, string>("5318","Documento inválido (CPF ou CNPJ)","",""),
                new Tuple<string, string, string, string>("5319","Valor do documento inválido","",""),
                new Tuple<string, string, string, string>("5320","Número do plano inválido","",""),
                new Tuple<string, string, string, string>("5321","Número do ciclo inválido","",""),
                new Tuple<string, string, string, string>("5322","Número do item inválido","",""),
                new Tuple<string, string, string, string>("5323","Número da transação inválido","",""),
                new Tuple<string, string, string, string>("5324","Data AC não informada","",""),
                new Tuple<string, string, string, string>("5325","Versão AC não informada","",""),
                new Tuple<string, string, string, string>("5326","Versão AC difere da versão configurada","",""),
                new Tuple<string, string, string, string>("5327","PIN-Pad desconectado","",""),
                new Tuple<string, string, string, string>("5328","Erro na captura de dados do PIN-Pad","",""),
                new Tuple<string, string, string, string>("5329","Erro na captura de dados do CHIP","",""),
                new Tuple<string, string, string, string>("5330","Fluxo não encontrado","",""),
                new Tuple<string, string, string, string>("5331","Erro de processamento do CTFClient","","CTFClient não conseguiu recuperar os parâmetros do arquivos de configuração. Rever a configuração do CTFClient.,Erro interno de processamento da transação. Reinstalar o CTFClient."),
                new Tuple<string, string, string, string>("5332","Captura do valor da entrada não habilitada","",""),
                new Tuple<string, string, string, string>("5333","Captura do valor da parcela não habilitada","",""),
                new Tuple<string, string, string, string>("5334","Data menor que o mínimo","",""),
                new Tuple<string, string, string, string>("5335","Captura da data da 1ª parcela não habilitada","",""),
                new Tuple<string, string, string, string>("5336","Captura do valor do saque não habilitada","",""),
                new Tuple<string, string, string, string>("5337","Byte do POSENTRA não tratado na integração","","Rever o mapa de bytes e a terceira linha do POSENTRA"),
                new Tuple<string, string, string, string>("5338","Erro na leitura do código da operação da terceira linha","","Rever a terceira linha do POSENTRA"),
                new Tuple<string, string, string, string>("5339","Erro na leitura do número do documento da terceira linha","","Rever a terceira linha do POSENTRA"),
                new Tuple<string, string, string, string>("5340","Erro na leitura do valor da transação","","Rever a terceira linha do POSENTRA"),
                new Tuple<string, string, string, string>("5341","Erro na leitura do número do cartão","","Rever a terceira linha do POSENTRA"),
                new Tuple<string, string, string, string>("5342","Erro na leitura do campo info","","Rever a terceira linha do POSENTRA"),
                new Tuple<string, string, string, string>("5343","Erro na leitura timestamp","","Rever a terceira linha do POSENTRA"),
                new Tuple<string, string, string, string>("5344","Erro na leitura da senha","","Rever a terceira linha do POSENTRA"),
                new Tuple<string, string, string, string>("5345","Erro na leitura do número do parcelas","","Rever a terceira linha do POSENTRA"),
                new Tuple<string, string, string, string>("5346","Erro na leitura do vencimento do cartão","","Rever a terceira linha do POSENTRA"),
                new Tuple<string, string, string, string>("5347","Erro na leitura da data de referência","","Rever a terceira linha do POSENTRA"),
                new Tuple<string, string, string, string>("5348","Erro na leitura do valor de entrada","","Rever a terceira linha do POSENTRA"),
                new Tuple<string, string, string, string>("5349","Erro na leitura NSU CTF","","Rever a terceira linha do POSENTRA"),
                new Tuple<string, string, string, string>("5350","Erro na leitura do valor de parcela","","Rever a terceira linha do POSENTRA"),
                new Tuple<string, string, string, string>("5351","Erro na leitura do bit 62","","Rever a terceira linha do POSENTRA"),
                new Tuple<string, string, string, string>("5352","Erro na leitura do código de segurança","","Rever a terceira linha do POSENTRA"),
                new Tuple<string, string, string, string>("5353","Erro na leitura do valor de saque","","Rever a terceira linha do POSENTRA"),
                new Tuple<string, string, string, string>("5354","Erro na leitura da garantia do pré-datado","","Rever a terceira linha do POSENTRA"),
                new Tuple<string, string, string, string>("5355","Erro na leitura do nome da AC","","Rever a terceira linha do POSENTRA"),
                new Tuple<string, string, string, string>("5356","Erro na leitura do valor do desconto","","Rever a terceira linha do POSENTRA"),
                new Tuple<string, string, string, string>("5357","Erro na leitura do valor do acréscimo","","Rever a terceira linha do POSENTRA"),
                new Tuple<string, string, string, string>("5358","Pinpad sem api compartilhada","","O pinpad instalado não possui Api compartilhada. O pinpad deve ser atualizado ou trocado."),
                new Tuple<string, string, string, string>("5359","Erro na leitura da forma de pagamento do pagamento de contas","Parâmetro inválido na forma de pagamento","Rever a terceira linha do POSENTRA"),
                new Tuple<string, string, string, string>("5360","Erro na leitura da forma de entrada do código de barras do pagamento de contas","Parâmetro inválido na forma de entrada","Rever a terceira linha do POSENTRA"),
                new Tuple<string, string, string, string>("5361","Erro na leitura no tipo do documento","Parâmetro inválido","Rever a terceira linha do POSENTRA"),
                new Tuple<string, string, string, string>("5362","Captura do número de ciclos não habilitada","",""),
                new Tuple<string, string, string, string>("5363","Captura do código de pré-autorização não habilitada","",""),
                new Tuple<string, string, string, string>("5364","Data de emissão do cartão inválida","",""),
                new Tuple<string, string, string, string>("5365","Timestamp do POSENTRA não coincide com o timestamp do CTFClient","","Rever a integração com o envio de timestamp."),
                new Tuple<string, string, string, string>("5366","O tipo de financiamento informado não é coerente com o número de parcelas","","Verifique o tipo de financiamento informado, que não condiz com a quantidade de parcelas"),
                new Tuple<string, string, string, string>("5367","NSU Inválido","NSU inválido ou transação liberada por timeout","Refazer a transação e-Commerce"),
                new Tuple<string, string, string, string>("5368","Não existe terminal disponível","Estouro do número de terminais configurados para e-Commerce","Refazer a transação e-Commerce.Aumentar o número de terminais configurados para e-Commerce."),
                new Tuple<string, string, string, string>("5369","Código identificador da multitransação inválido","Identificador da multitransação com formato inválido","Corrigir o subcampo 75 – Código multitransação no POSENTRA"),
                new Tuple<string, string, string, string>("5370","Operadora de telefonia inválida","","Rever a terceira linha do POSENTRA"),
                new Tuple<string, string, string, string>("5371","DDD ou Telefone inválido","","Rever a terceira linha do POSENTRA"),
                new Tuple<string, string, string, string>("5372","A transação não está no log","","Foi tentado cancelar uma transação que não está no Log do concentrador TEF, portanto ela não poderá ser cancelada."),
                new Tuple<string, string, string, string>("5373","Valor de cancelamento inválido","O valor é maior que o valor permitido para cancelamento","Corrigir o valor do cancelamento."),
                new Tuple<string, string, string, string>("5374","Valor de cancelamento inválido","O valor do cancelamento é maior que o valor da transação original","Corrigir o valor do cancelamento."),
                new Tuple<string, string, string, string>("5375","Valor de cancelamento inválido","O valor é maior que o percentual para cancelamento","Corrigir o valor do cancelamento."),
                new Tuple<string, string, string, string>("5376","Valor de cancelamento inválido","O valor do cancelamento somado ao valor já cancelado é maior que o percentual para cancelamento","Corrigir o valor do cancelamento."),
                new Tuple<string, string, string, string>("5377","Pagamento com saldo do voucher não autorizado","O valor do venda com cartão de Voucher não teve saldo suficiente para pagamento total e o saldo do cartão não foi autorizado para pagamento parcial.","Utilizar outra forma de pagamento."),
                new Tuple<string, string, string, string>("5378","Número da transação inválido","A seqüência do número da transação é inválida","Corrigir o número da transação informado no subcampo 33 do POSENTRA."),
                new Tuple<string, string, string, string>("5379","Nenhuma modalidade de pagamento habilitada","Nenhuma modalidade de pagamento habilitada","Verificar configuração no CTF"),
                new Tuple<string, string, string, string>("5380","Dado capturado no pinpad não foi confirmado pelo usuário,Usuário não pressionou a tecla “VERDE” no pinpad. Sendo assim, a informação apresentada não foi confirmada","",""),
                new Tuple<string, string, string, string>("2001","Erro de abertura do arquivo de cupom.","Erro de criação do arquivo CUPOMCTF.*.Verificar as permissões do usuário para criação de arquivos e a disponibilidade do Sistema Operacional (disco cheio, etc).",""),
                new Tuple<string, string, string, string>("2011","Erro de abertura do arquivo C_M_O_S.TEF.","",""),
                new Tuple<string, string, string, string>("2012","Erro de leitura do arquivo C_M_O_S.TEF.","Verificar se os arquivos do diretório, onde está o ClientCTF, foram apagados ou se não estão acessíveis.",""),
                new Tuple<string, string, string, string>("2021","Erro de abertura do arquivo TRANSAC.TEF.","Verificar se os arquivos do diretório, onde está o ClientCTF, foram apagados ou se não estão acessíveis.",""),
                new Tuple<string, string, string, string>("2022","Erro de busca do arquivo TRANSAC.TEF.","Verificar se os arquivos do diretório, onde está o ClientCTF, foram apagados ou se não estão acessíveis.",""),
                new Tuple<string, string, string, string>("2023","Erro de leitura do arquivo TRANSAC.TEF.","Verificar se os arquivos do diretório, onde está o ClientCTF, foram apagados ou se não estão acessíveis.",""),
                new Tuple<string, string, string, string>("2031","Erro de abertura do arquivo C_M_O_S.TEF.","Verificar se os arquivos do diretório, onde está o ClientCTF, foram apagados ou se não estão acessíveis.",""),
                new Tuple<string, string, string, string>("2032","Erro de gravação do arquivo C_M_O_S.TEF.","Verificar se os arquivos do diretório, onde está o ClientCTF, foram apagados ou se não estão acessíveis.",""),
                new Tuple<string, string, string, string>("2041","Erro de abertura do arquivo TRANSAC.TEF.","Verificar se os arquivos do diretório, onde está o ClientCTF, foram apagados ou se não estão acessíveis.",""),
                new Tuple<string, string, string, string>("2042","Erro de busca do arquivo TRANSAC.TEF.","Verificar se os arquivos do diretório, onde está o ClientCTF, foram apagados ou se não estão acessíveis.",""),
                new Tuple<string, string, string, string>("2043","Erro de gravação do arquivo TRANSAC.TEF.","Verificar se os arquivos do diretório, onde está o ClientCTF, foram apagados ou se não estão acessíveis.",""),
                new Tuple<string, string, string, string>("2040","Tamanho do buffer recebido do CTF maior que o esperado.","Verificar se a mensagem recebida do CTF possui mais que 4000 bytes.",""),
                new Tuple<string, string, string, string>("1004","Erro na inicialização da Camada de comunicação.","Verificar permissões de acesso aos recursos do Sistema Operacional (erro de acesso arquivo INTERNET.TEF).",""),
                new Tuple<string, string, string, string>("1005","Camada de rede não inicializada.","Camada de rede não inicializada, ao enviar a mensagem para o CTF:\uF0B7 verificar ser a transação está sendo executada do mesmo diretório;\uF0B7 se foi executado o comando “02 – Início TEF”;\uF0B7 Verificar permissões de acesso aos recursos do Sistema Operacional (erro de acesso arquivo INTERNET.TEF).",""),
                new Tuple<string, string, string, string>("1006","Camada de rede não inicializada.","Camada de rede não inicializada, ao tratar a mensagem de resposta do CTF:,\uF0B7 Verificar se foi executado o comando “02 – Início TEF”;\uF0B7 Verificar permissões de acesso aos recursos do Sistema Operacional (erro de acesso arquivo INTERNET.TEF).",""),
                new Tuple<string, string, string, string>("1007","Camada de rede não inicializada.","Camada de rede não inicializada, ao enviar a confirmação ao CTF:\uF0B7 Verificar se foi executado o comando “02 – Início TEF”;\uF0B7 Verificar permissões de acesso aos recursos do Sistema Operacional (erro de acesso arquivo INTERNET.TEF).",""),
                new Tuple<string, string, string, string>("1002","Erro de acesso ao arquivo INTERNET.TEF","\uF0B7 verificar ser a transação está sendo executada do mesmo diretório;\uF0B7 se foi executado o comando “02 – Início TEF”;,Verificar permissões de acesso aos recursos do Sistema Operacional (erro de acesso arquivo INTERNET.TEF).",""),
                new Tuple<string, string, string, string>("1003","Erro de acesso ao arquivo INTERNET.TEF","\uF0B7 verificar ser a transação está sendo executada do mesmo diretório;\uF0B7 se foi executado o comando “02 – Início TEF”;,Verificar permissões de acesso aos recursos do Sistema Operacional (erro de acesso arquivo INTERNET.TEF).",""),
                new Tuple<string, string, string, string>("0200","Parâmetros inválidos.","",""),
                new Tuple<string, string, string, string>("0201","Não conseguiu abrir o canal de comunicação.","",""),
                new Tuple<string, string, string, string>("0202","Não conseguiu resolver o endereço do CTF.","Verificar a configuração do arquivo Hosts ou do DNS.",""),
                new Tuple<string, string, string, string>("0203","Erro no envio da mensagem.","",""),
                new Tuple<string, string, string, string>("0204","Mensagem enviada de tamanho diferente do esperado.","",""),
                new Tuple<string, string, string, string>("0205","Endereço IP já está em uso.","",""),
                new Tuple<string, string, string, string>("0206","Erro ao receber a mensagem.","",""),
                new Tuple<string, string, string, string>("0001","Timeout.","",""),
                new Tuple<string, string, string, string>("0208","Erro receber a mensagem.","",""),
                new Tuple<string, string, string, string>("0209","Erro receber a mensagem.","",""),
                new Tuple<string, string, string, string>("9001","Ocorreu um erro na impressão.","","")
            };

        #endregion error codes

        #region PrintCommands

        /// <summary>
        /// These sub-field ids are checked against the first four characters of num_sc. For a
        /// match, ResumeTransaction treats the payload as receipt text, stores it as Cupom or
        /// Cupom2Via, raises PrintingRequestReceived and then blocks until the print is confirmed.
        /// </summary>
        public static readonly string[] PrintCommands = new[] { "7302", "7303", "7304", "7305" };
        #endregion

        #region MessageCommands
        /// <summary>
        /// For these sub-field ids, ResumeTransaction raises MessageRequestReceived. If the payload
        /// contains "-EV", it ends the transaction as Error instead and skips the event.
        /// </summary>
        public static readonly string[] MessageCommands = new[] { "7385" };
        #endregion

        #region SubCommand

        /// <summary>
        /// LookupErrorCode's value 7300 equals the sub-field id that ResumeTransaction compares as
        /// the string "7300" to detect an error ending.
        /// </summary>
        public enum SubCommand
        {
            CTFAuthorizerCode = 7011,
            LookupErrorCode = 7300
        }

        #endregion SubCommand

        #region GetMessageForReturnCode

        /// <summary>
        /// Translates a status string from a CTFClientDll call, such as InitClient's return value
        /// or Transaction.Result, into text. "99" yields its table entry, while an absent key such
        /// as "94" yields the generic unknown-error text. A null code makes Dictionary.ContainsKey
        /// throw ArgumentNullException.
        /// </summary>
        public string GetMessageForReturnCode(string returnCode)
        {
            if (returnMessages.ContainsKey(returnCode))
            {
                return returnMessages[returnCode];
            }
            // The fallback for codes outside the table carries no code, unlike
            // GetMessageForErrorCode's fallback, which appends it.
            return "Ocorreu um erro desconhecido";
        }
        #endregion GetMessageForReturnCode

        #region GetMessageForErrorCode

        /// <summary>
        /// Builds multi-line text from ErrorCodes: the message line first, then the detail and
        /// remedy lines when they are non-empty. For "5300" only the message line comes out,
        /// because its other two fields are empty. An unknown code returns the fallback with the
        /// code appended, and a null code also reaches the fallback because Equals(null) is false.
        /// </summary>
        public string GetMessageForErrorCode(string errorCode)
        {
            // string.Equals is ordinal and case-sensitive, and every stored code is digits only,
            // so only an exact string match counts.
            var tuple = ErrorCodes.FirstOrDefault(x => x.Item1.Equals(errorCode));
            if (tuple != null)
            {
                var sb = new StringBuilder();
                sb.AppendLine(tuple.Item2);
                if (!string.IsNullOrEmpty(tuple.Item3))
                    sb.AppendLine(tuple.Item3);
                if (!string.IsNullOrEmpty(tuple.Item4))
                    sb.AppendLine(tuple.Item4);
                // AppendLine ends every line with Environment.NewLine, so the returned text always
                // ends with a line break that callers may want to trim.
                return sb.ToString();
            }
            
            return "Ocorreu um erro deconhecido: " + errorCode;
        }
        #endregion GetMessageForErrorCode

        #region InitClient

        /// <summary>
        /// Inicia os serviços TEF - camada de aplicação e de comunicação com o servidor.
        /// </summary>
        public string InitClient()
        {
            // The buffer is pre-filled with "00" and read back after the call, so the returned
            // string is whatever code iniciaClientCTF leaves in it. If the call leaves it
            // untouched, the result stays "00". The capacity of 2 is only the initial size of a
            // StringBuilder.
            var status = new StringBuilder(2);
            status.Append("00");
            // The terminal identity joins three zero-padded config fields. For example, Company
            // "12", Shop "3" and POS "7" give "00012" + "0003" + "007" = "000120003007", which is
            // twelve characters. PadLeft never truncates, so a longer config value lengthens the
            // field instead.
            var empresa = GlobalVars.GlobalAuttarConfig.Company.PadLeft(5, '0');
            var loja = GlobalVars.GlobalAuttarConfig.Shop.PadLeft(4, '0');
            var pdv = GlobalVars.GlobalAuttarConfig.POS.PadLeft(3, '0');
            var identTerminal = empresa + loja + pdv;
            // These are fixed literals padded with spaces, so aplicacao is ten characters and data
            // is twenty, while versao becomes "01".
            var aplicacao = "2017".PadRight(10);
            var data = "XD".PadRight(20);
            var versao = "1".PadLeft(2, '0');
            // The connection field is the configured IP space-padded to 15, the port zero-padded
            // to 5 (port "8080" becomes "08080") and "TCP" plus one space. That makes 24
            // characters when the IP and port fit their widths.
            var listaIps = GlobalVars.GlobalAuttarConfig.IP.PadRight(15) + GlobalVars.GlobalAuttarConfig.Port.PadLeft(5, '0') + "TCP".PadRight(4);


            // These four values are sent as fixed literals. Codes "24" to "26" in returnMessages
            // report invalid values for the criptografia, log and interativo parameters.
            var criptografia = "0";
            var log = "1";
            var interativo = "0";
            var parametros = "[]";

            // The call's own return value is ignored, so the outcome is read only from the status
            // buffer.
            CTFClientDll.iniciaClientCTF(status, identTerminal, aplicacao, data, versao, listaIps, criptografia, log, interativo, parametros);

            // "00" is the success entry in returnMessages, and any other code can be passed to
            // GetMessageForReturnCode for text.
            return status.ToString();
        }
        #endregion InitClient

        #region InitTransaction

        /// <summary>
        /// Inicia uma transação financeira.
        /// </summary>
        public Transaction InitTransaction(Transaction transaction)
        {
            // This uses the same status-buffer convention as InitClient: it is pre-filled with
            // "00" and read back after iniciaTransacaoCTF.
            var status = new StringBuilder(2);
            status.Append("00");

            // Any Operation other than Credit, Debit, ReprintLast and Cancel is sent as the credit
            // code 112 by GetOperationId.
            var operacao = GetOperationId(transaction.Operation);
            // The amount is converted to cents, and the int cast drops any fraction of a cent. For
            // example, 15.50 gives 1550 and strValor becomes "000000001550", twelve digits.
            var valor = (int) (transaction.Amount*100);
            // numDoc carries the operation code as three digits: Debit 101 gives "101" and
            // ReprintLast 12 gives "012".
            var numDoc = operacao.ToString().PadLeft(3, '0');
            var strValor = valor.ToString().PadLeft(12, '0');
            // documento is the invoice identification space-padded to 20 characters. A null
            // InvoiceIdentification throws NullReferenceException here, before any library call is
            // made.
            var documento = transaction.InvoiceIdentification.PadRight(20);
            // The date is eight digits, year then month then day. EndTransaction formats
            // SessionDate the same way, so both calls send matching data_cli values for an
            // unchanged transaction.
            var data = transaction.SessionDate.ToString("yyyyMMdd");
            // The transaction number is padded to at least two digits: 5 becomes "05", while 123
            // stays "123".
            var numTrans = transaction.Number.ToString().PadLeft(2, '0');
            

            // Each field is logged wrapped in quotes so padding spaces are visible. The labels are
            // the library's parameter names, so numDoc is printed as operacao and documento as
            // num_doc, matching their positions in the call below.
            if (GlobalVars.LogTEF)
            {
                Log.Write("operacao: \"" + numDoc + "\"");
                Log.Write("valor: \"" + strValor + "\"");
                Log.Write("num_doc: \"" + documento + "\"");
                Log.Write("data_cli: \"" + data + "\"");
                Log.Write("num_trans: \"" + numTrans + "\"");
                Log.Write("==============================================");
            }

            // The arguments fill the library parameters operacao, valor, num_doc, data_cli and
            // num_trans, in that order.
            CTFClientDll.iniciaTransacaoCTF(status, numDoc, strValor, documento, data, numTrans);

            // Result keeps the status buffer. Status moves to Initialized only on "00"; otherwise
            // it keeps whatever value the caller passed in.
            transaction.Result = status;

            if (transaction.Result.ToString().Equals("00"))
                transaction.Status = TransactionStatus.Initialized;

            // The snapshot is written whatever the status code is, and it overwrites any earlier
            // file. File.WriteAllText throws on I/O failure, and that exception would leave this
            // method after the library call has already run.
            var serializedTransaction = JsonConvert.SerializeObject(transaction);
            System.IO.File.WriteAllText(FailedTransactionFilePath, serializedTransaction);

            // The method returns the same object it received, now carrying Result and possibly
            // Status Initialized.
            return transaction;
        }

        #endregion InitTransaction

        #region ResumeTransaction

        /// <summary>
        /// Volta a negociar a transação com a TEF e devolve para a aplicação o status de OK do contato.
        /// </summary>
        public Transaction ResumeTransaction(Transaction transaction)
        {
            // These buffers are handed to continuaTransacaoCTF and read back after each call:
            // comando, num_sc (the sub-field id, read as its first four characters), p_sc (the
            // payload, with capacity 99000), tam_sc and aux. The same objects are reused on every
            // iteration, so each read sees the latest call's output.
            var status = new StringBuilder(2);
            var comando = new StringBuilder(2);
            var numSc = new StringBuilder(4);
            var pSc = new StringBuilder(99000);
            var tamSc = new StringBuilder(5);
            var aux = new StringBuilder(1);

            // Both status and comando start at "00". Code "15" in returnMessages says comando must
            // be "00" on the first call.
            status.Append("00");
            comando.Append("00");

            // Ongoing is the marker checked after the loop. Only the branches that set Error keep
            // the transaction from becoming Successful.
            transaction.Status = TransactionStatus.Ongoing;
            // PendingData is created only when it is absent, so values from an earlier call on the
            // same object remain until the loop overwrites them.
            if (transaction.PendingData == null)
                transaction.PendingData = new PendingTransactionData();
		
            // The first call's outputs stay in the same buffers and are handed back as inputs to
            // the first call inside the loop. Here they are only logged, and sub-field handling
            // starts with the responses inside the loop.
            CTFClientDll.continuaTransacaoCTF(status, comando, numSc, pSc, tamSc, aux);

            if(status.ToString().Equals("99"))
            {
                if (GlobalVars.LogTEF)
                {
                    Log.Write("comando: " + comando.ToString());
                    Log.Write("num_sc: " + numSc.ToString(0, 4));
                    Log.Write("p_sc: " + pSc.ToString());
                    Log.Write("tam_sc: " + tamSc.ToString());
                    Log.Write("aux: " + aux.ToString());
                    Log.Write("==============================================");
                }
            }

            // The loop runs while the library answers "99", which returnMessages describes as a
            // command for the application to carry out and answer on the next continuaTransacaoCTF
            // call. Any other status, success or error, ends it, and the branches below can also
            // break out early.
            while (status.ToString().Equals("99"))
            {
                // Each call gets the same buffer objects back, still holding the previous call's
                // outputs.
                CTFClientDll.continuaTransacaoCTF(status, comando, numSc, pSc, tamSc, aux);

                // When LogTEF is on, every response is logged, with num_sc cut to its first four
                // characters.
                if (GlobalVars.LogTEF)
                {
                    Log.Write("comando: " + comando.ToString());
                    Log.Write("num_sc: " + numSc.ToString(0,4));
                    Log.Write("p_sc: " + pSc.ToString());
                    Log.Write("tam_sc: " + tamSc.ToString());
                    Log.Write("aux: " + aux.ToString());
                    Log.Write("==============================================");
                }

                // PendingData is refreshed on every pass so that event handlers see the current
                // command, sub-field id, payload and aux field. tam_sc is not stored.
                transaction.PendingData.Command = comando;
                transaction.PendingData.SubFieldId = numSc;
                transaction.PendingData.SubFieldData = pSc;
                transaction.PendingData.AuxField = aux;

                //Retornar do método apenas quando receber 7300 e o código de erro for diferente de 0000 (indica que a transação encerrou com erro)
                if (numSc.ToString(0,4).ToString().Equals("7300") && !pSc.ToString().Equals("0000"))
                {
                    // The comparison is exact, so a payload of "0000" followed by any other
                    // characters also counts as an error ending.
                    transaction.Status = TransactionStatus.Error;
                    break;
                }

                //Recupera o código da autorização aprovação, para poder reimprimir o cupom TEF direto.
                if (numSc.ToString(0, 4).ToString().Equals("7095"))
                {
                    // Only the first six payload characters are kept, and a later 7095 sub-field
                    // in the same transaction overwrites them.
                    transaction.TransactionApprovedCode = pSc.ToString(0,6);
                }
                //Recupera o código de autorização aprovação da AC (CTF).
                if (numSc.ToString(0, 4).ToString().Equals("7031"))
                {
                    // This applies the same six-character extraction, into NSUCTF, for sub-field
                    // 7031.
                    transaction.NSUCTF = pSc.ToString(0, 6);
                }

                //Mensagens que contêm "-EV" significam erros.
                if (MessageCommands.Contains(numSc.ToString(0, 4)))
                {
                    // This check runs before the event is raised, so handlers never see a message
                    // whose payload contains "-EV". string.Contains compares ordinally, so case
                    // must match.
                    if (pSc.ToString().Contains("-EV"))
                    {
                        transaction.Status = TransactionStatus.Error;
                        break;
                    }

                    // Handlers read the message text from args.Transaction.PendingData. The event
                    // runs synchronously on this thread, so the loop resumes only after every
                    // handler returns.
                    OnMessageRequestReceived(this, new ResponseArgs { Transaction = transaction });
                }

                if (PrintCommands.Contains(numSc.ToString(0, 4)))
                {
                    // Every backslash in the payload becomes a newline, so a payload like
                    // LINE1\LINE2 becomes two lines.
                    string cupom = transaction.PendingData.SubFieldData.ToString();
                    cupom = cupom.Replace('\\', '\n');
                    // The first receipt fills Cupom and the second fills Cupom2Via. A third or
                    // later receipt is stored in neither, yet it still raises
                    // PrintingRequestReceived, with its text left in PendingData.SubFieldData.
                    if (string.IsNullOrEmpty(transaction.Cupom))
                        transaction.Cupom = cupom;
                    else if (string.IsNullOrEmpty(transaction.Cupom2Via))
                        transaction.Cupom2Via = cupom;
                    // The flag is set before raising the event, so a handler that calls
                    // ConfirmPrintSuccess or ConfirmPrintFailure synchronously inside the event is
                    // not overwritten afterwards.
                    TEFGeneric.PrintingStatus = TEFGeneric.PrintingFlags.Printing;
                    OnPrintingRequestReceived(this, new ResponseArgs { Transaction = transaction });
                }

                // The loop polls every 100 ms until a handler or another thread changes
                // PrintingStatus, with no timeout, so a print subscriber must eventually confirm
                // success or failure. On passes with no print request the flag is not Printing and
                // the loop is skipped.
                while (TEFGeneric.PrintingStatus == TEFGeneric.PrintingFlags.Printing)
                {
                    Thread.Sleep(100);
                }

                // This extra step runs only when IniFile.ConfirmTEFPrinting is on, a second
                // receipt copy exists and the flag reads Success. It raises MessageRequestReceived
                // with "9002" as the payload, then sets Checking so that the next wait needs
                // another confirmation.
                if (!string.IsNullOrEmpty(transaction.Cupom2Via) && IniFile.ConfirmTEFPrinting)
                {
                    if (TEFGeneric.PrintingStatus == TEFGeneric.PrintingFlags.Success)
                    {
                        // A new StringBuilder replaces SubFieldData, so handlers of the "9002"
                        // message no longer see the receipt text in PendingData.
                        transaction.PendingData.SubFieldData = new StringBuilder();
                        transaction.PendingData.SubFieldData.Append("9002");
                        OnMessageRequestReceived(this, new ResponseArgs { Transaction = transaction });
                        TEFGeneric.PrintingStatus = TEFGeneric.PrintingFlags.Checking;
                    }
                }

                // This is the second wait, with the same 100 ms polling, and it lasts until
                // ConfirmPrintSuccess or ConfirmPrintFailure replaces Checking.
                while (TEFGeneric.PrintingStatus == TEFGeneric.PrintingFlags.Checking)
                {
                    Thread.Sleep(100);
                }

                // A failure from either wait lands here. The flag is reset so the next print
                // starts from NotPrinting, SubFieldData carries "9001" (the ErrorCodes entry for a
                // print error) and the loop stops with Status Error.
                if (TEFGeneric.PrintingStatus == TEFGeneric.PrintingFlags.Failed)
                {
                    TEFGeneric.PrintingStatus = TEFGeneric.PrintingFlags.NotPrinting;
                    transaction.PendingData.SubFieldData = new StringBuilder();
                    transaction.PendingData.SubFieldData.Append("9001");
                    transaction.Status = TransactionStatus.Error;
                    break;
                }

                // Success is reset so that the next pass's print handling starts from a neutral
                // flag. Any other value, such as NotPrinting when nothing printed, is left as it
                // is.
                if(TEFGeneric.PrintingStatus == TEFGeneric.PrintingFlags.Success)
                    TEFGeneric.PrintingStatus = TEFGeneric.PrintingFlags.NotPrinting;

            }

            // Only Ongoing becomes Successful, so an Error set by any break above survives.
            if (transaction.Status == TransactionStatus.Ongoing)
                transaction.Status = TransactionStatus.Successful;

            // Result holds the status buffer from the last library call, which callers can pass to
            // GetMessageForReturnCode.
            transaction.Result = status;

            return transaction;
        }
        #endregion ResumeTransaction

        #region EndTransaction

        /// <summary>
        /// Finaliza a transação junto ao TEF e devolve status de OK.
        /// </summary>
        public Transaction EndTransaction(Transaction transaction)
        {
            // This is the same "00"-prefilled status buffer, read back after finalizaTransacaoCTF.
            var status = new StringBuilder(2);
            status.Append("00");

            // confirmar is "1" only for a Successful transaction; Error, Ongoing and Initialized
            // all send "0". Code "20" in returnMessages lists "0" and "1" as the only valid
            // values.
            var confirmacao = 0;
            if(transaction.Status == TransactionStatus.Successful)
                confirmacao = 1;

            var confirmar = confirmacao.ToString();
            var data = transaction.SessionDate.ToString("yyyyMMdd");
            // data_cli and num_trans are formatted exactly as in InitTransaction, so an unchanged
            // transaction object is identified by the same values at both ends.
            var numTrans = transaction.Number.ToString().PadLeft(2, '0');

            if (GlobalVars.LogTEF)
            {
                Log.Write("confirmar: \"" + confirmar + "\"");
                Log.Write("data_cli: \"" + data + "\"");
                Log.Write("num_trans: \"" + numTrans + "\"");
                Log.Write("==============================================");
            }

            // The argument order is confirmar, num_trans, data_cli, which differs from
            // InitTransaction, where the date goes before the number.
            CTFClientDll.finalizaTransacaoCTF(status, confirmar, numTrans, data);

            transaction.Result = status;

            // Both "00" and "13" leave Status unchanged, and any other code marks Error. A
            // Successful transaction whose finalisation returns "56" therefore ends as Error even
            // though confirmar "1" was sent.
            var resStatus = status.ToString();
            if (!resStatus.Equals("00") && !resStatus.Equals("13"))
            {
                transaction.Status = TransactionStatus.Error;
            }

            // The snapshot is removed whatever the outcome above. A failed delete is logged and
            // swallowed, so the transaction is still returned.
            if (System.IO.File.Exists(FailedTransactionFilePath))
            {
                try
                {
                    System.IO.File.Delete(FailedTransactionFilePath);
                }
                catch (Exception exc)
                {
                    Log.Write(exc);
                }
            }

            return transaction;
        }
        #endregion EndTransaction

        #region MessageRequestReceived

        /// <summary>
        /// Raised synchronously from ResumeTransaction for message sub-fields and for the "9002"
        /// confirmation step. args.Transaction is the live object the loop keeps updating.
        /// </summary>
        public event EventHandler<ResponseArgs> MessageRequestReceived;

        private void OnMessageRequestReceived(object sender, ResponseArgs args)
        {
            // The delegate is copied to a local first, so an unsubscribe on another thread between
            // the null check and the call cannot cause a NullReferenceException.
            var handler = MessageRequestReceived;
            if (handler != null) handler(sender, args);
        }
        #endregion MessageRequestReceived

        #region PrintingRequestReceived

        /// <summary>
        /// Raised from ResumeTransaction when a receipt arrives. A subscriber must eventually call
        /// ConfirmPrintSuccess or ConfirmPrintFailure on any instance, because the loop polls the
        /// static TEFGeneric.PrintingStatus until that happens.
        /// </summary>
        public event EventHandler<ResponseArgs> PrintingRequestReceived;

        private void OnPrintingRequestReceived(object sender, ResponseArgs args)
        {
            // This uses the same local-copy pattern as OnMessageRequestReceived. With no
            // subscriber, the Printing flag set just before stays set until other code confirms.
            var handler = PrintingRequestReceived;
            if (handler != null) handler(sender, args);
        }
        #endregion PrintingRequestReceived

        #region enum StartTransactionOperation

        /// <summary>
        /// These operation codes are sent as three-digit strings in iniciaTransacaoCTF's first
        /// field. Every value lies between 12 and 908, so PadLeft(3, '0') always yields exactly
        /// three characters. GetOperationId produces only Credito, Debito,
        /// ReimpressaoDoUltimoComprovante and CancelamentoGenerico.
        /// </summary>
        public enum StartTransactionOperation
        {
            /// <summary>
            /// This is the only value below 100, so it is sent as "012".
            /// </summary>
            ReimpressaoDoUltimoComprovante = 12,
            Debito = 101,
            DebitoPreDatado = 103,
            DebitoParcelado = 104,
            DebitoParceladoComParcelaAVista = 105,
            DebitoVoucher = 106,
            DebitoCDCComParcelaAVista = 108,
            DebitoCDCSemParcelaAVista = 109,
            ConsultaCDCComParcelaAVista = 110,
            ConsultaCDCSemParcelaAVista = 111,
            Credito = 112,
            CreditoParceladoSemJuros = 113,
            CreditoParceladoComJuros = 114,
            CreditoIATA = 115,
            CreditoIATASemJuros = 116,
            CreditoIATAComJuros = 117,
            ConsultaCredito = 118,
            PreAutorizacaoCredito = 119,
            CreditoDigitado = 120,
            CreditoDigitadoParceladoSemJuros = 121,
            CreditoDigitadoParceladoComJuros = 122,
            CreditoDigitadoIATA = 123,
            CreditoDigitadoIATASemJuros = 124,
            CreditoDigitadoIATAComJuros = 125,
            ConsultaCreditoDigitado = 126,
            PreAutorizacaoCreditoDigitado = 127,
            CancelamentoGenerico = 128,
            ConsultaCheque = 129,
            ConfirmacaoPreAutorizacao = 132,
            ConfirmacaoPreAutorizacaoDigitada = 133,
            CancelamentoDePreAutorizacao = 134,
            GarantiaDeCheque = 137,
            ConsultaAVS = 139,
            CashPrivateLabelRotativoOuParcelado = 140,
            ConsultaDeCashPrivateLabel = 141,
            CreditoPrivateLabel = 142,
            CreditoPrivateLabelDigitado = 143,
            ConsultaPrivateLabel = 144,
            ConsultaPrivateLabelDigitado = 145,
            AutorizacaoIATA = 146,
            AutorizacaoIATASemJuros = 147,
            AutorizacaoIATADigitado = 149,
            AutorizacaoIATADigitadoSemJuros = 150,
            PagamentoDeTituloComConsulta = 152,
            PagamentoDeTitulo = 153,
            PagamentoDeArrecadacaoComConsulta = 154,
            PagamentoDeArrecadacao = 155,
            EstornoDePagamento = 156,
            CancelamentoDeCredito = 158,
            CancelamentoDeDebito = 159,
            ConfirmacaoPreAutorizacaoSemJuros = 167,
            ConfirmacaoPreAutorizacaoComJuros = 168,
            ConfirmacaoPreAutorizacaoDigitadaSemJuros = 169,
            ConfirmacaoPreAutorizacaoDigitadaComJuros = 170,
            ConsultaAnaliticaSPC = 172,
            ConsultaDeValoresDeCreditoDigital = 173,
            CompraDeCreditoDigital = 174,
            CancelamentoDePagamentoDeCrediario = 177,
            ConsultaDeTitulo = 180,
            ConsultaDeArrecadacao = 181,
            PagamentoDeFatura = 183,
            BaixaTecnicaManual = 220,
            TransacaoGenerica = 222,
            InicioDia = 225,
            ConsultaCartao = 226,
            Bypass = 227,
            ConsultaDeconfiguracao = 228,
            ReimpressaoDeOutroComprovante = 229,
            PagamentoDeTituloComCartaoDeDebito = 230,
            PagamentoDeArrecadacaoComCartaoDeDebito = 231,
            CompraCreditoaVistaComCelular = 232,
            CompraCreditoParceladaLojistaComCelular = 233,
            CompraCreditoParceladaAdministradoraComCelular = 234,
            CompraDeValegas = 235,
            TrocoSurpresa = 236,
            ParceleMais = 238,
            EstatisticaManual = 239,
            PagamentoDeTituloComCartaoDeCredito = 240,
            PagamentoDeArrecadacaoComCartaoDeCredito = 241,
            CDCEletronico = 243,
            VendaGarantida = 244,
            SaqueComCartaoDeCredito = 245,
            SaqueComCartaoDeDebito = 246,
            ResgateNaoFinanceiro = 254,
            FuelControl = 255,
            AtivacaoDeCartaoPrePago = 260,
            PrimeiraCompra = 261,
            RecargaDeCartaoPresenteMagnetico = 262,
            ConsultaCartaoPresente = 263,
            DepositoTransferenciaDomestica = 264,
            SaqueTransferenciaDomestica = 265,
            ConsultaTransferenciaDomestica = 266,
            CrediarioComCartaoDeDebito = 267,
            SimulacaoDeCrediarioComCartaoDeDebito = 268,
            CrediarioComCartaoDeCredito = 269,
            SimulacaoDeCrediarioComCartaoDeCredito = 270,
            TransacaoDeTrocaDeSenha = 271,
            PreAutorizacaoDeAtivacaoDeCartaoPrePago = 272,
            AtivacaoDeCartaoPrePagoComPreAutorizacao = 273,
            DesativacaoDeCartaoPrePago = 274,
            VendaFastPIN = 275,
            RetornoFastPIN = 276,
            ConfirmacaoDePreVenda = 279,
            ConfirmacaoPeloNSUDoCTF = 280,
            DesfazimentoPeloNSUDoCTF = 281,
            AutorizacaoDeConvenioCombustivel = 282,
            VendaConvenioCombustivel = 283,
            AtivacaoDeCartaoPresenteMagnetico = 300,
            IdentificacaoDeCartaoAssociado = 301,
            CargaHabilitacaoDeCartaoPresente = 319,
            ResgateDeCartaoPresente = 320,
            ConsultaDeCartaoPresente = 321,
            ConsultaDeEstabelecimentosMultiEC = 329,
            CapturaDadosNoPinpad = 908
        }

        #endregion enum StartTransactionOperation

        #region GetOperationId

        /// <summary>
        /// Maps the generic Operation to a StartTransactionOperation code: Credit gives 112, Debit
        /// gives 101, ReprintLast gives 12 and Cancel gives 128.
        /// </summary>
        public int GetOperationId(Operation operation)
        {
            switch (operation)
            {
                case Operation.Credit:
                    return (int) StartTransactionOperation.Credito;
                case Operation.Debit:
                    return (int) StartTransactionOperation.Debito;
                case Operation.ReprintLast:
                    return (int) StartTransactionOperation.ReimpressaoDoUltimoComprovante;
                case Operation.Cancel:
                    return (int) StartTransactionOperation.CancelamentoGenerico;
            }
            // Every other Operation value falls back to the credit code 112 instead of raising an
            // error.
            return (int) StartTransactionOperation.Credito;
        }
        #endregion GetOperationId
    }
}
