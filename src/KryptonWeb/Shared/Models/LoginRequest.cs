/*
 * Credentials that the sign-in page serializes to JSON and posts to api/auth/Login.
 */
namespace KryptonWeb.Shared.Models;

public class LoginRequest
{
    public string Username { get; set; }
    public string Password { get; set; }
}
