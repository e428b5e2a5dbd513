using System;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Scales
{
    /// <summary>
    /// Communicates the sections of a Maxima scale: what each section asks for (ticket header,
    /// advertising, barcode format, taxes, families, sellers, items and keyboard) is sent through
    /// ScaleUtils, one transfer per table.
    /// </summary>
    public static class MaximaUtils
    {
        /// <summary>
        /// Makes the scale's settings the ones the transfers use and checks that the scale answers.
        /// </summary>
        public static bool InitMaxima(ScaleConfiguration scaleConfiguration)
        {
            if (scaleConfiguration == null || string.IsNullOrWhiteSpace(scaleConfiguration.IP))
            {
                return false;
            }

            GlobalVars.GlobalScaleConfiguration = scaleConfiguration;
            MaximaManager manager = new MaximaManager(scaleConfiguration);
            int returnValue;
            manager.ReadDisplay(out returnValue);
            return manager.HandleResponse(returnValue);
        }

        /// <summary>
        /// Sends one section. sectionCommunicated tells whether anything was sent; every table that
        /// the scale refused adds an error.
        /// </summary>
        public static FunctionResponse<ScaleResponse> CommunicateSection(ScaleSection section, ScaleConfiguration scaleConfiguration, out bool sectionCommunicated)
        {
            FunctionResponse<ScaleResponse> response = new FunctionResponse<ScaleResponse>(true);
            sectionCommunicated = false;
            if (section == null)
            {
                return response;
            }

            GlobalVars.GlobalScaleConfiguration = scaleConfiguration;
            string sectionNumber = section.SectionNumber.ToString();
            bool useOfferPrice;
            Send(response, section.SendTicketHeaderConfiguration, () => ScaleUtils.SendTicketHeaderConfiguration(sectionNumber), ref sectionCommunicated);
            Send(response, section.SendAdvertisingConfiguration, () => ScaleUtils.SendAdvertisingConfiguration(sectionNumber), ref sectionCommunicated);
            Send(response, section.SendBarcodeConfiguration, () => ScaleUtils.SendBarcodeConfiguration(sectionNumber), ref sectionCommunicated);
            Send(response, section.SendTaxesTable, () => ScaleUtils.SendTaxesTable(sectionNumber), ref sectionCommunicated);
            Send(response, section.SendFamiliesTable, () => ScaleUtils.SendFamiliesTable(sectionNumber), ref sectionCommunicated);
            Send(response, section.SendSellersTable, () => ScaleUtils.SendSellersTable(sectionNumber), ref sectionCommunicated);
            Send(response, section.SendItemsTable, () => ScaleUtils.SendItemsTable(section, out useOfferPrice), ref sectionCommunicated);
            Send(response, section.SendTableKeysItem, () => ScaleUtils.SendTableKeysItem(section), ref sectionCommunicated);
            return response;
        }

        /// <summary>
        /// Closes what the gateway library may still hold open for the scale.
        /// </summary>
        public static void CloseMaxima(ScaleConfiguration scaleConfiguration)
        {
            xGatDLL.closesockets();
        }

        private static void Send(FunctionResponse<ScaleResponse> response, bool wanted, Func<bool> send, ref bool sent)
        {
            if (!wanted)
            {
                return;
            }

            if (send())
            {
                sent = true;
            }
            else
            {
                response.AppendError(Language.Translate(41830));
            }
        }
    }
}
