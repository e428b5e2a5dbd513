/*
 * One item, identified by its unique id, to move between tables. The quantity defaults to 1, and
 * nested Items may be null.
 */
using System.Collections.Generic;

namespace RalnoRa.Entities.XDSoba.Dto;

public class XDSobaOrderTransferItemDto
{
    public string UniqueId { get; set; } = string.Empty;

    public decimal Quantity { get; set; } = 1;

    public int ItemType { get; set; }

    public List<XDSobaOrderTransferItemDto> Items { get; set; }
}
