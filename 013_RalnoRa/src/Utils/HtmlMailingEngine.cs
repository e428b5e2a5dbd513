/*
 * Sends e-mail for an application function either through an SMTP server or through a local
 * Outlook instance, choosing the channel from an email configuration stored in the database. A
 * function's usage record points to a configuration: SetEmailConfiguration loads both, and
 * ValidateEmailConfigInstance reloads them lazily before use when none is held. Send checks
 * recipients and client type, dispatches to the SMTP or Outlook path, saves a communication log
 * entry on success and appends translated lines to a log that NewTransmission resets. Both paths
 * turn inline data-URI images in HTML bodies into cid-linked attachments. Static helpers build
 * TextVariable trees and replace <<Key>> placeholders, while DecorateMessage substitutes literal
 * parameters and bracketed user variables.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Text;
using System.Text.RegularExpressions;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils.Engines;

namespace RalnoRa.Utils
{
    public class HtmlMailingEngine : IMailingEngine
    {
        /// <summary>
        /// Keys are the literal text that DecorateMessage searches for, and values are what
        /// replaces them. FillOldParameters writes "[CUSTOMERNAME]" here on every Send.
        /// </summary>
        public Dictionary<string, string> MessageParameters { get; set; } = new Dictionary<string, string>();
        private bool _displyaWindow;
        private bool _signature;
        private EmailConfiguration _emailConf;
        private EmailConfigurationUsage _emailUsageConf;
        private EmailConfigurationProvider _emailConfigurationProvider;
        private EmailConfigurationUsageProvider _emailConfigurationUsageProvider;
        /// <summary>
        /// Per-transmission messages returned by GetLog. NewTransmission swaps in a new list, so a
        /// list a caller got earlier stops receiving entries.
        /// </summary>
        private List<string> _log = new List<string>();
        /// <summary>
        /// Function used by ValidateEmailConfigInstance for lazy reloads. It is assigned only when
        /// SetEmailConfiguration(function) succeeds.
        /// </summary>
        private FunctionsMailling _function;
        /// <summary>
        /// Set by any failed Send and cleared only by NewTransmission, so it covers every send
        /// since the last reset.
        /// </summary>
        private bool _hasErrors;
        private readonly DbUniversal _currentDb;

        public bool OutlookSignature
        {
            get
            {
                return _signature;
            }
            set { _signature = value; }
        }

        /// <summary>
        /// Defaults to the Mailing function on the current database.
        /// </summary>
        public HtmlMailingEngine() :
            this(FunctionsMailling.Mailing, Db.CurrentDatabase)
        {
        }

        /// <summary>
        /// A null context falls back to Db.CurrentDatabase. The result of SetEmailConfiguration is
        /// ignored here, so a missing configuration only surfaces when a later call validates the
        /// instance.
        /// </summary>
        public HtmlMailingEngine(FunctionsMailling function, DbUniversal context = null)
        {
            _currentDb = context ?? Db.CurrentDatabase;

            _emailConfigurationProvider = new EmailConfigurationProvider(_currentDb.Connection());
            _emailConfigurationUsageProvider = new EmailConfigurationUsageProvider(_currentDb);

            SetEmailConfiguration(function);
        }

        /// <summary>
        /// Loads the usage record for the function and then its configuration. A missing usage, a
        /// usage with an empty configuration id, or a configuration that is missing or
        /// NotConfigured gives false. The fields may already have been overwritten by then, and
        /// _function keeps its previous value.
        /// </summary>
        public bool SetEmailConfiguration(FunctionsMailling function)
        {
            try
            {
                _emailUsageConf = _emailConfigurationUsageProvider.Get(function);
                if (_emailUsageConf == null)
                {
                    return false;
                }
                else if (_emailUsageConf.EmailConfigurationId == Guid.Empty)
                {
                    _log.Add("Invalida Email configuration id");
                    return false;
                }

                // The usage record only carries an id, so a second lookup fetches the actual SMTP
                // or Outlook settings.
                _emailConf = _emailConfigurationProvider.Get(_emailUsageConf.EmailConfigurationId);
                if (_emailConf == null || _emailConf.ClientType == EmailClientType.NotConfigured)
                {
                    return false;
                }
                _function = function;
                return true;
            }
            catch (Exception e)
            {
                // Provider failures are logged and reported as false rather than thrown to the
                // caller.
                Log.Write(e);
                return false;
            }
        }

        /// <summary>
        /// Accepts a configuration given directly when it has password, server, user and a port
        /// above zero, or when it is an Outlook client, which needs no SMTP fields.
        /// </summary>
        public bool SetEmailConfiguration(EmailConfiguration config)
        {
            if (config != null)
            {
                if ((!string.IsNullOrWhiteSpace(config.SmtpPassword) &&
                    !string.IsNullOrWhiteSpace(config.SmtpServer) &&
                    !string.IsNullOrWhiteSpace(config.SmtpUser) &&
                    config.SmtpPort > 0) ||
                    (config.ClientType == EmailClientType.Outlook))
                {
                    // No usage record belongs to a configuration given directly, so
                    // GetCurrentConfigUsage returns null afterwards.
                    _emailUsageConf = null;
                    _emailConf = config;
                    return true;
                }
            }
            // A rejected configuration clears both fields, so the next validation reloads them
            // from _function.
            _emailConf = null;
            _emailUsageConf = null;
            return false;
        }

        public EmailConfiguration GetCurrentConfig()
        {
            if (!ValidateEmailConfigInstance())
            {
                return null;
            }

            return _emailConf;
        }

        /// <summary>
        /// Before returning, it rewrites the usage layout's placeholders from obj, or from
        /// SolroMex.GetObject() when obj is null. The usage is returned only when its
        /// EmailConfigurationId equals the held configuration's Id, which excludes a configuration
        /// set directly.
        /// </summary>
        public EmailConfigurationUsage GetCurrentConfigUsage(object obj = null)
        {
            if (ValidateEmailConfigInstance())
            {
                EmailUsageLayoutContentHandler(obj);
            }

            return _emailUsageConf?.EmailConfigurationId == _emailConf?.Id
                ? _emailUsageConf
                : null;
        }

        /// <summary>
        /// Layout content variables replacement
        /// </summary>
        private void EmailUsageLayoutContentHandler(object obj = null)
        {
            // A missing usage gives empty content, and the null check below then skips the write.
            var content = _emailUsageConf?.Layout.Content ?? string.Empty;
            var variables = GetSystemVariables(new TextVariableGenerator(), obj, false);
            // variables is passed by ref so the data folder and data variables are appended to the
            // system list. The dictionary therefore lets system keys win over data keys with the
            // same name.
            var replacements = GetDataVariables(ref variables, new TextVariableGenerator(), obj, false);

            if (_emailUsageConf != null)
            {
                // The layout content is overwritten in place, so each call replaces placeholders
                // in text that earlier calls may already have changed.
                _emailUsageConf.Layout.Content = ReplaceVariables(content, replacements);
            }
        }

        /// <summary>
        /// Builds a folder entry keyed "SystemVariable" and then the variables of SolroMex, company
        /// information and the current employee, all parented under that folder. The generator's
        /// property buffer is cleared first, so every call starts from an empty buffer.
        /// </summary>
        public static List<TextVariable> GetSystemVariables(TextVariableGenerator variableGenerator, object obj, bool isDokType)
        {
            var variables = new List<TextVariable>();

            variableGenerator.ClearPropertyBuffer();

            variables.Add(new TextVariable
            {
                Caption = Localization.Language.Translate(42842),
                Key = "SystemVariable",
                IsFolder = true,
                ParentKey = ""
            });
            variables.AddRange(variableGenerator.GetVariables(SolroMex.GetObject(), "SystemVariable", "SolroMex", isDokType));
            variables.AddRange(variableGenerator.GetVariables(GlobalVars.GlobalXConfigBE.CompanyInformation, "SystemVariable", "CompanyInfo", isDokType));
            variables.AddRange(variableGenerator.GetVariables(GlobalVars.GlobalCurrentEmployee, "SystemVariable", "CurrentUser", isDokType));

            return variables;
        }

        /// <summary>
        /// Appends a "Data" folder and the data variables to the caller's list, then indexes the
        /// whole list by Key. For document types it also adds a "Lists" folder whose entries are
        /// renamed under "ObjLists".
        /// </summary>
        public static Dictionary<string, TextVariable> GetDataVariables(ref List<TextVariable> variables, TextVariableGenerator variableGenerator, object obj, bool isDokType)
        {
            // With no object, SolroMex.GetObject() supplies the data variables.
            if (obj == null)
            {
                obj = SolroMex.GetObject();
            }

            variables.Add(new TextVariable
            {
                Caption = Localization.Language.Translate(42843),
                Key = "Data",
                IsFolder = true,
                ParentKey = ""
            });

            if (isDokType)
            {
                // For document types the type name is stripped from keys. For example, with an
                // object of type Invoice, "Invoice.Number" becomes "Number" and a parent of
                // "Invoice.Lines" becomes "Lines".
                var objName = obj.GetType().Name;
                var columns = variableGenerator.GetVariables(obj, "Data");

                foreach (var col in columns)
                {
                    // The dot is part of the prefix test, so a key that equals the type name with
                    // no dot is left as it is.
                    if (col.Key.StartsWith(objName + "."))
                    {
                        col.Key = col.Key.Substring(objName.Length + 1);
                    }
                    if (col.ParentKey.StartsWith(objName + "."))
                    {
                        col.ParentKey = col.ParentKey.Substring(objName.Length + 1);
                    }
                }

                variables.AddRange(columns);

                var subLists = variableGenerator.GetListsVariables(obj, "Lists", true);

                foreach (var f1 in subLists)
                {
                    // Every direct child of "Lists" gets the same key "ObjLists", so the
                    // dictionary built below keeps only the first of them.
                    if (f1.ParentKey == "Lists")
                    {
                        f1.Key = "ObjLists";
                    }
                    else
                    {
                        // Here the prefix test has no dot, so "Invoice.Items" becomes
                        // "ObjLists.Items", keeping the dot that follows the type name.
                        if (f1.Key.StartsWith(objName))
                        {
                            f1.Key = "ObjLists" + f1.Key.Substring(objName.Length);
                        }
                        if (f1.ParentKey.StartsWith(objName))
                        {
                            f1.ParentKey = "ObjLists" + f1.ParentKey.Substring(objName.Length);
                        }
                    }
                }

                variables.Add(new TextVariable
                {
                    Caption = Localization.Language.Translate(42844),
                    Key = "Lists",
                    IsFolder = true,
                    ParentKey = ""
                });

                variables.AddRange(subLists);
            }
            else
            {
                // Outside document types the object's variables go under "Data" with their keys as
                // the generator returns them.
                variables.AddRange(variableGenerator.GetVariables(obj, "Data"));
            }

            var replacements = new Dictionary<string, TextVariable>();

            // Duplicate keys keep their first occurrence, so entries earlier in the list take
            // precedence.
            foreach (var item in variables)
            {
                if (!replacements.ContainsKey(item.Key))
                {
                    replacements.Add(item.Key, item);
                }
            }

            return replacements;
        }

        /// <summary>
        /// Content variables replacement
        /// </summary>
        public string ReplaceVariables(string input, Dictionary<string, TextVariable> replacements)
        {
            // This matches both raw <<Key>> and the HTML-encoded &lt;&lt;Key&gt;&gt;. Group 1
            // holds the key for the first form and group 2 for the second. The lazy groups keep
            // "<<A>> and <<B>>" as two separate matches.
            var regex = "<<(.*?)>>|&lt;&lt;(.*?)&gt;&gt;";

            return Regex.Replace(input, regex, (match) =>
            {
                // Group 1 succeeds only for the raw form, so the encoded form falls through to
                // group 2.
                var key = match.Groups[1].Success
                ? match.Groups[1].Value
                : match.Groups[2].Value;

                // Unknown keys return match.Value, leaving the placeholder text as it was. The
                // one-second timeout makes Regex.Replace throw RegexMatchTimeoutException on
                // pathological input.
                return replacements.TryGetValue(key, out var replacement)
                ? replacement.ExampleValue?.ToString()
                : match.Value;
            }, RegexOptions.None, TimeSpan.FromSeconds(1));
        }

        /// <summary>
        /// Checks against the function from the last successful SetEmailConfiguration.
        /// </summary>
        public bool IsEmailConfigured()
        {
            return IsEmailConfigured(_function);
        }

        /// <summary>
        /// The cached usage answers at once when it belongs to the requested function. Otherwise
        /// the providers are queried fresh, and that result is not stored in the engine's fields.
        /// </summary>
        public bool IsEmailConfigured(FunctionsMailling function)
        {
            // Called for its side effect: a missing configuration is reloaded for _function before
            // the cache is checked.
            ValidateEmailConfigInstance();

            if (_emailUsageConf?.Function == function && _emailConf != null)
            {
                return true;
            }

            EmailConfigurationUsage usage = _emailConfigurationUsageProvider.Get(function);
            if (usage == null)
            {
                return false;
            }

            EmailConfiguration conf = _emailConfigurationProvider.Get(usage.EmailConfigurationId);
            if (conf == null || conf.ClientType == EmailClientType.NotConfigured)
            {
                return false;
            }

            return true;
        }

        public void AddMessageParameter(string parameterKey, string parameterValue)
        {
            // The indexer overwrites an existing key instead of throwing on duplicates.
            MessageParameters[parameterKey] = parameterValue;
        }

        public string GetMessageParameter(string parameterKey)
        {
            // Dictionary's indexer throws KeyNotFoundException when the key has not been added.
            return MessageParameters[parameterKey];
        }

        /// <summary>
        /// Replacements run in dictionary enumeration order, so text inserted by one parameter can
        /// be matched by a later one. A null message gives an empty string.
        /// </summary>
        public string DecorateMessage(string message)
        {
            if (message == null)
            {
                return "";
            }

            if (MessageParameters != null)
            {
                foreach (KeyValuePair<string, string> item in MessageParameters)
                {
                    message = message.Replace(item.Key, item.Value);
                }
                return message;
            }
            else
            {
                return message;
            }
        }

        /// <summary>
        /// Literal parameters are applied first, then bracketed tokens such as [NAME] are filled
        /// from emailVars.
        /// </summary>
        public string DecorateMessage(string message, Dictionary<string, UserVarsBE> emailVars)
        {
            string modfiedText;

            if (MessageParameters != null)
            {
                foreach (KeyValuePair<string, string> item in MessageParameters)
                {
                    message = message.Replace(item.Key, item.Value);
                }
                modfiedText = message;
            }
            else
            {
                modfiedText = message;
            }

            if (emailVars != null)
            {
                // The values come from emailVars. Each bracketed token is matched on its own, and
                // tokens are found in the text after parameter replacement and looked up as
                // written, but the text searched for is the upper-case token.
                Regex r = new Regex(@"(\[)\S*?(\])", RegexOptions.None, new TimeSpan(0, 0, 5));
                for (Match x = r.Match(message); x.Success; x = x.NextMatch())
                {
                    string varName = x.Value.Replace("[", string.Empty).Replace("]", string.Empty);
                    if (emailVars.ContainsKey(varName))
                    {
                        // For example, a token [name] in the text looks up "name" in emailVars but
                        // replaces "[NAME]", so the lower-case token itself stays in the text.
                        modfiedText = modfiedText.Replace("[" + varName.ToUpper() + "]", GetVarValue(emailVars[varName]));
                    }
                }
            }

            return modfiedText;
        }

        /// <summary>
        /// SqlQuery runs Value as a query on Db.CurrentDatabase, not on the engine's context, and
        /// returns the first column of the row. No row or a DB null gives "". License returns Value
        /// unchanged. Variable and any other type give "".
        /// </summary>
        private string GetVarValue(UserVarsBE userVars)
        {
            if (userVars.Type == UserVarType.SqlQuery)
            {
                var dr = Db.CurrentDatabase.GetDataRow(userVars.Value);

                if (dr?.IsNull(0) == false)
                {
                    return dr[0].ToString();
                }

                return "";
            }
            else if (userVars.Type == UserVarType.Variable)
            {
                return "";
            }
            else if (userVars.Type == UserVarType.License)
            {
                return userVars.Value;
            }

            return "";
        }

        /// <summary>
        /// Rewrites each non-http img src in body to a cid: reference and returns pairs of
        /// generated content id and original src, which AttachImages later decodes as data URIs.
        /// </summary>
        public static List<KeyValuePair<string, string>> ParseImages(ref string body)
        {
            List<KeyValuePair<string, string>> images = new List<KeyValuePair<string, string>>();
            // Group 1 captures the src value up to a quote or space. A src with no quote that runs
            // straight into ">" has no such terminator and is not matched.
            string pattern = @"<img[^>]*?src\s*=\s*[""']?([^'"" >]+?)[ '""][^>]*?>";

            MatchCollection imgMatches = Regex.Matches(body, pattern, RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace | RegexOptions.CultureInvariant);
            string imageName = string.Empty;

            for (int i = 0; i < imgMatches.Count; i++)
            {
                string imgSrc = imgMatches[i].Groups[1].Value;

                // Remote images are left as links, so only embedded sources get content ids.
                if (imgSrc.StartsWith("http", StringComparison.InvariantCultureIgnoreCase))
                    continue;

                // A new GUID per image serves as both the cid and the temp file name, so repeated
                // sources still get distinct names.
                imageName = Guid.NewGuid().ToString();

                images.Add(new KeyValuePair<string, string>(imageName, imgSrc));
                // body is passed by ref, so the caller receives the rewritten HTML. It is changed
                // inside the loop, while the matches were taken from the original text.
                body = body.ReplaceFirst(imgSrc, $"cid:{imageName}");
            }

            return images;
        }

        /// <summary>
        /// Adds an HTML alternate view of the current body and links one resource per image, each
        /// read from a temp file and tagged with the image's content id.
        /// </summary>
        public static void AttachImages(MailMessage message, List<KeyValuePair<string, string>> images)
        {
            string imageExtension = string.Empty;
            string base64Image = string.Empty;
            string fileExtension = string.Empty;
            string source = string.Empty;
            string tempFile = string.Empty;
            int indexOfSemiColon = 0;
            int indexOfComma = 0;

            // The view is built from message.Body as it is now, so the cid-rewritten body must be
            // set before this call.
            AlternateView avHtml = AlternateView.CreateAlternateViewFromString(message.Body, null, "text/html");
            message.AlternateViews.Add(avHtml);

            for (int i = 0; i < images.Count; i++)
            {
                string html = images[i].Value;

                indexOfSemiColon = html.IndexOf(';');
                indexOfComma = html.IndexOf(',');
                // Assumes a data URI such as "data:image/png;base64,AAAA": the comma is at index
                // 21, so the payload starts at 22.
                base64Image = html.Substring(++indexOfComma);
                // Index 5 skips "data:". With the semicolon at 14, this gives "image/png".
                imageExtension = html.Substring(5, indexOfSemiColon - 5);
                fileExtension = html.Substring(11, indexOfSemiColon - 11);

                // A src that is not valid base64 makes FromBase64String throw FormatException,
                // which reaches Send's catch.
                byte[] imageBytes = Convert.FromBase64String(base64Image);
                // The file has no extension, and its name is the content id.
                tempFile = Path.Combine(Path.GetTempPath(), images[i].Key);

                File.WriteAllBytes(tempFile, imageBytes);

                // Every resource is declared as image/jpeg, whatever type the data URI names.
                LinkedResource r = new LinkedResource(tempFile, "image/jpeg");
                r.ContentId = images[i].Key;
                avHtml.LinkedResources.Add(r);
            }
        }

        #region IMailingEngine

        public void NewTransmission()
        {
            _hasErrors = false;
            _log = new List<string>();
        }

        /// <summary>
        /// Checks run in order: configuration, null message, recipients, then client type. Each
        /// failure after the null check records a translated log line and sets HasErrors. Any
        /// exception from the send paths is logged and turned into false.
        /// </summary>
        public bool Send(MessageEntity message)
        {
            if (!ValidateEmailConfigInstance())
            {
                return false;
            }

            if (message == null)
                return false;

            try
            {
                // Counting blank entries against Length also rejects an empty array, since 0
                // equals 0.
                if (message.Recipients.Count(string.IsNullOrWhiteSpace) == message.Recipients.Length)
                {
                    _log.Add(Localization.Language.Translate(45002));
                    _hasErrors = true;

                    return false;
                }

                if (_emailConf.ClientType != EmailClientType.XD && _emailConf.ClientType != EmailClientType.Outlook)
                {
                    _log.Add(Localization.Language.Translate(45004));
                    _hasErrors = true;
                    return false;
                }

                bool isSent = false;
                // Runs before either path so that "[CUSTOMERNAME]" reflects this message's entity.
                FillOldParameters(message.Entity);
                if (_emailConf.ClientType == EmailClientType.XD)
                {
                    isSent = SendEmailThroughSmtpClient(message);
                }
                else if (_emailConf.ClientType == EmailClientType.Outlook)
                {
                    isSent = SendEmailThroughOutlook(message);
                }

                if (isSent)
                {
                    // Saving the communication log has its own try, so a failed save is logged
                    // without turning a sent message into a failure.
                    if (message.Log != null)
                    {
                        message.Log.SendDate = DateTime.Now;
                        message.Log.Type = EntityCommunicationType.Email;
                        // Defaults SendedTo to the "To" recipients joined by "; ", which excludes
                        // CC and BCC.
                        if (string.IsNullOrWhiteSpace(message.Log.SendedTo))
                        {
                            message.Log.SendedTo = string.Join("; ", message.Recipients);
                        }
                        try
                        {
                            EntityCommunicationLogProvider provider = new EntityCommunicationLogProvider(_currentDb);
                            provider.Save(message.Log);
                        }
                        catch (Exception logException)
                        {
                            Log.Write(logException);
                        }
                    }
                    _log.Add(Localization.Language.Translate(45005, string.Join("; ", message.Recipients)));
                }
                else
                {
                    _log.Add(Localization.Language.Translate(45007, string.Join("; ", message.Recipients)));
                    _hasErrors = true;
                }
                return isSent;
            }
            catch (Exception e)
            {
                Log.Write(e);
                _log.Add(e.Message);
                _hasErrors = true;
                return false;
            }
        }

        /// <summary>
        /// Sends at startDate: at once when it is not in the future, otherwise in the background
        /// when that time comes (true then means the message was scheduled).
        /// </summary>
        public bool Send(EngineLayout layout, string[] recipients, DateTime startDate, string[] fileAttachments = null, string[] ccRecipients = null, string[] bccRecipients = null)
        {
            // For example, a startDate ten minutes ahead gives a ten-minute wait. A date now or in
            // the past sends synchronously and returns the real result.
            TimeSpan wait = startDate - DateTime.Now;
            if (wait <= TimeSpan.Zero)
            {
                return Send(layout, recipients, fileAttachments, ccRecipients, bccRecipients);
            }
            // The continuation's result is discarded, and it runs on a thread-pool thread that
            // writes to the same _log and _hasErrors. Task.Delay throws
            // ArgumentOutOfRangeException for waits longer than it accepts (about 24.8 days).
            System.Threading.Tasks.Task.Delay(wait).ContinueWith(t => Send(layout, recipients, fileAttachments, ccRecipients, bccRecipients));
            return true;
        }

        /// <summary>
        /// Wraps the arrays into a MessageEntity. A null array is skipped, so a null recipients
        /// list reaches Send(MessageEntity) with whatever Recipients the entity defaults to.
        /// </summary>
        public bool Send(EngineLayout layout, string[] recipients, string[] fileAttachments = null, string[] ccRecipients = null, string[] bccRecipients = null)
        {
            MessageEntity msg = new MessageEntity();
            msg.Layout = layout;

            if (recipients != null)
            {
                foreach (string recipient in recipients)
                {
                    msg.AddRecipient(recipient, RecipientType.Recipients);
                }
            }
            if (ccRecipients != null)
            {
                foreach (string recipient in ccRecipients)
                {
                    msg.AddRecipient(recipient, RecipientType.CC_Recipients);
                }
            }
            if (bccRecipients != null)
            {
                foreach (string recipient in bccRecipients)
                {
                    msg.AddRecipient(recipient, RecipientType.BCC_Recipients);
                }
            }

            if (fileAttachments != null)
            {
                foreach (string file in fileAttachments)
                {
                    msg.AddFileAttachment(file);
                }
            }

            return Send(msg);
        }

        public List<string> GetLog()
        {
            return _log;
        }

        public bool HasErrors
        {
            get { return _hasErrors; }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Reloads the usage and configuration for _function only when no usable configuration is
        /// held. Otherwise it returns true without touching the providers. Both fields are
        /// overwritten by the reload even when it fails.
        /// </summary>
        private bool ValidateEmailConfigInstance()
        {
            bool isValid = true;
            if (_emailConf == null || _emailConf.ClientType == EmailClientType.NotConfigured)
            {
                _emailUsageConf = _emailConfigurationUsageProvider.Get(_function);
                if (_emailUsageConf == null)
                {
                    return false;
                }
                _emailConf = _emailConfigurationProvider.Get(_emailUsageConf.EmailConfigurationId);
                if (_emailConf == null || _emailConf.ClientType == EmailClientType.NotConfigured)
                {
                    return false;
                }
            }
            return isValid;
        }

        /// <summary>
        /// Metoda koja vrsi slanje maila
        /// </summary>
        /// <param name="entityMessage">poruka sa primaocima i prilozima</param>
        /// <returns>true u slucaju uspeha u suprotnom false</returns>
        private bool SendEmailThroughSmtpClient(MessageEntity entityMessage)
        {
            if (!ValidateEmailConfigInstance())
            {
                return false;
            }

            if (entityMessage.Recipients == null || entityMessage.Recipients.Length == 0)
            {
                return false;
            }

            bool isSent = false;

            SmtpClient smtpClient = new SmtpClient(this._emailConf.SmtpServer, this._emailConf.SmtpPort);
            // The stored password is decrypted with SimpleCrypt, with the SMTP user passed as the
            // second argument.
            smtpClient.Credentials = new NetworkCredential(this._emailConf.SmtpUser,
                SimpleCrypt.Decrypt(this._emailConf.SmtpPassword, this._emailConf.SmtpUser));
            smtpClient.Port = this._emailConf.SmtpPort;
            smtpClient.Host = this._emailConf.SmtpServer;
            smtpClient.EnableSsl = this._emailConf.UseSSL;
            // Timeout is in milliseconds, so sends give up after 60 seconds.
            smtpClient.Timeout = 60000;

            MailMessage message = new MailMessage();
            // A blank SenderEmail falls back to the SMTP login, trimmed.
            string senderMail = _emailConf.SenderEmail;

            if (string.IsNullOrWhiteSpace(senderMail))
            {
                senderMail = this._emailConf.SmtpUser.Trim();
            }

            if (!string.IsNullOrWhiteSpace(_emailConf.SenderName))
            {
                message.Sender = new MailAddress(senderMail.Trim(), this._emailConf.SenderName.Trim());
            }
            else
            {
                message.Sender = new MailAddress(senderMail.Trim());
            }

            // From and Reply-To are both set to the sender, so replies go back to the configured
            // address.
            message.From = message.Sender;
            message.ReplyToList.Add(message.Sender);
            message.Subject = entityMessage.Layout.Subject;
            message.IsBodyHtml = entityMessage.Layout.HtmlContent;
            message.Body = entityMessage.Layout.Content;

            if (message.IsBodyHtml)
            {
                string htmlBody = message.Body;
                var images = ParseImages(ref htmlBody);

                // Body is replaced only when images were found, keeping the original HTML
                // otherwise.
                if (images.Count > 0)
                {
                    message.Body = htmlBody;
                    AttachImages(message, images);
                }
            }

            // CC, BCC and attachment arrays are iterated without null checks, so a null one throws
            // NullReferenceException, which Send catches.
            for (int i = 0; i < entityMessage.Recipients.Length; i++)
            {
                message.To.Add(entityMessage.Recipients[i]);
            }
            for (int i = 0; i < entityMessage.CcRecipients.Length; i++)
            {
                message.CC.Add(entityMessage.CcRecipients[i]);
            }
            for (int i = 0; i < entityMessage.BccRecipients.Length; i++)
            {
                message.Bcc.Add(entityMessage.BccRecipients[i]);
            }
            for (int i = 0; i < entityMessage.FileAttachments.Length; i++)
            {
                message.Attachments.Add(new Attachment(entityMessage.FileAttachments[i]));
            }

            try
            {
                // Sets a process-wide ServicePointManager callback that accepts a certificate only
                // when there are no SSL policy errors. Any failure to set it is ignored.
                ServicePointManager.ServerCertificateValidationCallback = delegate (object s, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors) { return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None; };
            }
            catch
            {
            }

            // Success is judged from this copy of the "To" list: recipients the server rejects are
            // removed from it.
            var mails = entityMessage.Recipients.ToList();
            try
            {
                smtpClient.Send(message);
            }
            catch (SmtpFailedRecipientsException ex)
            {
                // SmtpFailedRecipientsException derives from SmtpFailedRecipientException, so it
                // must be caught first. Each inner failure removes one address.
                foreach (SmtpFailedRecipientException innerEx in ex.InnerExceptions)
                {
                    ProcessException(innerEx, mails);
                }
            }
            catch (SmtpFailedRecipientException ex)
            {
                ProcessException(ex, mails);
            }
            catch (Exception ex)
            {
                // Any other failure empties the list so that the finally block reports false.
                mails.Clear();
                isSent = false;
                Log.Write(ex);
            }
            finally
            {
                // Disposing attachments closes the file streams opened by the Attachment
                // constructor.
                foreach (var attachment in message.Attachments)
                {
                    attachment.Dispose();
                }
                smtpClient.Dispose();
                // For example, with three "To" recipients and one rejected, two remain and the
                // send counts as success. Only a failure for every recipient, or another
                // exception, gives false.
                isSent = mails.Count >= 1;
            }
            return isSent;
        }

        private void ProcessException(SmtpFailedRecipientException ex, List<string> emails)
        {
            Log.Write(ex);
            var email = ex.FailedRecipient.Replace("<", "").Replace(">", "");
            if (emails.Contains(email))
            {
                emails.Remove(email);
            }
        }

        private bool SendEmailThroughOutlook(MessageEntity message)
        {
            if (!ValidateEmailConfigInstance())
            {
                return false;
            }
            if (message.Recipients == null || message.Recipients.Length == 0)
            {
                return false;
            }

            Microsoft.Office.Interop.Outlook.Application application;

            try
            {
                // An existing Outlook process is reused through the running object table, and a
                // new Application is created only when none is running or attaching fails.
                if (System.Diagnostics.Process.GetProcessesByName("OUTLOOK").Length > 0)
                {
                    application = System.Runtime.InteropServices.Marshal.GetActiveObject("Outlook.Application") as Microsoft.Office.Interop.Outlook.Application;
                }
                else
                {
                    application = new Microsoft.Office.Interop.Outlook.ApplicationClass();
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                application = new Microsoft.Office.Interop.Outlook.ApplicationClass();
            }
            Microsoft.Office.Interop.Outlook.MailItem mail = (Microsoft.Office.Interop.Outlook.MailItem)application.CreateItem(Microsoft.Office.Interop.Outlook.OlItemType.olMailItem);

            mail.Subject = message.Layout.Subject;
            // Images and the signature are handled only for non-empty HTML. Plain text goes into
            // Body with no signature.
            if (message.Layout.HtmlContent && !string.IsNullOrWhiteSpace(message.Layout.Content))
            {
                string modifiedMessage = message.Layout.Content;
                var images = HtmlMailingEngine.ParseImages(ref modifiedMessage);

                if (images.Count > 0)
                {
                    AttachImages(mail, images);
                }
                // The signature is appended after the message HTML only when OutlookSignature is
                // true.
                mail.HTMLBody = modifiedMessage + (_signature ? ReadOutlookSignature() : "");
            }
            else
            {
                mail.Body = message.Layout.Content;
            }

            // Each address is resolved against Outlook's address book. CC and BCC entries are
            // added to the same collection and marked by their Type.
            Microsoft.Office.Interop.Outlook.Recipients ownerNotification = mail.Recipients;

            for (int i = 0; i < message.Recipients.Length; i++)
            {
                ownerNotification.Add(message.Recipients[i]).Resolve();
            }
            for (int i = 0; i < message.CcRecipients.Length; i++)
            {
                var recipient = ownerNotification.Add(message.CcRecipients[i]);
                recipient.Type = (int)Microsoft.Office.Interop.Outlook.OlMailRecipientType.olCC;
                recipient.Resolve();
            }
            for (int i = 0; i < message.BccRecipients.Length; i++)
            {
                var recipient = ownerNotification.Add(message.BccRecipients[i]);
                recipient.Type = (int)Microsoft.Office.Interop.Outlook.OlMailRecipientType.olBCC;
                recipient.Resolve();
            }
            for (int i = 0; i < message.FileAttachments.Length; i++)
            {
                // Paths are made absolute because Outlook does not resolve them against this
                // process's working directory.
                mail.Attachments.Add(Path.GetFullPath(message.FileAttachments[i]), Microsoft.Office.Interop.Outlook.OlAttachmentType.olByValue, Type.Missing, Type.Missing);
            }

            // With several accounts, the one whose SMTP address matches SmtpUser
            // case-insensitively sends the mail. If none matches, Outlook's default account is
            // used.
            if (application.Session.Accounts.Count > 1 && !string.IsNullOrEmpty(_emailConf.SmtpUser))
            {
                foreach (Microsoft.Office.Interop.Outlook.Account account in application.Session.Accounts)
                {
                    if (_emailConf.SmtpUser.Equals(account.SmtpAddress, StringComparison.InvariantCultureIgnoreCase))
                    {
                        mail.SendUsingAccount = account;
                        break;
                    }
                }
            }

            // When true, Display(true) opens the item modally for the user instead of sending it.
            // Either way the method returns true, and interop exceptions propagate to Send.
            if (_displyaWindow == true)
            {
                mail.Display(true);
            }
            else
            {
                mail.Send();
            }

            ownerNotification = null;
            mail = null;
            application = null;
            return true;
        }

        /// <summary>
        /// Returns the HTML of the first *.htm file in the user's Outlook signature folder, or an
        /// empty string when the folder or a file is missing.
        /// </summary>
        private string ReadOutlookSignature()
        {
            string signatureDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Microsoft\Signatures";
            string signature = string.Empty;

            DirectoryInfo signatureFolder = new DirectoryInfo(signatureDir);
            if (signatureFolder.Exists)
            {
                FileInfo[] signatures = signatureFolder.GetFiles("*.htm");
                if (signatures.Length > 0)
                {
                    // Encoding.Default is the system ANSI code page, which applies when the file
                    // has no byte-order mark.
                    signature = new StreamReader(signatures[0].FullName, Encoding.Default).ReadToEnd();
                    if (!string.IsNullOrEmpty(signature))
                    {
                        string filenameWithoutExtension = signatures[0].Name.Replace(signatures[0].Extension, string.Empty);
                        // Relative "Name_files/" references are made absolute, so for Work.htm
                        // "Work_files/" becomes "<AppData>\Microsoft\Signatures/Work_files/",
                        // letting the signature's images resolve outside that folder.
                        signature = signature.Replace(filenameWithoutExtension + "_files/", signatureDir + "/" + filenameWithoutExtension + "_files/");
                    }

                }
            }

            return signature;
        }

        /// <summary>
        /// Makes sure "[CUSTOMERNAME]" exists in MessageParameters and fills it from the entity.
        /// </summary>
        private void FillOldParameters(IPersonalDataHolder entity)
        {
            if (!this.MessageParameters.ContainsKey("[CUSTOMERNAME]"))
                this.MessageParameters.Add("[CUSTOMERNAME]", "");

            // A null entity leaves whatever value an earlier Send stored.
            if (entity != null)
            {
                // The exact-type test means subclasses of Entity use ContactName rather than Name.
                if (entity.GetType() == typeof(Entity))
                    this.MessageParameters["[CUSTOMERNAME]"] = ((Entity)entity).Name;
                else
                    this.MessageParameters["[CUSTOMERNAME]"] = entity.ContactName;
            }
        }

        /// <summary>
        /// Decodes each data-URI image to a temp file and adds it to the Outlook item as a by-value
        /// attachment. The image then gets the content id that ParseImages wrote into the HTML.
        /// </summary>
        private void AttachImages(Microsoft.Office.Interop.Outlook.MailItem message, List<KeyValuePair<string, string>> images)
        {
            string imageExtension = string.Empty;
            string base64Image = string.Empty;
            string fileExtension = string.Empty;
            string source = string.Empty;
            string tempFile = string.Empty;
            int indexOfSemiColon = 0;
            int indexOfComma = 0;

            for (int i = 0; i < images.Count; i++)
            {
                string html = images[i].Value;

                indexOfSemiColon = html.IndexOf(';');
                indexOfComma = html.IndexOf(',');
                base64Image = html.Substring(++indexOfComma);
                // With "data:image/png;base64,..." this gives "image/png", which becomes the
                // attachment's MIME tag below.
                imageExtension = html.Substring(5, indexOfSemiColon - 5);
                fileExtension = html.Substring(11, indexOfSemiColon - 11);

                byte[] imageBytes = Convert.FromBase64String(base64Image);
                tempFile = Path.Combine(Path.GetTempPath(), images[i].Key);

                File.WriteAllBytes(tempFile, imageBytes);

                const string PR_ATTACH_MIME_TAG = "http://schemas.microsoft.com/mapi/proptag/0x370E001F";
                const string PR_ATTACH_CONTENT_ID = "http://schemas.microsoft.com/mapi/proptag/0x3712001F";

                var attachment = message.Attachments.Add(tempFile, Microsoft.Office.Interop.Outlook.OlAttachmentType.olByValue, null, "");
                // Setting the MIME tag and content id through PropertyAccessor lets the cid:
                // references in HTMLBody show the attachment inline.
                attachment.PropertyAccessor.SetProperty(PR_ATTACH_MIME_TAG, imageExtension);
                attachment.PropertyAccessor.SetProperty(PR_ATTACH_CONTENT_ID, images[i].Key);
            }
        }

        #endregion
    }
}
