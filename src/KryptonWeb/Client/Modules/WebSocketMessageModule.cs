/*
 * Dispatches WebSocket packets to the BotSessions page, updating its flags, account list and
 * canvases and reporting outcomes through MessageModule. A successful login unblocks the page and
 * requests account statuses, and the resulting DarkorbitAccountResponse refreshes the online flag,
 * stores the users and redraws their canvases. Exceptions are logged rather than propagated, and
 * after Dispose every packet is ignored.
 */
using KryptonWeb.Client.Interface;
using KryptonWeb.Client.Packets.Read;
using KryptonWeb.Client.Packets.Write;
using KryptonWeb.Client.Pages;
using KryptonWeb.Client.Services;
using KryptonWeb.Shared.Models.Darkorbit;
using Newtonsoft.Json;

namespace KryptonWeb.Client.Modules;

public class WebSocketMessageModule
{
    private readonly BotSessions? _session;
    private readonly WebSocketService? _webSocketService;
    private readonly MessageModule MessageModule;

    public WebSocketMessageModule(BotSessions? session, WebSocketService webSocket, MessageModule messageModule)
    {
        _session = session;
        _webSocketService = webSocket;
        MessageModule = messageModule;
    }

    public async Task SendMessage(IPacket packet)
    {
        await _webSocketService!.SendAsync(packet);
    }

    /// <summary>
    /// Set only by Dispose and never reset, so disposal is one-way for this instance.
    /// </summary>
    private bool Disposing { get; set; }

    public void HandleMessage(IPacket packet)
    {
        if (Disposing)
        {
            return;
        }
        
        try
        {
            switch (packet)
            {
                case LoginResponse login:
                    if (login.Success == false)
                    {
                        MessageModule.FireCritical(login.Message);
                        _webSocketService!.DisposeAsync();
                        return;
                    }
                    
                    _session!.Blocked = false;
                    // A successful login triggers the first status request, and its reply arrives
                    // later as a DarkorbitAccountResponse.
                    SendMessage(new RequestAccountsStatus());
                    break;
                
                case DarkorbitAccountResponse status:
                    _session!.IsBotOnline = status.IsBotOnline;
                    // This is assigned even when the list is empty, so an empty response clears
                    // the stored accounts.
                    _session.AccountModule.AccountsStatus = status.Users;

                    if (status.Users.Count > 0)
                    {
                        // Canvases are updated one after another inside a task that is not
                        // awaited, so HandleMessage returns before drawing finishes.
                        _ = Task.Run(async () =>
                        {
                            foreach (DarkorbitUser account in status.Users)
                            {
                                await _session.UpdateCanvas(account.UserData.Username, JsonConvert.SerializeObject(account));
                            }
                        });
                    }
                    break;
                
                case StartBotSessionResponse sessionResponse:
                    if (sessionResponse.Success)
                    {
                        _session!.IsBotOnline = sessionResponse.Start;
                        _session.Blocked = false;
                        
                        // Start picks the wording: true means the bot was started, false means it
                        // was stopped.
                        MessageModule.HandleMessage(sessionResponse.Start ? "Bot started!" : "Bot stopped!", MessageModule.TypeOfMessage.Success);
                        return;
                    }
                    
                    // A failed start or stop leaves IsBotOnline and Blocked unchanged.
                    MessageModule.HandleMessage($"Failed to {(sessionResponse.Start ? "Start" : "Stop")} Bot! If problem persist please contact us!", MessageModule.TypeOfMessage.Error);
                    break;

                case BotStatusResponse state:
                    if (state.Success == false)
                    {
                        // A State other than Stopped, Started or Paused shows no message.
                        switch (state.State)
                        {
                            case BotStatusResponse.Status.Stopped:
                                MessageModule.HandleMessage("Failed to stop account", MessageModule.TypeOfMessage.Error);
                                break;
                            
                            case BotStatusResponse.Status.Started:
                                MessageModule.HandleMessage("Failed to start account", MessageModule.TypeOfMessage.Error);
                                break;
                            
                            case BotStatusResponse.Status.Paused:
                                MessageModule.HandleMessage("Failed to pause account", MessageModule.TypeOfMessage.Error);
                                break;
                        }
                        return;
                    }
                    
                    // The enum name is interpolated as is, so Status.Paused gives "Account was
                    // Paused successfully".
                    MessageModule.HandleMessage($"Account was {state.State} successfully", MessageModule.TypeOfMessage.Success);
                    break;
                
                case ActionResponse action:
                    MessageModule.HandleMessage(action.Message, action.Success ? MessageModule.TypeOfMessage.Success : MessageModule.TypeOfMessage.Error);
                    // Unblocks whether or not the action succeeded.
                    _session!.Blocked = false;
                    break;
            }
        }
        catch (Exception e)
        {
            // Exceptions from any branch are written to the console and swallowed, so later
            // packets are still handled.
            Console.WriteLine(e);
        }
    }

    public void Dispose()
    {
        // This only sets the flag; the socket and the session are left as they are.
        Disposing = true;
    }
}
