/*
 * Holds a cloakroom entry as a card number, an employee id, an employee description and a sync
 * timestamp, with a display time derived from that timestamp. The constructor stores
 * GetHashCode(), HasChanges compares it with a fresh GetHashCode() call, and Clone's shallow copy
 * keeps the stored value.
 */
using System;

namespace DiscoCardVerification
{
  public class CloakRoomBE
  {
    private int _initialHashCode;
    private int _id;
    private int _cardNumber;
    private int _employeeId;
    private DateTime _syncStamp;
    private string _employeeDescriptionHolder;

    public CloakRoomBE()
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

    public int CardNumber
    {
      get { return _cardNumber; }
      set
      {
        _cardNumber = value;
      }
    }

    public int EmployeeId
    {
      get { return _employeeId; }
      set
      {
        _employeeId = value;
      }
    }

    public DateTime SyncStamp
    {
      get { return _syncStamp; }
      set { _syncStamp = value; }
    }

    public string EmployeeDescriptionHolder
    {
      get { return _employeeDescriptionHolder; }
      set { _employeeDescriptionHolder = value; }
    }

    public string TimeHolder
    {
      // Shows SyncStamp as 24-hour hours and minutes, such as "21:05". The empty setter discards
      // anything assigned, so only SyncStamp changes this value.
      get { return _syncStamp.ToString("HH:mm"); }
      set { }
    }

    public CloakRoomBE Clone()
    {
      return (CloakRoomBE)this.MemberwiseClone();
    }

    public bool HasChanges()
    {
      if (_initialHashCode != GetHashCode())
        return true;
      return false;
    }
  }
}
