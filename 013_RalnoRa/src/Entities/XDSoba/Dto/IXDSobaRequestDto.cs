namespace RalnoRa.Entities.XDSoba.Dto
{
    /// <summary>
    /// A request from XDSoba for a table (order, transfer, void, bill).
    /// </summary>
    public interface IXDSobaRequestDto
    {
    }
}
