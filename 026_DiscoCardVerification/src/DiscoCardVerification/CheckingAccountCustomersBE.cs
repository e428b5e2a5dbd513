/*
 * Holds one customer checking-account document line, with display strings built from its amounts
 * and dates and a check for whether its values have changed since it was built. The constructor
 * snapshots a hash of the stored values, and HasChanges recomputes that hash and compares it with
 * the snapshot. The public MovementDebt, MovementCredit, BalanceDebt and BalanceCredit fields are
 * set by callers and read back through the matching *String properties. They are left out of the
 * hash, as is SyncStamp. Clone makes a shallow copy that carries the snapshot with it.
 */
using System;

namespace DiscoCardVerification
{
  public class CheckingAccountCustomersBE
  {
    /// <summary>
    /// Snapshot from ComputeHash taken in the constructor; it is never updated afterwards, so every
    /// later comparison is against the values held at construction.
    /// </summary>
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

    /// <summary>
    /// Plain public fields outside ComputeHash: assigning them never makes HasChanges return true.
    /// A value of zero makes the matching *String property return an empty string.
    /// </summary>
    public decimal MovementDebt = 0;
    public decimal MovementCredit = 0;
    public decimal BalanceDebt = 0;
    public decimal BalanceCredit = 0;

    public decimal TotalMovementDebt = 0;
    public decimal TotalMovementCredit = 0;
    public decimal TotalBalanceDebt = 0;
    public decimal TotalBalanceCredit = 0;

    public CheckingAccountCustomersBE()
    {
      // The hash is taken once at construction for HasChanges to compare with later; it is built
      // from the property values, so it changes when properties change.
      _initialHashCode = ComputeHash();
      // _syncStamp is set after the snapshot and is not part of ComputeHash, so neither this
      // local-time value nor later SyncStamp assignments affect HasChanges.
      _syncStamp = DateTime.Now;
    }

    public int Id
    {
      get { return _id; }
      set
      {
        _id = value;
      }
    }

    public string CustomerKeyId
    {
      get { return _customerKeyId; }
      set
      {
        _customerKeyId = value;
      }
    }

    public string CustomerName
    {
      get { return _customerName; }
      set
      {
        _customerName = value;
      }
    }

    public DateTime RegisterDate
    {
      get { return _registerDate; }
      set
      {
        _registerDate = value;
      }
    }

    public DateTime ExpirationDate
    {
      get { return _expirationDate; }
      set
      {
        _expirationDate = value;
      }
    }

    public int SerieId
    {
      get { return _serieId; }
      set
      {
        _serieId = value;
      }
    }

    public int DocNumber
    {
      get { return _docNumber; }
      set
      {
        _docNumber = value;
      }
    }

    public int InternalNumber
    {
      get { return _internalNumber; }
      set
      {
        _internalNumber = value;
      }
    }

    public string Description
    {
      get { return _description; }
      set
      {
        _description = value;
      }
    }

    public decimal Total
    {
      get { return _total; }
      set
      {
        _total = value;
      }
    }

    public string MovementDebtString
    {
      // "N2" uses the current culture's group and decimal separators, so 1234.5 shows as
      // "1,234.50" under an English culture, and zero shows as an empty string rather than "0.00".
      get { return MovementDebt != 0.0m ? MovementDebt.ToString("N2") : ""; }
    }

    public string MovementCreditString
    {
      get { return MovementCredit != 0.0m ? MovementCredit.ToString("N2") : ""; }
    }

    public string BalanceDebtString
    {
      get { return BalanceDebt != 0.0m ? BalanceDebt.ToString("N2") : ""; }
    }

    public string BalanceCreditString
    {
      get { return BalanceCredit != 0.0m ? BalanceCredit.ToString("N2") : ""; }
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
      // Drops the time part and gives a four-digit year, month and day joined by hyphens, whatever
      // the culture's own date pattern is.
      get { return _registerDate.Date.ToString("yyyy-MM-dd"); }
    }

    public string RegisterHourHolder
    {
      // Uses the current culture's long time format, including any AM/PM marker.
      get { return _registerDate.ToLongTimeString(); }
    }

    public string ExpirationDateHolder
    {
      get { return _expirationDate.Date.ToString("yyyy-MM-dd"); }
    }

    public string ExpirationHourHolder
    {
      get { return _expirationDate.ToLongTimeString(); }
    }

    public string TotalHolder
    {
      // Unlike the *String properties, "0.00" adds no group separators and prints zero as "0.00":
      // 1234.5 gives "1234.50".
      get { return _total.ToString("0.00"); }
    }

    /// <summary>
    /// An auto-property, but still part of ComputeHash, so changing it does count as a change.
    /// </summary>
    public decimal DiscountValue { get; set; }

    public DateTime SyncStamp
    {
      get { return _syncStamp; }
      set { _syncStamp = value; }
    }

    public CheckingAccountCustomersBE Clone()
    {
      // The copy includes _initialHashCode, so HasChanges on the clone compares the clone's values
      // against the source's construction-time snapshot, not against the values at the time of
      // cloning.
      return (CheckingAccountCustomersBE)this.MemberwiseClone();
    }

    /// <summary>
    /// True only if this object's hash differs from the one taken in the constructor; property
    /// setters change it.
    /// </summary>
    public bool HasChanges()
    {
      if (_initialHashCode != ComputeHash())
        return true;
      return false;
    }

    private int ComputeHash()
    {
      // The multiply-and-add steps can overflow int; unchecked makes them wrap instead of
      // throwing, even if the project builds with overflow checking on.
      unchecked
      {
        // Each step multiplies the running value by 31 and adds the next field's hash, so field
        // order matters. With _id = 5, the first step gives 17 * 31 + 5 = 532. Null strings add 0.
        int h = 17;
        h = h * 31 + _id;
        h = h * 31 + (_customerKeyId == null ? 0 : _customerKeyId.GetHashCode());
        h = h * 31 + (_customerName == null ? 0 : _customerName.GetHashCode());
        h = h * 31 + _registerDate.GetHashCode();
        h = h * 31 + _expirationDate.GetHashCode();
        h = h * 31 + _serieId;
        h = h * 31 + _docNumber;
        h = h * 31 + _internalNumber;
        h = h * 31 + (_description == null ? 0 : _description.GetHashCode());
        h = h * 31 + _total.GetHashCode();
        h = h * 31 + (_type == null ? 0 : _type.GetHashCode());
        h = h * 31 + _currencyId;
        h = h * 31 + _documentTypeId;
        h = h * 31 + _currencyRate.GetHashCode();
        // Reads the auto-property, which is the only hashed value not held in an explicit field.
        h = h * 31 + DiscountValue.GetHashCode();
        return h;
      }
    }
  }
}
