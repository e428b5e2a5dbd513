/*
 * Holds one delivery order: terminal, customer, ordering and delivering employees, document
 * number, type and series, total, creation and close dates, delivery-tax item and status.
 * ElapsedTime measures from creation to the close date, or to the session time from DbUtil while
 * the delivery is still open. StatusDescription maps the numeric status to display text. The
 * constructor hashes the backing fields plus the two name auto-properties, and HasChanges compares
 * a fresh hash against that snapshot.
 */
using System;
using RalnoRa.Data;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Entities
{
  public class DeliveryBE
  {
    private int _initialHashCode;
    private int _id;
    private int _terminalId;
    private string _customerId;
    private int _employeeId;
    private int _deliveryEmployeeId;
    private int _documentNumber;
    private decimal _total;
    private DateTime _creationDate;
    private DateTime? _closeDate;
    private int _deliveryTaxItemId;
    private int _status;
    private int _documentTypeId;
    private int _serieId;

    public DeliveryBE()
    {
      _initialHashCode = ComputeStateHash();
    }

    #region Get/Set

    public int Id
    {
      get { return _id; }
      set { _id = value; }
    }

    public int TerminalId
    {
      get { return _terminalId; }
      set { _terminalId = value; }
    }

    public string CustomerId
    {
      get { return _customerId; }
      set { _customerId = value; }
    }

    public string CustomerName
    {
      get;
      set;
    }

    public int EmployeeId
    {
      get { return _employeeId; }
      set { _employeeId = value; }
    }

    public int DeliveryEmployeeId
    {
      get { return _deliveryEmployeeId; }
      set { _deliveryEmployeeId = value; }
    }

    public string DeliveryEmployeeName
    {
      get;
      set;
    }

    public string ElapsedTime
    {
      get
      {
        // A null CloseDate means the delivery is still open, so the current session time from
        // DbUtil stands in as the end time.
        DateTime endTime = _closeDate != null ? CloseDate.Value : SessionDate;
        // Total minutes are rounded by the "0" format. For example, created at 10:00:00 and closed
        // at 10:47:40 gives 47.67 minutes, shown as 48min. An end time before creation gives a
        // negative number.
        return endTime.Subtract(_creationDate).TotalMinutes.ToString("0") + "min.";
      }
    }

    public DateTime SessionDate
    {
      get
      {
        // Each read asks DbUtil again, and the setter below discards its value, so the property is
        // effectively read-only.
        return DbUtil.GetSessionDateTime();
      }
      set
      {

      }
    }

    public int DocumentNumber
    {
      get { return _documentNumber; }
      set { _documentNumber = value; }
    }

    public decimal Total
    {
      get { return _total; }
      set { _total = value; }
    }

    public DateTime CreationDate
    {
      get { return _creationDate; }
      set { _creationDate = value; }
    }

    public DateTime? CloseDate
    {
      get { return _closeDate; }
      set { _closeDate = value; }
    }

    public int DeliveryTaxItemId
    {
      get { return _deliveryTaxItemId; }
      set { _deliveryTaxItemId = value; }
    }

    public int Status
    {
      get { return _status; }
      set { _status = value; }
    }

    public string StatusDescription
    {
      get 
      {
        String buffer = "";
        // Statuses 0 and 1 use translated text. Statuses 2 and 3 both return the same fixed,
        // untranslated word, and any other value returns a fixed invalid marker.
        switch (Status)
        {
          case 0: buffer = Language.Translate(13510); break;
          case 1: buffer = Language.Translate(13511); break;
          case 2: buffer = "Fechado"; break;
          case 3: buffer = "Fechado"; break;
          default: buffer = "Inválido"; break;
        }
        return buffer;
      }
    }

    public int DocumentTypeId
    {
      get { return _documentTypeId; }
      set { _documentTypeId = value; }
    }

    public int SerieId
    {
      get { return _serieId; }
      set { _serieId = value; }
    }


    #endregion
    public DeliveryBE Clone()
    {
      return (DeliveryBE)MemberwiseClone();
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
        hash = hash * 31 + _terminalId;
        hash = hash * 31 + (_customerId != null ? _customerId.GetHashCode() : 0);
        // The name auto-properties are included, so setting CustomerName or DeliveryEmployeeName
        // counts as a change.
        hash = hash * 31 + (CustomerName != null ? CustomerName.GetHashCode() : 0);
        hash = hash * 31 + _employeeId;
        hash = hash * 31 + _deliveryEmployeeId;
        hash = hash * 31 + (DeliveryEmployeeName != null ? DeliveryEmployeeName.GetHashCode() : 0);
        hash = hash * 31 + _documentNumber;
        hash = hash * 31 + _total.GetHashCode();
        hash = hash * 31 + _creationDate.GetHashCode();
        // A null CloseDate hashes as 0, as Nullable<T>.GetHashCode does when there is no value.
        hash = hash * 31 + _closeDate.GetHashCode();
        hash = hash * 31 + _deliveryTaxItemId;
        hash = hash * 31 + _status;
        hash = hash * 31 + _documentTypeId;
        hash = hash * 31 + _serieId;
        return hash;
      }
    }
  }
}
