// Stand-in for the HigLabo mail libraries (HigLabo.Mime, HigLabo.Net.Smtp; not served): the SMTP client, message
// and address types the core's SmtpMailClient and MaillingBO use. The message is built as a MimeKit message and
// sent with the served MailKit SMTP client.
using System;
using System.Collections.Generic;
using System.IO;
using MailKit.Security;
using MimeKit;

namespace HigLabo.Mime
{
    public class MailAddress
    {
        public MailAddress(string value)
        {
            Value = value;
        }

        /// <summary>
        /// The address as written, with or without a display name.
        /// </summary>
        public string Value { get; set; }

        public override string ToString()
        {
            return Value;
        }
    }

    public class MailMessage
    {
        public MailMessage()
        {
            To = new List<MailAddress>();
            Cc = new List<MailAddress>();
            Bcc = new List<MailAddress>();
            Headers = new Dictionary<string, string>();
        }

        public MailAddress From { get; set; }

        public List<MailAddress> To { get; private set; }

        public List<MailAddress> Cc { get; private set; }

        public List<MailAddress> Bcc { get; private set; }

        public string Subject { get; set; }

        public string BodyText { get; set; }

        public Dictionary<string, string> Headers { get; private set; }
    }
}

namespace HigLabo.Net.Smtp
{
    using HigLabo.Mime;

    public enum SmtpEncryptedCommunication
    {
        No,
        Ssl,
        Tls
    }

    public enum SmtpAuthenticateMode
    {
        Auto,
        Plain,
        Login,
        CramMD5
    }

    /// <summary>
    /// A part of a message: an HTML body or a file attached.
    /// </summary>
    public class SmtpContent
    {
        public string Html { get; private set; }

        public string FilePath { get; private set; }

        public void LoadHtml(string html)
        {
            Html = html;
        }

        public void LoadFileData(string filePath)
        {
            FilePath = filePath;
        }
    }

    public class SmtpMessage : MailMessage
    {
        public SmtpMessage()
        {
            Contents = new List<SmtpContent>();
        }

        public List<SmtpContent> Contents { get; private set; }
    }

    public class SendMailResult
    {
        public bool SendSuccessful { get; set; }

        /// <summary>
        /// What went wrong when the message was not sent.
        /// </summary>
        public string State { get; set; }
    }

    public class SmtpClient
    {
        public SmtpClient()
        {
            Port = 25;
            ReceiveTimeout = 100000;
        }

        public string ServerName { get; set; }

        public string HostName { get; set; }

        public int Port { get; set; }

        /// <summary>
        /// Milliseconds.
        /// </summary>
        public int ReceiveTimeout { get; set; }

        public SmtpEncryptedCommunication EncryptedCommunication { get; set; }

        public bool Ssl
        {
            get { return EncryptedCommunication == SmtpEncryptedCommunication.Ssl; }
        }

        public string UserName { get; set; }

        public string Password { get; set; }

        public SmtpAuthenticateMode AuthenticateMode { get; set; }

        public SendMailResult SendMail(SmtpMessage message)
        {
            try
            {
                using (MailKit.Net.Smtp.SmtpClient client = new MailKit.Net.Smtp.SmtpClient())
                {
                    client.Timeout = ReceiveTimeout;
                    client.Connect(ServerName, Port, SecureOptions());
                    if (!string.IsNullOrEmpty(UserName))
                    {
                        client.Authenticate(UserName, Password);
                    }

                    client.Send(ToMimeMessage(message));
                    client.Disconnect(true);
                }

                return new SendMailResult { SendSuccessful = true, State = "Sent" };
            }
            catch (Exception ex)
            {
                return new SendMailResult { SendSuccessful = false, State = ex.Message };
            }
        }

        private SecureSocketOptions SecureOptions()
        {
            switch (EncryptedCommunication)
            {
                case SmtpEncryptedCommunication.Ssl:
                    return SecureSocketOptions.SslOnConnect;
                case SmtpEncryptedCommunication.Tls:
                    return SecureSocketOptions.StartTls;
                default:
                    return SecureSocketOptions.None;
            }
        }

        private static MimeMessage ToMimeMessage(SmtpMessage message)
        {
            MimeMessage mime = new MimeMessage();
            mime.From.Add(InternetAddress.Parse(message.From.Value));
            message.To.ForEach(x => mime.To.Add(InternetAddress.Parse(x.Value)));
            message.Cc.ForEach(x => mime.Cc.Add(InternetAddress.Parse(x.Value)));
            message.Bcc.ForEach(x => mime.Bcc.Add(InternetAddress.Parse(x.Value)));
            mime.Subject = message.Subject ?? string.Empty;
            foreach (KeyValuePair<string, string> header in message.Headers)
            {
                mime.Headers.Add(header.Key, header.Value);
            }

            BodyBuilder body = new BodyBuilder { TextBody = message.BodyText };
            foreach (SmtpContent content in message.Contents)
            {
                if (content.Html != null)
                {
                    body.HtmlBody = content.Html;
                }
                else if (content.FilePath != null && File.Exists(content.FilePath))
                {
                    body.Attachments.Add(content.FilePath);
                }
            }

            mime.Body = body.ToMessageBody();
            return mime;
        }
    }
}
