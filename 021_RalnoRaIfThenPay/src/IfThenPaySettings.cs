/*
 * Holds the IfThenPay configuration and implements IConfig, so it can be saved and loaded as JSON
 * under the fixed Id and SecondaryId pair. Deserialize copies the parsed values into the existing
 * instance and returns false when the text is not valid JSON or parses to null. Clone gives the
 * configuration dialogs an independent copy to edit.
 */
using Newtonsoft.Json;
using RalnoRa.Entities;

namespace RalnoRa.IfThenPay {

    public class IfThenPaySettings : IConfig {

        #region Properties

        public string Chavebackoffice {
            get;
            set;
        }

        public string Entidade {
            get;
            set;
        }

        public string Subentidade {
            get;
            set;
        }

        public bool Sandbox {
            get;
            set;
        }

        /// <summary>The IfThenPay payments web service, kept with the other settings: this machine unless set.</summary>
        public string ServiceUrl { get; set; } = "http://localhost:8453/IfmbWS/WsIfmb.asmx/GetPaymentsJson";

        #endregion

        #region IConfig

        public string Id {
            get { return "IMBReferenceService"; }
        }

        public string SecondaryId {
            get { return "IfThenPay"; }
        }

        public string Serialize() {
            return JsonConvert.SerializeObject(this);
        }

        public bool Deserialize(string objectString) {
            IfThenPaySettings obj;
            try {
                obj = JsonConvert.DeserializeObject<IfThenPaySettings>(objectString);
            }
            catch (System.Exception) {
                return false;
            }
            if (obj != null) {
                Chavebackoffice = obj.Chavebackoffice;
                Entidade = obj.Entidade;
                Subentidade = obj.Subentidade;
                Sandbox = obj.Sandbox;
                ServiceUrl = obj.ServiceUrl;
                return true;
            }
            else {
                return false;
            }
        }

        /// <summary>
        /// A memberwise copy is enough here: every field is a string or a bool, so changing the
        /// copy never changes the original.
        /// </summary>
        public IfThenPaySettings Clone() {
            return (IfThenPaySettings) this.MemberwiseClone();
        }

        #endregion
    }
}
