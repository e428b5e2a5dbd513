/*
 * Stores and loads e-mail configurations for each terminal, user and function. It creates the
 * missing function rows with defaults and sends mail over SMTP with MailKit. The send overloads
 * first resolve a configuration, then split a ';'-separated path list into PDF attachments and
 * replace placeholder tokens in the subject and body. They then hand everything to the
 * six-argument SendEmail and close the attachment streams afterwards. Token replacement reads two
 * shared sources: the MessageParameters of the singleton, which exists only after GetInstance has
 * run, and GlobalVars.GlobalDicUserVars.
 */
using System;
using System.Data;
using System.IO;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using RalnoRa.Utils;
using RalnoRa.Entities;
using RalnoRa.Data;

using MailKit.Net.Smtp;
using MimeKit;
using MimeKit.IO;



namespace RalnoRa.Business
{
    public class EmailConfigurationBO
    {

        /// <summary>
        /// Pairs an identifier with a value; the substitution code below works from the
        /// MessageParameters dictionary, not from instances of this type.
        /// </summary>
        public class MessageParameter
        {
            public string Identifier;
            public string Value;
        }
        
		/// <summary>
		/// Created on first use by GetInstance; DecorateMessage reads its MessageParameters
		/// directly, so until GetInstance has run, no token substitution takes place.
		/// </summary>
		private static EmailConfigurationBO _instance;
        /// <summary>
        /// Maps a literal token, brackets included, to the text that replaces it in subjects and
        /// bodies.
        /// </summary>
        public Dictionary<string, string> MessageParameters;

        public EmailConfigurationBO()
        {
            MessageParameters = new Dictionary<string, string>();
        }

        /// <summary>
        /// Creates the shared instance on the first call and seeds it with two tokens whose values
        /// start empty, so unless a caller assigns them, DecorateMessage removes those tokens from
        /// the text.
        /// </summary>
        public static EmailConfigurationBO GetInstance()
        {
            if (_instance == null)
            {
                _instance = new EmailConfigurationBO();
                _instance.MessageParameters = new Dictionary<string, string>();
                _instance.MessageParameters.Add("[DOCUMENT_DESCRIPTION]", "");
                _instance.MessageParameters.Add("[CUSTOMER_NAME]", "");
            }
            return _instance;
        }

        public static int DbInsert(EmailConfigurationBE emailConfiguration)
        {
            return Db.EmailConfigurationInsert(emailConfiguration);
        }

        public static int DbUpdate(EmailConfigurationBE emailConfiguration)
        {
            return Db.EmailConfigurationUpdate(emailConfiguration);
        }

        /// <summary>
        /// Updates each entry on its own and returns how many of the update calls returned 0; the
        /// loop goes on whatever each call returns, and an empty list gives 0.
        /// </summary>
        public static int DbUpdateList(List<EmailConfigurationBE> emailConfigs)
        {
            int result = 0;
            foreach (EmailConfigurationBE ec in emailConfigs)
            {
                if (Db.EmailConfigurationUpdate(ec) == 0)
                {
                    result++;
                }
            }
            return result;
        }

        public static int DbDelete(EmailConfigurationBE emailConfiguration)
        {
            return Db.EmailConfigurationDelete(emailConfiguration);
        }

        /// <summary>
        /// Looks for the function's row under terminal 0 and user 0 first. It uses the local
        /// terminal's row from IniFile.Terminal when nothing is found or the row found has
        /// ClientType IndexLess. The fallback result is returned even when it is null.
        /// </summary>
        public static EmailConfigurationBE DbSelect(EmailConfigurationId FunctionId)
        {
            EmailConfigurationBE emailConfigurationBE = Db.EmailConfigurationSelect(0, (int)FunctionId, 0); ;
            //On Terminal... if not found, try to find user independent function
            if (emailConfigurationBE == null || emailConfigurationBE.ClientType == ClientType.IndexLess)
            {
                emailConfigurationBE = Db.EmailConfigurationSelect(IniFile.Terminal, (int)FunctionId, 0);
            }
            return emailConfigurationBE;
        }

        /// <summary>
        /// Direct lookup with no fallback; UserId defaults to 0 when omitted.
        /// </summary>
        public static EmailConfigurationBE DbSelect(Int32 TerminalId, Int32 FunctionId, Int32 UserId = 0)
        {
            return Db.EmailConfigurationSelect(TerminalId, FunctionId, UserId);
        }

        /// <summary>
        /// Logs any database failure before passing it on to the caller.
        /// </summary>
        public static List<EmailConfigurationBE> DbSelectAll()
        {
            try
            {
                return Db.EmailConfigurationSelectAll();
            }
            catch (Exception e)
            {
                Log.Write(e);
                throw e;
            }
        }

        /// <summary>
        /// Returns the terminal-level configurations, for the local terminal when isTerminal is
        /// true and for terminal 0 otherwise. It creates any of functions 0 to 3 that has no row
        /// yet. Existing rows are first marked by FunctionId, then each unmarked index is inserted;
        /// a FunctionId outside 0 to 3 throws IndexOutOfRangeException.
        /// </summary>
        public static List<EmailConfigurationBE> DbSelectAllOfTerminal(Boolean isTerminal)
        {
            List<EmailConfigurationBE> result = new List<EmailConfigurationBE>();
            // One flag per function index 0 to 3; a flag that stays true means no row came back
            // for that function.
            Boolean[] terminalFunctions = { true, true, true, true };
            Int32 tId = 0;
            if (isTerminal)
            {
                tId = IniFile.Terminal;
            }
            else
            {
                tId = 0;
            }
            result = Db.EmailConfigurationSelectAllOfTerminal(tId);
            // A null from the data layer counts as no rows, so all four functions get created.
            if (result == null)
            {
                result = new List<EmailConfigurationBE>();
            }
            foreach (EmailConfigurationBE ect in result)
            {
                terminalFunctions[ect.FunctionId] = false;
            }
            for (int i = 0; i <= 3; i++)
            {
                if (terminalFunctions[i])
                {
                    // ConfigID joins the digits of IniFile.Terminal and the function index as text
                    // and parses the result: terminal 12 with function 3 gives "123", that is 123.
                    // The local terminal number is used even when tId is 0.
                    EmailConfigurationBE ec = new EmailConfigurationBE()
                    {
                        UserId = 0,
                        TerminalId = tId,
                        FunctionId = (Int32)i,
                        ConfigID = Convert.ToInt32(IniFile.Terminal.ToString() + ((Int32)i).ToString())
                    };
                    // Only rows whose insert returned 0 are added to the returned list; the others
                    // are left out.
                    if (Db.EmailConfigurationInsert(ec) == 0)
                    {
                        result.Add(ec);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Same pattern for a user's own configurations with TerminalId 0. Only indexes 0 to 2 are
        /// created when missing; a row with index 3 is still marked if present.
        /// </summary>
        public static List<EmailConfigurationBE> DbSelectAllOfUser(Int32 userId)
        {
            List<EmailConfigurationBE> result = new List<EmailConfigurationBE>();
            Boolean[] userFunctions = { true, true, true, true };
            result = Db.EmailConfigurationSelectAllOfUser(userId);
            if (result == null)
            {
                result = new List<EmailConfigurationBE>();
            }
            foreach (EmailConfigurationBE ect in result)
            {
                userFunctions[ect.FunctionId] = false;
            }
            for (int i = 0; i <= 2; i++)
            {
                if (userFunctions[i])
                {
                    // ConfigID comes from the local terminal number, not the user id: terminal 5
                    // with function 1 gives 51.
                    EmailConfigurationBE ec = new EmailConfigurationBE()
                    {
                        UserId = userId,
                        TerminalId = 0,
                        FunctionId = (Int32)i,
                        ConfigID = Convert.ToInt32(IniFile.Terminal.ToString() + ((Int32)i).ToString())
                    };
                    if (Db.EmailConfigurationInsert(ec) == 0)
                    {
                        result.Add(ec);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Loads the FDIA configuration for the local terminal through EmailConfigurationProvider
        /// and delegates to the overload below. A failure in the provider is written to the console
        /// and returns false.
        /// </summary>
        public static Boolean SendFdiaEmail(String pdfAttachment, DateTime date)
        {
            try
            {
                EmailConfigurationProvider emailConfigurationProvider = new EmailConfigurationProvider();
                RalnoRa.Entities.EmailConfigurationBE email = emailConfigurationProvider.Get(IniFile.Terminal, (int)RalnoRa.Utils.EmailConfigurationId.FDIA);
                return SendFdiaEmail(email,pdfAttachment,date);
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex);
                return false;
            }
        }



        /// <summary>
        /// Sends one or more PDFs to the configuration's receivers. Subject and body get both the
        /// MessageParameters tokens and the global user variables replaced.
        /// </summary>
        public static Boolean SendFdiaEmail(EmailConfigurationBE emailConfigurationBE, String pdfAttachment, DateTime date)
        {
            try
            {

                string[] fdiaDocuments;
                // A path without ';' becomes a one-element array; "a.pdf;b.pdf" becomes two
                // attachments.
                if (pdfAttachment.Contains(";"))
                {
                    fdiaDocuments = pdfAttachment.Split(';');
                }
                else
                {
                    fdiaDocuments = new string[] { pdfAttachment };
                }

                MimePart[] attachmentList = new MimePart[fdiaDocuments.Length];

                for(int i = 0; i < fdiaDocuments.Length; i++)
                {
                    // Each file is opened here; if one cannot be opened, the exception reaches the
                    // catch below and the method returns false without sending.
                    attachmentList[i] = GetMimePartFromFileForAttach(fdiaDocuments[i], "pdf", "pdf");
                }

                Boolean success = SendEmail(emailConfigurationBE, DecorateMessage(emailConfigurationBE.EmailSubject, GlobalVars.GlobalDicUserVars), GetBodyMimePartFromString(DecorateMessage(emailConfigurationBE.EmailBody, GlobalVars.GlobalDicUserVars)), attachmentList);
                // Streams are closed only after SendEmail returns, because the MimeContent reads
                // from them while the message is written during Send.
                DisposeAttachments(attachmentList);
                return success;
            }
            catch (Exception e)
            {
                Log.Write("SendFDiaEmail");
                Log.Write(e);

                return false;
            }
        }

        /// <summary>
        /// Sends an e-mail contain a PDF Document and information about a given tax invoice.
        /// </summary>
        /// <param name="pdfAttachment">Paths to the PDF documents</param>
        /// <param name="receiptmentEmail">E-mail to whom the message will be sent</param>
        /// <returns>(Boolean) Information to the program if e-mail was sent</returns>
        public static Boolean SendFcontaEmail(string[] pdfAttachment, string receiptmentEmail)
        {
            try
            {
                EmailConfigurationProvider emailConfigurationProvider = new EmailConfigurationProvider();
                // Reads the row for the local terminal with function 0 and user 0; its subject and
                // body become the message text.
                RalnoRa.Entities.EmailConfigurationBE email = emailConfigurationProvider.Get(IniFile.Terminal, 0, 0);

                string documents = string.Empty;
                // Joins the paths with ';' so the overload below can split them again:
                // {"a.pdf","b.pdf"} becomes "a.pdf;b.pdf".
                for (int i = 0; i < pdfAttachment.Length; i++)
                {
                    if (!string.IsNullOrEmpty(documents))
                    {
                        documents += ";";
                    }
                    documents += pdfAttachment[i];
                }
                return SendFcontaEmail(email, documents, receiptmentEmail, email.EmailSubject, email.EmailBody);

            }
            catch (Exception ex)
            {
               
                Console.WriteLine(ex.ToString());
               
                Log.Write(ex.ToString());
                return false;
            }
        }



        /// <summary>
        /// Sends the PDFs from the configured sender to the single address receiptmentEmail instead
        /// of the configured receivers. The subject is used as given, while the body only gets
        /// MessageParameters tokens replaced.
        /// </summary>
        public static Boolean SendFcontaEmail(EmailConfigurationBE emailConfigurationBE,String pdfAttachment, String receiptmentEmail, String subject, String body)
        {
            try
            {

                string[] fdiaDocuments;
                if (pdfAttachment.Contains(";"))
                {
                    fdiaDocuments = pdfAttachment.Split(';');
                }
                else
                {
                    fdiaDocuments = new string[] { pdfAttachment };
                }

                MimePart[] attachmentList = new MimePart[fdiaDocuments.Length];

                for (int i = 0; i < fdiaDocuments.Length; i++)
                {
                    attachmentList[i] = GetMimePartFromFileForAttach(fdiaDocuments[i], "pdf", "pdf");
                }

                Boolean success = SendEmail(emailConfigurationBE, new string[] { emailConfigurationBE.SenderEmail }, new string[] { receiptmentEmail }, subject, GetBodyMimePartFromString(DecorateMessage(body)), attachmentList);
                DisposeAttachments(attachmentList);
                return success;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                Log.Write(ex.ToString());
                return false;
            }
            
        }

        /// <summary>
        /// Sends a fixed plain-text message with no attachments to check the SMTP settings and
        /// returns SendEmail's result.
        /// </summary>
        public static Boolean SendTestEmail(EmailConfigurationBE emailConfigurationBE)
        {
            MimePart bodyMimePart = GetBodyMimePartFromString("Email de teste enviado pela aplicação " + Constant.ApplicationName);

            string[] receiverEmails = GetReceiverEmails(emailConfigurationBE);
            // GetReceiverEmails returns one empty string when no receiver is set; the test message
            // then goes to the sender's own address.
            if (receiverEmails.Length == 1 && string.IsNullOrEmpty(receiverEmails[0]))
            {
                receiverEmails[0] = emailConfigurationBE.SenderEmail;
            }

            return SendEmail(emailConfigurationBE, new string[] { emailConfigurationBE.SenderEmail },
                    receiverEmails, "Northwind POS - Email Teste",
                    bodyMimePart, null);
        }

        /// <summary>
        /// Sends an e-mail
        /// </summary>
        public static Boolean SendEmail(EmailConfigurationBE emailConfigurationBE, string subject, MimePart body, MimePart[] attachmentList)
        {
            // Sends from the configured sender to every non-empty receiver slot. With none set,
            // MailboxAddress.Parse rejects the empty placeholder and the call returns false.
            return SendEmail(emailConfigurationBE, new string[] { emailConfigurationBE.SenderEmail }, 
                GetReceiverEmails(emailConfigurationBE), 
                subject, 
                body, 
                attachmentList);
        }

        /// <summary>
        /// Sends an e-mail
        /// </summary>
        public static Boolean SendEmail(EmailConfigurationBE emailConfigurationBE, string[] fromEmails, string[] toEmails, string subject, MimePart body, MimePart[] attachmentList)
        {
            // Builds the message with the body first and then each attachment, connects,
            // authenticates with the configured user and password, sends and disconnects. Any
            // failure, including an address that MailboxAddress.Parse rejects, is logged and
            // returns false. The attachment streams are left for the caller to close.
            try
            {
                var email = new MimeMessage();
                // Add From Addresses
                for (int i = 0; i < fromEmails.Length; i++)
                {
                    email.From.Add(MailboxAddress.Parse(fromEmails[i]));
                }

                // Add To Addresses
                for (int i = 0; i < toEmails.Length; i++)
                {
                    email.To.Add(MailboxAddress.Parse(toEmails[i]));
                }

                email.Subject = subject;
                
                //Text Part
                var multipart = new Multipart();
                // A parameterless Multipart is multipart/mixed, so the text part shows as the
                // message and the PDFs as attachments.
                multipart.Add(body);   
                //Attachment
                if (attachmentList != null)
                {
                    for (int i = 0; i < attachmentList.Length; i++)
	                {
                        multipart.Add(attachmentList[i]);
	                }
                }

                email.Body = multipart;

                using (var client = new SmtpClient())
                {
                    // Passing false means the connection starts without SSL; MailKit may still
                    // switch to STARTTLS if the server offers it.
                    client.Connect(emailConfigurationBE.SmtpServer, emailConfigurationBE.SmtpPort, false);
                    client.Authenticate(emailConfigurationBE.SmtpUser, emailConfigurationBE.SmtpPassword);
                    
                    client.Send(email);
                    // Disconnect(true) sends QUIT to the server before closing the connection.
                    client.Disconnect(true);
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                Console.WriteLine(ex);
                return false;
            }
        }

        /// <summary>
        /// Opens the file stream here. The PDF send methods of this class dispose it after
        /// sending. A missing file throws to the caller.
        /// </summary>
        public static MimePart GetMimePartFromFileForAttach(string filename, string mediaType, string mediaSubtype)
        {
            try
            {

            // Content wraps the open file stream, Base64 is applied when the message is written,
            // and FileName keeps only the last path segment, so the local folders do not appear in
            // the mail.
            var att = new MimePart(mediaType, mediaSubtype)
            {
                Content = new MimeContent(File.OpenRead(filename), ContentEncoding.Default),
                ContentDisposition = new ContentDisposition(ContentDisposition.Attachment),
                ContentTransferEncoding = ContentEncoding.Base64,
                FileName = Path.GetFileName(filename)
            };
            return att;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Closes each part's file stream and skips null parts, contents or streams.
        /// </summary>
        private static void DisposeAttachments(MimePart[] attachmentList)
        {
            foreach (MimePart part in attachmentList)
            {
                if (part != null && part.Content != null && part.Content.Stream != null)
                    part.Content.Stream.Dispose();
            }
        }

        public static MimePart GetBodyMimePartFromString(string bodyText)
        {
            var body = new TextPart("plain")
            {
                Text = bodyText
            };

            return body;
        }

        /// <summary>
        /// Works in two passes: it counts the non-empty receiver slots, then copies them in slot
        /// order into an array of that size, closing the gaps. With slots 1 and 3 set, the count is
        /// 2 and the result is {ReceiverEmail1, ReceiverEmail3}.
        /// </summary>
        public static string[] GetReceiverEmails(EmailConfigurationBE emailConfigurationBE)
        {
            int iRowCount = 0;
            int iRow = 0;
            if (!String.IsNullOrEmpty(emailConfigurationBE.ReceiverEmail1))
                iRowCount++;
            if (!String.IsNullOrEmpty(emailConfigurationBE.ReceiverEmail2))
                iRowCount++;
            if (!String.IsNullOrEmpty(emailConfigurationBE.ReceiverEmail3))
                iRowCount++;
            if (!String.IsNullOrEmpty(emailConfigurationBE.ReceiverEmail4))
                iRowCount++;

            if (iRowCount > 0)
            {
                String[] arrayEmails = new String[iRowCount];
                if (!String.IsNullOrEmpty(emailConfigurationBE.ReceiverEmail1))
                {
                    arrayEmails[iRow] = emailConfigurationBE.ReceiverEmail1;
                    iRow++;
                }
                if (!String.IsNullOrEmpty(emailConfigurationBE.ReceiverEmail2))
                {
                    arrayEmails[iRow] = emailConfigurationBE.ReceiverEmail2;
                    iRow++;
                }
                if (!String.IsNullOrEmpty(emailConfigurationBE.ReceiverEmail3))
                {
                    arrayEmails[iRow] = emailConfigurationBE.ReceiverEmail3;
                    iRow++;
                }
                if (!String.IsNullOrEmpty(emailConfigurationBE.ReceiverEmail4))
                    arrayEmails[iRow] = emailConfigurationBE.ReceiverEmail4;
                return arrayEmails;
            }
            else
            {
                Console.WriteLine("No Email Receivers Configured!");
                Log.Write("No Email Receivers Configured!");
                // A one-element array holding an empty string marks the case with no receivers;
                // SendTestEmail checks for exactly this shape.
                return new String[] { String.Empty };
            }
        }

        #region Variables Functions/Properties

        /// <summary>
        /// Turns a user variable into text. A SqlQuery variable runs its Value as a query and
        /// returns the first column of the first row, or empty when there is no row or that value
        /// is NULL. A License variable returns its Value as stored, and Variable or any other type
        /// gives an empty string.
        /// </summary>
        public static string GetVarValue(UserVarsBE userVars)
        {
            if (userVars.Type == UserVarType.SqlQuery)
            {
                DataRow result = Db.CurrentDatabase.GetDataRow(userVars.Value);
                if (result != null && !result.IsNull(0))
                {
                    return result[0].ToString();
                }
                else
                {
                    return String.Empty;
                }
            }
            else
                if (userVars.Type == UserVarType.Variable)
                {
                    return String.Empty;
                }
                else
                    if (userVars.Type == UserVarType.License)
                    {
                        return userVars.Value;
                    }
                    else
                    {
                        return String.Empty;
                    }
        }

        /// <summary>
        /// Replaces each MessageParameters token in the message. A null message gives an empty
        /// string, and without the shared instance the text comes back unchanged.
        /// </summary>
        public static string DecorateMessage(string message)
        {
            string _message = "";

            if (message == null)
            {
                return _message;
            }

            if (_instance != null && _instance.MessageParameters != null)
            {
                foreach (KeyValuePair<string, string> k in _instance.MessageParameters)
                    message = message.Replace(k.Key, k.Value);
                _message = message;
            }
            else
            {
                _message = message;
            }

            return _message;
        }

        /// <summary>
        /// First replaces the MessageParameters tokens as the one-argument overload does. Then,
        /// when emailVars is not null, it replaces each bracketed token that names a global user
        /// variable with that variable's value.
        /// </summary>
        public static string DecorateMessage(string message,Dictionary<string, UserVarsBE> emailVars)
        {
            string _message = "";
            if (_instance != null && _instance.MessageParameters != null)
            {
                foreach (KeyValuePair<string, string> k in _instance.MessageParameters)
                    message = message.Replace(k.Key, k.Value);
                _message = message;
            }
            else
            {
                _message = message;
            }
            //Decorate message with email variables
            if (emailVars != null && message != null)
            {
                // \S* is greedy and stops only at whitespace, so "[A] x" yields "[A]", while
                // "[A][B]" with no space between is a single match whose name after stripping is
                // "AB".
                Regex emailVarsRegex = new Regex(@"(\[)\S*(\])");
                Match match = emailVarsRegex.Match(message);
                while (match.Success)
                {
                    string value = match.Value.Replace("[", String.Empty).Replace("]", String.Empty);
                    // The lookup goes to GlobalVars.GlobalDicUserVars; emailVars only decides
                    // whether this step runs. The name is upper-cased when the token is rebuilt,
                    // so a match "[total]" whose key is "total" replaces "[TOTAL]" in the text,
                    // not "[total]".
                    if (GlobalVars.GlobalDicUserVars.ContainsKey(value))
                    {
                        _message = _message.Replace("[" + value.ToUpper() + "]", GetVarValue(GlobalVars.GlobalDicUserVars[value]));
                    }
                    match = match.NextMatch();
                }
            }
            return _message;
        }

#endregion

    }
}
