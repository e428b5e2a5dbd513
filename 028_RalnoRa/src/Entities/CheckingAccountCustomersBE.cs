/*
 * Holds one customer checking-account line, mixing document identity (series, number, internal
 * number, type, currency and rate), item data (key, quantity, retail price), movement and balance
 * amounts, and license header text. String properties turn the decimal amounts and dates into
 * display text and return an empty string for zero or unset values, so those cells show blank.
 * OriginalCurrency resolves CurrencyId against CurrencyList, which the constructor sets to an
 * empty list. HasChanges compares a hash of the backing fields against the hash taken at
 * construction. Auto-properties such as the debt, credit and total amounts, DiscountValue,
 * CurrencyList and the license fields are left out of that hash.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Data;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
  public class CheckingAccountCustomersBE
  {
    private int _initialHashCode;
    private int _id;
    private string _customerKeyId;
    private string _customerName;
    private DateTime _registerDate;
    private DateTime _expirationDate;
    private int _serieId;
    private int _docNumber;
    private int _internalNumber;
    private string _description;
    private decimal _total;
    private string _type;
    private int _currencyId;
    private int _documentTypeId;
    private decimal _currencyRate;
    private DateTime _syncStamp;
    private string _itemkeyId;
    private decimal _quantity;
    private decimal _retailPrice;
    private int _terminalId;
    private int _userId;
    public CheckingAccountCustomersBE()
    {
      // SyncStamp is set before the snapshot is taken, so the snapshot includes this timestamp and
      // reassigning SyncStamp later counts as a change.
      _syncStamp = DateTime.Now;
      // Starts empty, so OriginalCurrency falls back to a blank currency until a caller fills or
      // replaces the list.
      CurrencyList = new List<DocumentCurrencyBE>();
      _initialHashCode = ComputeStateHash();
    }
   


    #region get/set

    public int Id
    {
      get { return _id; }
      set { _id = value; }
    }

    public string CustomerKeyId
    {
      get { return _customerKeyId; }
      set { _customerKeyId = value; }
    }

    public string CustomerName
    {
      get { return _customerName; }
      set { _customerName = value; }
    }

    public DateTime RegisterDate
    {
      get { return _registerDate; }
      set { _registerDate = value; }
    }

    public DateTime ExpirationDate
    {
      get { return _expirationDate; }
      set { _expirationDate = value; }
    }

    public int SerieId
    {
      get { return _serieId; }
      set { _serieId = value; }
    }

    public int DocNumber
    {
      get { return _docNumber; }
      set { _docNumber = value; }
    }

    public int InternalNumber
    {
      get { return _internalNumber; }
      set { _internalNumber = value; }
    }

    public string Description
    {
      get { return _description; }
      set { _description = value; }
    }

    public decimal Total
    {
      get { return _total; }
      set { _total = value; }
    }

    public string MovementDebtString
    {
      get
      {

        // N2 uses the current culture's group and decimal separators with two decimals, so 1234.5
        // shows as 1,234.50 under en-US. Only an exact zero shows as blank; negative values are
        // still printed. The other *String amount properties follow the same rule.
        if (this.MovementDebt != 0)
        {
          return MovementDebt.ToString("N2");
        }
        else
        {
          return "";
        }

      }
    }

    public string MovementCreditString
    {
      get
      {

        if (this.MovementCredit != 0)
        {
          return MovementCredit.ToString("N2");
        }
        else
        {
          return "";
        }

      }
    }

    public string BalanceDebtString
    {
      get
      {

        if (this.BalanceDebt != 0)
        {
          return BalanceDebt.ToString("N2");
        }
        else
        {
          return "";
        }

      }
    }

    public string BalanceCreditString
    {
      get
      {

        if (this.BalanceCredit != 0)
        {
          return BalanceCredit.ToString("N2");
        }
        else
        {
          return "";
        }

      }
    }

    /// <summary>
    /// This is a plain auto-property with no backing field, so changing it has no effect on
    /// HasChanges; the same holds for the other debt, credit and total amounts.
    /// </summary>
    public decimal MovementDebt
    {
      get;
      set;
    }

    public decimal MovementCredit
    {
      get;
      set;
    }

    public decimal BalanceDebt
    {
      get;
      set;
    }

    public decimal BalanceCredit
    {
      get;
      set;
    }

    public decimal TotalMovementDebt
    {
      get;
      set;
    }

    public decimal TotalMovementCredit
    {
      get;
      set;
    }

    public decimal TotalBalanceDebt
    {
      get;
      set;
    }

    public decimal TotalBalanceCredit
    {
      get;
      set;
    }

    public string TotalMovementDebtString
    {
      get
      {

        if (this.TotalMovementDebt != 0)
        {
          return TotalMovementDebt.ToString("N2");
        }
        else
        {
          return "";
        }

      }
    }

    public string TotalMovementCreditString
    {
      get
      {

        if (this.TotalMovementCredit != 0)
        {
          return TotalMovementCredit.ToString("N2");
        }
        else
        {
          return "";
        }

      }
    }

    public string TotalBalanceDebtString
    {
      get
      {

        if (this.TotalBalanceDebt != 0)
        {
          return TotalBalanceDebt.ToString("N2");
        }
        else
        {
          return "";
        }

      }
    }

    public string TotalBalanceCreditString
    {
      get
      {

        if (this.TotalBalanceCredit != 0)
        {
          return TotalBalanceCredit.ToString("N2");
        }
        else
        {
          return "";
        }

      }
    }

    public string Type
    {
      get { return _type; }
      set { _type = value; }
    }

    public int CurrencyId
    {
      get { return _currencyId; }
      set { _currencyId = value; }
    }

    public int DocumentTypeId
    {
      get { return _documentTypeId; }
      set { _documentTypeId = value; }
    }

    public decimal CurrencyRate
    {
      get { return _currencyRate; }
      set { _currencyRate = value; }
    }

    public string RegisterDateHolder
    {
      get 
      {
        // An unset date (default DateTime) gives an empty string rather than the minimum date.
        // Otherwise the time is dropped and the date is printed as yyyy-MM-dd.
        if (_registerDate == default(DateTime))
          return "";
        return _registerDate.Date.ToString("yyyy-MM-dd");
      }
    }
    

    public string RegisterHourHolder 
    {
      get
      {
        // A row with no RegisterDate shows blank in both the date and the hour column, because
        // both holders test for the default value.
        if (_registerDate == default(DateTime))
          return "";
        // Uses the current culture's long time format, including any AM/PM marker.
        return _registerDate.ToLongTimeString();
      }
    }

    public string ExpirationDateHolder
    {
      get 
      {
        if (_expirationDate == default(DateTime))
          return "";
        return _expirationDate.Date.ToString("yyyy-MM-dd");
      }
    }

    public string ExpirationHourHolder 
    {
      get 
      {
        // Follows the same unset-date rule as RegisterHourHolder and uses the culture's long time
        // pattern.
        if (_expirationDate == default(DateTime))
          return "";
        return _expirationDate.ToLongTimeString();
      }
    }

    /// <summary>
    /// This list must be non-null for OriginalCurrency to work. After Clone, the copy shares this
    /// same list object, because MemberwiseClone makes a shallow copy.
    /// </summary>
    public List<DocumentCurrencyBE> CurrencyList
    {
      get;
      set;
    }

    public DocumentCurrencyBE OriginalCurrency
    {
      get
      {
        // Linear search by Id, so if several entries match, the first entry whose Id equals
        // CurrencyId wins.
        for (int i = 0; i < CurrencyList.Count; i++)
        {
          if (_currencyId == CurrencyList[i].Id)
            return CurrencyList[i];
        }
        // Built anew on every read that finds no match. Its Symbol and KeyId are never assigned,
        // so OriginalCurrencySymbol and OriginalCurrencyKeyId return null in that case.
        return new DocumentCurrencyBE();
      }
    }

    public string OriginalCurrencySymbol
    {
      get
      {
        return OriginalCurrency.Symbol;
      }
    }

    public string OriginalCurrencyKeyId
    {
      get { return OriginalCurrency.KeyId; }
    }

    /// <summary>
    /// The fixed "0.00" pattern gives two decimals and no group separator, so 1234.5 gives 1234.50.
    /// Unlike the *String properties, zero prints as 0.00. The decimal separator follows the
    /// current culture.
    /// </summary>
    public string TotalHolder
    {
      get { return _total.ToString("0.00"); }
    }

    public decimal DiscountValue
    {
      get;
      set;
    }

    public string ItemKeyId
    {
      get { return _itemkeyId; }
      set { _itemkeyId = value; }
    }

    public decimal Quantity
    {
      get { return _quantity; }
      set { _quantity = value; }
    }

    public decimal RetailPrice
    {
      get { return _retailPrice; }
      set { _retailPrice = value; }
    }

    public int TerminalId
    {
      get { return _terminalId; }
      set { _terminalId = value; }
    }

    public int UserId
    {
      get { return _userId; }
      set { _userId = value; }
    }

    public DateTime SyncStamp
    {
      get { return _syncStamp; }
      set { _syncStamp = value; }
    }

    //License data
    public string LicenseCompanyName="";
    /// <summary>
    /// These license header values are public fields initialised to empty strings, so they read as
    /// "" until assigned. They are not part of the change hash.
    /// </summary>
    public string LicenseAdress = "";
    public string LicensePostalCode = "";
    public string LicenseCity = "";
    public string LicenseCountry = "";
    public string LicenseVat = "";
    #endregion

    /// <summary>
    /// Shallow copy: value fields and the hash snapshot are duplicated, but CurrencyList refers to
    /// the same list instance.
    /// </summary>
    public CheckingAccountCustomersBE Clone()
    {
      return (CheckingAccountCustomersBE)MemberwiseClone();
    }

    public bool HasChanges()
    {
      if (_initialHashCode != ComputeStateHash())
        return true;
      return false;
    }

    /// <summary>
    /// Applies the 17/31 multiply-and-add scheme over the backing fields in declaration order, and
    /// unchecked lets it wrap on overflow. Null strings are replaced by "" first, so null and empty
    /// hash alike and switching between them is not seen as a change.
    /// </summary>
    private int ComputeStateHash()
    {
      unchecked
      {
        int hash = 17;
        hash = hash * 31 + _id;
        hash = hash * 31 + (_customerKeyId ?? "").GetHashCode();
        hash = hash * 31 + (_customerName ?? "").GetHashCode();
        hash = hash * 31 + _registerDate.GetHashCode();
        hash = hash * 31 + _expirationDate.GetHashCode();
        hash = hash * 31 + _serieId;
        hash = hash * 31 + _docNumber;
        hash = hash * 31 + _internalNumber;
        hash = hash * 31 + (_description ?? "").GetHashCode();
        hash = hash * 31 + _total.GetHashCode();
        hash = hash * 31 + (_type ?? "").GetHashCode();
        hash = hash * 31 + _currencyId;
        hash = hash * 31 + _documentTypeId;
        hash = hash * 31 + _currencyRate.GetHashCode();
        hash = hash * 31 + _syncStamp.GetHashCode();
        hash = hash * 31 + (_itemkeyId ?? "").GetHashCode();
        hash = hash * 31 + _quantity.GetHashCode();
        hash = hash * 31 + _retailPrice.GetHashCode();
        hash = hash * 31 + _terminalId;
        hash = hash * 31 + _userId;
        return hash;
      }
    }
  }
}
