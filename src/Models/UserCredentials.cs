/*
 * Request body for the login action, carrying the user name and password.
 */
namespace ShareService.Models
{
    public class UserCredentials
    {
        public string UserName { get; set; }

        public string Password { get; set; }
    }
}
