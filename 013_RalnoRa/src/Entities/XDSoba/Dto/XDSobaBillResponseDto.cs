/*
 * Identifies the document issued for a bill by type, series and number. The parameterless
 * constructor chains to the main one with all three set to zero.
 */
namespace RalnoRa.Entities.XDSoba.Dto;

public class XDSobaBillResponseDto
{
    public XDSobaBillResponseDto()
        : this(default, default, default)
    {
    }

    public XDSobaBillResponseDto(int documentTypeId, int documentSerieId, int documentNumber)
    {
        DocumentTypeId = documentTypeId;
        DocumentSerieId = documentSerieId;
        DocumentNumber = documentNumber;
    }

    public int DocumentTypeId { get; set; }

    public int DocumentSerieId { get; set; }

    public int DocumentNumber { get; set; }
}
