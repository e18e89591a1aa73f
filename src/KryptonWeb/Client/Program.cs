/*
 * Configures and starts the Blazor WebAssembly client. It registers dialog theming, protected
 * browser storage, the WebSocket and packet services, a message module, an HttpClient rooted at
 * the host's base address, authentication and encryption. It then mounts App into the #app element
 * and HeadOutlet after head, and runs the host.
 */
using KryptonWeb.Client;
using KryptonWeb.Client.Modules;
using KryptonWeb.Client.Services;
using KryptonWeb.Shared.Services;
using System.Net.WebSockets;
using CurrieTechnologies.Razor.SweetAlert2;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Solutaris.InfoWARE.ProtectedBrowserStorage;
using Toolbelt.Blazor.Extensions.DependencyInjection;

namespace KryptonWeb.Client;

public class Program
{
    /// <summary>
    /// Set once in Main from the base address, before the host starts running.
    /// </summary>
    public static bool IsBeta;
    
    public static async Task Main(string[] args)
    {
        var builder = WebAssemblyHostBuilder.CreateDefault(args);

        builder.Services.AddSweetAlert2(options =>
        {
            options.Theme = SweetAlertTheme.Dark;
        });
        
        builder.Services.AddIWProtectedBrowserStorage();


        // In WebAssembly, scoped services live as long as the app does, so each of these is in
        // effect one instance per browser tab.
        builder.Services.AddScoped<WebSocketService>();
        builder.Services.AddScoped<PacketService>();
        
        builder.RootComponents.Add<App>("#app");
        builder.RootComponents.Add<HeadOutlet>("head::after");

        builder.Services.AddScoped<MessageModule>();
        
        builder.Services.AddScoped(_ => new HttpClient { BaseAddress = new Uri(builder.HostEnvironment.BaseAddress) });

        IsBeta = builder.HostEnvironment.BaseAddress.Contains("beta-panel.example") || builder.HostEnvironment.BaseAddress.Contains("localhost");
        
        builder.Services.AddScoped<AuthenticationStateProvider, UserAuthenticationProvider>();

        builder.Services.AddSingleton<EncryptService>();
        
        builder.Services.AddAuthorizationCore();

        builder.Services.AddPWAUpdater();
        
        // Build must come after every registration, because services added to builder.Services
        // afterwards are not part of the built host.
        await builder.Build().RunAsync();
    }
}
