/*
 * Defines one happy-hour rule: name, active flag, date range, hour range, terminal range, an
 * integer price and the week days it applies on. Holder properties turn the dates and hours into
 * fixed text formats for display. IsWeekDayActive tests the stored days with a bitwise AND. The
 * class keeps no change snapshot and has no Clone.
 */
using System;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Entities
{
  public class HappyHourBE
  {
    
    private int _id;
    private bool _inactive;
    private string _name;
    private DateTime _startDate;
    private DateTime _endDate;
    private DateTime _startHour;
    private DateTime _endHour;
    private int _startTerminal;
    private int _endTerminal;
    private int _price;
    private bool _useSODate;
    private DateTime _syncStamp;
    private WeekDay _weekDays;

    public HappyHourBE()
    {
      _syncStamp = DateTime.Now;
    }

    #region Get/Set

    public int Id
    {
      get { return _id; }
      set { _id = value; }
    }

    public bool Inactive
    {
      get { return _inactive; }
      set { _inactive = value; }
    }

    public string Name
    {
      get { return _name; }
      set { _name = value; }
    }

    public DateTime StartDate
    {
      get { return _startDate; }
      set { _startDate = value; }
    }

    public DateTime EndDate
    {
      get { return _endDate; }
      set { _endDate = value; }
    }

    public DateTime StartHour
    {
      get { return _startHour; }
      set { _startHour = value; }
    }

    public DateTime EndHour
    {
      get { return _endHour; }
      set { _endHour = value; }
    }

    public int StartTerminal
    {
      get { return _startTerminal; }
      set { _startTerminal = value; }
    }


    public int EndTerminal
    {
      get { return _endTerminal; }
      set { _endTerminal = value; }
    }

    public int Price
    {
      get { return _price; }
      set { _price = value; }
    }

    public bool UseOSDate
    {
      get { return _useSODate; }
      set { _useSODate = value; }
    }

    public DateTime SyncStamp
    {
      get { return _syncStamp; }
      set { _syncStamp = value; }
    }

    public WeekDay WeekDays
    {
      get { return _weekDays; }
      set { _weekDays = value; }
    }
    #endregion

    #region Auxliar functions
    public string StartDateHolder 
    {
      get 
      {
        return _startDate.ToString("yyyy-MM-dd");
      }
    }

    public string EndDateHolder 
    {
      get 
      {
        return _endDate.ToString("yyyy-MM-dd");
      }
    }

    /// <summary>
    /// Only the time of day is printed, as 24-hour HH:mm:ss, so the date part of StartHour is
    /// ignored; EndHourHolder does the same for EndHour.
    /// </summary>
    public string StartHourHolder 
    {
      get 
      {
        return _startHour.ToString("HH:mm:ss");
      }
    }

    public string EndHourHolder 
    {
      get 
      {
        return _endHour.ToString("HH:mm:ss"); 
      }

    }

    public string InactiveHolder 
    {
      get 
      {
        // An active rule shows translated text 22 and an inactive one shows text 23.
        if (_inactive == false)
          return Language.Translate(22); 
        else
          return Language.Translate(23);  
      }
 
    }

    #endregion

    /// <summary>
    /// Returns true only when every bit of wd is set in WeekDays. If WeekDays holds days A and B,
    /// asking for B gives true, but asking for B and C together gives false.
    /// </summary>
    public bool IsWeekDayActive(WeekDay wd)
    {
      return ((this.WeekDays & wd) == wd);
    }
  }
}
