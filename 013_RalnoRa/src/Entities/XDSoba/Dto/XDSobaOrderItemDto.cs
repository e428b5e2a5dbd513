/*
 * One ordered item with a quantity of 1 unless set. Its optional nested SubItems have the same
 * shape and stay null until assigned.
 */
using System.Collections.Generic;

namespace RalnoRa.Entities.XDSoba.Dto;

public class XDSobaOrderItemDto
{
    public string KeyId { get; set; } = string.Empty;

    public string Description { get; set; } = string.Empty;

    public decimal Quantity { get; set; } = 1;

    public decimal Price { get; set; }

    public int OptionsLineId { get; set; }

    public List<XDSobaOrderItemDto> SubItems { get; set; }
}
