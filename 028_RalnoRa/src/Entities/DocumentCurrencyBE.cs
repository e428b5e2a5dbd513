/*
 * Describes one currency usable on documents: key, description, euro conversion rate, symbol and
 * its position, decimal places for totals and for item prices, and a date. The attributes drive
 * how the properties appear in lists, with Browsable(false) hiding the internal ones. MaskCurrency
 * builds a .NET custom numeric format string from the decimal-place and symbol settings for
 * display on the client. HasChanges compares GetHashCode against the value captured in the
 * constructor.
 */
using System;
using System.ComponentModel;
using RalnoRa.Utils.Localization;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
  /// <summary>
  /// Document Business Entitie
  /// </summary>
  [UniqueKeyId(new string[] { "KeyId" })]
  [ClassTranslation(31083)]
  public class DocumentCurrencyBE : ExtendableObject
  {
    private int _initialHashCode;
    private int _id;
    private string _description;
    private decimal _euroConvertionRate;
    private string _symbol;
    private int _symbolPosition;
    private string _keyId;
    private DateTime _date;
    private DateTime _syncStamp;
    private int _decimalPlaces;
    private int _decimalItemPlaces;
    private string _maskCurrency;

    public DocumentCurrencyBE()
    {
      // The snapshot is taken before _syncStamp is set, so whether setting the stamp counts as a
      // change depends on what GetHashCode covers.
      _initialHashCode = GetHashCode();
      _syncStamp = DateTime.Now;
    }

    #region Get/Set

    [Browsable(false)]
    public int Id
    {
      get { return _id; }
      set { _id = value; }
    }

    [DisplayNameLocalized(31679), BrowsableFlags(BrowsableFlagTypes.DesignList)]
    public string KeyId
    {
      get { return _keyId; }
      set { _keyId = value; }
    }
    
    [DisplayNameLocalized(31549),BrowsableFlags(BrowsableFlagTypes.DesignList)]
    public string Description
    {
      get { return _description; }
      set { _description = value; }
    }

    [DisplayNameLocalized(31550),BrowsableFlags(BrowsableFlagTypes.DesignList)]
    public decimal EuroConvertionRate
    {
      get { return _euroConvertionRate; }
      set { _euroConvertionRate = value; }
    }

    [BrowsableFlags(BrowsableFlagTypes.DesignList), DisplayNameLocalized(31551)]
    public string Symbol
    {
      get { return _symbol; }
      set { _symbol = value; }
    }

    [Browsable(false)]
    public int SymbolPosition
    {
      get { return _symbolPosition; }
      set { _symbolPosition = value; }
    }

    

    [DisplayNameLocalized(31552),BrowsableFlags(BrowsableFlagTypes.DesignList)]
    public DateTime Date
    {
      get { return _date; }
      set { _date = value; }
    }

    [Browsable(false)]
    public string DateHolder
    {
      get { 
        return _date.ToString("yyyy-MM-dd");
      }
    }

    [BrowsableFlags(BrowsableFlagTypes.DesignList),ColumnWidth(150),DisplayNameLocalized(31553)]
    public string SymbolPositionHolder
    {
      get
      {
        // Position 0 shows translated text 12310 and any other value shows 12311, matching the
        // before/after rule in MaskCurrency.
        if (_symbolPosition == 0)
          return Language.Translate(12310);
        else
          return Language.Translate(12311);
      }
    }

    [Browsable(false)]
    public DateTime SyncStamp
    {
      get { return _syncStamp; }
      set { _syncStamp = value; }
    }

    [DisplayNameLocalized(31554), BrowsableFlags(BrowsableFlagTypes.DesignList)]
    public int DecimalPlaces
    {
      get { return _decimalPlaces; }
      set { _decimalPlaces = value;
            // Values above 9 are replaced by 2, so setting 12 stores 2. Values of 9 and below,
            // including negatives, are kept as given.
            if (_decimalPlaces > 9)
              _decimalPlaces = 2;
      }
    }

    [DisplayNameLocalized(31555), Browsable(true), BrowsableFlags(BrowsableFlagTypes.DesignList), ColumnWidth(150)]
    public int DecimalItemPlaces
    {
      get { return _decimalItemPlaces; }
      set { _decimalItemPlaces = value; }
    }

    // UsePriceDecimalPlaces picks DecimalItemPlaces instead of DecimalPlaces. With 2 places and
    // symbol "$" at position 0 the result is "\$ ###,###,###,##0.00", and with 0 places the
    // decimal part is left out. A negative place count makes new string throw
    // ArgumentOutOfRangeException.
    public string MaskCurrency(bool UsePriceDecimalPlaces = false, bool showSymbol = true)
    {
      string buffer;
      int placesToUse = UsePriceDecimalPlaces ? _decimalItemPlaces : _decimalPlaces;
      // Somente visualização no client
      //Value Mask
      if (placesToUse == 0)
        buffer = String.Format("###,###,###,##0");
      else
        buffer = String.Format("###,###,###,##0.{0}", new string('0', placesToUse));
      //Add Currency
      if (showSymbol)
      {
        // The backslash escapes only the symbol's first character, so the format treats it as a
        // literal. Position 0 puts the symbol before the number and any other value puts it after.
        if (SymbolPosition == 0)
          buffer = String.Format("{1} {0}", buffer, "\\" + Symbol);
        else
          buffer = String.Format("{0} {1}", buffer, "\\" + Symbol);
      }
      return buffer;

    }
    #endregion

    #region Clone() and HasChanges()
    public DocumentCurrencyBE Clone()
    {
      // Shallow copy. The constructor snapshot is copied too, so the clone compares against its
      // source's original hash.
      return (DocumentCurrencyBE)MemberwiseClone();
    }

    /// <summary>
    /// Check if the is run on memory changes
    /// </summary>
    /// <returns></returns>
    public bool HasChanges()
    {
      if (_initialHashCode != this.GetHashCode())
        return true;
      return false;
    }
    #endregion
  }
}
