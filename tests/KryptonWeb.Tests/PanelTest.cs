using System.Net;
using System.Text;
using Bunit;
using CurrieTechnologies.Razor.SweetAlert2;
using KryptonWeb.Client.Modules;
using KryptonWeb.Client.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Solutaris.InfoWARE.ProtectedBrowserStorage.Services;
using Xunit;

namespace KryptonWeb.Tests;

/// <summary>
/// Renders the client's pages with the services that Program registers, against the server
/// stand-in with its sample users, started on a free loopback port for each test.
/// </summary>
public abstract class PanelTest : BunitContext, IAsyncLifetime
{
    private readonly WebApplicationFactory<Program> _server = new WebApplicationFactory<Program>();

    protected readonly MemoryStorage Storage = new MemoryStorage();

    protected PanelTest()
    {
        _server.UseKestrel(options => options.Listen(IPAddress.Loopback, 0));
        _server.StartServer();
        var address = _server.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();

        JSInterop.Mode = JSRuntimeMode.Loose;
        Services.AddSweetAlert2(options => options.Theme = SweetAlertTheme.Dark);
        Services.AddSingleton<IIWSessionStorageService>(Storage);
        Services.AddScoped<WebSocketService>();
        Services.AddScoped<PacketService>();
        Services.AddScoped<MessageModule>();
        Services.AddScoped(_ => new HttpClient { BaseAddress = new Uri(address + "/") });
        Services.AddScoped<AuthenticationStateProvider, UserAuthenticationProvider>();
        Services.AddAuthorizationCore();
    }

    protected UserAuthenticationProvider Provider => (UserAuthenticationProvider)Services.GetRequiredService<AuthenticationStateProvider>();

    protected NavigationManager Navigation => Services.GetRequiredService<NavigationManager>();

    /// <summary>
    /// Signs in through the server's api as the sign-in page does and keeps the token.
    /// </summary>
    protected async Task SignIn(string name)
    {
        var response = await Services.GetRequiredService<HttpClient>().PostAsync("api/auth/Login",
            new StringContent($"{{\"Username\":\"{name}\",\"Password\":\"{name}\"}}", Encoding.UTF8, "application/json"));
        await Storage.SetItemAsync("token", await response.Content.ReadAsStringAsync());
    }

    /// <summary>
    /// The texts of the toasts shown so far.
    /// </summary>
    protected List<string?> Toasts => JSInterop.Invocations["Swal.fire"].Select(i => (string?)((Dictionary<string, object?>)i.Arguments[0]!)["text"]).ToList();

    /// <summary>
    /// The JSON of each DrawOnBigCanvas call for the canvas of name.
    /// </summary>
    protected List<string> Drawings(string name) => JSInterop.Invocations["DrawOnBigCanvas"].Where(i => (string?)i.Arguments[0] == name).Select(i => (string)i.Arguments[1]!).ToList();

    /// <summary>
    /// Waits for what the page does after its last render, such as drawing, which bunit's waits
    /// do not see.
    /// </summary>
    protected static void Eventually(Func<bool> condition)
    {
        Assert.True(SpinWait.SpinUntil(() =>
        {
            try
            {
                return condition();
            }
            catch (Exception)
            {
                return false;
            }
        }, TimeSpan.FromSeconds(10)));
    }

    public Task InitializeAsync() => Task.CompletedTask;

    // WebSocketService is disposed asynchronously only.
    async Task IAsyncLifetime.DisposeAsync()
    {
        await DisposeAsync();
        await _server.DisposeAsync();
    }

    protected class MemoryStorage : IIWSessionStorageService
    {
        public readonly Dictionary<string, object?> Items = new Dictionary<string, object?>();

        public Task<T?> GetItemAsync<T>(string key) => Task.FromResult(Items.TryGetValue(key, out var value) ? (T?)value : default);

        public Task SetItemAsync<T>(string key, T value)
        {
            Items[key] = value;
            return Task.CompletedTask;
        }

        public Task RemoveItemAsync(string key)
        {
            RemoveItem(key);
            return Task.CompletedTask;
        }

        public void RemoveItem(string key) => Items.Remove(key);
    }
}
