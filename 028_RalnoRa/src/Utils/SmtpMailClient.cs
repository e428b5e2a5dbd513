/*
 * Wraps the HigLabo SMTP client behind ISmtpMailClient. Most properties write straight into one
 * SmtpClient and one SmtpMessage. The To, Cc and Bcc lists are kept apart and are copied into the
 * message only when Send runs. Send then adds the optional read-receipt header, sends the mail,
 * and turns an unsuccessful result into an exception carrying its state. The nested
 * HtmlResourceHandler rewrites image src values to cid: references and numbers each distinct file
 * once.
 */
using HigLabo.Net.Smtp;
using HigLabo.Mime;

namespace RalnoRa.Utils
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.InteropServices;
	using System.Text.RegularExpressions;
	using System.IO;
	/// <summary>
	/// SMTP Client wrapper
	/// </summary>
	[ClassInterface(ClassInterfaceType.None)]
	public class SmtpMailClient : ISmtpMailClient
	{
		private SmtpClient client;
		private SmtpMessage message;

		/// <summary>
		/// These lists are held outside the message until Send. Each starts empty, and a list set
		/// to null is skipped at Send.
		/// </summary>
		private MailAddressList to;

		private MailAddressList cc;

		private MailAddressList bcc;

		private string workingFolder;

		private bool requireReadNotification = false;

		public SmtpMailClient()
		{
			this.client = new SmtpClient();
			this.message = new SmtpMessage();
			this.to = new MailAddressList();
			this.cc = new MailAddressList();
			this.bcc = new MailAddressList();
		}

		public int Port
		{
			get { return client.Port; }
			set { client.Port = value; }
		}

		public string WorkingFolder
		{
			get { return this.workingFolder; }
			set { this.workingFolder = value; }
		}

		public string Host
		{
			get
			{
				return client.ServerName;
			}
			set
			{
				// The same value goes to both ServerName and HostName.
				client.ServerName = value;
				this.client.HostName = value;
			}
		}

		public string Subject
		{
			get { return this.message.Subject; }
			set { this.message.Subject = value; }
		}

		public string Body
		{
			get { return this.message.BodyText; }
			set { this.message.BodyText = value; }
		}

		public string HtmlBody
		{
			// Write-only; each assignment adds another HTML content part instead of replacing the
			// previous one.
			set
			{
				SmtpContent content = new SmtpContent();
				content.LoadHtml(value);
				this.message.Contents.Add(content);
			}
		}

		public int Timeout
		{
			// Reads and writes the client's ReceiveTimeout.
			get { return client.ReceiveTimeout; }
			set { client.ReceiveTimeout = value; }
		}

		/// <summary>
		/// Use SSL?
		/// </summary>
		public bool EnableSsl
		{
			get { return client.Ssl; }
			// The getter reads client.Ssl, while the setter picks Ssl or No for
			// EncryptedCommunication.
			set { if (value) client.EncryptedCommunication = SmtpEncryptedCommunication.Ssl; else client.EncryptedCommunication = SmtpEncryptedCommunication.No; }
		}

		public bool RequireReadNotification
		{
			get { return requireReadNotification; }
			set
			{
				requireReadNotification = value;
			}
		}

		public string From
		{
			get
			{
				return this.message.From.Value;
			}
			set
			{
				// Replaced whole on each set; the read-receipt header in Send takes its address
				// from here.
				this.message.From = new MailAddress(value);
			}
		}

		public MailAddressList To
		{
			get
			{
				return this.to;
			}
			set
			{
				this.to = value;
			} 
		}

		public MailAddressList Cc
		{
			get
			{
				return cc;
			}
			set
			{
				cc = value;
			}
		}

		public MailAddressList Bcc
		{
			get
			{
				return bcc;
			}
			set
			{
				bcc = value;
			}
		}

		#region Methods
		public void SetCredencials(string username, string password)
		{
			this.client.UserName = username;
			this.client.Password = password;
			this.client.AuthenticateMode = SmtpAuthenticateMode.Auto;
		}

		public void AddAttachment(string filename)
		{
			SmtpContent content = new SmtpContent();
			// Each call adds the file as one more content part of the same message.
			content.LoadFileData(filename);
			this.message.Contents.Add(content);
		}

		/// <summary>
		/// Sends the mail through the SMTP server
		/// </summary>
		public void Send()
		{
			// Recipients are appended to the message's own lists on every call, so a second Send
			// on the same instance still holds those added before.
			if (this.to != null)
			{
				foreach (MailAddress d in this.to.Addresses)
				{
					this.message.To.Add(d);
				}
			}
			if (this.cc != null)
			{
				foreach (MailAddress d in this.cc.Addresses)
				{
					this.message.Cc.Add(d);
				}
			}
			if (this.bcc != null)
			{
				foreach (MailAddress d in this.bcc.Addresses)
				{
					this.message.Bcc.Add(d);
				}
			}
			// Needs From to be set, because the header value is the From address.
			if (this.requireReadNotification == true)
			{
				//Add read receipt, confirm requests (ignoring Delivery Status Notification)
				this.message.Headers.Add("Disposition-Notification-To", this.message.From.Value);
			}
			try
			{
				SendMailResult result = client.SendMail(message);

				// A result that reports failure becomes an Exception whose text is Estado:
				// followed by result.State.
				if (result.SendSuccessful == false)
				{
					throw (new Exception("Estado: " + result.State));
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
		#endregion Methods

		private class HtmlResourceHandler
		{
			private MailMessage message;
			private Dictionary<string, string> files;
			private string workingFolder;

			/// <summary>
			///  Constructor .
			/// </summary>
			/// <param name=”m”>Not null HigLabo.Mime.MailMessage object.</param>
			public HtmlResourceHandler(MailMessage m, string WorkingFolder)
			{
				this.message = m;
				// Keys are compared ignoring case, so the same path written in another case reuses
				// its id.
				this.files = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase);
				workingFolder = WorkingFolder;
			}
			/// <summary>
			///  The callback source’s value replacer .
			///  It formats the url and if the file exists.
			/// </summary>
			/// <param name=”m”>Matched value.</param>
			private string ReplaceImageSource(Match m)
			{
				string imgPath = GetImagePath(m.Groups["filename"].Value);

				// A path already seen reuses its id, and a new file that exists gets the next one:
				// the first file is image1, the second image2. An empty path or a missing file
				// gives an empty string, which removes the whole matched tag.
				if (!String.IsNullOrEmpty(imgPath))
					if (files.ContainsKey(imgPath))
						return BuildTag(m, files[imgPath]);

					else if (File.Exists(imgPath))
					{
						string id = string.Format("image{0}", files.Count + 1);

						files.Add(imgPath, id);
						return BuildTag(m, id);
					}

				//If file doesn’t exist return nothing .
				return string.Empty;
			}

			/// <summary>
			///  Rebuilds matched image tag replacing src value with cid:string .
			/// </summary>
			/// <param name=”m”>Matched value.</param>
			/// <param name=”m”>Image id.</param>
			private string BuildTag(Match m, string imageId)
			{
				// Replaces every occurrence of the filename text inside the matched tag, so
				// src="logo.png" becomes src="cid:image1".
				return m.Value.Replace(m.Groups["filename"].Value, string.Format("cid:{0}", imageId));
			}
 

			/// <summary>
			///  Formats and map img path.
			/// </summary>
			/// <param name=”imgTag”>Image tag.</param>
			private string GetImagePath(string imgTag)
			{
				try
				{
					// A bare name such as logo.png has no directory part, so it is joined to the
					// working folder; a name with a directory is kept as given.
					if (Path.GetDirectoryName(imgTag) == "")
						imgTag = Path.Combine(workingFolder, imgTag);

					return imgTag;
				}
				catch (Exception)
				{
					// Path handling could fail so capture the exception .
					return string.Empty;
				}
			}            
		}
	}
}
