/*
 * Immutable pair of a recipient and data. The parameterless constructor leaves both as empty
 * strings.
 */
namespace RalnoRa.Entities
{
    public class XDEmailFileDto
    {
        public string EmailTo { get; } = string.Empty;

        public string Data { get; } = string.Empty;

        public XDEmailFileDto() { }

        public XDEmailFileDto(string emailTo, string data)
        {
            EmailTo = emailTo;
            Data = data;
        }
    }
}
