/*
 * Login result read from the server's JSON. Every field is a string that starts empty, except
 * IsAuthenticated, which defaults to "0", so an empty or failed response reads as not
 * authenticated.
 */
namespace EasyIoTCloud.Data
{
    public class AuthItem
    {
        public AuthItem()
        {
            IsAuthenticated = "0";
            Username = "";
            Email = "";
            InstanceId = "";
            AuthToken = "";
            Role = "";
        }

        public string IsAuthenticated { get; set; }

        public string Username { get; set; }

        public string Email { get; set; }

        public string InstanceId { get; set; }

        public string AuthToken { get; set; }

        public string Role { get; set; }
    }
}
