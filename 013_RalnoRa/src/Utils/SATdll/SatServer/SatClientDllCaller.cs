/*
 * Implements the SAT call interface without loading any library: each method packs its arguments
 * into a command object of the same name and sends it through a transaction operation manager,
 * returning the typed result. The manager is created on first use and then reused for the
 * instance's lifetime. Every command carries the current _transactionId. StartTransaction replaces
 * that id with a new Guid, so the commands that follow share it until the next StartTransaction.
 * Commit sends under the same id and leaves it unchanged.
 */
using System;
using RalnoRa.Entities.Brazil.SAT.SatCommands;
using RalnoRa.Entities.SyncServer.TransactionalOperations;
using RalnoRa.Entities.SyncServer.TransactionalOperations.Commands;

namespace RalnoRa.Utils.SATdll.SatServer
{
    public class SatClientDllCaller : ISatDllCall, ITransactionalOperationClient
    {
        /// <summary>
        /// Backing field for TransactionOperationClient; it stays null until that property is first
        /// read.
        /// </summary>
        private ITransactionOperationManager _transactionOperationClient;

        /// <summary>
        /// Always empty, because calls are forwarded as commands through the transaction manager
        /// rather than made into a library file.
        /// </summary>
        public string DllFileName => string.Empty;
        
        /// <summary>
        /// Lazy creation with the null-coalescing assignment: the first read builds a
        /// SatTransactionOperationManager named "SAT_SERVER" and stores it, and later reads return
        /// that same instance.
        /// </summary>
        public ITransactionOperationManager TransactionOperationClient => _transactionOperationClient ?? (_transactionOperationClient = new SatTransactionOperationManager("SAT_SERVER"));

        /// <summary>
        /// Initialised when the object is constructed, so commands sent before any StartTransaction
        /// still carry a valid id, which is shared until StartTransaction replaces it.
        /// </summary>
        private Guid _transactionId = Guid.NewGuid();

        /// <summary>
        /// Every wrapper below follows this shape: construct the command with the arguments in the
        /// same order as the parameters, then return SendCommandWithResult with the expected result
        /// type and the current transaction id.
        /// </summary>
        public int AbreSerialSATMInt(int commPort, int baud, int nBits, int paridade, int nStops)
        {
            var cmd = new AbreSerialSATMInt(commPort, baud, nBits, paridade, nStops);
            return TransactionOperationClient.SendCommandWithResult<int>(cmd, _transactionId);
        }

        public string AssociarAssinaturaStr(int nSessao, string codativacao, string CNPJvalue, string assinaturaCNPJs)
        {
            var cmd = new AssociarAssinaturaStr(nSessao, codativacao, CNPJvalue, assinaturaCNPJs);
            return TransactionOperationClient.SendCommandWithResult<string>(cmd, _transactionId);
        }

        public string AtivarSatStr(int nSessao, int subComando, string codigoDeAtivacao, string CNPJ, int cUF)
        {
            var cmd = new AtivarSatStr(nSessao, subComando, codigoDeAtivacao, CNPJ, cUF);
            return TransactionOperationClient.SendCommandWithResult<string>(cmd, _transactionId);
        }

        public string AtualizarSoftwareSatStr(int nSessao, string CodigoAtivacao)
        {
            var cmd = new AtualizarSoftwareSatStr(nSessao, CodigoAtivacao);
            return TransactionOperationClient.SendCommandWithResult<string>(cmd, _transactionId);
        }

        public string Base64ToAsciiStr()
        {
            var cmd = new Base64ToAsciiStr();
            return TransactionOperationClient.SendCommandWithResult<string>(cmd, _transactionId);
        }

        public string BloquearSatStr(int nSessao, string CodigoAtivacao)
        {
            var cmd = new BloquearSatStr(nSessao, CodigoAtivacao);
            return TransactionOperationClient.SendCommandWithResult<string>(cmd, _transactionId);
        }

        public string CancelarUltimaVendaStr(int nSessao, string codigoDeAtivacao, string chave, string dadosCancelamento)
        {
            var cmd = new CancelarUltimaVendaStr(nSessao, codigoDeAtivacao, chave, dadosCancelamento);
            return TransactionOperationClient.SendCommandWithResult<string>(cmd, _transactionId);
        }

        /// <summary>
        /// Unlike the other calls, this one uses SendCommand and gives back no result to the
        /// caller.
        /// </summary>
        public void CloseSerialCall()
        {
            var cmd = new CloseSerialCall();
            TransactionOperationClient.SendCommand(cmd, _transactionId);
        }

        public string ComunicarCertificadoICPBrasilStr(int nSessao, string codigoDeAtivacao, string Certificado)
        {
            var cmd = new ComunicarCertificadoICPBrasilStr(nSessao, codigoDeAtivacao, Certificado);
            return TransactionOperationClient.SendCommandWithResult<string>(cmd, _transactionId);
        }

        public string ConfigurarInterfaceDeRedeStr(int nSessao, string codigoDeAtivacao, string DadosConfiguracao)
        {
            var cmd = new ConfigurarInterfaceDeRedeStr(nSessao, codigoDeAtivacao, DadosConfiguracao);
            return TransactionOperationClient.SendCommandWithResult<string>(cmd, _transactionId);
        }

        public string ConsultarNumeroSessaoStr(int nSessao, string CodAtivacao, int numeroSessao)
        {
            var cmd = new ConsultarNumeroSessaoStr(nSessao, CodAtivacao, numeroSessao);
            return TransactionOperationClient.SendCommandWithResult<string>(cmd, _transactionId);
        }

        public string ConsultarSatStr(int sessao)
        {
            var cmd = new ConsultarSatStr(sessao);
            return TransactionOperationClient.SendCommandWithResult<string>(cmd, _transactionId);
        }

        public string ConsultarStatusOperacionalStr(int nSessao, string codigoDeAtivacao)
        {
            var cmd = new ConsultarStatusOperacionalStr(nSessao, codigoDeAtivacao);
            return TransactionOperationClient.SendCommandWithResult<string>(cmd, _transactionId);
        }

        public string DesbloquearSatStr(int nSessao, string CodigoAtivacao)
        {
            var cmd = new DesbloquearSatStr(nSessao, CodigoAtivacao);
            return TransactionOperationClient.SendCommandWithResult<string>(cmd, _transactionId);
        }

        public string EnviarDadosVendaStr(int nSessao, string codigoDeAtivacao, string dadosVenda)
        {
            var cmd = new EnviarDadosVendaStr(nSessao, codigoDeAtivacao, dadosVenda);
            return TransactionOperationClient.SendCommandWithResult<string>(cmd, _transactionId);
        }

        public string ExtrairLogsStr(int nSessao, string CodigoAtivacao)
        {
            var cmd = new ExtrairLogsStr(nSessao, CodigoAtivacao);
            return TransactionOperationClient.SendCommandWithResult<string>(cmd, _transactionId);
        }

        /// <summary>
        /// Typed as int, like AbreSerialSATMInt; the other wrappers expect a string result, apart
        /// from the two transaction calls, which expect bool.
        /// </summary>
        public int GeraNumeroSessaoInt()
        {
            var cmd = new GeraNumeroSessaoInt();
            return TransactionOperationClient.SendCommandWithResult<int>(cmd, _transactionId);
        }

        public string TesteFimAFimStr(int nSessao, string codigoDeAtivacao, string dadosVenda)
        {
            var cmd = new TesteFimAFimStr(nSessao, codigoDeAtivacao, dadosVenda);
            return TransactionOperationClient.SendCommandWithResult<string>(cmd, _transactionId);
        }

        public string TrocarCodigoDeAtivacaoStr(int nSessao, string CodigoAtivacao, int opcao, string novoCodigo, string confNovoCodigo)
        {
            var cmd = new TrocarCodigoDeAtivacaoStr(nSessao, CodigoAtivacao, opcao, novoCodigo, confNovoCodigo);
            return TransactionOperationClient.SendCommandWithResult<string>(cmd, _transactionId);
        }

        /// <summary>
        /// Begins a new transaction scope; all later commands are tagged with the id created here
        /// until StartTransaction is called again.
        /// </summary>
        public bool StartTransaction()
        {
            // The id is replaced before the command is sent, so the start command itself travels
            // under the new id. Assigning it afterwards would send the start under the previous
            // transaction's id.
            _transactionId = Guid.NewGuid();

            var cmd = new StartTransaction();
            return TransactionOperationClient.SendCommandWithResult<bool>(cmd, _transactionId);
        }

        /// <summary>
        /// Commits under the current id without resetting it, so calls made after Commit keep using
        /// the committed id until the next StartTransaction.
        /// </summary>
        public bool Commit()
        {
            var cmd = new Commit();
            return TransactionOperationClient.SendCommandWithResult<bool>(cmd, _transactionId);
        }
    }
}
