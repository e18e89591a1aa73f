// Stand-in for the NuGet package Toolbelt.Blazor.PWA.Updater, which is not served here. The
// project calls nothing of it but this registration, so it registers nothing.
using Microsoft.Extensions.DependencyInjection;

namespace Toolbelt.Blazor.Extensions.DependencyInjection;

public static class PWAUpdaterServiceCollectionExtensions
{
    public static IServiceCollection AddPWAUpdater(this IServiceCollection services)
    {
        return services;
    }
}
