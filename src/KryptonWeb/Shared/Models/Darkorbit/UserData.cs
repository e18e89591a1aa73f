/*
 * Account data read from the server's JSON; only the username is mapped.
 */
namespace KryptonWeb.Shared.Models.Darkorbit;

public class UserData
{
    public string Username { get; set; }
}
