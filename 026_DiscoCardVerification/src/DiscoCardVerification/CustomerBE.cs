/*
 * Holds a customer record: an id and key, a name, a balance, the customer card's number, expiry
 * date and day count, and a picture path, all as stored get/set properties with no checks. The
 * constructor records GetHashCode() in _initialHashCode, and HasChanges compares that value with a
 * fresh GetHashCode() call. Clone returns a shallow MemberwiseClone that also copies the recorded
 * value, so the clone compares against the source's construction-time number.
 */
using System;

namespace DiscoCardVerification
{
  public class CustomerBE
  {
    private int _initialHashCode;
    private int _id;
    private string _keyId;
    private decimal _balance;
    private int _customerCardNumber;
    private DateTime _customerCardExpirationDate;
    private string _name;
    private int _customerCardDays;
    private string _picturePath;

    public CustomerBE()
    {
      _initialHashCode = GetHashCode();
    }

    public int Id
    {
      get { return _id; }
      set
      {
        _id = value;
      }
    }

    public string KeyId
    {
      get { return _keyId; }
      set
      {
        _keyId = value;
      }
    }

    public int CustomerCardDays
    {
      get { return _customerCardDays; }
      set { _customerCardDays = value; }
    }

    public string Name
    {
      get { return _name; }
      set { _name = value; }
    }

    public decimal Balance
    {
      get { return _balance; }
      set
      {
        _balance = value;
      }
    }

    public int CustomerCardNumber
    {
      get { return _customerCardNumber; }
      set
      {
        _customerCardNumber = value;
      }
    }

    public DateTime CustomerCardExpirationDate
    {
      get { return _customerCardExpirationDate; }
      set { _customerCardExpirationDate = value; }
    }

    public string PicturePath
    {
      get { return _picturePath; }
      set { _picturePath = value; }
    }

    public CustomerBE Clone()
    {
      return (CustomerBE)this.MemberwiseClone();
    }

    public bool HasChanges()
    {
      if (_initialHashCode != GetHashCode())
        return true;
      return false;
    }
  }
}
