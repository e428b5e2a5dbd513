/*
 * Records one employee clock movement: date, hours, employee id and movement type, plus a sync
 * stamp set at creation. HasChanges compares GetHashCode against the value captured in the
 * constructor. Clone carries that captured value into the copy.
 */
using System;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
  public class EmployeeCheckingBE
  {
    private int _initialHashCode;
    private int _id;
    private DateTime _date;
    private DateTime _hours;
    private int _employeeId;
    private EmployeMovementType _movimentType;
    private DateTime _syncStamp;

    public EmployeeCheckingBE()
    {
      // The value is captured before _syncStamp is assigned.
      _initialHashCode = GetHashCode();
      _syncStamp = DateTime.Now;
    }
   
    #region Get/Set

    public int Id
    {
      get { return _id; }
      set { _id = value; }
    }

    public DateTime Date
    {
      get { return _date; }
      set { _date = value; }
    }

    public DateTime Hours
    {
      get { return _hours; }
      set { _hours = value; }
    }

    public int EmployeeId
    {
      get { return _employeeId; }
      set { _employeeId = value; }
    }

    public EmployeMovementType MovementType
    {
      get { return _movimentType; }
      set { _movimentType = value; }
    }

    public DateTime SyncStamp
    {
      get { return _syncStamp; }
      set { _syncStamp = value; }
    }
    #endregion
    public EmployeeCheckingBE Clone()
    {
      return (EmployeeCheckingBE)MemberwiseClone();
    }

    public bool HasChanges()
    {
      if (_initialHashCode != this.GetHashCode())
        return true;
      return false;
    }
  }
}
