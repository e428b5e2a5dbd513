/*
 * Keeps the e-invoicing delivery settings under one fixed key. These cover whether to send by
 * email and by SMS, and which layout each channel and printing use.
 */
using System;
using Newtonsoft.Json;
using RalnoRa.Framework;

namespace RalnoRa.Entities
{
    public class EInvoicingConfig : IConfig
    {
        /// <summary>
        /// Email is on by default. Since the JSON deserializer runs this constructor, saved text
        /// without SendEmail still reads back as true.
        /// </summary>
        public EInvoicingConfig()
        {
            SendEmail = true;
        }
        public string Id => "EInvoicingConfig";

        public string SecondaryId => "";

        public bool SendEmail { get; set; }
        public Guid LayoutEmail { get; set; }
        public Guid LayoutToPrint { get; set; }
        public bool SendSMS { get; set; }
        public Guid LayoutSMS { get; set; }
        /// <summary>
        /// True only when both channels are off; left out of the JSON because it follows from the
        /// two flags.
        /// </summary>
        [JsonIgnore]
        public bool NoConfiguration => !SendEmail && !SendSMS;

        /// <summary>
        /// On invalid JSON or a null result it returns false and keeps the current settings.
        /// </summary>
        public bool Deserialize(string objectString)
        {
            EInvoicingConfig tmpConfig = null;
            try
            {
                tmpConfig = JsonConvert.DeserializeObject<EInvoicingConfig>(objectString);
            }
            catch (Exception)
            {
                return false;
            }
            if (tmpConfig != null)
            {
                SendEmail = tmpConfig.SendEmail;
                LayoutEmail = tmpConfig.LayoutEmail;
                LayoutToPrint = tmpConfig.LayoutToPrint;
                SendSMS = tmpConfig.SendSMS;
                LayoutSMS = tmpConfig.LayoutSMS;
                return true;
            }
            return false;
        }

        public string Serialize()
        {
            if (this is not null)
            {
                return JsonConvert.SerializeObject(this);
            }
            return "";
        }
    }
}
