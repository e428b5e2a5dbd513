/*
 * Cancels the listed items on one table on behalf of the employee.
 */
using System.Collections.Generic;

namespace RalnoRa.Entities.XDSoba.Dto;

public class XDSobaTableOrderVoidRequestDto : IXDSobaRequestDto
{
    public int TableId { get; set; }
    public int EmployeeId { get; set; }
    public List<XDSobaOrderVoidItemDto> Items { get; set; }
}
