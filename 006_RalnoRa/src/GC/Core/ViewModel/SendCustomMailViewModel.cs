using System;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// An e-mail written at the point of sale to the document's customer (022 SendCustomMailView,
    /// the sales screens' SendCustomEmailRequest): to the customer's contact address unless
    /// changed, sent with the mailing's e-mail configuration.
    /// </summary>
    public class SendCustomMailViewModel : BindableBase
    {
        private readonly Entity _entity;

        public SendCustomMailViewModel(Entity entity)
        {
            _entity = entity;
            To = entity?.ContactEmail;
        }

        public string To { get; set; }

        public string Subject { get; set; }

        public string Body { get; set; }

        /// <summary>Sends the message; the response holds what kept it from going.</summary>
        public FunctionResponse Send()
        {
            var response = new FunctionResponse(true);
            if (string.IsNullOrWhiteSpace(To))
            {
                response.Success = false;
                response.AppendError(Language.Translate(45002));
                return response;
            }

            var engine = new HtmlMailingEngine(FunctionsMailling.Mailing);
            if (!engine.IsEmailConfigured(FunctionsMailling.Mailing))
            {
                response.Success = false;
                response.AppendError(Language.Translate("O envio de e-mails não está configurado."));
                return response;
            }

            var message = new MessageEntity { Layout = new EngineLayout(Subject ?? string.Empty, Body ?? string.Empty, false), Entity = _entity };
            message.AddRecipients(To.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries), RecipientType.Recipients);
            engine.NewTransmission();
            if (!engine.Send(message))
            {
                response.Success = false;
                foreach (string line in engine.GetLog())
                    response.AppendError(line);
            }
            return response;
        }
    }
}
