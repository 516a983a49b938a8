/*
 * Carries the username and password posted to the authenticate and refresh-token endpoints. Both
 * are marked Required, and the UserModel constructor copies them as they are, nulls included.
 */
using System.ComponentModel.DataAnnotations;

namespace Snitch.Api.User.Models
{
    public class AuthenticateRequest
    {
        [Required]
        public string Username { get; set; }

        [Required]
        public string Password { get; set; }

        public AuthenticateRequest(string username, string password)
        {
            Username = username;
            Password = password;
        }

        public AuthenticateRequest(UserModel userModel)
        {
            Username = userModel.Username;
            Password = userModel.Password;
        }
    }
}
