/*
 * Runs a Pix payment from charge creation to its final status. The constructor loads PixConfig
 * from the database and throws when it is missing. It then builds the bank API client, the QR code
 * generator and the transaction store from that config. CreatePixTransaction sends the charge,
 * fills and saves the transaction, and starts a five-second timer. The timer polls until the
 * charge is paid, fails or expires, then raises StatusPixTransactionChange and saves the result.
 * _transaction and the timer are shared state, and AbortTransaction ends polling through the same
 * stop method.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Timers;
using RalnoRa.Business.Brazil.Pix;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil.Pix;
using Calendar = RalnoRa.Entities.Brazil.Pix.Calendar;
using RalnoRa.Utils;

namespace RalnoRa.Business.Brazil.PIX
{
    public class PixManager
    {
        private readonly IPixApi _pixApi;
        private readonly PixQRCodeGenerator _pixQrCodeGenerator;
        private readonly PixTransactionsProvider _pixTransactionProvider;
        private readonly PixConfig _pixConfig;
        private PixTransactionBE _transaction;
        private Timer _pollChargerTimer;

        public event EventHandler<StatusPixTransactionEventArgs> StatusPixTransactionChange;

        public PixManager() : this (Db.CurrentDatabase){ }
        
        public PixManager(DbUniversal dbContext)
        {
            _pixConfig = new PixConfig();
            bool configExists = new ConfigProvider(dbContext).Get(_pixConfig); 
            if(!configExists)
                throw new PixTransactionException("Configuração Pix não encontrada!");
            
            _pixApi = new PixApiFactory().Create(_pixConfig);
            _pixQrCodeGenerator = new PixQRCodeGenerator(_pixConfig);
            _pixTransactionProvider = new PixTransactionsProvider(dbContext);
        }
        
        public PixTransactionBE CreatePixTransaction(Guid documentGuid, decimal amount, Entity customer = null)
        {
            var transaction = new PixTransactionBE
            {
                DocumentGuid = documentGuid.ToString(),
                Customer = customer,
                Amount = amount,
                PixKey = _pixConfig.PixKey.Key,
                Date = DateTime.Now
            };
            var apiResponse = CreateCharge(transaction);
            // A rejected charge comes back as a Failed transaction carrying the API error, and it
            // is neither saved nor polled.
            if (!apiResponse.IsSuccessful)
            {
                transaction.Status = StatusQrCodePaymentTransaction.Failed;
                transaction.ErrorMessage = apiResponse.ErrorMessage;
                Log.Write($"Failed to create pix transaction. Error: {apiResponse.ErrorMessage}");
                return transaction;
            }

            var chargeCreated = apiResponse.Data;
            transaction.Status = StatusQrCodePaymentTransaction.Created;
            transaction.TransactionId = chargeCreated.Txid;
            transaction.Location = chargeCreated.Location;
            // ExpirationDate is the server's creation time plus the lifetime in seconds: a
            // creation at 10:00:00 with Expiracao 3600 expires at 11:00:00.
            DateTime dtCriacao = chargeCreated.Calendario.Criacao ?? throw new PixTransactionException("Retorno não esperado! Data de criação da cobrança não pode ser nula!");
            transaction.ExpirationDate = dtCriacao.AddSeconds(chargeCreated.Calendario.Expiracao);
            transaction.QrCodeString = _pixQrCodeGenerator.GenerateDynamicQRCodeString(transaction);
            // The first save passes true, and the later status saves from the timer and
            // AbortTransaction pass false.
            _pixTransactionProvider.Save(transaction, true);
            // Stops any timer still running, then replaces _transaction and _pollChargerTimer,
            // so only the newest transaction is polled by the handlers that read _transaction.
            StartPollingEventsTransaction(transaction);
            return transaction;
        }
        
        private PixApiResponse<ChargeCreated> CreateCharge(PixTransactionBE transaction)
        {
            var charge = MapPixTransactionBeToCharge(transaction);
            return _pixApi.CreateCharge(charge);
        }
        
        private Charge MapPixTransactionBeToCharge(PixTransactionBE transaction)
        {
            // Amount is sent as text with two decimals and a dot, whatever the machine culture, so
            // 12.5 becomes "12.50".
            var charge = new Charge
            {
                Calendario = new Calendar
                {
                    Expiracao = _pixConfig.ChargeLifetime
                },
                Chave = transaction.PixKey,
                Valor = new ChargeAmount
                {
                    ModalidadeAlteracao = 0,
                    Original = transaction.Amount.ToString("0.00", CultureInfo.InvariantCulture)
                }
            };
            if (transaction.Customer != null)
            {
                // A payer is attached only when the Vat is neither empty nor 999999990; otherwise
                // the charge has no Devedor.
                if (!string.IsNullOrEmpty(transaction.Customer.Vat) && transaction.Customer.Vat != "999999990")
                {
                    var payer = new Payer { Nome = transaction.Customer.Name ?? "Consumidor Final" };
                    // Non-digits are stripped before the length test. "111.222.333-44" becomes 11
                    // digits and goes to Cpf, while anything longer than 11 digits goes to Cnpj.
                    string vat = new Regex("[^0-9]").Replace(transaction.Customer.Vat, "");
                    if (vat.Length > 11) {
                        payer.Cnpj = vat;
                    } else {
                        payer.Cpf = vat;
                    }
                    charge.Devedor = payer;
                }
            }

            return charge;
        }
        
        private void StartPollingEventsTransaction(PixTransactionBE transaction)
        {
            StopPollingEventsTransaction();
            _transaction = transaction;
            // AutoReset keeps the timer firing every 5000 ms until it is stopped. Elapsed runs on
            // a thread-pool thread, so the status event is raised there.
            _pollChargerTimer = new Timer(5000) { AutoReset = true, Enabled = true };
            _pollChargerTimer.Elapsed += PollChargerTimer_Elapsed;
            _pollChargerTimer.Start();
        }
        
        /// <summary>
        /// When the charge has left the active state or its expiration time has passed, the timer
        /// is stopped, handlers are notified and the final status is saved, in that order.
        /// </summary>
        private void PollChargerTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            var timer = (Timer)sender;
            bool completed = PollCharge(_transaction);
            if (!completed)
            {
                // Expiry is checked only when the poll did not finish the transaction, so a charge
                // seen as concluded on a late tick still counts as paid.
                if (DateTime.Now >= _transaction.ExpirationDate)
                {
                    _transaction.Status = StatusQrCodePaymentTransaction.Expired;
                    _transaction.ErrorMessage = "Transação expirada";
                    completed = true;
                }
            }

            if (completed)
            {
                timer.Stop();
                timer.Enabled = false;
                OnStatusPixTransactionChange(_transaction);
                _pixTransactionProvider.Save(_transaction, false);
            }
        }
        
        /// <summary>
        /// Returns true once the charge is no longer ATIVA. CONCLUIDA maps to Paid and any other
        /// status to Failed. A failed request, a null body or an ATIVA charge returns false, so the
        /// next tick tries again.
        /// </summary>
        private bool PollCharge(PixTransactionBE transaction)
        {
            bool completed = false;
            var apiResponse = _pixApi.GetCharge(transaction.TransactionId);
            if (!apiResponse.IsSuccessful)
            {
                Log.Write($"Pix transaction polling failed. Error: {apiResponse.ErrorMessage}");
                return completed;
            }
            if (apiResponse.Data != null && apiResponse.Data.Status != ChargeStatus.ATIVA)
            {
                var charge = apiResponse.Data;
                transaction.Status = charge.Status == ChargeStatus.CONCLUIDA ? StatusQrCodePaymentTransaction.Paid : StatusQrCodePaymentTransaction.Failed;
                // Only the first Pix payment in the reply supplies the end-to-end id and the payer
                // information.
                var pix = charge.Pix?.FirstOrDefault();
                if (pix != null)
                {
                    transaction.EndToEndId = pix.EndToEndId;
                    transaction.PayerInformation = pix.InfoPagador;
                }
                completed = true;
            }

            return completed;
        }
        
        public void OnStatusPixTransactionChange(PixTransactionBE transaction)
        {
            StatusPixTransactionChange?.Invoke(this, new StatusPixTransactionEventArgs { PixTransaction = transaction });
        }
        
        /// <summary>
        /// Stops whatever transaction is being polled and marks the given one canceled, without
        /// raising StatusPixTransactionChange.
        /// </summary>
        public void AbortTransaction(PixTransactionBE transaction)
        {
            StopPollingEventsTransaction();
            transaction.Status = StatusQrCodePaymentTransaction.Canceled;
            transaction.ErrorMessage = "Transação cancelada pelo usuário.";
            _pixTransactionProvider.Save(transaction, false);
        }
        
        private void StopPollingEventsTransaction()
        {
            if (_pollChargerTimer != null)
            {
                _pollChargerTimer.Stop();
                _pollChargerTimer.Enabled = false;
                _pollChargerTimer.Dispose();
                _pollChargerTimer = null;
            }
            // With no timer running, this only clears _transaction.
            _transaction = null;
        }
    }
}
