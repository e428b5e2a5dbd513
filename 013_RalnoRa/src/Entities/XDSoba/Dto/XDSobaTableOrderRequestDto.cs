/*
 * Order placed on a table by an employee, with the number of persons and the item tree.
 */
using System.Collections.Generic;

namespace RalnoRa.Entities.XDSoba.Dto;

public class XDSobaTableOrderRequestDto : IXDSobaRequestDto
{
    public int TableId { get; set; }

    public int EmployeeId { get; set; }

    public int PersonsNumber { get; set; }

    public List<XDSobaOrderItemDto> Items { get; set; }
}
