/*
 * Persists one payment terminal's settings as JSON: the connection (port, COM port, IP), the
 * receipt printing choices, a payment type and a printer id. Deserialize parses into a temporary
 * instance and copies it over this one only if parsing succeeds.
 */
using Newtonsoft.Json;
using RalnoRa.Entities.TorleDor;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    public class TpaMyPosGo2Config : ITpaConfig
    {
        public int Port { get; set; }
        public string ComPort { get; set; }
        public string IP { get; set; }
        public TPAPrintOption PrintMode { get; set; }
        public TPAPrintMerchantReceiptOption PrintMerchantReceiptOption { get; set; }
        public int PaymentTypeId { get; set; }
        public int DokPrinterId { get; set; }

        public TpaMyPosGo2Config()
        {
            // New configurations print with XD, ask before printing the merchant receipt, and use
            // payment type 3.
            PrintMode = TPAPrintOption.XD;
            PrintMerchantReceiptOption = TPAPrintMerchantReceiptOption.AskToPrint;
            PaymentTypeId = 3;
        }

        public string Id => "TpaMyPosGo2Config";
        /// <summary>
        /// Comes from IniFile and not from any property here, so loaded data cannot change which
        /// terminal this is keyed to.
        /// </summary>
        public string SecondaryId => IniFile.Terminal.ToString();

        public virtual string Serialize() => JsonConvert.SerializeObject(this);

        public virtual bool Deserialize(string objectString)
        {
            TpaMyPosGo2Config model;
            try
            {
                model = JsonConvert.DeserializeObject<TpaMyPosGo2Config>(objectString);
            }
            catch
            {
                return false;
            }
            if (model == null)
            {
                return false;
            }

            Copy(model);
            return true;
        }

        /// <summary>
        /// Copies every settable property. A new property must be added here, or it will be lost on
        /// load.
        /// </summary>
        private void Copy(TpaMyPosGo2Config temp)
        {
            Port = temp.Port;
            ComPort = temp.ComPort;
            IP = temp.IP;
            PrintMode = temp.PrintMode;
            PrintMerchantReceiptOption = temp.PrintMerchantReceiptOption;
            PaymentTypeId = temp.PaymentTypeId;
            DokPrinterId = temp.DokPrinterId;
        }
    }
}
