using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities;

namespace RalnoRa.Utils
{
    /// <summary>
    /// An e-mail to send with HtmlMailingEngine: its layout (subject and content), the recipients
    /// by kind, the files to attach, the entity it concerns and the log entry written once sent.
    /// </summary>
    public class MessageEntity
    {
        private readonly List<string> _recipients = new List<string>();
        private readonly List<string> _ccRecipients = new List<string>();
        private readonly List<string> _bccRecipients = new List<string>();
        private readonly List<string> _fileAttachments = new List<string>();

        public MessageEntity()
        {
        }

        /// <summary>
        /// A message with the layout and recipients of an e-mail usage; the recipients are added
        /// as the given kind (the main recipients unless told).
        /// </summary>
        public MessageEntity(EmailConfigurationUsage usage, RecipientType recipientType = RecipientType.Recipients)
        {
            if (usage == null) {
                return;
            }
            Layout = usage.Layout;
            if (usage.Recipients != null) {
                foreach (var recipient in usage.Recipients) {
                    AddRecipient(recipient, recipientType);
                }
            }
        }

        public EngineLayout Layout { get; set; }

        public IPersonalDataHolder Entity { get; set; }

        public EntityCommunicationLog Log { get; set; }

        public string[] Recipients => _recipients.ToArray();

        public string[] CcRecipients => _ccRecipients.ToArray();

        public string[] BccRecipients => _bccRecipients.ToArray();

        public string[] FileAttachments => _fileAttachments.ToArray();

        /// <summary>
        /// Adds an address to the recipients of the given kind; blank addresses are left out.
        /// </summary>
        public void AddRecipient(string address, RecipientType recipientType)
        {
            if (string.IsNullOrWhiteSpace(address)) {
                return;
            }
            switch (recipientType) {
                case RecipientType.CC_Recipients:
                    _ccRecipients.Add(address.Trim());
                    break;
                case RecipientType.BCC_Recipients:
                    _bccRecipients.Add(address.Trim());
                    break;
                default:
                    _recipients.Add(address.Trim());
                    break;
            }
        }

        public void AddRecipients(string[] addresses, RecipientType recipientType)
        {
            if (addresses != null) {
                foreach (var address in addresses) {
                    AddRecipient(address, recipientType);
                }
            }
        }

        public void AddFileAttachment(string path)
        {
            if (!string.IsNullOrWhiteSpace(path)) {
                _fileAttachments.Add(path);
            }
        }

        public void AddFileAttachment(string[] paths)
        {
            if (paths != null) {
                foreach (var path in paths) {
                    AddFileAttachment(path);
                }
            }
        }
    }
}
