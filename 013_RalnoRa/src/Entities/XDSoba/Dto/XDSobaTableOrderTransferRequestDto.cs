/*
 * Moves items from one table to another on an employee's behalf. Items lists what is moved.
 */
using System.Collections.Generic;

namespace RalnoRa.Entities.XDSoba.Dto;

public class XDSobaTableOrderTransferRequestDto : IXDSobaRequestDto
{
    public int SourceTableId { get; set; }

    public int DestinationTableId { get; set; }

    public int EmployeeId { get; set; }

    public List<XDSobaOrderTransferItemDto> Items { get; set; }
}
