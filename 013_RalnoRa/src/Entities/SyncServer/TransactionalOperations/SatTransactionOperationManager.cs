/*
 * Specializes the transaction manager for the SAT terminal. It finds the server terminal id,
 * installs the configured receiver when one exists, and refuses operations unless SAT is active
 * and this terminal is configured as server.
 */
using RalnoRa.Business.Brazil.SAT;
using RalnoRa.Entities.Brazil;
using RalnoRa.Interfaces;

namespace RalnoRa.Entities.SyncServer.TransactionalOperations
{
    public class SatTransactionOperationManager : TransactionOperationManagerBase<ITransactionalOperationClient, OperationMessage, OperationResponseMessage>
    {

        public SatTransactionOperationManager(string identifier) : base(identifier)
        {
            ServerTerminalId = SatFiscalBO.FindServerTerminalId();
            var caller = SatFiscalBO.GetDllCallerFromConfig();
            if (caller != null)
            {
                SetReceiver(caller);
            }

        }

        /// <summary>
        /// Loaded on the first Execute and cached, so later configuration changes are not reread.
        /// </summary>
        SatConfigBE _configBE;

        public override void Execute(ITransactionalOperationMessage message)
        {
            if (_configBE == null)
            {
                _configBE = new SatConfigBE();
                new RalnoRa.Data.ConfigProvider().Get(_configBE);
            }

            if (!SatFiscalBO.IsActive || !_configBE.IsServer)
            {
                ErrorResponse(message, "Invalid Terminal");
                return;
            }

            base.Execute(message);
            
        }

    }
}
