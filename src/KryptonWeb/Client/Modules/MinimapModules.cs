/*
 * Turns packets received over the WebSocket into minimap state and canvas redraws for the Minimap
 * page. HandleMessage switches on the packet's runtime type. A failed login closes the socket,
 * account-name and account-list responses replace the stored lists, and a single-account response
 * is deserialized from JSON, given map dimensions from GetSize, reserialized and drawn. Empty or
 * unreadable account data shows an error toast and navigates to /BotSessions instead. Packets
 * arriving while the Minimap is disposing are dropped before any state changes.
 */
using CurrieTechnologies.Razor.SweetAlert2;
using KryptonWeb.Client.Interface;
using KryptonWeb.Client.Packets.Read;
using KryptonWeb.Client.Pages;
using KryptonWeb.Client.Services;
using KryptonWeb.Shared.Models.Darkorbit;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Newtonsoft.Json;
using System.Drawing;
using Client.Packets.Read;

namespace KryptonWeb.Client.Modules;

public class MinimapModules
{
    /// <summary>
    /// Replaced by each non-empty DarkorbitAccountResponse; an empty one leaves it unchanged.
    /// </summary>
    public List<DarkorbitUser> AccountsStatus { get; set; } = new List<DarkorbitUser>();
    public List<string> AccountsNames { get; set; } = new List<string>();

    /// <summary>
    /// The account from the last AccountMinimapResponse, with MapX and MapY already set by GetSize.
    /// </summary>
    public DarkorbitUser? Account { get; set; }

    private readonly Minimap? _minimap;
    private readonly SweetAlertService? _swal;
    private readonly IJSRuntime? _jsRuntime;
    private readonly WebSocketService? _webSocketService;
    private readonly NavigationManager? _navManager;
    
    public MinimapModules(Minimap minimap, SweetAlertService sweet, IJSRuntime runtime, WebSocketService service, NavigationManager navManager)
    {
        _minimap = minimap;
        _swal = sweet;
        _jsRuntime = runtime;
        _webSocketService = service;
        _navManager = navManager;
    }

    public async Task SendPacket(IPacket packet)
    {
        await _webSocketService!.SendAsync(packet);
    }

    public void HandleMessage(IPacket packet)
    {
        // Checked first so nothing is stored or drawn once the page is tearing down.
        if (_minimap!.Disposing)
        {
            return;
        }

        switch (packet)
        {
            case LoginResponse login:
                if (login.Success == false)
                {
                    _webSocketService!.DisposeAsync();
                }
                break;
            
            case ResponseAccountsNames accountsNames:
                if (accountsNames.AccountsNames.Count == 0)
                {
                    FireCritical("No running accounts!");
                    _navManager!.NavigateTo("/BotSessions", false, false);
                    // Returning here, as in the other error branches, keeps the previous lists and
                    // Account.
                    return;
                }
                AccountsNames = accountsNames.AccountsNames;
                break;
            
            case DarkorbitAccountResponse status:
                if (status.Users.Count == 0)
                {
                    FireCritical("No running accounts!");
                    _navManager!.NavigateTo("/BotSessions", false, false);
                    return;
                }
                AccountsStatus = status.Users;
                
                foreach (DarkorbitUser account in AccountsStatus)
                {
                    // Each account is redrawn under its username, with the full user object passed
                    // as JSON.
                    _minimap!.UpdateCanvas(account.UserData.Username, JsonConvert.SerializeObject(account));
                }
                
                break;

            case AccountMinimapResponse accountStatus:
                var userStatus = JsonConvert.DeserializeObject<DarkorbitUser>(accountStatus.AccountJson);
                // A null result takes the same error-and-redirect path as an empty account list.
                if (userStatus == null)
                {
                    FireCritical("No running accounts!");
                    _navManager!.NavigateTo("/BotSessions", false, false);
                    return;
                }
                Account = userStatus;
                
                // The dimensions are set before serializing so the canvas receives them in the
                // JSON.
                Point mapSize = GetSize(userStatus.MapName);
                userStatus.MapX = mapSize.X;
                userStatus.MapY = mapSize.Y;
                
                
                string json = JsonConvert.SerializeObject(userStatus);
                _minimap!.UpdateCanvas(userStatus.UserData.Username, json);
                break;
        }
    }

    /// <summary>
    /// Starts from 21100 by 13100. Hades and Quarantine Zone halve both values to 10550 by 6550,
    /// while 5-1, 5-3, 4-4 and 4-5 double them to 42200 by 26200. Any other name, including an
    /// unknown one, keeps the default.
    /// </summary>
    private Point GetSize(string mapName)
    {
        int mapX = 21100;
        int mapY = 13100;
        
        switch (mapName)
        {
            case "Hades":
            case "Quarantine Zone":
                mapX /= 2;
                mapY /= 2;
                break;
            
            case "5-1":
            case "5-3":
            case "4-4":
            case "4-5":
                mapX *= 2;
                mapY *= 2;
                break;
        }
        
        return new Point(mapX, mapY);
    }

    #region Handle messages

    /// <summary>
    /// Shows a top-right error toast with no confirm button that closes itself after 3000 ms with a
    /// progress bar.
    /// </summary>
    public async Task FireCritical(string error)
    {
        _ = await _swal!.Mixin(new SweetAlertOptions
        {
            Text = error,
            Icon = SweetAlertIcon.Error,
            Position = SweetAlertPosition.TopEnd,
            ShowConfirmButton = false,
            TimerProgressBar = true,
            Timer = 3000,
            Toast = true
        }).FireAsync();
    }

    #endregion
}
