/*
 * Loads, checks and stores three credentials (client id, secret key and token) for a payment
 * integration, through the Model detail object a view binds to. GetGuitaConfig reads a stored JSON
 * record, decrypts its three fields into Model and keeps the provider response. Save checks that
 * all three fields are filled and tests the token against the remote API. It then encrypts the
 * fields back into the same config object and saves it. Save updates only when the response kept
 * from GetGuitaConfig reports success; otherwise it inserts, and after a successful insert it also
 * creates a matching payment type record.
 */
using System.ComponentModel;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using RalnoRa.Business.Guita;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Entities.Guita;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.ViewModel
{
    public class GuitaSettingViewModel
    {
        #region Field

        /// <summary>
        /// Holds the encrypted credentials; GetGuitaConfig replaces it with the stored record and
        /// Save writes into that same object, so its other properties are saved as they were
        /// loaded.
        /// </summary>
        private GuitaPaymentConfig _configGuita = new GuitaPaymentConfig();
        private readonly GuitaSettingDetail _configGuitaDetail = new GuitaSettingDetail();
        /// <summary>
        /// Last config provider response; Save reads its Success flag to decide between update and
        /// insert.
        /// </summary>
        private FunctionResponse<string> _response = new FunctionResponse<string>();
        private readonly string _title = Language.Translate(46343);

        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region General

        public string Title => _title;

        /// <summary>
        /// Adds a payment type for this integration, taking the provider's next suggested id and
        /// using that id as its sort order as well.
        /// </summary>
        private void CreateMethodPayment()
        {
            var payTypeDa = new PaymentTypeProvider();
            var meTypeBe = new PaymentTypeBE();

            const string description = "GUITA";
            const string paymentMechanism = "GA";

            var id = payTypeDa.GetNextSugestedId();

            meTypeBe.Id = id;
            meTypeBe.Description = description;
            meTypeBe.RequiresExchange = false;
            meTypeBe.SendToCheckingAccount = false;
            meTypeBe.Inactive = false;
            meTypeBe.VisibleDelivery = true;
            meTypeBe.Group = 2;
            meTypeBe.CurrencyId = 1;
            meTypeBe.SortOrder = id;
            meTypeBe.PaymentMechanism = paymentMechanism;
            meTypeBe.ImageName = "Guita.png";
            payTypeDa.Save(meTypeBe, true);
        }

        /// <summary>
        /// Checks client id, then secret key, then token, stopping at the first empty one and
        /// showing a message that names it; true only when all three are non-empty.
        /// </summary>
        private bool CheckValueSetting()
        {
            if (string.IsNullOrEmpty(Model.ClientId))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Info, Language.Translate(30523), Language.Translate(44228) + ": " + Language.Translate(37503));
                return false;
            }

            if (string.IsNullOrEmpty(Model.SecretKey))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Info, Language.Translate(30523), Language.Translate(44228) + ": " + Language.Translate(46341));
                return false;
            }

            if (string.IsNullOrEmpty(Model.Token))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Info, Language.Translate(30523), Language.Translate(44228) + ": " + Language.Translate(46340));
                return false;
            }

            return true;
        }

        public GuitaSettingDetail GetGuitaConfig()
        {
            _response = new ConfigProvider().GetData(nameof(GuitaPaymentConfig), "GUITA");
            if (_response.Success)
            {
                // The record stores the values encrypted; they are decrypted with the same key
                // that Save uses to encrypt them.
                _configGuita = JsonConvert.DeserializeObject<GuitaPaymentConfig>(_response.ResponseData);
                Model.ClientId = SimpleCrypt.Decrypt(_configGuita.ClientId, SolroMex.Number);
                Model.Token = SimpleCrypt.Decrypt(_configGuita.Token, SolroMex.Number);
                Model.SecretKey = SimpleCrypt.Decrypt(_configGuita.SecretKey, SolroMex.Number);
            }

            return Model;
        }

        public GuitaSettingDetail Model => _configGuitaDetail;

        public void Save()
        {
            var isInsert = true;
            // The && short-circuits, so the remote token test runs only after all three fields
            // pass the emptiness check.
            if (CheckValueSetting() && ValidateGuitaToken(Model.Token))
            {
                _configGuita.ClientId = SimpleCrypt.Encrypt(Model.ClientId, SolroMex.Number);
                _configGuita.Token = SimpleCrypt.Encrypt(Model.Token, SolroMex.Number);
                _configGuita.SecretKey = SimpleCrypt.Encrypt(Model.SecretKey, SolroMex.Number);
                // A successful earlier load means a stored record exists, so the save becomes an
                // update.
                if (_response.Success)
                {
                    isInsert = false;
                }

                // The payment type is created only after a successful insert, so saving an
                // existing configuration again does not add a second one.
                if (new ConfigProvider().Save(_configGuita, isInsert) && isInsert) CreateMethodPayment();
                MessageDispatcher.Show(Language.Translate(46084), Language.Translate(41780));
                Shutdown.RestartGC();
            }
        }

        /// <summary>
        /// Tests the token on a separate thread that also opens a waiting dialog; Join blocks the
        /// caller until the API call returns, and then the dialog is closed through its
        /// cancellation source. A null Location counts as a failed login: the response's error
        /// message is shown and false is returned.
        /// </summary>
        private bool ValidateGuitaToken(string token)
        {
            CancellationTokenSource cancellationToken = null;
            var apiManager = new ApiManager();
            var locationResponse = new LocationResponse();
            var isValid = true;

            // run as a different thread
            var findEarliestTicketThread =
                new Thread(() =>
                {
                    cancellationToken =
                        MessageDispatcher.ShowWaitingDialog(Language.Translate(44282));

                    locationResponse = apiManager.TestGuitaConnection(token).Result;
                });
            findEarliestTicketThread.Start();
            findEarliestTicketThread.Join();

            // The source is assigned only inside the thread, so it is null if the dialog call
            // returned none.
            if (cancellationToken != null) cancellationToken.Cancel();

            if (locationResponse.Location == null) //fail to login
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Info, Language.Translate(30523) + ": " + Language.Translate(46340), locationResponse.ErrorMessage);
                isValid = false;
            }

            return isValid;
        }


        #endregion
    }
}
