/*
 * Holds one cloak-room card assignment: card number, employee and sync time. The constructor
 * hashes the all-default state. HasChanges reports true once any hashed field differs from that
 * snapshot, including the display-only employee description. TimeHolder derives its text from
 * SyncStamp.
 */
using System;
using RalnoRa.Utils;

namespace RalnoRa.Entities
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
      _initialHashCode = ComputeStateHash();
    }
    #region Get/Set

    public int Id
    {
      get { return _id; }
      set { _id = value; }
    }

    public int CardNumber
    {
      get { return _cardNumber; }
      set { _cardNumber = value; }
    }

    public int EmployeeId
    {
      get { return _employeeId; }
      set { _employeeId = value; }
    }

    public DateTime SyncStamp
    {
      get { return _syncStamp; }
      set { _syncStamp = value; }
    }
    /// <summary>
    /// Show only, to use internal
    /// </summary>
    public string EmployeeDescriptionHolder
    {
      get { return _employeeDescriptionHolder; }
      set { _employeeDescriptionHolder = value; }
    }
    public string TimeHolder
    {
      get { return _syncStamp.ToString("HH:mm"); }
      // Assignments are discarded. The value is always recomputed from SyncStamp as 24-hour hours
      // and minutes, for example 14:05.
      set { }
    }
    #endregion
    public CloakRoomBE Clone()
    {
      return (CloakRoomBE)MemberwiseClone();
    }
    public bool HasChanges()
    {
      if (_initialHashCode != ComputeStateHash())
        return true;
      return false;
    }
    private int ComputeStateHash()
    {
      unchecked
      {
        int hash = 17;
        hash = hash * 31 + _id;
        hash = hash * 31 + _cardNumber;
        hash = hash * 31 + _employeeId;
        hash = hash * 31 + _syncStamp.GetHashCode();
        // The description is hashed even though it is display-only, so filling it in also makes
        // HasChanges return true.
        hash = hash * 31 + (_employeeDescriptionHolder == null ? 0 : _employeeDescriptionHolder.GetHashCode());
        return hash;
      }
    }
  }
}
