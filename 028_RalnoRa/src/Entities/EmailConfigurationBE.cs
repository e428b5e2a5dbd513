/*
 * Holds one outgoing-mail setup, keyed by configuration, user, terminal and function ids. It
 * stores the SMTP server, port, user, password and SSL flag, the sender name and address, up to
 * four receiver addresses, two notes, the subject, the body and the client type. The properties
 * pass values straight to their fields without validation, so empty or null addresses are stored
 * as given. Unlike the change-tracked entities here, it keeps no snapshot and has no Clone.
 * EmailNotConfiguredException is the matching error type and carries a translated message.
 */
using System;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
  public class EmailConfigurationBE
  {
    private int id;
    private int _configID;
    private int _userId;
    private int _terminalId;
    private int _functionId;
    private string _smtpServer;
    private int _smtpPort;
    private string _senderName;
    private string _senderEmail;
    private string _smtpUser;
    private string _smtpPassword;
    /// <summary>
    /// SSL starts on unless a caller turns it off.
    /// </summary>
    private bool _useSSL=true;
    private DateTime _syncStamp;
    private string _receiverEmail1;
    private string _receiverEmail2;
    private string _receiverEmail3;
    private string _receiverEmail4;
    private string obs1;
    private string obs2;
    private string _emailSubject;
    private string _emailBody;
    private EmailClientType _clientType;

    public EmailConfigurationBE()
    {
      // Each new configuration is stamped with the local time of its creation.
      _syncStamp = DateTime.Now;
    }

    #region Get/Set
    public int Id
    {
      get { return id; }
      set { id = value; }
    }

    public int ConfigID
    {
      get { return _configID; }
      set { _configID = value; }
    }

    public int UserId
    {
      get { return _userId; }
      set { _userId = value; }
    }

    public int TerminalId
    {
      get { return _terminalId; }
      set { _terminalId = value; }
    }

    public int FunctionId
    {
      get { return _functionId; }
      set { _functionId = value; }
    }

    public string Obs1
    {
      get { return obs1; }
      set { obs1 = value; }
    }

    public string Obs2
    {
      get { return obs2; }
      set { obs2 = value; }
    }

    /// <summary>
    /// Receivers use four fixed slots rather than a list, and unused slots stay null.
    /// </summary>
    public string ReceiverEmail1
    {
      get { return _receiverEmail1; }
      set { _receiverEmail1 = value; }
    }

    public string ReceiverEmail2
    {
      get { return _receiverEmail2; }
      set { _receiverEmail2 = value; }
    }

    public string ReceiverEmail3
    {
      get { return _receiverEmail3; }
      set { _receiverEmail3 = value; }
    }


    public string ReceiverEmail4
    {
      get { return _receiverEmail4; }
      set { _receiverEmail4 = value; }
    }

    public string SenderName
    {
      get { return _senderName; }
      set { _senderName = value; }
    }

    public string SenderEmail
    {
      get { return _senderEmail; }
      set { _senderEmail = value; }
    }

    public string SmtpPassword
    {
      get { return _smtpPassword; }
      set { _smtpPassword = value; }
    }

    public int SmtpPort
    {
      get { return _smtpPort; }
      set { _smtpPort = value; }
    }

    public string SmtpServer
    {
      get { return _smtpServer; }
      set { _smtpServer = value; }
    }

    public string SmtpUser
    {
      get { return _smtpUser; }
      set { _smtpUser = value; }
    }

    public bool UseSSL
    {
      get { return _useSSL; }
      set { _useSSL = value; }
    }

    public DateTime SyncStamp
    {
      get { return _syncStamp; }
      set { _syncStamp = value; }
    }


    public string  EmailSubject
    {
        get { 
            return _emailSubject;
        }
        set { 
                _emailSubject = value;
           }
    }

    public string EmailBody
    {
        get { 
            return _emailBody;
        }
        
        set 
            {
                _emailBody = value;
            }
    }

    public EmailClientType ClientType
    {
        get { return _clientType; }
        set { _clientType = value; }
    }
    #endregion

  }

  public class EmailNotConfiguredException : Exception
  {
    /// <summary>
    /// The message is looked up through Language.Translate when the exception is constructed, so it
    /// follows the language active at that moment. There is no constructor that takes a custom
    /// message or an inner exception.
    /// </summary>
    public EmailNotConfiguredException()
      : base(RalnoRa.Utils.Localization.Language.Translate(38336)) /*No eMail are configured*/ { }

  }
}
