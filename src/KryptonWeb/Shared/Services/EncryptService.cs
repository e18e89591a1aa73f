/*
 * Declares a service type that has no members.
 */
namespace KryptonWeb.Shared.Services;

public class EncryptService
{
}
