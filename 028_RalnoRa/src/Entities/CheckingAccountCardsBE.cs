/*
 * Holds one movement on a card account (card number, flow, flow type, amount, description,
 * creation and expiration dates) and tracks edits by hashing its field values. The constructor
 * hashes the freshly created, all-default state. HasChanges re-hashes and compares against that
 * snapshot, so any field later set to a non-default value makes it report true. Clone copies the
 * snapshot along with the data, so a clone judges changes against the same baseline as its source.
 */
using System;

namespace RalnoRa.Entities
{
  public class CheckingAccountCardsBE
  {
    private int _initialHashCode;
    private int _id;
    private int _cardNumber;
    private DateTime _creationDate;
    private string _description;
    private int _flow;
    private string _flowType;
    private decimal _amount;
    private DateTime _expirationDate;

    public CheckingAccountCardsBE()
    {
      // The snapshot has to be taken before any caller sets a property. Assigning
      // DateTime.MinValue afterwards leaves the field equal to its default, so the snapshot still
      // matches.
      _initialHashCode = ComputeValueHash();
      _expirationDate = DateTime.MinValue;
    }

    #region get/set

    public int Id
    {
      get
      {
        return _id;
      }
      set
      {
        _id = value;
      }
    }

    public int CardNumber
    {
      get
      {
        return _cardNumber;
      }
      set
      {
        _cardNumber = value;
      }
    }

    public DateTime CreationDate
    {
      get
      {
        return _creationDate;
      }
      set
      {
        _creationDate = value;
      }
    }

    public string Description
    {
      get
      {
        return _description;
      }
      set
      {
        _description = value;
      }
    }

    public int Flow
    {
      get
      {
        return _flow;
      }
      set
      {
        _flow = value;
      }

    }

    public string FlowType
    {
 
      get 
      {
        return  _flowType;
      }
      set
      {
        _flowType = value;
      }

    }

    public decimal Amount
    {
      get 
      {
        return _amount;
      }
      set
      {
        _amount = value;
      }
    }

    public DateTime ExpirationDate
    {
      get
      {
        return _expirationDate;
      }
      set
      {
        _expirationDate = value;
      }
    }
    #endregion

    public CheckingAccountCardsBE Clone()
    {
      return (CheckingAccountCardsBE)MemberwiseClone();
    }

    public bool HasChanges()
    {
      if (_initialHashCode != ComputeValueHash())
        return true;
      return false;
    }

    /// <summary>
    /// Combines every field in a fixed order with the 17/31 multiply-and-add scheme, and unchecked
    /// lets the product wrap on overflow instead of throwing. A null string counts as 0. For
    /// example, with all fields at their defaults the first step gives 17*31+0 = 527.
    /// </summary>
    private int ComputeValueHash()
    {
      unchecked
      {
        int hash = 17;
        hash = hash * 31 + _id;
        hash = hash * 31 + _cardNumber;
        hash = hash * 31 + _creationDate.GetHashCode();
        hash = hash * 31 + (_description == null ? 0 : _description.GetHashCode());
        hash = hash * 31 + _flow;
        hash = hash * 31 + (_flowType == null ? 0 : _flowType.GetHashCode());
        hash = hash * 31 + _amount.GetHashCode();
        hash = hash * 31 + _expirationDate.GetHashCode();
        return hash;
      }
    }
  }
}
