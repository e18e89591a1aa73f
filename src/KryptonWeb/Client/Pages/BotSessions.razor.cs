/*
 * Runs the bot sessions page. On start it takes the signed-in user's socket from the
 * authentication provider, wraps it in a WebSocketMessageModule and subscribes to its packets. It
 * then renders the bot's status and one block per account from AccountModule. Each incoming packet
 * goes to the module and is followed by a re-render, while account drawings arrive through
 * UpdateCanvas, are kept by username and pushed to JavaScript after every render. Buttons send
 * through the module and then ask for the accounts again, and Dispose removes the subscription.
 */
using KryptonWeb.Client.Interface;
using KryptonWeb.Client.Modules;
using KryptonWeb.Client.Packets.Read;
using KryptonWeb.Client.Packets.Write;
using KryptonWeb.Client.Services;
using KryptonWeb.Client.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Solutaris.InfoWARE.ProtectedBrowserStorage.Services;

namespace KryptonWeb.Client.Pages;

/// <summary>
/// The bot's sessions: whether the bot is online, and each account drawn on a canvas whose id is
/// its username, with buttons to start, pause or stop it and to open its minimap. Socket packets are
/// handled by WebSocketMessageModule.
/// </summary>
[Authorize]
[Route("/BotSessions")]
[Layout(typeof(MainLayout))]
public class BotSessions : ComponentBase, IDisposable
{
    [Inject]
    private AuthenticationStateProvider AuthenticationStateProvider { get; set; }

    [Inject]
    private MessageModule MessageModule { get; set; }

    [Inject]
    private IJSRuntime JSRuntime { get; set; }

    [Inject]
    private IIWSessionStorageService StorageService { get; set; }

    [Inject]
    private NavigationManager NavigationManager { get; set; }

    /// <summary>
    /// True until the socket is signed in; buttons that send are disabled meanwhile.
    /// </summary>
    public bool Blocked { get; set; } = true;

    public bool IsBotOnline { get; set; }

    /// <summary>
    /// Its AccountsStatus list gives the order and names of the account blocks built on each
    /// render.
    /// </summary>
    public AccountModule AccountModule { get; } = new AccountModule();

    /// <summary>
    /// Stays null when the injected provider is not a UserAuthenticationProvider.
    /// </summary>
    private WebSocketMessageModule? Module { get; set; }

    private WebSocketService? WebSocketService { get; set; }

    /// <summary>
    /// The latest JSON of each account by username, drawn after each render, once its canvas is in
    /// the page.
    /// </summary>
    private readonly Dictionary<string, string> Drawings = new Dictionary<string, string>();

    /// <summary>
    /// Sequence numbers are fixed per source position, so the loops reuse them for every account
    /// and state; SetKey on each account div lets the diff match blocks by username when the list
    /// changes.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Bot sessions - Krypton")));
        builder.CloseComponent();

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "container mt-4");
        builder.AddMarkupContent(5, "<h3>Bot sessions</h3>\n");
        builder.OpenElement(6, "p");
        builder.AddAttribute(7, "id", "bot-status");
        builder.AddContent(8, IsBotOnline ? "Bot is online" : "Bot is offline");
        builder.CloseElement();
        builder.OpenElement(9, "button");
        builder.AddAttribute(10, "id", "toggle-bot");
        builder.AddAttribute(11, "class", "btn btn-primary mb-3");
        builder.AddAttribute(12, "disabled", Blocked);
        // The request carries the opposite of the current state: while online it asks to stop,
        // while offline to start.
        builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Send(new StartBotSessionRequest(!IsBotOnline))));
        builder.AddContent(14, IsBotOnline ? "Stop bot" : "Start bot");
        builder.CloseElement();

        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "row");
        foreach (var account in AccountModule.AccountsStatus)
        {
            var name = account.UserData.Username;
            builder.OpenElement(17, "div");
            builder.SetKey(name);
            builder.AddAttribute(18, "class", "col-md-4 mb-3 account");
            builder.OpenElement(19, "h5");
            builder.AddContent(20, name);
            builder.CloseElement();
            builder.OpenElement(21, "canvas");
            builder.AddAttribute(22, "id", name);
            builder.AddAttribute(23, "class", "rounded");
            builder.CloseElement();
            builder.OpenElement(24, "div");
            // One button per Status value, in declaration order. Started reads Start, Paused reads
            // Pause and any other value reads Stop. Each button sends its own captured value.
            foreach (var state in Enum.GetValues<BotStatusResponse.Status>())
            {
                builder.OpenElement(25, "button");
                builder.AddAttribute(26, "class", "btn btn-secondary me-1");
                builder.AddAttribute(27, "disabled", Blocked);
                builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Send(new BotStatusRequest(name, state))));
                builder.AddContent(29, state switch
                {
                    BotStatusResponse.Status.Started => "Start",
                    BotStatusResponse.Status.Paused => "Pause",
                    _ => "Stop"
                });
                builder.CloseElement();
            }
            builder.OpenElement(30, "button");
            builder.AddAttribute(31, "class", "btn btn-info");
            // Unlike the send buttons, this one is not disabled while Blocked, as it only stores
            // the name and navigates.
            builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenMinimap(name)));
            builder.AddContent(33, "Minimap");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The handler is attached before awaiting the authentication state, so packets that arrive
    /// during that await already reach OnMessage. If the provider is of another type, nothing is
    /// wired and Blocked stays true.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        if (AuthenticationStateProvider is UserAuthenticationProvider provider)
        {
            WebSocketService = provider.GetWebSocketService();
            Module = new WebSocketMessageModule(this, WebSocketService, MessageModule);
            WebSocketService.OnMessage += OnMessage;

            await provider.GetAuthenticationStateAsync();

            // A socket signed in on an earlier page sends no new LoginResponse, so the accounts
            // are asked for here.
            if (WebSocketService.IsConnected())
            {
                Blocked = false;
                await Module.SendMessage(new RequestAccountsStatus());
            }
        }
    }

    /// <summary>
    /// The packet is handled before a render is queued, so that render sees its effect. InvokeAsync
    /// puts StateHasChanged on the renderer's context, because the event is raised by the socket
    /// service, not by the component.
    /// </summary>
    private void OnMessage(object? sender, IPacket packet)
    {
        Module!.HandleMessage(packet);
        InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// A newer JSON for the same name replaces the older one, so only the latest is drawn.
    /// </summary>
    public Task UpdateCanvas(string name, string json)
    {
        return InvokeAsync(() =>
        {
            Drawings[name] = json;
            StateHasChanged();
        });
    }

    /// <summary>
    /// Every render redraws every stored account, not only the changed ones, and the first render
    /// too. The loop walks a copy because UpdateCanvas may add a name during an awaited JS call,
    /// which would break enumeration of the dictionary itself.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        foreach (var (name, json) in Drawings.ToList())
        {
            await JSRuntime.InvokeVoidAsync("DrawOnBigCanvas", name, json);
        }
    }

    /// <summary>
    /// Each request changes the accounts, so they are asked for again after it.
    /// </summary>
    private async Task Send(IPacket packet)
    {
        await Module!.SendMessage(packet);
        await Module.SendMessage(new RequestAccountsStatus());
    }

    /// <summary>
    /// The storage write is awaited before navigating, so the value is there when the next page
    /// starts.
    /// </summary>
    private async Task OpenMinimap(string name)
    {
        // Minimap reads the account to show from "username".
        await StorageService.SetItemAsync("username", name);
        NavigationManager.NavigateTo("/Minimap");
    }

    /// <summary>
    /// Both are null-checked because they stay null when the provider was of another type; removing
    /// the handler stops the socket from re-rendering a disposed page.
    /// </summary>
    public void Dispose()
    {
        Module?.Dispose();

        if (WebSocketService is not null)
        {
            WebSocketService.OnMessage -= OnMessage;
        }
    }
}
