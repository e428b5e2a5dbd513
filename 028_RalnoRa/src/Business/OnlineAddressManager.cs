/*
 * Looks up address data for a postal code on a background worker and reports it through the
 * ResponseReceived event. SearchForPostalCode stores the code in a field and starts the worker.
 * bw_DoWork fills AddressObject from the XML reply, and bw_RunWorkerCompleted raises the event.
 * Both handlers read the shared PostalCode and AddressObject fields, so each search should finish
 * before the next one starts.
 */
using System;
using System.ComponentModel;
using System.Xml;
using RalnoRa.Entities;
using RalnoRa.Exceptions;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    /// <summary>
    /// Classe para obter os dados de endereço de um código postal
    /// </summary>
    public class OnlineAddressManager
    {
        #region Events

        /// <summary>
        /// Raised once for each search, when it completes.
        /// </summary>
        public event EventHandler<AddressArgs> ResponseReceived;
        private void OnResponseReceived(object sender, AddressArgs args)
        {
            if (ResponseReceived != null)
            {
                ResponseReceived(sender, args);
            }
        }

        #endregion

        /// <summary>
        /// Classe para obter os dados de endereço de um código postal
        /// </summary>
        public OnlineAddressManager()
        {
            // Throws ActiveProtectionExpiredException once the time read from the network is past
            // the protection date, so no instance can be built after it.
            if (NetworkUtils.GetNetworkTime() > SolroMex.XDActiveProtectionDate) 
                throw new ActiveProtectionExpiredException();

        }

        ~OnlineAddressManager()
        {
            ResponseReceived = null;
        }

        private string PostalCode = "";
        private EnderecoCTT AddressObject = null;

        /// <summary>
        /// Efectua a pesquisa dos dados associados a um determinado código postal
        /// </summary>
        /// <param name="postalCode">Código Postal</param>
        public void SearchForPostalCode(string postalCode)
        {
            this.PostalCode = postalCode;

            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += new DoWorkEventHandler(bw_DoWork);
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);

            bw.RunWorkerAsync();
        }

        private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // e.Error is set only when fetching or loading the XML throws, and then Data is null.
            // A missing node is caught inside bw_DoWork, so in that case Data is the EnderecoCTT
            // created before the failure.
            if (e.Error == null)
            {
                AddressArgs args = new AddressArgs();
                args.Data = AddressObject;
                OnResponseReceived(this, args);
            }
            else
            {
                AddressArgs args = new AddressArgs();
                args.Data = null;
                OnResponseReceived(this, args);
            }
        }

        /// <summary>
        /// Runs on the worker thread. It loads the reply with DTDs ignored and no resolver, then
        /// copies Distrito, Concelho, Localidade and every street Designacao into a new
        /// EnderecoCTT.
        /// </summary>
        private void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            XmlDocument xmlDoc;
            xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            XmlReaderSettings readerSettings = new XmlReaderSettings();
            readerSettings.DtdProcessing = DtdProcessing.Ignore;
            using (XmlReader reader = XmlReader.Create("http://www.ctt.pt/pdcp/xml_pdcp?incodpos=" + PostalCode, readerSettings))
            {
                xmlDoc.Load(reader);
            }

            // SelectSingleNode gives null when nothing matches, and the InnerText reads below then
            // throw, which lands in the catch and shows the warning.
            XmlNodeList ruas = xmlDoc.SelectNodes("//Rua/Designacao");
            XmlNode distrito = xmlDoc.SelectSingleNode("//Distrito");
            XmlNode concelho = xmlDoc.SelectSingleNode("//Concelho");
            XmlNode localidade = xmlDoc.SelectSingleNode("//Localidade/Designacao");

            try
            {
                AddressObject = new EnderecoCTT();
                AddressObject.Distrito = distrito.InnerText;
                AddressObject.Concelho = concelho.InnerText;
                AddressObject.Localidade = localidade.InnerText;

                AddressObject.Arruamentos = new string[ruas.Count];
                for (int i = 0; i < ruas.Count; i++)
                {
                    AddressObject.Arruamentos[i] = ruas[i].InnerText;
                }
            }
            catch
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, "Atenção", "O código postal inserido não existe, por favor verifique se o inseriu corretamente.");
            }
        }

        public class AddressArgs : EventArgs
        {
            public EnderecoCTT Data { get; set; }
        }
    }
}
