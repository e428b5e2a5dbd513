/*
 * One item to cancel, identified by its unique and key ids, with a cancellation reason id. The
 * quantity defaults to 1, and nested Items stay null until set.
 */
using System.Collections.Generic;

namespace RalnoRa.Entities.XDSoba.Dto;

public class XDSobaOrderVoidItemDto
{
    public string UniqueId { get; set; } = string.Empty;
    public string KeyId { get; set; } = string.Empty;
    public decimal Quantity { get; set; } = 1;
    public int ItemType { get; set; }
    public int CancellationReasonId { get; set; }
    public List<XDSobaOrderVoidItemDto> Items { get; set; }
}
