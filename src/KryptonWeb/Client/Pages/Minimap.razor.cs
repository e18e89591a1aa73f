/*
 * Blazor page that draws a live minimap for the account whose name is kept under "username" in
 * session storage. On start it begins a 500 ms timer that re-renders the page, loads that name and
 * redirects to /BotSessions if it is missing. It then routes web socket messages into
 * MinimapModules and starts the RequestData loop, which keeps asking for the account list and the
 * selected account's status. The render tree shows one tab per known account and a clickable
 * canvas whose id is the account's username. Dispose stops the loop, detaches the handlers, stops
 * the timers and clears the stored name.
 */
using KryptonWeb.Shared.Models.Darkorbit;
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Solutaris.InfoWARE.ProtectedBrowserStorage.Services;
using KryptonWeb.Client.Shared;
using System.Linq.Expressions;
using KryptonWeb.Client.Interface;
using KryptonWeb.Client.Modules;
using KryptonWeb.Client.Packets.Write;
using CurrieTechnologies.Razor.SweetAlert2;
using KryptonWeb.Client.Services;

namespace KryptonWeb.Client.Pages;

/// <summary>
/// Only authenticated users can open this page at /Minimap, and it renders inside MainLayout.
/// </summary>
[Authorize]
[Route("/Minimap")]
[Layout(typeof(MainLayout))]
public class Minimap : ComponentBase, IDisposable
{
    #region [Injections]

    [Inject]
    private SweetAlertService Swal { get; set; }

    [Inject]
    IJSRuntime JSRuntime { get; set; }

    [Inject]
    AuthenticationStateProvider AuthenticationStateProvider { get; set; }

    [Inject]
    NavigationManager NavigationManager { get; set; }

    [Inject]
    private IIWSessionStorageService StorageService { get; set; }

    #endregion [Injections]

    /// <summary>
    /// Emitted into the page on every render. The .canvasscale::before overlay (z-index 1) dims the
    /// background image with 60% black, and the canvas at z-index 2 sits above it.
    /// .fullScreenCanvas pins the container to the viewport for full screen mode.
    /// </summary>
    private const string PageStyle = @"<style b-06dw5t2hye>
    body
    {
        padding: 0;
        margin: 0;
    }

    .krypton-tabs .active {
        background-color: #146c43 !important;
        color: #FFFFFF !important;
        border-color: #0cab62 !important;
        border-radius: 5px;
    }

    .nav-tabs {
        border-bottom: 1px solid #0cab62 !important;
    }

    .canvasscale {
        position: relative;
        height: 500px;
        background: url('https://images.example/space-background.webp') no-repeat center center;
        background-size: cover;
        padding: 0;
    }

    .canvasscale::before {
        content: '';
        position: absolute;
        top: 0;
        left: 0;
        width: 100%;
        height: 100%;
        background-color: rgba(0, 0, 0, 0.6); /* Adjust opacity here */
        z-index: 1;
    }

    .canvasscale canvas {
        position: relative;
        z-index: 2;
    }

    .fullScreenCanvas
    {
        position: fixed;
        top: 83px;
        left: -10px;
        width: 100vw;
        height: 94vh;
      
            background: url('https://images.example/space-background.webp') no-repeat center center;
            background-size: cover;
        
    }

    .table-dark {
        --bs-table-color: #fff;
        --bs-table-bg: transparent;
        --bs-table-border-color: #373b3e;
        --bs-table-striped-bg: transparent;
        --bs-table-striped-color: #fff;
        --bs-table-active-bg: #373b3e;
        --bs-table-active-color: #fff;
        --bs-table-hover-bg: rgba(35,35,39,0.54);
        --bs-table-hover-color: #fff;
        color: var(--bs-table-color);
        border-color: var(--bs-table-border-color);
    }
</style>";

    /// <summary>
    /// Blazor's diff matches frames by sequence number, so each call keeps a fixed literal number
    /// that must stay the same for its position; renumbering or reusing numbers breaks incremental
    /// updates.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
        {
            title.AddContent(2, "Krypton");
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\r\n\r\n");
        // Turns every CRLF into LF first and then every LF into CRLF, so the emitted style has
        // CRLF endings however the constant was saved.
        builder.AddMarkupContent(4, PageStyle.Replace("\r\n", "\n").Replace("\n", "\r\n"));
        // Until initialization has loaded the modules and the username, only the title and style
        // are rendered.
        if (MinimapModules != null && !string.IsNullOrEmpty(Username))
        {
            var acc = MinimapModules.Account;
            // No element has been opened yet, so returning here leaves the builder balanced.
            if (acc is null)
                return;

            // Container id for the canvas; for a username "pilot" it is "mappilot".
            var map = "map" + acc.UserData.Username;
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "container mt-4");
            builder.AddAttribute(7, "b-06dw5t2hye");
            builder.OpenElement(8, "ul");
            builder.AddAttribute(9, "class", "nav nav-tabs mb-3");
            builder.AddAttribute(10, "id", "pills-tab");
            builder.AddAttribute(11, "role", "tablist");
            builder.AddAttribute(12, "b-06dw5t2hye");
            // Only the tab whose name equals Username gets the "active" class and aria-selected
            // "true".
            foreach (var selectedAcc in MinimapModules.AccountsNames)
            {
                builder.OpenElement(13, "li");
                builder.AddAttribute(14, "class", "nav-item krypton-tabs");
                builder.AddAttribute(15, "role", "presentation");
                builder.AddAttribute(16, "b-06dw5t2hye");
                builder.OpenElement(17, "a");
                builder.AddAttribute(18, "class", "nav-link " + (selectedAcc == Username ? "active" : ""));
                builder.AddAttribute(19, "id", "tab-" + selectedAcc + "-header");
                builder.AddAttribute(20, "data-bs-toggle", "pill");
                // foreach gives each iteration its own selectedAcc, so every tab's click handler
                // selects its own name.
                builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectTab(selectedAcc)));
                builder.AddAttribute(22, "href", "#content-" + selectedAcc + "-header");
                builder.AddAttribute(23, "role", "tab");
                builder.AddAttribute(24, "aria-controls", "content-" + selectedAcc + "-header");
                builder.AddAttribute(25, "aria-selected", selectedAcc == Username ? "true" : "false");
                builder.AddAttribute(26, "b-06dw5t2hye");
                builder.AddContent(27, selectedAcc);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(28, "\r\n\r\n    ");
            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "tab-content");
            builder.AddAttribute(31, "id", "pills-tabContent");
            builder.AddAttribute(32, "b-06dw5t2hye");
            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "tab-pane fade show active");
            builder.AddAttribute(35, "id", "content-" + acc + "-header");
            builder.AddAttribute(36, "role", "tabpanel");
            builder.AddAttribute(37, "aria-labelledby", "tab-" + acc + "-header");
            builder.AddAttribute(38, "b-06dw5t2hye");
            builder.OpenElement(39, "div");
            builder.AddAttribute(40, "class", "tab-content");
            builder.AddAttribute(41, "b-06dw5t2hye");
            builder.OpenElement(42, "div");
            builder.AddAttribute(43, "class", "tab-panel fade show active");
            builder.AddAttribute(44, "id", "canvas-" + acc + "-header");
            builder.AddAttribute(45, "role", "tabpanel");
            builder.AddAttribute(46, "aria-labelledby", "canvas-tab-" + acc + "-header");
            builder.AddAttribute(47, "b-06dw5t2hye");
            builder.OpenElement(48, "div");
            builder.AddAttribute(49, "class", "row");
            builder.AddAttribute(50, "b-06dw5t2hye");
            // Both branches render the same container id and a canvas whose id is the username,
            // and clicking the canvas in either mode toggles FullScreen. Only the class and style
            // differ.
            if (FullScreen)
            {
                builder.OpenElement(51, "div");
                builder.AddAttribute(52, "id", map);
                builder.AddAttribute(53, "class", "fullScreenCanvas");
                builder.AddAttribute(54, "b-06dw5t2hye");
                builder.OpenElement(55, "canvas");
                builder.AddAttribute(56, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleFullScreen()));
                builder.AddAttribute(57, "id", acc.UserData.Username);
                builder.AddAttribute(58, "class", "rounded");
                builder.AddAttribute(59, "style", "cursor: pointer;");
                builder.AddAttribute(60, "b-06dw5t2hye");
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(61, "div");
                builder.AddAttribute(62, "id", map);
                builder.AddAttribute(63, "class", "canvasscale col-md-6");
                builder.AddAttribute(64, "style", "max-height: 500px;");
                builder.AddAttribute(65, "b-06dw5t2hye");
                builder.OpenElement(66, "canvas");
                builder.AddAttribute(67, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleFullScreen()));
                builder.AddAttribute(68, "id", acc.UserData.Username);
                builder.AddAttribute(69, "class", "rounded");
                builder.AddAttribute(70, "style", "border: 2px solid #2f2f2f;cursor: pointer;");
                builder.AddAttribute(71, "b-06dw5t2hye");
                builder.CloseElement();
                builder.CloseElement();
            }
            // These six closes match, from the inside out, the row, canvas panel, inner
            // tab-content, tab pane, outer tab-content and container divs.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }

    private MinimapModules MinimapModules { get; set; }

    private UserAuthenticationProvider UserAuthenticationProvider { get; set; }

    /// <summary>
    /// False while no provider is set; otherwise asks the web socket service for its current state.
    /// </summary>
    private bool Connected => UserAuthenticationProvider is not null && UserAuthenticationProvider.GetWebSocketService().IsConnected();

    /// <summary>
    /// Periodic re-render timer created in OnInitializedAsync and disposed in Dispose.
    /// </summary>
    private System.Threading.Timer _timer;
    private System.Threading.Timer _DataTimer;

    private string Username { get; set; }

    /// <summary>
    /// The re-render timer starts before the username check, so it is already running if the page
    /// redirects. The authentication state is awaited before the handlers subscribe and the modules
    /// are built.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        _timer = new System.Threading.Timer(UpdateData, null, TimeSpan.Zero, TimeSpan.FromMilliseconds(500));

        // Same key that SelectTab rewrites and Dispose removes.
        Username = await StorageService.GetItemAsync<string>("username");
        if (Username is null)
        {
            NavigationManager.NavigateTo("/BotSessions", false, false);
            return;
        }

        if (AuthenticationStateProvider is UserAuthenticationProvider provider)
        {
            UserAuthenticationProvider = provider;
            await provider.GetAuthenticationStateAsync();

            // The handlers are kept in fields so that Dispose can unsubscribe the same delegate
            // instances.
            onConnectedHandler += async (s, e) =>
            {
            };

            onMessageHandler += async (s, e) =>
            {
                // Every incoming packet is passed to MinimapModules.
                MinimapModules.HandleMessage(e);
            };

            onErrorHandler += async (s, e) =>
            {
            };

            UserAuthenticationProvider.GetWebSocketService().OnConnected += onConnectedHandler;
            UserAuthenticationProvider.GetWebSocketService().OnMessage += onMessageHandler;
            UserAuthenticationProvider.GetWebSocketService().OnError += onErrorHandler;

            try
            {
                // The modules receive this page, the alert service, the JS runtime, the web socket
                // service and the navigation manager.
                MinimapModules = new MinimapModules(this, Swal, JSRuntime, provider.GetWebSocketService(), NavigationManager);
                // Not awaited, so initialization finishes while this loop keeps running until
                // Dispose sets Disposing. The loop catches its own failures after its first await.
                RequestData();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }
    }

    /// <summary>
    /// Flips between the framed half-width canvas and the fixed full screen container, then
    /// re-renders.
    /// </summary>
    public async Task HandleFullScreen()
    {
        FullScreen = !FullScreen;
        StateHasChanged();
    }

    /// <summary>
    /// Each pass waits 60 ms and then sends at most one request. While the account list is empty it
    /// requests names every pass. Otherwise it requests names once LastUpdate is more than 5 s old
    /// (last refresh at t=0 s, next at about t=5.04 s) and on every other pass requests the
    /// selected account's status.
    /// </summary>
    private async Task RequestData()
    {
        while (!Disposing)
        {
            await Task.Delay(60);

            // A failed send is written to the console and the next tick tries again, so the
            // minimap keeps updating.
            try
            {
                if (UserAuthenticationProvider is not null
                    && MinimapModules is not null
                    && Connected
                    && !string.IsNullOrEmpty(Username))
                {
                    if (MinimapModules.AccountsNames.Count <= 0 ||
                        LastUpdate.AddSeconds(5) < DateTime.UtcNow)
                    {
                        await UserAuthenticationProvider.GetWebSocketService().SendAsync(new RequestAccountsName());
                        LastUpdate = DateTime.UtcNow;
                    }
                    else
                    {

                        // If the selected account is no longer listed, the page leaves for
                        // /BotSessions instead of polling a missing account.
                        if (MinimapModules.AccountsNames.Contains(Username))
                            await UserAuthenticationProvider.GetWebSocketService().SendAsync(new RequestAccountStatus(Username));
                        else
                            NavigationManager.NavigateTo("/BotSessions", false, false);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }
    }

    /// <summary>
    /// Passes the canvas name and drawing JSON to the JavaScript function DrawOnBigCanvas and
    /// completes when that call returns.
    /// </summary>
    public async Task UpdateCanvas(string name, string json)
    {
        await JSRuntime.InvokeVoidAsync("DrawOnBigCanvas", name, json);
    }

    /// <summary>
    /// The timer fires on a thread pool thread, so InvokeAsync runs StateHasChanged on the
    /// renderer's context; the returned task is not awaited.
    /// </summary>
    private void UpdateData(object state)
    {
        InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Stores the chosen name under the session key and switches the active tab; the next
    /// RequestData pass then asks for that account's status.
    /// </summary>
    private async Task SelectTab(string acc)
    {
        await StorageService.RemoveItemAsync("username");
        await StorageService.SetItemAsync("username", acc);

        Username = acc;
        StateHasChanged();
    }

    private bool FullScreen = false;

    #region [Utility]

    /// <summary>
    /// Values below minLimit are truncated to an integer string; the default minLimit disables
    /// this. Otherwise 1234567 gives "1.23M", 1500 gives "1.50K", 999.9 gives "999", and -5000
    /// falls through to "-5000". With minLimit 10000, 5000 gives "5000" instead of "5.00K". The
    /// "0.00" format uses the current culture's decimal separator.
    /// </summary>
    public static string CompactNumber(double number, double minLimit = double.MinValue)
    {
        if (number < minLimit)
            return ((int)number).ToString();

        if (number >= 1000000000000)
        {
            return (number / 1000000000000).ToString("0.00") + "T";
        }
        else if (number >= 1000000000)
        {
            return (number / 1000000000).ToString("0.00") + "B";
        }
        else if (number >= 1000000)
        {
            return (number / 1000000).ToString("0.00") + "M";
        }
        else if (number >= 1000)
        {
            return (number / 1000).ToString("0.00") + "K";
        }
        else
        {
            return ((int)number).ToString();
        }
    }

    #endregion [Utility]

    bool FullScreenMode = false;

    /// <summary>
    /// Read by the RequestData loop; once set, the loop ends after its current delay.
    /// </summary>
    public bool Disposing { get; set; }

    /// <summary>
    /// Sets Disposing first so the polling loop stops sending. Handler removal is wrapped so that a
    /// failure there still lets the timers and the stored name be cleaned up.
    /// </summary>
    public void Dispose()
    {
        Disposing = true;

        try
        {
            if (UserAuthenticationProvider is not null)
            {
                UserAuthenticationProvider.GetWebSocketService().OnConnected -= onConnectedHandler;
                UserAuthenticationProvider.GetWebSocketService().OnMessage -= onMessageHandler;
                UserAuthenticationProvider.GetWebSocketService().OnError -= onErrorHandler;
            }
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
        }

        _timer?.Dispose();
        _DataTimer?.Dispose();
        // With the key gone, a later visit redirects to /BotSessions until an account is chosen
        // again.
        StorageService.RemoveItem("username");
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Assigned in OnInitializedAsync and removed from the same events in Dispose.
    /// </summary>
    private EventHandler<EventArgs> onConnectedHandler;
    private EventHandler<IPacket> onMessageHandler;
    private EventHandler<Exception> onErrorHandler;


    /// <summary>
    /// Starting at MinValue makes the first connected pass treat the account list as stale and
    /// request it.
    /// </summary>
    private DateTime LastUpdate = DateTime.MinValue;
}
