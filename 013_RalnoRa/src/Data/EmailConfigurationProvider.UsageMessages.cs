using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    public partial class EmailConfigurationProvider
    {
        /// <summary>
        /// Placeholder-to-value map used by DecorateMessage; callers fill it before decorating.
        /// </summary>
        public Dictionary<string, string> MessageParameters = new Dictionary<string, string>();

        /// <summary>
        /// The account and message of an e-mail use in the older single-record form: the use of
        /// the function (FunctionsMailling number) set exactly for the user (userId &gt; 0), else
        /// for the terminal (terminalId &gt; 0), else for the company, joined with its account.
        /// Null when that use or its account is not set.
        /// </summary>
        public EmailConfigurationBE Get(int terminalId, int functionId, int userId = 0)
        {
            EmailConfigurationUsageProvider usageProvider = new EmailConfigurationUsageProvider();
            FunctionsMailling function = (FunctionsMailling)functionId;
            EmailConfigurationUsage usage = userId > 0 ? usageProvider.Get(EmailEntityType.User, userId.ToString(), function)
                : terminalId > 0 ? usageProvider.Get(EmailEntityType.Terminal, terminalId.ToString(), function)
                : usageProvider.Get(EmailEntityType.General, "0", function);
            EmailConfiguration account = usage == null ? null : Get(usage.EmailConfigurationId);
            if (account == null)
                return null;

            List<string> recipients = usage.Recipients ?? new List<string>();
            return new EmailConfigurationBE
            {
                TerminalId = terminalId,
                FunctionId = functionId,
                UserId = userId,
                ClientType = account.ClientType,
                SmtpServer = account.SmtpServer,
                SmtpPort = account.SmtpPort,
                UseSSL = account.UseSSL,
                SmtpUser = account.SmtpUser,
                SmtpPassword = account.SmtpPassword,
                SenderName = account.SenderName,
                SenderEmail = account.SenderEmail,
                ReceiverEmail1 = recipients.ElementAtOrDefault(0),
                ReceiverEmail2 = recipients.ElementAtOrDefault(1),
                ReceiverEmail3 = recipients.ElementAtOrDefault(2),
                ReceiverEmail4 = recipients.ElementAtOrDefault(3),
                EmailSubject = usage.Layout?.Subject,
                EmailBody = usage.Layout?.Content
            };
        }

        /// <summary>
        /// Replaces each MessageParameters key with its value; a null message gives "".
        /// </summary>
        public string DecorateMessage(string message)
        {
            if (message == null)
                return string.Empty;
            foreach (KeyValuePair<string, string> pair in MessageParameters ?? new Dictionary<string, string>())
                message = message.Replace(pair.Key, pair.Value);
            return message;
        }
    }
}
