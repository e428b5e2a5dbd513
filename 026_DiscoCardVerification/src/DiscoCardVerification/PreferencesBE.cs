/*
 * Holds the terminal's display and connection settings: database location and credentials, window,
 * background and text colours, the card number font size, logo, advert, video and picture
 * locations, the card prefix and suffix, timeouts, feature flags, and the terminal and database
 * types. Every property is a plain field store with no validation or side effects. Clone gives an
 * independent shallow copy so the settings can be edited and the copy kept or dropped.
 */
using Gdk;
using static DiscoCardVerification.Enums;

namespace DiscoCardVerification
{
  public class PreferencesBE
  {
    /// <summary>
    /// Database connection settings. The host, port, user name, password and database name are kept
    /// separately from databaseURI, and nothing here keeps the two forms in step.
    /// </summary>
    private string databaseURI;
    private string mysqlHost;
    private int mysqlPort;
    private string mysqlUsername;
    private string mysqlPassword;
    private string mysqlDatabaseName;

    /// <summary>
    /// Gdk colours resolved through the using Gdk directive, so they are the same type that the
    /// Gdk.Color properties below expose.
    /// </summary>
    private Color backgroundColor;
    private Color textColor;
    private Color windowColor;

    private int cardNumberFontSize;

    /// <summary>
    /// Location strings are stored exactly as given. Nothing here checks that they point to
    /// existing files or folders, and null is allowed.
    /// </summary>
    private string logoURI;
    private string pubURI;
    private string videoURI;

    private string picturesURI;
    private string cardPrefix;
    private string cardSufix;
    private int terminalId;
    private DatabaseType databaseType;
    private bool videoEnabled;
    private bool pictureEnabled;
    private bool showCustomerNameEnabled;
    private bool showCustomerBalanceEnabled;
    private bool numbersOnly;
    /// <summary>
    /// Timeout values are stored without range checks, so zero or negative numbers are accepted as
    /// they are.
    /// </summary>
    private int timeoutPaymentShow;
    private int timeoutPictureDelay;
    private TerminalType terminalType;
    private bool showCustomerPhotoEnabled;
    private int timeoutInactivityDelay;
    private bool terminalCloseCardsToZero;

    public int TerminalId
    {
      get { return terminalId; }
      set
      {
        terminalId = value;
      }
    }

    public bool ShowCustomerNameEnabled
    {
      get { return showCustomerNameEnabled; }
      set
      {
        showCustomerNameEnabled = value;
      }
    }

    public bool ShowCustomerBalanceEnabled
    {
      get { return showCustomerBalanceEnabled; }
      set
      {
        showCustomerBalanceEnabled = value;
      }
    }

    public int CardNumberFontSize
    {
      get { return cardNumberFontSize; }
      set
      {
        cardNumberFontSize = value;
      }
    }

    public string CardSufix
    {
      get { return cardSufix; }
      set
      {
        cardSufix = value;
      }
    }

    public string DatabaseURI
    {
      get { return databaseURI; }
      set
      {
        databaseURI = value;
      }
    }

    public Gdk.Color WindowColor
    {
      get { return windowColor; }
      set
      {
        windowColor = value;
      }
    }

    public int TimeoutPictureDelay
    {
      get { return timeoutPictureDelay; }
      set
      {
        timeoutPictureDelay = value;
      }
    }

    public bool PictureEnabled
    {
      get { return pictureEnabled; }
      set
      {
        pictureEnabled = value;
      }
    }

    public string PicturesURI
    {
      get { return picturesURI; }
      set
      {
        picturesURI = value;
      }
    }

    public string CardPrefix
    {
      get { return cardPrefix; }
      set
      {
        cardPrefix = value;
      }
    }

    public int TimeoutPaymentShow
    {
      get { return timeoutPaymentShow; }
      set
      {
        timeoutPaymentShow = value;
      }
    }

    public string VideoURI
    {
      get { return videoURI; }
      set
      {
        videoURI = value;
      }
    }

    public bool VideoEnabled
    {
      get { return videoEnabled; }
      set
      {
        videoEnabled = value;
      }
    }

    public Gdk.Color BackgroundColor
    {
      get { return backgroundColor; }
      set
      {
        backgroundColor = value;
      }
    }

    public Gdk.Color TextColor
    {
      get { return textColor; }
      set
      {
        textColor = value;
      }
    }

    public string LogoURI
    {
      get { return logoURI; }
      set
      {
        logoURI = value;
      }
    }

    public string PubURI
    {
      get { return pubURI; }
      set
      {
        pubURI = value;
      }
    }

    public string MysqlHost
    {
      get { return mysqlHost; }
      set { mysqlHost = value; }
    }

    public int MysqlPort
    {
      get { return mysqlPort; }
      set { mysqlPort = value; }
    }

    public string MysqlUsername
    {
      get { return mysqlUsername; }
      set { mysqlUsername = value; }
    }

    public string MysqlPassword
    {
      get { return mysqlPassword; }
      set { mysqlPassword = value; }
    }

    public string MysqlDatabaseName
    {
      get { return mysqlDatabaseName; }
      set { mysqlDatabaseName = value; }
    }

    public TerminalType TerminalType
    {
      get { return terminalType; }
      set { terminalType = value; }
    }

    public DatabaseType DatabaseType
    {
      get { return databaseType; }
      set { databaseType = value; }
    }

    public bool NumbersOnly
    {
      get { return numbersOnly; }
      set { numbersOnly = value; }
    }

    public bool ShowCustomerPhotoEnabled
    {
      get { return showCustomerPhotoEnabled; }
      set { showCustomerPhotoEnabled = value; }
    }

    public int TimeoutInactivityDelay
    {
      get { return timeoutInactivityDelay; }
      set { timeoutInactivityDelay = value; }
    }

    public bool TerminalCloseCardsToZero
    {
      get { return terminalCloseCardsToZero; }
      set
      {
        terminalCloseCardsToZero = value;
      }
    }

    /// <summary>
    /// Leaves every field at its default: strings null, ints 0, bools false, colours all zero and
    /// both enums at their value 0.
    /// </summary>
    public PreferencesBE()
    {
    }
    /// <summary>
    /// Copies each field value into a new instance. Strings are immutable, so later changes through
    /// the copy's setters never reach this object.
    /// </summary>
    public PreferencesBE Clone()
    {
      return (PreferencesBE)this.MemberwiseClone();
    }
  }
}
