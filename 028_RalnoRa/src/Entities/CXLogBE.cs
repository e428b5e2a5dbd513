/*
 * Holds one cash-register log entry: its document number, terminal, date, time text, closing user,
 * and the sales, movement, declared and difference amounts as doubles. Every property reads and
 * writes its backing field directly with no checks. The class does no arithmetic, so Difference is
 * whatever the caller stores.
 */
using System;

namespace RalnoRa.Entities
{
  public partial class CXLogBE
  {
    private int _ndocx;
    private int _terminal;
    private DateTime _date;
    private string _time;
    private int _user;
    private double _sales;
    private double _cxMovs;
    private double _declared;
    private double _difference;
    public CXLogBE()
    {

    }
    #region GetSet

    public int MovNDOCCX
    {
      get { return _ndocx; }
      set { _ndocx = value; }
    }

    public int MovTerminal
    {
      get { return _terminal; }
      set { _terminal = value; }
    }

    public DateTime Date
    {
      get { return _date; }
      set { _date = value; }
    }

    public string Time
    {
      get { return _time; }
      set { _time = value; }
    }

    public int CloseUser
    {
      get { return _user; }
      set { _user = value; }
    }

    public double Sales
    {
      get { return _sales; }
      set { _sales = value; }
    }

    public double CXMovs
    {
      get { return _cxMovs; }
      set { _cxMovs = value; }
    }

    public double Declared
    {
      get { return _declared; }
      set { _declared = value; }
    }

    public double Difference
    {
      get { return _difference; }
      set { _difference = value; }
    }

    public string DateHolder
    {
      get
      {
        // The dashes are literal in this custom format, so the text is always four-digit year,
        // month and day regardless of the culture's date separator; the time part is dropped, and
        // an unset Date prints DateTime.MinValue in this form.
        return _date.ToString("yyyy-MM-dd");
      }
    }
    #endregion
  }
}
