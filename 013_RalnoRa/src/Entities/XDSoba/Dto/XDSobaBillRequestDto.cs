/*
 * Request to bill a table for a total with a payment type and an employee. It can also carry the
 * customer's VAT, email and phone, and the email and phone are marked SensitiveField.
 */
namespace RalnoRa.Entities.XDSoba.Dto;

public class XDSobaBillRequestDto : IXDSobaRequestDto
{
    public int TableId { get; set; }

    public decimal TotalAmount { get; set; }

    public int PaymentTypeId { get; set; }

    public int EmployeeId { get; set; }

    public string CustomerVat { get; set; } = string.Empty;

    [@SensitiveField]
    public string CustomerEmail { get; set; } = string.Empty;

    [@SensitiveField]
    public string MobilePhone { get; set; } = string.Empty;
}
