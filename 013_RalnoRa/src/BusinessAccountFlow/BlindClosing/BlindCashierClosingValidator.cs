using System;
using RalnoRa.BusinessAccountFlow.Operation;
using RalnoRa.Data;
using RalnoRa.Entities;

namespace RalnoRa.BusinessAccountFlow.BlindClosing
{
    /// <summary>
    /// The blind closing rule (BlindCloseConfig): the user declares what is in the cashier without seeing
    /// what it should hold. A declaration within Margin of the session balance closes the cashier and
    /// clears the failed tries; one outside it is refused and counts a try. Once TriesLimit tries failed,
    /// the closing goes through with a warning, unless ShouldBlockCashier is set: then it stays refused
    /// until the tries are cleared (UnlockCashier).
    /// </summary>
    public class BlindCashierClosingValidator
    {
        private readonly DbUniversal _dbContext;

        public BlindCashierClosingValidator(DbUniversal dbContext)
        {
            _dbContext = dbContext;
        }

        public CashierClosingOperationResponse ValidateCashierClosingRequest(CashierClosingOperation operation)
        {
            CashierClosingOperationResponse response = new CashierClosingOperationResponse(true) { CanShowErrorMessage = true };
            if (!operation.ShouldValidateBlindClose || !operation.IsNew || operation.SessionClosingDeclaration == null)
            {
                return response;
            }

            ConfigProvider configProvider = new ConfigProvider(_dbContext);
            BlindCloseConfig config = new BlindCloseConfig();
            if (!configProvider.Get(config) || !config.Active)
            {
                return response;
            }

            decimal difference = Math.Abs(operation.SessionClosingDeclaration.GetTotalDeclared() - operation.Amount.GetValueOrDefault());
            bool limitReached = config.TriesLimit > 0 && config.TriesCount >= config.TriesLimit;
            if (difference <= config.Margin && !(limitReached && config.ShouldBlockCashier))
            {
                if (config.TriesCount != 0)
                {
                    config.TriesCount = 0;
                    configProvider.Save(config);
                }

                return response;
            }

            if (limitReached)
            {
                if (config.ShouldBlockCashier)
                {
                    response.AppendError("A caixa está bloqueada: foram esgotadas as tentativas de fecho cego.");
                }
                else
                {
                    response.AppendWarning($"Fecho cego com diferença de {difference:0.00}.");
                }

                return response;
            }

            config.TriesCount++;
            configProvider.Save(config);
            response.AppendError(config.TriesLimit > 0
                ? $"Os valores declarados não correspondem ao saldo da caixa. Tentativas restantes: {config.TriesLimit - config.TriesCount}."
                : "Os valores declarados não correspondem ao saldo da caixa.");
            return response;
        }
    }
}
