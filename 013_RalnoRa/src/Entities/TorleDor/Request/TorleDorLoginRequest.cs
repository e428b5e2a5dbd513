/*
 * Request payload carrying a username and password as plain strings.
 */
namespace RalnoRa.Entities.TorleDor.Request
{
    public class TorleDorLoginRequest
    {
        public string Username { get; set; }
        public string Password { get; set; }

        public TorleDorLoginRequest() { }
    }
}
