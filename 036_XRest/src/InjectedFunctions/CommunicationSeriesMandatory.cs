/*
 * Lets an operator in Portugal switch the mandatory series identification code on or off and set
 * the date it takes effect. A hidden nested properties class allows both loading and execution
 * only for the client country code 351. ExecuteFunction then runs a fixed sequence. It asks for a
 * daily password, opens a dialog prefilled from the shared configuration, writes the answers back
 * into that same configuration object and saves it through ConfigProvider.
 */
using System;
using System.Collections.Generic;

using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest.InjectedFunctions
{
    [FunctionDescription("Configuração obrigatoriedade comunicação de séries")]
    public class CommunicationSeriesMandatory : XDFunction
    {
        /// <summary>
        /// Built once per function instance, so GetFunctionProperties hands back the same object on
        /// every call.
        /// </summary>
        private readonly CommunicationSeriesMandatoryProperties _functionProperties = new CommunicationSeriesMandatoryProperties();

        private class CommunicationSeriesMandatoryProperties : FunctionProperties
        {
            public override bool CanBeLoaded() => SolroMex.ClientCountryCode == 351; //Portugal (PT)

            public override bool CanExecute() => SolroMex.ClientCountryCode == 351; //Portugal (PT)

            public override string UnableToExecuteMessage => "";

        }

        public void ExecuteFunction(ItemsSelectionWT functionPanel, string buttonParameter)
        {
            var customerMessage = "Deseja continuar e alterar a informação relativa à obrigatoriedade de comunicação de séries?";
            var today = DateTime.Today;
            // The expected password is a fixed prefix followed by today's date as two-digit day,
            // two-digit month and four-digit year, so it changes each day. A wrong or cancelled
            // entry ends the function without touching the configuration.
            if (MessageDispatcher.ValidateFunctionPassword("Obrigatoriedade Comunicação Séries", customerMessage, "<PARTNER_PASSWORD_PREFIX>" + today.ToString("ddMMyyyy")))
            {
                var mandatorySeriesIdentificationCode = GlobalVars.GlobalXConfigBE.OtherConfigurations.MandatorySeriesIdentificationCode;
                var seriesIdentificationCodeDate = GlobalVars.GlobalXConfigBE.OtherConfigurations.SeriesIdentificationCodeDate;
                // An unset date holds DateTime's default value, which makes no sense as a prefill,
                // so the dialog starts from a fixed fallback date instead.
                if (seriesIdentificationCodeDate == default(DateTime))
                {
                    seriesIdentificationCodeDate = new DateTime(2023, 1, 1);
                }
                RequestItem<bool> mandatoryCommunication = new RequestItem<bool>("Ativar obrigatoriedade código identificador da série: ", mandatorySeriesIdentificationCode) { CaptionPosition = LabelPosition.Left };
                RequestItem<DateTime> comunicationCodeDate = new RequestItem<DateTime>("Data a partir do qual entra em vigor: ", seriesIdentificationCodeDate) { CaptionPosition = LabelPosition.Left };
                RequestItemGroup[] requestItems = new RequestItemGroup[]
                {
                    new RequestItemGroup(string.Empty)
                    {
                        Orientation = ItemGroupOrientation.Horizontal,
                        AllowGroupActivation = false,
                        Content = new List<BaseRequestItem> { mandatoryCommunication, comunicationCodeDate }
                    }
                };
                // Returns false when the dialog is dismissed, and both settings then stay as they
                // were.
                if (MessageDispatcher.RequestData("Obrigatoriedade Comunicação Séries", 450, 0, requestItems))
                {
                    // The values are copied into the shared configuration before saving because
                    // Save receives that object, not the dialog items.
                    GlobalVars.GlobalXConfigBE.OtherConfigurations.MandatorySeriesIdentificationCode = mandatoryCommunication.Value;
                    GlobalVars.GlobalXConfigBE.OtherConfigurations.SeriesIdentificationCodeDate = comunicationCodeDate.Value;

                    ConfigProvider configProvider = new ConfigProvider();
                    if (configProvider.Save(GlobalVars.GlobalXConfigBE.OtherConfigurations))
                    {
                        MessageDispatcher.ViewMessage("Gravação", "Informação gravada com sucesso.");
                    }
                    else
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Error, "Gravação", "Ocorreu um erro ao gravar a informação.");
                    }
                }
            }
        }

        public string GetFunctionName() => "COMMUNICATION_SERIES_MANDATORY";

        public FunctionProperties GetFunctionProperties() => _functionProperties;
    }
}
