/*
 * Loads the payment configuration through ConfigProvider when constructed, throwing
 * GuitaTransactionException if it is not found, and exposes its Token; a user counts as logged in
 * when that token is non-empty.
 */
using RalnoRa.Data;
using RalnoRa.Entities.Guita;

namespace RalnoRa.Business.Guita
{
    public class GuitaBusinessModel
    {
        private readonly GuitaPaymentConfig _guitaPaymentConfig;

        public GuitaBusinessModel()
        {
            _guitaPaymentConfig = new GuitaPaymentConfig();
            if (!new ConfigProvider().Get(_guitaPaymentConfig))
            {
                throw new GuitaTransactionException("Configuração Guita não encontrada!");
            }
        }

        public bool UserIsLogged => !string.IsNullOrEmpty(_guitaPaymentConfig?.Token);

        public string Token
        {
            get => _guitaPaymentConfig?.Token;
            set => _guitaPaymentConfig.Token = value;
        }

    }
}
