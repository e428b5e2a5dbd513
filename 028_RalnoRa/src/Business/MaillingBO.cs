/*
 * Sends customer emails over SMTP with System.Net.Mail, either in bulk to a range of customers or
 * one at a time for documents, ad-hoc messages or configuration-only alerts. The range constructor
 * loads the customers and creates the temporary folders. Callers then fill CustomerFileAttachments
 * with each customer's "Extract" file before calling SendMailing. SendMailing resolves a mailing
 * configuration, can render per-customer HTML layouts, and sends each customer's mail with up to
 * three attempts, collecting problems for GetErrors. Every send path shares the cached _emailConf,
 * _currentEntity and the provider's MessageParameters placeholders, which must be set before
 * DecorateMessage builds the subject and body.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;

using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using RalnoRa.Utils.Engines;
using RalnoRa.Utils.Printing;

using HigLabo.Mime;
using System.Net.Mail;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;

namespace RalnoRa.Business
{
	public class MaillingBO
	{
		public delegate void CustomerExtractProgressEventHandler(int currentId, Entity currentCustomer);
		public event CustomerExtractProgressEventHandler CustomerExtractProgress;

		/// <summary>
		/// Raised by SendMailing before each customer is checked, with a 1-based position (i + 1).
		/// It also fires for customers that are then skipped for a missing email or extract.
		/// </summary>
		public delegate void EmailSendProgressEventHandler(int currentId, Account currentEntity);
		public event EmailSendProgressEventHandler EmailProgress;

		public delegate void LiquidationWarningProgressEventHandler(int currentId, Entity currentCustomer);
		public event LiquidationWarningProgressEventHandler LiquidationWarningProgress;

		/// <summary>
		/// These values are passed as the function id to EmailConfigurationProvider.Get.
		/// SendMailing uses Mailing, and SendDocument and SendEmail use Documents.
		/// </summary>
		public enum Functions { Documents = 0, DayClose = 1, Mailing = 2 }

		#region Private Varianbles

		private DateTime _startDate;
		private DateTime _endDate;

		private List<Entity> _entities;
		private Account _currentEntity;
		private List<CustomerFileAttachment> _fileAttachments;
		/// <summary>
		/// Keyed by the entity object itself and filled only when a layout with a non-empty Guid is
		/// given. The per-customer lookup uses _currentEntity as the key, so Engine.Process must
		/// key on the same instances held in _entities.
		/// </summary>
		private Dictionary<object, EngineLayout> _entitiesLayouts;
		/// <summary>
		/// Holds the index of the first customer not processed when StopSend interrupts the loop.
		/// </summary>
		private int _lastCustomerSend;
		private EmailConfigurationProvider _emailConfigurationProvider;
		/// <summary>
		/// Cached once resolved. SendDocument and SendEmail reuse any non-null value, including one
		/// left by SendMailing or SetEmailConfiguration.
		/// </summary>
		private EmailConfigurationBE _emailConf;

		/// <summary>
		/// Relative paths, so both resolve against the process working directory.
		/// </summary>
		private string _customerExtractPath = "tmpCustomerExtract" + Path.DirectorySeparatorChar;
		private string _customerLiquidationWarningPath = "tmpCustomerWarning" + Path.DirectorySeparatorChar;

		/// <summary>
		/// Nothing in the class sets this back to false, so after StopSend a later SendMailing on
		/// the same instance stops at the first customer.
		/// </summary>
		private bool _stopSend = false;
		/// <summary>
		/// Holds one newline-terminated line per customer problem; GetErrors hands the text out and
		/// empties it.
		/// </summary>
		private string _sendErrors = "";

		// variaveis do enviod e email teste
		private string _testEmail;
		/// <summary>
		/// When true, SendMailing sends every customer's mail only to _testEmail and skips both the
		/// contact-email check and the configured extra receivers. The Extract attachment is still
		/// required.
		/// </summary>
		private bool _isATestEmail;

		/// <summary>
		/// Sets IsBodyHtml in both SMTP paths. SendEmail overwrites it with its own argument, and
		/// that value stays for later sends.
		/// </summary>
		private bool _htmlBody;
		private Layout _htmlLayout;
		#endregion

		#region Constructors

		/// <summary>
		/// A null layout means subjects and bodies come from the email configuration instead of
		/// per-customer layouts.
		/// </summary>
		public MaillingBO(string startCustomerKeyId, string endCustomerKeyId, DateTime startDate, DateTime endDate) : this(startCustomerKeyId, endCustomerKeyId, startDate, endDate, null) { }

		public MaillingBO(string startCustomerKeyId, string endCustomerKeyId, DateTime startDate, DateTime endDate, Layout selectedLayoutsHTML)
		{
			try
			{
				EntityProvider entityProvider = new EntityProvider();
				_entities = entityProvider.GetCustomersBetween(startCustomerKeyId, endCustomerKeyId, true);
				_emailConfigurationProvider = new EmailConfigurationProvider();
				_fileAttachments = new List<CustomerFileAttachment>();

				// Seeds the customer-name placeholder so it exists before any customer is
				// processed.
				if (!_emailConfigurationProvider.MessageParameters.ContainsKey("[CUSTOMERNAME]"))
				    _emailConfigurationProvider.MessageParameters.Add("[CUSTOMERNAME]", "");
				_startDate = startDate;
				_endDate = endDate;

				_htmlLayout = selectedLayoutsHTML; 

				// These checks run after the fields are assigned. The throw is caught below,
				// logged and rethrown to the caller.
				if (_entities == null)
				    throw new Exception("Unable to load customer list");
				if (_entities.Count <= 0)
				    throw new Exception("Customer between " + startCustomerKeyId + " and " + endCustomerKeyId + " are not valid interval");

				// Criar pasta caso não exista
				if (!Directory.Exists(_customerExtractPath))
				{
				    // Only the default folders are created here; a path assigned later through
				    // ExtractPath or LiquidationWarningPath is not created by this class.
				    Directory.CreateDirectory(_customerExtractPath);
				    File.SetAttributes(_customerExtractPath, FileAttributes.Directory);
				}
				if (!Directory.Exists(_customerLiquidationWarningPath))
				{
				    Directory.CreateDirectory(_customerLiquidationWarningPath);
				    File.SetAttributes(_customerLiquidationWarningPath, FileAttributes.Directory);
				}
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				throw ex;
			}
		}

		/// <summary>
		/// Leaves _entities null, so CustomersCount and SendMailing need the range constructor.
		/// SendDocument, SendEmail and SetEmailConfiguration work without it.
		/// </summary>
		public MaillingBO()
	    {
	        _fileAttachments = new List<CustomerFileAttachment>();
	        _emailConfigurationProvider = new EmailConfigurationProvider();
	    }
		#endregion

		#region Public Properties
		public bool HtmlBody
		{
		    get { return _htmlBody; }
		    set { _htmlBody = value; }
		}

		public int CustomersCount
		{
			get { return _entities.Count; }
		}

		public List<Entity> Entities
		{
			get { return _entities; }
		}

		public string ExtractPath
		{
			get { return _customerExtractPath; }
			set 
			{
				_customerExtractPath = value;
				// Keeps a trailing separator; for example, on Windows "out" becomes "out\", so
				// file names can be appended directly.
				if (!_customerExtractPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
				{ 
					_customerExtractPath += Path.DirectorySeparatorChar;
				}
			}
		}

		public string LiquidationWarningPath
		{
			get { return _customerLiquidationWarningPath; }
			set
			{
				_customerLiquidationWarningPath = value;
				if (!_customerLiquidationWarningPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
				{
					_customerLiquidationWarningPath += Path.DirectorySeparatorChar;
				}
			}
		}

		/// <summary>
		/// Returns true until StopSend is called, including before any send has started.
		/// </summary>
		public bool IsSending
		{
			get { return !_stopSend; }
		}

	    /// <summary>
	    /// SendMailing needs one entry with FileDescriptor "Extract" per customer. SendDocument and
	    /// SendEmail clear this list.
	    /// </summary>
	    public List<CustomerFileAttachment> CustomerFileAttachments
	    { 
			get { return _fileAttachments; } 
			set { _fileAttachments = value; } 
		}

		public bool SendLiquidationWarning { get; set; }

		public EmailConfigurationBE CurrentConfiguration
		{
			get { return _emailConf; }
		}

	    public bool IsATestEmail
	    {
	        get { return _isATestEmail; }
	        set { _isATestEmail = value; }
	    }
	    public string TestEmail
	    {
	        get { return _testEmail; }
	        set { _testEmail = value; }
	    }
		#endregion

		#region Public Functions

		public void StopSend()
		{
			_stopSend = true;
		}

		public void SendMailing()
		{

		    // Tries the employee-specific, then terminal-specific, then general Mailing
		    // configuration. Each step runs only while nothing usable is held, meaning null or
		    // ClientType 0, so a preset _emailConf with a nonzero ClientType is kept.
		    if (_emailConf == null || (_emailConf != null && (int)_emailConf.ClientType == 0))
		        _emailConf = _emailConfigurationProvider.Get(0, (int)Functions.Mailing, GlobalVars.GlobalEmployeeNumber); // User specific for Mailling
		    if (_emailConf == null || (_emailConf != null && (int)_emailConf.ClientType == 0))
		        _emailConf = _emailConfigurationProvider.Get(IniFile.Terminal, (int)Functions.Mailing, 0); // Terminal specific for Mailing
		    if (_emailConf == null || (_emailConf != null && (int)_emailConf.ClientType == 0))
		        _emailConf = _emailConfigurationProvider.Get(0, (int)Functions.Mailing, 0); // Mailling General

		    // Once all fallbacks are used, a missing configuration or one with ClientType 0 aborts
		    // the whole mailing before any customer is touched.
		    if (_emailConf == null)
		        throw new Exception("Erro ao ebter a configura\uFFFD\uFFFDo de envio de email");
		    else if ((int)_emailConf.ClientType == 0)
		        throw new Exception("Cliente de Email N\uFFFDo definido");

		    // Layouts are rendered once for all customers before the loop, then looked up per
		    // customer in SendEmailThroughSmtpClient.
		    if (_htmlLayout != null && !Guid.Empty.Equals(_htmlLayout.Guid))
		    {   // there is a html layout selected so process it
		        _entitiesLayouts = Engine.Process(_entities, _htmlLayout);
		    }
		    // start send process
			for (int i = 0; i < _entities.Count; i++)
			{
                bool emailSent = false;
				if (_stopSend)
				{
					_lastCustomerSend = i;
					break;
				}
				_currentEntity = _entities[i];
				if (EmailProgress != null)
					EmailProgress(i + 1, _currentEntity);

                int emailSode = 1;

				// Each customer gets exactly one outcome: an error line for no contact email
				// (checked only outside test mode), an error line for no Extract attachment, or a
				// send. The loop then moves on to the next customer.
				if (IsATestEmail == false && String.IsNullOrEmpty(_currentEntity.ContactEmail))
					_sendErrors += "Cliente sem email de contacto: " + _entities[i].Name + " (" + _entities[i].KeyId + ")\n";
				else if (_fileAttachments.Any(x => x.CustomerkeyId == _currentEntity.KeyId && x.FileDescriptor == "Extract") == false)
					_sendErrors += "Cliente sem Extrato de Conta Corrente: " + _entities[i].Name + " (" + _entities[i].KeyId + ")\n";
				else
                {
					// Must be set before sending so DecorateMessage puts this customer's name into
					// the configured subject and body.
					_emailConfigurationProvider.MessageParameters["[CUSTOMERNAME]"] = _currentEntity.Name;
					
					string[] emails;

					if (_isATestEmail)
						emails = new string[] { _testEmail };
					else
					{
						emails = new string[] { _currentEntity.ContactEmail.Trim() };

						// check if the customer has more than one email addresses in the contact email 
						if (_currentEntity.ContactEmail.Contains(";"))
						{
							emails = _currentEntity.ContactEmail.Split(';');
						}

						List<string> emailList = emails.ToList();

						// The configured receivers are added to the To list of every customer's
						// mail, not sent separately.
						if(!String.IsNullOrEmpty(_emailConf.ReceiverEmail1)) emailList.Add(_emailConf.ReceiverEmail1);
						if(!String.IsNullOrEmpty(_emailConf.ReceiverEmail2)) emailList.Add(_emailConf.ReceiverEmail2);
						if(!String.IsNullOrEmpty(_emailConf.ReceiverEmail3)) emailList.Add(_emailConf.ReceiverEmail3);
						if(!String.IsNullOrEmpty(_emailConf.ReceiverEmail4)) emailList.Add(_emailConf.ReceiverEmail4);

						// emailList starts as a copy of emails, so a larger count means at least
						// one configured receiver was added.
						if (emailList.Count > emails.Length)
							emails = emailList.ToArray();
					}

                    // emailSode starts at 1, so attempts run at 1, 2 and 3 and stop at the first
                    // success. SendCurrentCustomerEmail turns exceptions into false, so a throwing
                    // send counts as a failed attempt and is retried at once, with no delay.
                    while (!emailSent && emailSode <= 3) // Three attempts to send email
                    {
                        emailSent = SendCurrentCustomerEmail(emails);
                        emailSode++;
                    }

                    // After three failed attempts a single error line is recorded for the
                    // customer, and the loop continues.
                    if (!emailSent)
                        _sendErrors += "Erro ao enviar email para: " + _entities[i].Name + " (" + _entities[i].KeyId + ")\n";
                }					
			}
		}

		public bool SendDocument(Account currentEntity, bool htmlBody, string invoicePath)
		{
			// No description, so "Fatura" is used, and no explicit list, so the customer's contact
			// email is used.
			return SendDocument(currentEntity, null, htmlBody, invoicePath, null);
		}

		public bool SendDocument(Account currentEntity, string documentTypeDescription, bool htmlBody, string invoicePath, List<string> listEmailsToSend)
		{
			try
			{
				_currentEntity = currentEntity;
				// A customer without a contact email can still be mailed when an explicit address
				// list is supplied.
				if (String.IsNullOrEmpty(_currentEntity.ContactEmail))
				{
					if (listEmailsToSend == null || listEmailsToSend.Count == 0)
						return false;
				}

				// Documents looks up only the employee-specific and terminal-specific
				// configurations, with no general fallback. A configuration already cached, even a
				// Mailing one, is used as is.
				if (_emailConf == null)
				    _emailConf = _emailConfigurationProvider.Get(0, (int)Functions.Documents, GlobalVars.GlobalEmployeeNumber); // User specific for DocumentsPrinting
				if (_emailConf == null)
				    _emailConf = _emailConfigurationProvider.Get(IniFile.Terminal, (int)Functions.Documents, 0); // Terminal specific for DocumentsPrinting

				if (_emailConf == null)
					return false;

				// Both placeholder spellings are filled, so templates can use either
				// [CUSTOMER_NAME] or [CUSTOMERNAME].
				_emailConfigurationProvider.MessageParameters["[CUSTOMER_NAME]"] = _currentEntity.Name;
				_emailConfigurationProvider.MessageParameters["[DOCUMENT_DESCRIPTION]"] = (!String.IsNullOrEmpty(documentTypeDescription) ? documentTypeDescription : "Fatura");
				if (!_emailConfigurationProvider.MessageParameters.ContainsKey("[CUSTOMERNAME]"))
				    _emailConfigurationProvider.MessageParameters.Add("[CUSTOMERNAME]", _currentEntity.Name);
				else
					_emailConfigurationProvider.MessageParameters["[CUSTOMERNAME]"] = _currentEntity.Name;

				MailAddressList addressesTo = new MailAddressList();
				string[] emailList;

				// An explicit list takes precedence over the contact email; otherwise the contact
				// email is split on ';' as in SendMailing.
				if (listEmailsToSend != null && listEmailsToSend.Count > 0)
				{ // email list to send passed as argument
					emailList = listEmailsToSend.ToArray();
				}
				else
				{
					emailList = new string[] { _currentEntity.ContactEmail.Trim() };
					if (_currentEntity.ContactEmail.Contains(";"))
					// check if the customer has more than one email addresses in the contact email 
						emailList = _currentEntity.ContactEmail.Split(';');
				}
				for (int i = 0; i < emailList.Length; i++)
				{
					addressesTo.Add(emailList[i]);
				}
				if(!String.IsNullOrEmpty(_emailConf.ReceiverEmail1)) addressesTo.Add(_emailConf.ReceiverEmail1);
				if(!String.IsNullOrEmpty(_emailConf.ReceiverEmail2)) addressesTo.Add(_emailConf.ReceiverEmail2);
				if(!String.IsNullOrEmpty(_emailConf.ReceiverEmail3)) addressesTo.Add(_emailConf.ReceiverEmail3);
				if(!String.IsNullOrEmpty(_emailConf.ReceiverEmail4)) addressesTo.Add(_emailConf.ReceiverEmail4);

				// The invoice is the only attachment and is dropped without error if the file does
				// not exist at send time.
				string[] attachFiles = { invoicePath };

				// This wipes every attachment registered for SendMailing, so a mailing needs its
				// attachments re-added after this call.
				_fileAttachments.Clear(); // nunca sabemos se ficarm ou nao
				_fileAttachments.Add(new CustomerFileAttachment()
				{
					CustomerkeyId = currentEntity.KeyId,
					FileDescriptor = "",
					FilePath = invoicePath
				});

				// Only ClientType XD sends; any other type returns false. An SMTP exception is
				// logged in the helper, rethrown, caught below, logged again and turned into
				// false.
				if (_emailConf.ClientType == EmailClientType.XD)
					return SendEmailThroughSmtpClient(addressesTo, _emailConf, attachFiles);
				return false;
			}
			catch (Exception ex)
			{
				Log.Write("Error sending email to " + _currentEntity.Name + "(" + _currentEntity.KeyId + ")\n" +
					"Mailing function \n" + ex);
				return false;
			}
		}

		public bool SendEmail(Account currentEntity, string subject, string body, List<string> listEmailsToSend, bool htmlBody = false)
		{
			// Set before the try, so the flag persists on this instance even when the method
			// returns false early.
			_htmlBody = htmlBody;
			try
			{
				_currentEntity = currentEntity;
				if (String.IsNullOrEmpty(_currentEntity.ContactEmail))
				{
					if (listEmailsToSend == null || listEmailsToSend.Count == 0)
						return false;
				}

				// Uses the same Documents lookup as SendDocument, also without a general fallback.
				if (_emailConf == null)
				    _emailConf = _emailConfigurationProvider.Get(0, (int)Functions.Documents, GlobalVars.GlobalEmployeeNumber); // User specific for DocumentsPrinting
				if (_emailConf == null)
				    _emailConf = _emailConfigurationProvider.Get(IniFile.Terminal, (int)Functions.Documents, 0); // Terminal specific for DocumentsPrinting

				if (_emailConf == null)
					return false;

				// This writes onto the cached configuration object, so a later send that reuses
				// _emailConf carries this subject and body. Placeholders inside them are still
				// replaced by DecorateMessage.
				_emailConf.EmailSubject = subject;
				_emailConf.EmailBody = body;

				_emailConfigurationProvider.MessageParameters["[CUSTOMER_NAME]"] = _currentEntity.Name;

				if (!_emailConfigurationProvider.MessageParameters.ContainsKey("[CUSTOMERNAME]"))
					_emailConfigurationProvider.MessageParameters.Add("[CUSTOMERNAME]", _currentEntity.Name);
				else
					_emailConfigurationProvider.MessageParameters["[CUSTOMERNAME]"] = _currentEntity.Name;

				MailAddressList addressesTo = new MailAddressList();
				string[] emailList;

				if (listEmailsToSend != null && listEmailsToSend.Count > 0)
				{ // email list to send passed as argument
					emailList = listEmailsToSend.ToArray();
				}
				else
				{
					emailList = new string[] { _currentEntity.ContactEmail.Trim() };
					if (_currentEntity.ContactEmail.Contains(";"))
						// check if the customer has more than one email addresses in the contact email 
						emailList = _currentEntity.ContactEmail.Split(';');
				}
				for (int i = 0; i < emailList.Length; i++)
				{
					addressesTo.Add(emailList[i]);
				}
				if(!String.IsNullOrEmpty(_emailConf.ReceiverEmail1)) addressesTo.Add(_emailConf.ReceiverEmail1);
				if(!String.IsNullOrEmpty(_emailConf.ReceiverEmail2)) addressesTo.Add(_emailConf.ReceiverEmail2);
				if(!String.IsNullOrEmpty(_emailConf.ReceiverEmail3)) addressesTo.Add(_emailConf.ReceiverEmail3);
				if(!String.IsNullOrEmpty(_emailConf.ReceiverEmail4)) addressesTo.Add(_emailConf.ReceiverEmail4);

				// No attachments are sent by this overload.
				string[] attachFiles = {};

				_fileAttachments.Clear(); // nunca sabemos se ficarm ou nao

				if (_emailConf.ClientType == EmailClientType.XD)
					return SendEmailThroughSmtpClient(addressesTo, _emailConf, attachFiles);
				return false;
			}
			catch (Exception ex)
			{
				Log.Write("Error sending email to " + _currentEntity.Name +
					"(" + _currentEntity.KeyId + ")\n" +
					"Mailing function \n" + ex);
				return false;
			}
		}

		public void SetEmailConfiguration(EmailConfigurationBE emailConf)
		{
			// A preset configuration is kept by SendMailing only when its ClientType is nonzero,
			// and by SendDocument and SendEmail whenever it is non-null.
			_emailConf = emailConf;
		}

		public void SetEmailConfiguration(FunctionsMailling functionId)
		{
			_emailConf = _emailConfigurationProvider.Get(0, (int)functionId, GlobalVars.GlobalEmployeeNumber);
			// Besides null and ClientType 0, an XD configuration with no SMTP server counts as
			// unusable and triggers the next fallback. The general lookup is assigned as is, so
			// _emailConf may still end null or unusable without any exception here.
			if (_emailConf == null || (int)_emailConf.ClientType == 0 || (_emailConf.ClientType == EmailClientType.XD && string.IsNullOrEmpty(_emailConf.SmtpServer)))
				_emailConf = _emailConfigurationProvider.Get(IniFile.Terminal, (int)functionId, 0);
			if (_emailConf == null || (int)_emailConf.ClientType == 0 || (_emailConf.ClientType == EmailClientType.XD && string.IsNullOrEmpty(_emailConf.SmtpServer)))
				_emailConf = _emailConfigurationProvider.Get(0, (int)functionId, 0);
		}

		public string GetErrors()
		{
			// The text is copied before the field is reset, so each error is reported by exactly
			// one call.
			string tempErrors = string.Copy(_sendErrors);
			_sendErrors = "";
			return tempErrors;
		}

		#endregion

		#region Private Functions

		private bool SendCurrentCustomerEmail(string[] emails)
		{
			// Enviar por email
			try
			{
				// Exceptions are logged and turned into false so that SendMailing's retry loop
				// counts them as a failed attempt.
				if (_emailConf.ClientType == EmailClientType.XD)
					return SendEmailThroughSmtpClient(emails);
				else
					return false;
			}
			catch (Exception ex)
			{
				Log.Write("Error sending email to " + _currentEntity.Name + "(" + _currentEntity.KeyId + ")\n" +
					"Mailing function \n" + ex);
				return false;
			}
		}

		private bool SendEmailThroughSmtpClient(string[] emails)
		{
		    string emailSubject, emailBody;

		    // With layouts, a customer missing from the dictionary makes the indexer throw
		    // KeyNotFoundException, which the caller treats as a failed attempt.
		    if (_entitiesLayouts != null && _entitiesLayouts.Count > 0)
		    {
		        emailSubject = _entitiesLayouts[_currentEntity].Subject;
		        emailBody = _entitiesLayouts[_currentEntity].Content;
		    }
		    else
		    {
		        // Without layouts, the configured subject and body pass through DecorateMessage,
		        // which uses the MessageParameters set for the current customer.
		        emailSubject = _emailConfigurationProvider.DecorateMessage(_emailConf.EmailSubject ?? "");
		        emailBody = _emailConfigurationProvider.DecorateMessage(_emailConf.EmailBody) ?? "";
		    }
				
			SmtpClient SmtpServer = new SmtpClient(_emailConf.SmtpServer, _emailConf.SmtpPort);
			SmtpServer.Credentials = new NetworkCredential(_emailConf.SenderEmail, _emailConf.SmtpPassword);
			SmtpServer.Port = _emailConf.SmtpPort;
			SmtpServer.Host = _emailConf.SmtpServer;
			SmtpServer.EnableSsl = _emailConf.UseSSL;
			// The timeout is in milliseconds, so each Send call waits up to 60 seconds.
			SmtpServer.Timeout = 60000;

			System.Net.Mail.MailMessage mail = new System.Net.Mail.MailMessage();

		    // Unlike the general SMTP overload, this path has no fallback to SmtpUser and no
		    // sender display name.
		    mail.Sender = new System.Net.Mail.MailAddress(_emailConf.SenderEmail);
		    mail.From = mail.Sender;

            mail.Subject = emailSubject;
		    mail.IsBodyHtml = _htmlBody;
			mail.Body = emailBody;

            if (mail.IsBodyHtml)
		    {
		        string body = mail.Body;
		        // ParseImages can rewrite the body through ref. The rewritten body and the image
		        // attachments are applied only when at least one image link was found.
		        var imageLinks = HtmlMailingEngine.ParseImages(ref body);
                if (imageLinks.Count > 0)
		        {
                    mail.Body = body;
                    HtmlMailingEngine.AttachImages(mail, imageLinks);
		        }
		    }

		    // A null array returns false before any connection is made; the finally block still
		    // disposes the message and client.
		    if (emails != null)
			{
				for (int i = 0; i < emails.Length; i++)
				{
					var address = emails[i].Trim();
					if(!String.IsNullOrEmpty(address)) mail.To.Add(address);
				}
			}
			else
			{
				return false;
			}

			// attachments Liquidation warning ...  
			CustomerFileAttachment fileAttachment = _fileAttachments.SingleOrDefault(x => x.CustomerkeyId == _currentEntity.KeyId && x.FileDescriptor == "LiquidationWarning");
			// A registered file is attached only if it exists on disk at send time.
			if (File.Exists(fileAttachment.FilePath))
			{
				mail.Attachments.Add(new Attachment(fileAttachment.FilePath));
			}
			// attachments account balance extract 
			fileAttachment = _fileAttachments.SingleOrDefault(x => x.CustomerkeyId == _currentEntity.KeyId && x.FileDescriptor == "Extract");
			if (File.Exists(fileAttachment.FilePath))
			{
				mail.Attachments.Add(new Attachment(fileAttachment.FilePath));
			}

			// Accepts the server certificate only when there are no SSL policy errors.
			// ServicePointManager applies this to the whole process, not just this client.
			ServicePointManager.ServerCertificateValidationCallback = (s, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
			try
			{
				SmtpServer.Send(mail);
				return true;
			}
			catch (Exception mailEx)
			{
				// The exception reaches SendCurrentCustomerEmail, which logs it; the finally block
				// disposes the message and client either way.
				throw mailEx;
			}
			finally
			{
				mail.Dispose();
				SmtpServer.Dispose();
			}
		}

		public bool SendEmail(EmailConfigurationBE emailconfig, string[] attachFilePath = null)
		{
			try
			{
				// ClientType 0 means no client is configured, and ReceiverEmail1 is required
				// below; both return false without sending.
				if (emailconfig == null || (int)emailconfig.ClientType == 0)
					return false;

				MailAddressList addressesTo = new MailAddressList();
				if (!String.IsNullOrEmpty(emailconfig.ReceiverEmail1))
					addressesTo.Add(emailconfig.ReceiverEmail1);
				else
					return false;
				if (!String.IsNullOrEmpty(emailconfig.ReceiverEmail2))
					addressesTo.Add(emailconfig.ReceiverEmail2);
				if (!String.IsNullOrEmpty(emailconfig.ReceiverEmail3))
					addressesTo.Add(emailconfig.ReceiverEmail3);
				if (!String.IsNullOrEmpty(emailconfig.ReceiverEmail4))
					addressesTo.Add(emailconfig.ReceiverEmail4);

				// Uses the current _htmlBody and MessageParameters, so leftovers from an earlier
				// send on this instance still affect the subject and body.
				if (emailconfig.ClientType == EmailClientType.XD)
					return SendEmailThroughSmtpClient(addressesTo, emailconfig, attachFilePath);
				return false;
			}
			catch (Exception ex)
			{
				Log.Write("Error sending email \n" + ex);
				return false;
			}
		}

		private bool SendEmailThroughSmtpClient(MailAddressList addressesTo,
												EmailConfigurationBE emailConfiguration ,
												string[] attachFilePath = null,
												MailAddressList addressesCC = null,
												MailAddressList addressesBCC = null)
		{
			SmtpClient SmtpServer = null;
			System.Net.Mail.MailMessage mail = null;
			try
			{
				// Unlike the mass-mailing path, the subject and body always come from the given
				// configuration, never from layouts.
				string emailSubject = _emailConfigurationProvider.DecorateMessage(emailConfiguration.EmailSubject);
				string emailBody = _emailConfigurationProvider.DecorateMessage(emailConfiguration.EmailBody);

				SmtpServer = new SmtpClient(emailConfiguration.SmtpServer, emailConfiguration.SmtpPort);
				SmtpServer.Credentials = new NetworkCredential(emailConfiguration.SenderEmail, emailConfiguration.SmtpPassword);
				SmtpServer.Port = emailConfiguration.SmtpPort;
				SmtpServer.Host = emailConfiguration.SmtpServer;
				SmtpServer.EnableSsl = emailConfiguration.UseSSL;
				SmtpServer.Timeout = 60000;

				mail = new System.Net.Mail.MailMessage();

				String senderEmailAddress = emailConfiguration.SenderEmail;
				// A blank SenderEmail falls back to SmtpUser. The display name SenderName is
				// applied only when it is not blank.
				if (string.IsNullOrWhiteSpace(senderEmailAddress))
					senderEmailAddress = emailConfiguration.SmtpUser;

	            if (!String.IsNullOrWhiteSpace(emailConfiguration.SenderName))
	                mail.Sender = new System.Net.Mail.MailAddress(senderEmailAddress, emailConfiguration.SenderName);
	            else
	                mail.Sender = new System.Net.Mail.MailAddress(senderEmailAddress);
	            mail.From = mail.Sender;
				mail.Subject = emailSubject;
				mail.IsBodyHtml = _htmlBody; //email sedn as plain text, or as html
				mail.Body = emailBody;

				// A null To list returns false before sending, and the finally block still
				// disposes the message and client.
				if (addressesTo != null)
				{
					foreach (HigLabo.Mime.MailAddress address in addressesTo.Addresses)
					{
						mail.To.Add(address.Value);
					}
				}
				else
					return false;
				// The CC and BCC lists are optional and are added only when given.
				if (addressesCC != null)
				{
					foreach (HigLabo.Mime.MailAddress address in addressesCC.Addresses)
					{
						mail.CC.Add(address.Value);
					}
				}

				if (addressesBCC != null)
				{
					foreach (HigLabo.Mime.MailAddress address in addressesBCC.Addresses)
					{
						mail.Bcc.Add(address.Value);
					}
				}

				if (attachFilePath != null)
				{
					foreach (string path in attachFilePath)
					{
						// Paths that do not exist are skipped without error, so the mail still
						// goes out without them.
						if (File.Exists(path))
						{
							mail.Attachments.Add(new Attachment(path));
						}
					}
				}
				ServicePointManager.ServerCertificateValidationCallback = (s, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
				SmtpServer.Send(mail);
				return true;
			}
			catch (Exception ex)
			{
				// The exception is logged here and rethrown. Each public caller catches it, logs
				// again and returns false.
				Log.Write(ex);
				throw ex;
			}
			finally
			{
				if (mail != null)
					mail.Dispose();
				if (SmtpServer != null)
					SmtpServer.Dispose();
			}
		}

		private bool SendEmailThroughOutlook(MailAddressList addressesTo,
										  EmailConfigurationBE emailConfiguration,
										  string[] attachFilePath = null,
										  MailAddressList addressesCC = null,
										  MailAddressList addressesBCC = null)
		{
			return false;
		}
		#endregion
	}
}
