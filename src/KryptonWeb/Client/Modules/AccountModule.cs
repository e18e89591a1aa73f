using KryptonWeb.Shared.Models.Darkorbit;

namespace KryptonWeb.Client.Modules;

/// <summary>
/// The accounts that the sessions page shows, as the last DarkorbitAccountResponse gave them.
/// </summary>
public class AccountModule
{
    public List<DarkorbitUser> AccountsStatus { get; set; } = new List<DarkorbitUser>();
}
