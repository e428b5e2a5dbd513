/*
 * Talks to the IfThenPay payments web service. It holds the current settings, lets the user edit
 * them through one of two configuration dialogs, and fetches payments with a form-encoded POST
 * whose JSON reply becomes MBReference objects. GetPayments builds the body, getResponse sends it,
 * and getProcessedResponse slices and parses the reply. A failure in sending or parsing yields
 * null, while a reply with no payments yields an empty list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.IfThenPay {
    internal class IfThenPayService {
        #region Methods

        public IfThenPayService() {
            // Field initializers run before this body, so _settings already holds a default
            // instance whose Id and SecondaryId name the stored entry. A null from Load falls back
            // to fresh defaults.
            this._settings = ConfigHelper.Load<IfThenPaySettings>(this._settings.Id, this._settings.SecondaryId, false);
            if (this._settings == null) this._settings = new IfThenPaySettings();
        }

        public bool ConfigValidation() {
            return this._settings != null &&
                !String.IsNullOrEmpty(this._settings.Chavebackoffice) &&
                !String.IsNullOrEmpty(this._settings.Entidade) &&
                !String.IsNullOrEmpty(this._settings.Subentidade);
        }

        public void ShowConfiguration(object parent) {
            IfThenPaySettings newSettings;
            // Program lines from Comercial up get the WPF dialog, and lower ones get the Gtk
            // dialog. Each dialog edits a Clone, so a cancel leaves the current settings
            // untouched, and only a non-null result replaces them.
            if (SolroMex.XDProgramLine >= RalnoRa.License.XDProgLine.Comercial) {
                newSettings = new IfThenPayGCView().Show(this._settings.Clone(), parent);
            }
            else {
                newSettings = new IfThenPayZenveVel().Show(this._settings.Clone(), parent);
            }
            if (newSettings != null) this._settings = newSettings;
        }

        public List<MBReference> GetPayments(Nullable<DateTime> dtHrInicio, Nullable<DateTime> dtHrFim, String referencia, Nullable<decimal> valor) {
            // Entity and sub-entity go out empty. With key K, no filters and sandbox off, the body
            // is
            // chavebackoffice=K&&entidade=&&subentidade=&&dtHrInicio=&&dtHrFim=&&referencia=&&valor=&&sandbox=0.
            String postData = "chavebackoffice=" + this._settings.Chavebackoffice + "&&entidade=&&subentidade=&&dtHrInicio=";
            // Dates are sent only when both bounds are given; a single bound alone sends an empty
            // range.
            if (dtHrInicio.HasValue && dtHrFim.HasValue) {
                postData += dtHrInicio.Value.ToString("dd-MM-yyyy HH:mm:ss") + "&&dtHrFim=" + dtHrFim.Value.ToString("dd-MM-yyyy HH:mm:ss");
            }
            else {
                postData += "&&dtHrFim=";
            }
            postData += "&&referencia=";
            if (!String.IsNullOrEmpty(referencia)) postData += referencia;
            postData += "&&valor=";
            // The 0.00 format uses the current culture, so 12.5 is sent as 12.50 or 12,50
            // depending on that culture.
            if (valor.HasValue) postData += String.Format("{0:0.00}", valor);
            postData += "&&sandbox=" + (this._settings.Sandbox ? "1" : "0");

            String response = this.getResponse(postData);
            if (response != null) {
                return this.getProcessedResponse(response);
            }
            return null;
        }

        #endregion
        #region Variables

        #endregion
        #region Properties

        private IfThenPaySettings _settings = new IfThenPaySettings();
        public IfThenPaySettings Settings {
            get { return this._settings; }
        }

        #endregion
        #region Auxiliar Methods

        private String getResponse(String postData) {
            try {
                byte[] data = Encoding.ASCII.GetBytes(postData);

                HttpWebRequest request = (HttpWebRequest) WebRequest.Create(this._settings.ServiceUrl);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = data.Length;

                using (Stream stream = request.GetRequestStream()) {
                    stream.Write(data, 0, data.Length);
                }

                HttpWebResponse response = (HttpWebResponse) request.GetResponse();
                return new StreamReader(response.GetResponseStream()).ReadToEnd();
            }
            catch {
                return null;
            }
        }

        private List<MBReference> getProcessedResponse(String response) {
            List<IfThenPayPayment> paymentIfThenList = null;
            try {
                // The JSON is taken from index 83 up to the last 9 characters. A reply too short
                // for that window throws inside the try and returns null.
                paymentIfThenList = JsonConvert.DeserializeObject<List<IfThenPayPayment>>(response.Substring(83, response.Length - 92));
            }
            catch {
                return null;
            }

            List<MBReference> paymentsList = new List<MBReference>();
            // A first entry carrying that message means an empty result. Otherwise each entry is
            // converted, and rows that fail the conversion are skipped.
            if (paymentIfThenList != null && paymentIfThenList.Count > 0 && paymentIfThenList[0].MensagemErro != "Não existem pagamentos.") {
                foreach(IfThenPayPayment paymentIfThen in paymentIfThenList) {
                    MBReference payment = paymentIfThen;
                    if(payment != null) paymentsList.Add(payment);
                }
            }
            return paymentsList;
        }

        #endregion
    }
}
