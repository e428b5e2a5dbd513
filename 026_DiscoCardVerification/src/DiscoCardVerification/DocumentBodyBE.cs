/*
 * Holds one document line with its session, shift, terminal, numbering, creation, closing and
 * deletion data, item, quantity, price, tax, discount and totals. A few getters round or format
 * the stored values for display. The constructor hashes every backing field once, and HasChanges
 * rehashes the same fields and compares the two results. Clone makes a shallow copy that carries
 * the snapshot.
 */
using System;

namespace DiscoCardVerification
{
  public class DocumentBodyBE
  {
    /// <summary>
    /// Hash of all backing fields at construction time. Because the constructor runs before an
    /// object initializer's assignments, values set that way already count as changes.
    /// </summary>
    private int _initialHashCode;
    private int _id;
    private int _session;
    private int _shift;
    private int _saleZoneAreaObjectId;
    private int _serieId;
    private int _terminal;
    private int _numDocCX;
    private int _number;
    private int _orderNumber;
    private DateTime _sessionDate;
    private int _creationUserId;
    private DateTime _creationDate;
    private int _closeUserId;
    private DateTime _closedDate;
    private int _sortNumber;
    private int _sortLevel;
    private string _entityKeyId;
    private string _itemKeyId;
    private int _itemGroupId;
    private string _itemDescription;
    private int _itemType;
    private decimal _quantity;
    private decimal _retailPrice;
    private int _taxId;
    private decimal _taxValue;
    private string _discount;
    private decimal _discountValue;
    private decimal _totalIncome;
    private decimal _totalTaxes;
    private decimal _totalDiscounts;
    private decimal _total;
    private int _paymentType;
    private bool _deleted;
    private DateTime _deletedDate;
    private int _bar;
    private int _documentTypeId;

    public DocumentBodyBE()
    {
      _initialHashCode = ComputeValuesHash();
    }

    public int Id
    {
      get { return _id; }
      set
      {
        _id = value;
      }
    }

    public int Session
    {
      get { return _session; }
      set
      {
        _session = value;
      }
    }

    public int Shift
    {
      get { return _shift; }
      set
      {
        _shift = value;
      }
    }

    public int SaleZoneAreaObjectId
    {
      get { return _saleZoneAreaObjectId; }
      set
      {
        _saleZoneAreaObjectId = value;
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

    public int Number
    {
      get { return _number; }
      set
      {
        _number = value;
      }
    }

    public int OrderNumber
    {
      get { return _orderNumber; }
      set
      {
        _orderNumber = value;
      }
    }

    public DateTime SessionDate
    {
      get { return _sessionDate; }
      set
      {
        _sessionDate = value;
      }
    }

    public int CreationUserId
    {
      get { return _creationUserId; }
      set
      {
        _creationUserId = value;
      }
    }

    public int CloseUserId
    {
      get { return _closeUserId; }
      set
      {
        _closeUserId = value;
      }
    }

    public int SortNumber
    {
      get { return _sortNumber; }
      set
      {
        _sortNumber = value;
      }
    }

    public int SortLevel
    {
      get { return _sortLevel; }
      set
      {
        _sortLevel = value;
      }
    }

    public string EntityKeyId
    {
      get { return _entityKeyId; }
      set
      {
        _entityKeyId = value;
      }
    }

    public string ItemKeyId
    {
      get { return _itemKeyId; }
      set
      {
        _itemKeyId = value;
      }
    }

    public int ItemGroupId
    {
      get { return _itemGroupId; }
      set
      {
        _itemGroupId = value;
      }
    }

    public string ItemDescription
    {
      get { return _itemDescription; }
      set
      {
        _itemDescription = value;
      }
    }

    public int ItemType
    {
      get { return _itemType; }
      set
      {
        _itemType = value;
      }
    }

    public decimal Quantity
    {
      // Whole quantities come back unchanged. Others are rounded to three decimals with
      // decimal.Round's default to-even rule: 1.23456 gives 1.235, and 1.2345 gives 1.234. The
      // stored field keeps full precision.
      get { return _quantity % 1 == 0 ? _quantity : Decimal.Round(_quantity, 3); }
      set
      {
        _quantity = value;
      }
    }
    
    public string QuantityString
    {
      // "0" drops every decimal place, so a quantity of 1.235 shows as "1" and 2.6 shows as "3".
      // Fractional quantities therefore show only as whole numbers here.
      get { return Quantity.ToString("0"); }
    }

    public decimal RetailPrice
    {
      // Rounds to two decimals on each read using the to-even rule (2.345 gives 2.34, and 2.355
      // gives 2.36). ComputeValuesHash reads the unrounded field, so changes smaller than a cent
      // still count.
      get { return decimal.Round(_retailPrice, 2); }
      set
      {
        _retailPrice = value;
      }
    }

    public int TaxId
    {
      get { return _taxId; }
      set
      {
        _taxId = value;
      }
    }

    public decimal TaxValue
    {
      get { return _taxValue; }
      set
      {
        _taxValue = value;
      }
    }

    public string Discount
    {
      get { return _discount; }
      set
      {
        _discount = value;
      }
    }

    public decimal DiscountValue
    {
      get { return _discountValue; }
      set
      {
        _discountValue = value;
      }
    }

    public decimal TotalIncome
    {
      get { return _totalIncome; }
      set { _totalIncome = value; }
    }

    public decimal TotalTaxes
    {
      get { return _totalTaxes; }
      set { _totalTaxes = value; }
    }

    public decimal TotalDiscounts
    {
      get { return _totalDiscounts; }
      set { _totalDiscounts = value; }
    }

    public decimal Total
    {
      get { return _total; }
      set { _total = value; }
    }

    public string StringTotal
    {
      // Formats the raw total with two fixed decimals and no group separators, using the current
      // culture's decimal mark: 1234.5 gives "1234.50".
      get { return _total.ToString("0.00"); }
    }
    
    public int PaymentType
    {
      get { return _paymentType; }
      set { _paymentType = value; }
    }

    public bool Deleted
    {
      get { return _deleted; }
      set
      {
        _deleted = value;
      }
    }

    public DateTime CreationDate 
    {
      get { return _creationDate; }
      set { _creationDate = value; }
    }

    public string CreationDateDate
    {
      // Date part only, as a four-digit year, month and day joined by hyphens.
      get { return _creationDate.ToString("yyyy-MM-dd"); }
    }

    public DateTime ClosedDate
    {
      get { return _closedDate; }
      set { _closedDate = value; }
    }

    public DateTime DeletedDate
    {
      get { return _deletedDate; }
      set { _deletedDate = value; }
    }
    public string CreationDateHour
    {
      // 24-hour clock with seconds, so a time past noon never carries an AM/PM marker.
      get { return _creationDate.ToString("HH:mm:ss"); }
    }

    public int Terminal
    {
      get { return _terminal; }
      set
      {
        _terminal = value;
      }
    }

    public int NumDocCX
    {
      get { return _numDocCX; }
      set { _numDocCX = value; }
    }

    public int Bar
    {
      get { return _bar; }
      set { _bar = value; }
    }

    public int DocumentTypeId
    {
      get { return _documentTypeId; }
      set { _documentTypeId = value; }
    }

    public DocumentBodyBE Clone()
    {
      // Shallow copy. _initialHashCode is copied too, so the clone's HasChanges measures against
      // the source's construction-time values.
      return (DocumentBodyBE)this.MemberwiseClone();
    }

    public bool HasChanges()
    {
      if (_initialHashCode != ComputeValuesHash())
        return true;
      return false;
    }

    private int ComputeValuesHash()
    {
      // unchecked lets the repeated multiply-and-add wrap on int overflow instead of throwing.
      unchecked
      {
        int hash = 17;
        // Every backing field goes in, boxed, in a fixed order, and the order changes the result.
        // The null check only matters for the four string fields, which add 0 when null. Getter
        // rounding plays no part, because the raw fields are read.
        object[] values =
        {
          _id, _session, _shift, _saleZoneAreaObjectId, _serieId, _terminal, _numDocCX, _number,
          _orderNumber, _sessionDate, _creationUserId, _creationDate, _closeUserId, _closedDate,
          _sortNumber, _sortLevel, _entityKeyId, _itemKeyId, _itemGroupId, _itemDescription,
          _itemType, _quantity, _retailPrice, _taxId, _taxValue, _discount, _discountValue,
          _totalIncome, _totalTaxes, _totalDiscounts, _total, _paymentType, _deleted,
          _deletedDate, _bar, _documentTypeId
        };
        foreach (object value in values)
          hash = hash * 31 + (value == null ? 0 : value.GetHashCode());
        return hash;
      }
    }
  }
}
