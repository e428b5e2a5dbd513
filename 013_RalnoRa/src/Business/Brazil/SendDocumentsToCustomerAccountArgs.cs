/*
 * Holds the mailing engine and message entity passed together to a customer document send.
 */
using RalnoRa.Utils;

namespace RalnoRa.Business.Brazil
{
    class SendDocumentsToCustomerAccountArgs
    {
        public HtmlMailingEngine HtmlMailingEngine { get; set; }
        public MessageEntity Entity { get; set; }
    }
}
