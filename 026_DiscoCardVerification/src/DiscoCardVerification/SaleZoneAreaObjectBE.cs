/*
 * Holds a sale-zone area object's id, area id, description, board status and total. HasChanges
 * reports true when the Status or Total has changed since construction. Id, SaleZoneAreaId and
 * Description are not hashed, so changes to them go unreported.
 */
namespace DiscoCardVerification
{
  public class SaleZoneAreaObjectBE
  {
    readonly int _initialHashCode;

    public SaleZoneAreaObjectBE()
    {
      _initialHashCode = ComputeStateHash();
    }
    public int Id { get; set; }
    public int SaleZoneAreaId { get; set; }
    public string Description { get; set; }
    public RalnoRa.Utils.BoardStatus Status { get; set; }

    public decimal Total { get; set; }

    public SaleZoneAreaObjectBE Clone()
    {
      return (SaleZoneAreaObjectBE)this.MemberwiseClone();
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
        // Multiplying Status's hash by the prime 397 before the XOR makes the two values
        // contribute differently, so swapped hash values rarely cancel out.
        return (Status.GetHashCode() * 397) ^ Total.GetHashCode();
      }
    }
  }
}
