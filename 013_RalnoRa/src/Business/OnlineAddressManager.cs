/*
 * Looks up a postal code in a remote XML service without blocking the caller. SearchForPostalCode
 * stores the code in a field and starts a BackgroundWorker. Bw_DoWork loads and parses the XML
 * into the AddressObject field. Bw_RunWorkerCompleted then raises ResponseReceived with that
 * object, or with null when the worker threw. Each new search overwrites both fields.
 */
using System;
using RalnoRa.Entities;
using System.Xml;
using System.ComponentModel;
using RalnoRa.Utils;
using RalnoRa.Exceptions;

namespace RalnoRa.Business
{
    public class OnlineAddressManager
    {
        /// <summary>
        /// Raised once for each SearchForPostalCode call; Data is null when the worker failed, for
        /// example while loading the XML.
        /// </summary>
        public event EventHandler<AddressArgs> ResponseReceived;

        private void OnResponseReceived(object sender, AddressArgs args)
        {
            if (ResponseReceived != null)
                ResponseReceived(sender, args);
        }

        /// <summary>
        /// Hands the code from SearchForPostalCode to the worker, which reads it when it builds the
        /// request.
        /// </summary>
        private string PostalCode = "";

        /// <summary>
        /// Filled by the worker and read by the completion handler to build the event arguments.
        /// </summary>
        private EnderecoCTT AddressObject = null;

        public OnlineAddressManager()
        {            
            // Construction throws ActiveProtectionExpiredException when SolroMex reports the
            // protection as expired, so no lookup can start.
            if (SolroMex.IsActiveProtectionExpired)
                throw new ActiveProtectionExpiredException();
        }

        ~OnlineAddressManager()
        {
            ResponseReceived = null;
        }

        /// <summary>
        /// Returns at once; the result arrives later through ResponseReceived.
        /// </summary>
        public void SearchForPostalCode(string postalCode)
        {
            PostalCode = postalCode;
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += new DoWorkEventHandler(Bw_DoWork);
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Bw_RunWorkerCompleted);
            bw.RunWorkerAsync();
        }

        void Bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // e.Error is set only when an exception escaped Bw_DoWork, such as a failure to load
            // the document; subscribers then get Data = null.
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

        void Bw_DoWork(object sender, DoWorkEventArgs e)
        {
            XmlDocument document = new XmlDocument();
            XmlReaderSettings settings = new XmlReaderSettings();
            // Any DTD in the response is skipped rather than rejected, so such a document still
            // loads.
            settings.DtdProcessing = DtdProcessing.Ignore;
            using (XmlReader reader = XmlReader.Create("http://www.ctt.pt/pdcp/xml_pdcp?incodpos=" + PostalCode, settings))
                document.Load(reader);

            // SelectSingleNode returns null when an element is absent, which makes the InnerText
            // reads below throw into the catch.
            XmlNodeList xmlNodeList = document.SelectNodes("//Rua/Designacao");
            XmlNode districtNode = document.SelectSingleNode("//Distrito");
            XmlNode concelhoNode = document.SelectSingleNode("//Concelho");
            XmlNode localidadeNode = document.SelectSingleNode("//Localidade/Designacao");

            try
            {
                // AddressObject is assigned before its fields are set. If a node is missing, the
                // catch shows a warning and the exception does not escape, so the completion
                // handler still sends the partly filled object.
                AddressObject = new EnderecoCTT();
                AddressObject.Distrito = districtNode.InnerText;
                AddressObject.Concelho = concelhoNode.InnerText;
                AddressObject.Localidade = localidadeNode.InnerText;
                // The street array is sized to the matched Rua/Designacao nodes; zero matches
                // gives an empty array.
                AddressObject.Arruamentos = new string[xmlNodeList.Count];

                for (int i = 0; i < xmlNodeList.Count; i++)
                {
                    AddressObject.Arruamentos[i] = xmlNodeList[i].InnerText;
                }
            }
            catch
            {
                
                        Framework.MessageDispatcher.ViewMessage(Framework.ViewMessageImage.Warning, "Atenção", "O código postal inserido não existe, por favor verifique se o inseriu corretamente.");
                
            }
        }

        public class AddressArgs : EventArgs
        {
            public EnderecoCTT Data { get; set; }
        }
    }
}
