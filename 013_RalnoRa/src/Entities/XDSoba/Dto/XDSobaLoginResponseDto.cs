/*
 * Login result that holds the token, which stays empty until one is set.
 */
namespace RalnoRa.Entities.XDSoba.Dto;

public class XDSobaLoginResponseDto
{
    public string Token { get; set; } = string.Empty;
}
