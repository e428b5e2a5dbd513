/*
 * Username and password pair for logging in. Both start as empty strings, never null.
 */
namespace RalnoRa.Entities.XDSoba.Dto;

public class XDSobaLoginDto
{
    public XDSobaLoginDto()
    {
    }

    public XDSobaLoginDto(string user, string password)
    {
        User = user;
        Password = password;
    }

    public string User { get; set; } = string.Empty;

    public string Password { get; set; } = string.Empty;
}
