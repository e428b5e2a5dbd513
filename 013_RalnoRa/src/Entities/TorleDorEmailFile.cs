/*
 * Immutable pair of recipient address and data, both set only through the constructor.
 */
namespace RalnoRa.Entities
{
    public class TorleDorEmailFile
    {
        public string EmailTo { get; }
        public string Data { get; }

        public TorleDorEmailFile(string emailTo, string data)
        {
            EmailTo = emailTo;
            Data = data;
        }
    }
}
